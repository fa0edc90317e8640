// Stand-in for DevExpress's WPF controls: the data grid, built on WPF's own DataGrid. Columns,
// sorting, grouping, the search text of the view and the view's header menu items are applied to
// the DataGrid and its item view.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Data;
using DevExpress.Xpf.Bars;

namespace DevExpress.Xpf.Grid
{
    public partial class GridControl : DataGrid
    {
        private DataViewBase view;
        private bool showLoadingPanel;

        public GridControl()
        {
            Columns = new GridColumnCollection();
            Columns.CollectionChanged += Columns_CollectionChanged;
            TotalSummary = new GridSummaryItemCollection();
            CanUserAddRows = false;
        }

        /// <summary>
        /// The grid's columns; the DataGrid shows the same columns. Columns are generated from
        /// the rows only while this holds none.
        /// </summary>
        public new GridColumnCollection Columns { get; }

        public GridSummaryItemCollection TotalSummary { get; }

        /// <summary>
        /// How the grid is shown: editing, search text, header menu, row double clicks.
        /// </summary>
        public DataViewBase View
        {
            get { return view; }
            set
            {
                if (view != null)
                {
                    view.Grid = null;
                }
                view = value;
                if (view != null)
                {
                    view.Grid = this;
                    ApplyView();
                }
            }
        }

        public bool IsGrouped
        {
            get { return Items.GroupDescriptions.Count > 0; }
        }

        /// <summary>
        /// Shows a wait cursor over the grid while data loads.
        /// </summary>
        public bool ShowLoadingPanel
        {
            get { return showLoadingPanel; }
            set
            {
                showLoadingPanel = value;
                Cursor = value ? Cursors.Wait : null;
            }
        }

        /// <summary>
        /// The DataGrid shows no collapsed groups, so every group is already expanded.
        /// </summary>
        public void ExpandAllGroups()
        {
        }

        public void ClearSorting()
        {
            foreach (GridColumn column in Columns)
            {
                column.SortDirection = null;
            }
            Items.SortDescriptions.Clear();
        }

        public object GetFocusedRow()
        {
            return CurrentItem ?? SelectedItem;
        }

        internal IEnumerable<GridColumn> ShownColumns()
        {
            return Columns.Where(c => c.Visible).OrderBy(c => c.DisplayIndex < 0 ? int.MaxValue : c.DisplayIndex);
        }

        /// <summary>
        /// Grouped columns sort first, then the sorted columns by their SortIndex.
        /// </summary>
        internal void ApplySorting()
        {
            Items.SortDescriptions.Clear();
            foreach (GridColumn column in Columns.Where(c => c.GroupIndex >= 0).OrderBy(c => c.GroupIndex))
            {
                Items.SortDescriptions.Add(new SortDescription(column.FieldName, ListSortDirection.Ascending));
            }
            foreach (GridColumn column in Columns)
            {
                column.SortDirection = null;
            }
            foreach (GridColumn column in Columns.Where(c => c.SortOrder != ColumnSortOrder.None && c.GroupIndex < 0).OrderBy(c => c.SortIndex))
            {
                var direction = column.SortOrder == ColumnSortOrder.Descending ? ListSortDirection.Descending : ListSortDirection.Ascending;
                column.SortDirection = direction;
                Items.SortDescriptions.Add(new SortDescription(column.FieldName, direction));
            }
        }

        internal void ApplyGrouping()
        {
            Items.GroupDescriptions.Clear();
            foreach (GridColumn column in Columns.Where(c => c.GroupIndex >= 0).OrderBy(c => c.GroupIndex))
            {
                Items.GroupDescriptions.Add(new PropertyGroupDescription(column.FieldName));
            }
            ApplySorting();
        }

        /// <summary>
        /// Shows only the rows that pass the filter criteria and the view's search text.
        /// </summary>
        internal void ApplyFilter()
        {
            string search = view?.SearchString;
            if (string.IsNullOrEmpty(search) && FilterCriteria == null)
            {
                Items.Filter = null;
            }
            else
            {
                Items.Filter = row => PassesFilterCriteria(row)
                    && (string.IsNullOrEmpty(search) || ShownColumns().Any(c => Contains(GetCellValue(row, c.FieldName), search)));
            }
        }

        internal static object GetCellValue(object row, string fieldName)
        {
            if (row == null || string.IsNullOrEmpty(fieldName))
            {
                return null;
            }
            PropertyDescriptor property = TypeDescriptor.GetProperties(row).Find(fieldName, true);
            return property?.GetValue(row);
        }

        private static bool Contains(object value, string search)
        {
            return value != null && value.ToString().IndexOf(search, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        internal void ApplyView()
        {
            if (view == null)
            {
                return;
            }
            IsReadOnly = !view.AllowEditing;
            if ((view as GridViewBase)?.AutoWidth == true)
            {
                ColumnWidth = new DataGridLength(1, DataGridLengthUnitType.Star);
            }
            var items = view.ColumnMenuCustomizations
                .Select((item, index) => new { item, index })
                .OrderBy(o => BarItemLinkActionBase.GetItemLinkIndex(o.item) < 0 ? int.MaxValue : BarItemLinkActionBase.GetItemLinkIndex(o.item))
                .ThenBy(o => o.index)
                .Select(o => o.item)
                .ToList();
            if (items.Count == 0)
            {
                ColumnHeaderStyle = null;
                return;
            }
            var menu = new ContextMenu();
            foreach (BarItem item in items)
            {
                var menuItem = new MenuItem { Header = item.Content };
                menuItem.Click += (s, e) => item.PerformClick();
                menu.Items.Add(menuItem);
            }
            var style = new Style(typeof(DataGridColumnHeader));
            style.Setters.Add(new Setter(ContextMenuProperty, menu));
            ColumnHeaderStyle = style;
        }

        private void Columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            base.Columns.Clear();
            foreach (GridColumn column in Columns)
            {
                column.OwnerGrid = this;
                base.Columns.Add(column);
            }
            if (e.OldItems != null)
            {
                foreach (GridColumn column in e.OldItems)
                {
                    if (!Columns.Contains(column))
                    {
                        column.OwnerGrid = null;
                    }
                }
            }
            ApplyGrouping();
        }

        protected override void OnAutoGeneratingColumn(DataGridAutoGeneratingColumnEventArgs e)
        {
            if (Columns.Count > 0)
            {
                e.Cancel = true;
            }
            base.OnAutoGeneratingColumn(e);
        }

        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            ApplyGrouping();
            ApplyFilter();
        }

        protected override void OnSorting(DataGridSortingEventArgs eventArgs)
        {
            base.OnSorting(eventArgs);
            if (eventArgs.Column is ColumnBase column && view != null)
            {
                view.HeaderClicked(column, Keyboard.Modifiers.HasFlag(ModifierKeys.Shift), Keyboard.Modifiers.HasFlag(ModifierKeys.Control));
            }
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            DependencyObject source = e.OriginalSource as DependencyObject;
            while (source != null && !(source is DataGridRow))
            {
                source = source is Visual ? VisualTreeHelper.GetParent(source) : LogicalTreeHelper.GetParent(source);
            }
            if (source is DataGridRow row && view != null)
            {
                view.RaiseRowDoubleClick(new RowDoubleClickEventArgs(row.GetIndex()));
            }
        }
    }
}
