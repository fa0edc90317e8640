/*
 * Lets the user browse and edit library lists of distribution boards, circuits and observations,
 * each stored as a TAuxiliaryData record whose Data holds a serialized PropertyMap. LoadAll
 * fetches the records into AuxData. Selecting one through SelectedAuxData calls Load, which builds
 * grid columns from an embedded XML certificate type. Load then finds or creates the record's
 * AuxDataMap, which deserializes the map and exposes the rows held under the property named by the
 * record's LibraryItemType. Row edits lock the record and mark its map dirty, and those flags roll
 * up into SaveRequired. Save serializes each map back into its record, Cancel reverts it, and
 * closing the window prompts to do one or the other when any opened record is still in Edit state.
 */
using Garrora;
using Garrora.Data;
using Core.Exceptions;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Serialization;

namespace NorvaRo.Controls.SystemWindows
{
    public partial class AuxillaryItemManager : global::Garrora.ControlLibrary.Window.GarroraBaseWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Records shown for selection; filled once by LoadAll and shrunk by btnDelete_Click.
        /// </summary>
        public ObservableCollection<TAuxiliaryData> AuxData { get; set; }
        /// <summary>
        /// Copy of the selected map's rows given to GC_Aux, rebuilt on every Load, so a row removal
        /// must be applied both here and to MapRows.
        /// </summary>
        public ObservableCollection<object> BoundData { get; set; }
        public enum eMode
        {
            Selection,
            Edit
        }
        public eMode Mode { get; set; }

        TAuxiliaryData _SelectedAuxData = null;
        /// <summary>
        /// The setter always reruns Load, even for the same value; null clears the grid's columns
        /// and source.
        /// </summary>
        public TAuxiliaryData SelectedAuxData
        {
            get
            {
                return _SelectedAuxData;
            }
            set
            {
                _SelectedAuxData = value;
                Load(value);
            }
        }
        bool _needSave = false;
        /// <summary>
        /// One entry per record opened in this window, matched by reference on AuxData; entries
        /// survive selection changes, so unsaved edits to one list remain when another is selected.
        /// </summary>
        public List<AuxDataMap> AuxDataMapper { get; set; } = new List<AuxDataMap>();
        /// <summary>
        /// Wraps one record with its deserialized PropertyMap and the editable rows taken from it;
        /// IsDirty changes are raised so the window can recompute SaveRequired.
        /// </summary>
        public class AuxDataMap : INotifyPropertyChanged
        {
            public bool IsDirty
            {
                get { return dirty; }
                set 
                {
                    dirty = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDirty)));
                }
            }
            private bool dirty;
            /// <summary>
            /// False until Load runs; Cancel clears it so the next Load rebuilds the rows from the
            /// reverted map.
            /// </summary>
            public bool HasLoaded = false;

            public enum eMode
            {
                Map,
                Data
            }

            /// <summary>
            /// Map applies to the three list types whose Data is a serialized PropertyMap; Data
            /// applies to any other type, where Save only calls Update.
            /// </summary>
            public eMode OperatingMode { get; set; }

            public TAuxiliaryData AuxData { get; set; }
            public Garrora.CertificateBuilder.Core.CertificateCore.PropertyMap Map { get; set; }

            public LibraryItemType LibType { get; set; }

            private BindingList<Garrora.CertificateBuilder.Core.CertificateCore.GarroraListRow> _Rows = null;
            public BindingList<Garrora.CertificateBuilder.Core.CertificateCore.GarroraListRow> MapRows { get; set; }
            /// <summary>
            /// AuxData, Map and LibType must already be set. For example, a Circuit record has
            /// LibType.BindingProperty "CircuitDetails", and GetFromPM fills MapRows from that
            /// property of Map.
            /// </summary>
            public void Load()
            {
                if (AuxData.DataType == TAuxiliaryData.eAuxiliaryDataType.Circuit || AuxData.DataType == TAuxiliaryData.eAuxiliaryDataType.Observation || AuxData.DataType == TAuxiliaryData.eAuxiliaryDataType.DBBoard)
                {
                    GetFromPM(Map, LibType);
                    OperatingMode = eMode.Map;
                }
                else
                {
                    OperatingMode = eMode.Data;
                }
                HasLoaded = true;
            }
            /// <summary>
            /// Writes only records in Edit state; in Map mode a GarroraLockException is reported
            /// through LockMessage, and IsDirty is then left as it was.
            /// </summary>
            public void Save()
            {
                if (OperatingMode == eMode.Map)
                {
                    if (AuxData.State == eState.Edit)
                    {
                        try
                        {
                            AuxData.Data = Garrora.CertificateBuilder.Core.CertificateCore.PropertyMap.SerializeMap(Map);
                            AuxData.Update();
                            IsDirty = false;
                        }
                        catch (GarroraLockException e)
                        {
                            Garrora.Utils.LockMessage(AuxData, new TLockErrorArgs(e));
                        }
                    }
                }
                else
                {
                    if (AuxData.State == eState.Edit)
                    {
                        AuxData.Update();
                    }
                }
            }
            /// <summary>
            /// Reverts only records in Edit state and deserializes Map again from the record's
            /// Data; MapRows keeps its old rows until Load runs again.
            /// </summary>
            public void Cancel()
            {
                if (AuxData != null)
                {
                    if (AuxData.State == eState.Edit)
                    {
                        AuxData.Cancel();
                        HasLoaded = false;
                        IsDirty = false;
                        Map = Garrora.CertificateBuilder.Core.CertificateCore.PropertyMap.DeserializePropertyMap(AuxData.Data);
                    }
                }
            }
            /// <summary>
            /// Locks the record first; if the lock fails or the row is not in MapRows, it returns
            /// false and changes nothing, and callers update the grid only on true.
            /// </summary>
            public bool RemoveRow(Garrora.CertificateBuilder.Core.CertificateCore.GarroraListRow row)
            {
                if (AuxData.Lock())
                {
                    if (MapRows != null && MapRows.Contains(row))
                    {
                        var result = MapRows.Remove(row);
                        if (result)
                            IsDirty = true;
                        return result;
                    }
                }
                return false;
            }
            /// <summary>
            /// Looks up the property named by BindingProperty and uses its value only when it is a
            /// List of GarroraListRow; a missing property or any other value leaves MapRows
            /// unchanged. A BindingList built on a list wraps it rather than copying it, so
            /// removals reach the list taken from the map.
            /// </summary>
            private void GetFromPM(Garrora.CertificateBuilder.Core.CertificateCore.PropertyMap libMap, LibraryItemType type)
            {
                var prop = type.BindingProperty;
                var cp = libMap.FindProperty(prop);

                // Stays null for a type outside the three cases, in which case row verification
                // below is skipped.
                var certType = (Garrora.CertificateBuilder.Core.CertificateCore.CertificateType)null;
                switch (type.Type)
                {
                    case TAuxiliaryData.eAuxiliaryDataType.DBBoard:
                        certType = GetTypeFromXMLString(NorvaRo.Properties.Resources.DBBoardMap);
                        break;
                    case TAuxiliaryData.eAuxiliaryDataType.Circuit:
                        certType = GetTypeFromXMLString(NorvaRo.Properties.Resources.CircuitDetailsMap);
                        break;
                    case TAuxiliaryData.eAuxiliaryDataType.Observation:
                        certType = GetTypeFromXMLString(NorvaRo.Properties.Resources.ObservationTypesMap);
                        break;
                }

                if (cp != null)
                {
                    var values = cp.getValue() as List<Garrora.CertificateBuilder.Core.CertificateCore.GarroraListRow>;
                    if (values != null)
                    {
                        MapRows = new BindingList<Garrora.CertificateBuilder.Core.CertificateCore.GarroraListRow>(values);
                        foreach (var row in MapRows)
                        {
                            if (certType != null)
                                row.VerifyRowProperties(certType);
                            // Subscribes each row so that its first edit locks the record and
                            // marks this map dirty.
                            row.PropertyChanged += Row_PropertyChanged;
                            row.setPropertyChangedHnalderForRow();
                        }
                    }
                }
            }
            /// <summary>
            /// Any change marks the map dirty; when the sender is a row, the record is locked
            /// before the flag is set.
            /// </summary>
            private void Row_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (sender is Garrora.CertificateBuilder.Core.CertificateCore.GarroraListRow)
                {
                    if (AuxData != null)
                        AuxData.Lock();
                }
                IsDirty = true;
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }
        
        /// <summary>
        /// Pairs a data type with display text and with the name of the PropertyMap property that
        /// holds its rows.
        /// </summary>
        public class LibraryItemType
        {
            public TAuxiliaryData.eAuxiliaryDataType Type { get; set; }
            public string Description { get; set; }

            public string BindingProperty { get; set; }
        }

        public List<LibraryItemType> ItemTypes { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public Garrora.CertificateBuilder.Core.CertificateCore.PropertyMap CurrentPropertyMap { get; set; }

        /// <summary>
        /// Raises PropertyChanged so bound UI follows; it is set only from AuxMap_PropertyChanged.
        /// </summary>
        public bool SaveRequired
        {
            get
            {
                return _needSave;
            }
            set
            {
                _needSave = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SaveRequired)));
            }
        }

        /// <summary>
        /// ItemTypes must exist before any Load, because Load looks up each record's LibType there;
        /// DataContext is set last so bindings see the loaded AuxData.
        /// </summary>
        public AuxillaryItemManager()
        {
            this.InitializeComponent();
            ItemTypes = new List<LibraryItemType>()
            {
                new LibraryItemType()
                {
                    Description="Distribution Boards",
                    Type = TAuxiliaryData.eAuxiliaryDataType.DBBoard,
                    BindingProperty="DistributionBoards"
                },
                new LibraryItemType()
                {
                    Description="Circuits",
                    Type = TAuxiliaryData.eAuxiliaryDataType.Circuit,
                    BindingProperty="CircuitDetails"
                },
                new LibraryItemType()
                {
                    Description="Observations",
                    Type = TAuxiliaryData.eAuxiliaryDataType.Observation,
                    BindingProperty="Observations"
                }
            };
            LoadAll();
            DataContext = this;
        }

        public object Result { get; set; }

        /// <summary>
        /// Decides by record State rather than IsDirty and looks only at records opened in this
        /// window; Yes saves every map, and No cancels every map.
        /// </summary>
        private void CheckSave() 
        {
            var result = AuxDataMapper.FindAll(o => o.AuxData.State == eState.Edit);
            if (result.Count > 0)
            {
                // ask to save
                if (MessageBox.Show("You have unsaved changes in this list, would you like to save them?", "Save Changes", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Save();
                }
                else
                {
                    Cancel();
                }
            }
        }
        private void Cancel() 
        {
            foreach (var map in AuxDataMapper)
            {
                map.Cancel();
            }
        }
        /// <summary>
        /// Runs over every opened map, not just the selected one; each map skips records that are
        /// not in Edit state.
        /// </summary>
        private void Save() 
        {
            foreach (var map in AuxDataMapper)
            {
                map.Save();
            }
        }
        private void LoadAll() 
        {
            // get all items
            AuxData =new ObservableCollection<TAuxiliaryData>(TAuxiliaryData.GetList(new TAuxiliaryData.eAuxiliaryDataType[]
            {
                TAuxiliaryData.eAuxiliaryDataType.DBBoard,
                TAuxiliaryData.eAuxiliaryDataType.Circuit,
                TAuxiliaryData.eAuxiliaryDataType.Observation
            }));
        }
        /// <summary>
        /// Columns are built before rows are bound so the grid has a column for each row property.
        /// The loading panel is switched off in finally, even if deserialization throws.
        /// </summary>
        private void Load(TAuxiliaryData auxData) 
        {
            if (auxData == null)
            {
                GC_Aux.Columns.Clear();
                GC_Aux.ItemsSource = null;
            }
            else
            {
                try
                {
                    GC_Aux.ShowLoadingPanel = true;
                    BuildColumns(auxData.DataType);

                    // get the data.
                    var map = AuxDataMapper.Find(o => o.AuxData == auxData);
                    if (map == null)
                    {
                        var newMap = new AuxDataMap()
                        {
                            AuxData = auxData,
                            LibType = ItemTypes.Find(o => o.Type == auxData.DataType),
                            Map = Garrora.CertificateBuilder.Core.CertificateCore.PropertyMap.DeserializePropertyMap(auxData.Data)
                        };
                        AuxDataMapper.Add(newMap);
                        // Any IsDirty change on this entry recomputes SaveRequired across all
                        // entries.
                        newMap.PropertyChanged += AuxMap_PropertyChanged;
                        map = newMap;
                    }
                    if (map != null)
                    {
                        if (!map.HasLoaded)
                            map.Load();
                    }
                    if (map.MapRows != null)
                    {
                        // A new collection copies MapRows' items, so removing from the grid alone
                        // would not reach MapRows.
                        BoundData = new ObservableCollection<object>(map.MapRows);
                        GC_Aux.ItemsSource = BoundData;
                    }
                    else
                    {
                        GC_Aux.ItemsSource = null;
                    }
                    

                }
                finally
                {
                    GC_Aux.ShowLoadingPanel = false;
                }
            }
        }
        /// <summary>
        /// Recomputes over all maps, so SaveRequired stays true while any opened list is dirty.
        /// </summary>
        private void AuxMap_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var result = AuxDataMapper.FindAll(o => o.IsDirty);
            SaveRequired = result.Count > 0;
        }
        /// <summary>
        /// Deserializes an embedded resource with XmlSerializer; the as-cast yields null if the
        /// root is another type.
        /// </summary>
        private static Garrora.CertificateBuilder.Core.CertificateCore.CertificateType GetTypeFromXMLString(byte[] xml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Garrora.CertificateBuilder.Core.CertificateCore.CertificateType));
            using (MemoryStream sr = new MemoryStream(xml))
            {
                return (serializer.Deserialize(sr) as Garrora.CertificateBuilder.Core.CertificateCore.CertificateType);
            }
        }
        /// <summary>
        /// Splits camel case for headers: "CircuitDescription" becomes "Circuit Description". A
        /// name with no lowercase letter, such as "RCD", is returned unchanged rather than becoming
        /// "R C D". An empty string is returned as is.
        /// </summary>
        private string GetColumnHeader(string input)
        {
            bool hasLower = false;
            foreach (var c in input)
            {
                if (Char.IsLower(c))
                {
                    hasLower = true;
                    break;
                }
            }
            if (hasLower)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < input.Length; i++)
                {
                    if (i > 0 && char.IsUpper(input[i]))
                    {
                        sb.Append(" ");
                    }
                    sb.Append(input[i]);
                }
                return sb.ToString();
            }
            return input;
        }
        /// <summary>
        /// For the three list types, columns come from the Copyable properties of the type's
        /// certificate definition, bound two-way by property name. Any other type gets fixed
        /// Description, Short Code and read-only Date Added columns bound to TAuxiliaryData
        /// members.
        /// </summary>
        private void BuildColumns(TAuxiliaryData.eAuxiliaryDataType type) 
        {
            Garrora.CertificateBuilder.Core.CertificateCore.CertificateType certType = null;
            bool IsDB = false;
            switch (type)
            {
                case TAuxiliaryData.eAuxiliaryDataType.DBBoard:
                    certType = GetTypeFromXMLString(NorvaRo.Properties.Resources.DBBoardMap);
                    break;
                case TAuxiliaryData.eAuxiliaryDataType.Circuit:
                    certType = GetTypeFromXMLString(NorvaRo.Properties.Resources.CircuitDetailsMap);
                    break;
                case TAuxiliaryData.eAuxiliaryDataType.Observation:
                    certType = GetTypeFromXMLString(NorvaRo.Properties.Resources.ObservationTypesMap);
                    break;
                default:
                    IsDB = true;
                    break;
            }
            // Clearing first keeps columns from a previously selected type from piling up.
            GC_Aux.Columns.Clear();
            if (IsDB)
            {
                GC_Aux.Columns.Add(new GridColumn()
                {
                    Header = "Description",
                    Binding = new Binding(nameof(TAuxiliaryData.Description))
                    {
                        Mode = BindingMode.TwoWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    },
                    Visible = true
                });
                GC_Aux.Columns.Add(new GridColumn()
                {
                    Header = "Short Code",
                    Binding = new Binding(nameof(TAuxiliaryData.ShortCode))
                    {
                        Mode = BindingMode.TwoWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    },
                    Visible = true
                });
                GC_Aux.Columns.Add(new GridColumn()
                {
                    Header = "Date Added",
                    Binding = new Binding(nameof(TAuxiliaryData.DateAdded)),
                    AllowEditing = DevExpress.Utils.DefaultBoolean.False,
                    Visible = true
                });
            }
            else
            {
                // build from certificate.
                foreach (var property in certType.TypeProperties)
                {
                    if (property.Copyable)
                    {
                        var colName = GetColumnHeader(property.PropertyName);
                        GC_Aux.Columns.Add(new GridColumn()
                        {
                            Header = colName,
                            Binding = new System.Windows.Data.Binding(property.PropertyName)
                            {
                                Mode = BindingMode.TwoWay,
                                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                            },
                            Visible = true,
                            AllowEditing = DevExpress.Utils.DefaultBoolean.True
                        });
                    }
                }
            }
        }

        /// <summary>
        /// CheckSave itself never sets e.Cancel, so its prompt decides only whether to save or
        /// revert, not whether the window closes.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // However the window is closed, lists left in Edit are saved or cancelled first.
            CheckSave();
            base.OnClosing(e);
        }

        #region CLICK EVENTS
        private void GarroraDefaultButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = new bool?(false);
        }

        /// <summary>
        /// Setting DialogResult closes the window, which runs OnClosing and its save prompt.
        /// </summary>
        private void GarroraPrimaryButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = new bool?(true);
        }
        #endregion

        private void GC_Aux_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Saves every opened list, not only the one currently shown.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // save contents
            Save();
        }

        /// <summary>
        /// Acts on the focused row of GCDBItems; only Yes deletes, while No and Cancel leave the
        /// record alone. The record is deleted before it is removed from AuxData.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            var selItem = GCDBItems.GetFocusedRow() as TAuxiliaryData;
            if (selItem != null)
            {
                if (MessageBox.Show("Are you sure you want to delete the entire library item?", "DELETE", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    selItem.Delete();
                    AuxData.Remove(selItem);
                }
            }
        }

        /// <summary>
        /// Acts only once the selected record's map has loaded; the row leaves BoundData only after
        /// RemoveRow succeeds, keeping the grid and MapRows in step.
        /// </summary>
        private void btnREmove_Click(object sender, RoutedEventArgs e)
        {
            var row = GC_Aux.SelectedItem as Garrora.CertificateBuilder.Core.CertificateCore.GarroraListRow;
            if (row != null)
            {
                var auxDataMap = AuxDataMapper.Find(o => o.AuxData == SelectedAuxData);
                if (auxDataMap != null)
                {
                    // if loaded
                    if (auxDataMap.HasLoaded)
                    {
                        if (auxDataMap.RemoveRow(row))
                        {
                            BoundData.Remove(row);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reverts every opened list, then reloads the selected one; because Cancel cleared
        /// HasLoaded, Load rebuilds the rows from the reverted map.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            foreach (var auxDataMap in AuxDataMapper)
            {
                auxDataMap.Cancel();
            }
            Load(SelectedAuxData);
        }
    }
}
