/*
 * Routed event arguments that carry a double Interval along with the routed event passed to the
 * base class.
 */
using System.Windows;

namespace NorvaRo.Controls.GarroraNumericUpDownControl
{
    public class NumericUpDownChangedRoutedEventArgs : RoutedEventArgs
    {
        public double Interval { get; set; }

        public NumericUpDownChangedRoutedEventArgs(RoutedEvent routedEvent, double interval) : base(routedEvent)
        {
            this.Interval = interval;
        }
    }
}
