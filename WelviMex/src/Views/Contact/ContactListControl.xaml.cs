/*
 * Lists the contacts of a company, or of one of its addresses, in a DevExpress grid and lets the
 * user open, add and delete them. Init fills the Contacts collection from the address when one is
 * given, otherwise from the company, and swaps which main-contact column is shown. Init also
 * stores the company and address that the double-click and button handlers act on, so it must run
 * before any of them. The add and delete handlers lock the company, change contact and link
 * objects in memory, then call Init again to rebuild the list. Editing itself happens in
 * ContactDetailsWindow.
 */
using Garrora;
using Garrora.Data;
using static Garrora.Settings.Certification;
using WelviMex.Helpers;
using DevExpress.Xpf.Grid;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelviMex.Views.Contact
{
    public partial class ContactListControl : UserControl, INotifyPropertyChanged
    {
        #region Declarations
        /// <summary>
        /// Set by Init only when it gets a non-null company; a null _Address means the list shows
        /// the whole company rather than one address.
        /// </summary>
        TCompany _Company = null;
        TAddress _Address = null;
        /// <summary>
        /// Set by Init; true when the shown company's ID matches TOwnerCompany.GetID().
        /// </summary>
        bool isOwnerCompany;
        /// <summary>
        /// The same collection is kept for the control's lifetime and only cleared and refilled, so
        /// anything bound to Contacts keeps seeing the current list.
        /// </summary>
        ObservableCollection<TContact> _Contacts = new ObservableCollection<TContact>();
        public ObservableCollection<TContact> Contacts
        {
            get
            {
                return _Contacts;
            }
        }
        TContact _SelectedContact = null;
        /// <summary>
        /// Raises PropertyChanged on every set, even if the value did not change.
        /// </summary>
        public TContact SelectedContact
        {
            get
            {
                return _SelectedContact;
            }
            set
            {
                _SelectedContact = value;
                OnPropertyChanged();
            }
        }
        #endregion Declarations

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName with the calling property's name, so the setter
        /// above needs no string.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // If anyone's listening, alert when a property changes
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion Events

        #region Constructors
        public ContactListControl()
        {
            InitializeComponent();
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Add all contacts from either a company or an address
        /// </summary>
        public void Init(TCompany company, TAddress address)
        {
            // Clear current contacts
            _Contacts.Clear();

            // Break binding. We don't want it to store _Address or other proeprties in our database
            DataContext = null;

            // With a null company the list is left empty, and the stored fields, top bar and
            // columns keep their previous state.
            if (company != null)
            {
                bool doShowTopBar = true;
                isOwnerCompany = company.ID == TOwnerCompany.GetID();

                //hide on staff if we are supposed to
                if (isOwnerCompany)
                {
                    // For the owner company the top bar is shown only if the current user may view
                    // staff; the contacts themselves are still listed.
                    if (!Common.ReadCanViewStaff(TContext.Current.UserInfo.UserID))
                    {
                        doShowTopBar = false;
                    }
                }

                if (doShowTopBar)
                {
                    topBar.Visibility = Visibility.Visible;
                }
                else
                {
                    topBar.Visibility = Visibility.Collapsed;
                }

                // Kept for the handlers, which reuse these values when they call Init again.
                _Company = company;
                _Address = address;

                if (isOwnerCompany)
                {
                    // Deleting is turned off when the list shows the owner company.
                    btnDeleteContact.IsEnabled = false;
                }

                if (address != null)
                {
                    // An address view lists exactly that address's contacts, with no filter on
                    // employment.
                    foreach (TContact contact in address.Contacts)
                    {
                        _Contacts.Add(contact);
                    }

                    // An address view shows the per-address main-contact flag, so the
                    // company-level column is taken out of the grid.
                    ContactGrid.Columns.Remove(colCompanyMainContact);
                    colAddressMainContact.Visible = true;
                }
                else
                {
                    if (company == null)
                    {
                        _Contacts.Clear();
                    }
                    else
                    {
                        // get all the unique contacts for this company
                        // if owner company show existing staff only
                        if (isOwnerCompany)
                        {
                            foreach (TContact contact in company.Contacts.FindAll(c => c.NoLongerEmployed == false))
                            {
                                _Contacts.Add(contact);
                            }
                        }
                        //show all others.
                        else
                        {
                            foreach (TContact contact in company.Contacts)
                            {
                                _Contacts.Add(contact);
                            }
                        }
                    }
                    // A company view shows the company main-contact flag and takes out the
                    // per-address column instead.
                    colCompanyMainContact.Visible = true;
                    ContactGrid.Columns.Remove(colAddressMainContact);
                }
            }

            // Reset the binding so the existing data is shown again
            DataContext = this;
        }

        /// <summary>
        /// Opens the selected contact in the details window and redraws its row afterwards; nothing
        /// is saved or cancelled here.
        /// </summary>
        private void ContactGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            string caption = "";

            // The caption is the shown address or, in a company view, the company's main address,
            // as one line.
            if (_Address != null)
            {
                caption = _Address.DescriptionAndAddressOneLine;
            }
            else
            {
                caption = _Company.MainAddress.DescriptionAndAddressOneLine;
            }

            TContact selectedContact = (TContact)ContactGrid.SelectedItem;

            ContactDetailsWindow contactDetailsWindow = new ContactDetailsWindow(caption);

            if (selectedContact != null)
            {
                // Turned on before the dialog edits the contact.
                selectedContact.UseINotifyPropertyChanged = true;

                // The first argument is true when the company is the owner company.
                contactDetailsWindow.Init(_Company.ID == TOwnerCompany.GetID(), _Company, selectedContact, false);
                contactDetailsWindow.ShowDialog();
                // Redraws the focused row so changes made in the dialog appear without reloading
                // the list.
                ContactGrid.RefreshRow(ContactGrid.View.FocusedRowHandle);
            }
        }

        /// <summary>
        /// Adds a contact either to the shown address or, in a company view, to the company's main
        /// address. Nothing happens if there is no company or if Lock(false) returns false.
        /// </summary>
        private void btnAddContact_Click(object sender, RoutedEventArgs e)
        {
            #region Address has a value
            // Address view: the link is filled in before the dialog opens.
            if (_Address != null && _Company != null)
            {
                if (_Company.Lock(false))
                {

                    TContact contact = new TContact();
                    contact.Add();
                    contact.SomethingChanged = true;
                    contact.ParentObject = _Address;
                    // The first contact added to an address becomes its main contact.
                    if (_Address.Contacts.Count == 0)
                        contact.MainAddressContact = true;
                    TContactLink contactLink = new TContactLink();


                    contactLink.Add();
                    contactLink.SomethingChanged = true;
                    contactLink.ParentObject = _Address;
                    // The link takes the address's grouping and the new contact's ID, so the
                    // contact must be created with Add first.
                    contactLink.AddressGrouping = _Address.Grouping;
                    contactLink.ContactID = contact.ID;

                    ContactDetailsWindow contactDetailsWindow = new ContactDetailsWindow(_Address.DescriptionAndAddressOneLine);

                    try
                    {
                        contactDetailsWindow.Init(_Company.ID == TOwnerCompany.GetID(), _Company, contact, contactLink, true);
                        bool? dialogResult = contactDetailsWindow.ShowDialog();
                        // Only an explicit true result keeps the new objects; false or null
                        // (window closed) takes the cancel path.
                        if (dialogResult == true)
                        {
                            // Both objects go into the including-deleted collections, then each is
                            // saved with Update.
                            _Address.ContactLinks_IncludingDeleted.Add(contactLink);
                            _Address.Contacts_IncludingDeleted.Add(contact);
                            _Address.SomethingChanged = true;

                            contactLink.Update();
                            contact.Update();

                            // Rebuilds the grid list from _Address.Contacts so the new contact
                            // appears.
                            Init(_Company, _Address);

                            ContactGrid.RefreshData();
                            ContactGrid.SelectedItem = null;
                            // Clears the selection and moves the current row to the new contact.
                            ContactGrid.CurrentItem = contact;
                        }
                        else
                        {
                            // Rejecting the dialog undoes the company lock work, the contact and
                            // the link in that order.
                            _Company.Cancel();
                            HelperClass.CancelContact(contact);
                            contactLink.Cancel();
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Any exception from the dialog or the saves runs the same cancel steps,
                        // then shows the message.
                        _Company.Cancel();
                        HelperClass.CancelContact(contact);
                        contactLink.Cancel();
                        MessageBox.Show(ex.Message);
                    }
                }
            }
            #endregion
            #region Company has value
            else if (_Company != null)
            {
                // Company view: the contact belongs to the company's main address and the link is
                // only filled in after the dialog is accepted.
                if (_Company.Lock(false))
                {
                    TContact contact = new TContact();
                    contact.SomethingChanged = true;
                    contact.ParentObject = _Company.MainAddress;
                    contact.Add();
                    if (_Company.MainAddress.Contacts.Count == 0)
                        contact.MainAddressContact = true;

                    // A new owner-company contact that already has an address gets that address
                    // marked as a private staff address.
                    if (_Company.ID == TOwnerCompany.GetID() && contact.Address != null)
                    {
                        TAddress staffaddress = contact.Address;
                        staffaddress.PrivateStaffAddress = true;
                    }

                    TContactLink contactLink = new TContactLink();
                    contactLink.Add();


                    ContactDetailsWindow contactDetailsWindow = new ContactDetailsWindow(_Company?.MainAddress?.DescriptionAndAddressOneLine);

                    try
                    {
                        contactDetailsWindow.Init(_Company.ID == TOwnerCompany.GetID(), _Company, contact, contactLink, true);
                        bool? dialogResult = contactDetailsWindow.ShowDialog();
                        if (dialogResult == true)
                        {
                            // The link gets its parent, grouping and contact ID only now, after a
                            // true dialog result.
                            contactLink.SomethingChanged = true;
                            contactLink.ParentObject = _Company.MainAddress;
                            contactLink.AddressGrouping = _Company.MainAddress.Grouping;
                            contactLink.ContactID = contact.ID;

                            contactLink.Update();

                            // The main-contact rule is checked again after the dialog, before the
                            // contact is added to the address.
                            if (_Company.MainAddress.Contacts.Count == 0)
                                contact.MainAddressContact = true;

                            _Company.MainAddress.ContactLinks_IncludingDeleted.Add(contactLink);
                            _Company.MainAddress.Contacts_IncludingDeleted.Add(contact);


                            //careful calling init causes a refresh
                            Init(_Company, _Address);

                            // Unlike the address view, the contact is saved with Update after Init
                            // has rebuilt the list.
                            ContactGrid.SelectedItem = null;
                            ContactGrid.CurrentItem = contact;
                            contact.Update();
                        }
                        else
                        {
                            _Company.Cancel();
                            HelperClass.CancelContact(contact);
                            contactLink.Cancel();
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Same cancel order as a rejected dialog, then the error message is shown.
                        _Company.Cancel();
                        HelperClass.CancelContact(contact);
                        contactLink.Cancel();
                        MessageBox.Show(ex.Message);
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Marks the selected contact as deleted in memory only; nothing is saved here, and nothing
        /// happens without a selection, a company or a successful Lock.
        /// </summary>
        private void btnDeleteContact_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            TContact selectedContact = ContactGrid.SelectedItem as TContact;
            if (selectedContact != null)
            {
                if (_Company != null)
                {
                    if (_Company.Lock(false))
                    {
                        selectedContact.InMemoryDeleted = true;

                        // Every address of the company is searched, including links already marked
                        // deleted, and each link with a matching ContactID is marked deleted too.
                        foreach (TAddress address in _Company.Addresses)
                        {
                            foreach (TContactLink contactLink in address.ContactLinks_IncludingDeleted)
                            {
                                if (contactLink.ContactID == selectedContact.ID)
                                {
                                    contactLink.InMemoryDeleted = true;
                                }
                            }
                        }

                        // Rebuilds the list from the stored company and address after the
                        // deletion.
                        Init(_Company, _Address);
                    }
                }
            }
        }


        #endregion
    }
}
