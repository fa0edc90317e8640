// Stand-in for DevExpress's WPF grid: the grid's own SelectionChanged event, raised with the grid's
// arguments whenever the rows selected in the grid change (the DataGrid's selection event under it).
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Grid
{
    public class GridSelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void GridSelectionChangedEventHandler(object sender, GridSelectionChangedEventArgs e);

    public partial class GridControl
    {
        public new event GridSelectionChangedEventHandler SelectionChanged;

        private void RaiseGridSelectionChanged()
        {
            SelectionChanged?.Invoke(this, new GridSelectionChangedEventArgs());
        }
    }
}
