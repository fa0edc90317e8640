// Stand-in for DevExpress's WPF controls: grid columns as WPF DataGrid text columns bound to a
// field of the row by name.
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Data;
using DevExpress.XtraGrid;

namespace DevExpress.Xpf.Grid
{
    public partial class BaseColumn : DataGridTextColumn
    {
        public static readonly DependencyProperty VisibleProperty =
            DependencyProperty.Register("Visible", typeof(bool), typeof(BaseColumn), new PropertyMetadata(true, OnVisibleChanged));

        private string fieldName;

        internal GridControl OwnerGrid { get; set; }

        /// <summary>
        /// The row's property that the column shows; it binds the column (one way) unless a
        /// Binding was given.
        /// </summary>
        public string FieldName
        {
            get { return fieldName; }
            set
            {
                fieldName = value;
                SortMemberPath = value;
                if (Binding == null && !string.IsNullOrEmpty(value))
                {
                    Binding = new Binding(value) { Mode = BindingMode.OneWay };
                }
            }
        }

        public bool Visible
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }

        /// <summary>
        /// Position among the shown columns (-1 when hidden).
        /// </summary>
        public int VisibleIndex
        {
            get { return Visible ? DisplayIndex : -1; }
        }

        private static void OnVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BaseColumn)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public partial class ColumnBase : BaseColumn
    {
        private ColumnSortOrder sortOrder;
        private int groupIndex = -1;

        /// <summary>
        /// Sorting by this column; setting it re-sorts the grid that holds the column.
        /// </summary>
        public ColumnSortOrder SortOrder
        {
            get { return sortOrder; }
            set
            {
                sortOrder = value;
                OwnerGrid?.ApplySorting();
            }
        }

        /// <summary>
        /// Order of this column among the sorted columns.
        /// </summary>
        public int SortIndex { get; set; }

        public ColumnSortMode SortMode { get; set; }

        /// <summary>
        /// Whether the column's cells can be edited; Default leaves it to the grid's view.
        /// </summary>
        public DevExpress.Utils.DefaultBoolean AllowEditing
        {
            get { return IsReadOnly ? DevExpress.Utils.DefaultBoolean.False : DevExpress.Utils.DefaultBoolean.True; }
            set { IsReadOnly = value == DevExpress.Utils.DefaultBoolean.False; }
        }

        public bool IsSorted
        {
            get { return SortOrder != ColumnSortOrder.None; }
        }

        /// <summary>
        /// Order of this column among the grouped columns (-1: not grouped); setting it regroups
        /// the grid that holds the column.
        /// </summary>
        public int GroupIndex
        {
            get { return groupIndex; }
            set
            {
                groupIndex = value;
                OwnerGrid?.ApplyGrouping();
            }
        }
    }

    public partial class GridColumn : ColumnBase
    {
        /// <summary>
        /// Whether the column's cells are read only.
        /// </summary>
        public bool ReadOnly
        {
            get { return IsReadOnly; }
            set { IsReadOnly = value; }
        }
    }

    public partial class GridColumnCollection : ObservableCollection<GridColumn>
    {
        public GridColumn GetColumnByFieldName(string fieldName)
        {
            return this.FirstOrDefault(c => c.FieldName == fieldName);
        }
    }

    public partial class GridSummaryItem
    {
        public string FieldName { get; set; }
        public SummaryItemType SummaryType { get; set; }
        public string DisplayFormat { get; set; }
    }

    public partial class GridSummaryItemCollection : ObservableCollection<GridSummaryItem>
    {
    }
}
