/*
 * Converts GDI+ bitmaps to frozen WPF images through an in-memory PNG, and renders a print page
 * into such an image. Page rendering sizes a bitmap from A4 dimensions, orientation and scale,
 * draws the page on white through a print engine and renderer, optionally borders it, then
 * converts it.
 */
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;

namespace Garrora.Utilities
{
    public static class ImageHelper
    {
        public static BitmapImage BitmapImageFromBitmap(Bitmap bitmap)
        {
            if (bitmap != null)
            {
                var stream = new MemoryStream();
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);

                var result = new BitmapImage();
                result.BeginInit();
                // Save leaves the stream at its end, so it is rewound for the decoder to read from
                // the first byte.
                stream.Seek(0, SeekOrigin.Begin);
                result.StreamSource = stream;
                result.EndInit();
                // A frozen image is read-only and can be used on threads other than the one that
                // made it.
                result.Freeze();

                return result;
            }

            return null;
        }
        public static BitmapImage GetBimapImageFromPage(Garrora.Printing.Shared.Document.DocumentOutline document, Garrora.Printing.Shared.Entities.PageEntity page, float scale, bool borderPage)
        {
            var pe = new Garrora.Printing.PrintEngine("");
            // Landscape swaps the A4 sides, so width takes the A4 height.
            float width = page.Landscape ? Garrora.Printing.PrintEngine.A4Height : Garrora.Printing.PrintEngine.A4Width;
            float height = page.Landscape ? Garrora.Printing.PrintEngine.A4Width : Garrora.Printing.PrintEngine.A4Height;
            // The target box is the page size times scale, for example half of each side at scale
            // 0.5; the int casts below drop fractional pixels.
            var size = Garrora.Printing.Renderers.BaseRenderer.FitToBounds(new SizeF(width, height), new SizeF(width * scale, height * scale));
            using (var bitmap = new Bitmap((int)size.Width, (int)size.Height))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.White);
                    // Pixel units and PageScale 1 keep scale out of the Graphics, so scale reaches
                    // the drawing only through RenderScale.
                    graphics.PageUnit = GraphicsUnit.Pixel;
                    graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                    graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
                    graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
                    graphics.TextContrast = 1;
                    graphics.PageScale = 1.0f;
                    var renderer = new Garrora.Printing.Renderers.MEGARenderer(new Garrora.Printing.Renderers.GdiGraphicsCanvas(graphics), new Garrora.Printing.Renderers.RenderOptions(), document, Garrora.Printing.Renderers.BaseRenderer.eRenderMode.Pass);
                    renderer.RenderScale = scale;
                    pe.RenderAll(page, renderer);
                    if (borderPage)
                    {
                        // Drops any transform the renderer left, so the border uses raw pixels;
                        // one less than width and height keeps its right and bottom edges inside.
                        graphics.ResetTransform();
                        graphics.DrawRectangle(Pens.Black, 0, 0, bitmap.Width - 1, bitmap.Height - 1);
                    }

                    return BitmapImageFromBitmap(bitmap);
                }
            }
        }
    }

}
