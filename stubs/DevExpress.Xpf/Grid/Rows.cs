// Stand-in for DevExpress's WPF controls: the grid's rows as the suite's code and XAML reach them:
// rows by list index, unbound columns whose values the host hands in, cell templates, a filter
// criteria, a bindable selection list and the focused row of the view.
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Xpf.Editors;

namespace DevExpress.Xpf.Grid
{
    public class GridColumnDataEventArgs : EventArgs
    {
        public GridColumnDataEventArgs(GridColumn column, int listSourceRowIndex, bool isGetData, object value)
        {
            Column = column;
            ListSourceRowIndex = listSourceRowIndex;
            IsGetData = isGetData;
            Value = value;
        }

        public GridColumn Column { get; }

        /// <summary>
        /// Index of the row in the grid's ItemsSource.
        /// </summary>
        public int ListSourceRowIndex { get; }

        /// <summary>
        /// True when the grid asks for the cell's value (the host sets Value).
        /// </summary>
        public bool IsGetData { get; }

        public bool IsSetData
        {
            get { return !IsGetData; }
        }

        public object Value { get; set; }
    }

    public delegate void GridColumnDataEventHandler(object sender, GridColumnDataEventArgs e);

    public class FilterPopupEventArgs : RoutedEventArgs
    {
        public FilterPopupEventArgs(ColumnBase column, ComboBoxEdit comboBoxEdit)
        {
            Column = column;
            ComboBoxEdit = comboBoxEdit;
        }

        public ColumnBase Column { get; }

        /// <summary>
        /// The drop-down of the column's filter choices; the host may replace its items.
        /// </summary>
        public ComboBoxEdit ComboBoxEdit { get; }
    }

    public delegate void FilterPopupEventHandler(object sender, FilterPopupEventArgs e);

    public partial class BaseColumn
    {
        public static readonly DependencyProperty CellTemplateProperty =
            DependencyProperty.Register("CellTemplate", typeof(DataTemplate), typeof(BaseColumn), new PropertyMetadata(null));

        /// <summary>
        /// Template of the column's cells, shown with the row as content.
        /// </summary>
        public DataTemplate CellTemplate
        {
            get { return (DataTemplate)GetValue(CellTemplateProperty); }
            set { SetValue(CellTemplateProperty, value); }
        }

        /// <summary>
        /// Bound: the cells show the row's FieldName; otherwise the grid's CustomUnboundColumnData
        /// hands in each value.
        /// </summary>
        public UnboundColumnType UnboundType { get; set; }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            if (CellTemplate != null)
            {
                return new ContentPresenter { Content = dataItem, ContentTemplate = CellTemplate };
            }
            if (UnboundType != UnboundColumnType.Bound && this is GridColumn column && OwnerGrid != null)
            {
                return new TextBlock { Text = Convert.ToString(OwnerGrid.GetUnboundValue(column, dataItem)), Margin = new Thickness(2, 0, 2, 0) };
            }
            return base.GenerateElement(cell, dataItem);
        }
    }

    public partial class GridControl
    {
        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register("SelectedItems", typeof(IList), typeof(GridControl), new PropertyMetadata(null, OnSelectedItemsChanged));

        private CriteriaOperator filterCriteria;

        public event GridColumnDataEventHandler CustomUnboundColumnData;

        /// <summary>
        /// The rows; any list or sequence.
        /// </summary>
        public new object ItemsSource
        {
            get { return base.ItemsSource; }
            set { base.ItemsSource = (IEnumerable)value; }
        }

        /// <summary>
        /// Only rows that pass this criteria are shown (null shows all).
        /// </summary>
        public CriteriaOperator FilterCriteria
        {
            get { return filterCriteria; }
            set
            {
                filterCriteria = value;
                ApplyFilter();
            }
        }

        /// <summary>
        /// The selected rows. A list given here (e.g. bound from a view model) is kept filled
        /// with the selected rows.
        /// </summary>
        public new IList SelectedItems
        {
            get { return (IList)GetValue(SelectedItemsProperty) ?? base.SelectedItems; }
            set { SetValue(SelectedItemsProperty, value); }
        }

        /// <summary>
        /// The row at this index of the ItemsSource.
        /// </summary>
        public object GetRowByListIndex(int listIndex)
        {
            if (listIndex < 0 || base.ItemsSource == null)
            {
                return null;
            }
            if (base.ItemsSource is IList list)
            {
                return listIndex < list.Count ? list[listIndex] : null;
            }
            return base.ItemsSource.Cast<object>().Skip(listIndex).FirstOrDefault();
        }

        internal object GetUnboundValue(GridColumn column, object row)
        {
            int index = -1;
            if (base.ItemsSource is IList list)
            {
                index = list.IndexOf(row);
            }
            else if (base.ItemsSource != null)
            {
                index = base.ItemsSource.Cast<object>().TakeWhile(o => !Equals(o, row)).Count();
            }
            var args = new GridColumnDataEventArgs(column, index, true, null);
            CustomUnboundColumnData?.Invoke(this, args);
            return args.Value;
        }

        internal bool PassesFilterCriteria(object row)
        {
            return filterCriteria == null || new ExpressionEvaluator(new EvaluatorContextDescriptorDefault(), filterCriteria, false).Fit(row);
        }

        /// <summary>
        /// Refills a list handed to SelectedItems with the rows now selected.
        /// </summary>
        internal void SyncSelectedItems()
        {
            IList target = (IList)GetValue(SelectedItemsProperty);
            if (target == null || target == base.SelectedItems || target.IsReadOnly || target.IsFixedSize)
            {
                return;
            }
            target.Clear();
            foreach (object row in base.SelectedItems)
            {
                target.Add(row);
            }
        }

        private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GridControl)d).SyncSelectedItems();
        }
    }

    public partial class DataViewBase
    {
        /// <summary>
        /// Raised by the grid's filter drop-down; the stand-in grid shows no filter drop-down.
        /// </summary>
        public event FilterPopupEventHandler ShowFilterPopup;

        /// <summary>
        /// The row the grid's selection is on.
        /// </summary>
        public object FocusedRow
        {
            get { return Grid?.GetFocusedRow(); }
            set
            {
                if (Grid != null)
                {
                    Grid.SelectedItem = value;
                }
            }
        }

    }

}
