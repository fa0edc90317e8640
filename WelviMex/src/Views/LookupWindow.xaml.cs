/*
 * Runs a multi-step lookup dialog over a LookupProcess. Each step loads records into a DevExpress
 * grid, and the user picks a row with Enter, a double-click, an item mouse-up or the copy button.
 * The values mapped from that row are added to a shared LookupResult, and the window then moves to
 * the next step. On the last step it instead raises OnItemSelected with the collected result and
 * closes with DialogResult true. Rows come from a SearchFactory search registered under the step's
 * QueryKey, or else by reflection over the parent control's DB object type. Init must follow
 * construction, and CurrentStepIndex, Results and PropertyMap are shared by every handler.
 */
namespace WelviMex.Views
{
    using System;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Input;
    using System.ComponentModel;

    using Garrora;
    using Garrora.CertificateBuilder.Core.Controls;
    using static NorvaRo.BuildCertificate.Builder;
    using NorvaRo.HelperWindow.Lookup;
    using NorvaRo.HelperWindow.ResultContainers;
    using NorvaRo.HelperWindow.Search;

    using Garrora.CertificateBuilder.Core.CertificateCore;
    using Garrora.Data;
    using Garrora.Data.X;
    using System.Collections.Generic;
    using DevExpress.Xpf.Grid;

    /// <summary>
    /// Interaction logic for LookupWindow.xaml
    /// </summary>
    public partial class LookupWindow
    {
        #region Variables

        // Int to get the current step we are in.
        private int CurrentStepIndex;

        /// <summary>
        /// The ordered steps of the lookup; CurrentStepIndex indexes Process.Steps, and the code
        /// moves forward only while a next step exists.
        /// </summary>
        private LookupProcess Process;

        /// <summary>
        /// Collects one LookupValue per mapped property across all steps; Reset replaces it, and an
        /// address pick replaces it with the output of ProcessLookup.
        /// </summary>
        private NorvaRo.HelperWindow.Lookup.LookupResult Results;

        /// <summary>
        /// Set by Init, and stays null until Init runs; used to resolve step input parameters and
        /// the placeholders in SQLWhere.
        /// </summary>
        private PropertyMap PropertyMap { get; set; }

        /// <summary>
        /// Supplies DBObjectType, SQLWhere and LookupControl for the reflection load path, the
        /// address check and prepopulation.
        /// </summary>
        private ControlLookupInfo ParentControl;

        private const string TitlePrefix = "Certificate Lookup";

        #endregion

        /// <summary>
        /// Raised with Results just before DialogResult is set, whether the last step was chosen or
        /// Done was clicked.
        /// </summary>
        public event OnItemSelectedHandler OnItemSelected;

        #region CTor

        /// <summary>
        /// Loads no data; the caller must call Init with a PropertyMap before the grid shows
        /// anything.
        /// </summary>
        public LookupWindow(LookupProcess lookupProcess, ControlLookupInfo parentControl)
        {
            // Variables that are passed to the window
            this.Process = lookupProcess;
            // Results exists before any handler runs, so the selection paths can append to it
            // without a null check.
            this.Results = new LookupResult();
            this.ParentControl = parentControl;

            this.InitializeComponent();

            // Enter and double-click are both routed through GoNext, so they behave the same way.
            this.gcResults.MouseDoubleClick += this.GcResults_MouseDoubleClick;
            this.gcResults.PreviewKeyDown += this.GcResults_PreviewKeyDown;

            this.gvResults.Focus();
        }

        /// <summary>
        /// Back-button path. It drops every value collected so far, returns to step 0 and reloads
        /// that step through Init.
        /// </summary>
        private void Reset()
        {
            this.ClearSearch();

            // Create a new results object
            this.Results = new LookupResult();

            // Reset the step that we are on and set it back to 0.
            this.CurrentStepIndex = 0;

            // wasReset is true so prepopulation is skipped; otherwise the preset record would move
            // the window past step 0 again.
            this.Init(this.PropertyMap, true);
        }

        private void GcResults_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter confirms the selected row; marking the preview event handled keeps the key
            // from reaching the grid's own key handling.
            if (e.Key == Key.Return)
            {
                this.GoNext();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handled is set before GoNext, which may close the dialog.
        /// </summary>
        private void GcResults_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            this.GoNext();
        }

        /// <summary>
        /// Does nothing when no row is selected. The row's values are recorded first. If it is the
        /// last step, for example index 1 of 2 (1 + 1 == 2), the result is raised and the window
        /// closes. Otherwise the window moves to the next step, but only for XBase rows; other rows
        /// leave it on the current step with their values already added.
        /// </summary>
        private void GoNext()
        {
            var record = this.gcResults.SelectedItem;
            if (record != null)
            {
                this.PopulateDataFromCurrentStep(record);

                // if its the last step, we are done.
                if (this.CurrentStepIndex + 1 == this.Process.Steps.Count)
                {
                    this.OnItemSelected?.Invoke(this.Results);
                    this.DialogResult = true;
                }
                else
                {
                    if (record is XBase @base)
                    {
                        this.MoveNext(@base);
                    }
                }
            }
        }
        #endregion


        #region Load Data

        // Populates the window with the data for the given step.
        public void LoadData(string lookupKey, object param, LookupStep step)
        {
            // Buttons and title are set first, so they match CurrentStepIndex even when no rows
            // end up loading.
            this.SetButtonStates();
            this.SetTitle(step);

            // Registered-search path: every DB property this step maps is added to the search's
            // visible columns, so each mapped field can be shown and read back.
            if (SearchFactory.SEARCHES.ContainsKey(lookupKey))
            {
                SearchData data = SearchFactory.SEARCHES[lookupKey];

                foreach (var map in step.Map)
                {
                    if (!data.VisibleColumns.Contains(map.DBProperty))
                    {
                        data.VisibleColumns.Add(map.DBProperty);
                    }
                }

                // The copy button is shown and enabled only when the search returns addresses.
                this.btnOpenCopy.Visibility = data.SearchType == typeof(XAddress) ? Visibility.Visible : Visibility.Collapsed;
                this.btnOpenCopy.IsEnabled = (data.SearchType == typeof(XAddress)) ? true : false;

                // param is whatever the caller passed: a company ID from MoveNext, the first input
                // parameter from Init, or null.
                List<XBase> results = data.GetSearchResults(param);
                this.LoadList(results, data.PrimaryDataField, step);
            }
            else
            {
                try
                {
                    // Fallback path: it needs a parent control, builds the query by hand and loads
                    // rows through a static method found by reflection.
                    if (this.ParentControl != null)
                    {
                        // The type name is built from the control's DBObjectType inside the
                        // Garrora.Data namespace of the Core assembly; an unknown name gives null
                        // and loads nothing.
                        System.Type type = System.Type.GetType(string.Format("Garrora.Data.{0}, Core", this.ParentControl.DBObjectType));

                        if (type != null)
                        {
                            // The instance supplies the table name and is the Invoke target; a
                            // static method ignores that target.
                            TBase tbase = Activator.CreateInstance(type) as TBase;
                            // Where-clause rules: if SQLWhere already starts with "where" (checked
                            // after trimming, ignoring case), it is used whole once its
                            // placeholders are filled. Other text is wrapped, so "Active = 1"
                            // becomes "where Active = 1". An empty or blank SQLWhere gives "where
                            // 1=1".
                            string where = "where {0}";

                            if (!string.IsNullOrWhiteSpace(this.ParentControl.SQLWhere))
                            {
                                if (this.ParentControl.SQLWhere.ToLower().Trim().StartsWith("where"))
                                {
                                    where = this.FormatLookupSQL(this.ParentControl.SQLWhere, step);
                                }
                                else
                                {
                                    where = string.Format(where, this.FormatLookupSQL(this.ParentControl.SQLWhere, step));
                                }
                            }
                            else
                            {
                                where = string.Format(where, "1=1");
                            }

                            MethodInfo GetList = null;
                            // #WHERE# is swapped in after Sql.Format runs, so the where text
                            // itself does not pass through Sql.Format.
                            string sql = Sql.Format("select * from {0} #WHERE# {current} {!dad}", tbase.DatabaseTable).Replace("#WHERE#", where);

                            // Looks for a static GetList(string) of any visibility and falls back
                            // to GetListSQL(string); if neither exists, nothing loads.
                            GetList = type.GetMethod("GetList", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, new Type[] { typeof(string) }, null);

                            if (GetList == null)
                            {
                                GetList = type.GetMethod("GetListSQL", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, new Type[] { typeof(string) }, null);
                            }

                            if (GetList != null)
                            {
                                // The result must be an IEnumerable<TBase>; anything else becomes
                                // null through the cast and loads nothing.
                                IEnumerable<TBase> results = GetList.Invoke(tbase, new object[] { sql }) as IEnumerable<TBase>;

                                if (results != null)
                                {
                                    List<TBase> bases = new List<TBase>(results);
                                    this.LoadList(bases, this.ParentControl.DisplayMemberName, step);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Reads the current value of the DB property named by the parameter through PropertyMap;
        /// returns null when no such property is found.
        /// </summary>
        private object getInputParamValue(LookupParam lookupparam)
        {
            GarroraDBProperty property = this.PropertyMap.FindDBProperty(lookupparam.PropertyName);
            if( property != null ) 
            {
                return property.getValue();
            }
            else return null;
        }

        /// <summary>
        /// Replaces each "{{Name}}" placeholder for the step's input parameters with that
        /// property's GarroraID. For example, "CompanyID = {{Company}}" with a GarroraID of 42
        /// becomes "CompanyID = 42". With no PropertyMap the input comes back unchanged.
        /// </summary>
        private string FormatLookupSQL(string input, LookupStep step)
        {
            string output = input;
            if( this.PropertyMap != null )
            {
                foreach (LookupParam param in step.InputParams)
                {
                    GarroraDBProperty property = this.PropertyMap.FindDBProperty(param.PropertyName);
                    if (property != null)
                    {
                        // A "{{PropertyName}}" placeholder is replaced by the GarroraID of the
                        // matching DB property; placeholders with no matching property are left in
                        // the SQL.
                        output = output.Replace("{{" + param.PropertyName + "}}", property.GarroraID.ToString());
                    }
                }
            }
            return output;
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Same flow as GoNext for a LookupItem sender, using its StoredObject. Here MoveNext is
        /// always called on a non-final step, and a StoredObject that is not an XBase arrives there
        /// as null.
        /// </summary>
        private void Item_MouseUp(object sender, MouseButtonEventArgs e)
        {
            LookupItem item = sender as LookupItem;
            if (item != null)
            {
                this.PopulateDataFromCurrentStep(item.StoredObject);

                // if its the last step, we are done.
                if (this.CurrentStepIndex + 1 == this.Process.Steps.Count)
                {
                    this.OnItemSelected?.Invoke(this.Results);
                    this.DialogResult = true;
                }
                else
                {
                    this.MoveNext(item.StoredObject as XBase);
                }
            }
        }

        /// <summary>
        /// Reads a public instance property by name through reflection; returns null for a null
        /// item, a null name or a property the type does not have.
        /// </summary>
        private object getValueFromBase(object item, string property)
        {
            if( item != null && property != null )
            { 
                PropertyInfo info = item.GetType().GetProperty(property);
                if (info != null)
                {
                    return info.GetValue(item);
                }
            }
            
            return null;
        }

        /// <summary>
        /// Records the chosen row for the current step, either by replacing Results for an address
        /// or by appending mapped values.
        /// </summary>
        private void PopulateDataFromCurrentStep(object record)
        {

            XAddress address = record as XAddress;
            // An address picked for a TAddress control reloads the full TAddress by ID and lets
            // AddSiteResult build the result. This replaces Results entirely instead of appending
            // to it.
            if (address != null && this.ParentControl.DBObjectType == "TAddress")
            {
                TAddress addy = new TAddress(address.ID, TBase.DefaultReadOption);
                // A null CompanyID on the address becomes 0.
                AddSiteResult addSiteResults = new AddSiteResult
                {
                    Company = addy.Company,
                    CompanyID = addy.CompanyID ?? 0,
                    Address = addy,
                    Contact = addy.MainContact,
                };

                this.Results = addSiteResults.ProcessLookup(this.Process, this.PropertyMap, true);
            }
            else
            {
                if (record != null)
                {
                    LookupStep currentStep = this.Process.Steps[this.CurrentStepIndex];

                    // Only the first step sets the lookup's primary identity. A missing ID becomes
                    // 0 through Convert.ToInt32, and a missing display value becomes "".
                    if (this.CurrentStepIndex == 0)
                    {
                        object result = getValueFromBase(record, currentStep.DisplayName);
                        object id = getValueFromBase(record, "ID");
                        this.Results.PrimaryStepServerID = Convert.ToInt32(id);
                        this.Results.PrimaryStepDisplayName = result != null ? result.ToString() : "";
                    }

                    // Each map adds one value read from the row's DBProperty, so values pile up in
                    // step order across the whole lookup.
                    foreach (DbPropertyToCertPropertyMapper map in currentStep.Map)
                    {
                        LookupValue value = new LookupValue
                        {
                            PropertyName = map.CertProperty,
                            Value = getValueFromBase(record, map.DBProperty),
                            Map = map,
                        };

                        this.Results.Values.Add(value);
                    }
                }
            }
        }

        /// <summary>
        /// The text is reset before FilterCriteria, so the grid ends with no filter even if the
        /// text change rebuilds one.
        /// </summary>
        private void ClearSearch()
        {
            this.tbSearch.Text = "";
            gcResults.FilterCriteria = null;
        }

        /// <summary>
        /// CurrentStepIndex is raised even when record is null; in that case the new step loads
        /// nothing.
        /// </summary>
        private void MoveNext(XBase record)
        {
            this.ClearSearch();

            this.CurrentStepIndex++;

            if (record != null)
            {
                // Every caller checks that a next step exists before calling, so this index stays
                // in range.
                LookupStep step = this.Process.Steps[this.CurrentStepIndex];
                // An AddressLookup step loads only after a company is picked and uses the company
                // ID as its parameter. Any other step loads with no parameter.
                if (step.QueryKey == "AddressLookup")
                {
                    XCompany company = record as XCompany;
                    if (company != null)
                    {
                        this.LoadData(step.QueryKey, company.ID, step);
                    }
                }
                else
                {
                    this.LoadData(step.QueryKey, null, step);
                }
            }
        }

        /// <summary>
        /// Used for rows from registered searches. It rebuilds the columns, clears the grid's
        /// search string, binds the rows and sorts. It also expands groups so rows grouped by first
        /// character stay visible.
        /// </summary>
        private void LoadList(List<XBase> baseData, string displayField, LookupStep step)
        {
            BuildColumnsFromStep(step);

            gvResults.SearchString = "";

            this.gcResults.ItemsSource = baseData;
            Sort();

            if (gcResults.IsGrouped)
            {
                gcResults.ExpandAllGroups();
            }
        }

        /// <summary>
        /// Used for the reflection path. It rebuilds columns, binds and sorts, but does not reset
        /// the search string or expand groups.
        /// </summary>
        private void LoadList(List<TBase> baseData, string displayField, LookupStep step)
        {
            BuildColumnsFromStep(step);
            this.gcResults.ItemsSource = baseData;
            Sort();
        }

        /// <summary>
        /// Sorts ascending on the first visible column and focuses the first row, so Enter can
        /// confirm it at once; with no columns nothing changes.
        /// </summary>
        private void Sort()
        {
            if (this.gvResults.VisibleColumns.Count > 0)
            {
                this.gvResults.VisibleColumns[0].SortMode = DevExpress.XtraGrid.ColumnSortMode.Value;
                this.gvResults.VisibleColumns[0].SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;
                this.gvResults.MoveFirstRow();
            }
        }

        private void BuildColumnsFromStep(LookupStep step)
        {
            // Columns and ItemsSource are cleared together, so old rows are never shown against
            // the new step's columns.
            this.gcResults.Columns.Clear();
            this.gcResults.ItemsSource = null;
            // An explicit column list on the step wins: its field names and captions are used as
            // given, and ID is always left out.
            if (step.VisibleColumns.Count > 0)
            {
                foreach (DbGridViewProperty property in step.VisibleColumns)
                {
                    if (property.FieldName != "ID")
                    {
                        GridColumn column = new GridColumn();
                        column.FieldName = property.FieldName;
                        column.Header = property.Caption;
                        System.Windows.Data.Binding binding = new System.Windows.Data.Binding(property.FieldName) { Mode = System.Windows.Data.BindingMode.OneWay };
                        column.Binding = binding;
                        this.gcResults.Columns.Add(column);
                    }
                }
            }
            else
            {
                // Otherwise columns come from the step's Map. Headers come from the
                // GarroraReportOptions attribute on the search type's property, or are the DB
                // property name when there is none.
                bool groupby = false;
                Type type = this.GetTypeFromQuoeryLookup(step.QueryKey);
                PropertyDescriptorCollection properties = null;
                if (type != null)
                {
                    properties = TypeDescriptor.GetProperties(type);
                }

                foreach (DbPropertyToCertPropertyMapper map in step.Map)
                {
                    if (map.DBProperty != "ID")
                    {
                        GridColumn column = new GridColumn();
                        column.FieldName = map.DBProperty;
                        column.Header = map.DBProperty;

                        if (properties != null)
                        {
                            PropertyDescriptor p = properties.Find(map.DBProperty, true);
                            if (p != null)
                            {
                                foreach (Attribute attribute in p.Attributes)
                                {
                                    if (attribute is GarroraReportOptions)
                                    {
                                        // A GarroraReportOptions attribute on the property gives
                                        // the header; without one, the property name is used.
                                        column.Header = ((GarroraReportOptions)attribute).ColumnHeading;
                                    }
                                }
                            }
                        }

                        System.Windows.Data.Binding binding = new System.Windows.Data.Binding(map.DBProperty) { Mode = System.Windows.Data.BindingMode.OneWay };
                        column.Binding = binding;

                        // DisplayNameFirstCharacter becomes the group column with a blank header,
                        // so rows show grouped by initial letter.
                        if (map.DBProperty == "DisplayNameFirstCharacter")
                        {
                            column.GroupIndex = 0;
                            column.Header = " ";
                            groupby = true;
                        }

                        this.gcResults.Columns.Add(column);
                    }
                }

                // When the step has input parameters and a registered search, the search's other
                // visible columns are added too, headed by their raw property names and skipping
                // ID and duplicates.
                if (step.InputParams != null && step.InputParams.Count > 0)
                {
                    GarroraProperty currentproper;
                    currentproper = this.PropertyMap.FindProperty(step.InputParams[0].PropertyName);
                    if (SearchFactory.SEARCHES.ContainsKey(step.QueryKey))
                    {
                        SearchData data = SearchFactory.SEARCHES[step.QueryKey];
                        if (data != null)
                        {
                            foreach (string property in data.VisibleColumns)
                            {
                                if (this.gcResults.Columns.GetColumnByFieldName(property) == null && property != "ID")
                                {
                                    GridColumn column = new GridColumn();
                                    column.FieldName = property;
                                    column.Header = property;
                                    System.Windows.Data.Binding binding = new System.Windows.Data.Binding(property) { Mode = System.Windows.Data.BindingMode.OneWay };
                                    column.Binding = binding;
                                    this.gcResults.Columns.Add(column);
                                }
                            }
                        }
                    }
                }

                if (groupby)
                {
                    gcResults.ExpandAllGroups();
                }
            }
        }

        /// <summary>
        /// Returns the registered search's result type, or null, in which case headers fall back to
        /// property names.
        /// </summary>
        private System.Type GetTypeFromQuoeryLookup(string queryKey)
        {
            if (SearchFactory.SEARCHES.ContainsKey(queryKey))
            {
                return SearchFactory.SEARCHES[queryKey].SearchType;
            }

            return null;
        }

        /// <summary>
        /// Initializes the window as well as loads default data
        /// </summary>
        /// <param name="propertyMap">PropertyMap for which the lookup window is meant</param>
        internal void Init(PropertyMap propertyMap, bool wasReset = false)
        {
            this.PropertyMap = propertyMap;

            // Records whether prepopulation already picked a row and moved on; if so, the normal
            // load below is skipped.
            bool preSelect = false;

            // Prepopulation runs only on the first Init. It needs the parent's PrepopulateProperty
            // to resolve to a DB property with a GarroraID above 0. For example, in a two-step
            // lookup with GarroraID 17, step 0 is loaded, the row with ID 17 is recorded, and the
            // window opens on step 1.
            if (!wasReset && this.ParentControl != null && this.ParentControl.LookupControl != null)
            {
                DBLookupControl lookupcontrol = this.ParentControl.LookupControl;
                if (!(string.IsNullOrWhiteSpace(lookupcontrol.PrepopulateProperty)))
                {
                    GarroraProperty presProp = propertyMap.FindProperty(lookupcontrol.PrepopulateProperty);
                    GarroraDBProperty prePopProp = presProp as GarroraDBProperty;
                    if (prePopProp != null && prePopProp.GarroraID > 0)
                    {
                        LookupStep step = this.Process.Steps[this.CurrentStepIndex];
                        this.LoadData(step.QueryKey, null, step);

                        // Only the registered-search path leaves a List<XBase> in ItemsSource; the
                        // reflection path gives null here and no preselection happens.
                        List<XBase> results = this.gcResults.ItemsSource as List<XBase>;
                        if (results != null)
                        {
                            Predicate<XBase> predicate = (o) => { return o.ID == prePopProp.GarroraID; };
                            XBase item = results.Find(predicate);
                            // The row is preselected only if a next step exists; on a single-step
                            // lookup the normal load below runs instead.
                            if (item != null && this.CurrentStepIndex + 1 < this.Process.Steps.Count)
                            {
                                this.PopulateDataFromCurrentStep(item);
                                this.MoveNext(item);
                                preSelect = true;
                            }
                        }
                    }
                }
            }

            if (!preSelect)
            {
                if (this.Process != null)
                {

                    if (this.Process.Steps.Count > 0)
                    {
                        LookupStep currentStep = this.Process.Steps[this.CurrentStepIndex];

                        object currentvalue = null;

                        // The query parameter comes from the step's first input parameter only.
                        if (currentStep.InputParams != null && currentStep.InputParams.Count > 0)
                        {
                            GarroraProperty currentproper;
                            currentproper = this.PropertyMap.FindProperty(currentStep.InputParams[0].PropertyName);
                            GarroraDBProperty dbproper = currentproper as GarroraDBProperty;

                            if (dbproper != null)
                            {
                                // A DB-backed input passes its GarroraID as the query parameter;
                                // other properties pass their own value.
                                currentvalue = dbproper.GarroraID;
                            }
                            else
                            {
                                currentvalue = currentproper?.getValue();
                            }
                        }

                        this.LoadData(currentStep.QueryKey, currentvalue, currentStep);
                    }
                }
                else
                {
                    this.LoadData("", null, null);
                }
            }
        }
        #endregion

        #region Buttons

        /// <summary>
        /// Handles a click on the back button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Back always returns to the first step, not just one step back.
            this.Reset();
        }

        /// <summary>
        /// Handles a click on the Done button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnFinish_Click(object sender, RoutedEventArgs e)
        {
            // Dont allow lookups to end to eary.
            if (CurrentStepIndex < Process.Steps.Count)
            {
                // Every remaining step, including the current unchosen one, adds an empty value
                // for each of its maps. For example, pressing Done on step 1 of 3 blanks steps 1
                // and 2, so every mapped property still gets an entry.
                for (int index = CurrentStepIndex; index < Process.Steps.Count; index++)
                {
                    foreach (DbPropertyToCertPropertyMapper map in Process.Steps[index].Map)
                    {
                        LookupValue value = new LookupValue
                        {
                            PropertyName = map.CertProperty,
                            Value = "",
                            Map = map,
                        };
                        this.Results.Values.Add(value);
                    }
                }
            }

            this.OnItemSelected?.Invoke(this.Results);
            this.DialogResult = true;
        }
        #endregion

        /// <summary>
        /// Uses the step's own title when it has one, and the fixed prefix otherwise.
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

        #region Button States

        private void SetButtonStates()
        {
            // Done stays disabled on the first step, and Back is enabled only after it. Because
            // LoadData calls this after MoveNext raises the index, the buttons follow the step
            // shown.
            this.btnFinish.IsEnabled = this.CurrentStepIndex == 0 ? false : true;
            this.btnBack.IsEnabled = this.CurrentStepIndex > 0;
        }
        #endregion

        /// <summary>
        /// Builds a DevExpress criteria string that ORs a Contains test over every visible column,
        /// with single quotes doubled so the text stays inside each literal. For example, columns
        /// Name and City with text O'Neil give "(Contains([Name],'O''Neil')) OR
        /// (Contains([City],'O''Neil'))".
        /// </summary>
        private void TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            this.gvResults.SearchPanelHighlightResults = true;
            this.gvResults.ShowFilterPanelMode = ShowFilterPanelMode.Never;
            string searchText = (this.tbSearch.Text ?? "").Replace("'", "''");
            string filtersearchstring = "";
            for (int i = 0; i < this.gvResults.VisibleColumns.Count; i++)
            {
                GridColumn column = this.gvResults.VisibleColumns[i];

                if (i < (this.gvResults.VisibleColumns.Count - 1))
                {
                    filtersearchstring = filtersearchstring + string.Format("(Contains([{0}],'{1}')) OR ", column.FieldName, searchText);
                }
                else
                {
                    filtersearchstring = filtersearchstring + string.Format("(Contains([{0}],'{1}'))", column.FieldName, searchText);
                }
            }

            gcResults.FilterCriteria = DevExpress.Data.Filtering.CriteriaOperator.Parse(filtersearchstring);

        }

        /// <summary>
        /// Shown only for address searches; it flags the result for address editing and then
        /// selects the row the same way Enter does.
        /// </summary>
        private void BtnOpenCopy_Click(object sender, RoutedEventArgs e)
        {
            this.Results.EditAddress = true;
            GoNext();
        }
    }
}
