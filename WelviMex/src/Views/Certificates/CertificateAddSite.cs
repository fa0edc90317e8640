using System.Windows;
using Garrora.Data;
using NorvaRo.BuildCertificate;
using NorvaRo.Controls.ApplicationWindows;
using NorvaRo.HelperWindow.Lookup;
using NorvaRo.HelperWindow.ResultContainers;

namespace WelviMex.Views.Certificates
{
    /// <summary>
    /// The certificate window's "AddTAddress" helper: a new site (address) of the company the
    /// certificate names is added and handed back to the field it was asked from.
    /// </summary>
    public class CertificateAddSite : Garrora.ControlLibrary.Window.GarroraBaseWindow, IResultHelperWindow
    {
        private readonly System.Windows.Controls.TextBox tbDescription;
        private readonly HelperWindowForm.AddressFields addressFields;
        private TCompany company;

        public object Result { get; private set; }

        public CertificateAddSite()
        {
            var form = new HelperWindowForm(this, "Add Site", Save);
            tbDescription = form.AddText("Description");
            addressFields = form.AddAddress();
        }

        /// <summary>
        /// The company comes from the field's first lookup parameter; with none chosen yet the
        /// window is not shown.
        /// </summary>
        public void Init(object sourceData, ExternalCertificateFunctions externFunc, ref bool showWindow)
        {
            var p = sourceData as AddCompanyParams;
            if (p?.CompanyID != null && p.CompanyID.Value > 0)
            {
                company = new TCompany(p.CompanyID.Value, TBase.DefaultReadOption);
                Title = "Add Site to " + company.DisplayName;
            }
            else
            {
                MessageBox.Show("Choose the company first.", "Add Site", MessageBoxButton.OK, MessageBoxImage.Information);
                showWindow = false;
            }
        }

        private void Save()
        {
            if (string.IsNullOrWhiteSpace(addressFields.Line1.Text) && string.IsNullOrWhiteSpace(addressFields.Postcode.Text))
            {
                MessageBox.Show("Enter the address of the site.", Title, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var address = new TAddress();
            company.AddAddress(address);
            address.Add();
            address.Description = tbDescription.Text;
            addressFields.CopyTo(address);
            address.Update();

            Result = new AddSiteResult { Address = address, Company = company, CompanyID = company.ID, Contact = address.MainContact };
            DialogResult = true;
        }
    }
}
