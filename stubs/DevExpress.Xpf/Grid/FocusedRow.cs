// Stand-in for DevExpress's WPF grid: the view's FocusedRowChanged event, raised when the row
// selected in its grid changes, and AutoWidth (the columns share the grid's width).
using System.Windows;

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
        }
    }

    public partial class GridViewBase
    {
        /// <summary>
        /// Whether the columns are stretched to share the grid's width.
        /// </summary>
        public bool AutoWidth { get; set; }
    }
}
