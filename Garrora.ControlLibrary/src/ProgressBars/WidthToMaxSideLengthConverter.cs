/*
 * Turns a bound width into a side length of at least 20 and passes larger widths through
 * unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Garrora.ControlLibrary.ProgressBars
{
    public class WidthToMaxSideLengthConverter : IValueConverter
    {
        /// <summary>
        /// Clamps widths to at least 20: 12 gives 20, 35 stays 35. Non-double input yields null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double)
            {
                double val = (double)value;
                return val <= 20 ? 20 : val;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Throwing means a binding that uses this converter must stay one-way, because writing
            // a value back to the source would raise this exception.
            throw new NotSupportedException();
        }
    }
}
