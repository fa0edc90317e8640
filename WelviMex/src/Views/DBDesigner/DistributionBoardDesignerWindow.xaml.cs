/*
 * Edits a set of distribution boards, held as rows in a property map's "DistributionBoards" list,
 * and draws them as linked boxes on dbCanvas. In Library mode the window loads stored
 * auxiliary-data records. Selecting one deserializes its map (Data) and layout JSON (Data2) into
 * an EditorContainer and rebuilds the canvas from them. Saving writes the map and the current
 * board positions and zoom back into that record. In Certificate mode a map arrives through Init
 * and the library grid and panel are hidden. A details tab hosts a table built from an embedded
 * template, which is rebound to whichever board's "CircuitDetails" is being edited.
 */
using Garrora;
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.GarroraListRowFormatter;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.ControlLibrary.Buttons;
using Garrora.ControlLibrary.Window;
using Garrora.Data;
using NorvaRo;
using NorvaRo.BuildCertificate;
using NorvaRo.Controls;
using NorvaRo.Controls.ApplicationWindows;
using NorvaRo.HelperWindow.Lookup;
using WelviMex.Controls;
using WelviMex.Controls_and_Objects.DesktopObjects;
using WelviMex.Controls_and_Objects.Models;
using WelviMex.Properties;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CertificateCore = Garrora.CertificateBuilder.Core.CertificateCore;

namespace WelviMex.Views.DBDesigner
{
    /// <summary>
    /// Interaction logic for DistributionBoardDesignerWindow.xaml
    /// </summary>
    public partial class DistributionBoardDesignerWindow : GarroraBaseWindow, IResultHelperWindow, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Library edits stored records chosen in the grid; Certificate edits a map handed in
        /// through Init and hides the library controls.
        /// </summary>
        public enum eDesignerMode
        {
            Library,
            Certificate
        }

        /// <summary>
        /// Loaded from the embedded DBBoard_Template in LoadTableEditor; btnNewBoard_Click looks up
        /// its "DistributionBoard" type to shape each new row.
        /// </summary>
        Certificate certificateTemplate;
        /// <summary>
        /// Drives the default name of new boards; it is reset to the loaded row count in
        /// BuildVisualFromPorpertyMap and bumped once per added board.
        /// </summary>
        int BoardCounter;

        public DistributionBoardDesignerWindow.eDesignerMode DesignerMode { get; set; }

        /// <summary>
        /// Null until a library row is loaded or Init receives a map, so CurrentBoards,
        /// SaveSelected and BtnFormatLayout_Click all depend on it being set first.
        /// </summary>
        public EditorContainer DistributionBoardMap { get; private set; }

        CertificateCore.PropertyMap DbTemplate { get; set; }

        CertTable EditingTable { get; set; }

        public DistributionBoardLibraryModel Model { get; set; }
        public BoardContainer SelectedDataItem { get; set; }
        Dictionary<TAuxiliaryData, EditorContainer> DataMap { get; set; }

        /// <summary>
        /// Releases the subscriptions this window made: the slider, the canvas, and the
        /// state-change handler that LoadSelected attaches to each record it loads.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            ZoomSlider.ValueChanged -= ZoomSlider_ValueChanged;

            if (dbCanvas != null)
            {
                dbCanvas.PropertyChanged -= DbCanvas_PropertyChanged;
                dbCanvas.Dispose();
            }

            if (Model.DBoardList != null)
            {
                foreach (var item in Model.DBoardList)
                {
                    item.AuxData.OnStateChange -= SelectedDataItem_OnStateChange;
                }
            }
            // The template table is disposed and the tab emptied before the base close runs, so
            // the built canvas is detached from the window.
            if (EditingTable != null)
            { 
                EditingTable.Dispose();
                EditingTable = null;
            }
            tabBoardDetails.Content = null;
            base.OnClosed(e);
        }

        /// <summary>
        /// Returns the map's own list object, so Add and Remove here change what SaveSelected
        /// serializes. Without a map it returns a fresh empty list each time, so anything added to
        /// it is lost.
        /// </summary>
        public List<CertificateCore.GarroraListRow> CurrentBoards
        {
            get
            {
                if (DistributionBoardMap != null && DistributionBoardMap.PropertyMap != null)
                {
                    return DistributionBoardMap.PropertyMap.FindProperty("DistributionBoards").Value as List<CertificateCore.GarroraListRow>;
                }
                else
                {
                    return new List<CertificateCore.GarroraListRow>();
                }
            }

        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string pName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(pName));
            }
        }

        /// <summary>
        /// Getter-only with no initializer, so it always reads null.
        /// </summary>
        public object Result { get; }

        /// <summary>
        /// Defaults to Certificate mode.
        /// </summary>
        public DistributionBoardDesignerWindow()
            : this(eDesignerMode.Certificate)
        {

        }
        private List<WelviMex.Controls_and_Objects.DesktopObjects.DistibutionBoard> boards = new List<WelviMex.Controls_and_Objects.DesktopObjects.DistibutionBoard>();
        /// <summary>
        /// InitializeComponent has to run before SetButtonStates, LoadTableEditor and the canvas
        /// subscription, because all of them touch elements declared in the XAML.
        /// </summary>
        public DistributionBoardDesignerWindow(eDesignerMode mode, CertificateCore.PropertyMap dbMap = null )
        {
            this.DesignerMode = mode;
            WindowState = WindowState.Maximized;
            DataMap = new Dictionary<TAuxiliaryData, EditorContainer>();
            Model = new DistributionBoardLibraryModel();
            InitializeComponent();
            SetButtonStates(null);
            LoadTableEditor();
            dbCanvas.PropertyChanged += DbCanvas_PropertyChanged;

            // The library list is read only at run time and only in Library mode; in Certificate
            // mode the grid stays empty.
            if (App.IsDesignMode == false && mode == eDesignerMode.Library)
            {
                Model.LoadDBList();
            }

            Model.Zoom = dbCanvas.Zoom;
            ZoomSlider.ValueChanged += ZoomSlider_ValueChanged;
            SetModeView();
            this.DataContext = Model;
        }

        /// <summary>
        /// Applies Model.Zoom rather than the event's new value to the canvas.
        /// </summary>
        private void ZoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.dbCanvas.SetZoom(this.Model.Zoom);
        }

        /// <summary>
        /// Copies canvas zoom into the model. When the canvas reports
        /// "PROPERTY_MAP_VISTUAL_PROPERTY", it marks the selected record as Edit, which through
        /// OnStateChange enables Save. Every canvas property name is then re-raised as this
        /// window's own.
        /// </summary>
        private void DbCanvas_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Zoom")
            {
                Model.Zoom = dbCanvas.Zoom;
            }
            if (e.PropertyName == "PROPERTY_MAP_VISTUAL_PROPERTY")
            {
                SelectedDataItem?.AuxData.ChangeState(eState.Edit);
            }
            this.RaisePropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Only hides controls; nothing here shows them again if the mode later changes.
        /// </summary>
        private void SetModeView()
        {
            if (this.DesignerMode == eDesignerMode.Certificate)
            {
                gcAuxData.Visibility = Visibility.Collapsed;
                pnlLibrary.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Builds a row from the template type and names it from BoardCounter: with a counter of 2,
        /// "{0:000}" gives "DB003--". It then applies any auto numbers against the existing boards.
        /// The row goes into the map list, the local boards list and the canvas.
        /// </summary>
        private void btnNewBoard_Click(object sender, RoutedEventArgs e)
        {
            string boardName = string.Format("DB{0:000}--", BoardCounter + 1);
            CertificateCore.GarroraListRow row = new CertificateCore.GarroraListRow();

            var board_row = certificateTemplate.Types.Find((o) => { return o.TypeName == "DistributionBoard"; });
            if (board_row != null)
            {
                row.BuildRowFromParent(board_row, null);
            }

            row.SetPropertyValue("Designation", boardName, false);


            // The processor is given the current board rows alongside the new row's list type.
            var autoNumber = new AutoNumberProcessor(certificateTemplate, CurrentBoards, new CertificateProperty() { ListType = board_row.TypeName, DataType = "LIST" });
            if (autoNumber.HasAutoNumbers())
            {
                autoNumber.ProcessAutoNumbers(row);
            }

            var board = new WelviMex.Controls_and_Objects.DesktopObjects.DistibutionBoard(row, dbCanvas) { BoardName = boardName };
            // The map list holds what gets serialized, and the boards list is what
            // GenerateLayoutData walks for positions; both must receive the board.
            this.CurrentBoards.Add(board.BackingData);
            this.boards.Add(board);
            dbCanvas.AddBoard(board, true);
            BoardCounter++;
        }

        /// <summary>
        /// Rebinds the single shared table to this board's "CircuitDetails" and switches to the
        /// details tab. If the template produced no table, only the tab switch happens.
        /// </summary>
        internal void EditDBBoard(WelviMex.Controls_and_Objects.DesktopObjects.DistibutionBoard b)
        {
            if (EditingTable != null)
            {
                this.EditingTable.SetBinding(b.BackingData.GetProperty("CircuitDetails"));
            }
            TabDB.SelectedItem = tabBoardDetails;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            SaveSelected();
        }

        /// <summary>
        /// Writes the serialized map into Data and the layout JSON into Data2, tags the record as
        /// DBBoard and persists it with Update. With no selection, a new record is first created
        /// with Add and wrapped in a container.
        /// </summary>
        private void SaveSelected()
        {
            var newMap = CertificateCore.PropertyMap.SerializeMap(DistributionBoardMap.PropertyMap);
            TAuxiliaryData data = null;
            if (SelectedDataItem == null)
            {
                data = new TAuxiliaryData();
                data.Add();
                SelectedDataItem = new BoardContainer(data);
            }
            SelectedDataItem.AuxData.Data = newMap;

            SelectedDataItem.AuxData.Data2 = GenerateLayoutData();
            SelectedDataItem.AuxData.DataType = TAuxiliaryData.eAuxiliaryDataType.DBBoard;

            SelectedDataItem.AuxData.Update();

            Console.WriteLine(newMap);
        }

        /// <summary>
        /// Has an effect only in Library mode. With a record, Save is enabled only in Edit state,
        /// New Library Item only in View state, and New Board always. With no record, only New
        /// Library Item is enabled.
        /// </summary>
        private void SetButtonStates(TAuxiliaryData item)
        {
            if (DesignerMode == eDesignerMode.Library)
            {
                if (item != null)
                {
                    btnSave.IsEnabled = item.State == eState.Edit;
                    btnNewLibraryItem.IsEnabled = item.State == eState.View;
                    btnNewBoard.IsEnabled = true;
                }
                else
                {
                    btnSave.IsEnabled = false;
                    btnNewLibraryItem.IsEnabled = true;
                    btnNewBoard.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Records the zoom plus the ID and Canvas.Left/Top of each board still found on the
        /// canvas. Two boards at (10,20) and (200,20) at zoom 1 give
        /// {"Items":[{"ID":…,"X":10,"Y":20},{"ID":…,"X":200,"Y":20}],"CanvasZoom":1}.
        /// </summary>
        private string GenerateLayoutData()
        {
            DBLayoutData data = new DBLayoutData();

            data.CanvasZoom = dbCanvas.GetZoom();

            foreach (var item in this.boards)
            {
                var dbItem = dbCanvas.FindBoard(item);

                if (dbItem != null)
                {
                    var lItem = new DBLayoutItem { ID = item.ID, X = Canvas.GetLeft(dbItem), Y = Canvas.GetTop(dbItem) };
                    data.Items.Add(lItem);
                }
            }
            return JsonConvert.SerializeObject(data);
        }

        /// <summary>
        /// Same collection as GenerateLayoutData but kept as an object; the row-change handler
        /// stores it on the current map before switching.
        /// </summary>
        private DBLayoutData GetLayoutData()
        {
            DBLayoutData data = new DBLayoutData();

            data.CanvasZoom = dbCanvas.GetZoom();

            foreach (var item in this.boards)
            {
                var dbItem = dbCanvas.FindBoard(item);

                if (dbItem != null)
                {
                    var lItem = new DBLayoutItem { ID = item.ID, X = Canvas.GetLeft(dbItem), Y = Canvas.GetTop(dbItem) };
                    data.Items.Add(lItem);
                }
            }
            return data;
        }
        /// <summary>
        /// Decodes the embedded template as UTF-8 and strips a leading byte-order mark before
        /// parsing. It builds the template in canvas mode, places the first canvas at grid column
        /// 1, row 1, and takes its first CertTable as the editing table. With no canvases,
        /// EditingTable stays null and the tab keeps its content.
        /// </summary>
        private void LoadTableEditor()
        {
            string jsonTemplate = Encoding.UTF8.GetString(Properties.Resources.DBBoard_Template).TrimStart('\uFEFF');
            certificateTemplate = Certificate.LoadFromJSON(jsonTemplate);
            Certificate.PopulateMap(certificateTemplate);

            Builder builder = new Builder(certificateTemplate, "", null, false, null);
            builder.BuildCertificate(Builder.eBuildMode.Canvas);
            var canvases = builder.GetAsCanvas();

            if (canvases.Count > 0)
            {
                var tmp = canvases[0];

                Grid.SetColumn(tmp, 1);
                Grid.SetRow(tmp, 1);

                EditingTable = tmp.Children.OfType<CertTable>().FirstOrDefault();
                tabBoardDetails.Content = tmp;
            }
        }

        /// <summary>
        /// remove board from the current boards and from the canvas.
        /// </summary>
        /// <param name="board"></param>
        internal void DeleteBoard(WelviMex.Controls_and_Objects.DesktopObjects.DistibutionBoard board)
        {
            // Removes the row from the map so it is not saved, and the visual from the inner
            // canvas; the board object stays in the boards list.
            if (CurrentBoards != null)
            {
                CurrentBoards.Remove(board.BackingData);
                var boardCanvas = dbCanvas.FindBoard(board);
                if (boardCanvas != null)
                {
                    dbCanvas.dbCanvas.Children.Remove(boardCanvas);
                }
            }
        }

        /// <summary>
        /// Ignored in Certificate mode. Before loading the new row, the old layout's positions are
        /// captured into the current map's DataMap.
        /// </summary>
        private void TableView_FocusedRowChanged(object sender, DevExpress.Xpf.Grid.FocusedRowChangedEventArgs e)
        {
            if (this.DesignerMode == eDesignerMode.Certificate) return;
            if (e.OldRow != null && e.OldRow is BoardContainer)
            {
                DistributionBoardMap.DataMap = GetLayoutData();
            }

            SelectedDataItem = e.NewRow as BoardContainer;

            if (SelectedDataItem != null)
            {
                SelectedDataItem.LoadData();
                Model.SelectedBoard = SelectedDataItem;
                LoadSelected(SelectedDataItem.AuxData);
            }
        }

        /// <summary>
        /// Shows a wait cursor while loading; the finally block restores the arrow even if
        /// deserialization throws. The handler is removed before it is added, so reselecting the
        /// same record never stacks subscriptions.
        /// </summary>
        private void LoadSelected(TAuxiliaryData auxData)
        {
            try
            {
                var aux = auxData as TAuxiliaryData;
                Mouse.OverrideCursor = Cursors.Wait;
                SetButtonStates(aux);
                aux.OnStateChange -= SelectedDataItem_OnStateChange;
                aux.OnStateChange += SelectedDataItem_OnStateChange;
                DBLayoutData data = null; 
                // A missing or blank layout falls back to an empty layout whose CanvasZoom is 1.
                if (aux.Data2 == null || string.IsNullOrWhiteSpace(aux.Data2))
                {
                    data = new DBLayoutData();
                }
                else
                {
                    data = JsonConvert.DeserializeObject<DBLayoutData>(aux.Data2);
                }

                EditorContainer e = new EditorContainer(PropertyMap.DeserializePropertyMap(aux.Data), data, aux);

                DistributionBoardMap = e;
                BuildVisualFromPorpertyMap(DistributionBoardMap);
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        private void SelectedDataItem_OnStateChange(object sender, eState state)
        {
            SetButtonStates(sender as TAuxiliaryData);
        }

        /// <summary>
        /// Clears and rebuilds the canvas in two passes. The first adds every board at its own X/Y;
        /// the saved layout supplies only the zoom. The second draws supply links, and it runs
        /// after all boards exist because a circuit may name a board that appears later in the
        /// list.
        /// </summary>
        private void BuildVisualFromPorpertyMap(EditorContainer editorContainer)
        {
            dbCanvas.Clear();
            boards.Clear();
            var dl = editorContainer.DataMap;
            var distBoards = editorContainer.PropertyMap.FindProperty("DistributionBoards").Value as List<CertificateCore.GarroraListRow>;
            // Keeps new names following on: with 3 loaded boards the next one is "DB004--".
            BoardCounter = distBoards.Count;
            foreach (var item in distBoards)
            {
                var board = new WelviMex.Controls_and_Objects.DesktopObjects.DistibutionBoard(item, dbCanvas);
                boards.Add(board);
                var dbBoard = dbCanvas.AddBoard(board, false);

                if (dl != null)
                {
                    // The zoom is set inside the loop, so a map with no boards leaves both canvas
                    // zoom and Model.Zoom unchanged.
                    dbCanvas.SetZoom(dl.CanvasZoom);
                }
                Model.Zoom = dbCanvas.Zoom;
                Canvas.SetLeft(dbBoard, board.X);
                Canvas.SetTop(dbBoard, board.Y);
            }
            foreach (var board in boards)
            {
                foreach (var item in board.Circuits)
                {
                    // A SupplyDBID of 0 or below means the circuit is fed by no board here.
                    if (item.SupplyDBID > 0)
                    {
                        var supplyItem = boards.Find((o) => { return o.ID == item.SupplyDBID; });
                        if (supplyItem != null)
                        {
                            var upBoard = dbCanvas.FindBoard(supplyItem);
                            var dbBoard = dbCanvas.FindBoard(board);

                            if (dbBoard != null)
                            {
                                var sourceCircuit = dbCanvas.FindCircuit(item, dbBoard);
                                if (upBoard != null && sourceCircuit != null)
                                {

                                    double top = 0;
                                    double left = 0;
                                    top = supplyItem.Y;
                                    left = supplyItem.X;

                                    // Each link gets a fresh Connector whose Origin is the
                                    // circuit, replacing any connector it had before.
                                    item.Connector = new WelviMex.Controls_and_Objects.DesktopObjects.Connector() { Origin = item };

                                    var upLine = new ConnectorLine() { End = new Point(left, top), SourceConenctor = sourceCircuit.connector };
                                    // LinkTo can return null; then no line is added, but both
                                    // boards still refresh their links.
                                    var conLine = sourceCircuit.LinkTo(upBoard, upLine, false);
                                    if (conLine != null)
                                    {
                                        dbBoard.OutConnectors.Add(conLine);

                                        dbCanvas.dbCanvas.Children.Add(conLine);
                                    }

                                    upBoard.UpdateLinks(new Point(left, top));
                                    dbBoard.UpdateOutConnectors();
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Produces JSON for a map whose only property is an empty "DistributionBoards" list, which
        /// is what BuildVisualFromPorpertyMap looks up when the record is loaded.
        /// </summary>
        private string BuildEmptyMap()
        {
            CertificateCore.PropertyMap propertyMap = new CertificateCore.PropertyMap();

            List<CertificateCore.GarroraListRow> rows = new List<CertificateCore.GarroraListRow>();
            CertificateCore.GarroraProperty cp = new CertificateCore.GarroraProperty("DistributionBoards", rows);
            propertyMap.PropertiesValues.Add(cp);

            return JsonConvert.SerializeObject(propertyMap);
        }

        /// <summary>
        /// The record is persisted with Add before it joins the list, then selected so grid focus
        /// moves to it.
        /// </summary>
        private void btnNewLibraryItem_Click(object sender, RoutedEventArgs e)
        {
            TAuxiliaryData d = new TAuxiliaryData();
            d.Description = "New Library Item";
            d.Data = this.BuildEmptyMap();
            d.Add();
            var container = new BoardContainer(d);
            Model.DBoardList.Add(container);
            this.gcAuxData.SelectedItem = container;
        }
        /// <summary>
        /// Forces Certificate mode. Only a PropertyMap source is drawn, and with no layout or
        /// record; any other source leaves the canvas as it was.
        /// </summary>
        public void Init(object sourceData)
        {
            DesignerMode = eDesignerMode.Certificate;
            SetModeView();

            if (sourceData is CertificateCore.PropertyMap)
            {
                DistributionBoardMap = new EditorContainer(sourceData as CertificateCore.PropertyMap, null, null);
                BuildVisualFromPorpertyMap(DistributionBoardMap);
            }
        }

        private void btnCreateLibrary_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Steps of 0.2, so a zoom of 1.0 becomes 0.8; this handler applies no lower bound.
        /// </summary>
        private void btnzoomOut_Click(object sender, RoutedEventArgs e)
        {
            Model.Zoom = Model.Zoom - .2;
        }

        private void btnzoomIn_Click(object sender, RoutedEventArgs e)
        {
            Model.Zoom = Model.Zoom + .2;
        }

        /// <summary>
        /// Only a Yes answer deletes; No and Cancel do nothing. The record is deleted and removed
        /// from the list, but the canvas and current map are left as they are.
        /// </summary>
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (this.SelectedDataItem != null
                && MessageBox.Show(string.Format("Are you sure you want to delete {0}?", this.SelectedDataItem.Description),
                "Delete", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                this.SelectedDataItem?.AuxData.Delete();
                this.Model.DBoardList.Remove(SelectedDataItem);
            }
        }

        private void GvAuxData_FocusedRowHandleChanged(object sender, DevExpress.Xpf.Grid.FocusedRowHandleChangedEventArgs e)
        {

        }

        /// <summary>
        /// Before focus leaves a record in Edit state, offers to save it. Answering No leaves it
        /// unsaved, and the focus change is not cancelled here.
        /// </summary>
        private void GvAuxData_FocusedRowHandleChanging(object sender, FocusedRowHandleChangingEventArgs e)
        {
            if (SelectedDataItem != null && SelectedDataItem.AuxData.State == eState.Edit)
            {
                if (MessageBox.Show("Would you like to save the changes to the current distribution board designer?", "Save Changes", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    SaveSelected();
                }
            }
        }

        private void BtnNewSupply_Click(object sender, RoutedEventArgs e)
        {
            dbCanvas.AddSupply();
        }

        /// <summary>
        /// Reloads a fresh template and formats the current map's board rows with an empty class
        /// list. The canvas is then invalidated so it redraws.
        /// </summary>
        private void BtnFormatLayout_Click(object sender, RoutedEventArgs e)
        {
            if(SelectedDataItem!=null)
            {
                List<GarroraListRow> distBoards = DistributionBoardMap.PropertyMap.FindProperty("DistributionBoards").Value as List<GarroraListRow>;
                List<DistributionBoardClass> boardClasses = new List<DistributionBoardClass>();

                Certificate Temp = Certificate.LoadFromJSON(Encoding.UTF8.GetString(Properties.Resources.DBBoard_Template).TrimStart('\uFEFF'));

                GarroraListRowFormatter.FormatDistributionBoards(distBoards, boardClasses, Temp);
                dbCanvas.InvalidateVisual();

            }
        }

        public void Init(object sourceData, ExternalCertificateFunctions externFunc, ref bool showWindow)
        {
        }
    }

    /// <summary>
    /// Shape of the JSON stored in Data2. Items starts empty so callers can add at once, and
    /// CanvasZoom stays 1 when the JSON does not contain it.
    /// </summary>
    public class DBLayoutData
    {
        public List<DBLayoutItem> Items { get; set; }

        public double CanvasZoom { get; set; } = 1;

        public DBLayoutData()
        {
            this.Items = new List<DBLayoutItem>();
        }
    }
    /// <summary>
    /// serializable class that only used to save the layout of diagrams
    /// </summary>
    public class DBLayoutItem
    {

        /// <summary>
        /// ID is matched against DistibutionBoard.ID; X and Y hold the board's Canvas.Left and
        /// Canvas.Top at save time.
        /// </summary>
        public int ID { get; set; }
        public double X { get; set; }

        public double Y { get; set; }

    }
}
