using Garrora.Data;
using System.Windows.Controls;

namespace WelviMex.Views.Equipment
{
    /// <summary>
    /// The equipment at a site.
    /// </summary>
    public partial class EquipmentListControl : UserControl
    {
        public EquipmentListControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lists the equipment of the site; no site gives an empty list.
        /// </summary>
        public void Init(TAddress address)
        {
            GC_Equipment.ItemsSource = address == null ? null : address.Equipment;
        }
    }
}
