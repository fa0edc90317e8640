// Stand-in for DevExpress's WPF grid: the view's FocusedRowChanged and FocusedRowHandleChanged
// events, raised when the row selected in its grid changes, AutoWidth (the columns share the
// grid's width) and the check box selector (a check box in each row's header, checked while the row is selected).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace DevExpress.Xpf.Grid
{
    public class FocusedRowChangedEventArgs : RoutedEventArgs
    {
        public object OldRow { get; private set; }
        public object NewRow { get; private set; }

        public FocusedRowChangedEventArgs(object oldRow, object newRow)
        {
            OldRow = oldRow;
            NewRow = newRow;
        }
    }

    public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);

    public partial class DataViewBase
    {
        public event FocusedRowChangedEventHandler FocusedRowChanged;

        internal void RaiseFocusedRowChanged(object oldRow, object newRow)
        {
            FocusedRowChanged?.Invoke(this, new FocusedRowChangedEventArgs(oldRow, newRow));
            FocusedRowHandleChanged?.Invoke(this, new FocusedRowHandleChangedEventArgs(Grid == null ? GridControl.InvalidRowHandle : Grid.FindRow(newRow), newRow));
        }
    }

    public class FocusedRowHandleChangedEventArgs : RoutedEventArgs
    {
        public int RowHandle { get; private set; }
        public object Row { get; private set; }

        public FocusedRowHandleChangedEventArgs(int rowHandle, object row)
        {
            RowHandle = rowHandle;
            Row = row;
        }
    }

    public delegate void FocusedRowHandleChangedEventHandler(object sender, FocusedRowHandleChangedEventArgs e);

    public partial class DataViewBase
    {
        /// <summary>
        /// Raised after FocusedRowChanged, with the new focused row's handle.
        /// </summary>
        public event FocusedRowHandleChangedEventHandler FocusedRowHandleChanged;
    }

    public partial class GridViewBase
    {
        /// <summary>
        /// Whether the columns are stretched to share the grid's width.
        /// </summary>
        public bool AutoWidth { get; set; }
    }

    public partial class TableView
    {
        private bool showCheckBoxSelectorColumn;

        public bool ShowCheckBoxSelectorColumn
        {
            get { return showCheckBoxSelectorColumn; }
            set
            {
                showCheckBoxSelectorColumn = value;
                if (Grid == null)
                {
                    return;
                }
                if (value)
                {
                    var checkBox = new FrameworkElementFactory(typeof(CheckBox));
                    checkBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsSelected")
                    {
                        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGridRow), 1),
                        Mode = BindingMode.TwoWay
                    });
                    Grid.RowHeaderTemplate = new DataTemplate { VisualTree = checkBox };
                }
                else
                {
                    Grid.RowHeaderTemplate = null;
                }
            }
        }
    }
}
