/*
 * Turns a cell value into image bytes: a value whose text parses as true picks the positive image,
 * anything else the negative one. Each side gets its bytes either from its own byte array or from
 * a keyed image resource in the document. A side yields bytes only when exactly one of those two
 * sources is set. Two helpers convert between byte arrays and bitmaps, with PNG as the encoded
 * format.
 */
using Garrora.Printing.Shared.Document;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Garrora.Printing.Shared.Converters
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class BoolToImageValueConverter : BoolToBaseClass
    {
        public static Bitmap TrueBitmap { get; set; }
        public static Bitmap FalseBitmap { get; set; }

        public byte[] PositiveBytes { get; set; }
        public byte[] NegativeBytes { get; set; }

        public string PositiveImageRef { get; set; }

        public string NegativeImageRef { get; set; }

        public override string ToString()
        {
            return $"Bool To Image";
        }

        public override object GetConvertedValue(object current, object rowObject, DocumentOutline document)
        {
            bool val = false;
            // TryParse accepts only "True" or "False" in any letter case, so text such as "1" or
            // "yes" leaves val false and picks the negative image.
            bool.TryParse(current.ToString(), out val);

            if (val == true)
            {

                // A key with no bytes is looked up in document.ImageResources, and a missing key
                // yields null through ?.Data. Bytes with no key are returned as they are. Both
                // set, or neither set, gives null.
                if (this.PositiveBytes == null && !string.IsNullOrWhiteSpace(this.PositiveImageRef))
                {
                    return document.ImageResources.Find((o) => o.Key == PositiveImageRef)?.Data;
                }
                else if (this.PositiveBytes != null && string.IsNullOrWhiteSpace(this.PositiveImageRef)) return this.PositiveBytes;
                else return null;
            }
            else
            {

                // Uses the same rules as the positive side, applied to the negative bytes and key.
                if (this.NegativeBytes == null && !string.IsNullOrWhiteSpace(this.NegativeImageRef))
                {
                    return document.ImageResources.Find((o) => o.Key == NegativeImageRef)?.Data;
                }
                else if (NegativeBytes != null && string.IsNullOrWhiteSpace(this.NegativeImageRef)) return this.NegativeBytes;
                else return null;

            }
        }


        /// <summary>
        /// Null or empty data gives null rather than an exception, and any other bytes must hold an
        /// image format that GDI+ can decode.
        /// </summary>
        public Bitmap LoadImageFromBytes(byte[] data)
        {
            if (data != null && data.Length > 0)
            {
                // The decoded image is copied into a new bitmap so that it no longer depends
                // on the stream, which is disposed here.
                using (MemoryStream ms = new MemoryStream(data))
                using (Image img = Image.FromStream(ms))
                {
                    return new Bitmap(img);
                }
            }
            return null;
        }

        /// <summary>
        /// The bitmap is always encoded as PNG, whatever format it came from, and bmp must not be
        /// null.
        /// </summary>
        public byte[] LoadBytesFromImage(Bitmap bmp)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }
    }
}
