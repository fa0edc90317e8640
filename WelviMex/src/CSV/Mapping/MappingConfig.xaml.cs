/*
 * Shows CSV import mappings from a remote index in two grids, those not yet stored locally and
 * those already saved as auxiliary data records, and lets the user download or archive them. The
 * constructor fetches the index through RestHelper. LoadDescriptors then sorts each descriptor
 * into one grid by matching a stored record's Data2 to the descriptor's MappingGUID.
 * LoadShortCodes collects template short codes for the Templates filter popups. The download and
 * remove handlers write or archive records and then call LoadDescriptors to rebuild both lists,
 * while selection handlers keep two bindable flags in step with the grids.
 */
using Garrora.CertificateBuilder.Core.Network;
using Garrora.Data;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace WelviMex.CSV.Mapping
{
    /// <summary>
    /// Interaction logic for MappingConfig.xaml
    /// </summary>
    public partial class MappingConfig : Garrora.ControlLibrary.Window.GarroraBaseWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// When this is null, LoadDescriptors builds the downloaded list from stored records alone
        /// and leaves the available list empty.
        /// </summary>
        private CsvImportMappingIndex mappingIndex;
        /// <summary>
        /// Distinct short codes from the available descriptors, offered in that grid's Templates
        /// filter popup; filled only once, in the constructor.
        /// </summary>
        private List<string> shortCodes = new List<string>();
        /// <summary>
        /// Same as shortCodes but for the downloaded descriptors; also filled only once, so later
        /// downloads or removals do not change it.
        /// </summary>
        private List<string> downloadedShortCodes = new List<string>();

        /// <summary>
        /// True while gcMappings has at least one selected row; exposed through AvailableSelected
        /// for bindings.
        /// </summary>
        private bool availableSelected;
        private bool downloadedSelected;
        private RestHelper helper;

        public CsvImportMappingIndex MappingIndex {
            get {
                return mappingIndex;
            }
            set
            {
                mappingIndex = value;
                OnPropertyChanged("MappingIndex");
            }
        }

        /// <summary>
        /// LoadDescriptors clears and refills this in place rather than replacing it, so the bound
        /// grid sees the changes.
        /// </summary>
        public ObservableCollection<CsvImportMappingDescriptor> AvailableDescriptors { get; set; } = new ObservableCollection<CsvImportMappingDescriptor>();

        public ObservableCollection<CsvImportMappingDescriptor> DownloadedDescriptors { get; set; } = new ObservableCollection<CsvImportMappingDescriptor>();

        public bool AvailableSelected {
            get {
                return availableSelected;
            }
            set
            {
                availableSelected = value;
                OnPropertyChanged("AvailableSelected");
            }
        }

        public bool DownloadedSelected {
            get {
                return downloadedSelected;
            }
            set
            {
                downloadedSelected = value;
                OnPropertyChanged("DownloadedSelected");
            }
        }



        /// <summary>
        /// Snapshot of stored mapping records, re-read by every LoadDescriptors call; the download
        /// and remove handlers look records up here by Data2.
        /// </summary>
        List<TAuxiliaryData> AuxMappings;
        CsvImportMappingIndexRequest csvImportMappingIndexRequest;

        public MappingConfig()
        {
            helper = RestHelper.GetInstance(false);
            csvImportMappingIndexRequest = new CsvImportMappingIndexRequest(App.ApplicationContainer.ApplicationMinorFlavour);
            // DataContext is set before InitializeComponent so the XAML bindings resolve against
            // this window's properties.
            this.DataContext = this;
            InitializeComponent();
            // Order matters: LoadDescriptors calls BestFitColumns on grid views created by
            // InitializeComponent, and LoadShortCodes reads the collections LoadDescriptors fills.
            MappingIndex = helper.GetCsvImportMappingsIndex(csvImportMappingIndexRequest);
            LoadDescriptors();
            LoadShortCodes();

        }

        private void LoadDescriptors()
        {
            // Re-read on each call so records added or archived by the handlers show up in the
            // split below.
            AuxMappings = TAuxiliaryData.GetList(TAuxiliaryData.eAuxiliaryDataType.CsvImportMapping);
            AvailableDescriptors.Clear();
            DownloadedDescriptors.Clear();
            if (MappingIndex != null)
            {

                foreach (CsvImportMappingDescriptor d in MappingIndex.Descriptors)
                {
                    // A descriptor counts as downloaded when a stored record's Data2 equals its
                    // MappingGUID; for example, an index of three descriptors with one GUID stored
                    // gives two available rows and one downloaded row.
                    if (!AuxMappings.Any(o => o.Data2 == d.MappingGUID))
                    {
                        AvailableDescriptors.Add(d);
                    }
                    else
                    {
                        DownloadedDescriptors.Add(d);
                    }
                }
            }
            else
            {
                // Fallback path: each stored record's Data holds a serialized CsvImportMapping,
                // and its descriptor is shown as downloaded.
                foreach (TAuxiliaryData ad in AuxMappings)
                {
                    CsvImportMapping mapping = JsonConvert.DeserializeObject<CsvImportMapping>(ad.Data);
                    DownloadedDescriptors.Add(mapping.GetDescriptor());
                }
            }
            ((TableView)gcMappings.View).BestFitColumns();
            ((TableView)gcDownloadedMappings.View).BestFitColumns();
        }

        private void LoadShortCodes()
        {
            if (AvailableDescriptors != null)
            {
                if (AvailableDescriptors.Count > 0)
                {
                    foreach (CsvImportMappingDescriptor d in AvailableDescriptors)
                    {
                        foreach (VerifiedTemplateModel m in d.VerifiedTemplateModels)
                        {
                            // Contains keeps each code once, in first-seen order.
                            if (!shortCodes.Contains(m.ShortCode))
                            {
                                shortCodes.Add(m.ShortCode);
                            }
                        }
                    }
                }
            }
            if (DownloadedDescriptors != null)
            {
                if (DownloadedDescriptors.Count > 0)
                {
                    foreach (CsvImportMappingDescriptor d in DownloadedDescriptors)
                    {
                        foreach (VerifiedTemplateModel m in d.VerifiedTemplateModels)
                        {
                            if (!downloadedShortCodes.Contains(m.ShortCode))
                            {
                                downloadedShortCodes.Add(m.ShortCode);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the full mapping for every selected available row, then stores each one as an
        /// auxiliary data record.
        /// </summary>
        private void downloadBtn_Click(object sender, RoutedEventArgs e)
        {
            List<CsvImportMapping> selected = new List<CsvImportMapping>();
            foreach (int i in gcMappings.GetSelectedRowHandles())
            {
                CsvImportMappingDescriptor descriptor = (CsvImportMappingDescriptor)gcMappings.GetRow(i);
                // The mapping is requested by the descriptor's FileName, and rows whose request
                // returns null are left out.
                CsvImportMapping mapping = helper.GetCsvImportMapping(new CsvImportMappingRequest(descriptor.FileName));
                if (mapping != null)
                {
                    selected.Add(mapping);
                }
            }
            foreach (CsvImportMapping mapping in selected)
            {
                // An existing record with the same GUID has its JSON overwritten; otherwise a new
                // record is created with the GUID kept in Data2 for later matching.
                TAuxiliaryData AuxMapping = AuxMappings.Find(o => o.Data2 == mapping.MappingGUID);
                TAuxiliaryData newMapping = new TAuxiliaryData();
                if (AuxMapping == null)
                {
                    newMapping.Data = JsonConvert.SerializeObject(mapping);
                    newMapping.Data2 = mapping.MappingGUID;
                    newMapping.DataType = TAuxiliaryData.eAuxiliaryDataType.CsvImportMapping;
                    newMapping.Add();
                    newMapping.Update();
                }
                else
                {
                    AuxMapping.Data = JsonConvert.SerializeObject(mapping);
                    AuxMapping.Update();
                }
            }
            // Reloading moves the stored mappings from the available grid to the downloaded grid.
            LoadDescriptors();
        }

        private void removeBtn_Click(object sender, RoutedEventArgs e)
        {
            foreach (int i in gcDownloadedMappings.GetSelectedRowHandles())
            {
                CsvImportMappingDescriptor descriptor = (CsvImportMappingDescriptor)gcDownloadedMappings.GetRow(i);
                // The stored record is found by GUID in the AuxMappings snapshot taken at the last
                // reload, then archived, so the next reload no longer treats it as downloaded.
                TAuxiliaryData mapping = AuxMappings.Find(o => o.Data2 == descriptor.MappingGUID);
                mapping.Archive();
            }
            LoadDescriptors();
        }

        /// <summary>
        /// Supplies the unbound Templates column as the row's short codes joined with ", ", so
        /// codes A and B give "A, B"; a null or empty list leaves the cell value unset.
        /// </summary>
        private void gcMappings_CustomUnboundColumnData(object sender, GridColumnDataEventArgs e)
        {
            if (e.Column.FieldName == "Templates" && e.IsGetData)
            {
                List<VerifiedTemplateModel> models = (gcMappings.GetRowByListIndex(e.ListSourceRowIndex) as CsvImportMappingDescriptor).VerifiedTemplateModels;
                if(models != null)
                {
                    if(models.Count > 0)
                    {
                        e.Value = string.Join(", ", models.Select(o => o.ShortCode).ToArray());;
                    }
                }
            }
        }

        private void gcDownloadedMappings_CustomUnboundColumnData(object sender, GridColumnDataEventArgs e)
        {
            if (e.Column.FieldName == "Templates" && e.IsGetData)
            {
                List<VerifiedTemplateModel> models = (gcDownloadedMappings.GetRowByListIndex(e.ListSourceRowIndex) as CsvImportMappingDescriptor).VerifiedTemplateModels;
                if (models != null)
                {
                    if (models.Count > 0)
                    {
                        e.Value = string.Join(", ", models.Select(o => o.ShortCode).ToArray()); ;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the Templates filter items with "(All)" followed by one entry per collected
        /// short code, each filtering through TemplatesFilter.
        /// </summary>
        private void tvMappings_ShowFilterPopup(object sender, FilterPopupEventArgs e)
        {
            if (e.Column.FieldName == "Templates")
            {
                List<object> items = new List<object>();
                if (MappingIndex != null)
                {
                    // The custom items are set only when the index has descriptors; otherwise the
                    // popup keeps its default items.
                    if (MappingIndex.Descriptors.Count > 0)
                    {
                        items.Add(new CustomComboBoxItem
                        {
                            DisplayValue = "(All)",
                            EditValue = new CustomComboBoxItem()
                        });
                        foreach (string shortCode in shortCodes)
                        {
                            items.Add(new CustomComboBoxItem
                            {
                                DisplayValue = shortCode,
                                EditValue = TemplatesFilter(shortCode)
                            });
                        }
                        e.ComboBoxEdit.ItemsSource = items;
                    }
                }
            }
        }

        /// <summary>
        /// Matches a mapping whose comma-separated Templates list holds the short code as a whole
        /// entry: alone, first, last or in between.
        /// </summary>
        private static CriteriaOperator TemplatesFilter(string shortCode)
        {
            // With short code AB the four patterns are "AB", "AB, %", "%, AB" and "%, AB, %".
            // Because every pattern needs the ", " separator that the unbound column uses, a row
            // reading "XAB, C" does not match.
            return CriteriaOperator.Parse("[Templates] = ? Or [Templates] Like ? Or [Templates] Like ? Or [Templates] Like ?", shortCode, shortCode + ", %", "%, " + shortCode, "%, " + shortCode + ", %");
        }

        /// <summary>
        /// Same as tvMappings_ShowFilterPopup, but the check is on DownloadedDescriptors rather
        /// than MappingIndex, so the popup still works when the index fetch returned null.
        /// </summary>
        private void tvDownloadedMappings_ShowFilterPopup(object sender, FilterPopupEventArgs e)
        {
            if (e.Column.FieldName == "Templates")
            {
                List<object> items = new List<object>();
                if (DownloadedDescriptors != null)
                {
                    if (DownloadedDescriptors.Count > 0)
                    {
                        items.Add(new CustomComboBoxItem
                        {
                            DisplayValue = "(All)",
                            EditValue = new CustomComboBoxItem()
                        });
                        foreach (string shortCode in downloadedShortCodes)
                        {
                            items.Add(new CustomComboBoxItem
                            {
                                DisplayValue = shortCode,
                                EditValue = TemplatesFilter(shortCode)
                            });
                        }
                        e.ComboBoxEdit.ItemsSource = items;
                    }
                }
            }
        }

        /// <summary>
        /// Drives AvailableSelected from the current row selection, so an empty selection sets it
        /// back to false.
        /// </summary>
        private void gcMappings_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            if (gcMappings.GetSelectedRowHandles().Count() > 0)
            {
                AvailableSelected = true;
            }
            else
            {
                AvailableSelected = false;
            }
        }

        /// <summary>
        /// Handles a different grid event than gcMappings_SelectionChanged, but applies the same
        /// any-row-selected test to DownloadedSelected.
        /// </summary>
        private void gcDownloadedMappings_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            if (gcDownloadedMappings.GetSelectedRowHandles().Count() > 0)
            {
                DownloadedSelected = true;
            }
            else
            {
                DownloadedSelected = false;
            }
        }

        #region "INotifyPropertyChanged"
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The callers pass property names explicitly, so CallerMemberName only applies when the
        /// name is omitted.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        /// <summary>
        /// Columns are refitted on every tab switch, so a grid first laid out on a hidden tab is
        /// sized again when it is shown.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((TableView)gcMappings.View).BestFitColumns();
            ((TableView)gcDownloadedMappings.View).BestFitColumns();
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            // Called from a click handler already on the UI thread, so Dispatcher.Invoke runs
            // Close at once.
            Dispatcher.Invoke(() => { Close(); });
        }
    }
}
