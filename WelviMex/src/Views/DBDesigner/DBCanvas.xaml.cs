/*
 * Hosts a zoomable, pannable canvas where distribution boards and a main supply are placed,
 * dragged, and joined by connector lines drawn from circuit connectors. Board visuals are built
 * from DistibutionBoard models, placed at (10,10), and wired to drag handlers and board events;
 * Clear and Dispose unhook them again. A link is drawn in three steps that share the fields
 * connector and OriginatorCircuit: a connector press starts the line, the preview mouse-move
 * stretches it, and the preview left-button-up either passes it to the originating circuit's
 * LinkTo or discards it. Map changes are announced through PropertyChanged as
 * PROPERTY_MAP_VISTUAL_PROPERTY, and scale changes as Zoom.
 */
using WelviMex.Controls_and_Objects.DesktopObjects;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WelviMex.Views.DBDesigner
{
    /// <summary>
    /// Interaction logic for DBCanvas.xaml
    /// </summary>
    public partial class DBCanvas : UserControl, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Canvas-level edit state. LinkBoard is entered by a circuit connector press and reset to
        /// None on every preview left-button release.
        /// </summary>
        public enum eEditMode
        {
            None,
            DragBoard,
            LinkBoard
        }
        private eEditMode EditMode { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notifies listeners under pName. With no subscribers nothing happens.
        /// </summary>
        public void RaisePropertyChanged(String pName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(pName));
        }
        //Drag variables
        private static Point? dragStart = null;
        private double GRID_SIZE = 16;

        System.Windows.Media.LineGeometry link;
        /// <summary>
        /// Temporary line drawn during LinkBoard mode. When the left button is released it is
        /// removed from the canvas and set to null.
        /// </summary>
        private ConnectorLine connector;
        /// <summary>
        /// Circuit visual that owns the connector pressed to start the line. It is found by walking
        /// up from the connector visual and is cleared together with connector.
        /// </summary>
        private DBCircuit OriginatorCircuit;
        /// <summary>
        /// The preview handlers are hooked on this control so that link drawing and wheel zoom see
        /// mouse input before descendant elements do. The scale range is set to 0.1 to 5.
        /// </summary>
        public DBCanvas()
        {
            InitializeComponent();
            PreviewMouseMove += DBCanvas_PreviewMouseMove;
            PreviewMouseLeftButtonUp += DBCanvas_PreviewMouseLeftButtonUp;
            this.PreviewMouseWheel += ZoomAndPanControlMouseWheel;

            zoomAndPanControl.ContentScaleChanged += ZoomAndPanControlContentScaleChanged;

            zoomAndPanControl.MaxContentScale = 5;
            zoomAndPanControl.MinContentScale = 0.1;
        }

        /// <summary>
        /// Exposes the zoom control's ContentScale. Change notification comes from
        /// ContentScaleChanged rather than from this setter, so scale changes made by the wheel or
        /// Shift-clicks are reported too.
        /// </summary>
        public double Zoom
        {
            get => GetZoom();
            set => SetZoom(value);
        }
        private void ZoomAndPanControlContentScaleChanged(Object sender, EventArgs e)
        {
            RaisePropertyChanged("Zoom");
        }
        #region Building and Drag
        /// <summary>
        /// Starts a drag of a board or supply. The pointer is recorded in canvas coordinates in the
        /// static dragStart, which every DBCanvas instance shares and where null means no drag.
        /// Capturing the mouse keeps move events reaching the element after the pointer leaves it,
        /// and marking the event handled stops it bubbling further.
        /// </summary>
        void boardMouseDown(object sender, MouseEventArgs args)
        {
            if (args.Source is DBBoard || args.Source is DBMainSupply)
            {
                UIElement element = (UIElement)args.Source;
                if (element.GetType() != typeof(Rectangle))
                {
                    this.mouseHandlingMode = MouseHandlingMode.Dragging;

                    dragStart = args.GetPosition(dbCanvas);
                    element.CaptureMouse();
                    args.Handled = true;
                }
            }
        }

        /// <summary>
        /// Moves the dragged element by the pointer's movement since the last event, not to the
        /// absolute pointer position, so the grab point inside the element stays under the pointer.
        /// </summary>
        void boardMouseMove(object sender, MouseEventArgs args)
        {
            if (dragStart.HasValue && args.LeftButton == MouseButtonState.Pressed)
            {
                if (args.Source is DBBoard || args.Source is DBMainSupply)
                {
                    UIElement element = (UIElement)args.Source;
                    Point pos = args.GetPosition(dbCanvas);
                    // Example: dragStart (50,40) and pos (56,43) give a delta of (6,3). dragStart
                    // then becomes (56,43), so the next event measures only new movement.
                    Vector delta = pos - dragStart.Value;
                    dragStart = pos;

                    double curX = Canvas.GetLeft(element);
                    double curY = Canvas.GetTop(element);

                    // An element with no Left or Top set reports NaN. It is treated as 0 so the
                    // sums below do not become NaN.
                    curX = double.IsNaN(curX) ? 0 : curX;
                    curY = double.IsNaN(curY) ? 0 : curY;

                    // The current position is first raised to at least the zoom control's content
                    // offset. With an offset of 20, a board at X 5 is treated as being at 20
                    // before the delta is added.
                    if (curX < zoomAndPanControl.ContentOffsetX)
                    {
                        curX = zoomAndPanControl.ContentOffsetX;
                    }

                    if (curY < zoomAndPanControl.ContentOffsetY)
                    {
                        curY = zoomAndPanControl.ContentOffsetY;
                    }

                    Canvas.SetLeft(element, curX + delta.X);
                    Canvas.SetTop(element, curY + delta.Y);
                    Point NewPoint = new Point(curX, curY);
                    // Boards also refresh their connector lines through UpdateLinks. Supplies have
                    // no such step here.
                    if (element is DBBoard)
                    {
                        ((DBBoard)element).UpdateLinks(NewPoint);
                    }
                }
            }
        }

        private void SnapToGrid(DBBoard element, MouseEventArgs args)
        {
            double dx = args.GetPosition(dbCanvas).X;
            double cz = Canvas.GetLeft(element);
            double mod = Canvas.GetLeft(element) % GRID_SIZE;
            double tmod = Canvas.GetTop(element) % GRID_SIZE;

            mod = double.IsNaN(mod) ? 0 : mod;

            if (mod <= GRID_SIZE / 2)
            {
                mod = mod * -1;
            }
            else
            {
                mod = GRID_SIZE - mod;
            }

            if (tmod <= GRID_SIZE / 2)
            {
                tmod = tmod * -1;
            }
            else
            {
                tmod = GRID_SIZE - tmod;
            }

            mod = mod + Canvas.GetLeft(element);
            tmod = tmod + Canvas.GetTop(element);

            Canvas.SetLeft(element, mod);
            Canvas.SetTop(element, tmod);

            dragStart = new Point(mod, tmod);
            element.UpdateLinks(dragStart.Value);

        }
        /// <summary>
        /// Ends a drag. Clearing dragStart stops boardMouseMove from moving anything, capture is
        /// released, and the shared handling mode returns to None.
        /// </summary>
        void boardMouseUp(object sender, MouseEventArgs args)
        {
            if (args.Source is DBBoard || args.Source is DBMainSupply)
            {
                UIElement element = (UIElement)args.Source;
                dragStart = null;

                element.ReleaseMouseCapture();
                this.mouseHandlingMode = MouseHandlingMode.None;
            }
        }

        /// <summary>
        /// Detaches this canvas's handlers from each board visual and from its model's connector
        /// event before removing all children, so removed boards no longer invoke these handlers.
        /// </summary>
        public void Clear()
        {
            foreach (UIElement element in dbCanvas.Children)
            {
                if (element is DBBoard)
                {
                    ((DBBoard)element).Board.CircuitConnectorMouseDown -= Board_CircuitConnectorMouseDown;
                    DisableDrag((DBBoard)element);
                }
            }
            dbCanvas.Children.Clear();
        }

        /// <summary>
        /// Returns the first board visual on the canvas whose Board equals b, or null when none
        /// does.
        /// </summary>
        public DBBoard FindBoard(DistibutionBoard b)
        {
            return dbCanvas.Children.OfType<DBBoard>().FirstOrDefault(o => o.Board == b);
        }

        /// <summary>
        /// Searches only the given board's lstCircuits panel, not the whole canvas. Returns null
        /// when nothing matches.
        /// </summary>
        public DBCircuit FindCircuit(Circuit b, DBBoard parent)
        {
            return parent.lstCircuits.Children.OfType<DBCircuit>().FirstOrDefault(o => o.Circuit == b);
        }

        /// <summary>
        /// Creates a board visual at (10,10), routes its model's connector presses into link
        /// drawing, and hooks drag and board events. Passing raisechange as false skips the map
        /// notification.
        /// </summary>
        public DBBoard AddBoard(DistibutionBoard Board, bool raisechange = true)
        {
            DBBoard board = new DBBoard(Board);
            Canvas.SetLeft(board, 10);
            Canvas.SetTop(board, 10);

            Board.CircuitConnectorMouseDown += Board_CircuitConnectorMouseDown;

            EnableDrag(board);

            dbCanvas.Children.Add(board);

            if (raisechange)
                RaisePropertyChanged("PROPERTY_MAP_VISTUAL_PROPERTY");
            return board;
        }

        /// <summary>
        /// Supply visuals get drag handlers only, through the UIElement overload of EnableDrag, and
        /// raise no map notification.
        /// </summary>
        public DBMainSupply AddSupply()
        {
            var board = new DBMainSupply();

            Canvas.SetTop(board, 10);
            Canvas.SetLeft(board, 10);

            EnableDrag(board);

            dbCanvas.Children.Add(board);
            return board;
        }
        /// <summary>
        /// Does the same setup as AddBoard for every board in the list, stacking them all at
        /// (10,10) and raising no map notification. An empty list adds nothing.
        /// </summary>
        public void BuildMap(List<DistibutionBoard> Boards)
        {
            foreach (DistibutionBoard b in Boards)
            {
                // Start to build the network. Add to canvas and enable movements
                DBBoard board = new DBBoard(b);

                Canvas.SetTop(board, 10);
                Canvas.SetLeft(board, 10);

                b.CircuitConnectorMouseDown += Board_CircuitConnectorMouseDown;

                EnableDrag(board);

                dbCanvas.Children.Add(board);
            }
        }

        private void Board_CircuitConnectorMouseDown(Circuit c, DBCircuitConnector visual)
        {
            // Entering LinkBoard here is what makes the preview move and release handlers treat
            // later mouse input as line drawing.
            EditMode = eEditMode.LinkBoard;
            // Each press replaces the circuit's Connector. The line starts with zero length at the
            // centre of the connector visual, in canvas coordinates, and DBCanvas_PreviewMouseMove
            // then stretches its end.
            c.Connector = new Connector() { Origin = c };
            // Example: a connector whose top-left maps to (200,80) on the canvas and whose size is
            // 10 by 10 gives a start point of (205,85).
            var Pt1 = visual.TranslatePoint(new Point(0, 0), dbCanvas);
            Pt1.X = Pt1.X + visual.RenderSize.Width / 2;
            Pt1.Y = Pt1.Y + visual.RenderSize.Height / 2;
            connector = new ConnectorLine(c.Connector);

            connector.SetBoth(Pt1);
            // If the connector is not inside a DBCircuit this is null; the release then still
            // removes the line but links nothing.
            OriginatorCircuit = FindParent<DBCircuit>(visual);
            dbCanvas.Children.Add(connector);
        }

        /// <summary>
        /// Used for arguments whose static type is not DBBoard, such as the supply. It attaches
        /// only the drag handlers.
        /// </summary>
        private void EnableDrag(UIElement element)
        {
            element.MouseDown += boardMouseDown;
            element.MouseMove += boardMouseMove;
            element.MouseUp += boardMouseUp;
        }

        /// <summary>
        /// Chosen at compile time for DBBoard arguments. Besides the drag handlers it hooks
        /// disconnect, edit and delete requests, and DisableDrag must remove exactly this set.
        /// </summary>
        private void EnableDrag(DBBoard element)
        {
            element.MouseDown += boardMouseDown;
            element.MouseMove += boardMouseMove;
            element.MouseUp += boardMouseUp;
            element.OnBoardInputDisconnect += Element_OnBoardInputDisconnect;
            element.OnBoardLoadEditor += Element_OnBoardLoadEditor;
            element.OnDeleteBoard += Element_OnDeleteBoard;
        }

        private void DisableDrag(DBBoard element)
        {
            element.MouseDown -= boardMouseDown;
            element.MouseMove -= boardMouseMove;
            element.MouseUp -= boardMouseUp;
            element.OnBoardInputDisconnect -= Element_OnBoardInputDisconnect;
            element.OnBoardLoadEditor -= Element_OnBoardLoadEditor;
            element.OnDeleteBoard -= Element_OnDeleteBoard;
        }


        /// <summary>
        /// Deletion is delegated to the hosting DistributionBoardDesignerWindow found up the visual
        /// tree. The board's incoming line is removed first so its source circuit is left unlinked.
        /// Without a host window nothing is deleted, but the map notification is still raised.
        /// </summary>
        private void Element_OnDeleteBoard(DistibutionBoard Board)
        {
            var ww = FindParent<DistributionBoardDesignerWindow>(this);
            if (ww != null)
            {
                var b = FindBoard(Board);
                if (b != null)
                    Element_OnBoardInputDisconnect(b, b.InConnector);

                ww.DeleteBoard(Board);
            }

            RaisePropertyChanged("PROPERTY_MAP_VISTUAL_PROPERTY");
        }

        /// <summary>
        /// Forwards an edit request to the host window and does nothing when the canvas is not
        /// inside one.
        /// </summary>
        private void Element_OnBoardLoadEditor(DistibutionBoard Board)
        {
            var ww = FindParent<DistributionBoardDesignerWindow>(this);
            if (ww != null)
            {
                ww.EditDBBoard(Board);
            }
        }

        /// <summary>
        /// Undoes an incoming link. It removes the line, clears the board's InConnector, marks the
        /// source connector as disconnected and resets its circuit's designation and SupplyDBID,
        /// the latter back to 0. A null line means there is no input link, and the call is ignored.
        /// </summary>
        private void Element_OnBoardInputDisconnect(DBBoard sender, ConnectorLine line)
        {
            if (line != null)
            {
                dbCanvas.Children.Remove(line);
                sender.InConnector = null;
                line.SourceConenctor.IsConnected = false;
                line.SourceConenctor.ParentCircuit.Circuit.CircuitDesignation = "";
                line.SourceConenctor.ParentCircuit.Circuit.SupplyDBID = 0;

                dbCanvas.InvalidateMeasure();
                dbCanvas.InvalidateVisual();
                RaisePropertyChanged("PROPERTY_MAP_VISTUAL_PROPERTY");
            }
        }

        /// <summary>
        /// Finishes line drawing on left release. The target is the DBBoard containing the element
        /// under the pointer. If there is one and the originating circuit is known, LinkTo returns
        /// the lasting line, which is added to the canvas and to the origin board's OutConnectors.
        /// The temporary line is removed in every LinkBoard case.
        /// </summary>
        private void DBCanvas_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Got MouseUp
            if (EditMode == eEditMode.LinkBoard)
            {
                // Releant board
                DBBoard b = FindParent<DBBoard>(e.OriginalSource as UIElement);
                // The board that holds the originating circuit, which records its outgoing lines.
                DBBoard Dad = FindParent<DBBoard>(OriginatorCircuit);
                if (b != null)
                {
                    connector.SetEnd(e.GetPosition(dbCanvas));
                    if (OriginatorCircuit != null)
                    {
                        ConnectorLine cl = OriginatorCircuit.LinkTo(b, connector, true);
                        if (cl != null)
                        {
                            dbCanvas.Children.Add(cl);
                            if (Dad != null)
                            {
                                Dad.OutConnectors.Add(cl);
                                Dad.UpdateOutConnectors();
                            }
                        }
                    }
                }
                dbCanvas.Children.Remove(connector);
                connector = null;
                OriginatorCircuit = null;
                e.Handled = true;
                RaisePropertyChanged("PROPERTY_MAP_VISTUAL_PROPERTY");
            }
            // Runs on every left release, including the end of plain drags, so the canvas grows to
            // fit moved elements.
            ResizeCanvas();
            EditMode = eEditMode.None;
        }

        /// <summary>
        /// Grows the canvas so that every child's right and bottom edges fit, taking the maximum of
        /// Left plus desired width; a board at Left 300 with width 120 needs 420. The size only
        /// increases, so smaller content leaves it unchanged.
        /// </summary>
        private void ResizeCanvas()
        {
            if (dbCanvas.Children.Count != 0)
            {
                double MaxW = dbCanvas.Children.OfType<FrameworkElement>().Max(o => o.DesiredSize.Width + (double)o.GetValue(Canvas.LeftProperty));
                double MaxH = dbCanvas.Children.OfType<FrameworkElement>().Max(o => o.DesiredSize.Height + (double)o.GetValue(Canvas.TopProperty));

                if (MaxW > dbCanvas.Width)
                {
                    dbCanvas.Width = (MaxW) < 0 ? 1 : MaxW;
                }

                if (MaxH > dbCanvas.Height)
                {
                    dbCanvas.Height = (MaxH) < 0 ? 1 : MaxH;
                }
            }
        }
        /// <summary>
        /// While a link is drawn with the left button down, moves the line's end to the pointer,
        /// offset one unit up and left. Handling the tunnelling move also keeps the matching
        /// bubbling move from reaching child elements.
        /// </summary>
        private void DBCanvas_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (EditMode == eEditMode.LinkBoard)
                {
                    Point end = e.GetPosition(dbCanvas);
                    end.X = end.X - 1;
                    end.Y = end.Y - 1;
                    connector.SetEnd(end);
                    e.Handled = true;
                }
            }

        }

        #endregion
        #region Control
        /// <summary>
        /// Walks up the visual tree and returns the nearest ancestor of type T, never child itself.
        /// Returns null once the root is passed.
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            if (parent == null) return null;

            if (parent is T)
                return parent as T;
            else
                return FindParent<T>(parent);
        }

        /// <summary>
        /// Follows only the first child at each level, so a T under a later sibling is not found.
        /// Returns null when the chain ends without a T.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (VisualTreeHelper.GetChildrenCount(parent) == 0) return null;
            DependencyObject child = VisualTreeHelper.GetChild(parent, 0);
            if (child == null) return null;

            if (child is T)
                return child as T;
            else
                return FindChild<T>(child);
        }
        #endregion


        #region Zoom and Pan

        public enum MouseHandlingMode
        {
            None,
            Dragging,
            Panning,
            Zooming,
        }

        /// <summary>
        /// Shared by board dragging and the zoom control's handlers. Board drags set Dragging,
        /// which zoomAndPanControl_MouseMove ignores.
        /// </summary>
        private MouseHandlingMode mouseHandlingMode = MouseHandlingMode.None;

        /// <summary>
        /// Pointer positions at button press, in control and in canvas coordinates. Panning
        /// measures from the canvas one.
        /// </summary>
        private System.Windows.Point origZoomAndPanControlMouseDownPoint;
        private System.Windows.Point origContentMouseDownPoint;

        private MouseButton mouseButtonDown;

        /// <summary>
        /// Focuses the canvas, stores the button and the press points, then picks a mode. Shift
        /// with left or right means Zooming, plain left means Panning, and other buttons leave the
        /// mode unchanged. Capture is taken only when a mode is set, so the release still arrives
        /// if the pointer leaves the control.
        /// </summary>
        private void zoomAndPanControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            dbCanvas.Focus();
            Keyboard.Focus(dbCanvas);

            mouseButtonDown = e.ChangedButton;
            origZoomAndPanControlMouseDownPoint = e.GetPosition(zoomAndPanControl);
            origContentMouseDownPoint = e.GetPosition(dbCanvas);

            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0 &&
                (e.ChangedButton == MouseButton.Left || e.ChangedButton == MouseButton.Right))
            {    // Shift + left- or right-down initiates zooming mode.
                mouseHandlingMode = MouseHandlingMode.Zooming;
            }
            else if (mouseButtonDown == MouseButton.Left)
            {
                mouseHandlingMode = MouseHandlingMode.Panning;
            }

            if (mouseHandlingMode != MouseHandlingMode.None)
            {
                //
                // Capture the mouse so that we eventually receive the mouse up event.
                //
                zoomAndPanControl.CaptureMouse();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Zooming applies its single step only on release: in for the left button, out for the
        /// right. Any active mode then releases capture and resets to None.
        /// </summary>
        private void zoomAndPanControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (mouseHandlingMode != MouseHandlingMode.None)
            {
                if (mouseHandlingMode == MouseHandlingMode.Zooming)
                {
                    if (mouseButtonDown == MouseButton.Left)
                    {
                        // Shift + left-click zooms in on the content.
                        ZoomIn();
                    }
                    else if (mouseButtonDown == MouseButton.Right)
                    {
                        // Shift + right-click zooms out from the content.
                        ZoomOut();
                    }
                }

                zoomAndPanControl.ReleaseMouseCapture();
                mouseHandlingMode = MouseHandlingMode.None;
                e.Handled = true;
            }
        }

        private void zoomAndPanControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (mouseHandlingMode == MouseHandlingMode.Panning)
            {
                //
                // The user is left-dragging the mouse.
                // Pan the viewport by the appropriate amount.
                //
                System.Windows.Point curContentMousePoint = e.GetPosition(dbCanvas);
                // Example: a press at canvas point (100,50) with the pointer now at (120,50) gives
                // a dragOffset of (20,0), so ContentOffsetX drops by 20 and the content follows
                // the pointer.
                System.Windows.Vector dragOffset = curContentMousePoint - origContentMouseDownPoint;

                zoomAndPanControl.ContentOffsetX -= dragOffset.X;
                zoomAndPanControl.ContentOffsetY -= dragOffset.Y;

                e.Handled = true;
            }
        }

        /// <summary>
        /// Always marks the wheel event handled so it is not passed on to scrolling. A positive
        /// delta zooms in, a negative one zooms out, and zero does nothing.
        /// </summary>
        private void ZoomAndPanControlMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;

            if (e.Delta > 0)
            {
                ZoomIn();
            }
            else if (e.Delta < 0)
            {
                ZoomOut();
            }
        }

        /// <summary>
        /// Zooms out in fixed 0.1 steps of ContentScale, so 1.0 becomes 0.9.
        /// </summary>
        private void ZoomOut()
        {
            zoomAndPanControl.ContentScale -= 0.1;
        }

        /// <summary>
        /// Zooms in in fixed 0.1 steps of ContentScale, so 1.0 becomes 1.1.
        /// </summary>
        private void ZoomIn()
        {
            zoomAndPanControl.ContentScale += 0.1;
        }
        #endregion

        public double GetZoom()
        {
            return zoomAndPanControl.ContentScale;
        }

        public void SetZoom(double zoom)
        {
            zoomAndPanControl.ContentScale = zoom;
        }

        /// <summary>
        /// Unhooks the preview and scale handlers and drops the zoom control and scroller
        /// references. Clear then detaches the board handlers and empties the canvas; it runs last
        /// and uses only dbCanvas.
        /// </summary>
        public void Dispose()
        {
            PreviewMouseMove -= DBCanvas_PreviewMouseMove;
            PreviewMouseLeftButtonUp -= DBCanvas_PreviewMouseLeftButtonUp;
            PreviewMouseWheel -= ZoomAndPanControlMouseWheel;
            zoomAndPanControl.ContentScaleChanged -= ZoomAndPanControlContentScaleChanged;

            zoomAndPanControl = null;
            scroller = null;
            Clear();
        }
    }
}
