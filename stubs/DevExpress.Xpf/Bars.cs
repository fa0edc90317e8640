// Stand-in for DevExpress's WPF controls: the bar items that a grid view adds to its column
// header menu and grid menu (a BarSubItem opens a sub-menu), shown as WPF MenuItems by the grid
// stand-in.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Bars
{
    public class ItemClickEventArgs : RoutedEventArgs
    {
        public ItemClickEventArgs(BarItem item)
        {
            Item = item;
        }

        public BarItem Item { get; }
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class BarItem : FrameworkContentElement
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(BarItem));

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public event ItemClickEventHandler ItemClick;

        /// <summary>
        /// Raised by the menu item that shows this bar item.
        /// </summary>
        public void PerformClick()
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(this));
        }

        /// <summary>
        /// The WPF menu item that shows this bar item in a menu.
        /// </summary>
        internal virtual MenuItem CreateMenuItem()
        {
            var menuItem = new MenuItem { Header = Content };
            menuItem.Click += (s, e) => PerformClick();
            return menuItem;
        }
    }

    public class BarButtonItem : BarItem
    {
    }

    /// <summary>
    /// A bar item that opens a sub-menu of its Items.
    /// </summary>
    public class BarSubItem : BarItem
    {
        public ObservableCollection<BarItem> Items { get; } = new ObservableCollection<BarItem>();

        internal override MenuItem CreateMenuItem()
        {
            var menuItem = new MenuItem { Header = Content };
            foreach (BarItem item in Items)
            {
                menuItem.Items.Add(item.CreateMenuItem());
            }
            return menuItem;
        }
    }

    public static class BarItemLinkActionBase
    {
        /// <summary>
        /// Where the item stands in the menu it is added to (-1: at the end).
        /// </summary>
        public static readonly DependencyProperty ItemLinkIndexProperty =
            DependencyProperty.RegisterAttached("ItemLinkIndex", typeof(int), typeof(BarItemLinkActionBase), new PropertyMetadata(-1));

        public static int GetItemLinkIndex(DependencyObject d)
        {
            return (int)d.GetValue(ItemLinkIndexProperty);
        }

        public static void SetItemLinkIndex(DependencyObject d, int value)
        {
            d.SetValue(ItemLinkIndexProperty, value);
        }
    }
}
