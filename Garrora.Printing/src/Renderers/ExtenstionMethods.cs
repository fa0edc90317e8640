using System;

using System.Drawing;
using System.Drawing.Drawing2D;
using PdfSharp.Drawing;

namespace Garrora.Printing.Renderers
{
    public static class ExtenstionMethods
    {
        public static RectangleD FromRectF(this RectangleF r)
        {
            return new RectangleD(r.X, r.Y, r.Width, r.Height);
        }

        public static SizeD FromSizeF(this SizeF s)
        {
            return new SizeD(s.Width, s.Height);
        }

        public static PointD FromPointF(this PointF p)
        {
            return new PointD(p.X, p.Y);
        }

        /// <summary>
        /// Rotates or flips the image in place to match its stored orientation tag; images without
        /// the tag are left as they are.
        /// </summary>
        public static void NormalizeOrientation(this Image image)
        {
            // Check the image for an Orientation property value to see if it needs to be rotated

            if (Array.IndexOf(image.PropertyIdList, 274) > -1)
            {
                // Only the first byte of the tag value is read; the orientation tag holds a small
                // short, so for little-endian data that byte is the whole value.
                int orientation = image.GetPropertyItem(274).Value[0];
                // rotate image to reflect orientation of image.
                if (orientation >= 1 && orientation <= 8)
                {
                    switch (orientation)
                    {
                        case 2:
                            image.RotateFlip(RotateFlipType.RotateNoneFlipX);
                            break;
                        case 3:
                            image.RotateFlip(RotateFlipType.Rotate180FlipNone);
                            break;
                        case 4:
                            image.RotateFlip(RotateFlipType.Rotate180FlipX);
                            break;
                        case 5:
                            image.RotateFlip(RotateFlipType.Rotate90FlipX);
                            break;
                        case 6:
                            image.RotateFlip(RotateFlipType.Rotate90FlipNone);
                            break;
                        case 7:
                            image.RotateFlip(RotateFlipType.Rotate270FlipX);
                            break;
                        case 8:
                            image.RotateFlip(RotateFlipType.Rotate270FlipNone);
                            break;
                    }

                    // Now that the image is they way it should be, all references to the original orientation are removed.
                    // Not doing this can cause the image to be loaded back in as rotated since most operating systems
                    // respect this flag, but since it is rotated already.... you get an upside down jpg.
                    image.RemovePropertyItem(274);
                }
            }
        }
    }
}
