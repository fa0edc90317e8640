/*
 * Wraps one lookup record as a clickable row. The constructor reads an int ID and a display string
 * from the supplied object by reflection, keeps both the object and the built LookupItemModel, and
 * shows the display text in the label. GetSelectedItem hands that model back to the caller.
 */
using Garrora.CertificateBuilder.Core.CertificateCore;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NorvaRo.HelperWindow.Lookup
{
    /// <summary>
    /// Interaction logic for LookupItem.xaml
    /// </summary>
    public partial class LookupItem : UserControl
    {
        public LookupItemModel Item { get; private set; }

        public string DisplayMember { get; set; }

        public string ValueMember { get; set; } = "ID";

        public object StoredObject { get; private set; }

        public LookupItemModel GetSelectedItem()
        {
            return Item;
        }

        public LookupItem()
        {
        }

        /// <summary>
        /// DisplayMember is assigned before CreateItem because CreateItem reads it. An object
        /// initializer runs after this constructor, so the item built here always reads ValueMember
        /// as "ID".
        /// </summary>
        public LookupItem(string displayMember, object value)
        {
            InitializeComponent();
            this.DisplayMember = displayMember;
            StoredObject = value;
            Item = CreateItem(value);

            if (Item != null)
            {
                label.Content = Item.Display;
            }
        }

        /// <summary>
        /// A null object yields a model with default ID and Display. Otherwise the ValueMember
        /// property must exist and hold an int for the cast to succeed.
        /// </summary>
        public LookupItemModel CreateItem(object obj)
        {
            LookupItemModel ret = new LookupItemModel();

            if (obj != null)
            {
                ret.ID = (int)GetObjectValue(ValueMember, obj);
                ret.Display = (string)GetObjectValue(DisplayMember, obj);
            }

            return ret;
        }

        /// <summary>
        /// A null object, a blank name or an unknown property all give "" rather than null.
        /// </summary>
        private object GetObjectValue(string displayName, object obj)
        {
            if (obj == null || string.IsNullOrWhiteSpace(displayName))
            {
                return "";
            }
            PropertyInfo info = obj.GetType().GetProperty(displayName);

            if (info == null)
            {
                return "";
            }

            return info.GetValue(obj);
        }

        private void Canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {

        }
    }
}
