// Stand-in for DevExpress's WPF grid: the view's ShowGridMenu event. When the grid's context menu
// is about to open, the handlers add their items to Customizations, and the menu shows them.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Bars;

namespace DevExpress.Xpf.Grid
{
    public class GridMenuEventArgs : RoutedEventArgs
    {
        public GridMenuEventArgs()
        {
            Customizations = new ObservableCollection<BarItem>();
        }

        /// <summary>
        /// Items the menu shows, in order.
        /// </summary>
        public ObservableCollection<BarItem> Customizations { get; }
    }

    public delegate void GridMenuEventHandler(object sender, GridMenuEventArgs e);

    public partial class DataViewBase
    {
        public event GridMenuEventHandler ShowGridMenu;

        /// <summary>
        /// The menu items that the ShowGridMenu handlers give, or null when there are none.
        /// </summary>
        internal ContextMenu CreateGridMenu()
        {
            if (ShowGridMenu == null)
            {
                return null;
            }
            var args = new GridMenuEventArgs();
            ShowGridMenu(this, args);
            if (args.Customizations.Count == 0)
            {
                return null;
            }
            var menu = new ContextMenu();
            foreach (BarItem item in args.Customizations)
            {
                var menuItem = new MenuItem { Header = item.Content };
                menuItem.Click += (s, e) => item.PerformClick();
                menu.Items.Add(menuItem);
            }
            return menu;
        }
    }

    public partial class GridControl
    {
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            ContextMenu menu = View?.CreateGridMenu();
            if (menu != null)
            {
                menu.PlacementTarget = this;
                menu.IsOpen = true;
                e.Handled = true;
                return;
            }
            base.OnContextMenuOpening(e);
        }
    }
}
