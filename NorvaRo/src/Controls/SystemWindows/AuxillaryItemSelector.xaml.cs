/*
 * Dialog that lists stored auxiliary library items of one data type, lets the user pick one, and
 * hands its contents back as a PropertyMap in Result. Init must run first: it turns the source
 * argument into a data type, loads the matching TAuxiliaryData records into AuxData and builds the
 * detail grid's columns from an embedded XML type map. Setting SelectedAuxData calls Load, which
 * deserializes the record's Data string (or converts an electrical designer project to a map), and
 * GetFromPM copies that map's list rows into BoundData for display. The primary button and a
 * double click repeat the same deserialization into Result; when Init was given a lookup source, a
 * double click passes Result to its AddAction instead of closing the window.
 */
using Garrora.CertificateBuilder.Core.CertificateCore;
using NorvaRo.Controls.ApplicationWindows;
using NorvaRo.HelperWindow.Lookup;
using NorvaRo.Properties;
using DevExpress.Xpf.Grid;
using ElectricalDesigner.Core.Project;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace NorvaRo.Controls.SystemWindows
{
    /// <summary>
    /// Interaction logic for AuxillaryItemSelector.xaml
    /// </summary>
    public partial class AuxillaryItemSelector : IResultHelperWindow
    {
        public enum eMode
        {
            Selection,
            Edit
        }

        /// <summary>
        /// Backing field for SelectedAuxData; it is only written through the property setter, so
        /// every change also reloads BoundData.
        /// </summary>
        private Garrora.Data.TAuxiliaryData _selectedAuxData = null;
        /// <summary>
        /// Set only when Init receives a CertTable.LookupSourceObject; whether it is null decides
        /// how the primary button and double click finish.
        /// </summary>
        CertTable.LookupSourceObject LookupSource = null;

        /// <summary>
        /// Records shown in the item list; Init replaces it with a new collection on each call.
        /// </summary>
        public ObservableCollection<Garrora.Data.TAuxiliaryData> AuxData { get; set; }

        public eMode Mode { get; set; }

        public Garrora.Data.TAuxiliaryData SelectedAuxData
        {
            get
            {
                return _selectedAuxData;
            }
            set
            {
                _selectedAuxData = value;
                // Load runs on every assignment, including null, where reading DataType throws
                // inside Load's try and ends in its warning box.
                Load(SelectedAuxData);
            }
        }
        /// <summary>
        /// Rows of the selected item's list property, refilled by GetFromPM and shown in the detail
        /// grid.
        /// </summary>
        public ObservableCollection<object> BoundData { get; set; } = new ObservableCollection<object>();

        /// <summary>
        /// Maps each data type to the PropertyMap property that holds its rows. Both board types
        /// bind to DistributionBoards, so either kind of board record fills BoundData from the same
        /// property.
        /// </summary>
        private List<AuxillaryItemManager.LibraryItemType> ItemTypes = new List<AuxillaryItemManager.LibraryItemType>()
        {
            new AuxillaryItemManager.LibraryItemType(){ Description = "Distribution Boards",Type= Garrora.Data.TAuxiliaryData.eAuxiliaryDataType.DBBoard,BindingProperty="DistributionBoards"},
            new AuxillaryItemManager.LibraryItemType(){ Description = "Distribution Boards",Type= Garrora.Data.TAuxiliaryData.eAuxiliaryDataType.DistributionBoardElectricalDesigner,BindingProperty="DistributionBoards"},
            new AuxillaryItemManager.LibraryItemType(){ Description = "Circuits",Type= Garrora.Data.TAuxiliaryData.eAuxiliaryDataType.Circuit,BindingProperty="CircuitDetails"},
            new AuxillaryItemManager.LibraryItemType(){ Description = "Observations",Type= Garrora.Data.TAuxiliaryData.eAuxiliaryDataType.Observation,BindingProperty="Observations"},
        } ;

        public AuxillaryItemSelector()
        {
            InitializeComponent();
            // XAML bindings resolve against this window, so AuxData and BoundData are reachable by
            // name.
            DataContext = this;
        }

        /// <summary>
        /// Filled from the chosen record by the primary button or a double click; stays null if
        /// nothing was selected.
        /// </summary>
        public object Result { get; set; }

        /// <summary>
        /// Turns one record's serialized Data into a PropertyMap and pushes its rows into
        /// BoundData.
        /// </summary>
        public void Load(Garrora.Data.TAuxiliaryData auxData)
        {
            try
            {
                PropertyMap pm = null;

                if (auxData.DataType == Garrora.Data.TAuxiliaryData.eAuxiliaryDataType.DistributionBoardElectricalDesigner)
                {
                    // Electrical designer boards store a whole project as text; its UTF-8 bytes
                    // are loaded and converted into a map exposing a DistributionBoards property.
                    Project proj = Project.Load(Encoding.UTF8.GetBytes(auxData.Data));
                    pm = proj.Convert("DistributionBoards");
                }
                else
                {
                    pm = PropertyMap.DeserializePropertyMap(auxData.Data);
                }

                GetFromPM(pm, auxData.DataType);
            }
            catch (Exception )
            {
                // Any failure in parsing, conversion or row copying is swallowed here and reported
                // only as a warning, leaving BoundData as GetFromPM last left it.
                MessageBox.Show("Failed to load item, please try again", "Error Loading Item", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        public void Init(object sourceData, ExternalCertificateFunctions externalFuncs, ref bool showWindow)
        {
            // Observation is only a starting value: Enum.TryParse writes the enum's default value
            // to the out argument when parsing fails.
            Garrora.Data.TAuxiliaryData.eAuxiliaryDataType sourceType = Garrora.Data.TAuxiliaryData.eAuxiliaryDataType.Observation;

            if (sourceData is CertTable.LookupSourceObject lookupSource)
            {
                //From table row, lookup source is passed
                LookupSource = lookupSource;
                // SourceData is parsed by its string form, so it must be an enum member name or a
                // numeric string.
                Enum.TryParse(lookupSource.SourceData.ToString(), out sourceType);
            }
            else
            {
                //From other places like flexkit nav
                Enum.TryParse(sourceData.ToString(), out sourceType);
            }

            List<Garrora.Data.TAuxiliaryData.eAuxiliaryDataType> srcTypes = new List<Garrora.Data.TAuxiliaryData.eAuxiliaryDataType>();
            srcTypes.Add(sourceType);

            //When loading distribution boards, add electrical designer boards in too
            if (sourceType == Garrora.Data.TAuxiliaryData.eAuxiliaryDataType.DBBoard)
            {
                // A DBBoard request lists both board kinds together, but columns are still built
                // for DBBoard only.
                srcTypes.Add(Garrora.Data.TAuxiliaryData.eAuxiliaryDataType.DistributionBoardElectricalDesigner);
            }

            var DBs = Garrora.Data.TAuxiliaryData.GetList(srcTypes.ToArray());
            AuxData = new ObservableCollection<Garrora.Data.TAuxiliaryData>(DBs);

            // Columns depend on the single requested type, not on each record's own type.
            BuildColumns(sourceType);
        }

        /// <summary>
        /// Clears BoundData, then copies rows only when the type is in ItemTypes and its bound
        /// property holds a List of GarroraListRow; otherwise the grid ends up empty.
        /// </summary>
        private void GetFromPM(PropertyMap libMap, Garrora.Data.TAuxiliaryData.eAuxiliaryDataType type)
        {
            BoundData.Clear();

            // Find returns the first entry whose Type matches, or null for unlisted types.
            var lt = ItemTypes.Find(o => o.Type == type);

            if (lt != null)
            {
                var bp = lt.BindingProperty;
                GarroraProperty prop = libMap.FindProperty(bp);

                // A missing property or a value of any other type leaves BoundData empty without
                // an error.
                if (prop != null && prop.getValue() is List<GarroraListRow>)
                {
                    var vals = prop.getValue() as List<GarroraListRow>;

                    foreach (var row in vals)
                    {
                        BoundData.Add(row);
                    }
                }
            }
        }

        /// <summary>
        /// Deserializes an embedded XML resource into a CertificateType; malformed XML makes
        /// XmlSerializer throw, and no caller here catches it.
        /// </summary>
        private static CertificateType GetTypeFromXMLString(byte[] xml)
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(CertificateType));

            using (var stream = new System.IO.MemoryStream(xml))
            {
                return serializer.Deserialize(stream) as CertificateType;
            }
        }

        /// <summary>
        /// Three types get columns from their embedded map; every other type, including
        /// DistributionBoardElectricalDesigner, gets the fixed description, short code and date
        /// columns.
        /// </summary>
        private void BuildColumns(Garrora.Data.TAuxiliaryData.eAuxiliaryDataType type)
        {

            CertificateType mapType = null;
            bool stringListMode = false;
            switch (type)
            {
                case Garrora.Data.TAuxiliaryData.eAuxiliaryDataType.DBBoard:
                    mapType = GetTypeFromXMLString(NorvaRo.Properties.Resources.DBBoardMap);
                    break;
                case Garrora.Data.TAuxiliaryData.eAuxiliaryDataType.Circuit:
                    mapType = GetTypeFromXMLString(NorvaRo.Properties.Resources.CircuitDetailsMap);
                    break;
                case Garrora.Data.TAuxiliaryData.eAuxiliaryDataType.Observation:
                    mapType = GetTypeFromXMLString(NorvaRo.Properties.Resources.ObservationTypesMap);
                    break;
                default:
                    stringListMode = true;
                    break;
            }

            // Cleared first so a second Init does not stack columns.
            GC_Aux.Columns.Clear();

            if (stringListMode)
            {
                GC_Aux.Columns.Add(new GridColumn()
                {
                    Header = "Description",
                    Binding = new System.Windows.Data.Binding("Description") { Mode = System.Windows.Data.BindingMode.TwoWay, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged },
                    Visible = true
                });
                GC_Aux.Columns.Add(new GridColumn()
                {
                    Header = "Short Code",
                    Binding = new System.Windows.Data.Binding("ShortCode") { Mode = System.Windows.Data.BindingMode.TwoWay, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged },
                    Visible = true
                });
                // Date Added is shown but not editable, unlike the two columns above.
                GC_Aux.Columns.Add(new GridColumn()
                {
                    Header = "Date Added",
                    Binding = new System.Windows.Data.Binding("DateAdded"),
                    AllowEditing = DevExpress.Utils.DefaultBoolean.False,
                    Visible = true
                });
                return;
            }

            // mapType is set here, because every case that leaves it null has returned above.
            foreach (var prop in mapType.TypeProperties)
            {
                // Only properties marked Copyable become columns.
                if (prop.Copyable)
                {
                    var head = GetColumnHeader(prop.PropertyName);

                    // Two-way binding with PropertyChanged writes each edit back to the row object
                    // as it is typed.
                    GC_Aux.Columns.Add(new GridColumn()
                    {
                        Header = head,
                        Binding = new System.Windows.Data.Binding(prop.PropertyName) { Mode = System.Windows.Data.BindingMode.TwoWay, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged },
                        Visible = true,
                        AllowEditing = DevExpress.Utils.DefaultBoolean.True
                    });
                }
            }
        }

        /// <summary>
        /// Splits a camel-case name into words by putting a space before each capital after the
        /// first character, e.g. "MaxZs" gives "Max Zs". A name with no lowercase letter, such as
        /// "RCD" or an empty string, is returned unchanged.
        /// </summary>
        private string GetColumnHeader(string input)
        {
            bool hasLowerCase = false;
            foreach (var c in input)
            {
                if (Char.IsLower(c))
                {
                    hasLowerCase = true;
                    break;
                }
            }

            if (hasLowerCase)
            {
                StringBuilder stringBuilder = new StringBuilder();
                for (int i = 0; i < input.Length; i++)
                {
                    if (i > 0 && Char.IsUpper(input[i]))
                        stringBuilder.Append(" ");
                    stringBuilder.Append(input[i]);
                }

                return stringBuilder.ToString();
            }
            else
            {
                return input;
            }
        }

        private void GarroraDefaultButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog with a false result and leaves Result untouched.
            DialogResult = false;
        }

        private void GarroraPrimaryButton_Click(object sender, RoutedEventArgs e)
        {
            // Without a lookup source the window acts as a picker and returns the selected
            // record's map.
            if (LookupSource == null)
            {
                //adding button
                if (GCDBItems.SelectedItem is Garrora.Data.TAuxiliaryData selectedAuxData)
                {
                    if (selectedAuxData.DataType == Garrora.Data.TAuxiliaryData.eAuxiliaryDataType.DistributionBoardElectricalDesigner)
                    {
                        var proj = ElectricalDesigner.Core.Project.Project.Load(Encoding.UTF8.GetBytes(selectedAuxData.Data));
                        Result = proj.Convert("DistributionBoards");
                    }
                    else
                    {
                        Result = PropertyMap.DeserializePropertyMap(selectedAuxData.Data);
                    }
                }

                // The dialog closes with true even when no record is selected, in which case
                // Result keeps its previous value.
                DialogResult = true;
                return;
            }

            //manager editing

            DialogResult = true;
        }

        private void GC_Aux_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            // The same deserialization as the primary button; it throws here if Data is not valid
            // for its type, since nothing catches it.
            if (GCDBItems.SelectedItem is Garrora.Data.TAuxiliaryData selectedAuxData)
            {
                //DoubleClick chosen
                if (selectedAuxData.DataType == Garrora.Data.TAuxiliaryData.eAuxiliaryDataType.DistributionBoardElectricalDesigner)
                {
                    var proj = ElectricalDesigner.Core.Project.Project.Load(Encoding.UTF8.GetBytes(selectedAuxData.Data));
                    Result = proj.Convert("DistributionBoards");
                }
                else
                {
                    Result = PropertyMap.DeserializePropertyMap(selectedAuxData.Data);
                }
            }

            // With a lookup source the window stays open after a double click, so several items
            // can be sent in a row.
            if (LookupSource != null)
            {
                if ((LookupSource.AddAction != null))
                {
                    // Passes the table's action and the freshly built map, or the previous Result
                    // if nothing was selected.
                    LookupSource.AddAction?.Invoke(LookupSource.TableAction, Result);
                }
            }
            else
            {
                DialogResult = true;

            }
        }
    }
}
