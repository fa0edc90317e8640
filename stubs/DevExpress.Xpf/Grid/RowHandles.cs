// Stand-in for DevExpress's WPF grid: rows named by handle. A row's handle is its position among
// the rows the grid shows (after sorting and filtering); InvalidRowHandle names no row.
using System.Linq;

namespace DevExpress.Xpf.Grid
{
    public partial class GridControl
    {
        public const int InvalidRowHandle = int.MinValue;

        /// <summary>
        /// The row shown under the handle, or null.
        /// </summary>
        public object GetRow(int rowHandle)
        {
            return rowHandle >= 0 && rowHandle < Items.Count ? Items[rowHandle] : null;
        }

        /// <summary>
        /// The handle of the row, or InvalidRowHandle when the grid doesn't show it.
        /// </summary>
        public int FindRow(object row)
        {
            int index = row == null ? -1 : Items.IndexOf(row);
            return index < 0 ? InvalidRowHandle : index;
        }

        public int[] GetSelectedRowHandles()
        {
            return base.SelectedItems.Cast<object>().Select(FindRow).Where(h => h != InvalidRowHandle).OrderBy(h => h).ToArray();
        }

        /// <summary>
        /// Shows the row's values again (the grid redraws its rows).
        /// </summary>
        public void RefreshRow(int rowHandle)
        {
            if (GetRow(rowHandle) != null)
            {
                Items.Refresh();
            }
        }

        /// <summary>
        /// Reads the rows from the items source again.
        /// </summary>
        public void RefreshData()
        {
            Items.Refresh();
        }
    }

    public partial class DataViewBase
    {
        /// <summary>
        /// The handle of the focused row; setting it selects that row and brings it into view.
        /// </summary>
        public int FocusedRowHandle
        {
            get { return Grid == null ? GridControl.InvalidRowHandle : Grid.FindRow(Grid.CurrentItem ?? Grid.SelectedItem); }
            set
            {
                object row = Grid?.GetRow(value);
                if (row != null)
                {
                    Grid.SelectedItem = row;
                    Grid.CurrentItem = row;
                    Grid.ScrollIntoView(row);
                }
            }
        }
    }
}
