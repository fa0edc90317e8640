/*
 * Returns image bytes for a column value whose text equals ConvertString, and null otherwise. When
 * ImageRef is set, the bytes come from the document's matching image resource; otherwise they come
 * from ValueBytes. Two helpers convert between byte arrays and bitmaps.
 */
using Garrora.Printing.Shared.Document;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Garrora.Printing.Shared.Converters
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class StringToImageValueConverter : ColumnValueConverter
    {
        public Bitmap ValueBitmap
        {
            get;
            set;
        }

        public Byte[] ValueBytes
        {
            get;
            set;
        }

        public string ConvertString
        {
            get;
            set;
        }

        public string ImageRef
        {
            get;
            set;
        }

        public override object GetConvertedValue(object current, object rowObject, DocumentOutline document)
        {
            // The comparison is ordinal and case-sensitive on ToString, and a null value never
            // matches.
            if (current != null && current.ToString() == ConvertString)
            {
                if (!String.IsNullOrEmpty(ImageRef))
                {
                    // ImageRef wins over ValueBytes even when no resource has that key; Find then
                    // returns null and the result is null.
                    return document.ImageResources.Find(o => o.Key == ImageRef)?.Data;
                }
                else
                {
                    return ValueBytes;
                }
            }
            else
            {
                return null;
            }
        }
       
        public Bitmap LoadImageFromBytes(byte[] data)
        {
            Bitmap bitmap;
            // Null or empty input yields null.
            if (data != null && data.Length > 0)
            {
                using (var ms = new MemoryStream(data))
                using (var image = Image.FromStream(ms))
                {
                    // Copying into a new Bitmap frees it from the stream, which is disposed here.
                    bitmap = new Bitmap(image);
                }
            }
            else
            {
                return null;
            }
            return bitmap;
        }

        public byte[] LoadBytesFromImage(Bitmap bmp)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The output is always PNG, whatever format the bitmap came from.
                bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                return ms.ToArray();
            }
        }

        public override string ToString()
        {
            return String.Format("String To Image");
        }
    }
}
