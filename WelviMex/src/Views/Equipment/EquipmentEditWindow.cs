using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Garrora.Data;
using NorvaRo.BuildCertificate;
using NorvaRo.Controls.ApplicationWindows;
using NorvaRo.HelperWindow.Lookup;
using NorvaRo.HelperWindow.ResultContainers;
using WelviMex.Views.Certificates;

namespace WelviMex.Views.Equipment
{
    /// <summary>
    /// The certificate window's "AddTEquipment" helper: a new piece of equipment, at a site of the
    /// certificate's company when one is chosen, is added and handed back to the field it was
    /// asked from.
    /// </summary>
    public class EquipmentEditWindow : Garrora.ControlLibrary.Window.GarroraBaseWindow, IResultHelperWindow
    {
        private readonly ComboBox cbSite;
        private readonly TextBox tbDescription, tbMake, tbModel, tbSerial, tbLocation;
        /// <summary>
        /// Stays 0 when no company came in, and a saved record then gets CompanyID 0.
        /// </summary>
        private int companyID;

        public object Result { get; private set; }

        public EquipmentEditWindow()
        {
            var form = new HelperWindowForm(this, "Add Equipment", Save);
            cbSite = form.Add("Site", new ComboBox { DisplayMemberPath = nameof(TAddress.DescriptionAndAddressOneLine) });
            tbDescription = form.AddText("Description");
            tbMake = form.AddText("Make");
            tbModel = form.AddText("Model");
            tbSerial = form.AddText("Serial");
            tbLocation = form.AddText("Location");
        }

        /// <summary>
        /// The company comes from the field's first lookup parameter; its sites are offered.
        /// </summary>
        public void Init(object sourceData, ExternalCertificateFunctions externFunc, ref bool showWindow)
        {
            var p = sourceData as AddCompanyParams;
            // Null params, a missing ID or an ID of 0 or less disables the site box, so the
            // equipment is saved without a site.
            if (p?.CompanyID != null && p.CompanyID.Value > 0)
            {
                companyID = p.CompanyID.Value;
                var company = new TCompany(companyID, TBase.DefaultReadOption);
                cbSite.ItemsSource = company.AddressesNotInMemoryDeleted;
                // The company's main address is preselected from the offered sites.
                cbSite.SelectedItem = company.MainAddress;
            }
            else
            {
                cbSite.IsEnabled = false;
            }
        }

        private void Save()
        {
            // At least one of description, make, model or serial is needed. A location alone is
            // not enough.
            if (new[] { tbDescription, tbMake, tbModel, tbSerial }.All(t => string.IsNullOrWhiteSpace(t.Text)))
            {
                MessageBox.Show("Describe the equipment.", Title, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var equipment = new TEquipment();
            equipment.Add();
            equipment.CompanyID = companyID;
            // With no site chosen, AddressID and AddressGrouping stay unset.
            if (cbSite.SelectedItem is TAddress site)
            {
                equipment.AddressID = site.ID;
                // The grouping is copied because the equipment lookup lists a site's equipment by
                // address Grouping.
                equipment.AddressGrouping = site.Grouping;
            }
            equipment.Description = tbDescription.Text;
            equipment.Make = tbMake.Text;
            equipment.Model = tbModel.Text;
            equipment.Serial = tbSerial.Text;
            equipment.PlantLocation = tbLocation.Text;
            // This single Update stores every field set after Add.
            equipment.Update();

            Result = new BasicResult<TEquipment>(equipment);
            DialogResult = true;
        }
    }
}
