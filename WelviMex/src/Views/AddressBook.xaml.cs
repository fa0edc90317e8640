/*
 * Code-behind for a WPF address book view that lists companies in a grid and lets the user edit,
 * save, undo, create and delete the selected company. It also shows detail tabs (details, notes,
 * certificates, site addresses, contacts, documents) whose content controls are built the first
 * time each tab is shown. Moving focus in the grid, or refreshing the grid layout, first asks the
 * user to save or discard unsaved edits, and a Cancel answer stops the move. The user can type
 * into a locate box to jump to a company by name or account code. This runs through a short-delay
 * timer that hands the work back to the UI thread. Record lock errors raised by the selected
 * company are handled by reloading the list, discarding the edits or throwing a refresh exception.
 */
using Garrora;
using static NorvaRo.WindowManager;
using Garrora.ControlLibrary.Window;
using Garrora.Data;
using Garrora.Data.X;
using Garrora.Search;
using Garrora.Data_Classes.X;
using Garrora.Data_Classes.X.Interfaces;
using NorvaRo.Controls;
using WelviMex.Controls;
using WelviMex.DesktopObjects;
using WelviMex.Helpers;
using WelviMex.Models;
using WelviMex.Views.Contact;
using Core;
using Core.Exceptions;
using DevExpress.Data.Extensions;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.WindowsUI;
using DevExpress.XtraGrid.Columns;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NorvaRo.GeneralControls.Design;
using WelviMex.Controls_and_Objects;
using WelviMex.Utilities.MessageBoxes;
using WelviMex.Views.Address_Book;
using WelviMex.Views.Documents;
using WelviMex.Views.ListControls;
using WelviMex.Views.Reminders;
using ContextMenu = System.Windows.Controls.ContextMenu;

namespace WelviMex.Views
{
    public partial class AddressBook : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The tab content controls stay null until their tab is first shown in CreateOrRefreshTab,
        /// so code that reads them checks for null first.
        /// </summary>
        private CertificateListControl CertificateListcontrol;
        private DocumentListControl DocumentsControl;
        private AddressListControl AddressListControl;
        private ContactListControl ContactListControl;
        private GarroraWPFNotesControl CompanyNotes;
        private AddressListWithEquipmentControl AddressListWithEquipment;
        /// <summary>
        /// Shared view model: the grid binds to its Customers list and every tab reads its
        /// SelectedCompany.
        /// </summary>
        public AddressBookModel AddressModel { get; private set; }
        private bool ControlLoaded = false;
        private DateTime? _lastKeyPress;
        /// <summary>
        /// These windows are closed when a lock token error cancels an edit. SiteAddresses
        /// refreshes also pass this list to the address list control.
        /// </summary>
        private List<GarroraBaseWindow> OpenedAddressBookWindows = new List<GarroraBaseWindow>();
        /// <summary>
        /// Debounce timer for the locate box. It ticks every 50 ms, and TimerLocate_Elapsed only
        /// runs the search once 300 ms have passed since the last keystroke.
        /// </summary>
        private System.Timers.Timer _timerLocate = new System.Timers.Timer();
        /// <summary>
        /// Instance used only as the entry point for the company name or account code query in
        /// DoLocate.
        /// </summary>
        private XCompany SearchObject = new XCompany();

        public AddressBook()
        {
            // The model is created and made the DataContext before InitializeComponent, so the
            // XAML bindings find it as soon as they are built.
            AddressModel = new AddressBookModel();
            DataContext = AddressModel;
            InitializeComponent();

            // The timer stays disabled here. tbLocate_TextChanged starts it on the first
            // keystroke.
            _timerLocate.Elapsed += TimerLocate_Elapsed;
            _timerLocate.Enabled = false;
            _timerLocate.Interval = 50;
            ControlLoaded = true;

            CompanyGrid.NotifyContextChanged();
        }

        private void LoadCertificates()
        {
            if (CertificateListcontrol != null)
            {
                XCertificateData data = new XCertificateData();

                List<String> pFields = CertificateListcontrol.GC_CertificateList.Columns.ToList().FindAll(col => col.Visible).Select(col => col.FieldName).ToList();
                // BaseColourHex is added even when no column shows it, so every fetched row
                // carries its colour.
                pFields.Add("BaseColourHex");

                List<XCertificateData> fetchedCertificates = new List<XCertificateData>();

                // The query is: CompanyID equals the selected company's ID AND (IsTemplate is
                // false OR IsTemplate is null). This keeps non-template certificates even when the
                // flag was never set.
                TSearchCriteriaGroup criteriaGroup = new TSearchCriteriaGroup(Garrora.Search.eSearchLogicOperator.AND);
                criteriaGroup.Items.Add(new TSearchCriteriaItem("Company|(int)|CertificateData|CompanyID|CUSTOMER_SELECT_BUTTON",Garrora.Search.eSearchOperator.EQUALS, AddressModel.SelectedCompany.ID));

                TSearchCriteriaGroup childCriteriaGroup = new TSearchCriteriaGroup(Garrora.Search.eSearchLogicOperator.OR);
                childCriteriaGroup.Items.Add(new TSearchCriteriaItem("Is Template|(bool)|CertificateData|IsTemplate",Garrora.Search.eSearchOperator.EQUALS, false));
                childCriteriaGroup.Items.Add(new TSearchCriteriaItem("Is Template|(bool)|CertificateData|IsTemplate",Garrora.Search.eSearchOperator.EQUALS, null));

                criteriaGroup.Items.Add(childCriteriaGroup);

                fetchedCertificates = data.GetList<XCertificateData>(pFields, criteriaGroup, "");

                // The list is replaced with a new collection rather than updated in place, so the
                // previous row objects are no longer in it.
                AddressModel.CertificateList = new GarroraObservableCollection<XCertificateData>(fetchedCertificates);               
            }
        }

        private void CertificateListControl_OnCertificateDoubleclicked(IXCertificateData selectedCertificate)
        {
            IXCertificateData cert = selectedCertificate;
            App.ApplicationContainer.CertificateServices.OpenCertificate(cert.ID, OnCertificateClosed, eCertStatus.Existing);
        }

        private void OnCertificateClosed()
        {
            if (CertificateListcontrol != null)
            {
                XCertificateData certificateData = CertificateListcontrol.GC_CertificateList.SelectedItem as XCertificateData;
                int? idOfFocusedRow = certificateData?.ID;

                LoadCertificates();

                if (idOfFocusedRow.HasValue)
                {
                    // If the certificate no longer appears after the reload, for example because
                    // it became a template, the selection is not restored.
                    XCertificateData dataNeeded = AddressModel.CertificateList.FirstOrDefault(o => o.ID == idOfFocusedRow.Value);
                    if (dataNeeded != null)
                    {
                        CertificateListcontrol.GC_CertificateList.SelectedItem = dataNeeded;
                        int rowHandle = CertificateListcontrol.GC_CertificateList.FindRow(dataNeeded);
                        CertificateListcontrol.GC_CertificateList.View.FocusedRowHandle = rowHandle;
                    }
                }
            }
        }



        private void SetPropertiesForBinding()
        {
            CreateOrRefreshTab(CRMTab.SelectedItem);
        }

        private void EnableDisableButtons(eState state)
        {
            btnUndoCustomer.IsEnabled = state == eState.Edit;
            btnSaveCustomer.IsEnabled = state == eState.Edit;
        }

        private void EnableDisableControls(bool enable)
        {
            if (AddressDetails != null)
            {
                AddressDetails.IsEnabled = enable;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (Garrora.TConst.GARRORA4_INIT_RUN && AddressModel != null)
            {
                int itemIndex = -1;


                if (AddressModel.SelectedCompany != null)
                {
                    CompanyModel selectedCompany = AddressModel.SelectedCompany;
                    AddressModel.ReloadCompanies();

                    if (selectedCompany != null)
                    {
                        // Searches the reloaded list by ID, because ReloadCompanies can replace
                        // the model objects and the old reference may no longer be in Customers.
                        itemIndex = AddressModel.Customers.FindIndex(o => o.ID == selectedCompany.ID);
                    }
                }

                else if (ControlLoaded)
                {
                    AddressModel.ReloadCompanies();
                }

                if (itemIndex > -1)
                {
                    SelectInGrid(AddressModel.Customers[itemIndex]);
                }
                else if (AddressModel.Customers.Count > 0)
                {
                    SelectInGrid(AddressModel.Customers[0]);
                }

                // The details panel is enabled only for users who have the CanEditAddresses
                // privilege.
                EnableDisableControls(App.ApplicationContainer.HasPriv(Garrora.TConst.ePriv.CanEditAddresses));
            }

            
        }


        public void SelectCompany(CompanyModel company)
        {
            if (company != null && AddressModel != null)
            {
                int itemIndex = -1;
                itemIndex = AddressModel.Customers.FindIndex(o => o.ID == company.ID);
                
                SelectInGrid(AddressModel.Customers[itemIndex]);

                if (CRMTab.SelectedItem == tabContacts)
                {
                    CreateOrRefreshTab(tabContacts);
                }
            }
            
        }

        private void btnUndoCustomer_Click(object sender, RoutedEventArgs e)
        {
            DoCancel();
        }

        private void DoCancel()
        {
            HelperClass.CancelCompany(AddressModel.SelectedCompany.CompanyT);
            foreach (TAddress ad in AddressModel.SelectedCompany.CompanyT.Addresses)
            {
                ad.ContactLinks_IncludingDeleted_CACHED = false;
                ad.Contacts_IncludingDeleted_CACHED = false;
                ad.EquipmentIncludingDeleted_CACHED = false;
            }

            CompanyModel companyModel = AddressModel.SelectedCompany;

            if (companyModel != null)
            {
                AddressModel.ReloadCompanies();
               
                if (AddressModel.Customers != null && AddressModel.Customers.Count > 0)
                {
                    CompanyModel companyToSelect;
                    if (companyModel.CompanyT.IsDraft)
                    {
                        AddressModel.Customers.Remove(companyModel);
                        companyToSelect = AddressModel.Customers.First();
                    }
                    else
                    {
                        companyToSelect = AddressModel.Customers.First(c => c.ID == companyModel.ID);
                    }                   
                    SelectInGrid(companyToSelect);
                }
            }
            
        }

        private void SelectInGrid(CompanyModel model)
        {
            int rowHandle = CompanyGrid.FindRow(model);
            CompanyGrid.View.FocusedRowHandle = rowHandle;
            CompanyGrid.SelectedItem = model;
        }

        private void btnSaveCustomer_Click(object sender, RoutedEventArgs e)
        {

            AddressModel.SelectedCompany.CompanyT.Update();

            if (AddressModel.SelectedCompany.HasCompanyNameChanged)
            {
                AddressModel.SelectedCompany.HasCompanyNameChanged = false;


                CompanyModel companyModel = AddressModel.SelectedCompany;
                if (companyModel != null)
                {
                    AddressModel.ReloadCompanies();
                    CompanyModel companyToSelect = AddressModel.Customers.First(c => c.ID == companyModel.ID);
                    SelectInGrid(companyToSelect);
                }
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            CompanyModel companyModel = AddressModel.SelectedCompany;
            if (companyModel.CompanyT.ID.Equals(TOwnerCompany.GetID()))
            {
                WinUIMessageBox.Show(Application.Current.MainWindow, "Cannot Delete the owner company", "Cannot Delete", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (WinUIMessageBox.Show("You are about to delete " + companyModel.CompanyT.DisplayName + ", Are you sure?","Delete Customer", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                // Locking is turned off for this object before Delete is called on it.
                companyModel.CompanyT.UseLockingForThisObject = false;
                companyModel.CompanyT.Delete();
                // Another company is focused before the deleted one is removed, so the grid never
                // holds focus on a row that has left its source list.
                CompanyModel companyToSelect = AddressModel.Customers.First(c => !ReferenceEquals(c, companyModel));
                SelectInGrid(companyToSelect);
                AddressModel.Customers.Remove(companyModel);
            }
                
        }

        private void tbLocate_TextChanged(object sender, TextChangedEventArgs e)
        {
            _lastKeyPress = System.DateTime.Now;
            _timerLocate.Stop();
            _timerLocate.Start();
        }

        private void TimerLocate_Elapsed(object sender, ElapsedEventArgs e)
        {
            if ((DateTime.Now - _lastKeyPress) > new TimeSpan(0, 0, 0, 0, 300))
            {
                _timerLocate.Enabled = false;
                this.Dispatcher.Invoke(DoLocate);
            }
        }

        private void DoLocate()
        {
            object search = tbLocate.GetValue(TextBox.TextProperty);

            if (search == null || search.ToString() == "")
            {
                CompanyGrid.SelectItem(0);
            }
            else
            {
                bool bFirst = true;
                bool bFound = false;
                string sSearch = search.ToString();

                while (bFirst || (sSearch != "" && bFound == false))
                {
                    bFirst = false;

                    TSearchCriteriaGroup AndGroup = new TSearchCriteriaGroup();
                    AndGroup.Items.Add(new TSearchCriteriaItem(crmSearchField, Garrora.Search.eSearchOperator.LIKE, sSearch+"%"));

                    TCompanySearch SearchCompany = new TCompanySearch();
                    // Only DisplayName is requested. The matches are then sorted by it, so the
                    // alphabetically first company is the one selected.
                    List<XCompany> foundCompanies = this.SearchObject.GetList<XCompany>(new List<string> { "DisplayName"}, AndGroup, "");

                    if (foundCompanies.Count > 0)
                    {
                        foundCompanies.Sort((a, b) => a.DisplayName.CompareTo(b.DisplayName));
                        CompanyModel model = null;
                        model = AddressModel.Customers.FirstOrDefault(o => o.ID == foundCompanies[0].ID);
                        if (model != null)
                        {
                            SelectInGrid(model);
                        }
                        else
                        {
                            // A company can exist in the database but not in the loaded list, for
                            // example one added elsewhere. The list is reloaded once and the
                            // lookup is tried again.
                            AddressModel.ReloadCompanies();
                            model = AddressModel.Customers.FirstOrDefault(o => o.ID == foundCompanies[0].ID);
                            if (model != null)
                            {
                                SelectInGrid(model);
                            }
                        }

                        bFound = true;
                        
                }
                if (sSearch != "") sSearch = sSearch.Substring(0, sSearch.Length -1);
            }
        }
        }

        private void tbLocate_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                DoLocate();
        }

        public MessageBoxResult? CheckForUserSaveAndContinue(TCompany c)
        {
            MessageBoxResult? retVal = null;
            if (c.State == eState.Edit)
            {
                retVal = MessageBoxUtils.SaveQuestion($"You have unsaved changes for {c.DisplayName}, What would you like to do?", "Unsaved Changes");
                
                if (retVal != null)
                    switch (retVal)
                    {
                        case MessageBoxResult.Cancel:
                            {

                                break;
                            }
                        case MessageBoxResult.Yes:
                            {
                                c.Update();

                                break;
                            }
                        case MessageBoxResult.No:
                            {
                                DoCancel();
                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }
            }

            return retVal;
        }

       


        private void CompanyT_OnStateChange(object sender, eState state)
        {
            EnableDisableButtons(state);
        }

        private void btnNewCompany_Click(object sender, RoutedEventArgs e)
        {
            
            TCompany cn = new TCompany();

            cn.Add();
            if (cn.MainAddress != null) cn.MainAddress.InvoiceAddress = true;
            CompanyModel model = new CompanyModel(cn);

            // The new model is added to the grid's list before it is selected, so FindRow can
            // locate it.
            AddressModel.Customers.Add(model);
            SelectInGrid(model);
            EnableDisableButtons(cn.State);

            CRMTab.SelectedIndex = 0; // The Details Pane
        }

        private void CertificateListcontrol_OnRefreshRequest()
        {
            LoadCertificates();
        }

        private void tabSelection_Selected(object sender, RoutedEventArgs e)
        {
            CreateOrRefreshTab(sender);
        }

        private void CreateOrRefreshTab(object sender)
        {
            if (sender is TabItem item)
            {
                eAddressBookTabs enm;
                object tagValue = item.Tag;
                if (!(tagValue is eAddressBookTabs))
                {
                    return;
                }
                else
                {
                    enm = (eAddressBookTabs)item.Tag;
                }

                if (App.ApplicationContainer.ApplicationMode != Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Office)
                {
                    btnDelete.IsEnabled = enm == eAddressBookTabs.Details;
                }

                switch (enm)
                {
                    case eAddressBookTabs.Details:
                    {
                        // Skips initialising the details when no company is selected or when the
                        // inner address control does not exist yet.
                        if (AddressModel.SelectedCompany?.CompanyT == null || AddressDetails.addressControl == null)
                        {
                            return;
                        }

                        AddressDetails.Init(AddressModel);
                        break;
                    }
                    case eAddressBookTabs.Notes:
                    {
                        if (CompanyNotes == null)
                        {
                            CompanyNotes = new GarroraWPFNotesControl();
                            CompanyNotes.IsEnabled =
                                App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Office;
                            item.Content = CompanyNotes;
                        }

                        CompanyNotes.SetDataBinding(AddressModel.SelectedCompany?.CompanyT, "Notes");
                        break;
                    }
                    case eAddressBookTabs.Certificates:
                    {
                        if (CertificateListcontrol == null)
                        {
                            CertificateListcontrol = new CertificateListControl();
                            CertificateListcontrol.OnCertificateDoubleclicked += CertificateListControl_OnCertificateDoubleclicked;
                            CertificateListcontrol.OnRefreshRequest += CertificateListcontrol_OnRefreshRequest;
                            CertificateListcontrol.DataContext = AddressModel;
                            CertificateListcontrol.RequestRefresh();
                            item.Content = CertificateListcontrol;
                        }
                        else
                        {
                            CertificateListcontrol.RequestRefresh();
                        }

                        break;
                    }
                    case eAddressBookTabs.SiteAddresses:
                    {
                        if (AddressListControl == null)
                        {
                            AddressListControl = new AddressListControl();
                            AddressListControl.Init(AddressModel.SelectedCompany.CompanyT, null);
                            item.Content = AddressListControl;
                        }
                        else
                        {
                            AddressListControl.Init(AddressModel.SelectedCompany.CompanyT, OpenedAddressBookWindows);
                        }

                        break;
                    }
                    case eAddressBookTabs.Contacts:
                    {
                        if (ContactListControl == null)
                        {
                            ContactListControl = new ContactListControl();
                            ContactListControl.Init(AddressModel.SelectedCompany.CompanyT, null);
                            item.Content = ContactListControl;
                        }
                        else
                        {
                            ContactListControl.Init(AddressModel.SelectedCompany.CompanyT, null);
                        }

                        break;
                    }
                    case eAddressBookTabs.Documents:
                    {
                        if (DocumentsControl == null)
                        {
                            DocumentsControl = new DocumentListControl();
                            DocumentsControl.Init(AddressModel.SelectedCompany?.CompanyT);
                            item.Content = DocumentsControl;
                        }
                        else
                        {
                            DocumentsControl.Init(AddressModel.SelectedCompany?.CompanyT);
                        }

                        break;
                    }
                }
            }
        }

        private void CompanyGridView_FocusedRowHandleChanging(object sender, WelviMex.Controls.FocusedRowHandleChangingEventArgs e)
        {
            if (e.NewHandle == GridControl.InvalidRowHandle) return;
            object newRow = CompanyGrid.GetRow(e.NewHandle);
            object oldRow = CompanyGrid.GetRow(e.OldHandle);

            if (!ReferenceEquals(oldRow, newRow))
            {
                if (oldRow is CompanyModel old)
                {
                    MessageBoxResult? mboxr = CheckForUserSaveAndContinue(old.CompanyT);
                    if (mboxr == MessageBoxResult.Cancel)
                    {
                        e.Cancel = true;
                    }

                    e.Handled = e.Cancel;
                }

                if (!e.Cancel)
                {
                    if (newRow is CompanyModel neww)
                    {
                        AddressModel.SelectedCompany = neww;

                        // The handlers are removed before being added so that each company has
                        // only one subscription, even when it gets focus many times.
                        neww.CompanyT.OnStateChange -= CompanyT_OnStateChange;
                        neww.CompanyT.OnStateChange += CompanyT_OnStateChange;

                        neww.CompanyT.OnLockError -= CompanyT_OnLockError;
                        neww.CompanyT.OnLockError += CompanyT_OnLockError;
                        // Turns on property change notifications for the focused company, then
                        // refreshes the current tab for it.
                        neww.CompanyT.UseINotifyPropertyChanged = true;
                        SetPropertiesForBinding();

                        e.Handled = true;
                    }
                }
            }
        }
        private void CompanyT_OnLockError(TBase sender, TLockErrorArgs e)
        {
            Garrora.Utils.LockMessage(sender, e, AddressModel.SelectedCompany.CompanyT.ID < 0);
                if (e.Exception.ErrorNumber == eLockExceptionType.RECORD_ALREADY_DELETED)
                {
                    // Record was already deleted ... so refresh our list .. which will drop the item we were working on.
                    if (AddressModel.SelectedCompany != null)
                    {
                        AddressModel.ReloadCompanies();
                        // Selects the same ID again if it still exists after the reload. Otherwise
                        // the first company is selected, and nothing is selected when the list is
                        // empty.
                        CompanyModel companyToSelect = AddressModel.Customers.FirstOrDefault(c => c.ID == AddressModel.SelectedCompany.ID) ?? AddressModel.Customers.FirstOrDefault();
                        if (companyToSelect != null)
                        {
                            SelectInGrid(companyToSelect);
                        }
                    }
                }
                else if (e.Cancel && (e.Exception.ErrorNumber == eLockExceptionType.TOK_NOT_CURRENT) && AddressModel.SelectedCompany.CompanyT.State == eState.Edit)
                {
                    foreach (GarroraBaseWindow window in OpenedAddressBookWindows)
                    {
                        window.Close();
                    }
                    DoCancel();
                }
                else if (e.Cancel && e.Exception.ErrorNumber == eLockExceptionType.TOK_NOT_CURRENT && e.RaiseExceptionOnError)
                {
                    // In all other token errors that ask for an exception, this exception is
                    // thrown to the code that raised the lock error.
                    throw new GarroraEditorRefreshBindingException();
                }
        }

        private void btnCreateReminder_Click(object sender, RoutedEventArgs e)
        {
            ReminderWindow rw = new ReminderWindow(new CertificateReminderModel(((CompanyModel)CompanyGrid.SelectedItem).CompanyX));
            rw.ShowDialog();
            App.ApplicationContainer.PromptReminderWindow();
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this with no
        /// argument.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        private void searchByBtn_Click(object sender, RoutedEventArgs e)
        {
            if (searchByBtn.ContextMenu.DataContext == null)
            {
                searchByBtn.ContextMenu.SetBinding(FrameworkElement.DataContextProperty, new System.Windows.Data.Binding() { Source = searchByBtn.DataContext});
            }
                searchByBtn.ContextMenu.IsOpen = true;
        }
        /// <summary>
        /// Pipe-delimited field descriptor used in the locate query. It starts on company name, and
        /// SetSearchField changes it.
        /// </summary>
        private string crmSearchField = "Name|(string)|Company|***VIRTUAL_COMPANY_NAME";
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            SearchByWrapper wrapper = (sender as MenuItem).DataContext as SearchByWrapper;
            if (wrapper != null)
            {
                AddressModel.SelectedSearchByWrapper = wrapper;
                SetSearchField();
            }
        }
        private void SetSearchField()
        {
            if (AddressModel.SelectedSearchByWrapper.Description.Equals("Company Name"))
            {
                crmSearchField = "Name|(string)|Company|***VIRTUAL_COMPANY_NAME";
            }
            else if (AddressModel.SelectedSearchByWrapper.Description.Equals("Account Code"))
            {
                crmSearchField = "Customer Account Code|(string)|Company|CustomerAccountCode";
            }
        }
        public int GetFocusedAddressRowHandle()
        {
            if (AddressListControl != null)
            {
                return AddressListControl.GC_Addresses.View.FocusedRowHandle;
            }
            else if (AddressListWithEquipment != null)
            {
                return AddressListWithEquipment.Addresscontrol.GC_Addresses.View.FocusedRowHandle;
            }
            return -1;
        }

        public void SetFocusedAddress(int handle)
        {
            if (AddressListControl != null)
            {
                AddressListControl.GC_Addresses.View.FocusedRowHandle = handle;
            }
            else if (AddressListWithEquipment != null)
            {
                AddressListWithEquipment.Addresscontrol.GC_Addresses.View.FocusedRowHandle = handle;
            }
        }

        private void CompanyGridView_FocusedRowChanged(object sender, DevExpress.Xpf.Grid.FocusedRowChangedEventArgs e)
        {
            object newRow = e.NewRow;
            if (!ReferenceEquals(e.OldRow, newRow))
            {
                if (newRow is CompanyModel neww)
                {
                    AddressModel.SelectedCompany = neww;

                    neww.CompanyT.OnStateChange -= CompanyT_OnStateChange;
                    neww.CompanyT.OnStateChange += CompanyT_OnStateChange;

                    neww.CompanyT.OnLockError -= CompanyT_OnLockError;
                    neww.CompanyT.OnLockError += CompanyT_OnLockError;
                    neww.CompanyT.UseINotifyPropertyChanged = true;
                    SetPropertiesForBinding();
                }
            }
        }

        private void CompanyGridView_BeforeLayoutRefresh(object sender, DevExpress.Xpf.Core.CancelRoutedEventArgs e)
        {
            CompanyModel old = CompanyGrid.CurrentItem as CompanyModel;
            if (old != null)
            {
                MessageBoxResult? mboxr = CheckForUserSaveAndContinue(old.CompanyT);
                if (mboxr == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                }

                e.Handled = e.Cancel;
            }
        }

        private FoxyConfig CompanyGrid_OnRequestFoxyConfig()
        {
            return new FoxyConfig
            {
                Type = typeof(CompanyModel),
                Context = "AddressBook"
            };
        }
    }
}
