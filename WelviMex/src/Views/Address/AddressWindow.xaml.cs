/*
 * Edits a company's site addresses in a window with tabs. Init sets the title and the DataContext,
 * and selecting a tab builds or reuses that tab's child control and points it at the current
 * Address. Save calls Company.Update and closes with a true result; cancel reverts the company and
 * clears its address cache. Only the constructor that takes an address handles company state and
 * lock events. On closing, changed addresses cause a save prompt, and a background worker can look
 * up an address of the company by description.
 */
using static Garrora.CertificateBuilder.Core.Application.ApplicationCommon;
using Garrora.ControlLibrary.Window;
using Garrora.Data;
using Garrora.Data.X;
using Garrora.Search;
using WelviMex;
using WelviMex.Controls;
using WelviMex.Utilities.MessageBoxes;
using WelviMex.Views.Contact;
using WelviMex.Views.Documents;
using WelviMex.Views.Equipment;
using Core.Exceptions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace WelviMex.Views.Address
{
    /// <summary>
    /// Interaction logic for AddressWindow.xaml
    /// </summary>
    public partial class AddressWindow : GarroraBaseWindow, INotifyPropertyChanged
    {

        #region Private Variables

        private Garrora.Data.TAddress _Address;
        /// <summary>
        /// Argument passed to BgwSearch_DoWork; Query is matched with LIKE against the address
        /// description.
        /// </summary>
        private class SearchData
        {
            public string Query { get; set; }
        }

        /// <summary>
        /// Search result; FoundID keeps its default of 0 when nothing matches or when the argument
        /// is not a SearchData.
        /// </summary>
        private class SearchResponse
        {
            public int FoundID { get; set; }
        }
        #endregion
        #region View Model Binding Properties
        /// <summary>
        /// Plain field with no change notification. It is set by both constructors, and Save, the
        /// closing prompt and the search read it without a null check.
        /// </summary>
        public TCompany Company;

        private ObservableCollection<TAddress> _SiteAddresses;
        public ObservableCollection<TAddress> SiteAddresses
        {
            get { return _SiteAddresses; }
            set
            {
                _SiteAddresses = value;
                OnPropertyChanged("SiteAddresses");
            }
        }

        public TAddress Address
        {
            get { return _Address; }
            set
            {
                _Address = value;
                OnPropertyChanged("Address");
            }
        }
        #endregion
        #region  INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// With this constructor Address stays null until it is assigned, and company state and
        /// lock events are not handled.
        /// </summary>
        public AddressWindow(TCompany _company)
        {
            Company = _company;
            InitializeComponent();
            ShowEquipmentTab();
        }

        public AddressWindow(TCompany _company, TAddress selectedAddress)
        {
            Company = _company;
            // Only this constructor subscribes to state and lock events; the window removes its
            // handlers when it closes.
            Company.OnStateChange -= Parent_OnStateChange;
            Company.OnStateChange += Parent_OnStateChange;
            Company.OnLockError -= Parent_OnLockError;
            Company.OnLockError += Parent_OnLockError;
            // The company's events hold references to this window, so the handlers are removed on
            // Closed; otherwise a company that outlives the window would keep it alive and keep
            // calling into it.
            this.Closed += (s, args) =>
            {
                Company.OnStateChange -= Parent_OnStateChange;
                Company.OnLockError -= Parent_OnLockError;
            };

            Address = selectedAddress;
            InitializeComponent();
            ShowEquipmentTab();
        }

        private void ShowEquipmentTab()
        {
        }

        /// <summary>
        /// DoWork runs on a thread-pool thread and RunWorkerCompleted on the thread that started
        /// the worker; cancellation is allowed but has to be checked in DoWork.
        /// </summary>
        private void InitSearchWorker()
        {
            bgwSearch = new System.ComponentModel.BackgroundWorker();
            this.bgwSearch.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BgwSearch_DoWork);
            this.bgwSearch.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.BgwSearch_RunWorkerCompleted);
            bgwSearch.WorkerSupportsCancellation = true;
        }

        #region Event Handlers
        /// <summary>
        /// The lock message is shown first, with a view-mode flag when the company is in View
        /// state. A concurrency error clears the address cache, reloads the address and refreshes
        /// the selected tab. A deleted record with Cancel set reverts the company while in Edit
        /// state. Otherwise, if RaiseExceptionOnError is true, it throws to the code that raised
        /// the event. The Edit check runs first, so the exception is only thrown outside Edit.
        /// </summary>
        void Parent_OnLockError(TBase sender, TLockErrorArgs e)
        {
            Garrora.Utils.LockMessage(sender, e, Company.State == Garrora.eState.View);
            if (e.Exception.ErrorNumber == Core.eLockExceptionType.eConcurrency)
            {
                Company.Addresses_CACHED = false;
                ReloadAddresses();
                return;
            }

            if (e.Cancel && e.Exception.ErrorNumber == Core.eLockExceptionType.eDeleted && Company.State == Garrora.eState.Edit)
            {
                DoCancel();
                return;
            }

            if (e.Cancel && e.Exception.ErrorNumber == Core.eLockExceptionType.eDeleted && e.RaiseExceptionOnError == true) 
            {
                throw new GarroraEditorRefreshBindingException();
            }
        }

        void Parent_OnStateChange(object sender, Garrora.eState state)
        {
            EnableOrDisableButtons(state);
        }
        #endregion

        /// <summary>
        /// Must be called after construction; DataContext becomes the window itself, so markup
        /// binds to its properties. Example: DisplayName "North Depot" gives the title "North Depot
        /// Site Details".
        /// </summary>
        public void Init()
        {
            if (Company != null)
            {
                this.Title = Company.DisplayName + " Site Details";
                if (Address != null)
                {

                    EnableOrDisableButtons(Company.State);
                }
            }

            this.DataContext = this;
        }

        private void EnableOrDisableButtons(Garrora.eState state)
        {
        }

        /// <summary>
        /// After reloading, the selected tab's control is re-initialised so it shows the reloaded
        /// data; a null selection is ignored.
        /// </summary>
        private void ReloadAddresses()
        {
            Address.Reload();
            SwitchTabSelection(AddressTabControl.SelectedItem as TabItem);
        }

        private void btnNewAddress_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Setting DialogResult closes a window shown with ShowDialog, so the Closing handler still
        /// runs after the revert.
        /// </summary>
        private void btnCancelChanges_Click(object sender, RoutedEventArgs e)
        {
            DoCancel();
            this.DialogResult = false;
        }

        /// <summary>
        /// Reverts pending company edits and clears the address cache; it does nothing when Company
        /// is null.
        /// </summary>
        private void DoCancel()
        {
            if (Company != null)
            {
                Company.Cancel();
                Company.Addresses_CACHED = false;
            }
        }

        /// <summary>
        /// If Update throws, DialogResult is never set and the window stays open.
        /// </summary>
        private void btnSaveAddress_Click(object sender, RoutedEventArgs e)
        {
            Company.Update();
            this.DialogResult = true;
        }

        private void TableViewEx_FocusedRowHandleChanging(object sender, FocusedRowHandleChangingEventArgs e)
        {
        }

        private void TabItem_Selected(object sender, RoutedEventArgs e)
        {
            TabItem _tabItem = sender as TabItem;
            if (_tabItem != null)
            {
                SwitchTabSelection(_tabItem);
            }
        }

        /// <summary>
        /// Tabs whose Tag is not an eSiteDetailsTabs value, and a null tab, are ignored. Child
        /// controls are created lazily and kept in fields, so going back to a tab reuses the same
        /// instance, and each selection re-initialises it with the current Address. The Details tab
        /// gets an owner flag that is true when the company's ID equals TOwnerCompany.GetID().
        /// </summary>
        private void SwitchTabSelection(TabItem Tab)
        {
            if (Tab != null)
            {
                object _tag = Tab.Tag;

                if (_tag is eSiteDetailsTabs)
                {
                    switch ((eSiteDetailsTabs)_tag)
                    {
                        case eSiteDetailsTabs.Details:
                            SiteDetails.Init(Company.ID == TOwnerCompany.GetID(), Company, Address);
                            break;
                        case eSiteDetailsTabs.Contacts:
                            if (contactsControl == null)
                            {
                                contactsControl = new ContactListControl();
                            }
                            contactsControl.Init(Company, Address);
                            Tab.Content = contactsControl;
                            break;
                        // Tab content is assigned only when the control is created; later
                        // selections only call Init again.
                        case eSiteDetailsTabs.Documents:
                            if (documentsControl == null)
                            {
                                documentsControl = new DocumentListControl();
                                documentsControl.Init(Address);
                                Tab.Content = documentsControl;
                            }
                            else
                            {
                                documentsControl.Init(Address);
                            }
                            break;
                        case eSiteDetailsTabs.Notes:
                            if (notesControl == null)
                            {
                                notesControl = new GarroraWPFNotesControl();
                                // Editability is decided once, when the control is created, and is
                                // true only in Office application mode.
                                notesControl.IsEnabled = App.ApplicationContainer.ApplicationMode == eApplicationMode.Office;
                                Tab.Content = notesControl;
                            }
                            notesControl.SetDataBinding(Address, "Notes");
                            break;
                        case eSiteDetailsTabs.Equipment:
                            if (equipmentControl == null)
                            {
                                equipmentControl = new EquipmentListControl();
                                Tab.Content = equipmentControl;
                            }
                            equipmentControl.Init(Address);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        private void tbLocate_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void BgwSearch_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on the worker thread. The criteria require the description to match the query with
        /// LIKE, the foreign table to be the company table, the foreign ID to be this company's ID
        /// and the current version to be true. Only the ID column is fetched, and the first match
        /// wins. e.Result is always set, so the completed handler receives a SearchResponse even
        /// when the argument was missing.
        /// </summary>
        private void BgwSearch_DoWork(object sender, DoWorkEventArgs e)
        {
            SearchData _searchCriteria = e.Argument as SearchData;
            SearchResponse response = new SearchResponse();
            if (_searchCriteria != null)
            {
                TSearchCriteriaGroup _criteria = new TSearchCriteriaGroup();

                _criteria.Items.Add(new TSearchCriteriaItem("Description|(string)|Address|Description", eSearchOperator.LIKE, _searchCriteria.Query));
                _criteria.Items.Add(new TSearchCriteriaItem("ForeignTable|(string)|Address|ForeignTable", eSearchOperator.EQUALS, TCompany.DatabaseTableName));
                _criteria.Items.Add(new TSearchCriteriaItem("ForeignID|(int)|Address|ForeignID", eSearchOperator.EQUALS, Company.ID));
                _criteria.Items.Add(new TSearchCriteriaItem("CurrentVersion|(bool)|Address|CurrentVersion", eSearchOperator.EQUALS, true));

                List<XAddress> foundLocations = new XAddress().GetList<XAddress>(new List<string>() { "ID" }, _criteria, "", null);
                if (foundLocations.Count > 0)
                {
                    response.FoundID = foundLocations[0].ID;
                }
            }
            e.Result = response;
        }
       
        /// <summary>
        /// Collects addresses, other than those deleted in memory, that have SomethingChanged set,
        /// and builds a quoted list such as "'Yard', 'Depot'" for the prompt. Cancel keeps the
        /// window open, Yes saves through Company.Update and No reverts. With no changed addresses
        /// the window closes without a prompt. This also runs after the save and cancel buttons set
        /// DialogResult.
        /// </summary>
        private void GarroraCertificateWindow_Closing(object sender, CancelEventArgs e)
        {
            List<TAddress> _address = new List<TAddress>();
            string _Sites = "";
            foreach (TAddress address in Company.AddressesNotInMemoryDeleted)
            {
                if (address.SomethingChanged)
                {
                    _address.Add(address);
                    _Sites += "'" + address.Description + "', ";
                }

            }
            if (!string.IsNullOrEmpty(_Sites))
            {
                _Sites = _Sites.Remove(_Sites.Length - 2); // this removes the last comma in the list.
            }
            // The list is never null, so only Count decides whether to prompt.
            if (_address != null && _address.Count > 0)
            {
                System.Windows.MessageBoxResult _Result = MessageBoxUtils.SaveQuestion($"Would you like to save your changes made to the following addresses {_Sites}", "Unsaved Changes");
                switch (_Result)
                {
                    case System.Windows.MessageBoxResult.Cancel:
                        e.Cancel = true;
                        break;
                    case System.Windows.MessageBoxResult.Yes:
                        Company.Update();
                        break;
                    case System.Windows.MessageBoxResult.No:
                        DoCancel();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Tab controls created on first use in SwitchTabSelection and then reused.
        /// </summary>
        private GarroraWPFNotesControl notesControl;
        private DocumentListControl documentsControl;
        private ContactListControl contactsControl;
        private EquipmentListControl equipmentControl;
        private BackgroundWorker bgwSearch;
    }
}
