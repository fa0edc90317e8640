/*
 * These tests lay out print documents and check what comes out of them. Each test builds a
 * document outline of styled entities and a print package whose binders supply data by name. The
 * engine's ProcessDocument turns the template pages into the final pages: filled tags, table
 * overflow, grouped and repeating pages. Those pages are then drawn as PDF through PdfSharp and
 * read back with the external pdftotext tool, or drawn to a bitmap thumbnail. The preview form is
 * driven through its private fields and print handlers by reflection, so its page building,
 * selection and print ranges can be checked without a printer.
 */
using Garrora.Printing;
using Garrora.Printing.Binding;
using Garrora.Printing.PrintPreview;
using Garrora.Printing.Renderers;
using Garrora.Printing.Shared.Components;
using Garrora.Printing.Shared.Document;
using Garrora.Printing.Shared.Entities;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Garrora.Printing.Tests
{
    public class PrintJobTests
    {
        /// <summary>
        /// Row data for the tables; the table columns pick Code and Price by their PropertyName.
        /// </summary>
        public class Row
        {
            public string Code { get; set; }
            public decimal Price { get; set; }
        }

        public class Customer
        {
            public string Name { get; set; }
        }

        /// <summary>
        /// Rows for the grouped table, where Group is the value named by GroupByPropertyName.
        /// </summary>
        public class GroupedRow
        {
            public string Code { get; set; }
            public string Group { get; set; }
        }

        /// <summary>
        /// Binds a list under the name "Rows", which the tables' PropertyName and pages'
        /// PageBindingProperty refer to. It passes the list's count to the base type, so the count
        /// is taken when the binder is built.
        /// </summary>
        class RowBinder : TemplateListBinder
        {
            public RowBinder(IList rows) : base(rows, rows.Count) { ListName = "Rows"; }
        }

        /// <summary>
        /// Binds a single object, whose Name fills the label's {{Name}} tag.
        /// </summary>
        class CustomerBinder : TemplateBinder
        {
            public CustomerBinder(object customer) : base(customer) { }
        }

        /// <summary>
        /// A page with a tagged label, Markdown text, a red box, a line, a blue image and a table
        /// of 60 rows, which overflows onto a second page.
        /// </summary>
        static PrintEngine.PrintPackage BuildPackage()
        {
            // Positions and sizes below are in inches, as the tests' pixel checks at 48 and 96 px
            // per inch bear out.
            var doc = new DocumentOutline { Title = "Test" };
            doc.AddStyle(new StyleComponent { Class = "body", FontName = "Arial", FontSize = 10, ForeColor = Color.Black });
            // The red fill of this style is what the thumbnail and preview tests sample at the
            // box's centre: 0.5 + 2/2 = 1.5 in across and 1.5 + 1/2 = 2 in down.
            doc.AddStyle(new StyleComponent { Class = "box", ForeColor = Color.Black, BackColour = Color.Red });
            var page = doc.AddPage();
            page.Add(new TextEntity { Text = "Customer: {{Name}}", ClassName = "body", Transform = new TransformComponent { X = 0.5f, Y = 0.3f } });
            page.Add(new FormattedTextEntity { FormattedText = "**Markdown** text _here_", Transform = new TransformComponent { X = 0.5f, Y = 0.8f }, Size = new SizeComponent { Width = 4, Height = 0.6f } });
            page.Add(new RectangleEntity { ClassName = "box", Transform = new TransformComponent { X = 0.5f, Y = 1.5f }, Size = new SizeComponent { Width = 2, Height = 1 } });
            page.Add(new LineEntity { ClassName = "body", Transform = new TransformComponent { X = 0.5f, Y = 2.8f }, Size = new SizeComponent { Width = 6, Height = 0 } });
            // The image centre is at 4 + 0.5 = 4.5 in across and 2 in down, so 216 px by 96 px at
            // 48 px per inch.
            page.Add(new ImageEntity { ImageData = SolidPng(Color.Blue), Transform = new TransformComponent { X = 4, Y = 1.5f }, Size = new SizeComponent { Width = 1, Height = 1 } });
            // The table is 7 in high from 3 in down, which is too short for 60 rows, so the rows
            // overflow onto a second page.
            var table = new TableEntity { PropertyName = "Rows", ClassName = "body", RowClass = "body", Transform = new TransformComponent { X = 0.5f, Y = 3 }, Size = new SizeComponent { Width = 6, Height = 7 } };
            table.AddColumn("Code").PropertyName = "Code";
            table.AddColumn("Price").PropertyName = "Price";
            page.Add(table);

            // Codes are padded to three digits (R001 to R060). Prices are i × 1.5, so R060 costs
            // 90, the figure looked for on page two.
            var rows = Enumerable.Range(1, 60).Select(i => new Row { Code = "R" + i.ToString("000"), Price = i * 1.5m }).ToList();
            var package = new PrintEngine.PrintPackage(doc);
            package.ListBinders.Add(new RowBinder(rows));
            package.Binder.Add(new CustomerBinder(new Customer { Name = "ACME Ltd" }));
            return package;
        }

        /// <summary>
        /// Builds a 20×20 PNG of one colour. The image entity stretches it over its 1 in square.
        /// </summary>
        static byte[] SolidPng(Color c)
        {
            using (var bmp = new Bitmap(20, 20))
            using (var g = Graphics.FromImage(bmp))
            using (var ms = new MemoryStream())
            {
                g.Clear(c);
                bmp.Save(ms, ImageFormat.Png);
                // The bytes are copied out before the using blocks dispose the stream and the
                // bitmap.
                return ms.ToArray();
            }
        }

        static string PdfText(string file, int page)
        {
            // Needs pdftotext on the PATH. -f and -l set to the same page extract just that page,
            // and "-" sends the text to standard output.
            var p = Process.Start(new ProcessStartInfo("pdftotext", $"-layout -f {page} -l {page} \"{file}\" -") { RedirectStandardOutput = true, UseShellExecute = false });
            // Standard output is read to the end before WaitForExit so a full pipe cannot stall
            // the child process.
            string text = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return text;
        }

        [Fact]
        public void DocumentIsLaidOutWithDataAndSavedAsPdf()
        {
            var package = BuildPackage();
            var engine = new PrintEngine("") { AllPrintPackages = new List<PrintEngine.PrintPackage> { package } };

            // As the preview does: process once, then draw each page onto an A4 PDF page.
            DocumentOutline o = engine.ProcessDocument(package);
            package.Document.Pages.Clear();
            package.Document.Pages.AddRange(o.Pages);
            // ProcessDocument returns a new outline. Its pages replace the template's single page,
            // giving two pages because the table overflows.
            Assert.Equal(2, package.Document.Pages.Count);

            PdfDocument pdf = new PdfDocument();
            // The font resolver is set before any PdfSharp text is drawn.
            PrintPreviewContainer.SetFontResolver();
            foreach (var page in package.Document.Pages)
            {
                PdfPage p = pdf.AddPage();
                p.Size = PdfSharp.PageSize.A4;
                p.Orientation = page.Landscape ? PdfSharp.PageOrientation.Landscape : PdfSharp.PageOrientation.Portrait;
                using (var g = XGraphics.FromPdfPage(p))
                {
                    // A new renderer is made for each page, on a canvas wrapping that page's
                    // XGraphics, in final-output mode.
                    MEGARenderer renderer = new MEGARenderer(new PdfGraphicsCanvas(g), new RenderOptions(), package.Document, BaseRenderer.eRenderMode.FinalOutput);
                    engine.RenderAll(page, renderer);
                }
            }
            // The canvas cache is cleared only after every page has been drawn.
            PdfGraphicsCanvas.ClearCache();
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            pdf.Save(file);

            string first = PdfText(file, 1);
            string second = PdfText(file, 2);
            File.Delete(file);
            Assert.Contains("Customer: ACME Ltd", first);
            // The Markdown markers are gone from the text, so the formatting was applied rather
            // than printed.
            Assert.Contains("Markdown text here", first);
            Assert.Contains("R001", first);
            // The overflow page carries only the rest of the table. It has the last row (R060,
            // price 90) but neither the first row nor the other entities.
            Assert.DoesNotContain("R060", first);
            Assert.Contains("R060", second);
            Assert.Contains("90", second);
            Assert.DoesNotContain("R001", second);
            Assert.DoesNotContain("Markdown", second);
        }

        [Fact]
        public void EveryGroupOfAGroupedTableIsPrintedWithItsGroupRow()
        {
            // 60 rows in groups of 7 on 4-inch tables: the group row of Group07 does not fit at
            // the foot of a page, so that group has to start on the next page with its group row.
            var doc = new DocumentOutline { Title = "Groups" };
            doc.AddStyle(new StyleComponent { Class = "body", FontName = "Arial", FontSize = 10, ForeColor = Color.Black });
            // The table is only 4 in high, so groups are split across several pages. GroupRowClass
            // styles the row that heads each group.
            var table = new TableEntity { PropertyName = "Rows", ClassName = "body", RowClass = "body", GroupRowClass = "body", GroupByPropertyName = "Group", Transform = new TransformComponent { X = 0.5f, Y = 1 }, Size = new SizeComponent { Width = 6, Height = 4 } };
            table.AddColumn("Code").PropertyName = "Code";
            doc.AddPage().Add(table);
            // The group is i / 7, so rows 0–6 fall in Group00 and rows 56–59 in Group08: nine
            // groups, the last with four rows.
            var rows = Enumerable.Range(0, 60).Select(i => new GroupedRow { Code = "R" + i.ToString("000"), Group = "Group" + (i / 7).ToString("00") }).ToList();
            var package = new PrintEngine.PrintPackage(doc);
            package.ListBinders.Add(new RowBinder(rows));
            var engine = new PrintEngine("") { AllPrintPackages = new List<PrintEngine.PrintPackage> { package } };
            // The pages are processed in the package, so package.Document.Pages.Count afterwards
            // is the number of output pages read back from the PDF.
            engine.ProcessPackages(engine.AllPrintPackages);

            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            engine.OutputPDF(engine.AllPrintPackages, file);
            string text = string.Concat(Enumerable.Range(1, package.Document.Pages.Count).Select(i => PdfText(file, i)));
            File.Delete(file);
            // Each group name, Group00 to Group08, must appear somewhere, so no group has lost its
            // group row at a page break.
            for (int g = 0; g <= 8; g++)
                Assert.Contains("Group" + g.ToString("00"), text);
        }

        [Fact]
        public void AnUngroupedRepeatingPageIsRepeatedBesideAGroupedOne()
        {
            // Page A repeats in group G for each of two rows, page B, in no group, for each of
            // three.
            var doc = new DocumentOutline { Title = "Repeats" };
            var a = doc.AddPage();
            a.Title = "A";
            // Page A is in group G and binds "Rows". Page B is in no group and binds "Others".
            a.PageGroup = "G";
            a.PageBindingProperty = "Rows";
            var b = doc.AddPage();
            b.Title = "B";
            b.PageBindingProperty = "Others";
            var rows = new List<Row> { new Row { Code = "R1" }, new Row { Code = "R2" } };
            var grouped = new RowBinder(rows);
            // The grouped binder holds one single-row child binder per row; page A is expected
            // once for each.
            grouped.ChildBinders.AddRange(rows.Select(r => (TemplateListBinder)new RowBinder(new List<Row> { r })));
            var package = new PrintEngine.PrintPackage(doc);
            package.ListBinders.Add(grouped);
            package.ListBinders.Add(new RowBinder(new List<Row> { new Row(), new Row(), new Row() }) { ListName = "Others" });

            var pages = new PrintEngine("").ProcessDocument(package).Pages;
            // The expected order is every repeat of A followed by every repeat of B: two rows of
            // "Rows" and three of "Others".
            Assert.Equal(new[] { "A", "A", "B", "B", "B" }, pages.Select(p => p.Title));
        }

        [Fact]
        public void PageIsDrawnToThumbnail()
        {
            var package = BuildPackage();
            // The page is drawn at a scale of 0.5, so 48 px per inch.
            using (Bitmap bmp = DocumentPreviewHelper.GetBimapImageFromPage(package.Document, 0.5f))
            using (var ms = new MemoryStream())
            {
                // The bitmap is encoded as PNG and decoded again, so the pixels checked are those
                // of a saved thumbnail.
                bmp.Save(ms, ImageFormat.Png);
                ms.Position = 0;
                using (var png = new Bitmap(ms))
                {
                    Assert.Equal(396, png.Width);
                    Assert.Equal(561, png.Height);
                    // Inside the red box (1.5in, 2in at 48 px per inch) and the blue image.
                    Assert.Equal(Color.Red.ToArgb(), png.GetPixel(72, 96).ToArgb());
                    Assert.Equal(Color.Blue.ToArgb(), png.GetPixel(216, 96).ToArgb());
                    // (300, 500) px is 6.25 in across and about 10.4 in down, below the table's
                    // bottom edge at 3 + 7 = 10 in, so it stays white.
                    Assert.Equal(Color.White.ToArgb(), png.GetPixel(300, 500).ToArgb());
                }
            }
        }

        [Fact]
        public void PreviewOpensAndShowsThePages()
        {
            var package = BuildPackage();
            var engine = new PrintEngine("") { AllPrintPackages = new List<PrintEngine.PrintPackage> { package } };
            // The preview is given the engine's ProcessDocument and NumberPages to build and
            // number the pages itself.
            using (var preview = new TfrmPrintPreview(engine.ProcessDocument, engine.NumberPages, engine))
            {
                preview.Show();
                FieldInfo canClose = typeof(TfrmPrintPreview).GetField("CanFormClose", BindingFlags.Instance | BindingFlags.NonPublic);
                var until = DateTime.Now.AddSeconds(60);
                // Messages are pumped until the private CanFormClose flag shows the build has
                // finished, for at most 60 seconds.
                while (!(bool)canClose.GetValue(preview) && DateTime.Now < until)
                    Application.DoEvents();

                Assert.Equal("of 2", preview.PageCount);
                // RenderPage is the private control that shows the current page; it should show
                // the first page of the package.
                var page = (VisualPage)typeof(TfrmPrintPreview).GetField("RenderPage", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(preview);
                Assert.True(page.Visible);
                Assert.Same(package.Document.Pages[0], page.Page);
                using (var bmp = new Bitmap(page.Width, page.Height))
                {
                    page.DrawToBitmap(bmp, new Rectangle(0, 0, page.Width, page.Height));
                    // The red box at (1.5in, 2in) on the page at 96 dpi.
                    Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(144, 192).ToArgb());
                }
                preview.Close();
            }
        }

        /// <summary>
        /// Opens the preview of the packages, waits for its build and runs its print job with the
        /// given range as a print controller does, drawing each page onto a bitmap (no printer is
        /// installed here); returns the pages printed.
        /// </summary>
        static List<PageEntity> PrintFromPreview(List<PrintEngine.PrintPackage> packages, PrintRange range, int from = 0, int to = 0)
        {
            var engine = new PrintEngine("") { AllPrintPackages = packages };
            using (var preview = new TfrmPrintPreview(engine.ProcessDocument, engine.NumberPages, engine))
            {
                preview.Show();
                FieldInfo canClose = typeof(TfrmPrintPreview).GetField("CanFormClose", BindingFlags.Instance | BindingFlags.NonPublic);
                var until = DateTime.Now.AddSeconds(60);
                while (!(bool)canClose.GetValue(preview) && DateTime.Now < until)
                    Application.DoEvents();

                // Doc is the preview's private PrintDocument. The range is set on its printer
                // settings, with page numbers counted from 1.
                var doc = (PrintDocument)typeof(TfrmPrintPreview).GetField("Doc", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(preview);
                doc.PrinterSettings.PrintRange = range;
                doc.PrinterSettings.FromPage = from;
                doc.PrinterSettings.ToPage = to;
                // Calls a private print handler of the preview by name, with Doc as the sender, in
                // the order a print controller would.
                Action<string, EventArgs> raise = (name, e) => typeof(TfrmPrintPreview).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(preview, new object[] { doc, e });
                var printed = new List<PageEntity>();
                var allPages = typeof(TfrmPrintPreview).GetField("AllPages", BindingFlags.Instance | BindingFlags.NonPublic);
                var counter = typeof(TfrmPrintPreview).GetField("PageCounter", BindingFlags.Instance | BindingFlags.NonPublic);
                raise("Doc_BeginPrint", new PrintEventArgs());
                PrintPageEventArgs args;
                do
                {
                    var settings = new PageSettings();
                    raise("Doc_QueryPageSettings", new QueryPageSettingsEventArgs(settings));
                    // The page recorded is the one PageCounter points to in AllPages once
                    // QueryPageSettings has run, before PrintPage draws it.
                    printed.Add(((List<PageEntity>)allPages.GetValue(preview))[(int)counter.GetValue(preview)]);
                    // 794×1123 px is about an A4 sheet at 96 dpi.
                    using (var bmp = new Bitmap(794, 1123))
                    using (var g = Graphics.FromImage(bmp))
                    {
                        args = new PrintPageEventArgs(g, new Rectangle(0, 0, 794, 1123), new Rectangle(0, 0, 794, 1123), settings);
                        raise("Doc_PrintPage", args);
                    }
                } while (args.HasMorePages);
                raise("Doc_EndPrint", new PrintEventArgs());
                preview.Close();
                return printed;
            }
        }

        [Fact]
        public void PrintingFromThePreviewPrintsTheChosenRange()
        {
            var package = BuildPackage();
            // Pages 2 to 2 give only the second page, which is the first page's overflow.
            var pages = PrintFromPreview(new List<PrintEngine.PrintPackage> { package }, PrintRange.SomePages, 2, 2);
            Assert.Same(package.Document.Pages[1], Assert.Single(pages));

            // The selection is the document shown, the first of two here.
            package = BuildPackage();
            pages = PrintFromPreview(new List<PrintEngine.PrintPackage> { package, BuildPackage() }, PrintRange.Selection);
            // With two packages, Selection prints the pages of the package shown, the first one,
            // and not those of the second.
            Assert.Equal(package.Document.Pages, pages);
        }

        [Fact]
        public void PrintingFromThePreviewPrintsEveryPageOfAPackageNotYetShown()
        {
            // The preview shows the first package only; the second one's table still overflows
            // onto a second page when printed.
            var pages = PrintFromPreview(new List<PrintEngine.PrintPackage> { BuildPackage(), BuildPackage() }, PrintRange.AllPages);
            // Two pages for each package: the second package's table overflows even though the
            // preview never showed that package.
            Assert.Equal(4, pages.Count);
        }
    }
}
