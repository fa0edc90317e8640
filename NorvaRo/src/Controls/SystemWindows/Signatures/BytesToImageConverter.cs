using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.IO;



namespace NorvaRo.Controls.SystemWindows.Signatures
{
    public class BytesToImageConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything other than a byte array, including null, gives no image.
            if (value != null && value is byte[])
            {
                MemoryStream m = new MemoryStream(value as byte[]);
                // The stream is assigned between BeginInit and EndInit and is read fully on load;
                // it is not disposed, and the image keeps a reference to it.
                BitmapImage image = new System.Windows.Media.Imaging.BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = m;
                image.EndInit();
                return image;
            }
            return null;
        }

        /// <summary>
        /// One-way only; returns null instead of converting an image back to bytes.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
