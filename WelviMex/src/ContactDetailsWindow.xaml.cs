/*
 * Shows and edits one contact of a company in a dialog. Init stores the contact, its parent
 * company and an optional link, binds the contact as DataContext, subscribes to the parent's state
 * changes and passes the contact's address to the address control. The Loaded handler fills the
 * items control from the contact, so Init has to run before the window is shown. Cancel runs the
 * helper's contact cancel and closes with a false result; Save and Close updates the parent, then
 * the contact, and closes with true.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Garrora;
using WelviMex.Helpers;
using Garrora.ControlLibrary.Buttons;using Garrora.ControlLibrary.Window;using Garrora.Data;namespace WelviMex.Views.Contact
{
    /// <summary>
    /// Interaction logic for ContactDetailsWindow.xaml
    /// </summary>

public partial class ContactDetailsWindow : GarroraBaseWindow, INotifyPropertyChanged
{
        /// <summary>
        /// Stays null until Init runs, so the constructor binds a null DataContext and Init binds
        /// again once a contact exists.
        /// </summary>
        TContact _contact = null;
        public TContact Contact
        {
            get { return _contact; }
            set { _contact = value; 
            OnPropertyChanged("Contact");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private Garrora.Data.TCompany parent;
        private bool _isOwnerCompanyContact = false;
        private TContactLink _link;

        private bool disableEdit;

        #region Constructors
        /// <summary>
        /// A non-empty siteName is appended to the title, e.g. "North" gives "Contact Details
        /// (Site: North)"; null or empty keeps the title from XAML.
        /// </summary>
        public ContactDetailsWindow(string siteName)
        {
            InitializeComponent();
            if (!string.IsNullOrEmpty(siteName))
                Title = "Contact Details (Site: " + siteName + ")";
            DataContext = Contact;
        }
        #endregion

        private void ContactDetailsWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// Stores the link first, then runs the same setup as the four-argument overload.
        /// </summary>
        public void Init(bool isOwnerCompanyContact ,TCompany parentCompany, TContact contact, TContactLink link, bool isNew)
        {
            _link = link;
            Init(isOwnerCompanyContact, parentCompany, contact, isNew);
        }
        public void Init(bool isOwnerCompanyContact, TCompany parentCompany, TContact contact, bool isNew)
        {
            Contact = contact;
            parent = parentCompany;
            _isOwnerCompanyContact = isOwnerCompanyContact;

            EnableDisableSaveCancel(parent.State);
            // Removing before adding keeps this handler subscribed at most once when Init is
            // called again with the same parent.
            parent.OnStateChange -= new Garrora.Data.TBase.StateChangeHandler(Parent_OnStateChange);
            parent.OnStateChange += new Garrora.Data.TBase.StateChangeHandler(Parent_OnStateChange);
            
            EnableDisableSaveCancel(parent.State);
            DataContext = Contact;

            if (this.disableEdit)
            {
                this.TopBar.Visibility = Visibility.Collapsed;
            }
            AddressControl.Init(_isOwnerCompanyContact, contact.Address);
        }

        private void Parent_OnStateChange(object sender, eState state)
        {
            EnableDisableSaveCancel(state);
        }

        private void EnableDisableSaveCancel(eState state)
        {
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DoCancel();
        }

        private void DoCancel()
        {
            // A draft contact that has already been added is only cancelled; any other contact is
            // also reloaded, so its unsaved edits are dropped.
            if (Contact.IsDraft && Contact.AddCalled)
            {
                HelperClass.CancelContact(Contact);
            }
            else
            {
                HelperClass.CancelContact(Contact);
                Contact.Reload();
            }
            DialogResult = false;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btnSaveClose_Click(object sender, RoutedEventArgs e)
        {
            // The parent company is updated before the contact itself.
            parent.Update();
            Contact.Update();
            DialogResult = true;
        }

        private void GarroraCertificateWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Skips filling the items control when Init has not set a contact.
            if(Contact!=null)
                ContactItemsControl.Init(Contact);
        }
    }
}
