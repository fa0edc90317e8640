/*
 * A WPF menu item that carries, besides its header, a menu-item type, an action to run, a flag for
 * whether that action accepts several certificates at once, and the certificate-list modes it
 * belongs to. The type, action and flag are dependency properties, so they can be bound or styled,
 * while the list modes are a plain property. The parameterised constructor fills all of them in
 * one step, and the parameterless one leaves the registered defaults in place.
 */
using System;
using System.Windows.Controls;

namespace WelviMex.Controls
{
    public class CertificateListMenuItem : MenuItem
    {
        /// <summary>
        /// The default is eMenuItemType.NONE, so an item built with the parameterless constructor
        /// reports NONE until it is set.
        /// </summary>
        public static readonly System.Windows.DependencyProperty MenuItemTypeProperty = System.Windows.DependencyProperty.Register("MenuItemType", typeof(eMenuItemType), typeof(CertificateListMenuItem), new System.Windows.PropertyMetadata(eMenuItemType.NONE));

        public eMenuItemType MenuItemType
        {
            get { return (eMenuItemType)GetValue(MenuItemTypeProperty); }
            set { SetValue(MenuItemTypeProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty MenuItemActionProperty = System.Windows.DependencyProperty.Register("MenuItemAction", typeof(Action), typeof(CertificateListMenuItem), new System.Windows.PropertyMetadata(null));

        public Action MenuItemAction 
        {
            get { return (Action)GetValue(MenuItemActionProperty); }
            set { SetValue(MenuItemActionProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty ActionSupportMultipleCertsProperty = System.Windows.DependencyProperty.Register("ActionSupportMultipleCerts", typeof(bool), typeof(CertificateListMenuItem), new System.Windows.PropertyMetadata(false));

        public bool ActionSupportMultipleCerts
        {
            get { return (bool)GetValue(ActionSupportMultipleCertsProperty); }
            set { SetValue(ActionSupportMultipleCertsProperty, value); }
        }


        /// <summary>
        /// This is a plain auto-property, so it cannot be a binding target and raises no change
        /// notification.
        /// </summary>
        public eCertListMode SupportedListModes { get; set; }

        public CertificateListMenuItem(string header, eMenuItemType type, eCertListMode listmode, Action action, bool supportMultipleCerts = false)
        {
            Header = header;
            MenuItemType = type;

            SupportedListModes = listmode;
            MenuItemAction = action;
            ActionSupportMultipleCerts = supportMultipleCerts;
        }

        public CertificateListMenuItem() : base()
        {
        }

    }
}
