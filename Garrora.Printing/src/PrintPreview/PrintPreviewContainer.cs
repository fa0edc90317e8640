using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Garrora.Printing.Shared.Document;
using Garrora.Printing.Shared.Entities;

namespace Garrora.Printing
{
    /// <summary>
    /// The pages of a preview as a control a window hosts: the engine's packages are laid out once,
    /// shown a page at a time, and printed or saved as PDF as they stand (less the pages unticked).
    /// </summary>
    public partial class PrintPreviewContainer : UserControl
    {
        private readonly VisualPage RenderPage = new VisualPage();
        private PrintEngine.PrintEngineOutputGenerationEvent PrintEvents;
        private int PageIndex;

        public PrintEngine Engine { get; private set; }

        public List<PrintEngine.PrintPackage> Packages { get; private set; }

        public PrintPreviewContainer(PrintEngine engine)
        {
            Engine = engine;
            Packages = new List<PrintEngine.PrintPackage>(engine.AllPrintPackages ?? new List<PrintEngine.PrintPackage>());
            engine.ProcessPackages(Packages);
            AutoScroll = true;
            BackColor = SystemColors.AppWorkspace;
            RenderPage.BackColor = Color.White;
            RenderPage.Init(engine, null);
            Controls.Add(RenderPage);
            ShowPage(0);
        }

        private List<Tuple<DocumentOutline, PageEntity>> AllPages
        {
            get { return Packages.SelectMany(o => o.Document.Pages.Select(p => Tuple.Create(o.Document, p))).ToList(); }
        }

        public int PageNumber
        {
            get { return PageIndex + 1; }
        }

        public int PageCount
        {
            get { return Packages.Sum(o => o.Document.Pages.Count); }
        }

        /// <summary>
        /// Raised when another page is shown or the pages change.
        /// </summary>
        public event EventHandler PageChanged;

        /// <summary>
        /// Shows a page counted over all packages; past the last it goes back to the first.
        /// </summary>
        public void ShowPage(int index)
        {
            var pages = AllPages;
            PageIndex = pages.Count == 0 || index >= pages.Count ? 0 : Math.Max(0, index);
            if (pages.Count > 0)
            {
                var page = pages[PageIndex];
                RenderPage.SetPageSize((int)Math.Ceiling(page.Item2.Landscape ? PrintEngine.A4Height : PrintEngine.A4Width), (int)Math.Ceiling(page.Item2.Landscape ? PrintEngine.A4Width : PrintEngine.A4Height));
                RenderPage.SetCurrentPage(page.Item1, page.Item2);
            }
            RenderPage.Left = Math.Max(0, (Width - RenderPage.Width) / 2);
            PageChanged?.Invoke(this, EventArgs.Empty);
        }

        public void MoveNext()
        {
            ShowPage(PageIndex + 1);
        }

        public void MovePrev()
        {
            ShowPage(PageIndex - 1);
        }

        public void ZoomIn()
        {
            RenderPage.ZoomIn();
            ShowPage(PageIndex);
        }

        public void ZoomOut()
        {
            RenderPage.ZoomOut();
            ShowPage(PageIndex);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            RenderPage.Left = Math.Max(0, (Width - RenderPage.Width) / 2);
        }

        /// <summary>
        /// Numbers the pages again once pages were left out or put back, and shows the first.
        /// </summary>
        private void RefreshPages()
        {
            if (Engine == null)
                return;
            foreach (PrintEngine.PrintPackage package in Packages)
                Engine.NumberPages(package);
            ShowPage(0);
        }

        /// <summary>
        /// Prints the pages shown; CancelPrint stops a print under way before its next page.
        /// </summary>
        public bool Print(string documentName)
        {
            PrintEvents = new PrintEngine.PrintEngineOutputGenerationEvent();
            try
            {
                return Engine.OutputPrint(Packages, documentName, PrintEvents);
            }
            finally
            {
                PrintEvents = null;
            }
        }

        public void CancelPrint()
        {
            if (PrintEvents != null)
                PrintEvents.Cancel = true;
        }

        public bool SavePDF(string filename)
        {
            return Engine.OutputPDF(Packages, filename);
        }
    }
}
