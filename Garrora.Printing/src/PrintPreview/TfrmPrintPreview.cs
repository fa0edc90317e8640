/*
 * Shows a print preview of a list of print packages, each holding a document of pages, and sends
 * them to a printer or to a PDF file. When the form is shown, a background worker initialises the
 * render control while a wait panel covers the view and the toolbar is disabled. When the worker
 * completes, the form fills in the page numbering, sizes the page, builds the option checkboxes
 * and draws the first page, and only then allows the form to close. Navigation keeps three
 * positions in step: the package index, the page index inside that package's document, and an
 * overall index used for the displayed page number. A package's document is laid out through the
 * process delegate the first time it is reached, and that document object is remembered so it is
 * not laid out again. Printing snapshots the chosen pages when the job starts and prints one of
 * them on each PrintPage event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Garrora.Printing.Interfaces;
using Garrora.Printing.Renderers;
using Garrora.Printing.Shared.Document;
using Garrora.Printing.Shared.Entities;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace Garrora.Printing.PrintPreview
{
    public class TfrmPrintPreview : Form, INotifyPropertyChanged
    {
        private PrintEngine Engine;
        /// <summary>
        /// Index into Packages of the package now shown.
        /// </summary>
        private int PackageIndex;
        /// <summary>
        /// Index of the shown page within the current package's document pages.
        /// </summary>
        private int PackagePageIndex;
        /// <summary>
        /// Zero-based position of the shown page across all packages; PageNumber adds one to it.
        /// </summary>
        private int OverallIndex;
        /// <summary>
        /// Stays false until the background build has finished. OnFormClosing cancels every close
        /// request while it is false.
        /// </summary>
        private bool CanFormClose;
        private BackgroundWorker bgWorker;
        private bool _PageStatesChanges;
        /// <summary>
        /// Index into AllPages of the next page the running print job will use.
        /// </summary>
        private int PageCounter;
        private int MaxPages;
        /// <summary>
        /// Snapshot of the pages for the current print job, taken in Doc_BeginPrint.
        /// </summary>
        private List<PageEntity> AllPages;
        private IContainer components;
        private Panel panel1;
        private Panel panel2;
        private Splitter splitter1;
        private Panel panel3;
        private ToolStrip toolStrip1;
        private ToolStripButton btnPrint;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton btnPrev;
        private ToolStripTextBox tbPageNumber;
        private ToolStripButton btnNext;
        private ToolStripLabel lbOf;
        private BindingSource bsPreview;
        private Panel pnlOptions;
        private Label label1;
        private ToolStripButton btnPDF;
        private ToolStripSeparator toolStripSeparator2;
        private VisualPage RenderPage;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton btnZomIn;
        private ToolStripButton btnZonout;
        private Panel pnlWaitDialog;
        private Label label2;
        private ToolStripButton toolStripButton1;
        private float DisplayWidth { get; set; }

        private float DisplayHeight { get; set; }

        private PageEntity PreviewPage { get; set; }

        private PrintEngine.ProcessDocumentDelegate ProcessDelegate { get; set; }

        private PrintEngine.ProcessDocumentDelegate PageProcessDelegate { get; set; }

        private List<PrintEngine.PrintPackage> Packages { get; set; }

        /// <summary>
        /// Pages the user has unticked. Keeping them lets a later tick put the same page object
        /// back.
        /// </summary>
        private List<PageEntity> RemovedPages { get; set; } = new List<PageEntity>();

        /// <summary>
        /// Documents already passed through ProcessDelegate. The Contains check in ProcessDocument
        /// matches against this list.
        /// </summary>
        private List<DocumentOutline> ProcessedDocumentOutlines = new List<DocumentOutline>();
        /// <summary>
        /// One PrintDocument is reused for every job. Print attaches its handlers for a job, and
        /// Doc_EndPrint detaches them.
        /// </summary>
        private PrintDocument Doc = new PrintDocument();
        /// <summary>
        /// Edited by the print setup dialog, and copied onto Doc only when the dialog is accepted.
        /// </summary>
        private PrinterSettings settings = new PrinterSettings();

        public int PageNumber
        {
            get
            {
                return OverallIndex + 1;
            }
        }

        /// <summary>
        /// Sums the current page counts of every package's document at the time of the call, so
        /// removed pages are left out. For example, documents of 3 and 2 pages give "of 5". It does
        /// not run ProcessDocument, so a package not yet laid out adds the number of pages its
        /// document holds now.
        /// </summary>
        public string PageCount
        {
            get
            {
                int Count = 0;
                foreach(PrintEngine.PrintPackage Package in Packages)
                {
                    Count += GetDocumentPages(Package.Document);
                }
                return string.Format("of {0}", Count);
            }
        }

        private int PackageCount
        {
            get
            {
                return Packages.Count;
            }
        }

        /// <summary>
        /// Returns null when PackageIndex is outside the list, which includes the case of an empty
        /// Packages list.
        /// </summary>
        public PrintEngine.PrintPackage GetCurrentPackage()
        {
            if (PackageIndex >= 0 && PackageIndex < Packages.Count)
            {
                return Packages[PackageIndex];
            }

            return null;
        }

        /// <summary>
        /// Goes through GetCurrentDocument, so reading the current page also lays out the current
        /// package if it has not been laid out yet. PackagePageIndex must be a valid index into
        /// that document's pages.
        /// </summary>
        public PageEntity GetCurrentPage()
        {
            var Doc = GetCurrentDocument();
            if(Doc != null)
            {
                return Doc.Pages[PackagePageIndex];
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Besides returning the document, this runs ProcessDocument on the package. Every caller
        /// therefore sees laid-out pages.
        /// </summary>
        public DocumentOutline GetCurrentDocument()
        {
            var Package = GetCurrentPackage();
            if (Package != null)
            {
                var Doc = Package.Document;
                ProcessDocument(Package);
                return Doc;
            }
            return null;
        }

        public int GetDocumentPages(DocumentOutline doc)
        {
            return doc.Pages.Count;
        }
        
        /// <summary>
        /// Advances one page and wraps at the end. With packages of 2 and 3 pages, moving on from
        /// package 0 page 1 (overall 1) gives package 1 page 0 (overall 2). Moving on from package
        /// 1 page 2 (overall 4) returns to package 0 page 0 with overall 0. With no current
        /// document the indices stay as they are and a null page is drawn.
        /// </summary>
        private void MoveNext()
        {
            var Pages = GetCurrentDocument()?.Pages.Count;
            if(Pages != null)
            {
                OverallIndex += 1;

                if(PackagePageIndex < Pages - 1)
                {
                    PackagePageIndex += 1;
                }
                else
                {
                    PackagePageIndex = 0;
                    if(PackageIndex < PackageCount - 1)
                    {
                        PackageIndex += 1;
                    }
                    else
                    {
                        PackageIndex = 0;
                        OverallIndex = 0;
                    }
                }

                
            }

            DrawPreview((GetCurrentPage()));
        }

        /// <summary>
        /// Steps back one page. From the first page of a package it moves to the last page of the
        /// previous package. For example, from package 1 page 0 it goes to package 0 page 1 when
        /// package 0 has 2 pages. At the very first page the indices stay at zero.
        /// </summary>
        private void MovePrev()
        {
            OverallIndex -= 1;
            if(PackagePageIndex > 0)
            {
                PackagePageIndex -= 1;
            }
            else
            {
                PackagePageIndex = 0;
                if (PackageIndex > 0)
                {
                    PackageIndex -= 1;
                    // GetCurrentDocument runs after PackageIndex has changed, so the last index
                    // comes from the previous package's laid-out pages. The fallback of 1 and
                    // Math.Max give index 0 when there is no document or the document is empty.
                    PackagePageIndex = Math.Max(0, (GetCurrentDocument()?.Pages.Count ?? 1) - 1);
                }
                else
                {
                    PackageIndex = 0;
                    OverallIndex = 0;
                }
            }
            DrawPreview((GetCurrentPage()));
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            e.Cancel = !CanFormClose;
            base.OnFormClosing(e);
        }
        /// <summary>
        /// Runs only when a process delegate was given and this document object has not been seen
        /// yet. The delegate's pages replace the contents of the existing page list through Clear
        /// and then AddRange, so the package keeps the same document object, and that object is the
        /// one recorded.
        /// </summary>
        private void ProcessDocument(PrintEngine.PrintPackage Package)
        {
            if (ProcessDelegate != null)
            {
                if (!ProcessedDocumentOutlines.Contains(Package.Document))
                {
                    DocumentOutline o = ProcessDelegate(Package);
                    Package.Document.Pages.Clear();
                    Package.Document.Pages.AddRange(o.Pages);
                    ProcessedDocumentOutlines.Add(Package.Document);
                }
            }
        }

        /// <summary>
        /// A failure to read the entry assembly's icon is swallowed, and the form keeps its default
        /// icon. Packages becomes a new list holding the engine's packages, or an empty list when
        /// the engine has none.
        /// </summary>
        public TfrmPrintPreview(PrintEngine.ProcessDocumentDelegate processDelegate, PrintEngine.ProcessDocumentDelegate passProcessDelegate, PrintEngine Engine)
        {
            try
            {
                this.Icon = Icon.ExtractAssociatedIcon(Assembly.GetEntryAssembly().Location);
            }
            catch { }
            ProcessDelegate = processDelegate;
            PageProcessDelegate = passProcessDelegate;
            this.Engine = Engine;
            if(Engine.AllPrintPackages != null)
            {
                Packages = new List<PrintEngine.PrintPackage>(Engine.AllPrintPackages);
            }
            else
            {
                Packages = new List<PrintEngine.PrintPackage>();
            }
            
            this.InitializeComponent();
        }

        /// <summary>
        /// The wait panel is shown and the toolbar disabled before the worker starts, so the user
        /// cannot navigate or print during the build.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            pnlWaitDialog.Visible = true;
            SetToolbarStatus(false);
            bgWorker = new BackgroundWorker();
            bgWorker.DoWork += this.BgWorker_DoWork;
            bgWorker.RunWorkerCompleted += this.BgWorker_RunWorkerCompleted;
            bgWorker.RunWorkerAsync();
            base.OnShown(e);
        }

        private void SetToolbarStatus(bool enabled)
        {
            toolStrip1.Enabled = enabled;
        }
        
        /// <summary>
        /// Its order of steps matters: numbering, then page size from the first page's orientation,
        /// then options, then drawing. The inner finally shows the page and re-enables the toolbar
        /// even if drawing throws. The outer finally disposes the worker and allows the form to
        /// close in every case.
        /// </summary>
        private void BgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                bgWorker.DoWork -= this.BgWorker_DoWork;
                bgWorker.RunWorkerCompleted -= this.BgWorker_RunWorkerCompleted;
                
                this.setPagenumbering();
                this.SetupPage();
                this.LoadOptions();
                try
                {
                    if (GetCurrentPage() != null)
                    {
                        this.DrawPreview(GetCurrentPage());
                    }
                }
                finally
                {
                    RenderPage.Visible = true;
                    pnlWaitDialog.Visible = false;
                    SetToolbarStatus(true);
                    Cursor.Current = Cursors.Default;
                }
            }
            finally
            {
                bgWorker.Dispose();
                CanFormClose = true;
            }
        }

        /// <summary>
        /// Runs on the worker thread and initialises the render control with the engine.
        /// </summary>
        private void BgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            this.RenderPage.Init(Engine, null);
        }

        /// <summary>
        /// When right-hand options are enabled, this adds a bordered frame for each package. Each
        /// frame holds a checkbox for every page that is not Required, plus a title label. Controls
        /// docked Top are laid out with the last one added taking the top, so the label added after
        /// the checkboxes sits above them. The side panel is hidden when options are off or when no
        /// package has an optional page.
        /// </summary>
        private void LoadOptions()
        {
            int OptionsPanelHeight = 0;
            if (Engine.ShowRightHandPrintOptions)
            {
                bool HasOptions = false;
                foreach (PrintEngine.PrintPackage Package in Packages)
                {
                    int Height = 0;
                    Panel pnlOptionsFrame = new Panel()
                    {
                        BorderStyle = BorderStyle.FixedSingle,
                        Dock = DockStyle.Top,
                        Padding = new Padding(5),
                        AutoSize = true,
                        AutoSizeMode = AutoSizeMode.GrowAndShrink
                    };

                    OptionsPanelHeight = 0;
                    foreach (PageEntity page in Package.Document.Pages)
                    {
                        if(page.RequiredmentType != PageEntity.ePageRequirmentType.Required)
                        {
                            CheckBox cb = new CheckBox();
                            cb.Text = page.Title;
                            cb.Checked = true;
                            cb.Tag = new DocumentPageHolder() { Document = Package.Document, Page = page };
                            cb.CheckedChanged += new EventHandler(this.Cb_CheckedChanged);
                            // Measures the wrapped title at the checkbox's current size. The
                            // height then grows to fit the text plus padding and margins, and
                            // never shrinks. For example, text 30 high with margins of 3 and 3 and
                            // no padding needs 36.
                            Size textsize = TextRenderer.MeasureText(page.Title, cb.Font, cb.Size, TextFormatFlags.WordBreak);

                            int controlHeight = textsize.Height + (cb.Padding.Top + cb.Padding.Bottom + cb.Margin.Top + cb.Margin.Bottom);
                            if (controlHeight > cb.Height)
                            {
                                cb.Height = controlHeight;
                            }
                            cb.Dock = DockStyle.Top;
                            pnlOptionsFrame.Controls.Add(cb);

                            OptionsPanelHeight += cb.Height;
                            HasOptions = true;
                        }
                    }
                    
                    Label lb = new Label()
                    {
                        Text = Package.Document.Title,
                        Dock = DockStyle.Top,
                        BackColor = Color.White,
                        Padding = new Padding(3),
                        AutoSize = false,
                    };

                    // Uses the same measure-and-grow step as the checkboxes, here for the package
                    // title label.
                    Size textSize = TextRenderer.MeasureText(Package.Document.Title, lb.Font, lb.Size, TextFormatFlags.WordBreak);

                    int ControlsHeight = textSize.Height + (lb.Padding.Top + lb.Padding.Bottom + lb.Margin.Top + lb.Margin.Bottom);
                    if (ControlsHeight > lb.Height)
                    {
                        lb.Height = ControlsHeight;
                    }


                    Height += lb.Height;
                    pnlOptionsFrame.Controls.Add(lb);


                    Height += OptionsPanelHeight;

                    pnlOptions.Controls.Add(pnlOptionsFrame);
                }
                if (!HasOptions)
                {
                    panel2.Visible = false;
                }
            }
            else
            {
                panel2.Visible = false;
            }
        }

        private bool PageStatesChange
        {
            get
            {
                return _PageStatesChanges;
            }
            set
            {
                _PageStatesChanges = value;
            }
        }
        public class DocumentPageHolder
        {
            public DocumentOutline Document { get; set; }
            public PageEntity Page { get; set; }
        }

        /// <summary>
        /// Unticking removes the page from its document and records it in RemovedPages. Ticking
        /// appends the page back to the end of the document's page list. The RemovedPages checks
        /// stop a page from being removed or added twice. Afterwards every package's document is
        /// replaced by the page-pass delegate's result, the numbering is refreshed, and the view
        /// returns to the first page of the current package.
        /// </summary>
        private void Cb_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                CheckBox cb = (CheckBox)sender;
                DocumentPageHolder Holder = cb.Tag as DocumentPageHolder;
                if (Holder != null)
                {
                    if (cb.Checked)
                    {
                        if (RemovedPages.Contains(Holder.Page))
                        {
                            Holder.Document.Pages.Add(Holder.Page);
                            RemovedPages.Remove(Holder.Page);
                        }
                    }
                    else
                    {
                        if (!RemovedPages.Contains(Holder.Page))
                        {
                            RemovedPages.Add(Holder.Page);
                            Holder.Document.Pages.Remove(Holder.Page);
                        }
                    }

                    foreach (PrintEngine.PrintPackage Package in Packages)
                    {
                        Package.Document = PageProcessDelegate(Package);
                    }

                    this.setPagenumbering();
                    PackagePageIndex = 0;

                    this.DrawPreview((GetCurrentPage()));

                }
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged and also refreshes the toolbar numbering when the change is to
        /// PageNumber.
        /// </summary>
        private void RaisePropertyChange(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }

            if (name == nameof(PageNumber))
            {
                setPagenumbering();
            }
        }

        private void setPagenumbering()
        {
            lbOf.Text = this.PageCount;
            tbPageNumber.Text = this.PageNumber.ToString();
        }       

        /// <summary>
        /// This is called only after the background build, so the display size follows the
        /// orientation of the first page shown, or portrait when there is no page. Landscape swaps
        /// the two values. Each value is rounded up to whole pixels, so 1122.24 becomes 1123 and
        /// 793.92 becomes 794.
        /// </summary>
        private void SetupPage()
        {
            if (GetCurrentPage()?.Landscape ?? false)
            {
                this.DisplayWidth = 1122.24f;
                this.DisplayHeight = 793.92004f;
            }
            else
            {
                this.DisplayHeight = 1122.24f;
                this.DisplayWidth = 793.92004f;
            }

            this.RenderPage.SetPageSize((int)Math.Ceiling(this.DisplayWidth), (int)Math.Ceiling(this.DisplayHeight));
        }

        private void Draw()
        {
            this.RenderPage.Invalidate();
        }

        /// <summary>
        /// Clears to white and renders PreviewPage with a renderer bound to the current document.
        /// </summary>
        private void PnlPage_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.Clear(Color.White);
            MEGARenderer Renderer = new MEGARenderer(new GdiGraphicsCanvas(e.Graphics), new RenderOptions(), GetCurrentDocument(), BaseRenderer.eRenderMode.FinalOutput);
            Engine.RenderAll(this.PreviewPage, Renderer);
        }

        /// <summary>
        /// Refreshes the numbering, hands the current document and the page to the render control,
        /// remembers the page for painting, and recentres it.
        /// </summary>
        public void DrawPreview(PageEntity page)
        {
            this.setPagenumbering();
            RenderPage.SetCurrentPage(GetCurrentDocument(), page);
            this.PreviewPage = page;
            CentralisePage();
        }

        protected override void OnResizeEnd(EventArgs e)
        {
            CentralisePage();
            base.OnResizeEnd(e);
        }

        /// <summary>
        /// Centres only horizontally, using integer halves. For example, a panel 1186 wide and a
        /// page 794 wide give 593 - 397 = 196.
        /// </summary>
        private void CentralisePage()
        {
            RenderPage.Left = (panel1.Width / 2) - (RenderPage.Width / 2);
        }

        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            MoveNext();
        }

        private void toolStripButton2_Click(object sender, EventArgs e)
        {
            MovePrev();
        }

        /// <summary>
        /// Renders a clone of the page rather than the page object held in the document or the
        /// print snapshot.
        /// </summary>
        private void InternalRender(Graphics g, IRenderer renderer, RootEntity Page)
        {
            g.Clear(Color.White);
            RootEntity DocClone = (RootEntity)Page.Clone();
            this.Engine.RenderAll(DocClone, renderer);
        }
        /// <summary>
        /// Every package is laid out first, then each page becomes one A4 PDF page with that page's
        /// orientation. The font resolver is set before any drawing, and the canvas cache is
        /// cleared once all pages are drawn. The whole PDF is built before the save dialog appears,
        /// even if the user then cancels. A failed save is reported in a warning box and does not
        /// throw.
        /// </summary>
        private void toolStripButton3_Click(object sender, EventArgs e)
        {
            PdfDocument Doc = new PdfDocument();

            PrintPreviewContainer.SetFontResolver();
            foreach (PrintEngine.PrintPackage Package in Packages)
            {
                ProcessDocument(Package);
                foreach (var page in Package.Document.Pages)
                {
                    PdfPage p = Doc.AddPage();
                    p.Size = PdfSharp.PageSize.A4;
                    p.Orientation = page.Landscape ? PdfSharp.PageOrientation.Landscape : PdfSharp.PageOrientation.Portrait;
                    MEGARenderer Renderer = new MEGARenderer(new PdfGraphicsCanvas(XGraphics.FromPdfPage(p)), new RenderOptions(), Package.Document, BaseRenderer.eRenderMode.FinalOutput);
                    this.Engine.RenderAll(page, Renderer);
                }
            }

            PdfGraphicsCanvas.ClearCache();

            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = "Portable Document Format (*.pdf)|*.pdf";
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        Doc.Save(dlg.FileName);

                        if (MessageBox.Show(
                            "Would you like to view the created PDF?",
                            "View",
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            ProcessStartInfo info = new ProcessStartInfo(dlg.FileName);
                            Process.Start(info);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(
                            string.Format("Error Saving PDF: {0}", ex.Message),
                            "PDF",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                    }
                }
            }
        }

        private void toolStripButton4_Click(object sender, EventArgs e)
        {
            RenderPage.ZoomIn();
        }

        private void toolStripButton5_Click(object sender, EventArgs e)
        {
            RenderPage.ZoomOut();
        }

        private List<PageEntity> PreparePagesToSentToPrinter()
        {
            // A range chosen in the print setup dialog counts pages of the current document, as
            // the dialog offers it; the selection is the current document.
            switch (Doc.PrinterSettings.PrintRange)
            {
                case PrintRange.CurrentPage:
                    return new List<PageEntity>() { GetCurrentPage() };
                case PrintRange.Selection:
                    return new List<PageEntity>(GetCurrentDocument().Pages);
                case PrintRange.SomePages:
                    // FromPage and ToPage are 1-based and inclusive. For example, 2 to 4 skips 1
                    // page and takes 3, which gives pages 2, 3 and 4 of the current document.
                    return GetCurrentDocument().Pages.Skip(Doc.PrinterSettings.FromPage - 1).Take(Doc.PrinterSettings.ToPage - Doc.PrinterSettings.FromPage + 1).ToList();
            }

            // Any other range, including AllPages, collects every page of every package in package
            // order.
            List<PageEntity> Pages = new List<PageEntity>();
            foreach (PrintEngine.PrintPackage Package in Packages)
            {
                // A package not shown yet is laid out first, so its continuation and repeating
                // pages are printed too.
                ProcessDocument(Package);
                Pages.AddRange(Package.Document.Pages);
            }

            return Pages;
        }

        private void btnPrint_Click(object sender, EventArgs e)
        {
            Print();
        }

        /// <summary>
        /// Handlers are attached for each job and removed again in Doc_EndPrint, so repeated prints
        /// do not add duplicate handlers.
        /// </summary>
        private void Print()
        {
            Doc.QueryPageSettings += this.Doc_QueryPageSettings;
            Doc.PrintPage += this.Doc_PrintPage;
            Doc.BeginPrint += this.Doc_BeginPrint;
            Doc.EndPrint += this.Doc_EndPrint;
            Doc.Print();
        }

        private void Doc_EndPrint(object sender, PrintEventArgs e)
        {
            Doc.QueryPageSettings -= this.Doc_QueryPageSettings;
            Doc.PrintPage -= this.Doc_PrintPage;
            Doc.BeginPrint -= this.Doc_BeginPrint;
            Doc.EndPrint -= this.Doc_EndPrint;
        }

        /// <summary>
        /// Snapshots the pages of the chosen range (all pages of all packages in package order by
        /// default) at the start of the job; a range with no pages cancels the job.
        /// PageCounter indexes this snapshot in both QueryPageSettings and PrintPage.
        /// </summary>
        private void Doc_BeginPrint(object sender, PrintEventArgs e)
        {
            AllPages = new List<PageEntity>(PreparePagesToSentToPrinter());
            PageCounter = 0;
            MaxPages = AllPages.Count;
            e.Cancel = MaxPages == 0;
        }

        /// <summary>
        /// Sets the orientation of the page about to be printed. PageCounter is not advanced here,
        /// so it still points to the page PrintPage will draw next.
        /// </summary>
        private void Doc_QueryPageSettings(object sender, QueryPageSettingsEventArgs e)
        {
            e.PageSettings.Landscape = AllPages[PageCounter].Landscape;
        }

        /// <summary>
        /// Searches the packages in order, laying out each one first, and returns the first
        /// document whose page list contains this page object. It returns null when no document
        /// holds the page.
        /// </summary>
        private DocumentOutline GetDocumentFromPage(PageEntity p)
        {
            foreach (PrintEngine.PrintPackage Package in Packages)
            {
                ProcessDocument(Package);
                if (Package.Document.Pages.Contains(p))
                {
                    return Package.Document;
                }
            }
            return null;
        }
        /// <summary>
        /// Draws the snapshot page with its document's scale, pixel units and anti-aliasing, then
        /// advances PageCounter. HasMorePages stays true until the counter reaches MaxPages. For
        /// example, with 3 pages the counter becomes 3 after the third page, and the job ends.
        /// </summary>
        private void Doc_PrintPage(object sender, PrintPageEventArgs e)
        {
            if(AllPages != null)
            {
                var Page = AllPages[PageCounter];
                var Doc = GetDocumentFromPage(Page);
                MEGARenderer r = new MEGARenderer(new GdiGraphicsCanvas(e.Graphics), new RenderOptions(), Doc, BaseRenderer.eRenderMode.FinalOutput);
                r.RenderScale = Doc.DocumentScale;
                RootEntity o = Page;
                e.Graphics.PageUnit = GraphicsUnit.Pixel;
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                InternalRender(e.Graphics, r, o);
                PageCounter += 1;

                if(PageCounter < MaxPages)
                {
                    e.HasMorePages = true;
                }
            }
            else
            {
                e.HasMorePages = false;
            }
        }

        /// <summary>
        /// Before showing the dialog, the range is set to cover the whole current document, from 1
        /// to its page count. The dialog edits the shared settings object. On OK those settings are
        /// applied to Doc, the view is invalidated, and printing starts at once.
        /// </summary>
        private void BtnPrintSettings_Click(object sender, EventArgs e)
        {
            using (PrintDialog dialog = new PrintDialog())
            {
                settings.ToPage = GetCurrentDocument().Pages.Count;
                settings.FromPage = 1;
                dialog.PrinterSettings = settings;
                dialog.ShowNetwork = true;
                dialog.AllowCurrentPage = true;
                dialog.AllowSomePages = true;
                dialog.AllowSelection = true;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    Doc.PrinterSettings = settings;
                    this.Draw();
                    Print();
                }

            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// RenderPage starts hidden, and the wait panel sits over it inside panel1 until the
        /// background build completes. The Print Setup Dialog button follows the Print button in
        /// the toolbar.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TfrmPrintPreview));
            PageInfo pageInfo1 = new PageInfo();
            RenderOptions renderOptions1 = new RenderOptions();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pnlWaitDialog = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.pnlOptions = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.panel3 = new System.Windows.Forms.Panel();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnPrint = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnPDF = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnPrev = new System.Windows.Forms.ToolStripButton();
            this.tbPageNumber = new System.Windows.Forms.ToolStripTextBox();
            this.lbOf = new System.Windows.Forms.ToolStripLabel();
            this.btnNext = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnZomIn = new System.Windows.Forms.ToolStripButton();
            this.btnZonout = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.RenderPage = new VisualPage();
            this.bsPreview = new System.Windows.Forms.BindingSource(this.components);
            this.panel1.SuspendLayout();
            this.pnlWaitDialog.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bsPreview)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.AutoScroll = true;
            this.panel1.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.panel1.Controls.Add(this.pnlWaitDialog);
            this.panel1.Controls.Add(this.RenderPage);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 26);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1186, 830);
            this.panel1.TabIndex = 0;
            // 
            // pnlWaitDialog
            // 
            this.pnlWaitDialog.BackColor = System.Drawing.Color.White;
            this.pnlWaitDialog.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlWaitDialog.Controls.Add(this.label2);
            this.pnlWaitDialog.Location = new System.Drawing.Point(463, 377);
            this.pnlWaitDialog.Name = "pnlWaitDialog";
            this.pnlWaitDialog.Size = new System.Drawing.Size(260, 76);
            this.pnlWaitDialog.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(55, 29);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(159, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Building document please wait...";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.pnlOptions);
            this.panel2.Controls.Add(this.label1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel2.Location = new System.Drawing.Point(1189, 26);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(200, 830);
            this.panel2.TabIndex = 1;
            // 
            // pnlOptions
            // 
            this.pnlOptions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlOptions.AutoScroll = true;
            this.pnlOptions.Location = new System.Drawing.Point(10, 25);
            this.pnlOptions.Name = "pnlOptions";
            this.pnlOptions.Size = new System.Drawing.Size(178, 793);
            this.pnlOptions.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 7);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(67, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Print Options";
            // 
            // splitter1
            // 
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Right;
            this.splitter1.Location = new System.Drawing.Point(1186, 26);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(3, 830);
            this.splitter1.TabIndex = 2;
            this.splitter1.TabStop = false;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.toolStrip1);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(1389, 26);
            this.panel3.TabIndex = 3;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnPrint,
            this.toolStripButton1,
            this.toolStripSeparator1,
            this.btnPDF,
            this.toolStripSeparator2,
            this.btnPrev,
            this.tbPageNumber,
            this.lbOf,
            this.btnNext,
            this.toolStripSeparator3,
            this.btnZomIn,
            this.btnZonout});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1389, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "Print Toolstrip";
            // 
            // btnPrint
            // 
            this.btnPrint.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnPrint.Image = ((System.Drawing.Image)(resources.GetObject("btnPrint.Image")));
            this.btnPrint.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.Size = new System.Drawing.Size(23, 22);
            this.btnPrint.Text = "Print";
            this.btnPrint.Click += new System.EventHandler(this.btnPrint_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // btnPDF
            // 
            this.btnPDF.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnPDF.Image = ((System.Drawing.Image)(resources.GetObject("btnPDF.Image")));
            this.btnPDF.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPDF.Name = "btnPDF";
            this.btnPDF.Size = new System.Drawing.Size(23, 22);
            this.btnPDF.Text = "PDF";
            this.btnPDF.Click += new System.EventHandler(this.toolStripButton3_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // btnPrev
            // 
            this.btnPrev.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnPrev.Image = ((System.Drawing.Image)(resources.GetObject("btnPrev.Image")));
            this.btnPrev.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPrev.Name = "btnPrev";
            this.btnPrev.Size = new System.Drawing.Size(23, 22);
            this.btnPrev.Text = "Previous Page";
            this.btnPrev.Click += new System.EventHandler(this.toolStripButton2_Click);
            // 
            // tbPageNumber
            // 
            this.tbPageNumber.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tbPageNumber.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.tbPageNumber.Name = "tbPageNumber";
            this.tbPageNumber.Size = new System.Drawing.Size(25, 25);
            this.tbPageNumber.Text = "1";
            this.tbPageNumber.TextBoxTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // lbOf
            // 
            this.lbOf.Name = "lbOf";
            this.lbOf.Size = new System.Drawing.Size(27, 22);
            this.lbOf.Text = "of 1";
            // 
            // btnNext
            // 
            this.btnNext.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnNext.Image = ((System.Drawing.Image)(resources.GetObject("btnNext.Image")));
            this.btnNext.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(23, 22);
            this.btnNext.Text = "Next Page";
            this.btnNext.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // btnZomIn
            // 
            this.btnZomIn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnZomIn.Image = ((System.Drawing.Image)(resources.GetObject("btnZomIn.Image")));
            this.btnZomIn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnZomIn.Name = "btnZomIn";
            this.btnZomIn.Size = new System.Drawing.Size(23, 22);
            this.btnZomIn.Text = "Zoom In";
            this.btnZomIn.Click += new System.EventHandler(this.toolStripButton4_Click);
            // 
            // btnZonout
            // 
            this.btnZonout.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnZonout.Image = ((System.Drawing.Image)(resources.GetObject("btnZonout.Image")));
            this.btnZonout.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnZonout.Name = "btnZonout";
            this.btnZonout.Size = new System.Drawing.Size(23, 22);
            this.btnZonout.Text = "Zoom Out";
            this.btnZonout.Click += new System.EventHandler(this.toolStripButton5_Click);
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton1.Image")));
            this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton1.Text = "Print Setup Dialog";
            this.toolStripButton1.Click += new System.EventHandler(this.BtnPrintSettings_Click);
            // 
            // RenderPage
            // 
            this.RenderPage.AllowDrop = true;
            this.RenderPage.BackColor = System.Drawing.Color.White;
            this.RenderPage.BGOpacity = 100F;
            this.RenderPage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.RenderPage.CheckCanShowEquipmentActionLists = null;
            this.RenderPage.DisplayMode = VisualPage.eDisplayMode.Preview;
            this.RenderPage.IsLocked = false;
            this.RenderPage.Location = new System.Drawing.Point(22, 25);
            this.RenderPage.Name = "RenderPage";
            this.RenderPage.Page = null;
            this.RenderPage.PageInfo = pageInfo1;
            renderOptions1.DebugRectangles = false;
            renderOptions1.DrawBackgroundUnderlay = false;
            renderOptions1.DrawGrid = true;
            renderOptions1.DrawPageBounds = true;
            renderOptions1.PrintMode = BaseRenderer.ePrintMode.Print;
            this.RenderPage.RendererOptions = renderOptions1;
            this.RenderPage.ShowComponentGuides = false;
            this.RenderPage.Size = new System.Drawing.Size(1091, 636);
            this.RenderPage.TabIndex = 0;
            this.RenderPage.Visible = false;
            this.RenderPage.Zoom = 1F;
            // 
            // bsPreview
            // 
            this.bsPreview.DataSource = typeof(TfrmPrintPreview);
            // 
            // TfrmPrintPreview
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1389, 856);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel3);
            this.Name = "TfrmPrintPreview";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Garrora Print Preview";
            this.panel1.ResumeLayout(false);
            this.pnlWaitDialog.ResumeLayout(false);
            this.pnlWaitDialog.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bsPreview)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
