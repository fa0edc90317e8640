// Stand-in for DevExpress's WPF grid: group rows by handle (a group's handle is negative: -1 for
// the first group of the grid's item view, in depth-first order), selection in a batch, moving
// the focus, fitting the columns to their content and the grid's context menu (ShowGridMenu).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Xpf.Bars;

namespace DevExpress.Xpf.Grid
{
    public class GridMenuEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Items the handler adds to the menu that is about to open.
        /// </summary>
        public ObservableCollection<BarItem> Customizations { get; } = new ObservableCollection<BarItem>();
    }

    public delegate void GridMenuEventHandler(object sender, GridMenuEventArgs e);

    public partial class GridControl
    {
        private int selectionLockCount;

        public bool IsGroupRowHandle(int rowHandle)
        {
            return rowHandle < 0 && rowHandle != InvalidRowHandle;
        }

        /// <summary>
        /// The number of rows (or sub-groups) directly under the group row.
        /// </summary>
        public int GetChildRowCount(int groupRowHandle)
        {
            CollectionViewGroup group = GetGroup(groupRowHandle);
            return group == null ? 0 : group.Items.Count;
        }

        /// <summary>
        /// The handle of the child of the group row at this index: a row's handle, or a
        /// sub-group's (negative) handle.
        /// </summary>
        public int GetChildRowHandle(int groupRowHandle, int childIndex)
        {
            CollectionViewGroup group = GetGroup(groupRowHandle);
            if (group == null || childIndex < 0 || childIndex >= group.Items.Count)
            {
                return InvalidRowHandle;
            }
            object child = group.Items[childIndex];
            if (child is CollectionViewGroup subGroup)
            {
                int index = AllGroups().IndexOf(subGroup);
                return index < 0 ? InvalidRowHandle : -(index + 1);
            }
            return FindRow(child);
        }

        /// <summary>
        /// Adds the row to the selection.
        /// </summary>
        public void SelectItem(int rowHandle)
        {
            object row = GetRow(rowHandle);
            if (row != null && !base.SelectedItems.Contains(row))
            {
                base.SelectedItems.Add(row);
            }
        }

        /// <summary>
        /// Selection changes up to EndSelection are handed to a bound SelectedItems list once.
        /// </summary>
        public void BeginSelection()
        {
            selectionLockCount++;
        }

        public void EndSelection()
        {
            if (selectionLockCount > 0 && --selectionLockCount == 0)
            {
                SyncSelectedItems();
            }
        }

        internal bool IsSelectionLocked
        {
            get { return selectionLockCount > 0; }
        }

        private CollectionViewGroup GetGroup(int groupRowHandle)
        {
            if (!IsGroupRowHandle(groupRowHandle))
            {
                return null;
            }
            List<CollectionViewGroup> groups = AllGroups();
            int index = -groupRowHandle - 1;
            return index < groups.Count ? groups[index] : null;
        }

        private List<CollectionViewGroup> AllGroups()
        {
            var groups = new List<CollectionViewGroup>();
            if (Items.Groups != null)
            {
                AddGroups(Items.Groups, groups);
            }
            return groups;
        }

        private static void AddGroups(IEnumerable<object> items, List<CollectionViewGroup> groups)
        {
            foreach (object item in items)
            {
                if (item is CollectionViewGroup group)
                {
                    groups.Add(group);
                    AddGroups(group.Items, groups);
                }
            }
        }

        /// <summary>
        /// The view's ShowGridMenu handlers fill the menu that opens over the grid.
        /// </summary>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            base.OnContextMenuOpening(e);
            if (e.Handled || view == null)
            {
                return;
            }
            var args = new GridMenuEventArgs();
            view.RaiseShowGridMenu(args);
            if (args.Customizations.Count == 0)
            {
                return;
            }
            var menu = new ContextMenu();
            foreach (BarItem item in args.Customizations)
            {
                menu.Items.Add(item.CreateMenuItem());
            }
            ContextMenu = menu;
        }
    }

    public partial class DataViewBase
    {
        public event GridMenuEventHandler ShowGridMenu;

        /// <summary>
        /// Focuses the row after the focused one.
        /// </summary>
        public void MoveNextRow()
        {
            MoveToRow(Grid == null ? -1 : Grid.Items.IndexOf(Grid.CurrentItem ?? Grid.SelectedItem) + 1);
        }

        public void MoveLastRow()
        {
            MoveToRow(Grid == null ? -1 : Grid.Items.Count - 1);
        }

        /// <summary>
        /// Starts editing the focused cell.
        /// </summary>
        public void ShowEditor()
        {
            Grid?.BeginEdit();
        }

        internal void RaiseShowGridMenu(GridMenuEventArgs e)
        {
            ShowGridMenu?.Invoke(this, e);
        }

        private void MoveToRow(int index)
        {
            if (Grid != null && index >= 0 && index < Grid.Items.Count)
            {
                object row = Grid.Items[index];
                Grid.SelectedItem = row;
                Grid.CurrentItem = row;
                Grid.ScrollIntoView(row);
            }
        }
    }

    public partial class TableView
    {
        /// <summary>
        /// Sizes each column to its cells and header.
        /// </summary>
        public void BestFitColumns()
        {
            if (Grid == null)
            {
                return;
            }
            foreach (GridColumn column in Grid.Columns)
            {
                column.Width = DataGridLength.Auto;
            }
        }
    }
}
