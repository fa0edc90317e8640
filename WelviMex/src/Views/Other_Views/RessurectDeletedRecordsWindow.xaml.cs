/*
 * Shows archived or deleted records of several kinds (companies, addresses, contacts, equipment,
 * test instruments, certificate lookups, distribution boards and circuits) and restores the one
 * selected in a grid. Each list is filled on first view of its tab and then kept until a per-kind
 * cached flag is reset. A restore undeletes the record with locking turned off, resets that flag
 * and re-queries the list, then raises OnItemResurrected so listeners can refresh. For boards and
 * circuits, selecting a row also turns its stored data into detail rows under read-only columns
 * built from an embedded XML property map. The window is its own DataContext, so the XAML binds
 * straight to these public collections.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Xml.Serialization;
using System.IO;
using DevExpress.Xpf.WindowsUI;
using DevExpress.Xpf.Grid;
using Garrora.Data;
using static NorvaRo.Controls.SystemWindows.AuxillaryItemManager;
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.CertificateCore;
using NorvaRo.Properties;
using System.Windows.Data;
using System.Windows.Controls;

namespace WelviMex.Views.Other_Views
{
    public partial class RessurectDeletedRecordsWindow : Garrora.ControlLibrary.Window.GarroraBaseWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Same signature as EventHandler; used only by OnItemResurrected.
        /// </summary>
        public delegate void OnItemResurrectedHandler(object sender, EventArgs e);
        /// <summary>
        /// Cache of detail maps for board and circuit records, matched with == in Load; this class
        /// adds entries and never removes them, so a record's parsed map is reused for the life of
        /// the window.
        /// </summary>
        public List<AuxDataMap> AuxDataMapper { get; set; } = new List<AuxDataMap>();
        /// <summary>
        /// These collections are created once in the constructor and then cleared and refilled in
        /// place by the Init methods, so grids bound to them keep the same instance.
        /// </summary>
        public ObservableCollection<TCompany> Companies { get; set; }
        public ObservableCollection<TAddress> Addresses { get; set; }
        public ObservableCollection<TContact> Contacts { get; set; }
        public ObservableCollection<TEquipment> Equipment { get; set; }
        public ObservableCollection<TTool> TestInstruments { get; set; }
        public ObservableCollection<TCertificateLookUp> TypesOfWiring { get; set; }
        public ObservableCollection<TCertificateLookUp> ProtectiveDevices { get; set; }
        public ObservableCollection<TCertificateLookUp> ReferenceMethods { get; set; }
        public ObservableCollection<TCertificateLookUp> Observations { get; set; }
        public ObservableCollection<TAuxiliaryData> Boards { get; set; }
        public ObservableCollection<TAuxiliaryData> Circuits { get; set; }
        /// <summary>
        /// Links each auxiliary data type to its description; Load takes LibType from here, so a
        /// type not listed gets a null LibType.
        /// </summary>
        public List<LibraryItemType> ItemTypes { get; set; }

        /// <summary>
        /// False means the next Init call clears and re-queries its list; true makes Init a no-op.
        /// Restore handlers set a flag back to false to force a reload.
        /// </summary>
        private bool _CompaniesCached = false;
        private bool _AddressesCached = false;
        private bool _ContactsCached = false;
        private bool _EquipmentCached = false;
        private bool _TestInstrumentsCached = false;
        private bool _TypesOfWiringCached = false;
        private bool _ProtectiveDevicesCached = false;
        private bool _ReferenceMethodsCached = false;
        private bool _ObservationsCached = false;
        private bool _BoardsCached = false;
        private bool _CircuitsCached = false;

        /// <summary>
        /// Replaced on every Load call and shared by the board and circuit detail grids, so it
        /// holds whichever was loaded last; the grids get it through ItemsSource, not through
        /// change notification.
        /// </summary>
        public ObservableCollection<object> BoundData { get; set; }

        private TAuxiliaryData _SelectedBoard;
        public TAuxiliaryData SelectedBoard
        {
            get { return _SelectedBoard; }
            // A non-null value fills the board detail grid. Null leaves the grid as it was, so
            // callers that clear the selection must also clear the grid themselves, as
            // btnResurrectBoard_Click does.
            set
            {
                _SelectedBoard = value;
                if (value != null)
                {
                    Load(value, GC_BoardDetails);
                }
                OnPropertyChanged("SelectedBoard");
            }
        }

        private TAuxiliaryData _SelectedCircuit;
        public TAuxiliaryData SelectedCircuit
        {
            get { return _SelectedCircuit; }
            // Works like SelectedBoard but raises no PropertyChanged notification.
            set
            {
                _SelectedCircuit = value;
                if (value != null)
                {
                    Load(value, GC_CircuitDetails);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised once per successful restore, after the record is undeleted; never raised when no
        /// row of the right type is selected.
        /// </summary>
        public event OnItemResurrectedHandler OnItemResurrected;
        #region Constructor

        public RessurectDeletedRecordsWindow()
        {
            InitializeComponent();

            Companies = new ObservableCollection<TCompany>();
            Equipment = new ObservableCollection<TEquipment>();
            Addresses = new ObservableCollection<TAddress>();
            Contacts = new ObservableCollection<TContact>();
            TestInstruments = new ObservableCollection<TTool>();
            TypesOfWiring = new ObservableCollection<TCertificateLookUp>();
            ProtectiveDevices = new ObservableCollection<TCertificateLookUp>();
            ReferenceMethods = new ObservableCollection<TCertificateLookUp>();
            Observations = new ObservableCollection<TCertificateLookUp>();
            Boards = new ObservableCollection<TAuxiliaryData>();
            Circuits = new ObservableCollection<TAuxiliaryData>();

            // Exactly two entries, one for boards and one for circuits; these are the only types
            // BuildColumns has column maps for.
            ItemTypes = new List<LibraryItemType>()
            {
                new LibraryItemType() {Description = "Distribution Boards", Type = TAuxiliaryData.eAuxiliaryDataType.DBBoard, BindingProperty = "DistributionBoards"},
                new LibraryItemType() {Description = "Circuits", Type = TAuxiliaryData.eAuxiliaryDataType.Circuit, BindingProperty = "CircuitDetails"}
            };

            // Self as DataContext lets XAML bind to the collection properties by name.
            this.DataContext = this;

            this.CertToolsTab.Visibility = Visibility.Visible;
            this.LibraryItemsTab.Visibility = Visibility.Visible;
        }
        #endregion
        #region Tab Init Functions

        /// <summary>
        /// Lazy fill: only the first call, or the first after the flag is reset, queries storage.
        /// Clearing before adding keeps a reload from doubling the rows.
        /// </summary>
        private void InitCompanies()
        {
            if (!_CompaniesCached)
            {
                Companies.Clear();
                foreach (TCompany item in TCompany.GetArchivedAndDeleted())
                {
                    Companies.Add(item);
                }
                _CompaniesCached = true;
            }
        }
        private void InitEquipment()
        {
            if (!_EquipmentCached)
            {
                Equipment.Clear();
                foreach (TEquipment item in TEquipment.GetArchivedAndDeleted())
                {
                    Equipment.Add(item);
                }
                _EquipmentCached = true;
            }
        }
        private void InitAddresses()
        {
            if (!_AddressesCached)
            {
                Addresses.Clear();
                foreach (TAddress item in TAddress.GetArchivedAndDeleted())
                {
                    Addresses.Add(item);
                }
                _AddressesCached = true;
            }
        }
        private void InitContacts()
        {
            if (!_ContactsCached)
            {
                Contacts.Clear();
                foreach (TContact item in TContact.GetArchivedAndDeleted())
                {
                    Contacts.Add(item);
                }
                _ContactsCached = true;
            }
        }
        private void InitTestInstruments()
        {
            if (!_TestInstrumentsCached)
            {
                TestInstruments.Clear();
                foreach (TTool item in TTool.GetArchivedAndDeleted())
                {
                    TestInstruments.Add(item);
                }
                _TestInstrumentsCached = true;
            }
        }
        private void InitTypesOfWiring()
        {
            if (!_TypesOfWiringCached)
            {
                TypesOfWiring.Clear();
                // Wiring types, protective devices, reference methods and observations share one
                // TCertificateLookUp type and are split only by the eCertificateLookUpType passed
                // here.
                foreach (TCertificateLookUp item in TCertificateLookUp.GetArchivedAndDeleted(eCertificateLookUpType.TypesOfWiring))
                {
                    TypesOfWiring.Add(item);
                }
                _TypesOfWiringCached = true;
            }
        }
        private void InitProtectiveDevices()
        {
            if (!_ProtectiveDevicesCached)
            {
                ProtectiveDevices.Clear();
                foreach (TCertificateLookUp item in TCertificateLookUp.GetArchivedAndDeleted(eCertificateLookUpType.ProtectiveDevice))
                {
                    ProtectiveDevices.Add(item);
                }
                _ProtectiveDevicesCached = true;
            }
        }
        private void InitRefMethods()
        {
            if (!_ReferenceMethodsCached)
            {
                ReferenceMethods.Clear();
                foreach (TCertificateLookUp item in TCertificateLookUp.GetArchivedAndDeleted(eCertificateLookUpType.ReferenceMethods))
                {
                    ReferenceMethods.Add(item);
                }
                _ReferenceMethodsCached = true;
            }
        }
        private void InitObservations()
        {
            if (!_ObservationsCached)
            {
                Observations.Clear();
                foreach (TCertificateLookUp item in TCertificateLookUp.GetArchivedAndDeleted(eCertificateLookUpType.Observations))
                {
                    Observations.Add(item);
                }
                _ObservationsCached = true;
            }
        }
        private void InitBoards()
        {
            if (!_BoardsCached)
            {
                Boards.Clear();
                foreach (TAuxiliaryData item in TAuxiliaryData.GetArchivedAndDeleted(TAuxiliaryData.eAuxiliaryDataType.DBBoard))
                {
                    Boards.Add(item);
                }
                _BoardsCached = true;
            }
        }
        private void InitCircuits()
        {
            if (!_CircuitsCached)
            {
                Circuits.Clear();
                foreach (TAuxiliaryData item in TAuxiliaryData.GetArchivedAndDeleted(TAuxiliaryData.eAuxiliaryDataType.Circuit))
                {
                    Circuits.Add(item);
                }
                _CircuitsCached = true;
            }
        }
        #endregion
        #region Ressurect buttons

        /// <summary>
        /// Undeletes, then reloads to pick up stored values before repairing the company. Each
        /// repair is saved with its own Update, so an anonymised company with no addresses is
        /// written twice: once after the default address is added and once after anonymisation is
        /// cleared.
        /// </summary>
        private void btnResurrectCompany_Click(object sender, RoutedEventArgs e)
        {
            TCompany item = GC_Companies.SelectedItem as TCompany;
            if (item != null)
            {
                // Set before any write, so Undelete, Reload and the Update calls below all run
                // with this object's locking off.
                item.UseLockingForThisObject = false;
                item.Undelete();
                item.Reload();
                if (item.Addresses.Count == 0)
                {
                    item.CreateDefaultAddress();
                    item.Update();
                }
                if (item.Anonymised == true)
                {
                    item.Anonymised = false;
                    item.AnonymisedDate = null;
                    item.Update();
                }
                // Resetting the flag before InitCompanies forces the list to be queried again
                // instead of showing the cached rows.
                _CompaniesCached = false;
                InitCompanies();
                OnItemResurrected?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A restored address comes back as neither main nor invoice address. Its contact links,
        /// found by the address's Grouping, are then undeleted one by one with locking off.
        /// </summary>
        private void btnResurrectAddress_Click(object sender, RoutedEventArgs e)
        {
            TAddress item = GC_Addresses.SelectedItem as TAddress;
            if (item != null)
            {
                item.UseLockingForThisObject = false;
                item.Undelete();
                item.Reload();
                item.MainAddress = false;
                item.InvoiceAddress = false;
                item.Update();

                foreach (TContactLink link in TContactLink.GetListForAddress(item.Grouping, true))
                {
                    // Each link is handled through its TBase reference, which exposes the locking
                    // flag and Undelete.
                    TBase contactLink = link;
                    contactLink.UseLockingForThisObject = false;
                    contactLink.Undelete();
                }
                _AddressesCached = false;
                InitAddresses();
                OnItemResurrected?.Invoke(this, EventArgs.Empty);
            }


        }

        /// <summary>
        /// A contact is restored only if some contact link points to it; if none does, an error box
        /// is shown and nothing is changed. A link that is itself archived or deleted is restored
        /// before the contact.
        /// </summary>
        private void btnResurrectContact_Click(object sender, RoutedEventArgs e)
        {
            object selectedItem = GC_Contacts.SelectedItem;
            TContact item = selectedItem as TContact;
            if (item != null)
            {
                // Loads every link and keeps the first whose ContactID matches, so if a contact
                // has several links only that first one is checked and restored.
                TContactLink parentLink = TContactLink.GetALL().Find(x => x.ContactID == item.ID);
                if (parentLink == null)
                {
                    WinUIMessageBox.Show("Unable to recover this contact because it is not linked to a known company!", "Recovery Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                if (parentLink.ArchivedOrDeleted)
                {
                    parentLink.UseLockingForThisObject = false;
                    parentLink.Undelete();
                }
                item.UseLockingForThisObject = false;
                item.Undelete();
                // Unlike the company path, Reload runs only for anonymised contacts, just before
                // the anonymisation fields are cleared and saved.
                if (item.Anonymised)
                {
                    item.Reload();
                    item.Anonymised = false;
                    item.AnonymisedDate = null;
                    item.Update();
                }
                _ContactsCached = false;
                InitContacts();
                OnItemResurrected?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The list is refreshed even when nothing was selected and RessurectItem did nothing.
        /// </summary>
        private void btnResurrectEquipment_Click(object sender, RoutedEventArgs e)
        {
            RessurectItem<TEquipment>(GC_Equipment);
            _EquipmentCached = false;
            InitEquipment();
        }

        private void btnResurrectWiring_Click(object sender, RoutedEventArgs e)
        {
            RessurectItem<TCertificateLookUp>(GC_TypesOfWiring);
            _TypesOfWiringCached = false;
            InitTypesOfWiring();
        }

        private void btnResurrectRefMethods_Click(object sender, RoutedEventArgs e)
        {
            RessurectItem<TCertificateLookUp>(GC_RefMethods);
            _ReferenceMethodsCached = false;
            InitRefMethods();
        }

        private void btnTestInstruments_Click(object sender, RoutedEventArgs e)
        {
            RessurectItem<TTool>(GC_TestInstruments);
            _TestInstrumentsCached = false;
            InitTestInstruments();
        }

        private void btnResurrectProtectiveDevices_Click(object sender, RoutedEventArgs e)
        {
            RessurectItem<TCertificateLookUp>(GC_ProtectiveDevices);
            _ProtectiveDevicesCached = false;
            InitProtectiveDevices();
        }

        private void btnResurrectObservations_Click(object sender, RoutedEventArgs e)
        {
            RessurectItem<TCertificateLookUp>(GC_Observation);
            _ObservationsCached = false;
            InitObservations();
        }

        /// <summary>
        /// After the refresh, the first board is selected, and the SelectedBoard setter loads its
        /// details. With an empty list the setter loads nothing, so the detail grid's columns and
        /// source are cleared here by hand.
        /// </summary>
        private void btnResurrectBoard_Click(object sender, RoutedEventArgs e)
        {
            RessurectItem<TAuxiliaryData>(GC_Boards);
            _BoardsCached = false;
            InitBoards();
            // Select the first board and load the first detail into the bottom grid..
            if (Boards.Count > 0)
            {
                SelectedBoard = Boards[0];
            }
            else
            {
                SelectedBoard = null;
                GC_BoardDetails.Columns.Clear();
                GC_BoardDetails.ItemsSource = null;
            }
        }

        /// <summary>
        /// Same pattern as btnResurrectBoard_Click, applied to the circuit list and its detail
        /// grid.
        /// </summary>
        private void btnResurrectCircuit_Click(object sender, RoutedEventArgs e)
        {
            RessurectItem<TAuxiliaryData>(GC_Circuits);
            _CircuitsCached = false;
            InitCircuits();

            // Select the first circuit and load the first detail into the bottom grid..
            if (Circuits.Count > 0)
            {
                SelectedCircuit = Circuits[0];
            }
            else
            {
                SelectedCircuit = null;
                GC_CircuitDetails.Columns.Clear();
                GC_CircuitDetails.ItemsSource = null;
            }
        }

        /// <summary>
        /// Shared restore for kinds that need no extra repair. A missing selection, or one that is
        /// not a T, leaves data unchanged and raises no event.
        /// </summary>
        public void RessurectItem<T>(GridControl gridControl) where T : Garrora.Data.TBase
        {
            T item = gridControl.SelectedItem as T;
            if (item != null)
            {
                item.UseLockingForThisObject = false;
                item.Undelete();
                OnItemResurrected?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion
        #region Load new window

        /// <summary>
        /// Fills a detail grid from one auxiliary record: rebuild the columns, find or create its
        /// cached map, load the map once, then bind a copy of its rows. Null arguments return at
        /// once.
        /// </summary>
        private void Load(TAuxiliaryData auxData, GridControl gridControl)
        {
            if (gridControl == null || auxData == null) return;
            try
            {
                // The finally block turns the loading panel off again even if column building or
                // parsing throws.
                gridControl.ShowLoadingPanel = true;

                // Columns are rebuilt on every call, since the same grid can be reused for a
                // different record.
                BuildColumns(auxData.DataType, gridControl);

                AuxDataMap item = AuxDataMapper.Find(o => o.AuxData == auxData);
                if (item == null)
                {
                    // The map is parsed from the record's stored Data and paired with the
                    // ItemTypes entry for its type; it is created only on the first Load for that
                    // record.
                    AuxDataMap newItem = new AuxDataMap
                    {
                        AuxData = auxData,
                        LibType = ItemTypes.Find(o => o.Type == auxData.DataType),
                        Map = Garrora.CertificateBuilder.Core.CertificateCore.PropertyMap.DeserializePropertyMap(auxData.Data)
                    };
                    AuxDataMapper.Add(newItem);
                    item = newItem;
                }

                // HasLoaded makes Load run once per cached map; later selections of the same
                // record reuse its rows.
                if (item != null && !item.HasLoaded) item.Load();
                // With no rows the grid gets a null source and shows nothing, rather than keeping
                // the previous record's rows.
                if (item.MapRows != null)
                {
                    // The rows are wrapped in a new collection, so BoundData is a separate list
                    // from MapRows.
                    ObservableCollection<object> observable = new ObservableCollection<object>(item.MapRows);
                    BoundData = observable;
                    gridControl.ItemsSource = BoundData;
                }
                else
                {
                    gridControl.ItemsSource = null;
                }
            }
            finally
            {
                gridControl.ShowLoadingPanel = false;
            }
        }

        /// <summary>
        /// Picks the embedded XML map for the data type and adds one column per Copyable property,
        /// bound by property name. Any other type returns before the columns are cleared, so the
        /// grid keeps its old columns. The bindings are TwoWay, but editing is turned off on each
        /// column.
        /// </summary>
        private void BuildColumns(TAuxiliaryData.eAuxiliaryDataType type, GridControl gridControl)
        {
            CertificateType container = null;

            switch (type)
            {
                case TAuxiliaryData.eAuxiliaryDataType.DBBoard:
                    container = GetTypeFromXMLString(NorvaRo.Properties.Resources.DBBoardMap);
                    break;
                case TAuxiliaryData.eAuxiliaryDataType.Circuit:
                    container = GetTypeFromXMLString(NorvaRo.Properties.Resources.CircuitDetailsMap);
                    break;
                default:
                    return;
            }

            gridControl.Columns.Clear();

            foreach (CertificateProperty prop in container.TypeProperties)
            {
                if (prop.Copyable)
                {
                    string name = GetColumnHeader(prop.PropertyName);
                    gridControl.Columns.Add(new GridColumn()
                    {
                        Header = name,
                        Binding = new Binding(prop.PropertyName) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged },
                        Visible = true,
                        AllowEditing = DevExpress.Utils.DefaultBoolean.False
                    });
                }
            }
        }

        /// <summary>
        /// Deserializes the byte array with XmlSerializer; the as cast gives null if the result is
        /// not a CertificateType.
        /// </summary>
        private static CertificateType GetTypeFromXMLString(byte[] xml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(CertificateType));
            using (MemoryStream stream = new MemoryStream(xml))
            {
                return serializer.Deserialize(stream) as CertificateType;
            }
        }

        /// <summary>
        /// Splits a PascalCase name into words for a header, adding a space before every uppercase
        /// letter after the first. For example "MaxZs" becomes "Max Zs" and "IRTest" becomes "I R
        /// Test", while a name with no lowercase letter, such as "RCD", is returned unchanged. An
        /// empty string is returned as it is.
        /// </summary>
        private string GetColumnHeader(string input)
        {
            bool hasLowercase = false;
            string strInput = input;

            // The first pass only checks whether any lowercase letter exists; all-caps names skip
            // splitting so they are not broken into single letters.
            for (int i = 0; i < strInput.Length; i++)
            {
                if (char.IsLower(strInput[i]))
                {
                    hasLowercase = true;
                    break;
                }
            }

            if (hasLowercase)
            {
                StringBuilder buffer = new StringBuilder();
                for (int i = 0; i < input.Length; i++)
                {
                    if (i > 0 && char.IsUpper(input[i]))
                    {
                        buffer.Append(" ");
                    }
                    buffer.Append(input[i]);
                }

                return buffer.ToString();
            }
            else
            {
                return input;
            }
        }

        #endregion

        /// <summary>
        /// Closes the window without any further action.
        /// </summary>
        private void SecondaryButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// CallerMemberName fills the name when the caller omits it; the SelectedBoard setter
        /// passes its name explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #region Item Selections

        /// <summary>
        /// Each restore button is enabled only while its grid has a selected row.
        /// </summary>
        private void GC_Companies_SelectedItemChanged(object sender, DevExpress.Xpf.Grid.SelectedItemChangedEventArgs e)
        {
            btnResurrectCompany.IsEnabled = GC_Companies.SelectedItem != null;
        }

        private void GC_Equipment_SelectedItemChanged(object sender, DevExpress.Xpf.Grid.SelectedItemChangedEventArgs e)
        {
            btnResurrectEquipment.IsEnabled = GC_Equipment.SelectedItem != null;
        }

        private void GC_Addresses_SelectedItemChanged(object sender, DevExpress.Xpf.Grid.SelectedItemChangedEventArgs e)
        {
            btnResurrectAddress.IsEnabled = GC_Addresses.SelectedItem != null;
        }

        private void GC_Contacts_SelectedItemChanged(object sender, DevExpress.Xpf.Grid.SelectedItemChangedEventArgs e)
        {
            btnResurrectContact.IsEnabled = GC_Contacts.SelectedItem != null;
        }

        private void GC_TypesOfWiring_SelectedItemChanged(object sender, DevExpress.Xpf.Grid.SelectedItemChangedEventArgs e)
        {
            btnResurrectWiring.IsEnabled = GC_TypesOfWiring.SelectedItem != null;
        }

        private void GC_TestInstruments_SelectedItemChanged(object sender, DevExpress.Xpf.Grid.SelectedItemChangedEventArgs e)
        {
            btnResurrectTestInstruments.IsEnabled = GC_TestInstruments.SelectedItem != null;
        }

        private void GC_ProtectiveDevices_SelectedItemChanged(object sender, DevExpress.Xpf.Grid.SelectedItemChangedEventArgs e)
        {
            btnResurrectProtectiveDevices.IsEnabled = GC_ProtectiveDevices.SelectedItem != null;
        }

        private void GC_RefMethods_SelectedItemChanged(object sender, DevExpress.Xpf.Grid.SelectedItemChangedEventArgs e)
        {
            btnResurrectRefMethods.IsEnabled = GC_RefMethods.SelectedItem != null;
        }

        private void GC_Observation_SelectedItemChanged(object sender, DevExpress.Xpf.Grid.SelectedItemChangedEventArgs e)
        {
            btnResurrectObservations.IsEnabled = GC_Observation.SelectedItem != null;
        }

        private void GC_Boards_SelectedItemChanged(object sender, DevExpress.Xpf.Grid.SelectedItemChangedEventArgs e)
        {
            btnResurrectBoard.IsEnabled = GC_Boards.SelectedItem != null;
        }

        private void GC_Circuits_SelectedItemChanged(object sender, DevExpress.Xpf.Grid.SelectedItemChangedEventArgs e)
        {
            btnResurrectCircuit.IsEnabled = GC_Circuits.SelectedItem != null;
        }
        #endregion

        /// <summary>
        /// SelectionChanged is a routed event, so it can also arrive from nested selectors;
        /// checking SelectedItem and the cached flags makes repeated calls harmless. Only the tab
        /// being shown is loaded.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mainTabControl.SelectedItem == tabCustomers)
            {
                InitCompanies();
            }
            else if (mainTabControl.SelectedItem == tabEquipment)
            {
                InitEquipment();
            }
            else if (mainTabControl.SelectedItem == tabAddresses)
            {
                InitAddresses();
            }
            else if (mainTabControl.SelectedItem == tabContacts)
            {
                InitContacts();
            }
        }

        /// <summary>
        /// Lazy loading for the certificate-tool tabs, by the same rule as the main tab control.
        /// </summary>
        private void tabControlCertTools_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tabControlCertTools.SelectedItem == tabTypeOfWiring)
            {
                InitTypesOfWiring();
            }
            else if (tabControlCertTools.SelectedItem == tabTestInstruments)
            {
                InitTestInstruments();
            }
            else if (tabControlCertTools.SelectedItem == tabProtectiveDevices)
            {
                InitProtectiveDevices();
            }
            else if (tabControlCertTools.SelectedItem == tabRefMethods)
            {
                InitRefMethods();
            }
            else if (tabControlCertTools.SelectedItem == tabObservations)
            {
                InitObservations();
            }
        }

        /// <summary>
        /// Lazy loading for the board and circuit tabs. Selecting a row afterwards fills the
        /// matching detail grid through the SelectedBoard or SelectedCircuit setter.
        /// </summary>
        private void tabControlIibraryItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tabControlLibraryItems.SelectedItem == tabDistBoards)
            {
                InitBoards();
            }
            else if (tabControlLibraryItems.SelectedItem == tabCircuits)
            {
                InitCircuits();
            }
        }
    }
}
