/*
 * Shows and edits the selected company of an AddressBookModel. Init must run first, because every
 * handler reads the Model it stores. Init rebinds the view to the model and relays one company
 * property change as three model notifications. It also passes the company's main address to the
 * address and contact child controls, and shows the convert button only if the enrollment
 * conversion has not run. The two data-change handlers mark the main address as changed and then
 * raise OnSomthingChanged. Double-clicking the main contact opens a modal contact editor, and the
 * convert button runs the enrollment converter after a Yes/No confirmation.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garrora.Data;
using Garrora;
using WelviMex.Models;
using Garrora.ControlLibrary.Buttons;
using System.ComponentModel;
using WelviMex.Helpers;

namespace WelviMex.Views.Address_Book
{
    public partial class AddressBoxDetailsView : UserControl
    {
        /// <summary>
        /// Parameterless signature, so subscribers learn only that something changed, not what or
        /// where.
        /// </summary>
        public delegate void SomthingChangedCallback();
        /// <summary>
        /// Raised by both data-change handlers after the main address has been flagged; with no
        /// subscribers the null-conditional call does nothing.
        /// </summary>
        public event SomthingChangedCallback OnSomthingChanged;

        #region Properties
        /// <summary>
        /// Assigned only in Init; the handlers below dereference it without a null check.
        /// </summary>
        private AddressBookModel Model { get; set; }

        #endregion


        public AddressBoxDetailsView()
        {
            this.InitializeComponent();
          
        }
       
        public void Init(AddressBookModel model)
        {
            // Clearing DataContext before assigning makes the bindings re-evaluate even when Init
            // is handed the same model instance again.
            DataContext = null;
            Model = model;
            this.DataContext = model;
            // Relays subcontractor changes on the company to the model's ELLATRA visibility
            // properties.
            Model.SelectedCompany.CompanyT.PropertyChanged += CompanyT_PropertyChanged;

            // Passing false as the owner-company flag makes AddressDetailsControl collapse its
            // private staff address checkbox and skip its privilege checks.
            addressControl.Init(false, model.SelectedCompany.CompanyT.MainAddress);

            // Clikcontact Items
            ContactItemControl.Init(model.SelectedCompany.CompanyT.MainAddress);

            // Convert Button
            btnConvert.Visibility = (Garrora.Settings.Certification.ELLATRA.EnrollmentToRegConversionRun ? Visibility.Collapsed : Visibility.Visible);
        }

        private void CompanyT_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only this property name is relayed; raising the three names on the model makes
            // bindings to them read their values again.
            if (e.PropertyName == "CustomerType_SubContractor")
            {
                Model.OnPropertyChanged("ELLATRANumberVisiablity");
                Model.OnPropertyChanged("ELLATRARegistrationFieldsVisiablity");
                Model.OnPropertyChanged("ELLATRABranchFieldsVisiablity");
            }
        }

        #region ClassificationHigHLigt

        public void DisableClassificationListchangeEvents()
        {
        }

        public void EnalbeClassificationListchangeEvents()
        {
        }
        #endregion

        private void ClassificationList_DataChanged(object o, EventArgs args)
		{
            // The flag is set before the event fires, so a subscriber already sees the address
            // marked as changed.
            Model.SelectedCompany.CompanyT.MainAddress.SomethingChanged = true;
            OnSomthingChanged?.Invoke();
        }

        private void AddressContactItems__dataChanged(object o, EventArgs args)
        {
            Model.SelectedCompany.CompanyT.MainAddress.SomethingChanged = true;
            OnSomthingChanged?.Invoke();
        }

        private void tb_Maincontact_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var companyDescription = Model.SelectedCompany.CompanyT.MainAddress.DescriptionAndAddressOneLine;
            // The as-cast yields null when MainContact is not a TContact, and then no window is
            // shown.
            var contact = Model.SelectedCompany.CompanyT.MainAddress.MainContact as TContact;

            Views.Contact.ContactDetailsWindow contactDetails = new Views.Contact.ContactDetailsWindow(companyDescription);
            if (contact != null)
			{
                contact.UseINotifyPropertyChanged = true;
                // The first argument is true only when the selected company's ID equals
                // TOwnerCompany.GetID().
                contactDetails.Init(Model.SelectedCompany.CompanyT.ID == TOwnerCompany.GetID(), Model.SelectedCompany.CompanyT, contact, false);
                if (contactDetails.ShowDialog() == true)
                {
                    // Runs only if the dialog returns true; it re-reads the bound source so the
                    // text box shows what was saved in the dialog.
                    tb_Maincontact.GetBindingExpression(TextBox.TextProperty).UpdateTarget(); 
					
                }
			}
		}

        
      

        private void btnConvert_Click(object sender, RoutedEventArgs e)
        {
            // Any answer other than Yes leaves everything unchanged.
            var result = MessageBox.Show(@"Please note: Converting to registration number will require a full resync with your devices, This could take time on large databases. A software restart is needed to compelte the process so please make sure you have saved any open work.

Would you like to continue?", "Convert", MessageBoxButton.YesNo, MessageBoxImage.Question);

            if(result == MessageBoxResult.Yes)
			{
                // Run conversion
                var enrollmentConverter = new WelviMex.Importing_and_Converting.EnrollmentToRegistrationClassificationConverter(new WelviMex.Importing_and_Converting.ProcessNotifications((WelviMex.Importing_and_Converting.EnrollmentToRegistrationClassificationConverter converter) =>
                {
                    // Do Summary
                    if(converter.Errors.Count > 0)
					{
                        MessageBox.Show(string.Format("Conversion complete with {0} errors, Please restart the software for the changes to take effect.", converter.Errors.Count), "Restart", MessageBoxButton.OK);
                    } else
					{
                        MessageBox.Show("Conversion complete, Please restart the software for the changes to take effect.", "Restart", MessageBoxButton.OK);
                    }
                }));

                // No summary is shown here; it comes only from the callback passed to the
                // converter above.
                enrollmentConverter.Run();
            }
        }
    }
}
