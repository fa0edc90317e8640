/*
 * Links an address list to an equipment list: picking an address in Addresscontrol passes it on to
 * EquipmentControl.Init. The caller starts the chain with Init and a company, which loads that
 * company's addresses, and equipment appears only once an address is picked.
 */
using System.Windows;
using System.Windows.Controls;
using WelviMex.Controls;
using WelviMex.Models;
using WelviMex.Views.Address_Book;

namespace WelviMex.Views.ListControls
{
    /// <summary>
    /// Interaction logic for AddressListWithEquipmentControl.xaml
    /// </summary>
    public partial class AddressListWithEquipmentControl : UserControl
    {
        public AddressListWithEquipmentControl()
        {
            InitializeComponent();

            // The named child controls exist only after InitializeComponent, so the subscription
            // has to come after it.
            Addresscontrol.OnAddressSelected += Addresscontrol_OnAddressSelected;
        }

        private void Addresscontrol_OnAddressSelected(Garrora.Data.TAddress selectedAddress)
        {
            if (EquipmentControl != null)
            {
                EquipmentControl.Init(selectedAddress);
            }
        }

        /// <summary>
        /// selectedCompany is dereferenced without a check, so a null company throws once
        /// Addresscontrol exists.
        /// </summary>
        internal void Init(CompanyModel selectedCompany)
        {
            if (Addresscontrol != null)
            {
                Addresscontrol.Init(selectedCompany.CompanyT, null);
            }
        }
    }
}
