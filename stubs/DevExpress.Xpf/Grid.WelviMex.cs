// Stand-in for DevExpress's WPF grid: the grid's SelectedItemChanged event, raised when the
// DataGrid's selected item changes (the view's FocusedRowChanged follows it).
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Grid
{
    public class SelectedItemChangedEventArgs : RoutedEventArgs
    {
        public object OldItem { get; private set; }
        public object NewItem { get; private set; }

        public SelectedItemChangedEventArgs(object oldItem, object newItem)
        {
            OldItem = oldItem;
            NewItem = newItem;
        }
    }

    public delegate void SelectedItemChangedEventHandler(object sender, SelectedItemChangedEventArgs e);

    public partial class GridControl
    {
        private object lastSelectedItem;

        public event SelectedItemChangedEventHandler SelectedItemChanged;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (!Equals(lastSelectedItem, SelectedItem))
            {
                var args = new SelectedItemChangedEventArgs(lastSelectedItem, SelectedItem);
                lastSelectedItem = SelectedItem;
                SelectedItemChanged?.Invoke(this, args);
                View?.RaiseFocusedRowChanged(args.OldItem, args.NewItem);
            }
            SyncSelectedItems();
            RaiseGridSelectionChanged();
        }
    }

    /// <summary>
    /// The arguments of a master row's expanding event (ManualMergeWindow's handler takes it).
    /// </summary>
    public class RowAllowEventArgs : RoutedEventArgs
    {
    }
}
