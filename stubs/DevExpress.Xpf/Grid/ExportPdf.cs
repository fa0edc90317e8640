// Stand-in for DevExpress's WPF grid: the view's export of the grid as shown to PDF (a table of
// the shown columns and rows, drawn with PDFsharp on as many A4 landscape pages as it needs).
// PDFsharp takes its fonts from the font resolver that the program sets.
using System.Collections.Generic;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace DevExpress.Xpf.Grid
{
    public partial class DataViewBase
    {
        public void ExportToPdf(string filePath)
        {
            const double margin = 30;
            const double lineHeight = 14;

            List<List<string>> lines = ExportLines().ToList();
            var font = new XFont("Arial", 8);
            var headerFont = new XFont("Arial", 8, XFontStyleEx.Bold);

            using (var document = new PdfDocument())
            {
                PdfPage page = null;
                XGraphics graphics = null;
                double y = 0;
                int columnCount = lines.Count > 0 ? lines[0].Count : 0;

                for (int i = 0; i < lines.Count; i++)
                {
                    if (page == null || y + lineHeight > page.Height.Point - margin)
                    {
                        graphics?.Dispose();
                        page = document.AddPage();
                        page.Size = PdfSharp.PageSize.A4;
                        page.Orientation = PdfSharp.PageOrientation.Landscape;
                        graphics = XGraphics.FromPdfPage(page);
                        y = margin;
                    }

                    double columnWidth = columnCount == 0 ? 0 : (page.Width.Point - 2 * margin) / columnCount;
                    for (int c = 0; c < lines[i].Count && c < columnCount; c++)
                    {
                        var cell = new XRect(margin + c * columnWidth, y, columnWidth - 4, lineHeight);
                        graphics.DrawString(lines[i][c] ?? string.Empty, i == 0 ? headerFont : font, XBrushes.Black, cell, XStringFormats.TopLeft);
                    }
                    y += lineHeight;
                }

                graphics?.Dispose();
                if (document.PageCount == 0)
                {
                    document.AddPage();
                }
                document.Save(filePath);
            }
        }
    }
}
