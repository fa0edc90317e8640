/*
 * Shows one document page on screen by drawing it through a print engine at a zoom. Init supplies
 * the engine and optionally a document, SetPageSize sets the page's size at zoom 1, and
 * SetCurrentPage picks the document and page to draw. Every zoom or size change resizes the
 * control to page size times zoom and repaints. OnPaint draws only the background until the
 * engine, document and page are all set.
 */
using Garrora.Printing.Renderers;
using Garrora.Printing.Shared.Document;
using Garrora.Printing.Shared.Entities;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Garrora.Printing
{
    /// <summary>
    /// A control that shows one page of a document as it prints, at a zoom.
    /// </summary>
    public class VisualPage : UserControl
    {
        public enum eDisplayMode
        {
            Preview,
            Design
        }

        /// <summary>
        /// Zoom moves in fixed 0.25 steps; ZoomOut stops at MIN_ZOOM, and ZoomIn has no upper
        /// limit. For example, from 0.5 ZoomOut gives 0.25, and a second ZoomOut stays at 0.25.
        /// </summary>
        private const float ZOOM_STEP = 0.25f;
        private const float MIN_ZOOM = 0.25f;

        private PrintEngine Engine;
        private int PageWidth;
        private int PageHeight;

        public DocumentOutline Document { get; private set; }
        public PageEntity Page { get; set; }
        public PageInfo PageInfo { get; set; } = new PageInfo();
        public RenderOptions RendererOptions { get; set; } = new RenderOptions();
        public eDisplayMode DisplayMode { get; set; }
        public float Zoom { get; set; } = 1f;
        public float BGOpacity { get; set; } = 100f;
        public bool IsLocked { get; set; }
        public bool ShowComponentGuides { get; set; }
        public Func<bool> CheckCanShowEquipmentActionLists { get; set; }

        public VisualPage()
        {
            DoubleBuffered = true;
            // All drawing happens in OnPaint into a buffer, and ResizeRedraw repaints whenever
            // ApplyZoom changes the size.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        }

        /// <summary>
        /// Takes the engine that draws the pages and, when given, the document shown.
        /// </summary>
        public void Init(PrintEngine engine, DocumentOutline document)
        {
            Engine = engine;
            // A null document keeps any document already set, so the caller can set it later
            // through SetCurrentPage.
            if (document != null)
                Document = document;
        }

        /// <summary>
        /// Page size in pixels at zoom 1 (A4 is 794 x 1123).
        /// </summary>
        public void SetPageSize(int width, int height)
        {
            PageWidth = width;
            PageHeight = height;
            PageInfo.pageWidth = width;
            PageInfo.pageHeight = height;
            // These conversions assume 96 pixels per inch, so 794 x 1123 pixels gives about 8.27 x
            // 11.70 inches.
            PageInfo.pageWidth_Inch = width / 96f;
            PageInfo.pageHeight_Inch = height / 96f;
            PageInfo.pageBounds = new RectangleF(0, 0, width, height);
            ApplyZoom();
        }

        public void SetCurrentPage(DocumentOutline document, PageEntity page)
        {
            Document = document;
            Page = page;
            Invalidate();
        }

        public void ZoomIn()
        {
            Zoom += ZOOM_STEP;
            ApplyZoom();
        }

        public void ZoomOut()
        {
            Zoom = Math.Max(MIN_ZOOM, Zoom - ZOOM_STEP);
            ApplyZoom();
        }

        private void ApplyZoom()
        {
            // Before SetPageSize both sizes are zero, so a zoom change only repaints. Rounding is
            // upward: a width of 794 at zoom 1.25 is 992.5, which becomes 993.
            if (PageWidth > 0 && PageHeight > 0)
                Size = new Size((int)Math.Ceiling(PageWidth * Zoom), (int)Math.Ceiling(PageHeight * Zoom));
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The control is cleared first so that the background still shows when the method
            // returns early.
            e.Graphics.Clear(BackColor);
            if (Engine == null || Document == null || Page == null)
                return;
            e.Graphics.PageUnit = GraphicsUnit.Pixel;
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // Drawn as a replay (Pass): the screen is painted again and again, and only the output
            // render records where rows broke.
            using (MEGARenderer renderer = new MEGARenderer(new GdiGraphicsCanvas(e.Graphics), RendererOptions, Document, BaseRenderer.eRenderMode.Pass))
            {
                // Document scale and zoom are multiplied, so scale 1 at zoom 1.5 draws at 1.5.
                renderer.RenderScale = Document.DocumentScale * Zoom;
                Engine.RenderAll(Page, renderer);
            }
        }
    }
}
