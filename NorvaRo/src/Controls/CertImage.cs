/*
 * Displays the image held by an ImageViewControl at its render size and canvas position,
 * converting it to a WPF BitmapImage by way of an in-memory PNG.
 */
using Garrora.CertificateBuilder.Core.Controls;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace NorvaRo.Controls
{
    public class CertImage : Image
    {
        private BitmapImage bmpSource;

        public CertImage(ImageViewControl imageView)
        {
            this.Width = (double)imageView.RenderWidth;
            this.Height = (double)imageView.RenderHeight;
            bmpSource = LoadImage(imageView);

            if (bmpSource != null)
                this.Source = bmpSource;

            Canvas.SetLeft(this, (double)imageView.RenderLocationX);
            Canvas.SetTop(this, (double)imageView.RenderLocationY);
        }
        private BitmapImage LoadImage(ImageViewControl control)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                control.Image.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                // Rewinds the stream so the bitmap reads the PNG from its start.
                memory.Position = 0;

                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                // OnLoad decodes the whole image during EndInit, so the bitmap stays usable after
                // the using block disposes the stream.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();

                return bitmapImage;
            }
        }
    }
}
