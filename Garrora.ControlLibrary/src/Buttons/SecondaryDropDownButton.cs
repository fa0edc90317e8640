/*
 * A secondary button that opens its own context menu just below itself when clicked, and hands its
 * ItemsSource and ItemContainerStyle on to that menu. The two dependency properties copy their
 * values to the menu whenever they change. OnClick copies them again just before opening, so a
 * menu that replaced the first one after the properties were set still gets them. Items reads and
 * writes the menu's own item collection.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Garrora.ControlLibrary.Buttons
{
    /// <summary>
    /// A secondary button that drops down its context menu when clicked. The menu's entries are
    /// either added to Items or generated from ItemsSource, each styled by ItemContainerStyle.
    /// </summary>
    public class SecondaryDropDownButton : SecondaryButton
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(SecondaryDropDownButton), new PropertyMetadata(null, OnMenuPropertyChanged));

        public static readonly DependencyProperty ItemContainerStyleProperty =
            DependencyProperty.Register("ItemContainerStyle", typeof(Style), typeof(SecondaryDropDownButton), new PropertyMetadata(null, OnMenuPropertyChanged));

        public SecondaryDropDownButton()
        {
            // The menu is created up front so entries can be added through Items before the first
            // click.
            ContextMenu = new ContextMenu();
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public Style ItemContainerStyle
        {
            get { return (Style)GetValue(ItemContainerStyleProperty); }
            set { SetValue(ItemContainerStyleProperty, value); }
        }

        /// <summary>
        /// The entries of the drop down menu.
        /// </summary>
        public ItemCollection Items
        {
            get
            {
                // ContextMenu is a public property that can be set to null, so Items makes a new
                // menu rather than returning nothing.
                if (ContextMenu == null)
                {
                    ContextMenu = new ContextMenu();
                }
                return ContextMenu.Items;
            }
        }

        private static void OnMenuPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SecondaryDropDownButton)d).ApplyMenuProperties();
        }

        private void ApplyMenuProperties()
        {
            if (ContextMenu == null)
            {
                return;
            }

            // A null source or style is not copied, so clearing either property leaves the menu
            // with the value it had before.
            if (ItemsSource != null)
            {
                ContextMenu.ItemsSource = ItemsSource;
            }

            if (ItemContainerStyle != null)
            {
                ContextMenu.ItemContainerStyle = ItemContainerStyle;
            }
        }

        protected override void OnClick()
        {
            base.OnClick();

            if (ContextMenu != null)
            {
                // A menu set in XAML after ItemsSource or ItemContainerStyle gets them here.
                ApplyMenuProperties();
                // Placed against the button itself, the menu opens under the button rather than at
                // the mouse pointer.
                ContextMenu.PlacementTarget = this;
                ContextMenu.Placement = PlacementMode.Bottom;
                ContextMenu.IsOpen = true;
            }
        }
    }
}
