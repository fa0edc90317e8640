/*
 * A helper window that creates a company whose one address is both its main and its invoice
 * address. It returns the company and address as an AddCompanyResult. Init may prefill the name
 * from the parameters, and Save checks the name, writes both records, then sets Result and
 * DialogResult.
 */
using System.Windows;
using Garrora.Data;
using NorvaRo.BuildCertificate;
using NorvaRo.Controls.ApplicationWindows;
using NorvaRo.HelperWindow.Lookup;
using NorvaRo.HelperWindow.ResultContainers;

namespace WelviMex.Views.Certificates
{
    /// <summary>
    /// The certificate window's "AddTCompany" helper: a new company with its main (and invoice)
    /// address is added to the address book and handed back to the field it was asked from.
    /// </summary>
    public class CertificateAddCompany : Garrora.ControlLibrary.Window.GarroraBaseWindow, IResultHelperWindow
    {
        private readonly System.Windows.Controls.TextBox tbName;
        private readonly HelperWindowForm.AddressFields addressFields;

        public object Result { get; private set; }

        public CertificateAddCompany()
        {
            // Save is handed to the form as the action it runs on confirm.
            var form = new HelperWindowForm(this, "Add Company", Save);
            tbName = form.AddText("Company name");
            addressFields = form.AddAddress();
        }

        public void Init(object sourceData, ExternalCertificateFunctions externFunc, ref bool showWindow)
        {
            // Any other source data, or parameters with useID set, leave the name box empty; a
            // null NewCompanyName becomes an empty box.
            if (sourceData is AddCompanyParams p && !p.useID)
            {
                tbName.Text = p.NewCompanyName ?? "";
            }
        }

        private void Save()
        {
            // A blank name is refused and the window stays open.
            if (string.IsNullOrWhiteSpace(tbName.Text))
            {
                MessageBox.Show("Enter the company name.", Title, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var company = new TCompany();
            // Add is called before any field is set, on both the company and the address.
            company.Add();
            company.CompanyName = tbName.Text.Trim();

            var address = new TAddress();
            // The address is attached to the company before it is added and filled in. It is
            // updated before the company, so both records are written by the time Result is built.
            company.AddAddress(address, true, true);
            address.Add();
            address.MainAddress = true;
            address.InvoiceAddress = true;
            addressFields.CopyTo(address);
            address.Update();
            company.Update();

            // Result is set before DialogResult, because setting DialogResult closes a dialog.
            Result = new AddCompanyResult { Company = company, Address = address };
            DialogResult = true;
        }
    }
}
