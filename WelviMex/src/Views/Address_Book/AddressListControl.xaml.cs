/*
 * Shows a company's addresses in a DevExpress grid and lets users who hold the CanEditAddresses
 * privilege add, edit and delete them. Init fills SiteAddresses from the company's
 * AddressesNotInMemoryDeleted, makes the first address the selected one and restores row selection
 * and focus. Init runs again after every edit, add or delete, so the grid is rebuilt from the
 * company each time. Edits open a modal AddressWindow, which is optionally recorded in a
 * caller-supplied list of open windows and removed from it when it closes. Focus changes in the
 * grid set SelectedAddress, which raises OnAddressSelected.
 */
using Garrora;
using Garrora.ControlLibrary.Window;
using Garrora.Data;
using WelviMex.DesktopObjects;
using WelviMex.Views.Address;
using DevExpress.Xpf.WindowsUI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace WelviMex.Views.Address_Book
{
    /// <summary>
    /// Interaction logic for AddressListControl.xaml
    /// </summary>
    public partial class AddressListControl : System.Windows.Controls.UserControl
    {
        #region Instance Variables

        TCompany _Company;
        List<int> selectedRowHandles;
        /// <summary>
        /// Window list shared with the caller; when it is null, address windows are simply not
        /// tracked.
        /// </summary>
        List<GarroraBaseWindow> _OpenedWindows;

        private TAddress _SelectedAddress;

        #endregion

        /// <summary>
        /// The grid's item source, bound through DataContext; Init clears and refills this same
        /// instance rather than replacing it.
        /// </summary>
        private GarroraObservableCollection<TAddress> _SiteAddresses = new GarroraObservableCollection<TAddress>();
        public GarroraObservableCollection<TAddress> SiteAddresses { get { return this._SiteAddresses; } }

        public delegate void OnAddressSelectedHandler(TAddress selectedAddress);

        public event OnAddressSelectedHandler OnAddressSelected;

        public TAddress SelectedAddress
        {
            get
            {
                return this._SelectedAddress;
            }
            set
            {
                // The event fires on every assignment, even when the value is unchanged or null.
                this._SelectedAddress = value;
                OnAddressSelected?.Invoke(this._SelectedAddress);
            }
        }

        public AddressListControl()
        {
            // DataContext is set before InitializeComponent so that XAML bindings to SiteAddresses
            // resolve against this control as soon as they load.
            this.DataContext = this;

            InitializeComponent();
        }

        public void Init(TCompany company, List<GarroraBaseWindow> openedWindows = null)
        {
            // The privilege controls both the add and delete buttons and whether the grid allows
            // multi-row checkbox selection.
            if (App.ApplicationContainer.HasPriv(TConst.ePriv.CanEditAddresses))
            {
                this.btnAddAddress.Visibility = Visibility.Visible;
                this.btnDeleteAddress.Visibility = Visibility.Visible;
                this.GC_Addresses.SelectionMode = DevExpress.Xpf.Grid.MultiSelectMode.MultipleRow;
                this.GV_Addresses.ShowCheckBoxSelectorColumn = true;
            }
            else
            {
                this.btnAddAddress.Visibility = Visibility.Collapsed;
                this.btnDeleteAddress.Visibility = Visibility.Collapsed;
                this.GC_Addresses.SelectionMode = DevExpress.Xpf.Grid.MultiSelectMode.None;
                this.GV_Addresses.ShowCheckBoxSelectorColumn = false;
            }

            if (this._SiteAddresses != null && this._SiteAddresses.Count > 0)
            {
                this._SiteAddresses.Clear();
            }

            this._OpenedWindows = openedWindows;

            this._Company = company;

            // The counter ensures that only the first address becomes SelectedAddress. For
            // example, with addresses A, B and C, the event fires once for A and all three are
            // added. If there are no addresses, SelectedAddress keeps its previous value.
            var i = 0;
            foreach (TAddress address in this._Company.AddressesNotInMemoryDeleted)
            {
                if (i == 0)
                {
                    this.SelectedAddress = address;
                    i++;
                }

                this._SiteAddresses.Add(address);
            }

            // If no stored row handles exist, selection falls back to the single SelectedAddress
            // chosen above.
            if (this.selectedRowHandles != null)
            {
                foreach (int rowHandle in this.selectedRowHandles)
                {
                    this.GC_Addresses.SelectedItems.Add(this.GC_Addresses.GetRow(rowHandle));
                }
            }
            else
            {
                this.GC_Addresses.SelectedItem = this.SelectedAddress;
            }

            // The value -1 means that no double-click has recorded a focus, so the grid's own
            // focus is left alone.
            if (this.focusedRowHandle > -1)
            {
                this.GC_Addresses.View.FocusedRowHandle = this.focusedRowHandle;
            }
        }

        private int focusedRowHandle = -1;
        private void GC_Addresses_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The focused handle is remembered so that the Init run after the edit dialog closes
            // can put focus back on the same row.
            focusedRowHandle = this.GC_Addresses.View.FocusedRowHandle;
            var rowAtFocusedRowHandle = this.GC_Addresses.GetRow(focusedRowHandle);

            // A row that is not a TAddress, or no row at all, gives null, and nothing is edited.
            TAddress address = rowAtFocusedRowHandle as TAddress;
            if (address != null)
            {
                this.editAddress(address);
            }
        }

        /// <summary>
        /// ShowDialog blocks until the window closes, and then Init reloads the list from the
        /// company so the grid shows any changes. Users without the privilege get the privilege box
        /// instead.
        /// </summary>
        private void editAddress(TAddress address)
        {
            if (App.ApplicationContainer.HasPriv(TConst.ePriv.CanEditAddresses))
            {
                var addressWindow = new AddressWindow(_Company, address);
                // The Closing handler is attached before the window is shown, so the window always
                // leaves the shared list and the grid refreshes when it closes.
                addressWindow.Closing += AddressWindow_Closing;
                addressWindow.Owner = App.Current.MainWindow;
                addressWindow.Init();
                if (_OpenedWindows != null)
                {
                    _OpenedWindows.Add(addressWindow);
                }
                addressWindow.ShowDialog();

                this.Init(this._Company, this._OpenedWindows);
            }
            else
            {
                App.ApplicationContainer.PrivilegeBox(TConst.ePriv.CanEditAddresses, "https://redirect.vendor.example/37/");
            }
        }

        private void AddressWindow_Closing(object sender, CancelEventArgs e)
        {
            if (_OpenedWindows != null)
            {
                if (this._OpenedWindows.Contains(sender as GarroraBaseWindow))
                {
                    this._OpenedWindows.Remove(sender as GarroraBaseWindow);
                }
            }

            this.GC_Addresses.RefreshData();
        }

        private void btnDeleteAddress_Click(object sender, RoutedEventArgs e)
        {
            // At least one address must remain. With 3 addresses, selecting all 3 gives 3 < 3,
            // which is false, so the error box is shown; selecting 2 continues.
            if (this.GC_Addresses.SelectedItems.Count < this._Company.AddressesNotInMemoryDeleted.Count)
            {
                List<TAddress> addresses = new List<TAddress>();
                List<TAddress> addressesSetToSync = new List<TAddress>();
                // Addresses flagged for sync are kept apart only to word the warning; both groups
                // are deleted.
                foreach (var row in this.GC_Addresses.SelectedItems)
                {
                    TAddress address = row as TAddress;
                    if (address != null)
                    {
                        if (address.IsObjectSetToSync())
                        {
                            addressesSetToSync.Add(address);
                        }
                        else
                        {
                            addresses.Add(address);
                        }
                    }
                }

                string confirmMessage = "Are you sure you want to delete checked addresses?";
                // A single flagged selection replaces the default question. With several selected,
                // a note is appended instead, for example 4 selected with 2 flagged gives the
                // question followed by "Please note 2 selected addresses…".
                if (addressesSetToSync.Any())
                {
                    if (this.GC_Addresses.SelectedItems.Count == 1)
                    {
                        confirmMessage = "Please note the selected address is set to sync with an engineer, if you delete this address it will be removed from the engineers device on the next sync";
                    }
                    else if (this.GC_Addresses.SelectedItems.Count > 1)
                    {
                        if (addressesSetToSync.Count == 1)
                        {
                            confirmMessage += Environment.NewLine + "Please note one of the selected addresses is set to sync with an engineer, if you delete this address it will be removed from the engineers device on the next sync";
                        }
                        else
                        {
                            confirmMessage += Environment.NewLine + string.Format("Please note {0} selected addresses are set to sync with an engineer, if you delete these addresses they will be removed from the engineers device on the next sync", addressesSetToSync.Count.ToString());
                        }
                    }
                }

                // The main address is checked across both groups so that another address can be
                // promoted after the deletion.
                bool isMainAddressRemoved = addresses.Any(o => o.MainAddress) || addressesSetToSync.Any(o => o.MainAddress);

                if (isMainAddressRemoved)
                {
                    if (this.GC_Addresses.SelectedItems.Count == 1)
                    {
                        confirmMessage += Environment.NewLine + "Please note the selected addresses is the main address so we will set another address as main for this customer";
                    }
                    else
                    {
                        confirmMessage += Environment.NewLine + "Please note one of the selected addresses is the main address so we will set another address as main for this customer";
                    }
                }

                // Nothing is marked unless the user answers Yes and Lock(false) succeeds. A failed
                // lock still reloads the list below.
                if (WinUIMessageBox.Show(confirmMessage, "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    if (this._Company.Lock(false))
                    {
                        foreach (var address in addresses.Concat(addressesSetToSync))
                        {
                            // Addresses are flagged InMemoryDeleted rather than removed from the
                            // company.
                            address.InMemoryDeleted = true;
                        }

                        if (isMainAddressRemoved)
                        {
                            // set the first one as the new main address
                            this._Company.AddressesNotInMemoryDeleted.OrderBy(o => o.Grouping).First().MainAddress = true;
                        }
                    }
                    // No window list is passed here, so _OpenedWindows becomes null and later
                    // edits are no longer tracked.
                    this.Init(this._Company);

                    this.GC_Addresses.RefreshData();
                }
            }
            else
            {
                WinUIMessageBox.Show("You cannot delete all your addresses.  At least one address must remain", "Cannot delete address", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void btnAddAddress_Click(object sender, RoutedEventArgs e)
        {
            // A draft company must be saved with Update before an address can be added; answering
            // No leaves without adding anything.
            if (this._Company != null && this._Company.IsDraft)
            {
                if (WinUIMessageBox.Show("You need to save this company first, would you like to save the company now?", "Save Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    this._Company.Update();
                }
                else
                {
                    return;
                }
            }

            // The address is created only if the company lock succeeds. It starts with an empty
            // description, is linked by company ID and is added to the company, and the company is
            // marked changed before the edit dialog opens.
            if (this._Company.Lock(false))
            {
                // Add address

                TAddress address = new TAddress();
                address.Description = "";
                address.CompanyID = this._Company.ID;

                this._Company.AddAddress(address);
                address.Add();

                this._Company.SomethingChanged = true;

                this.editAddress(address);

                this.Init(this._Company, this._OpenedWindows);
            }
        }

        private void TableView_FocusedRowChanged(object sender, DevExpress.Xpf.Grid.FocusedRowChangedEventArgs e)
        {
            DevExpress.Xpf.Grid.TableView tableView = sender as DevExpress.Xpf.Grid.TableView;
            if (tableView != null)
            {
                // The direct cast passes a null FocusedRow through as null, but a row of any other
                // type would throw.
                this.SelectedAddress = (TAddress)tableView.FocusedRow;
            }
        }
    }
}
