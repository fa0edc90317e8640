/*
 * Renders a project's electrical model on a Windows Forms control: supplies, distribution boards,
 * circuits, free-text comments and location zones. It turns mouse, drag-and-drop and context-menu
 * input into edits of that model or into events for the host. Painting drives layout: when the
 * project reports IsDirty, LayoutDrawing places the nodes recursively, records each column's nodes
 * in Project.ProcessedBoardsAtLevel and rebuilds zones and the board summary, and the cable
 * drawing that follows reads those positions and level lists. FlowLayout uses the computed X/Y and
 * only pans, while Simplified uses X_Simplified/Y_Simplified, which the user can drag. Every hit
 * test maps screen pixels to model inches by removing PanOffset, dividing by 96 and dividing by
 * Zoom.
 */
using ElectricalDesigner.Core;
using ElectricalDesigner.Core.DragDrop;
using ElectricalDesigner.Core.Project;
using ElectricalDesigner.Core.Wiring;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.DBD;

namespace ElectricalDesigner.Controls
{
    /// <summary>
    /// The control holds one Project reference plus mutable view state: zoom, pan, the current drag
    /// target and the last pointer position. Menu handlers read their target node from the Tag of
    /// the context menu that was opened, so a click handler must set Tag before calling Show.
    /// </summary>
    public class Canvas : System.Windows.Forms.UserControl
    {
        private const string NO_PROJECT_SELECTED = "No project selected";
        public const string RENDER_FONT = "Segoe UI";

        #region Properties and Fields

        /// <summary>
        /// Raised from OnMouseClick in FlowLayout for the node under the pointer, for left and
        /// right clicks alike, before any context menu opens.
        /// </summary>
        public event onItemClickedHandler OnItemClick;
        public delegate void onItemClickedHandler(BaseNode node);

        /// <summary>
        /// Raised from OnDragDrop with the dragged node type and the node under the drop point; the
        /// target is null when the drop lands on empty canvas.
        /// </summary>
        public event onItemDroppedHandler OnItemDropped;
        public delegate void onItemDroppedHandler(Type droppedNodeType, BaseNode target, DragDropInfo ddInfo);

        /// <summary>
        /// Raised for the node or comment under a double click; nothing is raised over empty
        /// canvas.
        /// </summary>
        public event onItemDoubleClickedHandler OnItemDoubleClick;
        public delegate void onItemDoubleClickedHandler(BaseNode node);

        /// <summary>
        /// Only affects FlowLayout, and an empty title is skipped either way.
        /// </summary>
        public bool ShowProjectTitle { get; set; } = true;
        private Project Project { get; set; }
        /// <summary>
        /// Scale applied after the pan translation in OnPaint and divided out of every
        /// screen-to-model conversion. Only ZoomIn and ZoomOut change it, in steps of 0.1.
        /// </summary>
        public float Zoom { get; private set; } = 1f;
        /// <summary>
        /// Column width in inches, returned by GetMaxWidthAtLevel; a node's flow X is this value
        /// times its column level.
        /// </summary>
        public float GridSpacingX { get; set; } = 2f;
        /// <summary>
        /// Pan in screen pixels. OnPaint translates by it before scaling, so it is not multiplied
        /// by Zoom.
        /// </summary>
        private PointF PanOffset = new PointF(0, 0);
        /// <summary>
        /// Horizontal distance in drawing units between a cable's end point and its last bezier
        /// control point; OnPaint resets it to 80 before cables are drawn.
        /// </summary>
        private float bezierOffset = 20;
        /// <summary>
        /// Holds one of three things, depending on the last input. When panning it is the pan
        /// anchor (pointer minus PanOffset). When moving a node it is the raw pointer position of
        /// the previous drag step. After a right click it is the raw click location, which
        /// AddCommentnode later converts to model coordinates.
        /// </summary>
        private PointF MouseDownPoint = new PointF(0, 0);
        /// <summary>
        /// Node or comment grabbed by the last left press in Simplified mode; it stays set after
        /// release and is replaced on the next press.
        /// </summary>
        private BaseNode SelectedNode { get; set; }
        public eDisplayMode DisplayMode { get; set; }
        private ContextMenuStrip cmBoardOptions;
        private System.ComponentModel.IContainer components;
        private ToolStripMenuItem mnuRemoveBoardFromSystem;
        public bool UseBezier { get; set; } = true;
        /// <summary>
        /// When true, layout hides circuits that have no children and packs the remaining rows
        /// together.
        /// </summary>
        public bool HideNoSupplyingCircuits { get; set; }
        public CableRenderer CableRenderer { get; set; } = new CableRenderer();
        private ContextMenuStrip cmCircuitOptions;

        /// <summary>
        /// Loaded only in the constructor when the init flag is set. While it is null, DrawCable
        /// finds no description and draws no wiring label, except for code "o", which reads the
        /// board's own text.
        /// </summary>
        private List<Core.Wiring.WiringType> WiringTypes;
        private ToolStripMenuItem mnuSupply;
        private ToolStripMenuItem supplyNewBoardToolStripMenuItem;
        private ToolStripMenuItem addCircuitsToolStripMenuItem;
        /// <summary>
        /// Rebuilt at the end of each layout pass from the project model.
        /// </summary>
        private ReportOutput<BoardReport> BoardsummaryReport;
        private ContextMenuStrip cmCanvas;
        private ToolStripMenuItem addFreeTextBoxToolStripMenuItem;
        private ContextMenuStrip cmComment;
        private ToolStripMenuItem mnuRemoveFreeText;
        private ToolStripMenuItem addFreeTextToolStripMenuItem;
        private ToolStripMenuItem mnuRemoveNode;

        public bool ShowPageBoundries { get; set; }
        /// <summary>
        /// Turns on the dotted page outlines and, in Simplified mode, the per-node cable exit
        /// counts; it is also passed to CableRenderer on each paint.
        /// </summary>
        public bool ShowDebugInfo { get; set; }
        #endregion

        public Canvas() : base()
        {
            InitializeComponent();
            // Painting only in WM_PAINT with double buffering avoids flicker during drag repaints,
            // and ResizeRedraw repaints the whole control when it is resized.
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(ControlStyles.ResizeRedraw, true);
            this.UpdateStyles();
            // WiringTypes stays null when this flag is false.
            if (Garrora.TConst.GARRORA4_INIT_RUN)
            {
                this.WiringTypes = Core.Wiring.WiringType.GetList();
            }
        }

        /// <summary>
        /// Raises Zoom by 0.1 only while the result stays below 5, then repaints; at the limit the
        /// call does nothing.
        /// </summary>
        public void ZoomIn()
        {
            if (this.Zoom + 0.1f < 5f)
            {
                this.Zoom += 0.1f;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Lowers Zoom by 0.1 only while the result stays above zero, so the divisions by Zoom in
        /// hit testing never see zero or a negative value.
        /// </summary>
        public void ZoomOut()
        {
            if (this.Zoom - 0.1f > 0f)
            {
                this.Zoom -= 0.1f;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Replaces the displayed project and repaints; layout then runs in OnPaint only if the
        /// project reports IsDirty.
        /// </summary>
        public void SetProject(Project project)
        {
            Project = project;
            this.Invalidate();
        }

        /// <summary>
        /// The left button starts either a pan or a node drag; other buttons only pass through to
        /// the base handler.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (DisplayMode == eDisplayMode.FlowLayout)
                {
                    // Storing the pointer minus the current pan lets OnMouseMove set PanOffset to
                    // pointer minus this anchor, so the drawing follows the pointer exactly.
                    MouseDownPoint = new PointF(e.X - PanOffset.X, e.Y - PanOffset.Y);
                }
                else
                {
                    // Screen to model: remove the pan, convert pixels to inches at 96 per inch,
                    // then undo the zoom. Example: pointer x 296, pan 104 and Zoom 2 give
                    // (192/96)/2 = 1 inch.
                    float dx = ((e.X - PanOffset.X) / 96f)/Zoom;
                    float dy = ((e.Y - PanOffset.Y) / 96f)/Zoom;
                    SelectedNode = FindNodeAt(dx, dy);
                    // Comments are tried in list order and the first hit wins.
                    if (SelectedNode == null && Project != null)
                    {
                        foreach (var item in Project.Model.Comments)
                        {
                            if (item.HitTest(dx, dy, DisplayMode))
                            {
                                SelectedNode = item;
                                break;
                            }
                        }
                    }

                    // Empty space starts a pan with the pan-relative anchor; a hit stores the raw
                    // pointer instead, so the drag works in pure screen deltas.
                    if (SelectedNode == null)
                    {
                        MouseDownPoint = new PointF(e.X - PanOffset.X, e.Y - PanOffset.Y);
                    }
                    else
                    {
                        MouseDownPoint = new PointF(e.X, e.Y);
                    }
                }
            }
             
            base.OnMouseDown(e);
        }

        /// <summary>
        /// While the left button is held, either pans the view or moves the selected node in
        /// Simplified mode, repainting after each move event.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                float pox = e.X - MouseDownPoint.X;
                float poy = e.Y - MouseDownPoint.Y;
                if (DisplayMode == eDisplayMode.FlowLayout)
                {
                    // FlowLayout has no node dragging, so every left drag pans.
                    PanOffset = new PointF(pox, poy);
                }
                else
                {
                    if (SelectedNode == null)
                    {
                        PanOffset = new PointF(pox, poy);
                    }
                    else
                    {
                        // Previous and current pointer positions are converted without PanOffset
                        // because only their difference is used, and the pan would cancel out.
                        float sx = ((MouseDownPoint.X ) / 96f) / Zoom;
                        float sy = ((MouseDownPoint.Y ) / 96f) / Zoom;

                        float cx = ((e.X) / 96f) / Zoom;
                        float cy = ((e.Y) / 96f) / Zoom;

                        // Example: at Zoom 2, a 48 pixel move to the right gives 48/96/2 = 0.25
                        // inch added to X_Simplified.
                        float dx = cx - sx;
                        float dy = cy - sy;
                        System.Console.WriteLine(dx);
                        // Only the Simplified coordinates change; the FlowLayout X and Y stay
                        // under the control of the layout pass.
                        SelectedNode.X_Simplified += dx;
                        SelectedNode.Y_Simplified += dy;
                        // Resetting the reference point makes each move event add only the
                        // movement since the previous event, not the total since the press.
                        MouseDownPoint = new PointF(e.X, e.Y);
                    }
                }

                this.Invalidate();
            }

            base.OnMouseMove(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // Any non-negative delta, including zero, zooms in.
            if (e.Delta < 0)
            {
                ZoomOut();
            }
            else
            {
                ZoomIn();
            }
            base.OnMouseWheel(e);
        }

        /// <summary>
        /// Releasing the button needs no handling: pan and drag stop because OnMouseMove acts only
        /// while the left button is reported.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            // Doubleclick
            float dx = ((e.X - PanOffset.X) / 96f) / Zoom;
            float dy = ((e.Y - PanOffset.Y) / 96f) / Zoom;
            // Hit testing covers supply trees, unsupplied boards and comments, in that order, and
            // the deepest node wins inside a tree.
            BaseNode item = FindNodeAt(dx, dy);
            if (item != null)
            {
                OnItemDoubleClick?.Invoke(item);
            }
            else if (Project != null)
            {
                // Unlike FindNodeAt, this loop does not stop at the first hit and raises the event
                // once for each comment under the pointer.
                foreach (var cmp in Project.Model.Comments)
                {
                    if (cmp.HitTest(dx, dy, DisplayMode))
                    {
                        OnItemDoubleClick?.Invoke(cmp);
                    }
                }
            }
            base.OnMouseDoubleClick(e);
        }

        /// <summary>
        /// A right click opens the context menu that suits the node and the mode. The chosen node
        /// goes into the menu's Tag, where the menu handlers read it back.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            float dx = ((e.X - PanOffset.X) / 96f) / Zoom;
            float dy = ((e.Y - PanOffset.Y) / 96f) / Zoom;
            BaseNode item = FindNodeAt(dx, dy);
            // In FlowLayout both left and right clicks report the node; only right clicks open
            // menus.
            if (this.DisplayMode == eDisplayMode.FlowLayout)
            {
                if (item != null)
                {
                    OnItemClick?.Invoke(item);

                    if (e.Button == MouseButtons.Right)
                    {
                        DistributionBoard board = item as DistributionBoard;
                        if (board != null)
                        {
                            // A non-null item means Project is set, because FindNodeAt returns
                            // null without one. The menu text shows whether the board is still
                            // waiting in BoardPurgatory or already sits in a supply tree.
                            if (Project.BoardPurgatory.Contains(board))
                            {
                                mnuRemoveBoardFromSystem.Text = "Remove board from project";
                            }
                            else
                            {
                                mnuRemoveBoardFromSystem.Text = "Remove board from system";
                            }
                            cmBoardOptions.Tag = item;

                            cmBoardOptions.Show(Control.MousePosition);
                        }   
                        else if (item.CanAcceptChild(typeof(DistributionBoard)))
                        {
                            //Offer to supply boards if not circuit
                            mnuRemoveNode.Visible = item is MainSupply;
                            // Nodes that can take a board get the supply menu, and Remove is shown
                            // only for a MainSupply.
                            cmCircuitOptions.Tag = item;
                            cmCircuitOptions.Show(Control.MousePosition);
                            // Supplying an existing board needs at least one board in
                            // BoardPurgatory; the submenu itself is rebuilt in
                            // cmCircuitOptions_Opening.
                            mnuSupply.Enabled = Project.BoardPurgatory.Count > 0;
                            supplyNewBoardToolStripMenuItem.Enabled = true;
                        }
                        else if (item is MainSupply)
                        {
                            // A MainSupply that cannot take a board still gets the menu, with
                            // Remove visible.
                            mnuRemoveNode.Visible = item is MainSupply;
                            cmCircuitOptions.Tag = item;
                            cmCircuitOptions.Show(Control.MousePosition);
                            mnuSupply.Enabled = Project.BoardPurgatory.Count > 0;
                            supplyNewBoardToolStripMenuItem.Enabled = true;
                        }
                    }
                }
            }
            else
            {
                // Simplified mode raises no click event. Right clicks on a board or a comment open
                // the matching menu; right clicks elsewhere do nothing.
                if (e.Button == MouseButtons.Right)
                {
                    // The raw client point is kept for AddCommentnode, which places a new comment
                    // near it; OnMouseDown overwrites it only on the left button.
                    this.MouseDownPoint = e.Location;
                    if (item is DistributionBoard)
                    {
                        cmCanvas.Tag = item;
                        cmCanvas.Show(Control.MousePosition);
                    }
                    else if (item is DrawingComment)
                    {
                        cmComment.Tag = item;
                        cmComment.Show(Control.MousePosition);
                    }
                }
            }

            base.OnMouseClick(e);
        }

        /// <summary>
        /// Returns the first node whose HitTest accepts the model point in inches. It searches
        /// supply trees, then BoardPurgatory, then comments, and returns null when nothing matches
        /// or no project is set.
        /// </summary>
        private BaseNode FindNodeAt(float x, float y)
        {
            if (Project == null) return null;
            foreach (var item in Project.Model.ProjectSupplies)
            {
                BaseNode found = FindNodeAt(item, x, y);
                if (found != null)
                {
                    return found;
                }
            }

            // Unsupplied boards are drawn above the origin in OnPaint, so they need hit testing
            // too.
            foreach (var item in Project.BoardPurgatory)
            {
                BaseNode found = FindNodeAt(item, x, y);
                if (found != null)
                {
                    return found;
                }
            }

            foreach (var item in Project.Model.Comments)
            {
                if (item.HitTest(x,y, DisplayMode))
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Depth-first search that tests children before the node itself, so a circuit inside a
        /// board's rectangle is returned instead of the board.
        /// </summary>
        private BaseNode FindNodeAt(BaseNode current, float x, float y)
        {
            foreach (var item in current.Children)
            {
                BaseNode found = FindNodeAt(item, x, y);
                if (found != null)
                {
                    return found;
                }
            }
            // Reached only when no descendant matched.
            if (current.HitTest(x, y, DisplayMode))
            {
                return current;
            }            
            
            return null;
        }

        /// <summary>
        /// Draws a dotted grid of A4 landscape pages (11.69 by 8.27 inches) over the model bounds,
        /// scaled by the graphics DPI.
        /// </summary>
        private void DrawPageOutlines(Graphics g, RectangleF area)
        {
            float pageWidthInches = 11.69f;
            float pageHeightInches = 8.27f;
            float widthInches = area.Right * g.DpiX;
            float heightInches = area.Bottom * g.DpiY;
            float pageWidth = pageWidthInches * g.DpiX;
            float pageHeight = pageHeightInches * g.DpiY;
            // Page counts round up. Example: a right edge at 20 inches gives 20/11.69 = 1.71, so 2
            // pages across.
            int pagesAcross = (int)Math.Ceiling(((area.Right * g.DpiX) / pageWidth));
            int pagesDown = (int)Math.Ceiling(((area.Bottom * g.DpiY) / pageHeight));
            for (int i = 0; i < pagesAcross; i++)
            {
                for (int y = 0; y < pagesDown; y++)
                {
                    // Each outline is shifted up and left by a 0.15 inch margin but keeps the full
                    // page size.
                    float marginm = 0.15f * g.DpiX;
                    RectangleF pageRect = new RectangleF(i * pageWidth, y * pageHeight, pageWidth, pageHeight);
                    // Pages are tested against a rectangle from (0,0) to the bounds' right and
                    // bottom edges, so any part of the model at negative coordinates gets no
                    // outline.
                    if (pageRect.IntersectsWith(new RectangleF(0, 0, widthInches, heightInches)))
                    {
                        using (Pen p = new Pen(Color.LightGray, 1))
                        {
                            p.DashStyle = DashStyle.Dot;
                            g.DrawRectangle(p, pageRect.X - marginm, pageRect.Y - marginm, pageRect.Width, pageRect.Height);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Paints in layers: the background grid in screen space, then, under the pan and zoom
        /// transform, the title, optional page outlines, unsupplied boards, node trees, cables and,
        /// in Simplified mode, zones, comments and debug text. Later layers paint over earlier
        /// ones.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(Color.FromArgb(112, 128, 144));
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // Reset runs before any drawing in this paint and receives the project even when it is
            // null.
            CableRenderer.Reset(Project);
            CableRenderer.ShowDebugInfo = this.ShowDebugInfo;
            // The grid is filled before the transforms are applied, so it stays fixed while the
            // drawing pans and zooms.
            using (var gridBrush = new HatchBrush(HatchStyle.Cross, Color.FromArgb(114, 148, 182), Color.FromArgb(112, 128, 144)))
            {
                e.Graphics.FillRectangle(gridBrush, DisplayRectangle);
            }

            // Without a project, only a centered message is drawn.
            if (Project == null)
            {
                SizeF size = e.Graphics.MeasureString(NO_PROJECT_SELECTED, this.Font);
               
                e.Graphics.DrawString(NO_PROJECT_SELECTED, this.Font, Brushes.Blue, (this.Width / 2) - (size.Width/2), this.Height / 2 - (size.Height / 2));
            }
            else
            {
                float maxx = 0;
                float maxy = 0;

                // Layout runs only when the project reports changes; otherwise the positions from
                // the last layout pass are drawn as they are.
                if (Project.IsDirty)
                {
                    LayoutDrawing(out maxx,out maxy);
                }

                //Apply screen pan 
                e.Graphics.TranslateTransform(PanOffset.X, PanOffset.Y);
                // Translate, then scale: a drawn point p ends up at p*Zoom + PanOffset on screen,
                // which is what the hit-test formula inverts.
                e.Graphics.ScaleTransform(Zoom, Zoom);
                // The title is drawn at y = -50, above the layout origin, and is scaled and panned
                // with the drawing.
                if (!string.IsNullOrEmpty(Project.Title) && (DisplayMode == eDisplayMode.FlowLayout) && ShowProjectTitle) 
                {
                    using (Font f = new Font(RENDER_FONT, 18, FontStyle.Regular))
                    {
                        e.Graphics.DrawString(Project.Title, f, Brushes.White, new Point(0, -50));
                    }
                }
                var outline = Project.Model.GetBounds(DisplayMode);

                if (ShowDebugInfo)
                {
                    DrawPageOutlines(e.Graphics, outline);
                }

                // Unsupplied boards are placed in one row above the origin, each with its top at
                // minus (tallest height + 0.5) and spaced 0.5 apart. Example: heights 1 and 2 with
                // widths 1.5 and 1 give Y = -2.5 for both and X = 0 and 2. These positions are
                // rewritten on every paint, not by LayoutDrawing.
                if (Project.BoardPurgatory.Count > 0)
                {
                    float maxHeight = Project.BoardPurgatory.Max(o => o.Height) + 0.5f;
                    float px = 0;
                    foreach (var node in Project.BoardPurgatory)
                    {
                        node.Y = -(maxHeight);
                        node.X = px;
                        DrawItem(e.Graphics, node);
                        px += (node.Width ) + 0.5f;
                    }
                }

                //Draw items
                foreach (var node in Project.Model.ProjectSupplies)
                {
                    DrawItem(e.Graphics, node);
                }

                // Set here before any cable is drawn, because both DrawCable overloads read it for
                // the final bezier control point.
                this.bezierOffset = 80;

                //Draw cables
                foreach (var node in Project.Model.ProjectSupplies)
                {
                    DrawCable(e.Graphics, node);
                }

                // Zones, comments and debug exit counts exist only in the Simplified view.
                if (DisplayMode == eDisplayMode.Simplified)
                {
                    float pixelRatio = 96f;
                    foreach (Zone area in Project.Model.Zones)
                    {
                        using (Font f = new Font(RENDER_FONT, 8, FontStyle.Regular))
                        {
                            // Zone areas are in inches and are scaled by 96 here; the title sits
                            // 0.15 inch above the zone's top edge.
                            e.Graphics.DrawString(area.Title, f, Brushes.Black, area.Area.X * pixelRatio, (area.Area.Y - 0.15f) * pixelRatio);
                        }
                        using (Pen p = new Pen(Color.Red, 2))
                        {
                            p.LineJoin = LineJoin.Round;
                            p.DashStyle = DashStyle.Dash;
                            e.Graphics.DrawRectangle(p, area.Area.X * pixelRatio, area.Area.Y  * pixelRatio, area.Area.Width *pixelRatio, area.Area.Height*pixelRatio);
                        }
                    }

                    // Comments are drawn after the cables so they appear on top, and a comment
                    // with an attachment node gets a cable to it.
                    foreach (var cm in Project.Model.Comments)
                    {
                        cm.Draw(e.Graphics, eDisplayMode.Simplified);
                        if (cm.AtttachmentNode != null)
                        {
                            CableRenderer.DrawCableFromAToB(e.Graphics, cm, cm.AtttachmentNode);
                        }
                    }

                    if (ShowDebugInfo)
                    {
                        foreach (var item in CableRenderer.ExitLocations)
                        {
                            // The debug text shows how many cables leave each side of the node and
                            // is drawn 20 units above its Simplified position.
                            PointF pn = new PointF(item.Key.X_Simplified * e.Graphics.DpiX, (item.Key.Y_Simplified * e.Graphics.DpiY)-20);

                            string txt = string.Format("Top:{0}, Right:{1}, Bottom:{2}, Left:{3}", item.Value.TopCount, item.Value.RightCount, item.Value.BottomCount, item.Value.LeftCount);
                            e.Graphics.DrawString(txt, this.Font,Brushes.Purple, pn);
                        }
                    }
                }
            }

            base.OnPaint(e);
        }

        /// <summary>
        /// Returns the smallest rectangle around the boards' Simplified positions, padded by 0.25
        /// inch on every side. Example: boards spanning x 1 to 3 and 4 to 5 give X = 0.75 and width
        /// 4.5. An empty list would leave the float extremes in place, so callers pass at least one
        /// board.
        /// </summary>
        private RectangleF GetBoundsFromList(List<DistributionBoard> boards)
        {
            float mx = float.MaxValue;
            float xx = float.MinValue;
            float my = float.MaxValue;
            float xy = float.MinValue;
            foreach (DistributionBoard board in boards)
            {
                if (board.X_Simplified < mx)
                {
                    mx = board.X_Simplified;
                }
                if (board.X_Simplified + board.Width_Simplified > xx)
                {
                    xx = board.X_Simplified + board.Width_Simplified;
                }

                if (board.Y_Simplified < my)
                {
                    my = board.Y_Simplified;
                }
                if (board.Y_Simplified + board.Height_Simplified > xy)
                {
                    xy = board.Y_Simplified + board.Height_Simplified;
                }
            }
            return new RectangleF(mx - 0.25f, my - 0.25f, (xx - mx) + 0.5f, (xy - my) + 0.5f);
        }

        /// <summary>
        /// Pre-order drawing: a node is drawn before its children, so the children appear on top of
        /// it.
        /// </summary>
        private void DrawItem(Graphics g, BaseNode node)
        {            
            node.Draw(g, DisplayMode);
            foreach (var item in node.Children)
            {
                DrawItem(g, item);
            }
        }


        /// <summary>
        /// Draws every cable in the subtree under node. In FlowLayout, a circuit that feeds
        /// something gets a cable from its row on the board's right edge to its first child, with
        /// an optional rating box and wiring label. In Simplified mode, CableRenderer draws the
        /// same pair. Either way, recursion visits every descendant.
        /// </summary>
        private void DrawCable(Graphics g, BaseNode node)
        {
            if (DisplayMode == eDisplayMode.FlowLayout)
            {
                Circuit circ = node as Circuit;
                if (circ != null)
                {
                    if (circ.Children.Count > 0)
                    {
                        // Only circuits that sit directly on a distribution board are drawn here;
                        // their children are still visited further down.
                        DistributionBoard board = circ.Parent as DistributionBoard;
                        if (board != null)
                        {
                            // Start point: the board's right edge at the circuit's row. The row
                            // index counts visible siblings only, so hidden circuits leave no
                            // gaps, and 0.075 inch moves the point down into the row.
                            float xe = (board.X + board.Width) * g.DpiX;
                            float ye = (board.Y + board.HeaderHeight + (DistributionBoard.ROW_HEIGHT * board.Children.FindAll(o=>o.Visible).IndexOf(circ)) + 0.075f) * g.DpiY;

                            // A blank rating or a rating of "0" means no rating box is drawn.
                            bool drawRating = !string.IsNullOrWhiteSpace(circ.RatedCurrent) && circ.RatedCurrent != "0";
                            string typeOfWiringDesc = "";
                            // Code "o" (either case) takes its description from the board's own
                            // other-wiring text. Any other code is looked up in WiringTypes, and a
                            // missing match or a null list gives an empty description and no
                            // label.
                            if (circ.TypeOfWiring?.ToLower() == "o")
                            {
                                typeOfWiringDesc = board.OtherTypeOfwiring;
                            }
                            else
                            {
                                typeOfWiringDesc = this.WiringTypes?.Find(o => o.Code == circ.TypeOfWiring)?.Description ?? "";
                            }
                            
                            bool drawWiring = !string.IsNullOrWhiteSpace(typeOfWiringDesc);
                            // Only the circuit's first child is connected.
                            BaseNode fusedNode = circ.Children[0];
                            if (fusedNode != null)
                            {
                                float xs = fusedNode.X * g.DpiX;
                                float ys = (fusedNode.Y + 0.075f) * g.DpiY;

                                if (UseBezier)
                                {
                                    // When a rating box is drawn, the curve starts at the box's
                                    // right edge, 0.15 inch further right, instead of underneath
                                    // it.
                                    float ctrlXOffset = drawRating ? 0.15f * g.DpiX : 0;
                                    using (Pen p = new Pen(Color.Gold, 3))
                                    {
                                        // A 3 pixel gold curve with a 1 pixel red curve on the
                                        // same points gives an outlined cable. The second control
                                        // point uses the child's OutputXOffset, and the third sits
                                        // bezierOffset to the left of the target.
                                        g.DrawBezier(p, new PointF(xe + ctrlXOffset, ye), new PointF(xe + fusedNode.OutputXOffset, ye), new PointF(xs - bezierOffset, ys), new PointF(xs, ys));
                                    }

                                    using (Pen p = new Pen(Color.Red, 1))
                                    {
                                        g.DrawBezier(p, new PointF(xe + ctrlXOffset, ye), new PointF(xe + fusedNode.OutputXOffset, ye), new PointF(xs - bezierOffset, ys), new PointF(xs, ys));
                                    }
                                }
                                else
                                {
                                    // Orthogonal routing gives each cable its own vertical lane so
                                    // cables from the same column do not overlap, and ixOutput
                                    // picks the lane. This first value is kept only when the board
                                    // is missing from its column list.
                                    bool below = ys > ye;
                                    int ixOutput = board.Children.Count - board.Children.IndexOf(circ);

                                    List<BaseNode> wide = new List<BaseNode>();
                                    // The nodes laid out in the board's column, in layout order,
                                    // which is top to bottom because each one is stacked below the
                                    // previous one.
                                    if (Project.ProcessedBoardsAtLevel.ContainsKey(board.LevelX))
                                    {
                                        wide = Project.ProcessedBoardsAtLevel[board.LevelX];
                                    }
                                    int boardIndex = wide.IndexOf(board);
                                    if (boardIndex >= 0)
                                    {
                                        
                                        // Targets at or above the start count their lanes from the
                                        // top of the column.
                                        if (!below)
                                        {
                                            // DrawCablesABOVE
                                            int numCablesAbove = 0;
                                            // Adds up the circuits that feed something on every
                                            // board above this one in the column.
                                            for (int index = 0; index < boardIndex; index++)
                                            {
                                                var dbd = wide[index] as DistributionBoard;
                                                if (dbd != null)
                                                {
                                                    numCablesAbove += dbd.Children.Count(o => o.Children.Count > 0);
                                                }
                                            }
                                            ixOutput = board.Children.IndexOf(circ);
                                            // Adds the feeding circuits above this one on the same
                                            // board, which assumes every board child is a Circuit
                                            // (the cast throws otherwise). Example: earlier boards
                                            // with 2 and 1 feeding circuits plus one earlier
                                            // feeding sibling give lane 4, which is 12 pixels out.
                                            List<Circuit> earlierSupplying = new List<Circuit>(board.Children.GetRange(0, ixOutput).ConvertAll(o => (Circuit)o).FindAll(o => o.Children.Count > 0));
                                            ixOutput = earlierSupplying.Count + numCablesAbove;
                                        }
                                        else
                                        {
                                            // Targets below the start count from the bottom, using
                                            // all feeding circuits on this board and on the boards
                                            // after it in the column.
                                            List<Circuit> intermediate = new List<Circuit>();
                                            for (int index = boardIndex; index < wide.Count; index++)
                                            {
                                                DistributionBoard dbd = wide[index] as DistributionBoard;
                                                if (dbd != null)
                                                {
                                                    intermediate.AddRange(dbd.Children.FindAll(o => o.Children.Count > 0).ConvertAll(x => (Circuit)x));
                                                }
                                            }

                                            // DrawCables BELOW
                                            int supplyingFromHere = intermediate.Count;
                                            List<BaseNode> boardSupplying = new List<BaseNode>(board.Children.FindAll(o => o.Children.Count > 0));
                                            int supplyingIndex = boardSupplying.IndexOf(circ);
                                            // This equals intermediate.Count +
                                            // boardSupplying.Count - supplyingIndex, so earlier
                                            // circuits on the board get wider lanes. Example: 3
                                            // feeding circuits here and 2 on later boards give
                                            // lanes 8, 7 and 6 for indices 0, 1 and 2.
                                            ixOutput = supplyingFromHere - (supplyingIndex - boardSupplying.Count);                                        
                                        }
                                    }


                                    // Three pixels per lane.
                                    float laneOffset = (ixOutput) * 3;
                                    using (Pen p = new Pen(Color.Gold, 1))
                                    {
                                        // Three segments: out from the board to the lane, along
                                        // the lane to the target's height, then into the target.
                                        g.DrawLine(p, new PointF(xe, ye), new PointF(xe + fusedNode.OutputXOffset + laneOffset, ye));
                                        g.DrawLine(p, new PointF(xe + fusedNode.OutputXOffset + laneOffset, ye), new PointF(xe + fusedNode.OutputXOffset + laneOffset, ys));
                                        g.DrawLine(p, new PointF(xe + fusedNode.OutputXOffset + laneOffset, ys), new PointF(xs, ys));
                                    }
                                }

                                //Calculate rating/wiring
                                float ye2 = (board.Y + board.HeaderHeight + (DistributionBoard.ROW_HEIGHT * board.Children.FindAll(o=>o.Visible).IndexOf(circ))) * g.DpiY;

                                // ye2 is the row top without the 0.075 inch offset. The rating box
                                // sits 0.015 inch below it and is 0.15 inch wide and 0.135 inch
                                // tall, with the rating centered inside and followed by A.
                                if (drawRating)
                                {  
                                    //Create box we want to draw ourselves into                                    
                                    RectangleF rect = new RectangleF(xe, ye2 + 0.015f, (0.15f) * g.DpiX, 0.135f*g.DpiY);
                                    g.FillRectangle(Brushes.White, rect);
                                    g.DrawRectangle(Pens.Black, rect.X, rect.Y, rect.Width, rect.Height);

                                    using (Font f = new Font(RENDER_FONT, 4, FontStyle.Regular))
                                    {
                                        using (StringFormat sf = new StringFormat())
                                        {
                                            sf.Alignment = StringAlignment.Center;
                                            sf.LineAlignment = StringAlignment.Center;
                                            g.DrawString(string.Format("{0}A", circ.RatedCurrent), f, Brushes.Black, rect, sf);
                                        }
                                    }

                                 
                                }
                                if (drawWiring)
                                {
                                    // The wiring label starts 0.2 inch right of the board edge,
                                    // past the rating box, is centered 0.0675 inch below the row
                                    // top, and reads code-description.
                                    float xc = xe + 0.2f * g.DpiX;
                                    float yc = 0.0675f * g.DpiY;

                                    using (Font f = new Font(RENDER_FONT, 6, FontStyle.Regular))
                                    {
                                        using (StringFormat sf = new StringFormat())
                                        {
                                            sf.Alignment = StringAlignment.Near;
                                            sf.LineAlignment = StringAlignment.Center;
                                            g.DrawString(string.Format("{0}-{1}", circ.TypeOfWiring, typeOfWiringDesc), f, Brushes.Black, xc, ye2 + yc, sf);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (node.GetType() != typeof(Circuit) && node.GetType() != typeof(DistributionBoard) && node.Children.Count > 0)
                {                    
                    //Overlapping board type hack
                    foreach (var item in node.Children)
                    {
                        // Nodes whose exact runtime type is neither Circuit nor DistributionBoard
                        // get a blue feed cable to each child; since the test compares exact
                        // types, subclasses of either type also land here.
                        DrawCable(g, node, item);
                    }
                }
            
                // All children are visited whatever this node was, so cables deeper in the tree
                // are still drawn.
                foreach (var item in node.Children)
                {
                    DrawCable(g, item);
                }
            }
            else
            {
                Circuit circ = node as Circuit;
                if (circ != null)
                {
                    // In Simplified mode, the same circuit-to-first-child pair is handed to
                    // CableRenderer for routing.
                    if (circ.Children.Count > 0 && circ.Parent is DistributionBoard)
                    {

                        BaseNode fusedNode = circ.Children[0];
                        if (fusedNode != null)
                        {
                            CableRenderer.DrawCableFromAToB(g, circ, fusedNode);
                        }
                    }
                }

           

                foreach (var item in node.Children)
                {
                    DrawCable(g, item);
                }
            }
        }

        /// <summary>
        /// Draws a FlowLayout feed to one child as a straight blue line from the feed's right edge
        /// at mid-height, out to the width of the widest node in its column, then a bezier into the
        /// child at its FeedOffsetY. Example: a 1 inch feed in a column whose widest node is 2.5
        /// inches gets a 1.5 inch straight run, so all feeds from one column start their curves at
        /// the same x.
        /// </summary>
        private void DrawCable(Graphics g, BaseNode feed, BaseNode fed)
        {
            float xe = (feed.X + feed.Width) * g.DpiX;
            float ye = (feed.Y + feed.Height / 2) * g.DpiY;

            float xs = fed.X * g.DpiX;
            float ys = (fed.Y + fed.FeedOffsetY) * g.DpiY;

            // Nothing is drawn for a feed whose column is missing from ProcessedBoardsAtLevel.
            if (Project.ProcessedBoardsAtLevel.ContainsKey(feed.LevelX))
            {
                float wide = Project.ProcessedBoardsAtLevel[feed.LevelX].Max(o => o.Width) * g.DpiX;
                wide -= (feed.Width * g.DpiX);
                g.DrawLine(Pens.Blue, new PointF(xe, ye), new PointF(xe + wide, ye));
                g.DrawBezier(Pens.Blue, new PointF(xe + wide, ye), new PointF(xe + wide + feed.OutputXOffset, ye),
                                       new PointF(xs - bezierOffset, ys), new PointF(xs, ys));
            }
        }

        /// <summary>
        /// Full layout pass: lays out each supply tree, then rebuilds zones and the board summary.
        /// ProcessedBoardsAtLevel is cleared before each supply, so after the loop it holds only
        /// the last supply's columns, which the cable drawing then reads.
        /// </summary>
        private void LayoutDrawing(out float maxx, out float maxy)
        {
            maxx = 0f;
            maxy = 1f;
           

            int item = 0;
            //Each panel starts at level zero
            float testMaxy = 0f;
            float levelOffsetY = 0f;
            foreach (var current in Project.Model.ProjectSupplies)
            {
                Project.ProcessedBoardsAtLevel.Clear();
                
                
                // Every supply starts at column 0, and its starting row is the previous supply's
                // bottom rounded up to a whole inch because testMaxy carries over. Example: a
                // first supply reaching 3.4 puts the second at 4.
                LayoutItem(current, item, System.Convert.ToInt32(Math.Ceiling(levelOffsetY)), ref testMaxy);
                levelOffsetY = testMaxy;
                if (levelOffsetY > maxx)
                {
                    maxy = levelOffsetY;
                }
            }
            // maxx is the last key in the level dictionary's key order.
            if (Project.ProcessedBoardsAtLevel.Count > 0)
                maxx = Project.ProcessedBoardsAtLevel.Keys.Last();

            //Lastly get zone    
            ProcessZones();
            // Zones are rebuilt after layout so they use the Simplified positions just seeded for
            // new nodes.
            LoadBoardsummary();
        }

        /// <summary>
        /// Builds the board summary report from the whole model and stores it in
        /// BoardsummaryReport.
        /// </summary>
        private void LoadBoardsummary()
        {
            NICBoardReport_FromObject proc = new NICBoardReport_FromObject(Project.Model);
            proc.Process();
            this.BoardsummaryReport = proc.GetReport();            
        }

        /// <summary>
        /// Rebuilds Project.Model.Zones from scratch by grouping all boards by Location. Each group
        /// becomes a zone titled with the location and sized by GetBoundsFromList. GroupBy yields
        /// no empty groups, so each bounds call gets at least one board.
        /// </summary>
        private void ProcessZones()
        {
            this.Project.Model.Zones.Clear();

            List<DistributionBoard> boardList = new List<DistributionBoard>();
            Project.Model.GetItemsOfType(ref boardList);
            if (boardList.Count > 0)
            {
                var byLocation = boardList.GroupBy(o => o.Location);
                foreach (var area in byLocation)
                {
                    List<DistributionBoard> areaBoards = new List<DistributionBoard>();
                    foreach (DistributionBoard item in area)
                    {
                        areaBoards.Add(item);
                    }
                    RectangleF areaBounds = GetBoundsFromList(areaBoards);
                    var zone = new Zone();
                    zone.Title = area.Key;
                    zone.Area = new RectangleF(areaBounds.X, areaBounds.Y, areaBounds.Width, areaBounds.Height);
                    this.Project.Model.Zones.Add(zone);
                }
            }
        }

        /// <summary>
        /// Height of the stack already placed in column levelX: the heights of the nodes recorded
        /// there plus 0.15 inch padding each, taken from that recorded list alone. Example: nodes
        /// of 1.0 and 0.5 inch give 1.5 + 0.3 = 1.8. The caller runs it before adding the current
        /// node, so the node itself is left out.
        /// </summary>
        private float SumNodeHeight(List<BaseNode> parent, int maxIndex, int levelX)
        {
            float theTotal = 0f;
            if (this.Project.ProcessedBoardsAtLevel.ContainsKey(levelX))
            {
                List<BaseNode> nodes = this.Project.ProcessedBoardsAtLevel[levelX];
                int cot = nodes.Count;
                // 0.15 for each node for padding
                theTotal = nodes.Sum(o => o.Height) + (cot * 0.15f);
            }

            
            return theTotal;
        }

        /// <summary>
        /// Climbs from current's parent to the nearest DistributionBoard ancestor. For each child
        /// of that board it returns the first grandchild whose runtime type is exactly BaseNode,
        /// and it returns an empty list when there is no board ancestor.
        /// </summary>
        private List<BaseNode> BoardsAtLevel(BaseNode current)
        {
            
            List<BaseNode> bn = new List<BaseNode>();
            BaseNode parent = current.Parent;
            while (parent != null)
            {
                if (parent is DistributionBoard)
                {
                    break;
                }
                parent = parent.Parent;
            }
            if (parent != null && parent != null)
            {
                foreach (BaseNode item in parent.Children)
                {
                    BaseNode bc = item.Children.Find(o => o.GetType() == typeof(BaseNode));
                    if (bc != null)
                    {
                        bn.Add(bc);
                    }

                }
            }

            return bn;
        }

        /// <summary>
        /// Column width does not depend on the level, so every column is GridSpacingX inches wide.
        /// </summary>
        private float GetMaxWidthAtLevel(int level)
        {
            return this.GridSpacingX;
        }

        /// <summary>
        /// Lays out one subtree recursively in FlowLayout coordinates. Columns come from depth:
        /// non-circuit nodes stack down their column and are recorded in ProcessedBoardsAtLevel,
        /// while circuits become rows inside their parent. maxy collects the lowest visible bottom
        /// edge.
        /// </summary>
        private void LayoutItem(BaseNode node, int levelX, int levelY, ref float maxy)
        {
            // Example: with GridSpacingX 2, level 3 gives X = 6 inches; visible circuits take
            // their parent's X instead further down.
            node.X = GetMaxWidthAtLevel(levelX) * levelX;
            node.LevelX = levelX;
            if (!(node is Circuit))
            {
                //Get the item's index at the current level
                

                if (node.Parent != null)
                {
                    // The node's index in that list adds 0.15 inch per earlier entry on top of the
                    // column stack; a node missing from the list gets index -1 and no extra
                    // offset.
                    List<BaseNode> boardsAtLevel = BoardsAtLevel(node.Parent);
                    int indexOfCurrent = boardsAtLevel.IndexOf(node);
                    node.Y = levelY + SumNodeHeight(boardsAtLevel, indexOfCurrent, levelX);
                    if (indexOfCurrent > 0)
                    {
                        node.Y += (indexOfCurrent * 0.15f);
                    }
                }
                else
                {
                    // Roots sit at the supply's starting row.
                    node.Y = levelY;
                }
                node.Visible = true;
                if (node != null)
                {
                    BaseNode current = node;
                    // The node is recorded in its column only after its Y is computed, so
                    // SumNodeHeight includes it when the next node in this column is placed.
                    if (this.Project.ProcessedBoardsAtLevel.ContainsKey(levelX))
                    {
                        if (Project.ProcessedBoardsAtLevel[levelX] == null)
                        {
                            Project.ProcessedBoardsAtLevel[levelX] = new List<BaseNode>();
                        }
                        Project.ProcessedBoardsAtLevel[levelX].Add(current);
                    }
                    else
                    {
                        Project.ProcessedBoardsAtLevel.Add(levelX, new List<BaseNode>() { current });
                    }
                }
            }
            else
            {
               
                // A circuit without a parent is neither positioned nor made visible here.
                if (node.Parent != null)
                {
                    // The row index counts all siblings, or only the feeding siblings when
                    // non-feeding circuits are hidden. Example: with siblings A (feeds), B (does
                    // not) and C (feeds), C is in row 2 normally and in row 1 when hiding.
                    int levelYIndex = node.Parent.Children.IndexOf(node);
                    if (this.HideNoSupplyingCircuits)
                    {
                        node.Visible = node.Children.Count > 0;
                        levelYIndex = node.Parent.Children.FindAll(o => o.Children.Count > 0).IndexOf(node);
                    }
                    else
                    {
                        node.Visible = true;
                    }
                    // Hidden circuits keep their previous X and Y.
                    if (node.Visible)
                    {
                        node.X = node.Parent.X;
                        DistributionBoard board = node.Parent as DistributionBoard;
                        if (board != null)
                        {
                            // Rows start below the board header. Parents are laid out before their
                            // children, so Parent.Y is already up to date.
                            node.Y = node.Parent.Y + board.HeaderHeight + levelYIndex * DistributionBoard.ROW_HEIGHT;
                        }
                        else
                        {
                            // Non-board parents use a fixed 0.15 inch header and row height.
                            node.Y = node.Parent.Y + 0.15f + levelYIndex * 0.15f;
                        }
                    }
                }
            }

            // Hidden nodes do not extend maxy.
            float miny = node.Y + node.Height;
            if (miny > maxy && node.Visible)
            {
                maxy = miny;
            }

            // Simplified positions are copied from the flow positions only while
            // SimplifiedViewLayedOut returns false; nodes for which it returns true keep their own
            // Simplified position.
            if (!node.SimplifiedViewLayedOut())
            {
                node.X_Simplified = node.X;
                node.Y_Simplified = node.Y;
            }

            foreach (var item in node.Children)
            {
                // A DistributionBoard whose parent is a Fuse moves two columns right, and every
                // other child moves one. Example: a board under a fuse at level 3 goes to level 5.
                int incX = ((item.Parent is Fuse) && (item is DistributionBoard)) ? 2 : 1;
                LayoutItem(item, levelX + (incX), levelY, ref maxy);
            }

        }

        /// <summary>
        /// Every drag over the control is accepted as a copy, whatever data it carries.
        /// </summary>
        protected override void OnDragOver(DragEventArgs drgevent)
        {
            drgevent.Effect = DragDropEffects.Copy;
            base.OnDragOver(drgevent);
        }

        /// <summary>
        /// Converts the drop point to model inches and reports the dragged type together with the
        /// node under it. Drops without DragDropInfo, or whose type does not derive directly from
        /// BaseNode, are ignored.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            DragDropInfo ddInfo = drgevent.Data.GetData(typeof(DragDropInfo)) as DragDropInfo;
            if (ddInfo != null)
            {
                //Get target
                if (ddInfo.NodeType.BaseType == typeof(BaseNode))
                {
                    // Drag coordinates arrive in screen space and must be made client-relative
                    // before the usual pan, 96 and zoom conversion.
                    Point srcPoint = this.PointToClient(new Point(drgevent.X, drgevent.Y));
                    float dx = ((srcPoint.X - PanOffset.X) / 96f)/Zoom;
                    float dy = ((srcPoint.Y - PanOffset.Y) / 96f) / Zoom;
                    BaseNode node = FindNodeAt(dx, dy);
                    OnItemDropped?.Invoke(ddInfo.NodeType, node, ddInfo);
                }
            }

            base.OnDragDrop(drgevent);
        }

        /// <summary>
        /// Removes the board stored in the board menu's Tag from the project and repaints.
        /// </summary>
        private void mnuRemoveBoardFromSystem_Click(object sender, EventArgs e)
        {
            DistributionBoard board = cmBoardOptions.Tag as DistributionBoard;
            if (board != null)
            {
                this.Project.RemoveBoard(board);
                this.Invalidate();
            }
        }

        /// <summary>
        /// Creates the four context menus, wires their items to the handlers below and makes the
        /// canvas accept drops.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.cmBoardOptions = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuRemoveBoardFromSystem = new System.Windows.Forms.ToolStripMenuItem();
            this.addCircuitsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cmCircuitOptions = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuSupply = new System.Windows.Forms.ToolStripMenuItem();
            this.supplyNewBoardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cmCanvas = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addFreeTextBoxToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cmComment = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuRemoveFreeText = new System.Windows.Forms.ToolStripMenuItem();
            this.addFreeTextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuRemoveNode = new System.Windows.Forms.ToolStripMenuItem();
            this.cmBoardOptions.SuspendLayout();
            this.cmCircuitOptions.SuspendLayout();
            this.cmCanvas.SuspendLayout();
            this.cmComment.SuspendLayout();
            this.SuspendLayout();
            // 
            // cmBoardOptions
            // 
            this.cmBoardOptions.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuRemoveBoardFromSystem,
            this.addCircuitsToolStripMenuItem});
            this.cmBoardOptions.Name = "cmBoardOptions";
            this.cmBoardOptions.Size = new System.Drawing.Size(221, 48);
            // 
            // mnuRemoveBoardFromSystem
            // 
            this.mnuRemoveBoardFromSystem.Name = "mnuRemoveBoardFromSystem";
            this.mnuRemoveBoardFromSystem.Size = new System.Drawing.Size(220, 22);
            this.mnuRemoveBoardFromSystem.Text = "Remove board from system";
            this.mnuRemoveBoardFromSystem.Click += new System.EventHandler(this.mnuRemoveBoardFromSystem_Click);
            // 
            // addCircuitsToolStripMenuItem
            // 
            this.addCircuitsToolStripMenuItem.Name = "addCircuitsToolStripMenuItem";
            this.addCircuitsToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.addCircuitsToolStripMenuItem.Text = "Add Circuits...";
            this.addCircuitsToolStripMenuItem.Click += new System.EventHandler(this.addCircuitsToolStripMenuItem_Click);
            // 
            // cmCircuitOptions
            // 
            this.cmCircuitOptions.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuSupply,
            this.supplyNewBoardToolStripMenuItem,
            this.mnuRemoveNode});
            this.cmCircuitOptions.Name = "cmBoardOptions";
            this.cmCircuitOptions.Size = new System.Drawing.Size(181, 92);
            this.cmCircuitOptions.Opening += new System.ComponentModel.CancelEventHandler(this.cmCircuitOptions_Opening);
            // 
            // mnuSupply
            // 
            this.mnuSupply.Name = "mnuSupply";
            this.mnuSupply.Size = new System.Drawing.Size(180, 22);
            this.mnuSupply.Text = "Supply Board";
            // 
            // supplyNewBoardToolStripMenuItem
            // 
            this.supplyNewBoardToolStripMenuItem.Name = "supplyNewBoardToolStripMenuItem";
            this.supplyNewBoardToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.supplyNewBoardToolStripMenuItem.Text = "Supply New Board";
            this.supplyNewBoardToolStripMenuItem.Click += new System.EventHandler(this.supplyNewBoardToolStripMenuItem_Click);
            // 
            // cmCanvas
            // 
            this.cmCanvas.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addFreeTextBoxToolStripMenuItem});
            this.cmCanvas.Name = "cmCanvas";
            this.cmCanvas.Size = new System.Drawing.Size(145, 26);
            // 
            // addFreeTextBoxToolStripMenuItem
            // 
            this.addFreeTextBoxToolStripMenuItem.Name = "addFreeTextBoxToolStripMenuItem";
            this.addFreeTextBoxToolStripMenuItem.Size = new System.Drawing.Size(144, 22);
            this.addFreeTextBoxToolStripMenuItem.Text = "Add Free text";
            this.addFreeTextBoxToolStripMenuItem.Click += new System.EventHandler(this.addFreeTextBoxToolStripMenuItem_Click);
            // 
            // cmComment
            // 
            this.cmComment.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuRemoveFreeText,
            this.addFreeTextToolStripMenuItem});
            this.cmComment.Name = "cmBoardOptions";
            this.cmComment.Size = new System.Drawing.Size(166, 48);
            // 
            // mnuRemoveFreeText
            // 
            this.mnuRemoveFreeText.Name = "mnuRemoveFreeText";
            this.mnuRemoveFreeText.Size = new System.Drawing.Size(165, 22);
            this.mnuRemoveFreeText.Text = "Remove Free text";
            this.mnuRemoveFreeText.Click += new System.EventHandler(this.mnuRemoveFreeText_Click);
            // 
            // addFreeTextToolStripMenuItem
            // 
            this.addFreeTextToolStripMenuItem.Name = "addFreeTextToolStripMenuItem";
            this.addFreeTextToolStripMenuItem.Size = new System.Drawing.Size(165, 22);
            this.addFreeTextToolStripMenuItem.Text = "Add Free text";
            this.addFreeTextToolStripMenuItem.Click += new System.EventHandler(this.addFreeTextToolStripMenuItem_Click);
            // 
            // mnuRemoveNode
            // 
            this.mnuRemoveNode.Name = "mnuRemoveNode";
            this.mnuRemoveNode.Size = new System.Drawing.Size(180, 22);
            this.mnuRemoveNode.Text = "Remove";
            this.mnuRemoveNode.Click += new System.EventHandler(this.mnuRemoveNode_Click);
            // 
            // Canvas
            // 
            this.AllowDrop = true;
            this.Name = "Canvas";
            this.Size = new System.Drawing.Size(504, 297);
            this.cmBoardOptions.ResumeLayout(false);
            this.cmCircuitOptions.ResumeLayout(false);
            this.cmCanvas.ResumeLayout(false);
            this.cmComment.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Rebuilds the Supply Board submenu on every opening with one item per board in
        /// BoardPurgatory, so it always matches the current list.
        /// </summary>
        private void cmCircuitOptions_Opening(object sender, CancelEventArgs e)
        {
            mnuSupply.DropDownItems.Clear();
            foreach (var item in Project.BoardPurgatory)
            {
                ToolStripMenuItem mi = new ToolStripMenuItem() { Text = item.DisplayText, Tag = item };
                mnuSupply.DropDownItems.Add(mi);
                mi.Click += Item_Click;
            }
        }

        /// <summary>
        /// Supplies the chosen unsupplied board from the node stored in the circuit menu's Tag.
        /// </summary>
        private void Item_Click(object sender, EventArgs e)
        {
            BaseNode sender_node = cmCircuitOptions.Tag as BaseNode;
            if (sender_node != null)
            {
                ToolStripItem mi = sender as ToolStripItem;
                if (mi != null)
                {
                    DistributionBoard board = mi.Tag as DistributionBoard;
                    if (board != null)
                    {
                        // A board with ID 0 gets the next board ID before it joins the tree.
                        if (board.ID == 0)
                        {
                            board.ID = Project.GetNextBoardID();
                        }
                        // The board is added as a child only if it was still in BoardPurgatory, so
                        // a stale menu item cannot insert it twice.
                        if (Project.BoardPurgatory.Remove(board))
                        {
                            sender_node.AddChild(board);
                        }
                    }
                }
            }

            this.Invalidate();
        }

        /// <summary>
        /// Creates a board named "&lt;new board&gt;" with an ID one more than GetNextBoardID
        /// returns and adds it as a child of the node in the circuit menu's Tag.
        /// </summary>
        private void supplyNewBoardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            BaseNode sender_node = cmCircuitOptions.Tag as BaseNode;
            if (sender_node != null && sender is ToolStripItem)
            {
                int newID = Project.GetNextBoardID();
                DistributionBoard board = new DistributionBoard()
                {
                    Designation = "<new board>", ID = newID + 1
                };
                sender_node.AddChild(board);
                    
            }

            this.Invalidate();
        }

        /// <summary>
        /// Raised by the board menu's Add Circuits item with the board taken from that menu's Tag.
        /// </summary>
        public delegate void OnAddCircuitsToBoardHandler(DistributionBoard board);
        public event OnAddCircuitsToBoardHandler OnAddCircuitsToBoard;

        /// <summary>
        /// The handler receives the node the comment will attach to and returns its text; a null or
        /// empty result cancels the comment. When several handlers subscribe, only the last one's
        /// return value is used.
        /// </summary>
        public delegate string OnAddCommentNodeHandler(BaseNode attachTo);
        public event OnAddCommentNodeHandler OnAddCommentNode;
        /// <summary>
        /// Reads the board from the board menu's Tag and raises nothing if the Tag is not a board.
        /// </summary>
        private void addCircuitsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DistributionBoard board = cmBoardOptions.Tag as DistributionBoard;
            if (board != null)
            {
                OnAddCircuitsToBoard?.Invoke(board);
            }
        }

        private void UsingWizardToolStripMenuItem_Click(object sender, EventArgs e)
        {
           
        }

        /// <summary>
        /// Adds each generated circuit to the board in list order and repaints; a null board adds
        /// nothing.
        /// </summary>
        private void FrmCircuitWizard_OnGenerateCircuits(List<Circuit> NewCircuits, DistributionBoard dbBoard)
        {
            if (dbBoard != null)
            {
                foreach(Circuit circuit in NewCircuits)
                {
                    dbBoard.AddChild(circuit);
                }
                this.Invalidate();
            }
        }

        /// <summary>
        /// Adds a comment attached to attachTo, but only when a text handler is subscribed and
        /// returns text.
        /// </summary>
        private void AddCommentnode(BaseNode attachTo)
        {
            if (OnAddCommentNode != null)
            {
                DrawingComment cm = new DrawingComment();
                cm.AtttachmentNode = attachTo;
                cm.Text = OnAddCommentNode?.Invoke(attachTo);
                if (!string.IsNullOrEmpty(cm.Text))
                {
                    // The position comes from the last right-click point, converted to inches and
                    // offset by half an inch down and right. Example: a click at (296, 200) with
                    // pan (104, 8) and Zoom 1 gives (2, 2), so the comment lands at (2.5, 2.5).
                    float dx = ((MouseDownPoint.X - PanOffset.X)/96f) / Zoom;
                    float dy = ((MouseDownPoint.Y - PanOffset.Y)/96f) / Zoom;
                    cm.X_Simplified = dx + 0.5f;
                    cm.Y_Simplified = dy + 0.5f;
                    Project.Model.Comments.Add(cm);
                   
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// From the canvas menu, the new comment is attached to the board that was right-clicked.
        /// </summary>
        private void addFreeTextBoxToolStripMenuItem_Click(object sender, EventArgs e)
        {
            BaseNode node = cmCanvas.Tag as BaseNode;
            if (node != null)
            {
                AddCommentnode(node);
            }
        }

        /// <summary>
        /// Removes the right-clicked comment only after the user answers Yes.
        /// </summary>
        private void mnuRemoveFreeText_Click(object sender, EventArgs e)
        {
            DrawingComment dc = cmComment.Tag as DrawingComment;
            if (dc != null)
            {
                if (MessageBox.Show("Are you sure you want to remove the comment?", "Remove", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    Project.Model.Comments.Remove(dc);
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// From the comment menu, the new comment is attached to the right-clicked comment itself.
        /// </summary>
        private void addFreeTextToolStripMenuItem_Click(object sender, EventArgs e)
        {
            BaseNode node = cmComment.Tag as BaseNode;
            if (node != null)
            {
                AddCommentnode(node);
            }
        }

        /// <summary>
        /// Removes the MainSupply from the circuit menu's Tag. Only Yes goes ahead; No and Cancel
        /// both leave it in place.
        /// </summary>
        private void mnuRemoveNode_Click(object sender, EventArgs e)
        {
            MainSupply supply = cmCircuitOptions.Tag as MainSupply;
            if (supply != null)
            {
                if (MessageBox.Show("Are you sure you want to remove the main supply? It will reset the system it supplies", "Reset", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    Project.RemoveSupply(supply);
                    this.Invalidate();
                }
            }
        }




        /// <summary>
        /// FlowLayout positions nodes by the X and Y from LayoutItem. Simplified uses X_Simplified
        /// and Y_Simplified, which the user can drag, and adds zones and comments.
        /// </summary>
        public enum eDisplayMode
        {
            FlowLayout,
            Simplified
        }

        private enum eRouteDir
        {
            TopLeft,
            TopRight,
            BottomRight,
            BottomLeft
        }
    }
}
