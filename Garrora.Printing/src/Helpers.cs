/*
 * Turns stored templates into documents and documents into thumbnails. PageSize only holds a named
 * width and height. DocumentPreviewHelper inflates a deflate-compressed UTF-8 XML template into a
 * DocumentOutline, and separately draws the first page of a DocumentOutline onto a white bitmap
 * through the same renderer and RenderAll that PrintEngine uses for output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.IO;
using System.Linq;
using System.Text;
using Garrora.Printing.Shared.Document;
using Garrora.Printing.Serialisation;
using Garrora.Printing.Renderers;
using Garrora.Printing.Shared.Entities;

namespace Garrora.Printing
{
    public class PageSize
    {
        public string Description { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }

        public PageSize(string Description, float width, float height)
        {
            this.Description = Description;
            this.Width = width;
            this.Height = height;
        }
    }

    public class DocumentPreviewHelper
    {
        /// <summary>
        /// Reads every inflated byte, decodes them as UTF-8 and deserialises the text.
        /// PostConstructor has to run before the outline is used. Null input gives null, and so
        /// does any exception in the inflating, parsing or PostConstructor; the exception's message
        /// is written to the console.
        /// </summary>
        public static DocumentOutline GetDocumentFromTemplate(byte[] compressScriptData)
        {

            if (compressScriptData != null)
            {
                using (var myMemoryStream = new MemoryStream(compressScriptData))
                {
                    using (DeflateStream decompressionStream = new DeflateStream(myMemoryStream, CompressionMode.Decompress))
                    {
                        int theByte = 0;
                        List<byte> bytes = new List<byte>();

                        try
                        {
                            //decompressStream
                            while ((theByte = decompressionStream.ReadByte()) != -1)
                            {
                                bytes.Add((byte)theByte);
                            }


                            // If the result is not a DocumentOutline, the cast yields null and the
                            // next line throws, which the catch turns into a null return.
                            DocumentOutline deserialised = DocumentSerialiser.DeserialiseXML(System.Text.Encoding.UTF8.GetString(bytes.ToArray()), 1) as DocumentOutline;

                            deserialised.PostConstructor();
                            return deserialised;
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                        finally
                        {
                            decompressionStream.Flush();
                            decompressionStream.Close();
                        }
                    }

                    myMemoryStream.Flush();
                    myMemoryStream.Close();
                }
            }

            return null;
        }



        /// <summary>
        /// Draws only AllPages[0] and returns null when the document has no pages. The caller owns
        /// the returned bitmap.
        /// </summary>
        public static Bitmap GetBimapImageFromPage(DocumentOutline Document, float scale)
        {
            PrintEngine engine = new PrintEngine("");

            if (Document.AllPages.Count > 0)
            {
                PageEntity page;
                page = Document.AllPages[0];
                // Landscape swaps the A4 sides, so the page is 1122.24 wide by 793.92 high.
                float width = page.Landscape ? PrintEngine.A4Height : PrintEngine.A4Width;
                float height = page.Landscape ? PrintEngine.A4Width : PrintEngine.A4Height;

                var viewBounds = BaseRenderer.FitToBounds(new SizeF(width, height), new SizeF(width * scale, height * scale));
                // The fitted bounds are cast down to whole pixels, so a fractional size such as
                // 198.48 becomes 198.
                var bmp = new Bitmap((int)viewBounds.Width, (int)viewBounds.Height, PixelFormat.Format24bppRgb);

                using (Graphics gfx = Graphics.FromImage(bmp))
                {
                    gfx.Clear(Color.White);
                    gfx.PageUnit = GraphicsUnit.Pixel;
                    gfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                    gfx.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
                    gfx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    gfx.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
                    gfx.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
                    gfx.TextContrast = 1;
                    gfx.PageScale = 1;


                    // The border is inset by 2 pixels so that its right and bottom edges fall
                    // inside the bitmap.
                    gfx.DrawRectangle(Pens.DarkGray, 0, 0, viewBounds.Width - 2, viewBounds.Height - 2);

                    // Pass mode is used here, where the PDF and printer output use FinalOutput.
                    // RenderScale shrinks the drawing to match the bitmap.
                    MEGARenderer rendererBmp = new MEGARenderer(new GdiGraphicsCanvas(gfx), new RenderOptions(), Document, BaseRenderer.eRenderMode.Pass);
                    rendererBmp.RenderScale = scale;
                    engine.RenderAll(page, rendererBmp);
                    // Returning inside the using block disposes the Graphics but not the bitmap.
                    return bmp;
                }
            }


            return null;
        }
    }
}
