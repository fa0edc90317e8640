using Garrora.Printing.Binding;
using Garrora.Printing.Core;
using Garrora.Printing.FontUtils;
using Garrora.Printing.Interfaces;
using Garrora.Printing.PrintPreview;
using Garrora.Printing.Renderers;
using Garrora.Printing.Shared;
using Garrora.Printing.Shared.Components;
using Garrora.Printing.Shared.Document;
using Garrora.Printing.Shared.Entities;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Garrora.Printing
{
    /// <summary>
    /// Lays documents out with their data and hands them to the preview: binds tags, tables and
    /// repeating pages, breaks overflowing content onto continuation pages, numbers the pages and
    /// renders a page through a renderer.
    /// </summary>
    public class PrintEngine
    {
        /// <summary>
        /// A4 in pixels at 96 dpi (8.27 x 11.69 inches).
        /// </summary>
        public const float A4Width = 793.92f;
        public const float A4Height = 1122.24f;

        /// <summary>
        /// More continuation pages than this for one page means a row that never fits.
        /// </summary>
        private const int MAX_CONTINUATION_PAGES = 1000;

        public enum eFormatType
        {
            PlainText,
            FormattedText,
            Date,
            DateTime,
            Time,
            WholeNumber,
            DecimalNumber
        }

        /// <summary>
        /// How a document was output, as kept in the print records.
        /// </summary>
        public enum TPrintRecordType
        {
            Other,
            Pdf,
            Printed,
            PdfAndEmailed,
            PdfFromRemote,
            TextMessage,
            Zip
        }

        public delegate DocumentOutline ProcessDocumentDelegate(PrintPackage package);

        /// <summary>
        /// A document with the data it is printed with.
        /// </summary>
        public class PrintPackage
        {
            public DocumentOutline Document { get; set; }
            public string OutputFilename { get; set; }
            public List<TemplateListBinder> ListBinders { get; set; } = new List<TemplateListBinder>();
            public TemplateBinderList Binder { get; set; } = new TemplateBinderList();

            public PrintPackage(DocumentOutline document)
            {
                Document = document;
            }
        }

        /// <summary>
        /// Handed to an output run; setting Cancel stops the run before its next page.
        /// </summary>
        public class PrintEngineOutputGenerationEvent
        {
            public bool Cancel { get; set; }
        }

        public static Dictionary<string, FontPack> LoadedFontPacks { get; } = new Dictionary<string, FontPack>();

        public static bool IsWebContext { get; set; }

        public static string ServerWorkingDirectory { get; set; }

        public static List<TextFormatMask> TextFormatMasks { get; } = new List<TextFormatMask>
        {
            new TextFormatMask { Description = "None" },
            new TextFormatMask { Description = "Whole number", Mask = "N0" },
            new TextFormatMask { Description = "Two decimal places", Mask = "N2" },
            new TextFormatMask { Description = "Currency", Mask = "C2" },
            new TextFormatMask { Description = "Percentage", Mask = "P0" },
            new TextFormatMask { Description = "Short date", Mask = "d" },
            new TextFormatMask { Description = "Long date", Mask = "D" },
            new TextFormatMask { Description = "Time", Mask = "t" }
        };

        private static readonly Regex TagPattern = new Regex(@"\{\{(.*?)\}\}");
        public const string PAGE_NUMBER_TAG = "{{PAGENUMBER}}";

        public string PrinterName { get; set; }

        public bool ShowRightHandPrintOptions { get; set; } = true;

        public List<PrintPackage> AllPrintPackages { get; set; }

        public PrintEngine(string printerName)
        {
            PrinterName = printerName;
        }

        /// <summary>
        /// Lays out the packages and opens the print preview, from which they are printed or saved
        /// as PDF.
        /// </summary>
        public void Print(List<PrintPackage> packages)
        {
            AllPrintPackages = packages;
            using (TfrmPrintPreview preview = new TfrmPrintPreview(ProcessDocument, NumberPages, this))
            {
                preview.ShowDialog();
            }
        }

        public static void LoadFontPack(FontPack pack)
        {
            LoadedFontPacks[pack.Name] = pack;
        }

        public static bool IsTag(string text)
        {
            return !string.IsNullOrEmpty(text) && text.StartsWith("{{") && text.EndsWith("}}");
        }

        /// <summary>
        /// The property path a tag names: "{{Customer.Name}}" gives "Customer.Name"; text that is
        /// no tag is returned as it is.
        /// </summary>
        public static string GetProperty(string tag)
        {
            if (IsTag(tag))
                return tag.Substring(2, tag.Length - 4).Trim();
            return tag;
        }

        /// <summary>
        /// Whether text that does not fit continues on a further page.
        /// </summary>
        public static bool ShouldWrap(Entity e)
        {
            return e != null && e.WrapComponent != null && e.WrapComponent.AutoFlow;
        }

        /// <summary>
        /// Reads a dotted property path such as "Customer.Addresses[1].Town"; null when any step is
        /// missing or null.
        /// </summary>
        public static object GetPropertyValue(object obj, string path)
        {
            if (obj == null || string.IsNullOrWhiteSpace(path))
                return null;
            object current = obj;
            foreach (string segment in path.Split('.'))
            {
                if (current == null)
                    return null;
                string name = segment;
                int? index = null;
                int open = segment.IndexOf('[');
                if (open > 0 && segment.EndsWith("]") && int.TryParse(segment.Substring(open + 1, segment.Length - open - 2), out int i))
                {
                    name = segment.Substring(0, open);
                    index = i;
                }
                PropertyInfo prop = current.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
                if (prop == null || prop.GetIndexParameters().Length > 0)
                    return null;
                current = prop.GetValue(current, null);
                if (index.HasValue)
                {
                    IList list = current as IList;
                    current = (list != null && index.Value >= 0 && index.Value < list.Count) ? list[index.Value] : null;
                }
            }
            return current;
        }

        /// <summary>
        /// Puts the values of one row of a list binder into copies of template entities: each
        /// {{tag}} of a text, the bytes of an image bound by PropertyName, formatted text bound by
        /// BindingProperty.
        /// </summary>
        public static void ReplaceTags(List<Entity> entities, TemplateListBinder binder, int index, BaseRenderer.eRenderMode mode)
        {
            if (binder == null)
                return;
            if (index >= 0)
                binder.BeginRow(mode);
            foreach (Entity e in entities)
                BindEntity(e, prop => binder.GetValue(prop, index, e));
        }

        private static void ReplaceTags(Entity e, PrintPackage package)
        {
            BindEntity(e, prop =>
            {
                foreach (TemplateBinder b in package.Binder)
                {
                    object v = b.GetValue(prop);
                    if (v != null)
                        return v;
                }
                return null;
            });
        }

        private static void BindEntity(Entity e, Func<string, object> getValue)
        {
            if (e is TextEntity text && !(e is PageNumberEntity) && !string.IsNullOrEmpty(text.Text))
            {
                if (text.OriginalText == null)
                    text.OriginalText = text.Text;
                text.Text = TagPattern.Replace(text.OriginalText, m => FormatTagValue(text, m.Value, getValue(m.Groups[1].Value.Trim())));
            }
            else if (e is ImageEntity image && !string.IsNullOrWhiteSpace(image.PropertyName))
            {
                byte[] data = getValue(image.PropertyName) as byte[];
                if (data != null)
                    image.ImageData = data;
            }
            else if (e is FormattedTextEntity formatted && !string.IsNullOrWhiteSpace(formatted.BindingProperty))
            {
                object v = getValue(formatted.BindingProperty);
                if (v != null)
                    formatted.FormattedText = v.ToString();
            }
            foreach (Entity child in e.Children)
                BindEntity(child, getValue);
        }

        private static string FormatTagValue(IHasFormatMasks entity, string tag, object value)
        {
            if (value == null)
                return string.Empty;
            TagFormatMask mask = entity.FormatMasks?.FirstOrDefault(o => o.Tag == tag || "{{" + o.Tag + "}}" == tag);
            if (mask != null && value is IFormattable formattable)
                return mask.GetFormattedValue(formattable);
            return value.ToString();
        }

        /// <summary>
        /// Draws every visible entity of a page, parents before children; a flow container draws
        /// its own children.
        /// </summary>
        public void RenderAll(RootEntity page, IRenderer renderer)
        {
            foreach (Entity e in page.Children.ToList())
                Render(e, renderer);
        }

        private void Render(Entity e, IRenderer renderer)
        {
            if (!e.Visible || e.PageVisibility == Entity.ePageVisibility.Never)
                return;
            renderer.BeginEntity(e);
            e.Render(renderer);
            renderer.EndEntity(e);
            if (e is FlowContainerEntity)
                return;
            foreach (Entity child in e.Children.ToList())
                Render(child, renderer);
        }

        /// <summary>
        /// Lays a package out: repeating pages, data, visibility, fonts, then the pages as they
        /// print, continuation pages included, numbered.
        /// </summary>
        public DocumentOutline ProcessDocument(PrintPackage package)
        {
            DocumentProcessor processor = new DocumentProcessor(package.Document, this, package);
            processor.AddPass(processor.ParentSetter);
            processor.AddPass(processor.CreateBindidingPages);
            processor.AddPass(BindingPass);
            processor.AddPass(processor.VisiblbilityPass);
            processor.AddPass(processor.InitialiseFontsPass);
            processor.AddPass(processor.LayoutPass);
            processor.AddPass(processor.ResetTableBindersStartIndex);
            processor.AddPass(PaginationPass);
            processor.Process();
            NumberPages(processor.OutputDocument.Pages);
            return processor.OutputDocument;
        }

        /// <summary>
        /// Lays each package out in place, as the preview does before it shows a package: the
        /// document's pages become the pages as they print.
        /// </summary>
        public void ProcessPackages(List<PrintPackage> packages)
        {
            foreach (PrintPackage package in packages)
            {
                DocumentOutline o = ProcessDocument(package);
                package.Document.Pages.Clear();
                package.Document.Pages.AddRange(o.Pages);
            }
        }

        /// <summary>
        /// Draws the pages of laid-out packages onto A4 PDF pages, as the preview's PDF button
        /// does, and saves them to the file; false when the run was cancelled.
        /// </summary>
        public bool OutputPDF(List<PrintPackage> packages, string filename, PrintEngineOutputGenerationEvent events = null)
        {
            PdfDocument pdf = new PdfDocument();
            PrintPreviewContainer.SetFontResolver();
            try
            {
                foreach (PrintPackage package in packages)
                {
                    foreach (PageEntity page in package.Document.Pages)
                    {
                        if (events != null && events.Cancel)
                            return false;
                        PdfPage p = pdf.AddPage();
                        p.Size = PdfSharp.PageSize.A4;
                        p.Orientation = page.Landscape ? PdfSharp.PageOrientation.Landscape : PdfSharp.PageOrientation.Portrait;
                        using (XGraphics g = XGraphics.FromPdfPage(p))
                        using (MEGARenderer renderer = new MEGARenderer(new PdfGraphicsCanvas(g), new RenderOptions(), package.Document, BaseRenderer.eRenderMode.FinalOutput))
                            RenderAll(page, renderer);
                    }
                }
            }
            finally
            {
                PdfGraphicsCanvas.ClearCache();
            }
            pdf.Save(filename);
            return true;
        }

        /// <summary>
        /// Sends the pages of laid-out packages to the printer (PrinterName, or the default one)
        /// as one job, as the preview's print button does; false when the run was cancelled.
        /// </summary>
        public bool OutputPrint(List<PrintPackage> packages, string documentName, PrintEngineOutputGenerationEvent events = null)
        {
            var pages = packages.SelectMany(o => o.Document.Pages.Select(page => Tuple.Create(o, page))).ToList();
            if (pages.Count == 0)
                return true;
            int index = 0;
            using (PrintDocument doc = new PrintDocument())
            {
                doc.DocumentName = documentName ?? string.Empty;
                if (!string.IsNullOrWhiteSpace(PrinterName))
                    doc.PrinterSettings.PrinterName = PrinterName;
                doc.QueryPageSettings += (sender, e) => e.PageSettings.Landscape = pages[index].Item2.Landscape;
                doc.PrintPage += (sender, e) =>
                {
                    if (events != null && events.Cancel)
                    {
                        e.Cancel = true;
                        return;
                    }
                    var item = pages[index];
                    e.Graphics.PageUnit = GraphicsUnit.Pixel;
                    e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    using (MEGARenderer renderer = new MEGARenderer(new GdiGraphicsCanvas(e.Graphics), new RenderOptions(), item.Item1.Document, BaseRenderer.eRenderMode.FinalOutput))
                    {
                        renderer.RenderScale = item.Item1.Document.DocumentScale;
                        RenderAll(item.Item2, renderer);
                    }
                    index++;
                    e.HasMorePages = index < pages.Count;
                };
                doc.Print();
            }
            if (events != null && events.Cancel)
                return false;
            return true;
        }

        /// <summary>
        /// Numbers the pages of a package again, after pages were left out of it.
        /// </summary>
        public DocumentOutline NumberPages(PrintPackage package)
        {
            NumberPages(package.Document.Pages);
            return package.Document;
        }

        private static void NumberPages(List<PageEntity> pages)
        {
            for (int i = 0; i < pages.Count; i++)
            {
                List<PageNumberEntity> numbers = new List<PageNumberEntity>();
                pages[i].GetAllofType(ref numbers);
                foreach (PageNumberEntity number in numbers)
                {
                    if (number.OriginalText == null)
                        number.OriginalText = number.Text;
                    int value = number.PageCounterType == PageNumberEntity.ePageCounterType.Total ? pages.Count : i + 1;
                    number.Text = (number.OriginalText ?? string.Empty).Replace(PAGE_NUMBER_TAG, value.ToString());
                }
            }
        }

        /// <summary>
        /// Gives each page its data: tables and flow containers take the list binder named by
        /// their property, tags and bound images take the package's data binders.
        /// </summary>
        private void BindingPass(DocumentProcessor processor, PrintPackage package)
        {
            foreach (PageEntity page in package.Document.Pages)
            {
                List<Entity> all = new List<Entity>();
                page.GetAllEnitites(ref all);
                foreach (Entity e in all)
                {
                    if (e is TableEntity table && table.TableBinder == null && !string.IsNullOrWhiteSpace(table.PropertyName))
                        table.TableBinder = FindListBinder(page, package, table.PropertyName);
                    else if (e is FlowContainerEntity flow && flow.Binding == null && !string.IsNullOrWhiteSpace(flow.BindingProperty))
                        flow.Binding = FindListBinder(page, package, flow.BindingProperty);
                }
                ReplaceTags(page, package);
            }
        }

        private static TemplateListBinder FindListBinder(PageEntity page, PrintPackage package, string name)
        {
            if (page.RepeatingListBinder != null && page.RepeatingListBinder.ListName == name)
                return page.RepeatingListBinder;
            return package.ListBinders?.Find(o => o.ListName == name);
        }

        /// <summary>
        /// Renders each page as it will print; whatever does not fit is split onto continuation
        /// pages that follow it.
        /// </summary>
        private void PaginationPass(DocumentProcessor processor, PrintPackage package)
        {
            using (Bitmap bmp = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.PageUnit = GraphicsUnit.Pixel;
                foreach (PageEntity page in package.Document.Pages.ToList())
                {
                    List<PageEntity> sequence = new List<PageEntity>();
                    PageEntity current = page;
                    while (current != null && sequence.Count < MAX_CONTINUATION_PAGES)
                    {
                        sequence.Add(current);
                        processor.OutputDocument.Pages.Add(current);
                        current = LayoutPage(current, g, processor, package);
                    }
                    SetPageVisibility(sequence);
                }
            }

            // The cells the layout drew are recorded as drawn; the output render draws them
            // again from the start.
            foreach (PageEntity page in processor.OutputDocument.Pages)
            {
                List<Entity> all = new List<Entity>();
                page.GetAllEnitites(ref all);
                foreach (TableEntity table in all.OfType<TableEntity>())
                    table.RowBreaks.Clear();
            }
        }

        private PageEntity LayoutPage(PageEntity page, Graphics g, DocumentProcessor processor, PrintPackage package)
        {
            var wraps = new List<Tuple<Entity, WrapComponent>>();
            MEGARenderer renderer = new MEGARenderer(new GdiGraphicsCanvas(g), new RenderOptions(), package.Document, BaseRenderer.eRenderMode.FinalOutput)
            {
                Package = package,
                Processor = processor
            };
            renderer.OnWrapRequest += (e, wrap, proc, pkg) => wraps.Add(Tuple.Create(e, wrap));
            try
            {
                renderer.RenderScale = package.Document.DocumentScale;
                RenderAll(page, renderer);
            }
            finally
            {
                renderer.Dispose();
            }
            if (wraps.Count == 0)
                return null;

            WrapComponent first = wraps[0].Item2;
            PageEntity aux = string.IsNullOrWhiteSpace(first.AuxPageName) ? null : package.Document.AuxPages.Find(o => o.Title == first.AuxPageName);
            PageEntity next = ObjctCopy.Copy(aux ?? page);
            next.SetParent(null);
            next.IsAux = false;
            next.PageGUID = Guid.NewGuid().ToString();

            List<Entity> continued = new List<Entity>();
            foreach (var wrap in wraps)
            {
                Entity target = aux != null && !string.IsNullOrWhiteSpace(wrap.Item2.LookupEntityID)
                    ? next.FindByID(wrap.Item2.LookupEntityID, next)
                    : FindCounterpart(page, next, wrap.Item1);
                if (target == null || target.GetType() != wrap.Item1.GetType())
                    continue;
                target.Split(wrap.Item1, wrap.Item2);
                continued.Add(target);
            }
            next.SetParent(null);

            // Content that finished on this page is not repeated on the next; fixed items
            // (headers, footers, lines) are.
            if (aux == null)
            {
                List<Entity> all = new List<Entity>();
                next.GetAllEnitites(ref all);
                foreach (Entity e in all)
                {
                    bool flowing = e is TableEntity || e is FlowContainerEntity || e is FormattedTextEntity || ShouldWrap(e);
                    if (flowing && !continued.Contains(e) && !continued.Any(c => IsAncestor(c, e)))
                        e.Visible = false;
                }
            }
            return next;
        }

        private static bool IsAncestor(Entity ancestor, Entity e)
        {
            for (Entity p = e.Parent; p != null; p = p.Parent)
                if (p == ancestor) return true;
            return false;
        }

        /// <summary>
        /// The entity of a page copy standing where the given entity stands on the original.
        /// </summary>
        private static Entity FindCounterpart(PageEntity original, PageEntity copy, Entity e)
        {
            Stack<int> path = new Stack<int>();
            Entity current = e;
            while (current != null && current != original)
            {
                if (current.Parent == null)
                    return null;
                path.Push(current.Parent.Children.IndexOf(current));
                current = current.Parent;
            }
            if (current == null)
                return null;
            Entity target = copy;
            foreach (int i in path)
            {
                if (i < 0 || i >= target.Children.Count)
                    return null;
                target = target.Children[i];
            }
            return target;
        }

        /// <summary>
        /// Entities shown on the first or last page only are hidden on the other pages a page
        /// broke into.
        /// </summary>
        private static void SetPageVisibility(List<PageEntity> sequence)
        {
            for (int i = 0; i < sequence.Count; i++)
            {
                List<Entity> all = new List<Entity>();
                sequence[i].GetAllEnitites(ref all);
                foreach (Entity e in all)
                {
                    if ((e.PageVisibility == Entity.ePageVisibility.FirstPage && i > 0)
                        || (e.PageVisibility == Entity.ePageVisibility.LastPage && i < sequence.Count - 1))
                        e.Visible = false;
                }
            }
        }
    }
}
