/*
 * Shows and edits one address of a company, making the address the DataContext and passing it to
 * the two child controls declared in markup. Init must run before the control is used: it rebinds
 * the address, records the company and subscribes to the address's PropertyChanged. When that
 * address is flagged as main or invoice address, the handler clears the same flag on every other
 * address of the company, so the flag stays on this address alone.
 */
using Garrora.Data;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace WelviMex.Views.Address
{
    /// <summary>
    /// Interaction logic for SiteDetails.xaml
    /// </summary>
    public partial class AddressDetails : UserControl, INotifyPropertyChanged
    {
        #region Private Variables
        /// <summary>
        /// Company whose Addresses are scanned when a flag changes; it is null until Init runs, and
        /// while it is null no flags are cleared.
        /// </summary>
        private Garrora.Data.TCompany _Company;
        #endregion

        #region View Model Binding Properties

        private Garrora.Data.TAddress _Address;

        public Garrora.Data.TAddress Address
        {
            get { return _Address; }
            set
            {
                _Address = value;
                OnPropertyChanged("Address");
            }
        }
        #endregion

        public AddressDetails()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The address must not be null, because its PropertyChanged event is subscribed directly.
        /// isOwnerCompany also goes to the details child control.
        /// </summary>
        public void Init(bool isOwnerCompany, TCompany company, TAddress address)
        {
            // Clearing DataContext first makes the bindings refresh even when the same address
            // instance is passed again.
            this.DataContext = null;

            this.Address = address;
            _Company = company;

            this.DataContext = this.Address;

            // Removing before adding keeps one subscription when Init runs repeatedly for the same
            // address, as happens each time the details tab is selected.
            this.Address.PropertyChanged -= Address_PropertyChanged;
            this.Address.PropertyChanged += Address_PropertyChanged;

            if (isOwnerCompany)
            {
                cbMainAddress.IsEnabled = false;
            }

            AddressDetailsControl.Init(isOwnerCompany, Address);
            ContactItemsControl.Init(Address);
            
        }
        #region  INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Example: addresses 1 (main) and 2 belong to the company, and 2's MainAddress is set to
        /// true, so the loop sets 1's MainAddress to false. Setting a flag to false changes nothing
        /// else.
        /// </summary>
        private void Address_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_Company != null)
            {
                if (e.PropertyName.Equals("MainAddress") && sender is TAddress)
                {
                    foreach (TAddress _address in _Company.Addresses)
                    {
                        if (((TAddress)sender).MainAddress && _address.ID != ((TAddress)sender).ID)
                        {
                            _address.MainAddress = false;
                        }
                    }
                }
                else if (e.PropertyName.Equals("InvoiceAddress") && sender is TAddress)
                {
                    foreach (TAddress _address in _Company.Addresses)
                    {
                        if (((TAddress)sender).InvoiceAddress && _address.ID != ((TAddress)sender).ID)
                        {
                            _address.InvoiceAddress = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loaded can fire more than once, so the contact control is initialised again on each
        /// load; this is skipped while no address is set.
        /// </summary>
        private void ContactItemsControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (Address != null)
            {
                this.ContactItemsControl.Init(Address);
            }
        }
    }
}
