/*
 * Runs a certificate lookup in several steps inside a dialog. Each LookupStep of the process loads
 * records into the grid and the user picks one, by double-click, Enter, item mouse-up or the copy
 * button. The step's mapped DB properties are then copied into Results, and the window either
 * moves to the next step or, after the last one, raises OnItemSelected with Results and closes
 * with DialogResult true. Records come from a registered SearchFactory search or, failing that,
 * from a SQL query built by reflection from ParentControl. Per-user grid layouts are saved under a
 * GetStepHash key before a step is left and reapplied when columns are rebuilt; data loads only
 * once Init has set PropertyMap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;

using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.Data;
using Garrora.Data.X;
using Garrora.ControlLibrary.Window;
using Garrora.ControlLibrary.Buttons;
using static NorvaRo.BuildCertificate.Builder;
using NorvaRo.HelperWindow.Search;
using NorvaRo.HelperWindow.ResultContainers;

namespace NorvaRo.HelperWindow.Lookup
{
    /// <summary>
    /// Interaction logic for LookupWindow.xaml
    /// </summary>
    public partial class LookupWindow : GarroraBaseWindow
    {
        private bool IsFiltered = false;
        /// <summary>
        /// Index into Process.Steps of the step on screen. It also feeds GetStepHash, so layout
        /// keys depend on it.
        /// </summary>
        private int CurrentStepIndex = 0;
        private LookupProcess Process;
        /// <summary>
        /// Gathers the chosen values across all steps. PopulateDataFromCurrentStep appends to it,
        /// so only Reset starts it again.
        /// </summary>
        private LookupResult Results;
        private const string TitlePrefix = "Certificate Lookup";
        private PropertyMap PropertyMap { get; set; }
        private ControlLookupInfo ParentControl = null;
        public LookupWindow(LookupProcess lookupProcess, ControlLookupInfo parentControl)
        {
            Process = lookupProcess;
            Results = new LookupResult();
            this.ParentControl = parentControl;
            InitializeComponent();

            // Both selection gestures on the grid go through GoNext.
            this.gcResults.MouseDoubleClick += GcResults_MouseDoubleClick;
            this.gcResults.PreviewKeyDown += GcResults_PreviewKeyDown;

            this.gvResults.Focus();
           
        }
        

        /// <summary>
        /// Starts the lookup over with new Results at step 0. Init gets wasReset true, so the
        /// prepopulate shortcut is not taken again.
        /// </summary>
        private void Reset()
        {
            ClearSearch();
            Results = new LookupResult();
            CurrentStepIndex = 0;
            Init(this.PropertyMap, true);
        }
        

        /// <summary>
        /// This is a preview event, so Enter is caught before the grid's own key handling; marking
        /// it handled stops the grid from also acting on it.
        /// </summary>
        private void GcResults_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {


                GoNext();
                e.Handled = true;
            }

        }

        private void GcResults_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            GoNext();
        }

        /// <summary>
        /// The layout is saved first, because MoveNext rebuilds the columns for the next step and
        /// the user's widths and sorting would be lost. With nothing selected, nothing happens. On
        /// the final step (index 2 of 3 steps, for example) Results is raised and the dialog
        /// closes; otherwise an XBase record drives the next step's load.
        /// </summary>
        void GoNext()
        {
            WriteCurrentStepLayout();
            object record = this.gcResults.SelectedItem;
            if (record != null)
            {
                PopulateDataFromCurrentStep(record);
                if ((CurrentStepIndex + 1) == Process.Steps.Count)
                {
                    OnItemSelected?.Invoke(Results);
                    this.DialogResult = true;
                }
                else
                {
                    if (record is XBase) MoveNext(((XBase)record));
                }

            }
        }

        public event OnItemSelectedHandler OnItemSelected;

        /// <summary>
        /// Button states and the title are set from CurrentStepIndex first, so callers must advance
        /// the index before calling. A key registered in SearchFactory wins; otherwise the query
        /// comes from ParentControl, and with neither of them nothing is loaded.
        /// </summary>
        public void LoadData(string lookupKey, object param, LookupStep step)
        {
            SetButtonStates();
            SetTitle(step);
            if (SearchFactory.SEARCHES.ContainsKey(lookupKey))
            {
                SearchData searchData = SearchFactory.SEARCHES[lookupKey];
                // Each DB property the step maps is added to the shared search's VisibleColumns so
                // that it becomes a column. The Contains check keeps repeated loads from adding it
                // twice.
                foreach (DbPropertyToCertPropertyMapper map in step.Map)
                {
                    if (!searchData.VisibleColumns.Contains(map.DBProperty))
                    {
                        searchData.VisibleColumns.Add(map.DBProperty);
                    }
                }
                // The copy button is shown and enabled only for address searches.
                btnOpenCopy.Visibility = (searchData.SearchType == typeof(XAddress)) ? Visibility.Visible : Visibility.Collapsed;
                btnOpenCopy.IsEnabled = (searchData.SearchType == typeof(XAddress)) ? true : false;

                List<XBase> baseData = searchData.GetSearchResults(param);
                LoadList(baseData, searchData.PrimaryDataField, step);
            }
            else
            {
                // Any failure while building or running the query is swallowed, and the grid stays
                // as it was.
                try
                {
                    if (this.ParentControl != null)
                    {
                        // This is the default WHERE template. The ParentControl filter is placed
                        // into it unless the filter already starts with "where".
                        string currentSQL = "where {0}";
                        // The type is looked up by name in the assembly named Core, and an unknown
                        // name gives null so nothing loads. An instance is created only to read
                        // its DatabaseTable.
                        System.Type objectType = System.Type.GetType("Garrora.Data." + this.ParentControl.DBObjectType + ", Core");
                        if (objectType != null)
                        {
                            TBase sampleObject = (System.Activator.CreateInstance(objectType)) as TBase;

                            if (!string.IsNullOrWhiteSpace(this.ParentControl.SQLWhere))
                            {
                                // Example: SQLWhere "CompanyID = {{Company}}" becomes "where
                                // CompanyID = 42" when Company's GarroraID is 42. "Where Active=1"
                                // is formatted but not wrapped, and an empty filter gives "where
                                // 1=1".
                                if (this.ParentControl.SQLWhere.ToLower().Trim().StartsWith("where"))
                                {
                                    currentSQL = FormatLookupSQL(this.ParentControl.SQLWhere, step);
                                }
                                else
                                {
                                    currentSQL = string.Format(currentSQL,FormatLookupSQL(this.ParentControl.SQLWhere, step));
                                }
                            }
                            else
                            {
                                currentSQL = string.Format(currentSQL, "1=1");
                                    
                            }

                            // #WHERE# is replaced after Sql.Format, so the clause, which is
                            // already formatted, does not pass through that call a second time.
                            string sql = Sql.Format("select * from {0} #WHERE# {current} {!dad}", sampleObject.DatabaseTable).Replace("#WHERE#", currentSQL);
                            // Certificate lookups list favourites first.
                            if (this.ParentControl.DBObjectType == "TCertificateLookUp")
                            {
                                sql += " ORDER BY IsFavourite desc";
                            }
                            // A static GetList(string) is preferred and GetListSQL(string) is
                            // tried next; the instance passed to Invoke is ignored for a static
                            // method. A result that is not an IEnumerable<TBase> loads nothing.
                            System.Reflection.MethodInfo method = objectType.GetMethod("GetList", System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic, null, new System.Type[] { typeof(string) }, null);
                            if (method == null)
                            {
                                method = objectType.GetMethod("GetListSQL", System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic, null, new System.Type[] { typeof(string) }, null);
                                
                            }
                            if (method != null)
                            {
                                System.Collections.Generic.IEnumerable<TBase> baseDatas = method.Invoke(sampleObject, new object[] { sql }) as System.Collections.Generic.IEnumerable<TBase>;
                                if (baseDatas != null)
                                {
                                    List<TBase> baseData = new List<TBase>(baseDatas);
                                    LoadList(baseData, this.ParentControl.DisplayMemberName, step);
                                }
                            }
                        }
                    }
                }
                catch (System.Exception)
                {

                }
            }

        }

        /// <summary>
        /// Returns the current value of the DB property the param names, or null when the map has
        /// no DB property by that name.
        /// </summary>
        private Object getInputParamValue(LookupParam lookupparam)
        {
            GarroraDBProperty prop = this.PropertyMap.FindDBProperty(lookupparam.PropertyName);
            if (prop != null)
            {
                return prop.getValue();
            }
            return null;
        }

        /// <summary>
        /// Fills two kinds of placeholder. {{Name}} becomes the GarroraID of DB property Name, but
        /// only for names listed in step.InputParams. &lt;&lt;Name&gt;&gt; becomes that property's
        /// value text with single quotes doubled, or an empty string when the property or its value
        /// is null; for example &lt;&lt;Surname&gt;&gt; with O'Neil gives O''Neil. The result then
        /// goes through Sql.Format.
        /// </summary>
        private string FormatLookupSQL(string input, LookupStep step)
        {
            string returnSQL = input;
            if (this.PropertyMap != null)
            {
                foreach (LookupParam lookupParam in step.InputParams)
                {
                    GarroraDBProperty dbProperty = this.PropertyMap.FindDBProperty(lookupParam.PropertyName);
                    if (dbProperty != null)
                    {
                        returnSQL = returnSQL.Replace("{{"+lookupParam.PropertyName+"}}", dbProperty.GarroraID.ToString());
                    }
                }
            }

            // The match is non-greedy, so "<<A>> and <<B>>" yields two placeholders. Replace swaps
            // every occurrence of the same placeholder at once.
            foreach (System.Text.RegularExpressions.Match loopMatch in System.Text.RegularExpressions.Regex.Matches(returnSQL, "<<(.+?)>>"))
            {
                string property = loopMatch.Value.Replace("<<", "").Replace(">>", "");
                string propertyValue = this.PropertyMap.FindProperty(property)?.getValue()?.ToString() ?? "";
                returnSQL = returnSQL.Replace(loopMatch.Value, propertyValue.Replace("'", "''"));
            }            
            return Sql.Format(returnSQL);
            
        }

        /// <summary>
        /// Follows the same flow as GoNext, for a LookupItem clicked directly; the item's
        /// StoredObject is the chosen record.
        /// </summary>
        private void Item_MouseUp(object sender, MouseButtonEventArgs e)
        {
            WriteCurrentStepLayout();
            LookupItem item = sender as LookupItem;
            if (item != null)
            {
                PopulateDataFromCurrentStep(item.StoredObject);
                if ((CurrentStepIndex + 1) == Process.Steps.Count)
                {
                    OnItemSelected?.Invoke(Results);
                    this.DialogResult = true;
                }
                else
                {
                    MoveNext((item.StoredObject as XBase));
                }
            }           
        }

        /// <summary>
        /// Reads a public instance property by name through reflection. A null item or name, or no
        /// such property, gives null.
        /// </summary>
        private object getValueFromBase(object item, string property)
        {
            if (item != null && property != null)
            {
                System.Reflection.PropertyInfo propInfo = (item.GetType().GetProperty(property));
                if(propInfo != null)
                    return propInfo.GetValue(item);
            }
            return null;
        }

        /// <summary>
        /// An XAddress chosen where ParentControl expects a TAddress is reloaded in full and turned
        /// into an AddSiteResult. Its ProcessLookup replaces Results for the whole process, and the
        /// return skips the per-step mapping. A null CompanyID becomes 0.
        /// </summary>
        private void PopulateDataFromCurrentStep(object record)
        {
            XAddress address = record as XAddress;
            if (address != null && this.ParentControl.DBObjectType == "TAddress")
            {
                TAddress TAdd = new TAddress(address.ID, TBase.eReadOptions.Any_USE_WITH_CARE);
                
                AddSiteResult results = new AddSiteResult()
                {

                    Company = TAdd.Company,
                    CompanyID = TAdd.CompanyID ?? 0,
                    Address = TAdd,
                    Contact = TAdd.MainContact,
                };

                Results = results.ProcessLookup(Process, this.PropertyMap, true);

                return;
            }

            if (record != null)
            {
                LookupStep step = Process.Steps[CurrentStepIndex];
                // The first step's record supplies the primary ID and display name. A missing ID
                // converts to 0 and a missing display value to an empty string.
                if (CurrentStepIndex == 0)
                {
                    object primaryDisplay = getValueFromBase(record, step.DisplayName);
                    object primaryID = getValueFromBase(record, "ID");
                    Results.PrimaryStepServerID = Convert.ToInt32(primaryID);
                    Results.PrimaryStepDisplayName = (primaryDisplay == null ? "" : primaryDisplay.ToString());
                }
                // One LookupValue is appended for each mapped property, and values from earlier
                // steps stay in Results.
                foreach (DbPropertyToCertPropertyMapper mapper in step.Map)
                {
                    LookupValue temp = new LookupValue()
                    {
                        PropertyName = mapper.CertProperty,
                        Value = getValueFromBase(record, mapper.DBProperty),
                        Map = mapper,
                    };
                    Results.Values.Add(temp);
                }
            }
        }
        /// <summary>
        /// Empties the search text and drops the grid filter, so all rows of the next step are
        /// shown.
        /// </summary>
        private void ClearSearch()
        {
            this.tbSearch.Text = "";
            this.gcResults.FilterCriteria = null;
        }

        /// <summary>
        /// Clears the search and advances the index before reading the next step, so callers must
        /// already have checked that one exists. For an AddressLookup step the chosen company's ID
        /// is the query parameter, and a record that is not an XCompany loads nothing. Every other
        /// step loads with no parameter, and a null record advances the index without loading.
        /// </summary>
        private void MoveNext(XBase record)
        {
            ClearSearch();


            CurrentStepIndex++;
            if (record != null)
            {
                LookupStep step = Process.Steps[CurrentStepIndex];
                if (step.QueryKey == "AddressLookup")
                {
                    XCompany company = record as XCompany;
                    if (company != null)
                        LoadData(step.QueryKey, company.ID, step);


                }
                else
                {
                    LoadData(step.QueryKey, null, step);

                }


            }


        }

        /// <summary>
        /// BuildColumnsFromStep clears ItemsSource, so the data is set after it. The search string
        /// is reset, and any grouping from a DisplayNameFirstCharacter column is expanded.
        /// </summary>
        private void LoadList(List<XBase> baseData, string displayField, Garrora.CertificateBuilder.Core.CertificateCore.LookupStep step)
        {
            BuildColumnsFromStep(step);

            this.gvResults.SearchString = "";
            this.gcResults.ItemsSource = baseData;

            if (this.gcResults.IsGrouped)
            {
                this.gcResults.ExpandAllGroups();
            }
           
        }

        /// <summary>
        /// Overload for the rows that come from the reflected SQL query; it neither resets the
        /// search string nor expands groups.
        /// </summary>
        private void LoadList(List<TBase> baseData, string displayField, LookupStep step)
        {
            BuildColumnsFromStep(step);
            this.gcResults.ItemsSource = baseData;
        }

        /// <summary>
        /// Default order when no saved layout exists: ascending by the value of the first visible
        /// column. Focus moves to the first row before and after, so the top row of the new order
        /// is the one focused.
        /// </summary>
        private void Sort()
        {
            gvResults.MoveFirstRow();
            if (gvResults.VisibleColumns.Count > 0)
            {
                gvResults.VisibleColumns[0].SortMode = DevExpress.XtraGrid.ColumnSortMode.Value;
                gvResults.VisibleColumns[0].SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;
                gvResults.MoveFirstRow();
            }
        }

        /// <summary>
        /// Copies a saved column's sort settings and width onto a grid column. A column that was
        /// not sorted when saved has its sort cleared.
        /// </summary>
        private void ApplyFoxyToDX(NorvaRo.GeneralControls.Design.FoxyColumn fc, DevExpress.Xpf.Grid.GridColumn gc)
        {
            if (fc.IsSorted)
            {
                gc.SortOrder = fc.SortOrder;
                gc.SortIndex = fc.SortIndex;
                gc.SortMode = fc.SortMode;
            }
            else
            {
                gc.SortOrder = DevExpress.Data.ColumnSortOrder.None;
            }
            gc.Width = fc.Width;
        }
        /// <summary>
        /// Builds the key under which a step's layout is saved for each user. With a ParentControl
        /// it joins object type, filter, step hash and current index, for example "TAddress|where
        /// 1=1|" + Hash + "1" for step 1, with no separator between hash and index. It reads
        /// CurrentStepIndex rather than the step, so it must be called while that step is current.
        /// </summary>
        private string GetStepHash(Garrora.CertificateBuilder.Core.CertificateCore.LookupStep step)
        {
            if (this.ParentControl != null)
            {
                return string.Format("{0}|{1}|{2}{3}", this.ParentControl.DBObjectType, this.ParentControl.SQLWhere, step.Hash, this.CurrentStepIndex);
            }
            return step.Hash;
        }
        /// <summary>
        /// Captures each visible column's field, sort state, visible index and actual width. When
        /// the user has no record under this step's key, one is created and added first; then the
        /// serialized layout is written with Update.
        /// </summary>
        private void WriteCurrentStepLayout()
        {
            Garrora.CertificateBuilder.Core.CertificateCore.LookupStep currentStep = Process.Steps[CurrentStepIndex];
            if (currentStep != null)
            {
                NorvaRo.GeneralControls.Design.UserLayoutInfo userLayout = new NorvaRo.GeneralControls.Design.UserLayoutInfo();
                foreach (DevExpress.Xpf.Grid.GridColumn gc in this.gvResults.VisibleColumns)
                {
                    userLayout.AllColumns.Add(new NorvaRo.GeneralControls.Design.FoxyColumn()
                    {
                        FieldName = gc.FieldName,
                        SortMode = gc.SortMode,
                        SortIndex = gc.SortIndex,
                        SortOrder = gc.SortOrder,
                        IsSorted = gc.IsSorted,
                        VisibleIndex = gc.VisibleIndex,
                        Width = gc.ActualWidth,
                    });
                }

                Garrora.Data.TUserLayout savedFile = Garrora.Data.TUserLayout.GetWPFFoxyLayout(this.GetStepHash(currentStep), Garrora.TContext.Current.UserInfo.UserID);
                if (savedFile == null)
                {
                    savedFile = new TUserLayout();
                    savedFile.UserID = Garrora.TContext.Current.UserInfo.UserID;
                    savedFile.FoxyContext = this.GetStepHash(currentStep);
                    savedFile.IsWPFFoxy = true;
                    savedFile.Add(false);
                }
                savedFile.LayoutData = NorvaRo.GeneralControls.Design.FoxyWPFGrid.SaveFoxyContext_Static(userLayout);
                savedFile.Update();
            }
        }
        /// <summary>
        /// Loads the saved layout first, and any failure leaves it null so the default Sort is
        /// used. Existing columns, sorting and ItemsSource are cleared, so callers must set the
        /// data afterwards.
        /// </summary>
        private void BuildColumnsFromStep(LookupStep step)
        {
            NorvaRo.GeneralControls.Design.UserLayoutInfo userLayout = null;
            try
            {
                Garrora.Data.TUserLayout savedFile = Garrora.Data.TUserLayout.GetWPFFoxyLayout(this.GetStepHash(step), Garrora.TContext.Current.UserInfo.UserID);
                if (savedFile != null)
                {
                    userLayout = NorvaRo.GeneralControls.Design.FoxyWPFGrid.LoadFoxyContext_Static(savedFile.LayoutData);
                }

            }
            catch
            {
            }

            gcResults.Columns.Clear();
            gcResults.ClearSorting();
            gcResults.ItemsSource = null;




            // A step's explicit VisibleColumns, with their captions, take precedence. Otherwise
            // columns come from the step's map plus the search's visible columns. ID never becomes
            // a column.
            if (step.VisibleColumns.Count > 0)
            {
                foreach (DbGridViewProperty property in step.VisibleColumns)
                {
                    if (property.FieldName != "ID")
                    {
                        DevExpress.Xpf.Grid.GridColumn column = new DevExpress.Xpf.Grid.GridColumn()
                        {
                            FieldName = property.FieldName,
                            Header = property.Caption,
                        };
                        var B = new Binding(property.FieldName)
                        {
                            Mode = BindingMode.OneWay
                        };
                        column.Binding = B;
                        gcResults.Columns.Add(column);
                    }
                }
            }
            else
            {
                bool hasGroups = false;
                // The search's type lets a header come from a GarroraReportOptions ColumnHeading
                // on the matching property, with the name matched ignoring case. Without one, the
                // DB property name is the header.
                var type = GetTypeFromQuoeryLookup(step.QueryKey);
                System.ComponentModel.PropertyDescriptorCollection typeProperties = null;
                if (type != null)
                    typeProperties = System.ComponentModel.TypeDescriptor.GetProperties(type);
                foreach (DbPropertyToCertPropertyMapper mapper in step.Map)
                {
                    if (mapper.DBProperty != "ID")
                    {
                        DevExpress.Xpf.Grid.GridColumn column = new DevExpress.Xpf.Grid.GridColumn()
                        {
                            FieldName = mapper.DBProperty,
                            Header = mapper.DBProperty,

                            
                        };

                        if (typeProperties != null)
                        {
                            var prop = typeProperties.Find(mapper.DBProperty,true);
                            if (prop != null)
                            {
                                foreach (Attribute attr in prop.Attributes)
                                {
                                    if (attr is Garrora.GarroraReportOptions)
                                    {
                                        column.Header = ((Garrora.GarroraReportOptions)attr).ColumnHeading;
                                        break;
                                    }
                                }
                            }
                            
                        }
                        var B = new Binding(mapper.DBProperty)
                        {
                            Mode = BindingMode.OneWay
                        };
                        column.Binding = B;
                        // This column groups the rows by first character under a blank header.
                        if (mapper.DBProperty == "DisplayNameFirstCharacter")
                        {
                            column.GroupIndex = 0;
                            column.Header = " ";
                            hasGroups = true;
                        }
                        gcResults.Columns.Add(column);
                    }
                }
                // When the step takes input, the registered search's remaining visible columns are
                // added too. GetColumnByFieldName skips fields already created from the map.
                if (step.InputParams != null && step.InputParams.Count > 0)
                {
                    GarroraProperty inputParam = PropertyMap.FindProperty(step.InputParams[0].PropertyName);

                    if (SearchFactory.SEARCHES.ContainsKey(step.QueryKey))
                    {
                        SearchData search = SearchFactory.SEARCHES[step.QueryKey];
                        if (search != null)
                        {
                            foreach (string field in search.VisibleColumns)
                            {
                                if (gcResults.Columns.GetColumnByFieldName(field) == null)
                                {
                                    if (field != "ID")
                                    {
                                        DevExpress.Xpf.Grid.GridColumn column = new DevExpress.Xpf.Grid.GridColumn()
                                        {
                                            FieldName = field,
                                            Header = field,
                                        };
                                        var B = new Binding(field)
                                        {
                                            Mode = BindingMode.OneWay
                                        };
                                        column.Binding = B;
                                        gcResults.Columns.Add(column);
                                    }
                                }
                            }
                        }
                    }
                }
                if (hasGroups)
                {
                    gcResults.ExpandAllGroups();
                }
            }







            // Saved settings are matched by field name, and columns with no saved entry keep their
            // defaults.
            if (userLayout != null)
            {
                //Apply saved settings
                foreach (DevExpress.Xpf.Grid.GridColumn column in gvResults.VisibleColumns)
                {
                    var foundColumn = userLayout.AllColumns.Find(o => o.FieldName == column.FieldName);
                    if (foundColumn != null)
                    {
                        ApplyFoxyToDX(foundColumn, column);
                    }
                }
            }
            else
            {
                Sort();
            }


        }
        /// <summary>
        /// Returns null when the key has no registered search, and headers then fall back to
        /// property names.
        /// </summary>
        private System.Type GetTypeFromQuoeryLookup(string queryKey)
        {
            if (SearchFactory.SEARCHES.ContainsKey(queryKey))
            {
                SearchData searchData = SearchFactory.SEARCHES[queryKey];
                return searchData.SearchType;
            }
            return null;
        }
        /// <summary>
        /// Sets PropertyMap, which FormatLookupSQL and the input-param lookups use. On first entry,
        /// a LookupControl whose PrepopulateProperty has a GarroraID of 1 or more selects the row
        /// with that ID on the current step and advances, so the user starts on the next step. This
        /// happens only when the step's rows are an XBase list and a next step exists; otherwise
        /// the current step loads normally.
        /// </summary>
        internal void Init(PropertyMap propertyMap, bool wasReset = false)
        {
            this.PropertyMap = propertyMap;
            bool gotAutomatic = false;

            if (!wasReset)
            {
                if (this.ParentControl != null && this.ParentControl.LookupControl != null)
                {
                    var lookupControl = this.ParentControl.LookupControl;
                    if (!string.IsNullOrWhiteSpace(lookupControl.PrepopulateProperty))
                    {
                        var prepopProp = propertyMap.FindProperty(lookupControl.PrepopulateProperty);

                        var prepopDBProperty = prepopProp as Garrora.CertificateBuilder.Core.CertificateCore.GarroraDBProperty;
                        if (prepopDBProperty != null && prepopDBProperty.GarroraID >= 1)
                        {
                            LookupStep step = Process.Steps[CurrentStepIndex];
                            LoadData(step.QueryKey, null, step);
                            var results = this.gcResults.ItemsSource as List<XBase>;
                            if (results != null)
                            {
                                var matchingItem = results.Find(o => o.ID == prepopDBProperty.GarroraID);
                                if (matchingItem != null && (CurrentStepIndex + 1) < Process.Steps.Count)
                                {
                                    PopulateDataFromCurrentStep(matchingItem);
                                    MoveNext(matchingItem);
                                    gotAutomatic = true;
                                }
                            }
                            //Lookup the prepopProp in a given Lookup query.  When you find it fake it like its a listview item and select it

                        }
                    }
                }
            }
            if (!gotAutomatic)
            {
                if (Process != null)
                {
                    if (Process.Steps.Count > 0)
                    {
                        LookupStep step = Process.Steps[CurrentStepIndex];
                        object param = null;
                        // Only the first input param is passed to the query.
                        if (step.InputParams != null && step.InputParams.Count > 0)
                        {
                            GarroraProperty inputParam = PropertyMap.FindProperty(step.InputParams[0].PropertyName);
                            var tempTest = inputParam as Garrora.CertificateBuilder.Core.CertificateCore.GarroraDBProperty;
                            if (tempTest != null)
                            {
                                //This is a special case just because the db "like" search this uses does not work great
                                //with ids that are not strings
                                param = (tempTest).GarroraID;
                            }
                            else
                            {
                                param = inputParam?.getValue();
                            }
                        }
                        LoadData(step.QueryKey, param, step);
                    }
                }
                else
                {
                    LoadData("", null, null);
                }
            }
        }
        #region Header Buttons
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Reset();
        }

        /// <summary>
        /// Adds empty strings for every mapping from the current step to the last, so the
        /// certificate properties of skipped steps still get a value. Finishing on step 1 of 3, for
        /// example, adds blanks for steps 1 and 2. Then Results is raised and the dialog closes.
        /// </summary>
        private void btnFinish_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentStepIndex < Process.Steps.Count)
            {
                for (int i = CurrentStepIndex; i < Process.Steps.Count; ++i)
                {
                    foreach (DbPropertyToCertPropertyMapper mapper in Process.Steps[i].Map)
                    {
                        LookupValue tempResult = new LookupValue()
                        {
                            PropertyName = mapper.CertProperty,
                            Value = "",
                            Map = mapper,
                        };
                        Results.Values.Add(tempResult);
                    }
                }
            }
            this.OnItemSelected?.Invoke(Results);
            this.DialogResult = true;
        }


        /// <summary>
        /// Uses the step's title when it has one, otherwise the fixed prefix.
        /// </summary>
        private void SetTitle(LookupStep step)
        {
            if (!string.IsNullOrEmpty(step.Title))
            {
                this.Title = string.Format("{0}", step.Title);
            }
            else
            {
                this.Title = TitlePrefix;
            }
        }
        /// <summary>
        /// Finish and Back are enabled only after the first step.
        /// </summary>
        private void SetButtonStates()
        {
            this.btnFinish.IsEnabled = (CurrentStepIndex != 0);
            this.btnBack.IsEnabled = (CurrentStepIndex > 0);
        }

        #endregion

        #region Global
        /// <summary>
        /// Builds a DevExpress criteria string that ORs a Contains test over every visible column,
        /// with single quotes doubled. For columns Name and Town and the text O'B it gives
        /// (Contains([Name],'O''B')) OR (Contains([Town],'O''B')). A parse error is swallowed and
        /// the previous filter stays.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            gvResults.SearchPanelHighlightResults = true;
            this.gvResults.ShowFilterPanelMode = DevExpress.Xpf.Grid.ShowFilterPanelMode.Never;
            string filter = "";
            string search = this.tbSearch.Text.Replace("'", "''");
            try
            {

                for (int i = 0; i < this.gvResults.VisibleColumns.Count; ++i)
                {
                    DevExpress.Xpf.Grid.GridColumn column = this.gvResults.VisibleColumns[i];

                    if (i < this.gvResults.VisibleColumns.Count - 1)
                    {
                        filter += String.Format("(Contains([{0}],'{1}')) OR ", column.FieldName, search);
                    }
                    else
                    {
                        filter += String.Format("(Contains([{0}],'{1}'))", column.FieldName, search);
                    }
                }
                this.gcResults.FilterCriteria = DevExpress.Data.Filtering.CriteriaOperator.Parse(filter);
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Marks the address for editing, then carries on as a normal selection.
        /// </summary>
        private void BtnOpenCopy_Click(object sender, RoutedEventArgs e)
        {
            Results.EditAddress = true;
            GoNext();
        }

        #region Helpers
        /// <summary>
        /// Deletes the user's saved layout for the current step and rebuilds the default columns.
        /// The rows are kept aside and put back, because the rebuild clears ItemsSource. Errors are
        /// swallowed.
        /// </summary>
        private void BarButtonItem_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {

            try
            {
                object oldData = this.gcResults.ItemsSource;
                LookupStep step = this.Process.Steps[this.CurrentStepIndex];
                Garrora.Data.TUserLayout savedFile = Garrora.Data.TUserLayout.GetWPFFoxyLayout(GetStepHash(step), Garrora.TContext.Current.UserInfo.UserID);
                if (savedFile != null)
                {
                    savedFile.Delete();
                }
                this.BuildColumnsFromStep(step);
                this.gcResults.ItemsSource = oldData;
            }
            catch
            {

            }
        }
        #endregion
        #endregion
    }
}
