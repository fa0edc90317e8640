// Stand-in for DevExpress's WPF controls: the views of the grid stand-in. A view holds how its
// GridControl (a WPF DataGrid) is shown and hands its settings to it.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Bars;

namespace DevExpress.Xpf.Grid
{
    public enum ShowFilterPanelMode
    {
        Default,
        ShowAlways,
        Never
    }

    public enum ColumnChooserColumnDisplayMode
    {
        Default,
        ShowHiddenColumnsOnly,
        ShowAllColumns
    }

    public enum HeaderPresenterType
    {
        Headers,
        GroupPanel,
        ColumnChooser
    }

    public class RowDoubleClickEventArgs : RoutedEventArgs
    {
        public RowDoubleClickEventArgs(int rowHandle)
        {
            RowHandle = rowHandle;
        }

        /// <summary>
        /// Index of the double-clicked row among the grid's shown rows.
        /// </summary>
        public int RowHandle { get; }
    }

    public delegate void RowDoubleClickEventHandler(object sender, RowDoubleClickEventArgs e);

    /// <summary>
    /// The master-detail parts a nested view is made from; the stand-in shows no detail rows.
    /// </summary>
    public class MasterNodeContainer
    {
    }

    public class MasterRowsContainer
    {
    }

    public class DataControlDetailDescriptor
    {
    }

    public partial class DataViewBase : Control
    {
        private bool allowEditing = true;
        private string searchString;

        public DataViewBase()
        {
            ColumnMenuCustomizations = new ObservableCollection<BarItem>();
            ColumnMenuCustomizations.CollectionChanged += (s, e) => Grid?.ApplyView();
        }

        /// <summary>
        /// The grid that shows through this view.
        /// </summary>
        public GridControl Grid { get; internal set; }

        public bool AllowEditing
        {
            get { return allowEditing; }
            set
            {
                allowEditing = value;
                Grid?.ApplyView();
            }
        }

        /// <summary>
        /// Text searched for in the shown columns; only matching rows are shown.
        /// </summary>
        public string SearchString
        {
            get { return searchString; }
            set
            {
                searchString = value;
                Grid?.ApplyFilter();
            }
        }

        public bool SearchPanelHighlightResults { get; set; }

        public ShowFilterPanelMode ShowFilterPanelMode { get; set; }

        public ColumnChooserColumnDisplayMode ColumnChooserColumnDisplayMode { get; set; }

        /// <summary>
        /// Items added to the menu of the column headers.
        /// </summary>
        public ObservableCollection<BarItem> ColumnMenuCustomizations { get; }

        public event RowDoubleClickEventHandler RowDoubleClick;

        /// <summary>
        /// The view is not shown itself: focus goes to its grid.
        /// </summary>
        public new bool Focus()
        {
            return Grid != null && Grid.Focus();
        }

        /// <summary>
        /// Selects the first shown row and brings it into view.
        /// </summary>
        public void MoveFirstRow()
        {
            if (Grid != null && Grid.Items.Count > 0)
            {
                Grid.SelectedIndex = 0;
                Grid.CurrentItem = Grid.Items[0];
                Grid.ScrollIntoView(Grid.Items[0]);
            }
        }

        protected virtual bool IsCheckBoxSelectorColumnVisible
        {
            get { return false; }
        }

        protected virtual void OnColumnHeaderClick(ColumnBase column, bool isShift, bool isCtrl)
        {
        }

        /// <summary>
        /// Called before a column is hidden into the column chooser.
        /// </summary>
        protected virtual void BeforeMoveColumnToChooser(BaseColumn column, HeaderPresenterType sourceType)
        {
        }

        /// <summary>
        /// Hides a shown column, as dragging it to the column chooser does.
        /// </summary>
        public void MoveColumnToChooser(BaseColumn column, HeaderPresenterType sourceType)
        {
            BeforeMoveColumnToChooser(column, sourceType);
            column.Visible = false;
        }

        internal void HeaderClicked(ColumnBase column, bool isShift, bool isCtrl)
        {
            OnColumnHeaderClick(column, isShift, isCtrl);
        }

        internal void RaiseRowDoubleClick(RowDoubleClickEventArgs e)
        {
            RowDoubleClick?.Invoke(this, e);
        }
    }

    public partial class GridViewBase : DataViewBase
    {
        public GridViewBase()
        {
        }

        protected GridViewBase(MasterNodeContainer masterRootNode, MasterRowsContainer masterRootDataItem, DataControlDetailDescriptor detailDescriptor)
        {
        }

        public bool ShowGroupPanel { get; set; } = true;

        public bool ShowTotalSummary { get; set; }
    }

    public partial class TableView : GridViewBase
    {
        public TableView()
        {
        }

        public TableView(MasterNodeContainer masterRootNode, MasterRowsContainer masterRootDataItem, DataControlDetailDescriptor detailDescriptor)
            : base(masterRootNode, masterRootDataItem, detailDescriptor)
        {
        }

        /// <summary>
        /// The shown columns in their shown order.
        /// </summary>
        public IList<GridColumn> VisibleColumns
        {
            get { return Grid == null ? new List<GridColumn>() : Grid.ShownColumns().ToList(); }
        }
    }

    public partial class TreeListView : DataViewBase
    {
        public IList<ColumnBase> VisibleColumns
        {
            get { return Grid == null ? new List<ColumnBase>() : Grid.ShownColumns().Cast<ColumnBase>().ToList(); }
        }
    }
}
