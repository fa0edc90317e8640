/*
 * Loads graphs of data objects from the database with SQL built from property attributes, and
 * gives them shared base columns, ID equality, custom totals and cached property delegates. Each
 * Get call goes through _InitGetDictionaryOrCollection, which turns required property names into
 * one FieldListContainer per path and writes nested FROM and JOIN text for the search object. The
 * Get*SQL methods wrap a result collection in an item adder and run BuildResult, which preloads
 * lookup tables, reads the rows and creates each top-level object once per ID. LoadData, ReadList
 * and ReadSingleton then fill columns and child objects row by row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Text;
using System.Reflection;
using Garrora.Search;
using System.Linq;
using System.Linq.Expressions;
using Garrora.ReportClasses;
using Garrora.Data.X.ResultCaching;
using Garrora.Data.X.Interfaces;
using Garrora.Data.X.Attributes;

namespace Garrora.Data.X
{
    /// <summary>
    /// Derived classes supply the table name, the loading of their own columns and the per-row
    /// building of their child objects; the rest is shared through generic methods constrained to T
    /// : XBase, new(), which create short-lived instances of T to reach instance members such as
    /// GetSearchObject and GetList.
    /// </summary>
    public abstract class XBase : TSuperBase, INotifyPropertyChanged, IDisposable, Interfaces.IXClassificationTypeDescriptor, IXHasCustomTotals, Garrora.ReportClasses.IXSummaryReport, Garrora.Data_Classes.X.Interfaces.IXBase
    {
        /// <summary>
        /// Marks a foreign key value as a quoted constant rather than a column, e.g.
        /// "ForeignID|#LITERAL_STRING#[Job]".
        /// </summary>
        public const string LITERAL_STRING = "#LITERAL_STRING#";

        #region Multithreaded Tasks
        /// <summary>
        /// BuildResult hands finished top-level objects to cleardown in batches of this size
        /// instead of all at the end. With 250 distinct objects, a batch of 100 runs when the 101st
        /// object's first row arrives, another when the 201st arrives, and the last 50 run after
        /// the final row.
        /// </summary>
        private const int PARALLEL_BITE_SIZE = 100;
        #endregion

        #region (Big) Caches for Getters and Setters
        /// <summary>
        /// Getter delegates per class type, then per property name, filled on demand by GetFunc,
        /// which takes this dictionary's lock to find or add a type's entry and then that type's
        /// own dictionary lock to add getters.
        /// </summary>
        public static Dictionary<Type, Dictionary<string, FuncContainerBase>> GetterFuncCache = new Dictionary<Type, Dictionary<string, FuncContainerBase>>();
        /// <summary>
        /// Setter delegates in the same two-level layout, filled by GetAction under the same
        /// locking as the getters.
        /// </summary>
        public static Dictionary<Type, Dictionary<string, ActionContainerBase>> SetterActionsCache = new Dictionary<Type, Dictionary<string, ActionContainerBase>>();
        #endregion
        #region Sundry properties and parameterless methods

        /// <summary>
        /// Set only by CancelBuildResult and never reset, so once it is set every later BuildResult
        /// run through this instance also stops early and aborts its adder.
        /// </summary>
        private bool _cancelBuild = false;

        /// <summary>
        /// Can be called from another thread while BuildResult reads: the loop stops before the
        /// next row, the final classification work is skipped, and the item adder's Abort empties
        /// what was collected, so the caller gets an empty result rather than a partial one.
        /// </summary>
        public void CancelBuildResult()
        {
            _cancelBuild = true;
        }
        
        #region IXBase Members

        /// <summary>
        /// Zero-based order in which BuildResult created this object as a top-level item; child
        /// objects built by ReadList and ReadSingleton keep the default 0.
        /// </summary>
        public int IndexInList { get; internal set; }

        /// <summary>
        /// Filled once by the constructor from the derived class's GetDatabaseTableName and exposed
        /// read-only through GetDBTableName.
        /// </summary>
        private string _databaseTableName = "";
        public string GetDBTableName => _databaseTableName;

        /// <summary>
        /// Gets the database table name.
        /// </summary>
        /// <value>The name of the database table.</value>
        protected abstract string GetDatabaseTableName { get; }

        /// <summary>
        /// GetDatabaseTableName is a derived override run from the base constructor, before any
        /// derived constructor body, so an override must not depend on values a derived constructor
        /// body sets.
        /// </summary>
        public XBase ()
        {
            this._databaseTableName = GetDatabaseTableName;
        }

        // ===== Fields ===== //

        [XField("ID")]
        public int ID { get; private set; }
        /// <summary>
        /// ID has a private setter; derived classes assign it through this method, while
        /// BuildResult, ReadList and ReadSingleton set it directly.
        /// </summary>
        protected void SetId(int id) { this.ID = id; }

        /// <summary>
        /// Each XField property below maps to the column named in its attribute; LoadData assigns
        /// it only when that column was selected for the object's container, so properties that
        /// were not requested keep their type defaults.
        /// </summary>
        [AvalibleToPrint(false)]
        [XField("DateAdded")]
        [GarroraReportOptions(true, false, "Date Added", GarroraReportOptions.eDisplayFormat.DateAndTime)]
        public DateTime DateAdded { get; private set; }

        [AvalibleToPrint(false)]
        [XField("DateModified")]
        public DateTime DateModified { get; private set; }

        [AvalibleToPrint(false)]
        [XField("AddedUserID")]
        public int AddedUserID { get; private set; }

        [AvalibleToPrint(false)]
        [XField("ModifiedUserID")]
        public int ModifiedUserID { get; private set; }

        [AvalibleToPrint(false)]
        [XField("Archived")]
        public bool Archived { get; private set; }

        /// <summary>
        /// Requesting this property makes BuildFieldListContainers follow the dependency on "this"
        /// and select the Archived and Deleted columns of the same row, so both are loaded before
        /// the getter combines them.
        /// </summary>
        [XPropertyDependency("this", "Archived", "Deleted")]
        public bool ArchivedOrDeleted { get { return this.Archived || this.Deleted; } }

        [AvalibleToPrint(false)]
        [XField("Deleted")]
        public bool Deleted { get; private set; }

        [AvalibleToPrint(false)]
        [XField("Queued")]
        public bool Queued { get; private set; }

        [AvalibleToPrint(false)]
        [XField("Demo")]
        public bool IsDemo { get; private set; }

        [AvalibleToPrint(false)]
        [XField("VersionNumber")]
        public int VersionNumber { get; private set; }

        /// <summary>
        /// The setter is internal; BuildFieldListContainers always selects Grouping for XAddress
        /// containers, and GetNotesCache groups address notes by the note's ForeignGrouping.
        /// </summary>
        [AvalibleToPrint(false)]
        [XField("Grouping")]
        public int? Grouping { get; internal set; }

        [AvalibleToPrint(false)]
        [XField("CurrentVersion")]
        public bool CurrentVersion { get; private set; }

        [AvalibleToPrint(false)]
        [XField("v3ID")]
        public int V3ID { get; private set; }

        [AvalibleToPrint(false)]
        [XField("v3Table")]
        public string V3Table { get; private set; }

        [AvalibleToPrint(false)]
        [XField("__KeyGUID")]
        public string KeyGUID { get; private set; }

        [AvalibleToPrint(false)]
        [XField("__Draft")]
        public bool IsDraft { get; private set; }

        [AvalibleToPrint(false)]
        [XField("__DraftDate")]
        public DateTime DraftDate { get; private set; }

        [AvalibleToPrint(false)]
        [XField("CreatedBySystem")]
        public bool CreatedBySystem { get; private set; }

        [AvalibleToPrint(false)]
        [XField("SyncGUID")]
        public string SyncGUID { get; private set; }

        [AvalibleToPrint(false)]
        [XField("SyncVersionGUID")]
        public string SyncVersionGUID { get; private set; }

        [AvalibleToPrint(false)]
        [XField("SyncPreviousVersionGUID")]
        public string SyncPreviousVersionGUID { get; private set; }

        [AvalibleToPrint(false)]
        [XField("SyncStatus")]
        public int SyncStatus { get; private set; }

        [AvalibleToPrint(false)]
        [XField("PreviouslyAllocatedID")]
        public int PreviouslyAllocatedID { get; private set; }

        [AvalibleToPrint(false)]
        [XField("OriginatorDBGUID")]
        public string OriginatorDBGUID { get; private set; }

        [AvalibleToPrint(false)]
        [XField("_SKYNET_ClientID")]
        public int _SKYNET_ClientID { get; private set; }

        [AvalibleToPrint(false)]
        [XField("_SKYNET_DatabaseGUID")]
        public string _SKYNET_DatabaseGUID { get; private set; }
        
        /// <summary>
        /// Access aliases may be at most ACCESS_MAX_ALIAS_SIZE characters. Shorter names pass
        /// through unchanged; a longer one is mapped, once per process, to its first 61 characters
        /// plus a three-digit counter not yet taken, and the same long name maps to the same alias
        /// on every later call. Two 70-character names sharing their first 61 characters become
        /// ...001 and ...002.
        /// </summary>
        internal static string GetAccessTruncatedFieldName(String s)
        {
            if (s.Length <= ACCESS_MAX_ALIAS_SIZE)
            {
                return s;
            }
            if (AccessTruncatedAliases.ContainsKey(s))
            {
                return AccessTruncatedAliases[s];
            }
            else
            {
                int i = 1;
                bool roomIsTaken = true;
                String shortenedName = "";
                while (roomIsTaken)
                {
                    // {1:000} pads the counter to three digits, so for counters below 1000 the
                    // alias is exactly 64 characters long; i++ moves on to the next counter
                    // whenever the candidate is already taken.
                    shortenedName = String.Format("{0}{1:000}", s.Substring(0, ACCESS_MAX_ALIAS_SIZE - 3), i++);
                    roomIsTaken = AccessTruncatedAliases_UsedTruncations.ContainsKey(shortenedName);
                }
                // The first map answers repeat calls for the same long name; the second records
                // every alias handed out, so two different long names never share one.
                AccessTruncatedAliases.Add(s, shortenedName);
                AccessTruncatedAliases_UsedTruncations.Add(shortenedName, true);
                return shortenedName;
            }

        }

        #endregion

        #endregion

        #region Reports
        /// <summary>
        /// Runs the report with the template's own SearchCriteria: the empty override list tells
        /// _RunReport to keep the template's criteria.
        /// </summary>
        public static List<T> RunReport<T>(TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings) where T : XBase, new()
        {
            return _RunReport<T>(report, null, new List<eOverridingParams>(), cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }

        /// <summary>
        /// Runs the report with the given criteria in place of the template's; passing null here
        /// means no criteria at all, which loads every row unless a remote-flavour restriction is
        /// added.
        /// </summary>
        public static List<T> RunReport<T>(TReportTemplate report, TSearchCriteriaGroup searchCriteria, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings) where T : XBase, new()
        {
            return _RunReport<T>(report, searchCriteria, new List<eOverridingParams>() { eOverridingParams.SearchCriteria }, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }

        /// <summary>
        /// Runs the template for this object's own type; the X classes override it with the typed call.
        /// </summary>
        public virtual IList RunReport(TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
        {
            // Finds the generic static overload with seven parameters, which is the one without
            // search criteria, and closes it over this object's runtime type, so calling this on
            // an instance returns the same list as the typed RunReport for that type.
            MethodInfo runReport = typeof(XBase).GetMethods(BindingFlags.Public | BindingFlags.Static)
                .First(m => m.Name == nameof(RunReport) && m.IsGenericMethodDefinition && m.GetParameters().Length == 7);
            // The invoke target is null because the method is static; the List<T> it returns is
            // exposed as a plain IList.
            return (IList)runReport.MakeGenericMethod(GetType()).Invoke(null, new object[] { report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings });
        }

        /// <summary>
        /// Only the four remote flavours are restricted; any other flavour returns the criteria
        /// unchanged. The template's searchable field class is instantiated to learn which fields
        /// carry the customer, site, user or contact IDs; if it does not derive from
        /// TSearchableFieldClass the criteria also come back unchanged.
        /// </summary>
        internal static TSearchCriteriaGroup RunReportAddFlavourSpecificIDtoSearch(TReportTemplate template, TSearchCriteriaGroup _searchCriteria, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
        {
            if (minorFlavour == Core.eMinorFlavour.RemoteCustomer
                || minorFlavour == Core.eMinorFlavour.RemoteSite
                || minorFlavour == Core.eMinorFlavour.RemoteEngineer
                || minorFlavour == Core.eMinorFlavour.RemoteSales)
            {
                TSearchableFieldClass searchClass = Activator.CreateInstance(template.reportDescriptor.SearchableFieldClass) as TSearchableFieldClass;
                if (searchClass != null)
                {
                    _searchCriteria = GetSearchCriteriaForFlavourSpecificIDtoSearch(searchClass, _searchCriteria, minorFlavour, customerID, userID, contactID, siteGroupings);
                }
            }
            return _searchCriteria;
        }

        /// <summary>
        /// Picks a restriction field and ID for the flavour and, when one is found, returns a new
        /// AND group holding the ID restriction, the caller's criteria and, for job searches, a
        /// visibility rule. When the flavour has no field, or the ID is not positive and no site
        /// list applies, the criteria come back unchanged.
        /// </summary>
        public static TSearchCriteriaGroup GetSearchCriteriaForFlavourSpecificIDtoSearch(TSearchableFieldClass searchClass, TSearchCriteriaGroup _searchCriteria, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
        {
            string searchField = string.Empty;
            int searchID = 0;
            IEnumerable<int> searchIDs = null;

            // Customers are limited by customerID on the class's customer field, but only when the
            // class names such a field.
            if (minorFlavour == Core.eMinorFlavour.RemoteCustomer)
            {
                if (!string.IsNullOrEmpty(searchClass.CustomerRemoteSearchField))
                {
                    searchField = searchClass.CustomerRemoteSearchField;
                    searchID = customerID;
                }
            }
            else if (minorFlavour == Core.eMinorFlavour.RemoteSite)
            {
                // Sites are limited by an IN list of the site groupings rather than by one ID;
                // searchID stays 0 here, which sends the choice below to the IN branch.
                string siteField = searchClass.GetSiteRemoteSearchField();
                if (!string.IsNullOrWhiteSpace(siteField))
                {
                    searchField = siteField;
                    searchIDs = siteGroupings;
                }
            }
            else if (minorFlavour == Core.eMinorFlavour.RemoteEngineer || minorFlavour == Core.eMinorFlavour.RemoteSales)
            {
                // Sales and engineer fields come with an ID type saying whether the column holds a
                // user ID or a contact ID; any other ID type leaves searchID at 0, so no
                // restriction is built.
                Tuple<string, TSearchableFieldClass.eRemoteSearchFieldIDType> remoteField = null;
                if (minorFlavour == Core.eMinorFlavour.RemoteSales)
                {
                    remoteField = searchClass.GetSalesRemoteSearchField();
                }
                else if (minorFlavour == Core.eMinorFlavour.RemoteEngineer)
                {
                    remoteField = searchClass.GetEngineerRemoteSearchField();
                }
                if (remoteField != null)
                {
                    searchField = remoteField.Item1;
                    if (remoteField.Item2 == TSearchableFieldClass.eRemoteSearchFieldIDType.UserID)
                    {
                        searchID = userID;
                    }
                    else if (remoteField.Item2 == TSearchableFieldClass.eRemoteSearchFieldIDType.ContactID)
                    {
                        searchID = contactID;
                    }
                }
            }

            TSearchCriteriaItem idCriteria = null;
            // A single positive ID takes precedence. Example: RemoteCustomer with a customer field
            // and customerID 42 gives "field EQUALS 42"; a customerID of 0 gives no restriction
            // and the original criteria are returned.
            if (!string.IsNullOrEmpty(searchField) && searchID > 0)
            {
                idCriteria = new TSearchCriteriaItem(searchField, eSearchOperator.EQUALS, searchID);
            }
            else if (!string.IsNullOrEmpty(searchField) && searchIDs != null)
            {
                // Site restrictions use every grouping in the list with IN; a null list adds
                // nothing.
                idCriteria = new TSearchCriteriaItem(searchField, eSearchOperator.IN, searchIDs);
            }

            if (idCriteria != null)
            {
                TSearchCriteriaGroup group = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
                group.Items.Add(idCriteria);
                if (_searchCriteria != null)
                {
                    // The caller's group is nested unless it holds a direct MAGIC_ALL item, the
                    // placeholder _InitGetDictionaryOrCollection adds when no criteria are given;
                    // only the group's own items are checked, not groups nested inside it.
                    if (!_searchCriteria.Items.Exists(o => o is TSearchCriteriaItem && ((TSearchCriteriaItem)o).Operator == eSearchOperator.MAGIC_ALL))
                    {
                        group.Items.Add(_searchCriteria);
                    }
                }
                // Job searches for customers and engineers also hide jobs whose status
                // classification is flagged hidden for that audience; sales and site searches get
                // no such rule.
                if (searchClass is TJobField)
                {
                    string hideField = "";
                    if (minorFlavour == Core.eMinorFlavour.RemoteCustomer)
                    {
                        hideField = "RemoteHideForCustomer|(bool)|_STATUS_Classification|RemoteHideForCustomer";
                    }
                    else if (minorFlavour == Core.eMinorFlavour.RemoteEngineer)
                    {
                        hideField = "RemoteHideForEngineer|(bool)|_STATUS_Classification|RemoteHideForEngineer";
                    }
                    if (hideField != "")
                    {
                        TSearchCriteriaGroup statusGroup = new TSearchCriteriaGroup(eSearchLogicOperator.OR);
                        // Matching a missing status classification ID keeps jobs without a linked
                        // status row visible, since the OR accepts either no status or a status
                        // whose hide flag is false.
                        statusGroup.Items.Add(new TSearchCriteriaItem("ID|(bool)|_STATUS_Classification|ID", eSearchOperator.IS, null));
                        statusGroup.Items.Add(new TSearchCriteriaItem(hideField, eSearchOperator.EQUALS, false));
                        group.Items.Add(statusGroup);
                    }
                }
                // The new group replaces only the local reference, so the caller's own criteria
                // object is nested but not modified.
                _searchCriteria = group;
            }
            return _searchCriteria;
        }

        /// <summary>
        /// Chooses between the template's and the caller's criteria, adds remote-flavour
        /// restrictions, maps selected columns to property names, then loads through GetList, or
        /// through XBaseResultCache when a cache ID is given; a null or empty cache ID always
        /// queries afresh.
        /// </summary>
        private static List<T> _RunReport<T>(TReportTemplate template, TSearchCriteriaGroup searchCriteria, List<eOverridingParams> overridingParams, string cacheID, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings) where T : XBase, new()
        {
            TSearchCriteriaGroup criteria = overridingParams.Contains(eOverridingParams.SearchCriteria) ? searchCriteria : template.SearchCriteria;
            criteria = RunReportAddFlavourSpecificIDtoSearch(template, criteria, minorFlavour, customerID, userID, contactID, siteGroupings);
            List<string> requiredProperties = SelectedColumnsToXProperties(template.SelectedColumns);
            if (string.IsNullOrEmpty(cacheID))
            {
                return new T().GetList<T>(requiredProperties, criteria, "", null);
            }
            return XBaseResultCache.GetList<T>(cacheID, requiredProperties, criteria, "");
        }

        /// <summary>
        /// Classification columns collapse to their prefix with dots removed and are added once, so
        /// several columns under a prefix such as "Status." request "Status" a single time; every
        /// other column adds its property name, even when it repeats.
        /// </summary>
        public static List<string> SelectedColumnsToXProperties(List<PropertyContainer> _selectedColumns)
        {
            List<string> properties = new List<string>();
            foreach (PropertyContainer column in _selectedColumns)
            {
                if (column.Classification != null)
                {
                    string prefix = column.ClassificationPropertyPrefix.Replace(".", "");
                    if (!properties.Contains(prefix))
                    {
                        properties.Add(prefix);
                    }
                }
                else
                {
                    properties.Add(column.PropertyName);
                }
            }
            return properties;
        }

        /// <summary>
        /// Lists which arguments of _RunReport replace the template's own values; only the search
        /// criteria can be overridden.
        /// </summary>
        private enum eOverridingParams
        {
            SearchCriteria
        }
        #endregion

        #region ----------------backend structural building methods----------------
        /// <summary>
        /// Adds one column of a container. The selected text is the column under the container's
        /// table alias, "[path].[field]", and the name it is read back by is path + separator +
        /// field. For Access the table alias is truncated here and the field alias later in
        /// _InitGetDictionaryOrCollection. Example: path "XJob" and field "ID" select [XJob].[ID]
        /// under the alias XJob, separator, ID.
        /// </summary>
        private static void AddFieldToContainer(Core.eDatabaseType databasetype, FieldListContainer flc, string fieldname, string fieldSeperator, System.Type t)
        {
            var objectsqlname = flc.Path + fieldSeperator + fieldname;
            var aliasedName = flc.Path;
            if (databasetype == Core.eDatabaseType.Access)
            {
                aliasedName = GetAccessTruncatedFieldName(aliasedName);
            }

            FieldItem newFI = new FieldItem(fieldname, "[" + aliasedName + "].[" + fieldname + "]", objectsqlname, t);
            // The same column can be reached by several properties or dependencies; comparing the
            // full select text keeps each column selected once per container.
            if (flc.FieldNames.Find(o => o.QueryAsText == newFI.QueryAsText) == null)
            {
                flc.FieldNames.Add(newFI);
            }
        }

        /// <summary>
        /// Adds an ID-based precache item unless one equal in all five values already exists, so
        /// repeated dependency walks do not register the same lookup twice.
        /// </summary>
        private static void AddPrecachedFieldToContainer(
            FieldListContainer flc,
            PropertyInfo objectProperty, PropertyInfo IDProperty, string path, bool isList, string foreignTable = "")
        {
            if (!flc.PrecacheItems.Exists(o =>
                o.special == false &&
                o.ObjectProperty == objectProperty &&
                o.IDProperty == IDProperty &&
                o.Path == path &&
                o.IsList == isList &&
                o.ForeignTable == foreignTable))
            {
                flc.PrecacheItems.Add(new PrecacheItem(objectProperty, IDProperty, path, isList, foreignTable));
            }
        }

        /// <summary>
        /// Special precache items carry no ID property; duplicates are judged by property, special
        /// type and path.
        /// </summary>
        private static void AddPrecachedFieldToContainer(FieldListContainer flc,
            PropertyInfo objectProperty, eXPrecachedSpecialType specialType, string path)
        {
            if (!flc.PrecacheItems.Exists(o =>
                o.special == true &&
                o.ObjectProperty == objectProperty &&
                o.SpecialType == specialType &&
                o.Path == path))
            {
                flc.PrecacheItems.Add(new PrecacheItem(objectProperty, specialType, path));
            }
        }
        /// <summary>
        /// Walks the required properties of one type and fills one FieldListContainer per path,
        /// recursing for dependencies on child objects. The top call uses the type name as path; a
        /// child path is the parent path, the separator and the property name. Each required
        /// property not limited to other database types has its XAttributes collected, sorted by
        /// PropertyDependencySort and acted on: XField adds a column, XPropertyDependency recurses,
        /// precached attributes add a precache item and its ID column. Names matching no public
        /// property are ignored.
        /// </summary>
        private static void BuildFieldListContainers(Core.eDatabaseType databaseType, string parentTable, string parentPath, System.Type type, string path, List<FieldListContainer> fieldLists,
            List<string> requiredProperties, string seperator, ref bool privateDataCacheUsed,
            XAttribute.XForeignKeySpec foreignKeySpec = null, XPropertyDependency deferredPropertyDependency = null, FieldListContainer parentFieldList = null, List<XAttribute> parentAttributes = null)
        {
            #region Create new Container

            // A path already visited reuses its container; the foreign key spec, parent table and
            // type from the first visit stay, and later calls only add fields. A child container
            // is always created after its parent's, so the joins written in list order only refer
            // to tables joined earlier.
            FieldListContainer flc = fieldLists.Find(o => o.Path == path);
            if (flc == null)
            {
                flc = new FieldListContainer();
                flc.Path = path;
                flc.ForeignKeySpec = foreignKeySpec;
                flc.ParentTableName = parentTable;
                flc.ParentPath = parentPath;
                flc.Type = type;
                fieldLists.Add(flc);

                //add id – this is mandatory
                AddFieldToContainer(databaseType, flc, "ID", seperator, typeof(int));
                // XAddress containers also select Grouping beside the mandatory ID, so
                // GroupingFieldOrdinal can be read for them; other containers have no Grouping
                // item.
                if (type == typeof(XAddress))
                {
                    AddFieldToContainer(databaseType, flc, "Grouping", seperator, typeof(int));
                }
            }
            // The parent link is set on every call that passes a different parent, and its
            // attributes are appended each time, so a container reached twice can hold the same
            // parent attributes twice; here they are read only for XContactItem joins, where the
            // contact methods are de-duplicated.
            if (parentFieldList != null && parentFieldList != flc)
            {
                flc.ParentFieldListContainer = parentFieldList;
                if (parentAttributes != null)
                {
                    flc.ParentAttributes.AddRange(parentAttributes);
                }
            }
            #endregion

            #region determine what fields need to be read
            // Only public instance properties are considered, and a name in requiredProperties
            // must match exactly, case included.
            PropertyInfo[] pInfos = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            // Marking the type with XPrivateStaffData, inherited marks included, makes its
            // properties candidates for the private-data flag below.
            var privateAttribute = type.GetCustomAttributes(typeof(XPrivateStaffDataAttribute), true);
            var isPrivateType = privateAttribute.Length > 0;
            for (int i = pInfos.GetLowerBound(0); i <= pInfos.GetUpperBound(0); i++)
            {
                if (requiredProperties.Contains(pInfos[i].Name))
                {
                    Attribute[] customAttributes = System.Attribute.GetCustomAttributes(pInfos[i]);
                    // privateDataCacheUsed is shared by ref across the whole recursion and only
                    // ever turns true; BuildResult then calls TContact.CheckPrivateDataCache
                    // before reading any rows.
                    if (isPrivateType && !privateDataCacheUsed)
                    {
                        if (customAttributes.ToList().Exists(o => o is XPrivateStaffDataAttribute))
                        {
                            privateDataCacheUsed = true;
                        }
                    }
                    // First pass: an XLimitDatabaseTypes attribute that does not list the current
                    // database type drops the whole property, so none of its attributes are acted
                    // on.
                    bool propertyIsNotLimitedOrTheDatabaseTypeIsOK = true;
                    foreach (var att in customAttributes)
                    {
                        if (att is XLimitDatabaseTypes)
                        {
                            if (!((XLimitDatabaseTypes)att).DatabaseTypes.Contains(TContext.Current.DbConfig.DatabaseType))
                            {
                                propertyIsNotLimitedOrTheDatabaseTypeIsOK = false;
                                break;
                            }
                        }
                    }
                    if (propertyIsNotLimitedOrTheDatabaseTypeIsOK)
                    {
                        List<XAttribute> theseAttributes = new List<XAttribute>();
                        foreach (var thisAttribute in customAttributes)
                        {
                            if (thisAttribute is XAttribute)
                            {
                                theseAttributes.Add(thisAttribute as XAttribute);
                            }
                        }
                        // A dependency deferred from a dotted path by the parent call is appended
                        // to every required property of this level; the repeats add nothing twice,
                        // because containers are keyed by path and columns by their select text.
                        if (deferredPropertyDependency != null)
                        {
                            theseAttributes.Add(deferredPropertyDependency);
                        }
                        // Sorting fixes the order in which the attributes below act;
                        // XLimitDatabaseTypes and global-setting attributes end the loop with
                        // break, so they only suppress attributes sorted after them.
                        theseAttributes.Sort((a, b) => a.PropertyDependencySort.CompareTo(b.PropertyDependencySort));
                        foreach (var att in theseAttributes)
                        {
                            if (att is XLimitDatabaseTypes)
                            {
                                if (!((XLimitDatabaseTypes)att).DatabaseTypes.Contains(TContext.Current.DbConfig.DatabaseType))
                                {
                                    break;
                                }
                            }
                            // When the global setting's value differs from ONvalue, this and every
                            // later attribute of the property are skipped; when it matches, the
                            // same attribute goes on to the checks below.
                            if (att is XGlobalSettingDependentPropertyDependency)
                            {
                                var d = att as XGlobalSettingDependentPropertyDependency;
                                if (TGlobalSetting.Read(d.SettingSection, d.SettingKey, d.DefaultValue) != d.ONvalue)
                                {
                                    break;
                                }
                            }
                            if (att is XPropertyDependency)
                            {
                                var dependency = att as XPropertyDependency;
                                // A dependency with no DatabaseTypes list applies to every
                                // database type.
                                if (dependency.DatabaseTypes == null || dependency.DatabaseTypes.Contains(TContext.Current.DbConfig.DatabaseType))
                                {
                                    XPropertyDependency deferredDependency = null;
                                    // Example: "A.B.C" requiring X becomes a dependency on A
                                    // requiring B, plus a deferred dependency "B.C" requiring X
                                    // for A's type. At A's level property B splits again into a
                                    // dependency on B requiring C, with "C" requiring X deferred,
                                    // and at B's level C is finally followed for X.
                                    if (dependency.DependedOnObjectName.Contains("."))
                                    {
                                        //support for second level dependencies
                                        var parts = dependency.DependedOnObjectName.Split('.');
                                        StringBuilder sb = new StringBuilder();
                                        for (int partscount = 1; partscount < parts.Length; partscount++)
                                        {
                                            sb.Append(partscount == 1 ? parts[partscount] : "." + parts[partscount]);
                                        }

                                        var depProps = new string[dependency.RequiredPropertiesOfObject.Count];
                                        for (int c = 0; c < dependency.RequiredPropertiesOfObject.Count; c++)
                                        {
                                            depProps[c] = dependency.RequiredPropertiesOfObject[c];
                                        }
                                        deferredDependency = new XPropertyDependency(sb.ToString(), depProps);
                                        dependency = new XPropertyDependency(parts[0], parts[1]);
                                    }

                                    // A dependency on "this" reuses the same type, path and
                                    // container with the dependency's property list, passing no
                                    // deferred dependency and no parent attributes.
                                    if (dependency.DependedOnObjectName == "this")
                                    {
                                        //can load straight away
                                        BuildFieldListContainers(databaseType, parentTable, parentPath, type, path, fieldLists, dependency.RequiredPropertiesOfObject, seperator, ref privateDataCacheUsed, foreignKeySpec, null, parentFieldList, null);
                                    }
                                    else
                                    {
                                        //find XForeign key of dependant property
                                        PropertyInfo depTypePropInfo = type.GetProperty(dependency.DependedOnObjectName);
                                        // A missing property ends the dependency silently. The
                                        // property must be an XBase subclass or a one-argument
                                        // generic of one, such as List<T>, whose argument then
                                        // becomes the child type.
                                        if (depTypePropInfo != null)
                                        {
                                            bool newTypeIsXBaseOrList = false;
                                            System.Type newtype = depTypePropInfo.PropertyType;
                                            if (depTypePropInfo.PropertyType.IsSubclassOf(typeof(XBase)))
                                            {
                                                newTypeIsXBaseOrList = true;
                                            }
                                            else
                                            {
                                                if (depTypePropInfo.PropertyType.GetGenericArguments().Length == 1)
                                                {
                                                    newtype = depTypePropInfo.PropertyType.GetGenericArguments()[0];
                                                }
                                                newTypeIsXBaseOrList = depTypePropInfo.PropertyType.GetGenericArguments().Length == 1 && depTypePropInfo.PropertyType.GetGenericArguments()[0].IsSubclassOf(typeof(XBase));
                                            }
                                            if (newTypeIsXBaseOrList)
                                            {
                                                var customAttributes2 = System.Attribute.GetCustomAttributes(depTypePropInfo);
                                                foreach (var att2 in customAttributes2)
                                                {
                                                    // The first XForeignKey on the property supplies the
                                                    // join spec; a property without one gets no
                                                    // container and loads nothing. The parent table name
                                                    // comes from a new instance of the current type.
                                                    if (att2 is XForeignKey)
                                                    {
                                                        BuildFieldListContainers(databaseType, ((XBase)Activator.CreateInstance(type)).GetDatabaseTableName, path, newtype, path + seperator + dependency.DependedOnObjectName, fieldLists, dependency.RequiredPropertiesOfObject, seperator, ref privateDataCacheUsed, ((XForeignKey)att2).ForeignKeySpec, deferredDependency, flc, theseAttributes);
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else if (att is XField)
                            {
                                // The column is recorded with the property's type.
                                AddFieldToContainer(databaseType, flc, ((XField)att).FieldName, seperator, pInfos[i].PropertyType);
                            }
                            else if (att is XPrecachedObjectProperty)
                            {
                                // A precached object needs its sibling ID property; only when that
                                // property carries an XField is the precache item added and its ID
                                // column selected, so the object can be looked up once the row is
                                // read. The item's path is path + "->" + property name.
                                PropertyInfo idProp = pInfos.ToList().Find(o => o.Name == ((XPrecachedObjectProperty)att).PrecachedIDPropertyName);
                                if (idProp != null)
                                {
                                    var customAttributes2 = System.Attribute.GetCustomAttributes(idProp);
                                    foreach (var att2 in customAttributes2)
                                    {
                                        if (att2 is XField)
                                        {
                                            AddPrecachedFieldToContainer(flc, pInfos[i], idProp, path + "->" + pInfos[i].Name, false, ((XPrecachedObjectProperty)att).ForeignTable);
                                            AddFieldToContainer(databaseType,flc, ((XField)att2).FieldName, seperator, idProp.PropertyType);
                                            break;
                                        }
                                    }
                                }
                            }
                            else if (att is XPrecachedListProperty)
                            {
                                // Same as the object case, with IsList true so
                                // LoadPrecachedObjects fills the property from a list cache.
                                PropertyInfo idProp = pInfos.ToList().Find(o => o.Name == ((XPrecachedListProperty)att).PrecachedIDPropertyName);
                                if (idProp != null)
                                {
                                    var customAttributes2 = System.Attribute.GetCustomAttributes(idProp);
                                    foreach (var att2 in customAttributes2)
                                    {
                                        if (att2 is XField)
                                        {
                                            AddPrecachedFieldToContainer(flc, pInfos[i], idProp, path + "->" + pInfos[i].Name, true, ((XPrecachedListProperty)att).ForeignTable);
                                            AddFieldToContainer(databaseType, flc, ((XField)att2).FieldName, seperator, pInfos[i].PropertyType);
                                            break;
                                        }
                                    }
                                }
                            }
                            else if (att is XSpecialPrecachedObject)
                            {
                                // Special items select no column; their value comes from settings
                                // gathered in BuildPreloadCache.
                                AddPrecachedFieldToContainer(flc, pInfos[i], ((XSpecialPrecachedObject)att).PrecachedSpecialType, path + "->" + pInfos[i].Name);
                            }
                        }
                    }
                }
            }
            #endregion
        }

        #region Parallel tasks
        /// <summary>
        /// Builds the classification containers of the queued items concurrently, one Parallel.For
        /// index per item, from the per-query classification table.
        /// </summary>
        private void ParallelPostProcessIXClassificationObjects(List<IXClassifications> itemsWithClassifications, PreloadCacheContainer preloadedObjectCache)
        {
            Hashtable classificationHT = preloadedObjectCache.GetObjectPreloadCache(typeof(XClassification)).CachedObjects;
            //If the user has no classifications, there will be no preloaded object cache, hence the entire CachedObjectsResults will be empty, and it should skip to the empty result
            if (classificationHT != null)
            {
                Parallel.For(0, itemsWithClassifications.Count, index =>
                {
                    IXClassifications itemWithClassifications = itemsWithClassifications[index];
                    BuildClassificationContainer<IXClassifications>(itemWithClassifications, classificationHT);
                });
            }
        }
        /// <summary>
        /// Runs ClearDownObject on each collected object concurrently. The key "TypeName:ID" is the
        /// same created-properties key ReadList and ReadSingleton use for top-level objects, whose
        /// path is the type name.
        /// </summary>
        private void ParallelClearDownObjects<T>(List<T> cleardownObjects, List<String> requiredProperties, XStuff stuff, string thisTypeName, Dictionary<string,PropertyInfo> clearDownProps) where T : XBase, new()
        {

                Parallel.For(0, cleardownObjects.Count, index =>
                {
                    T cleardownObject = cleardownObjects[index];
                    ClearDownObject<T>(cleardownObject, requiredProperties, clearDownProps, stuff, thisTypeName + ":" + cleardownObject.ID.ToString());
                });
        }
        /// <summary>
        /// Calls the getter of every required property the map knows, discarding the value, so each
        /// getter runs while the child objects are still attached; then sets to null each property
        /// recorded as created for this object during the build.
        /// </summary>
        private static void ClearDownObject<T>(T item, List<string> requiredProperties, Dictionary<string, PropertyInfo> props, XStuff stuff, string cleardownpropertykey) where T : XBase, new()
        {
            foreach (var propertyName in requiredProperties)
            {
                if (props.ContainsKey(propertyName))
                {
                    props[propertyName].GetValue(item, null);
                }
            }
            if (stuff.CreatedProperties != null && stuff.CreatedProperties.ContainsKey(cleardownpropertykey))
            {
                foreach (DictionaryEntry entry in stuff.CreatedProperties[cleardownpropertykey])
                {
                    if (props.ContainsKey(entry.Key as string))
                    {
                        props[entry.Key as string].SetValue(item, null, null);
                    }
                }
            }
        }
        #endregion

        private static void BuildPropertyInfoCaches(List<FieldListContainer> fieldLists)
        {
        }
        #endregion

        #region (Big) Common non-recursive build result helpers
        /// <summary>
        /// Returns the text of the notes matching noteType when given, otherwise those whose
        /// PropertyName equals property, one per line in sorted order. With timestamps on, each
        /// match is prefixed with its date and creator even when its text is empty, in which case
        /// no text or line break follows. Notes_Sorted is the caller's flag, so sorting happens
        /// once per owner.
        /// </summary>
        protected static string BuildNote(List<XNote> Notes, bool? UseTimestampOnNotesAndDescription, string property, ref bool Notes_Sorted, int? noteType = null)
        {
            if (!Notes_Sorted)
            {
                SortNotes(Notes, UseTimestampOnNotesAndDescription, ref Notes_Sorted);
            }

            StringBuilder sb = new StringBuilder();
            if (Notes != null)
            {
                foreach (var n in Notes)
                {
                    bool isright = false;
                    if (noteType != null)
                    {
                        isright = (n.NoteType == (int)noteType);
                    }
                    else
                    {
                        isright = ((n.PropertyName != null) && (n.PropertyName == property));
                    }

                    if (isright)
                    {
                        if (UseTimestampOnNotesAndDescription != null && UseTimestampOnNotesAndDescription.Value)
                        {
                            // The creator reads "unknown" when no user object is attached to the
                            // note.
                            sb.Append(n.DateAdded.ToString() + " - Created by " + (n.CreatedByUser == null ? "unknown" : n.CreatedByUserName) + " ");
                        }
                        var nt = n.Notes_PlainText.Trim();
                        if (!string.IsNullOrEmpty(nt))
                        {
                            sb.Append(nt);
                            sb.Append(Environment.NewLine);
                        }
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Sorts newest first when timestamps are shown and oldest first otherwise; the flag is set
        /// even when Notes is null, so no later call retries. List.Sort is unstable, so notes with
        /// equal dates can come out in either order.
        /// </summary>
        protected static void SortNotes(List<XNote> Notes, bool? UseTimestampOnNotesAndDescription, ref bool Notes_Sorted)
        {
            if (Notes != null)
            {
                if (UseTimestampOnNotesAndDescription != null && UseTimestampOnNotesAndDescription.Value)
                {
                    Notes.Sort((a, b) => b.DateAdded.CompareTo(a.DateAdded));
                }
                else
                {
                    Notes.Sort((a, b) => a.DateAdded.CompareTo(b.DateAdded));
                }
            }
            Notes_Sorted = true;
        }

        #endregion

        #region (Big) Build(s) Caches
        /// <summary>
        /// Loads every classification row with the listed properties into a Hashtable keyed by
        /// boxed ID; the inner SQL selects all IDs and no criteria group is passed.
        /// </summary>
        private Hashtable GetClassificationsPreloadCache()
        {
            return (new XClassification()).GetHashtable<XClassification>(new List<string>() {
                                "ParentID",
                                "Description",
                                "ClassificationType",
                                "FreeType",
                                "FreeNumericFormat",
                                "AllowUserValues",
                                "InternalIdentifier",
                                "ParentClassifications",
                                "Colour"
            }, null, "Select id from Classification", "");
        }
        /// <summary>
        /// All currencies with the four listed properties, keyed by boxed ID.
        /// </summary>
        private Hashtable GetCurrencyPreloadCache()
        {
            return (new XCurrency()).GetHashtable<XCurrency>(new List<string>() {
                                "ExchangeRate",
                                "DisplayFormat",
				                "Symbol",
				                "ISOCODEA"
            }, null, "select [id] from [currency]", "");
        }
        /// <summary>
        /// All tax codes with code, description and rate, keyed by boxed ID.
        /// </summary>
        private Hashtable GetTaxCodePreloadCache()
        {
            return (new XTaxCode()).GetHashtable<XTaxCode>(new List<string>() {
                                "Code",
                                "Description",
                                "TaxRate"
							}, null, "select [id] from [taxcode]", "");
        }
        /// <summary>
        /// All users with only their display name, keyed by boxed ID.
        /// </summary>
        private Hashtable GetUserPreloadCache()
        {
            return (new XUser()).GetHashtable<XUser>(new List<string>() {
                                "DisplayName"
							}, null, "select id from [user]", "");
        }

        /// <summary>
        /// Countries are keyed by Code rather than ID; when two rows share a code, the first one
        /// read is kept.
        /// </summary>
        private Hashtable GetCountryPreloadCache()
        {
            Hashtable hashTable = new Hashtable();
            foreach (XCountry c in new XCountry().GetList<XCountry>(new List<string>() {
                            "Code",
                            "Description"
                    }, null, "select id from Country", null))
            {
                if (!hashTable.Contains(c.Code))
                {
                    hashTable.Add(c.Code, c);
                }
            }
            return hashTable;
        }

        /// <summary>
        /// Only used certificate numbers with a positive CertDataID, keyed by CertDataID; the first
        /// number read for each CertDataID is kept.
        /// </summary>
        private Hashtable GetCertificateNumbersInUsePreloadCache()
        {
            Hashtable hashTable = new Hashtable();
            foreach (XCertificateNumber number in new XCertificateNumber().GetList<XCertificateNumber>(new List<string>() {
                                    "Number",
                                    "CertDataID",
                                    "Used"
                            }, null, "select id from CertificateNumber Where Used <> 0 and CertDataID > 0", null))
            {
                if (!hashTable.Contains(number.CertDataID))
                {
                    hashTable.Add(number.CertDataID, number);
                }
            }
            return hashTable;
        }



        /// <summary>
        /// Only types implementing IXPreloadContractVisits are loaded. The same criteria are run
        /// for T with the preload property required, and every visit found is grouped into one
        /// container per contract, keyed by foreignTable plus ContractID, e.g. "[Tbl]" and 42 give
        /// "[Tbl]42". LoadPrecachedContractVisits builds the same key from the table and the
        /// owner's ID property value.
        /// </summary>
        private Hashtable GetContractVisitsCache<T>(string foreignTable, TSearchCriteriaGroup searchCriteriaGroup) where T : XBase, new()
        {
            Hashtable hashTable = new Hashtable();

            if (typeof(T).GetInterfaces().Contains(typeof(IXPreloadContractVisits)))
            {
                XBase x = Activator.CreateInstance<T>();
                List<string> properties = new List<string>();
                properties.Add("ContractVisits_FORPRELOAD_Thing");
                foreach (T t in x.GetList<T>(properties, searchCriteriaGroup, ""))
                {
                    if (((IXPreloadContractVisits)t).ContractVisits_FORPRELOAD != null)
                    {
                        foreach (XContractVisit visit in ((IXPreloadContractVisits)t).ContractVisits_FORPRELOAD)
                        {
                            ContractVisitListPreloadContainer VisitListPreloadContainer;
                            var key = foreignTable + visit.ContractID.ToString();
                            if (hashTable.ContainsKey(key))
                            {
                                VisitListPreloadContainer = (ContractVisitListPreloadContainer)hashTable[key];
                            }
                            else
                            {
                                VisitListPreloadContainer = new ContractVisitListPreloadContainer(visit.ContractID, foreignTable);
                                hashTable.Add(key, VisitListPreloadContainer);
                            }
                            VisitListPreloadContainer.AddToCache(visit);
                        }
                    }
                }
            }

            return hashTable;
        }

        /// <summary>
        /// Like GetContractVisitsCache for notes: each note is grouped by foreignTable plus
        /// ForeignID, except that notes for "[Address]" are grouped by ForeignGrouping.
        /// </summary>
        private Hashtable GetNotesCache<T>(string foreignTable, TSearchCriteriaGroup searchCriteriaGroup) where T : XBase, new()
        {
            bool isAddress = foreignTable == "[Address]";
            Hashtable hashTable = new Hashtable();

            if (typeof(T).GetInterfaces().Contains(typeof(IXPreloadNotes)))
            {
                XBase x = Activator.CreateInstance<T>();
                List<string> properties = new List<string>();
                properties.Add("Notes_FORPRELOAD_Thing");
                foreach (T t in x.GetList<T>(properties, searchCriteriaGroup, ""))
                {
                    if (((IXPreloadNotes)t).Notes_FORPRELOAD != null)
                    {
                        foreach (XNote note in ((IXPreloadNotes)t).Notes_FORPRELOAD)
                        {
                            NotesListPreloadContainer noteListPreloadContainer;
                            var key = foreignTable + note.ForeignID.ToString();
                            if (isAddress)
                            {
                                key = foreignTable + note.ForeignGrouping.ToString();
                            }

                            if (hashTable.ContainsKey(key))
                            {
                                noteListPreloadContainer = (NotesListPreloadContainer)hashTable[key];
                            }
                            else
                            {
                                if (isAddress)
                                {
                                    noteListPreloadContainer = new NotesListPreloadContainer(note.ForeignGrouping, foreignTable);
                                }
                                else
                                {
                                    noteListPreloadContainer = new NotesListPreloadContainer(note.ForeignID, foreignTable);
                                }
                                hashTable.Add(key, noteListPreloadContainer);
                            }
                            noteListPreloadContainer.AddToCache(note);
                        }
                    }
                }
            }

            return hashTable;
        }

        /// <summary>
        /// Keeps audit objects in a connection-specific cache that outlives this query, once for
        /// server dates and once for local dates. The first query loads the latest audit per sync
        /// GUID with the last modified date; later queries check the database's last modified date
        /// and, when it is newer, fetch only audits after the stored date and merge them. The
        /// connection cache's own Hashtable is registered in the returned container, which is why
        /// BuildResult clears it with Clear(true), dropping only its list.
        /// </summary>
        private PreloadCacheContainer BuildPreloadCacheDO_NOT_CLEAR_THESE<T>(List<FieldListContainer> requiredFieldsList, TSearchCriteriaGroup searchCriteriaGroup) where T : XBase, new()
        {
            PreloadCacheContainer pcc = new PreloadCacheContainer();
            foreach (FieldListContainer container in requiredFieldsList)
            {
                foreach (var precacheItem in container.PrecacheItems)
                {
                    // Only precache items whose object property is of the audit type trigger this
                    // work; every other item is left to BuildPreloadCache.
                    if (precacheItem.SpecialType == eXPrecachedSpecialType.NONE && precacheItem.ObjectProperty.PropertyType == typeof(XSkynetAudit))
                    {
                        // Two passes, one per audit variant; each variant's CacheName is its key
                        // in the connection cache.
                        for (int a = 1; a <= 2; a++)
                        {
                            string key;
                            Type type;

                            if (a == 1)
                            {
                                type = typeof(XSkynetAudit_ServerDate);
                                key = (new XSkynetAudit_ServerDate()).CacheName;
                            }
                            else
                            {
                                type = typeof(XSkynetAudit_LocalDate);
                                key = (new XSkynetAudit_LocalDate()).CacheName;
                            }
                            if (!(pcc.HasCache(type)))
                            {
                                if (TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific.ContainsKey(key))
                                {
                                    DateTime d = XSkynetAudit.GetLastModifiedDate(type == typeof(XSkynetAudit_LocalDate));
                                    // The stored LastGetDate is moved forward before the fetch,
                                    // and its old value s is the lower bound, so only audits
                                    // changed since the previous fetch are read.
                                    if (d > TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific[key].LastGetDate)
                                    {
                                        DateTime s = TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific[key].LastGetDate;
                                        TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific[key].LastGetDate = d;
                                        Hashtable M = XSkynetAudit.GetLatestAuditPerObjectSyncGuidAfterDate(s, type == typeof(XSkynetAudit_LocalDate));
                                        // Only the merge is locked, on the cache entry itself:
                                        // deleted or archived audits leave the cache, known ones
                                        // are replaced and new ones added.
                                        lock (TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific[key])
                                        {
                                            foreach (DictionaryEntry e in M)
                                            {
                                                if (((XSkynetAudit)e.Value).Deleted || ((XSkynetAudit)e.Value).Archived)
                                                {
                                                    TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific[key].Cache.Remove(e.Key);
                                                }
                                                else if (TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific[key].Cache.Contains(e.Key))
                                                {
                                                    TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific[key].Cache[e.Key] = e.Value;
                                                }
                                                else
                                                {
                                                    TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific[key].Cache.Add(e.Key, e.Value);
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // No entry exists yet for this connection, so the full set is
                                    // loaded together with the date it is current to.
                                    DateTime d = XSkynetAudit.GetLastModifiedDate(type == typeof(XSkynetAudit_LocalDate));
                                    Hashtable M = XSkynetAudit.GetLatestAuditPerObjectSyncGuid(type == typeof(XSkynetAudit_LocalDate));
                                    TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific.Add(key,
                                        new PermanentCache(d, M));
                                }
                                // The cached Hashtable is handed over by reference, not copied.
                                pcc.CreatePreinitialisedCache(TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific[key].Cache, type);
                            }
                        }
                    }
                }
            }
            return pcc;
        }

        /// <summary>
        /// Builds the per-query caches the containers' precache items need. Each special setting is
        /// read at most once, and object-typed items load their table only when none is registered
        /// for that type yet. A container for XClassificationLink loads the classification table
        /// each time it is met, and only the first load is kept. Each item takes the first branch
        /// that matches, so special types are checked before object types.
        /// </summary>
        private PreloadCacheContainer BuildPreloadCache<T>(List<FieldListContainer> requiredFieldsList, TSearchCriteriaGroup searchCriteriaGroup) where T : XBase, new()
        {
            PreloadCacheContainer pcc = new PreloadCacheContainer();
            foreach (FieldListContainer container in requiredFieldsList)
            {
                if (container.Type == typeof(XClassificationLink))
                {
                    pcc.CreatePreinitialisedCache(GetClassificationsPreloadCache(), typeof(XClassification));
                }
                foreach (var precacheItem in container.PrecacheItems)
                {
                    if (precacheItem.SpecialType == eXPrecachedSpecialType.DefaultCurrency && pcc.SpecialItems.DefaultCurrency == null)
                    {
                        pcc.SpecialItems.DefaultCurrency = TCurrency.DefaultCurrency;
                    }
                    else if (precacheItem.SpecialType == eXPrecachedSpecialType.Settings_WorkHours_DefaultStartTime && pcc.SpecialItems.Settings_WorkHours_DefaultStartTime == null)
                    {
                        pcc.SpecialItems.Settings_WorkHours_DefaultStartTime = Settings.WorkHours.DefaultStartTime;
                    }
                    else if (precacheItem.SpecialType == eXPrecachedSpecialType.Settings_WorkHours_DefaultEndTime && pcc.SpecialItems.Settings_WorkHours_DefaultEndTime == null)
                    {
                        pcc.SpecialItems.Settings_WorkHours_DefaultEndTime = Settings.WorkHours.DefaultEndTime;
                    }
                    else if (precacheItem.SpecialType == eXPrecachedSpecialType.UseTimestampOnNotesAndDescription && pcc.SpecialItems.UseTimestampOnNotesAndDescription == null)
                    {
                        pcc.SpecialItems.UseTimestampOnNotesAndDescription = Settings.General.UseTimestampOnNotesAndDescription;
                    }
                    else if (precacheItem.SpecialType == eXPrecachedSpecialType.FGasRefrigerants && pcc.SpecialItems.FGasRefrigerants == null)
                    {
                        pcc.SpecialItems.FGasRefrigerants = new Garrora.FGas.FGasRefrigerent();
                    }
                    else if (precacheItem.SpecialType == eXPrecachedSpecialType.DatabaseType && pcc.SpecialItems.DatabaseType == null)
                    {
                        pcc.SpecialItems.DatabaseType = TContext.Current.DbConfig.DatabaseType;
                    }
                    else if (precacheItem.SpecialType == eXPrecachedSpecialType.AccountsProvider && pcc.SpecialItems.AccountsProvider == null)
                    {
                        pcc.SpecialItems.AccountsProvider = Settings.Accounts.Provider;
                    }
                    else if (precacheItem.SpecialType == eXPrecachedSpecialType.AlwaysAddJobLabourToCost && pcc.SpecialItems.AlwaysAddJobLabourToCost == null)
                    {
                        pcc.SpecialItems.AlwaysAddJobLabourToCost = Settings.Projects.AlwaysAddJobLabourToCost;
                    }
                    else if (precacheItem.SpecialType == eXPrecachedSpecialType.FinancialYearStartsMonth && pcc.SpecialItems.FinancialYearStartsMonth == null)
                    {
                        pcc.SpecialItems.FinancialYearStartsMonth = Settings.CRM.FinancialYearStartsMonth;
                    }
                    else if (precacheItem.SpecialType == eXPrecachedSpecialType.Settings_XJobCalculateJobItemCostInsteadOfFastField && pcc.SpecialItems.Settings_XJobCalculateJobItemCostInsteadOfFastField == null)
                    {
                        pcc.SpecialItems.Settings_XJobCalculateJobItemCostInsteadOfFastField = Settings.JobSheets.XJobCalculateJobItemCostInsteadOfFastField;
                    }
                    else if (precacheItem.SpecialType == eXPrecachedSpecialType.IncidentEnquiryValuatonMethod && pcc.SpecialItems.IncidentEnquiryValuatonMethod == null)
                    {
                        // The setting is stored as text and parsed as an enum name;
                        // EnquiryLinkedActiveQuotes is used when parsing fails.
                        var st = Settings.Incidents.EnquiryValueMethod;
                        pcc.SpecialItems.IncidentEnquiryValuatonMethod = TIncidentItem.eEnquiryValuationMethod.EnquiryLinkedActiveQuotes;
                        TIncidentItem.eEnquiryValuationMethod data = TIncidentItem.eEnquiryValuationMethod.EnquiryLinkedActiveQuotes;
                        var b = Enum.TryParse(st, out data);
                        if (b)
                        {
                            pcc.SpecialItems.IncidentEnquiryValuatonMethod = data;
                        }
                    }
                    else if (precacheItem.ObjectProperty.PropertyType == typeof(XClassification) && !pcc.HasCache(typeof(XClassification)))
                    {
                        pcc.CreatePreinitialisedCache(GetClassificationsPreloadCache(), typeof(XClassification));
                    }
                    else if (precacheItem.ObjectProperty.PropertyType == typeof(XCurrency) && !pcc.HasCache(typeof(XCurrency)))
                    {
                        pcc.CreatePreinitialisedCache(GetCurrencyPreloadCache(), typeof(XCurrency));
                    }
                    else if (precacheItem.ObjectProperty.PropertyType == typeof(XTaxCode) && !pcc.HasCache(typeof(XTaxCode)))
                    {
                        pcc.CreatePreinitialisedCache(GetTaxCodePreloadCache(), typeof(XTaxCode));
                    }
                    else if (precacheItem.ObjectProperty.PropertyType == typeof(XCountry) && !pcc.HasCache(typeof(XCountry)))
                    {
                        pcc.CreatePreinitialisedCache(GetCountryPreloadCache(), typeof(XCountry));
                    }
                    else if (precacheItem.ObjectProperty.PropertyType == typeof(XUser) && !pcc.HasCache(typeof(XUser)))
                    {
                        pcc.CreatePreinitialisedCache(GetUserPreloadCache(), typeof(XUser));
                    }
                    else if (precacheItem.ObjectProperty.PropertyType == typeof(XCertificateNumber) && !pcc.HasCache(typeof(XCertificateNumber)))
                    {
                        pcc.CreatePreinitialisedCache(GetCertificateNumbersInUsePreloadCache(), typeof(XCertificateNumber));
                    }
                    else if (precacheItem.ObjectProperty.PropertyType == typeof(List<XNote>) && !pcc.HasCache(typeof(NotesListPreloadContainer)))
                    {
                        // The notes and contract visits caches are built once per query, from the
                        // ForeignTable of the first item that asks for them.
                        pcc.CreatePreinitialisedCache(GetNotesCache<T>(precacheItem.ForeignTable, searchCriteriaGroup), typeof(NotesListPreloadContainer));
                    }
                    else if (precacheItem.ObjectProperty.PropertyType == typeof(List<XContractVisit>) && !pcc.HasCache(typeof(ContractVisitListPreloadContainer)))
                    {
                        pcc.CreatePreinitialisedCache(GetContractVisitsCache<T>(precacheItem.ForeignTable, searchCriteriaGroup), typeof(ContractVisitListPreloadContainer));
                    }
                }
            }
            return pcc;
        }
        #endregion

        #region (Big) Build(s)
        /// <summary>
        /// Reads the query's rows into objects through itemadder. Preloads run first, then rows are
        /// read in order: the top-level ID of each row decides whether a new object is made, and
        /// every row, new or repeated, goes to the object's BuildResultSpecific so child data
        /// spread over several rows is attached. Classification containers and cleardown run in
        /// batches or at the end, the per-query caches are cleared, and a cancelled build leaves
        /// the adder empty.
        /// </summary>
        private void BuildResult<T>(List<String> requiredProperties, String SQL, List<FieldListContainer> requiredFieldsList, String tableAlias, ItemAdderBase<T> itemadder,
            TSearchCriteriaGroup searchCriteriaGroup, List<String> tableList, bool privateDataCacheUsed, int? timeoutSeconds = null) where T : XBase, new()
        {
            // Private staff data is checked before any row is read, and only when a required
            // property needed it.
            if (privateDataCacheUsed)
            {
                TContact.CheckPrivateDataCache();
            }

            // Reuse cache: one object per child path and ID for this query, so children met on
            // many rows or under many parents are created once.
            ObjectReuseCacheContainer objectReuseCache = new ObjectReuseCacheContainer();
            #region preload objects
            //preload data - database stuff - this MUST be called BEFORE the main cache is preloaded.
            PreloadCacheContainer preloadedObjectCache_DoNotClear = BuildPreloadCacheDO_NOT_CLEAR_THESE<T>(requiredFieldsList, searchCriteriaGroup);

            //preload data - database stuff -  this MUST be called AFTER the DoNotClear is built.
            PreloadCacheContainer preloadedObjectCache = BuildPreloadCache<T>(requiredFieldsList, searchCriteriaGroup);

            // Cleardown is chosen by this instance's type, and its property map holds this
            // instance's public properties except those marked XExcludeFromCleardown.
            bool cleardown = this is IXProactiveCleardown;
            Dictionary<string, PropertyInfo> clearDownProps = null;
            List<T> cleardownObjects = null;
            if (cleardown)
            {
                cleardownObjects = new List<T>();
                clearDownProps = new Dictionary<string, PropertyInfo>();
                foreach (var c in GetType().GetProperties())
                {
                    if (c.GetCustomAttributes(typeof(XExcludeFromCleardownAttribute), true).Length == 0)
                    {
                        clearDownProps.Add(c.Name, c);
                    }
                }
            }

            // Items implementing IXClassifications are queued here and get their classification
            // containers after their rows are read.
            List<IXClassifications> itemsWithClassifications = new List<IXClassifications>();
            #endregion
            #region build tree, read results
            // Containers indexed by path for lookups through XStuff; BuildFieldListContainers
            // keeps paths unique, so Add never meets a duplicate.
            Hashtable htRequiredFields = new Hashtable();
            foreach (FieldListContainer flc in requiredFieldsList)
            {
                htRequiredFields.Add(flc.Path, flc);
            }

            int objectCount = 0;

            // An empty container lets the finally block call GetListEnd even when no query ran.
            DbContainer dataReaderContainer = new DbContainer();
            try
            {
                if (!_cancelBuild)
                {
                    dataReaderContainer = TSuperBase.GetListStart(SQL, null, TContext.Current.DbConfig, CommandBehavior.Default, tableList, false, timeoutSeconds);

                    if (dataReaderContainer.dataReader != null)
                    {
                        string thisTypeName = this.GetType().Name;
                        // The top-level container's path is the type name, so it is found by this
                        // type's name.
                        FieldListContainer flcThisType = null;
                        if (htRequiredFields.ContainsKey(thisTypeName))
                        {
                            flcThisType = (FieldListContainer)htRequiredFields[thisTypeName];
                        }
                        T currentitem = default(T);
                        T currentlyCleardownItem = default(T);
                        // XStuff bundles the reader, containers and caches that LoadData, ReadList
                        // and ReadSingleton use during this read.
                        XStuff stuff = new XStuff(dataReaderContainer.dataReader, htRequiredFields, itemsWithClassifications, objectReuseCache, preloadedObjectCache, preloadedObjectCache_DoNotClear, TContext.Current.DbConfig.DatabaseType);
                        try
                        {
                            // Classification containers are only built when T implements
                            // IXClassifications and a classification table was preloaded.
                            bool typeImplementsIXClassifications = typeof(T).GetInterfaces().Contains(typeof(IXClassifications));
                            bool classificationsCachePresent = preloadedObjectCache.HasCache(typeof(XClassification));

                            // -1 means no row has been read yet.
                            int previousHitRowID = -1;

                            // The cancel flag is checked before every Read.
                            while (!_cancelBuild && dataReaderContainer.dataReader.Read())
                            {
                                int rowID = 0;
                                // The top-level ID comes from the ID column of the top container;
                                // DBNull counts as 0.
                                var id = dataReaderContainer.dataReader[flcThisType.IDFieldOrdinal];
                                if (!Convert.IsDBNull(id))
                                {
                                    rowID = (int)id;
                                }

                                //if the incoming row has the same ID as the previous row, the object is not created again: a single record with child objects comes back as several rows
                                if (previousHitRowID >= 1 && previousHitRowID != rowID)
                                {
                                    // When the ID changes, the previous object is finished: with
                                    // cleardown it joins the batch, and a full batch is processed
                                    // at once. Only a change from a previous ID of at least 1
                                    // counts, so the first row and objects with ID 0 or less
                                    // trigger nothing here.
                                    if (cleardown)
                                    {
                                        if (currentlyCleardownItem != null)
                                        {
                                            cleardownObjects.Add(currentlyCleardownItem);
                                        }
                                        if (cleardownObjects.Count >= PARALLEL_BITE_SIZE)
                                        {
                                            // Classification containers for the batch are built
                                            // before cleardown sets created properties to null;
                                            // the queue is emptied either way.
                                            if (!_cancelBuild && classificationsCachePresent && itemsWithClassifications.Count > 0)
                                            {
                                                ParallelPostProcessIXClassificationObjects(itemsWithClassifications, preloadedObjectCache);
                                            }
                                            itemsWithClassifications.Clear();
                                            ParallelClearDownObjects<T>(cleardownObjects, requiredProperties, stuff, thisTypeName, clearDownProps);
                                            cleardownObjects.Clear();
                                        }
                                    }
                                    // The per-object buffers in stuff are reset for the next
                                    // top-level object.
                                    stuff.ClearPerTopLevelItemBuildBuffers();
                                }

                                // A new object is made only for an ID the adder does not hold yet;
                                // otherwise currentitem keeps the object from the previous row,
                                // which is the same object when its rows are adjacent.
                                if (!itemadder.Contains(rowID))
                                {
                                    T newitem = new T();
                                    if (typeImplementsIXClassifications && classificationsCachePresent)
                                    {
                                        itemsWithClassifications.Add((IXClassifications)newitem);
                                    }
                                    // ID is set before LoadData because LoadPrecachedObjects keys
                                    // created properties by "path:ID".
                                    newitem.ID = rowID;
                                    newitem.LoadData<T>(dataReaderContainer.dataReader, flcThisType, stuff);

                                    newitem.IndexInList = objectCount++;

                                    itemadder.AddItem(newitem);
                                    currentitem = newitem;
                                }
                                // Runs on every row, repeated or new, so children arriving on
                                // later rows of the same object are still read.
                                currentitem.BuildResultSpecific(thisTypeName, stuff);
                                previousHitRowID = rowID;
                                currentlyCleardownItem = currentitem;
                            }

                            // Objects still queued, or all of them when there is no cleardown, get
                            // their classification containers now.
                            if (!_cancelBuild && classificationsCachePresent)
                            {
                                ParallelPostProcessIXClassificationObjects(itemsWithClassifications, preloadedObjectCache);
                            }

                            // The last object never sees an ID change, so it is added here before
                            // the final cleardown.
                            if (cleardown)
                            {
                                if (currentlyCleardownItem != null)
                                {
                                    cleardownObjects.Add(currentlyCleardownItem);
                                }
                                ParallelClearDownObjects<T>(cleardownObjects, requiredProperties, stuff, thisTypeName, clearDownProps);
                            }
                        }
                        finally
                        {
                            // stuff is disposed even when reading throws.
                            stuff.Dispose();
                        }
                    }
                }

                // The per-query cache is emptied fully, while the DoNotClear container only drops
                // its list, since its Hashtables belong to the connection cache. These calls sit
                // inside the try, so they are skipped when reading throws.
                preloadedObjectCache.Clear(false);
                preloadedObjectCache_DoNotClear.Clear(true);
                objectReuseCache.Clear();
            }
            finally
            {
                // GetListEnd always gets the reader container, even the empty one made when no
                // query ran.
                TSuperBase.GetListEnd(dataReaderContainer, null);
                htRequiredFields.Clear();
            }

            #endregion
            // Abort empties the adder's collection, so a cancelled build returns an empty result
            // rather than a partial one.
            if (_cancelBuild)
            {
                itemadder.Abort();
            }
        }
        #endregion
        #region Get collection SQLs
        /// <summary>
        /// Fills a new U through CollectionAdder, which skips IDs already added; for
        /// HashSet&lt;T&gt;, XBase.Equals also treats objects of the same type and ID as one.
        /// </summary>
        internal U GetCollectionSQL<T, U>(string SQL, List<FieldListContainer> requiredFieldsList, String tableAlias, List<String> tableList,
            TSearchCriteriaGroup searchCriteriaGroup, bool privateDataCacheUsed, List<string> requiredProperties) where T : XBase, new() where U : ICollection<T>, new()
        {
            U results = new U();
            CollectionAdder<T, U> itemadder = new CollectionAdder<T, U>();
            itemadder.Collection = results;

            BuildResult<T>(requiredProperties, SQL, requiredFieldsList, tableAlias, itemadder, searchCriteriaGroup, tableList, privateDataCacheUsed);

            return results;

        }
        /// <summary>
        /// The adder keeps an ID-to-object dictionary beside the list; both, with the criteria and
        /// properties, go to the binding list's Init.
        /// </summary>
        internal XBindingList<T> GetXBindingListSQL<T>(string SQL, List<FieldListContainer> requiredFieldsList, String tableAlias, List<String> tableList,
            TSearchCriteriaGroup searchCriteriaGroup, List<string> requiredProperties, bool privateDataCacheUsed, int? timeoutSeconds = null) where T : XBase, new()
        {
            var resultsList = new List<T>();
            XBindingListAdder<T, List<T>> itemAdder = new XBindingListAdder<T, List<T>>();
            itemAdder.Collection = resultsList;

            BuildResult<T>(requiredProperties, SQL, requiredFieldsList, tableAlias, itemAdder, searchCriteriaGroup, tableList, privateDataCacheUsed, timeoutSeconds);
            
            var bindingList = new XBindingList<T>();
            bindingList.Init(resultsList, itemAdder.ItemDictionary, searchCriteriaGroup, requiredProperties);

            return bindingList;

        }

        /// <summary>
        /// Starts the build on a BackgroundWorker and returns the worker at once. The builder
        /// object carries every argument to the background thread and on to the completed handler;
        /// StartWorkAction runs before the worker starts, so the caller can keep or cancel the
        /// worker before work begins. customListBuilderAction, when given, replaces the normal
        /// build.
        /// </summary>
        internal BackgroundWorker GetXBindingListSQL_ASync<T>(
            Func<TSearchCriteriaGroup, List<string>, XBindingList<T>> customListBuilderAction, //this overrides what the method seeks to do by default
            Func<XBindingList_ASyncResults<T>, int> ListBuildCompleteAction,
            Func<object, BackgroundWorker, int> StartWorkAction,
            string SQL, List<FieldListContainer> requiredFieldsList, String tableAlias, List<String> tableList,
            TSearchCriteriaGroup searchCriteriaGroup, List<string> requiredProperties, bool privateDataCacheUsed, int? timeoutSeconds, Dictionary<string, object> exData) where T : XBase, new()
        {
            var resultsList = new List<T>();
            XBindingListAdder<T, List<T>> itemAdder = new XBindingListAdder<T, List<T>>();
            itemAdder.Collection = resultsList;

            BackgroundWorker bg_ASync = new BackgroundWorker();
            bg_ASync.WorkerSupportsCancellation = true;
            bg_ASync.DoWork += _X_ASync_BGW_Work;

            var bindingList = new XBindingList<T>();

            var x_ASyncBuilder = new XBindingList_ASyncBuilder<T>(this,resultsList, bindingList, SQL, requiredProperties, requiredFieldsList, tableAlias, itemAdder, searchCriteriaGroup, tableList, privateDataCacheUsed, timeoutSeconds, exData, customListBuilderAction);
            x_ASyncBuilder.ListBuildCompleteAction = ListBuildCompleteAction;
            bg_ASync.RunWorkerCompleted += (s, ev) => _X_ASync_BGW_Work_Completed(x_ASyncBuilder, ev);

            if (StartWorkAction != null)
            {
                StartWorkAction.Invoke(this, bg_ASync);
            }

            bg_ASync.RunWorkerAsync(x_ASyncBuilder);

            return bg_ASync;
        }

        /// <summary>
        /// Runs on a worker thread. Exceptions from Build are stored in the builder instead of
        /// escaping, so the completed event has no Error set and the builder reports the failure.
        /// CancelAsync does not interrupt the build; a pending cancellation only marks the finished
        /// work as cancelled.
        /// </summary>
        private void _X_ASync_BGW_Work(object sender, DoWorkEventArgs e)
        {
            //this will be called on a background thread
            if (e.Argument is X_ASyncBuilder_Base)
            {
                try
                {
                    ((X_ASyncBuilder_Base)e.Argument).Build();
                }
                catch (Exception ex)
                {
                    ((X_ASyncBuilder_Base)e.Argument).Ex = ex;
                }
                e.Result = (X_ASyncBuilder_Base)e.Argument;

                if (((BackgroundWorker)sender).CancellationPending)
                {
                    e.Cancel = true;
                }
            }
        }


        /// <summary>
        /// Reports Cancelled before Error and Error before Success. The builder comes as sender,
        /// because e.Result cannot be read after a cancel.
        /// </summary>
        private void _X_ASync_BGW_Work_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // Passes the cancel flag and the stored exception to the builder, which picks the
            // outcome to report.
            if (sender is X_ASyncBuilder_Base)
            {
                ((X_ASyncBuilder_Base)sender).FireCompleteAction(e.Cancelled, ((X_ASyncBuilder_Base)sender).Ex);
            }
        }

        /// <summary>
        /// Keys results by ID, or by the value of altKeyProperty when given; duplicate IDs are
        /// skipped, but two objects with the same alternate key value make Hashtable.Add throw.
        /// </summary>
        internal Hashtable GetHashtableSQL<T>(string SQL, List<FieldListContainer> requiredFieldsList, String tableAlias, List<String> tableList,
            TSearchCriteriaGroup searchCriteriaGroup, string altKeyProperty, bool privateDataCacheUsed, List<string> requiredProperties) where T : XBase, new()
        {
            Hashtable results = new Hashtable();
            HashTableAdder<T> itemadder = new HashTableAdder<T>(altKeyProperty);
            itemadder.HashTable = results;

            BuildResult<T>(requiredProperties, SQL, requiredFieldsList, tableAlias, itemadder, searchCriteriaGroup, tableList, privateDataCacheUsed);

            return results;
        }

        /// <summary>
        /// Keys results by ID in a new U; the dictionary itself answers whether an ID was already
        /// added.
        /// </summary>
        internal U GetDictionarySQL<T, U>(string SQL, List<FieldListContainer> requiredFieldsList, String tableAlias, List<String> tableList, TSearchCriteriaGroup searchCriteriaGroup,
            bool privateDataCacheUsed, List<string> requiredProperties) where T : XBase, new() where U : IDictionary<int, T>, new()
        {
            U results = new U();
            DictionaryAdder<T, U> itemadder = new DictionaryAdder<T, U>();
            itemadder.Dictionary = results;
            BuildResult<T>(requiredProperties, SQL, requiredFieldsList, tableAlias, itemadder, searchCriteriaGroup, tableList, privateDataCacheUsed);

            return results;

        }

        #endregion
        #region Helpers to get collection SQLs

        /// <summary>
        /// Prepares every Get method: adds hidden properties some types need, supplies a default
        /// search and an all-records criterion when none is given, builds the containers for T and
        /// writes the FROM text. The top table is aliased with the type name; each further
        /// container puts an opening bracket at the front and appends its join, ON clause and
        /// closing bracket. requiredProperties is changed in place.
        /// </summary>
        internal static string _InitGetDictionaryOrCollection<T>(List<string> requiredProperties, ref TSearch search, 
            ref TSearchCriteriaGroup searchGroup, out List<FieldListContainer> fieldLists, out List<String> tableList, out bool privateDataCacheUsed, string altInnerSql = "") where T : XBase, new()
        {
            Core.eDatabaseType databaseType;

            // For XSalesIncidentItem, asking for EffectiveValue also asks for the LOAD_ flag that
            // matches the enquiry valuation method set in Settings.
            if (typeof(T) == typeof(XSalesIncidentItem))
            {
                if (requiredProperties.Contains(GetPropertyName<decimal?>(() => (new XSalesIncidentItem()).EffectiveValue)))
                {
                    var val = Settings.Incidents.EnquiryValueMethod;
                    if (val == TIncidentItem.eEnquiryValuationMethod.AllCompanyActiveQuotes.ToString())
                    {
                        requiredProperties.Add(GetPropertyName<bool>(() => (new XSalesIncidentItem()).LOAD_ALLCOMPANY_ACTIVE_QUOTES));
                    }
                    else if (val == TIncidentItem.eEnquiryValuationMethod.EnquiryLinkedActiveQuotes.ToString())
                    {
                        requiredProperties.Add(GetPropertyName<bool>(() => (new XSalesIncidentItem()).LOAD_ENQUIRY_ACTIVE_QUOTES));
                    }
                }
            }

            if (search == null) {search = new T().GetSearchObject();}
            // Without inner SQL or criteria, a MAGIC_ALL item stands for all records; with inner
            // SQL and no criteria the group stays null.
            if (String.IsNullOrEmpty(altInnerSql) && searchGroup == null)
            {
                searchGroup = new TSearchCriteriaGroup();
                searchGroup.Items.Add(new TSearchCriteriaItem("", eSearchOperator.MAGIC_ALL, null));
            }
            fieldLists = new List<FieldListContainer>();

            privateDataCacheUsed = false;

            databaseType = TContext.Current.DbConfig.CurrDb.DatabaseType;

            // The top call passes the type name as path, so the top container is fieldLists[0].
            BuildFieldListContainers(databaseType, "", "", typeof(T), typeof(T).Name, fieldLists, requiredProperties, XStuff.GetSeperator(TContext.Current.DbConfig.DatabaseType), ref privateDataCacheUsed);
            BuildPropertyInfoCaches(fieldLists);

            #region build up the SQL
            StringBuilder selectsb = new StringBuilder();

            var xbase = new T();
            var tablename = xbase.GetDatabaseTableName;

            selectsb.Append(tablename);

            var topLevelAliasedName = fieldLists[0].Path;
            if (databaseType == Core.eDatabaseType.Access)
            {
                topLevelAliasedName = GetAccessTruncatedFieldName(topLevelAliasedName);
            }

            // For Access the top alias is truncated the same way as in AddFieldToContainer, so the
            // selected columns and the FROM text name the same alias.
            selectsb.Append(" AS [" + topLevelAliasedName + "]");
            // tableList starts with the bare top table name and then gets each joined table in
            // brackets.
            tableList = new List<String> {tablename};


            // Field aliases are truncated only now, after every container exists.
            if (databaseType == Core.eDatabaseType.Access)
            {
                foreach (FieldListContainer fl in fieldLists)
                {
                    foreach (FieldItem fi in fl.FieldNames)
                    {
                        fi.AliasedFieldName = GetAccessTruncatedFieldName(fi.AliasedFieldName);
                    }
                }
            }
            if (fieldLists.Count > 1) 
            {

                for (int flci = 1; flci < fieldLists.Count; flci++) // starts at 1, because the first one of these isn't a join.
                {
                    FieldListContainer flc = fieldLists[flci]; 
                    // Key specs are '|'-separated lists in the same order on both sides: position
                    // i pairs a foreign-table key with a key of this table.
                    string foreignKeysCombined = flc.ForeignKeySpec.KeyForeignTable;
                    string thisKeysCombined = flc.ForeignKeySpec.KeyThisTable;
                    // Contact item joins also filter on ContactType by the distinct contact
                    // methods named in the parent's XContactItemPropertyDependency attributes.
                    // With methods A and B, "|ContactType" is added to the foreign keys and
                    // "|#LITERAL_STRING_IN_LIST#('A','B')" to this table's keys.
                    if (flc.Type == typeof(XContactItem)) 
                    {
                        #region build lookups within a left join for constant values stored in the foreign key (using the literal syntax)
                        List<eContactMethod> cts = new List<eContactMethod>();
                        foreach (XContactItemPropertyDependency ad in flc.ParentAttributes.FindAll(o => o is XContactItemPropertyDependency))
                        {
                            eContactMethod cm = ad.ContactMethod;
                            if (!cts.Contains(cm))
                            {
                                cts.Add(cm);
                            }
                        }

                        if (cts.Count > 0)
                        {
                            StringBuilder sb = new StringBuilder();
                            bool first = true;
                            foreach (eContactMethod itm in cts)
                            {
                                var s = "'" + itm.ToString() + "'";
                                sb.Append(first ? s : "," + s);
                                first = false;
                            }

                            foreignKeysCombined += "|ContactType";
                            thisKeysCombined += string.Format("|#LITERAL_STRING_IN_LIST#({0})", sb.ToString());
                        }
                        #endregion
                    }
                    // A pair of plain columns goes to the ON clause. When either side starts with
                    // "#LITERAL", both sides go to the constant lists and become a condition
                    // inside the sub-select instead.
                    var foreignKeys = foreignKeysCombined.Split('|');
                    var thisKeys = thisKeysCombined.Split('|');
                    //check which are references to constants values not columns.
                    List<string> columnReferencesInForeignTable = new List<string>();
                    List<string> columnReferencesInThisTable = new List<string>();
                    List<string> constantReferencesInForeignTable = new List<string>();
                    List<string> constantReferencesInThisTable = new List<string>();
                    for (int i = foreignKeys.GetLowerBound(0); i <= foreignKeys.GetUpperBound(0); i++)
                    {
                        if (!foreignKeys[i].StartsWith("#LITERAL") && !thisKeys[i].StartsWith("#LITERAL"))
                        {
                            columnReferencesInForeignTable.Add(foreignKeys[i]);
                            columnReferencesInThisTable.Add(thisKeys[i]);
                        }
                        else
                        {
                            constantReferencesInForeignTable.Add(foreignKeys[i]);
                            constantReferencesInThisTable.Add(thisKeys[i]);
                        }
                    }
                    // Each join puts one opening bracket at the front and closes it at the end of
                    // this iteration, giving "((T JOIN A ON ...) JOIN B ON ...)" for two joins.
                    selectsb.Insert(0, "(");
                    var foreignClause = "[" + flc.ForeignKeySpec.ForeignTable + "]";

                    tableList.Add(foreignClause);

                    // The foreign table becomes a filtered sub-select when its read option
                    // restricts rows, when constant keys exist, or when extra select text is
                    // given.
                    if (flc.ForeignKeySpec.ReadOption != eXReadOption.NONE_UseWithCare
                        || constantReferencesInForeignTable.Count > 0
                        || !string.IsNullOrEmpty(flc.ForeignKeySpec.ExtraSelectForSubSelect))
                    {
                        #region restrict the foreign objects
                        StringBuilder foreignsb = new StringBuilder();
                        // ExtraSelectForSubSelect is appended straight after "SELECT *", so it has
                        // to bring its own leading comma.
                        foreignsb.Append("(SELECT *" + flc.ForeignKeySpec.ExtraSelectForSubSelect + " FROM " + foreignClause + " WHERE ");
                        if (flc.ForeignKeySpec.ReadOption != eXReadOption.NONE_UseWithCare)
                        {
                            // Queued reads keep only queued rows that are not draft, deleted or
                            // archived and have a negative PreviouslyAllocatedID. The braced
                            // tokens stay in the text until Sql.Format runs over the whole
                            // statement.
                            if (flc.ForeignKeySpec.ReadOption == eXReadOption.Queued)
                            {
                                foreignsb.Append(" ([__draft] = {false}) AND ([deleted] = {false}) AND ([queued] = {true})  AND ([archived] = {false}) and PreviouslyAllocatedID < 0");
                            }
                            else
                            {
                                // The other restricting options keep rows that are not draft, not
                                // deleted and not queued, a null queued value counting as not
                                // queued; Active also drops archived rows.
                                foreignsb.Append(" ([__draft] = {false}) AND ([deleted] = {false}) AND (([queued] IS NULL) OR ([queued] = {false}))");
                                if (flc.ForeignKeySpec.ReadOption == eXReadOption.Active)
                                {
                                    foreignsb.Append(" AND ([archived] = {false})");
                                }
                            }
                        }

                        for (int i = 0; i < constantReferencesInForeignTable.Count; i++)
                        {
                            // AND goes before each constant condition except the first one when no
                            // read-option condition precedes it.
                            if (i > 0 || flc.ForeignKeySpec.ReadOption != eXReadOption.NONE_UseWithCare)
                            {
                                foreignsb.Append(" AND ");
                            }
                            // Operand rules: the "#LITERAL_INT#" and "#LITERAL_BOOL#" prefixes are
                            // stripped and the rest used as written, "#LITERAL_STRING#" text is
                            // put in single quotes, a leading "*" marks a raw expression whose "$"
                            // becomes the separator, and anything else is a bracketed column.
                            // Example: "#LITERAL_STRING#Job" gives 'Job'.
                            var QO1 = "[" + constantReferencesInForeignTable[i] + "]";
                            if (constantReferencesInForeignTable[i].StartsWith("#LITERAL"))
                            {
                                if (constantReferencesInForeignTable[i].StartsWith("#LITERAL_INT#"))
                                {
                                    QO1 = constantReferencesInForeignTable[i].Replace("#LITERAL_INT#", "");
                                }
                                else if (constantReferencesInForeignTable[i].StartsWith("#LITERAL_STRING#"))
                                {
                                    QO1 = "'" + constantReferencesInForeignTable[i].Replace("#LITERAL_STRING#", "") + "'";
                                }
                                else if (constantReferencesInForeignTable[i].StartsWith("#LITERAL_BOOL#"))
                                {
                                    QO1 = constantReferencesInForeignTable[i].Replace("#LITERAL_BOOL#", "");
                                }
                            }
                            else if (constantReferencesInForeignTable[i].StartsWith("*"))
                            {
                                QO1 = constantReferencesInForeignTable[i].Replace("*", "").Replace("$", XStuff.GetSeperator(TContext.Current.DbConfig.DatabaseType));
                            }
                            bool inClause = false;
                            var QO2 = "[" + constantReferencesInThisTable[i] + "]";
                            if (constantReferencesInThisTable[i].StartsWith("#LITERAL"))
                            {
                                if (constantReferencesInThisTable[i].StartsWith("#LITERAL_INT#"))
                                {
                                    QO2 = constantReferencesInThisTable[i].Replace("#LITERAL_INT#", "");
                                }
                                else if (constantReferencesInThisTable[i].StartsWith("#LITERAL_STRING#"))
                                {
                                    QO2 = "'" + constantReferencesInThisTable[i].Replace("#LITERAL_STRING#", "") + "'";
                                }
                                else if (constantReferencesInThisTable[i].StartsWith("#LITERAL_BOOL#"))
                                {
                                    QO2 = constantReferencesInThisTable[i].Replace("#LITERAL_BOOL#", "");
                                }
                                else if (constantReferencesInThisTable[i].StartsWith("#LITERAL_STRING_IN_LIST#"))
                                {
                                    // The IN-list form is only recognised on this table's side;
                                    // its bracketed value list is used as written.
                                    QO2 = constantReferencesInThisTable[i].Replace("#LITERAL_STRING_IN_LIST#", "");
                                    inClause = true;
                                }
                            }
                            else if (constantReferencesInThisTable[i].StartsWith("*"))
                            {
                                QO2 = constantReferencesInThisTable[i].Replace("*", "").Replace("$", XStuff.GetSeperator(TContext.Current.DbConfig.DatabaseType));
                            }
                            // Example: foreign key "Kind" with "#LITERAL_INT#3" gives
                            // "([Kind]=3)"; the contact IN list gives
                            // "([ContactType]IN('A','B'))".
                            foreignsb.Append("(" + QO1 + (inClause ? "IN" : "=") + QO2 + ")");
                        }
                        foreignsb.Append(")");
                        foreignClause = foreignsb.ToString();
                        #endregion
                    }

                    // The ON clause names the child by its path and the parent by its parent path,
                    // truncated for Access exactly as the select and FROM aliases are.
                    var joinTableName = flc.Path;
                    var joinParentTableName = flc.ParentPath;
                    if (databaseType == Core.eDatabaseType.Access)
                    {
                        joinTableName = GetAccessTruncatedFieldName(joinTableName);
                        joinParentTableName = GetAccessTruncatedFieldName(joinParentTableName);
                    }

                    // Joins are INNER unless the spec asks for LEFT, and an INNER join drops a
                    // parent row whose child row is missing.
                    selectsb.Append(" " + ((flc.ForeignKeySpec.JoinType == eXJoinType.LEFT) ? "LEFT" : "INNER") + " JOIN " + foreignClause + " AS " +
                        "[" + joinTableName + "]" + " ON (");
                    for (int i = 0; i < columnReferencesInForeignTable.Count; i++)
                    {
                        if (i > 0)
                        {
                            selectsb.Append(" AND ");
                        }
                        // Each column pair compares the child's foreign-table key with the
                        // parent's key, e.g. keys ID and SiteID give
                        // "([child].[ID]=[parent].[SiteID])"; a "*" prefix again marks a raw
                        // expression.
                        string QO1 = "[" + joinTableName + "].[" + columnReferencesInForeignTable[i] + "]";
                        string QO2 = "[" + joinParentTableName + "].[" + columnReferencesInThisTable[i] + "]";
                        if (columnReferencesInForeignTable[i].StartsWith("*"))
                        {
                            QO1 = columnReferencesInForeignTable[i].Replace("*", "").Replace("$", XStuff.GetSeperator(TContext.Current.DbConfig.DatabaseType));
                        }
                        if (columnReferencesInThisTable[i].StartsWith("*"))
                        {
                            QO2 = columnReferencesInThisTable[i].Replace("*", "").Replace("$", XStuff.GetSeperator(TContext.Current.DbConfig.DatabaseType));
                        }
                        selectsb.Append("(" + QO1 + "=" + QO2 + ")");
                    }
                    selectsb.Append(")"); // the table join part

                    selectsb.Append(")"); // the brackets around the join
                }
            }
            #endregion
            // Sql.Format runs over the whole FROM text, including the braced tokens from the
            // sub-selects.
            return Sql.Format(selectsb.ToString());
        }

        /// <summary>
        /// search starts null, so _InitGetDictionaryOrCollection supplies T's default search; the
        /// top alias is passed as "[TypeName]".
        /// </summary>
        static private U _GetDictionary<T, U>(TSearchCriteriaGroup searchGroup, List<String> requiredProperties, string altInnerSql = "") where T : XBase, new() where U : IDictionary<int, T>, new()
        {
            TSearch search = null;
            List<FieldListContainer> fieldLists;
            List<String> tableList;
            bool privateDataCacheUsed;

            #region build up the SQL
            string SQL = _InitGetDictionaryOrCollection<T>(requiredProperties, ref search,
                ref searchGroup, out fieldLists, out tableList, out privateDataCacheUsed, altInnerSql);
            #endregion

            return search.GetListXDictionary<T, U>(searchGroup, TSearch.eSearchResultUniquenessMode.RemoveDuplicateIDsAfterwards,
                SQL, "[" + typeof(T).Name + "]", fieldLists, tableList, altInnerSql, privateDataCacheUsed, requiredProperties);
        }
        /// <summary>
        /// Same as _GetDictionary with an optional search supplied by the caller.
        /// </summary>
        static private U _GetCollection<T, U>(
            TSearchCriteriaGroup searchGroup, List<String> requiredProperties, string altInnerSql = "", TSearch search = null) where T : XBase, new() where U : ICollection<T>, new()
        {
            List<FieldListContainer> fieldLists;
            List<String> tableList;
            bool privateDataCacheUsed;

            #region build up the SQL
            string SQL = _InitGetDictionaryOrCollection<T>(requiredProperties, ref search,
                ref searchGroup, out fieldLists, out tableList, out privateDataCacheUsed, altInnerSql);
            #endregion

            return search.GetListXCollection<T, U>(searchGroup, TSearch.eSearchResultUniquenessMode.RemoveDuplicateIDsAfterwards,
                SQL, "[" + typeof(T).Name + "]", fieldLists, tableList, altInnerSql, privateDataCacheUsed, requiredProperties);
        }

        /// <summary>
        /// this is passed as T; when this instance is not a T, the search receives null.
        /// </summary>
        private XBindingList<T> _GetBindingList<T>(
            TSearchCriteriaGroup searchGroup, List<String> requiredProperties, TSearch search = null, int? timeoutSeconds = null) where T : XBase, new()
        {
            List<FieldListContainer> fieldLists;
            List<String> tableList;
            bool privateDataCacheUsed;

            #region build up the SQL
            string SQL = _InitGetDictionaryOrCollection<T>(requiredProperties, ref search,
                ref searchGroup, out fieldLists, out tableList, out privateDataCacheUsed);
            #endregion

            return search.GetListXBindingList<T>(this as T, searchGroup, TSearch.eSearchResultUniquenessMode.RemoveDuplicateIDsAfterwards,
                SQL, "[" + typeof(T).Name + "]", fieldLists, tableList, requiredProperties, privateDataCacheUsed, timeoutSeconds);
        }

        /// <summary>
        /// The SQL and containers are built on the calling thread before the search's async method
        /// takes over.
        /// </summary>
        private BackgroundWorker _GetBindingList_ASync<T>(
            Func<XBindingList_ASyncResults<T>,int> ListBuildCompleteAction,
            Func<object, BackgroundWorker, int> StartWorkAction,
            TSearchCriteriaGroup searchGroup, List<String> requiredProperties, TSearch search, int? timeoutSeconds, Dictionary<string,object> exData, Func<TSearchCriteriaGroup, List<string>, XBindingList<T>> customBuilderAction) where T : XBase, new()
        {
            List<FieldListContainer> fieldLists;
            List<String> tableList;
            bool privateDataCacheUsed;

            #region build up the SQL
            string SQL = _InitGetDictionaryOrCollection<T>(requiredProperties, ref search,
                ref searchGroup, out fieldLists, out tableList, out privateDataCacheUsed);
            #endregion

            return search.GetListXBindingList_ASync<T>(ListBuildCompleteAction, StartWorkAction, this as T, searchGroup, TSearch.eSearchResultUniquenessMode.RemoveDuplicateIDsAfterwards,
                SQL, "[" + typeof(T).Name + "]", fieldLists, tableList, requiredProperties, privateDataCacheUsed, timeoutSeconds,exData,customBuilderAction);
        }

        /// <summary>
        /// altKeyProperty is passed through so the Hashtable can be keyed by another property.
        /// </summary>
        static private Hashtable _GetHashtable<T>(
            TSearchCriteriaGroup searchGroup, List<String> requiredProperties, string altInnerSql, string altKeyProperty) where T : XBase, new()
        {
            TSearch search = null;
            List<FieldListContainer> fieldLists;
            List<String> tableList;
            bool privateDataCacheUsed;

            #region build up the SQL
            string SQL = _InitGetDictionaryOrCollection<T>(requiredProperties, ref search,
                ref searchGroup, out fieldLists, out tableList, out privateDataCacheUsed, altInnerSql);
            #endregion

            return search.GetListXHashTable<T>(searchGroup, TSearch.eSearchResultUniquenessMode.RemoveDuplicateIDsAfterwards,
                SQL, "[" + typeof(T).Name + "]", fieldLists, tableList, altInnerSql, altKeyProperty, privateDataCacheUsed, requiredProperties);
        }


        /// <summary>
        /// VersionNumber is always added to the caller's list, which is changed in place.
        /// </summary>
        public XBindingList<T> GetXBindingList<T>(List<String> requiredProperties, TSearchCriteriaGroup searchGroup = null, TSearch search = null, int? timeoutSeconds = null) where T : XBase, new()
        {
            if (!requiredProperties.Contains("VersionNumber"))
            {
                requiredProperties.Add("VersionNumber");
            }

            return _GetBindingList<T>(searchGroup, requiredProperties, search, timeoutSeconds);
        }

        /// <summary>
        /// Adds VersionNumber to the caller's list just as the synchronous form does.
        /// </summary>
        public BackgroundWorker GetXBindingList_ASync<T>(
            Func<XBindingList_ASyncResults<T>, int> ListBuildCompleteAction,
            Func<object, BackgroundWorker, int> StartWorkAction,
            List<String> requiredProperties, TSearchCriteriaGroup searchGroup = null, TSearch search = null, int? timeoutSeconds = null, Dictionary<string,object> exData = null, Func<TSearchCriteriaGroup, List<string>, XBindingList<T>> customBuilderAction = null) where T : XBase, new()
        {
            if (!requiredProperties.Contains("VersionNumber"))
            {
                requiredProperties.Add("VersionNumber");
            }

            return _GetBindingList_ASync<T>(ListBuildCompleteAction, StartWorkAction, searchGroup, requiredProperties, search, timeoutSeconds,exData, customBuilderAction);
        }


        #region GetXFromDb
        /// <summary>
        /// Gets the X from db.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="requiredProperties">The required properties.</param>
        /// <param name="idField">The id field.</param>
        /// <param name="id">The id.</param>
        /// <returns>X from database</returns>
        public T GetFromDB<T>(List<String> requiredProperties, string idField, int id) where T : XBase, new()
        {
            // Builds a single EQUALS criterion on idField, which uses the search-field text
            // format; the first object read is returned, or null when none match.
            var searchCGroup = new TSearchCriteriaGroup() ;
            searchCGroup.Items.Add(new TSearchCriteriaItem(idField, eSearchOperator.EQUALS, id));

            List<T> results = new T().GetList<T>(requiredProperties, searchCGroup, "");
            if (results.Count > 0)
            {
                return results[0];
            }
            else
            {
                return null;
            }

        }

        public static T GetItem<T>(List<String> requiredProperties, int id)
            where T : Garrora.Data.X.XBase, new()
        {
            // The ID's text is passed as altInnerSql with no criteria group, so no MAGIC_ALL item
            // is added; the first object read is returned, or null.
            List<T> results = new T().GetList<T>(requiredProperties, null, id.ToString());
            if (results.Count > 0)
            {
                return results[0];
            }
            else
            {
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Thin wrappers over _GetCollection, _GetHashtable and _GetDictionary that only choose the
        /// result type; T need not be this instance's type.
        /// </summary>
        public List<T> GetList<T>(List<String> requiredProperties, TSearchCriteriaGroup searchGroup = null, string altInnerSql = "", TSearch search = null) where T : XBase, new()
        {
            return _GetCollection<T, List<T>>(searchGroup, requiredProperties, altInnerSql, search);
        }

        /// <summary>
        /// A HashSet keeps one object per type and ID through XBase.Equals and GetHashCode.
        /// </summary>
        public HashSet<T> GetHashSet<T>(List<String> requiredProperties, TSearchCriteriaGroup searchGroup = null, string altInnerSql = "", TSearch search = null) where T : XBase, new()
        {
            return _GetCollection<T, HashSet<T>>(searchGroup, requiredProperties, altInnerSql, search);
        }
        public Hashtable GetHashtable<T>(List<String> requiredProperties, TSearchCriteriaGroup searchGroup = null, string altInnerSql = "", string altKeyProperty = "") where T : XBase, new()
        {
            return _GetHashtable<T>(searchGroup, requiredProperties, altInnerSql, altKeyProperty);
        }
        public Dictionary<int, T> GetDictionary<T>(List<String> requiredProperties, TSearchCriteriaGroup searchGroup = null, string altInnerSql = "") where T : XBase, new()
        {
            return _GetDictionary<T, Dictionary<int, T>>(searchGroup, requiredProperties, altInnerSql);
        }
        #endregion

        #region custom totals

        #region IXHasCustomTotals Members

        /// <summary>
        /// Created on first use by the two methods below and set back to null by Dispose.
        /// </summary>
        public Dictionary<string, List<CustomTotalValue>> CustomTotals { get; set; }

        /// <summary>
        /// True only when the property already holds a value with the same item ID and item type.
        /// Calling it creates the empty dictionary when none exists.
        /// </summary>
        protected bool CustomValueRegistered(string property, Type valueItemType, int valueItemID)
        {
            if (CustomTotals == null)
            {
                CustomTotals = new Dictionary<string, List<CustomTotalValue>>();
            }
            if (CustomTotals.ContainsKey(property))
            {
                if (CustomTotals[property].Find(o => o.ValueItemID == valueItemID && o.ItemType == valueItemType) != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Appends a value under property, creating its list on first use; no duplicate check is
        /// made here, CustomValueRegistered answers whether an equal entry exists.
        /// </summary>
        protected void RegisterCustomTotalValue(string property, int? customvalid, decimal value, System.Type xbasecontext, Type type, string valueDescription = "", decimal? altDisplayValue = null)
        {
            if (CustomTotals == null)
            {
                CustomTotals = new Dictionary<string, List<CustomTotalValue>>();
            }
            List<CustomTotalValue> customvals;
            if (!CustomTotals.ContainsKey(property))
            {
                customvals = new List<CustomTotalValue>();
                CustomTotals.Add(property, customvals);
            }
            else
            {
                customvals = CustomTotals[property];
            }
            customvals.Add(new CustomTotalValue(customvalid, value, property, type, valueDescription, altDisplayValue, xbasecontext));
        }

        #endregion

        /// <summary>
        /// One registered value of a custom total, with the type and ID of the item it came from,
        /// an optional description and display value, and the XBase type it was registered in.
        /// </summary>
        public class CustomTotalValue : IDisposable
        {
            public System.Type XBaseContext { get; private set; }
            public Type ItemType { get; private set; }
            public int? ValueItemID { get; private set; }
            public decimal Value { get; private set; }
            public string Property { get; private set; }
            /// <summary>
            /// ItemIDs starts empty in the constructor; Dispose clears it and sets it to null.
            /// </summary>
            public List<int> ItemIDs { get; private set; }

            #region key building

            private string _Key;
            private bool Key_CACHED = false;

            /// <summary>
            /// Built on first read and kept; ItemType and ValueItemID are only set in the
            /// constructor, so the cached key stays correct.
            /// </summary>
            public string Key
            {
                get
                {
                    if (!Key_CACHED)
                    {
                        _Key = CustomTotalValue.BuildKey(this.ItemType, this.ValueItemID);
                        Key_CACHED = true;
                    }
                    return _Key;
                }
            }

            /// <summary>
            /// The type's full name and the ID joined by "|", with "NULL" for a missing part:
            /// System.String and 7 give "System.String|7", no type and no ID give "NULL|NULL".
            /// </summary>
            public static string BuildKey(Type ItemType, int? ValueItemID)
            {
                return (ItemType == null ? "NULL" : ItemType.ToString()) + "|" + (ValueItemID.HasValue ? ValueItemID.Value.ToString() : "NULL");
            }

            #endregion
            public string ValueDescription { get; private set; }
            public decimal? AltDisplayValue { get; private set; }
            public CustomTotalValue(int? valueitemid, decimal value, string property, Type type, string valueDescription, decimal? altDisplayValue, System.Type xbasecontext)
            {
                XBaseContext = xbasecontext;
                AltDisplayValue = altDisplayValue;
                ValueDescription = valueDescription;
                ItemType = type;
                ValueItemID = valueitemid;
                Value = value;
                Property = property;

                ItemIDs = new List<int>();
            }

            /// <summary>
            /// Shows AltDisplayValue in place of Value when set, e.g. property "Total", ID 5 and
            /// value 12.50 give "Total 5 12.50".
            /// </summary>
            public override string ToString()
            {
                return Property + " " + ValueItemID + " " + (this.AltDisplayValue.HasValue ? this.AltDisplayValue.Value : this.Value);
            }
            private bool disposed = false;
            /// <summary>
            /// Runs once; later calls do nothing.
            /// </summary>
            public void Dispose()
            {
                if (!disposed)
                {
                    disposed = true;
                    if (ItemIDs != null)
                    {
                        ItemIDs.Clear();
                    }
                    ItemIDs = null;
                }
            }
        }
        #endregion

        /// <summary>
        /// Null by default; derived classes can return a type for the XTableSearch built in
        /// GetSearchObject.
        /// </summary>
        public virtual Type GetTBaseType()
        {
            return null;
        }

        /// <summary>
        /// Static, so one handler answers for every object; with several handlers attached only the
        /// last one's return value counts.
        /// </summary>
        public static event TBase.OnIsDeviceRequestHandler OnIsDeviceRequest;
        /// <summary>
        /// False when no handler is attached.
        /// </summary>
        protected bool IsDeviceMode()
        {
            return (OnIsDeviceRequest != null && OnIsDeviceRequest());
        }

        /// <summary>
        /// Returns the member name from a lambda whose body is a member access, e.g. () =&gt;
        /// item.EffectiveValue gives "EffectiveValue". A body with a conversion, such as a
        /// value-type property read through Expression&lt;Func&lt;object&gt;&gt;, is not a
        /// MemberExpression and throws.
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T>> propertyLambda)
        {
            var member = propertyLambda.Body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("You must pass a lambda of the form: '() => Class.Property' or '() => object.Property'");
            }
            return member.Member.Name;
        }

        /// <summary>
        /// Default property names per type, filled once by DefaultPropertyNames.
        /// </summary>
        private static Dictionary<Type, List<string>> DefaultPropertiesForTypes = new Dictionary<Type, List<string>>();
        /// <summary>
        /// Defaults the property names when creating a print layout or making a report for print only.
        /// </summary>
        /// <param name="t">The t.</param>
        /// <returns>List of strings with default property names </returns>
        public static List<string> DefaultPropertyNames(Type t)
        {
            // The cached list itself is returned, so a caller that changes it changes every later
            // result for that type.
            if (DefaultPropertiesForTypes.ContainsKey(t))
            {
                return DefaultPropertiesForTypes[t];
            }

            List<string> defaultPropertyNames = new List<string>();
            // Only properties carrying GarroraReportOptions with ShowByDefault set count, in the
            // order GetProperties returns them.
            foreach (var item in t.GetProperties())
            {
                object[] attrs = item.GetCustomAttributes(true);

                foreach (var a in attrs)
                {
                    if (a is GarroraReportOptions && ((GarroraReportOptions)a).ShowByDefault)
                    {
                        defaultPropertyNames.Add(item.Name);
                    }
                }
            }
            if (!DefaultPropertiesForTypes.ContainsKey(t))
            {
                DefaultPropertiesForTypes[t] = defaultPropertyNames;
            }
            return defaultPropertyNames;
        }

        /// <summary>
        /// Returns the largest DateModified in the table; tableName goes into the SQL text as
        /// given, and {!dad} is left to Sql.Format.
        /// </summary>
        public static DateTime GetLastModifiedDate(string tableName)
        {
            return Sql.ExecuteSQLGetFirstValueDateTime(Sql.Format("select Max(DateModified) from {0} where 1=1 {!dad}", tableName));
        }

        protected bool disposed = false;
        protected virtual void DisposeSpecific() { /* intentionally empty – the inheriting classes optionally implement this */ }
        /// <summary>
        /// Runs once: the base cleanup first, then the derived DisposeSpecific.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                this.disposed = true;
                this._Dispose();

                this.DisposeSpecific();
            }
        }
        /// <summary>
        /// Drops the progress callback, then disposes and clears every custom total.
        /// </summary>
        private void _Dispose()
        {
            this.Progress = null;
            if (CustomTotals != null)
            {
                foreach (var item in CustomTotals)
                {
                    foreach (var item2 in item.Value)
                    {
                        item2.Dispose();
                    }
                    item.Value.Clear();
                }
                CustomTotals.Clear();
                CustomTotals = null;
            }
        }

        #region Public Items
        public static object BaseToObject(XBase objIn)
        {
            return objIn;
        }
        #endregion

        /// <summary>
        /// Hash by ID only, consistent with Equals below for objects of one type.
        /// </summary>
        public override int GetHashCode()
        {
            return this.ID.GetHashCode();
        }

        /// <summary>
        /// Equal when both have the same runtime type and ID. New objects of one type that all
        /// still have ID 0 are equal, so a HashSet or a dictionary keyed by them keeps only one.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is XBase
                    && ((XBase)obj).ID == this.ID
                    && obj.GetType() == this.GetType();
        }

        #region notifypropertychanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// An empty name, the default, tells listeners that all properties changed.
        /// </summary>
        public void OnPropertyChanged(String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        #region XAssignValue Methods

        /// <summary>
        /// The first argument of each XAssignValue overload only picks the overload by type; its
        /// value is not read. DBNull gives the type's empty value, and any other value is unboxed,
        /// so the column type must match exactly: a smallint column read into int throws
        /// InvalidCastException.
        /// </summary>
        protected static bool XAssignValue(bool o, object source)
        {
            if (Convert.IsDBNull(source))
            {
                return false;
            }
            else
            {
                return (bool)source;
            }
        }

        protected static bool? XAssignValue(bool? o, object source)
        {
            if (Convert.IsDBNull(source))
            {
                return null;
            }
            else
            {
                return (bool)source;
            }
        }

        protected static DateTime XAssignValue(DateTime o, object source)
        {
            if (Convert.IsDBNull(source))
            {
                // DBNull dates become DateTime.MinValue, 1 January of year 1.
                return new DateTime(1, 1, 1);
            }
            else
            {
                return (DateTime)source;
            }
        }

        protected static DateTime? XAssignValue(DateTime? o, object source)
        {
            if (Convert.IsDBNull(source))
            {
                return null;
            }
            else
            {
                return (DateTime)source;
            }
        }

        protected static decimal XAssignValue(decimal o, object source)
        {
            if (Convert.IsDBNull(source))
            {
                return 0.0M;
            }
            else
            {
                return (decimal)source;
            }
        }

        protected static decimal? XAssignValue(decimal? o, object source)
        {
            if (Convert.IsDBNull(source))
            {
                return null;
            }
            else
            {
                return (decimal?)source;
            }
        }

        protected static int XAssignValue(int o, object source)
        {
            if (Convert.IsDBNull(source))
            {
                return 0;
            }
            else
            {
                return (int)source;
            }
        }

        protected static long XAssignValue(long o, object source)
        {
            if (Convert.IsDBNull(source))
            {
                return 0;
            }
            else
            {
                return (long)source;
            }
        }

        protected static int? XAssignValue(int? o, object source)
        {
            if (Convert.IsDBNull(source))
            {
                return null;
            }
            else
            {
                return (int?)source;
            }
        }

        /// <summary>
        /// DBNull strings become String.Empty, while a null source stays null.
        /// </summary>
        protected static string XAssignValue(string o, object source)
        {
            if (Convert.IsDBNull(source))
            {
                return String.Empty;
            }
            else
            {
                return (string)source;
            }
        }

        /// <summary>
        /// The same with the type named: DBNull gives the empty value of the overloads above.
        /// </summary>
        protected static T XAssignValue<T>(T o, object source)
        {
            // A null source is treated like DBNull here.
            if (Convert.IsDBNull(source) || source == null)
            {
                return typeof(T) == typeof(string) ? (T)(object)String.Empty : default(T);
            }
            // A value already of type T is returned as is; otherwise a Nullable target converts to
            // its underlying type.
            if (source is T)
            {
                return (T)source;
            }
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            // Enums convert from their numeric value: 2 becomes the member whose value is 2.
            if (type.IsEnum)
            {
                return (T)Enum.ToObject(type, source);
            }
            // Other values go through Convert.ChangeType, e.g. a short 3 into int? gives 3; values
            // that cannot convert throw.
            return (T)Convert.ChangeType(source, type);
        }

        #endregion

        #endregion

        #region Sundry types

        /// <summary>
        /// Carries a background build's arguments from GetXBindingListSQL_ASync to the worker
        /// thread and back to the completed handler.
        /// </summary>
        private class XBindingList_ASyncBuilder<T> : X_ASyncBuilder_Base  where T : XBase, new()
        {
            public string SQL;
            public List<FieldListContainer> RequiredFieldsList;
            public String TableAlias;
            public XBindingListAdder<T, List<T>> ItemAdder;
            
            public TSearchCriteriaGroup SearchCriteriaGroup;
            public List<String> TableList;
            public bool PrivateDataCacheUsed;
            public int? TimeoutSeconds;
            public XBase TheXBaseObject;
            public XBindingList<T> BindingList;
            public List<T> ResultsList;
            public List<string> RequiredProperties;
            public Func<XBindingList_ASyncResults<T>,int> ListBuildCompleteAction;
            public Func<TSearchCriteriaGroup, List<string>, XBindingList<T>> CustomListBuilderAction; //made optional
            private Dictionary<string, object> _exData;


            public XBindingList_ASyncBuilder(XBase theXbaseObject, List<T> resultsList, XBindingList<T> bindingList, string sql, List<string> requiredProperties, List<FieldListContainer> requiredFieldList, string tableAlias, XBindingListAdder<T, List<T>> itemAdder, TSearchCriteriaGroup searchCriteriaGroup, List<string> tableList, bool privateDataCacheUsed, int? timeoutSeconds, Dictionary<string, object> exData, Func<TSearchCriteriaGroup, List<string>, XBindingList<T>> customListBuilderAction)
            {
                _exData = exData;
                SQL = sql;
                RequiredFieldsList = requiredFieldList;
                TableAlias = tableAlias;
                ItemAdder = itemAdder;
                SearchCriteriaGroup = searchCriteriaGroup;
                TableList = tableList;
                TimeoutSeconds = timeoutSeconds;
                TheXBaseObject = theXbaseObject;
                BindingList = bindingList;
                RequiredProperties = requiredProperties;
                ResultsList = resultsList;
                PrivateDataCacheUsed = privateDataCacheUsed;
                CustomListBuilderAction = customListBuilderAction;
            }

            /// <summary>
            /// Nothing is reported when no callback was given; the callback gets the binding list
            /// the build filled, together with a copy of the extra data.
            /// </summary>
            public override void FireCompleteAction(bool cancelled, Exception exception)
            {
                if (ListBuildCompleteAction != null)
                {
                    XBindingList_ASyncResults<T>.eResult result = XBindingList_ASyncResults<T>.eResult.Success;
                    if (cancelled)
                    {
                        result = XBindingList_ASyncResults<T>.eResult.Cancelled;
                    }
                    else if (exception != null)
                    {
                        result = XBindingList_ASyncResults<T>.eResult.Error;
                    }
                    var x = new XBindingList_ASyncResults<T>(result, BindingList, exception, _exData);
                    ListBuildCompleteAction(x);
                }
            }

            public override void Build()
            {
                // Without a custom builder, BuildResult runs on the originating object and the
                // binding list is initialised with the filled list and ID dictionary; with one,
                // the custom builder's list is joined into the same binding list object.
                if (CustomListBuilderAction == null)
                {
                    TheXBaseObject.BuildResult<T>(RequiredProperties, SQL, RequiredFieldsList, TableAlias, ItemAdder, SearchCriteriaGroup, TableList, PrivateDataCacheUsed, TimeoutSeconds);
                    BindingList.Init(ResultsList, ItemAdder.ItemDictionary, SearchCriteriaGroup, RequiredProperties);
                }
                else
                {
                    this.BindingList.Join(CustomListBuilderAction.Invoke(SearchCriteriaGroup, RequiredProperties));
                }
            }
        }

        public class XBindingList_ASyncResults<T> where T : XBase, new()
        {
            public enum eResult
            {
                Success, Cancelled, Error
            }
            public eResult Result { get; private set; }
            public XBindingList<T> BindingList { get; private set; }
            public System.Exception Exception;
            public Dictionary<string,object> ExData { get; internal set; }
            public XBindingList_ASyncResults(eResult result, XBindingList<T> bindingList, System.Exception exception, Dictionary<string,object> exdata)
            {
                // ExData is copied entry by entry, so later changes to the caller's dictionary do
                // not reach the result; the values themselves are shared.
                ExData = new Dictionary<string, object>();
                if (exdata != null)
                {
                    foreach (var entry in exdata)
                    {
                        ExData.Add(entry.Key, entry.Value);
                    }
                }
                Result = result;
                BindingList = bindingList;
                Exception = exception;
            }
        }

        /// <summary>
        /// Lets the worker and the completed handler drive any builder without knowing T; Ex
        /// carries an exception thrown by Build.
        /// </summary>
        private abstract class X_ASyncBuilder_Base
        {
            public System.Exception Ex;
            public abstract void Build();

            public abstract void FireCompleteAction(bool cancelled, System.Exception exception);
        }


        /// <summary>
        /// Non-generic handle on a typed getter, so one cache can hold getters of any property
        /// type.
        /// </summary>
        public abstract class FuncContainerBase
        {
            public abstract object GetValue(object instance, object value);
            public abstract string ValueTypeDescription { get; }
        }

        public class FuncContainer<TClass, TValueClass> : FuncContainerBase
        {
            /// <summary>
            /// The instance is cast to TClass, so an instance of another type throws
            /// InvalidCastException.
            /// </summary>
            public override object GetValue(object instance, object value)
            {
                return this.Func((TClass)instance);
            }
            public Func<TClass, TValueClass> Func { get; set; }
            /// <summary>
            /// Type name for display; List&lt;T&gt; is spelled out, so List&lt;XNote&gt; shows as
            /// "List&lt;XNote&gt;", while other generic types keep their backtick names such as
            /// "Dictionary`2".
            /// </summary>
            public override string ValueTypeDescription
            {
                get
                {
                    string s = typeof(TValueClass).Name;
                    if (s == "List`1")
                    {
                        s = "List<" + typeof(TValueClass).GetGenericArguments()[0].Name + ">";
                    }
                    return s;
                }
            }
        }

        

        /// <summary>
        /// Non-generic handle on a typed setter, the counterpart of FuncContainerBase for the
        /// setter cache.
        /// </summary>
        public abstract class ActionContainerBase
        {
            public abstract void SetValue(object instance, object value);
            public abstract string ValueTypeDescription { get; }


        }

        public class ActionContainer<TClass, TValueClass> : ActionContainerBase
        {
            /// <summary>
            /// value is cast to TValueClass, so a value of another type throws
            /// InvalidCastException.
            /// </summary>
            public override void SetValue(object instance, object value)
            {
                this.Action((TClass)instance, (TValueClass)value);
            }
            public Action<TClass, TValueClass> Action { get; set; }
            public override string ValueTypeDescription
            {
                get
                {
                    string s = typeof(TValueClass).Name;
                    if (s == "List`1")
                    {
                        s = "List<" + typeof(TValueClass).GetGenericArguments()[0].Name + ">";
                    }
                    return s;
                }
            }
        }
        #endregion

        #region Generic Get/Set Actions and Funcs
        public static Func<TClass, TParam1>
        CreateReusableFunc<TClass, TParam1>(string propertyName)
            where TClass : XBase
        {
            // An unknown property name makes GetProperty return null, so the lookup fails here.
            MethodInfo GetMethodInfo = typeof(TClass).GetProperty(propertyName).GetGetMethod(); 
            // Binds the getter as an open-instance delegate: with a null target, the delegate's
            // first argument becomes the instance. TParam1 must fit the property type, or
            // CreateDelegate throws.
            return (Func<TClass, TParam1>)Delegate.CreateDelegate(
                typeof(Func<TClass, TParam1>),
                null,
                GetMethodInfo);
        }

        /// <summary>
        /// Gets the func.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="U"></typeparam>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns></returns>
        public static FuncContainer<T, U> GetFunc<T, U>(string propertyName) where T : XBase
        {
            // Two-level locking: the outer lock guards adding and reading a type's dictionary, and
            // the inner lock guards that type's entries. Work on different types does not block each
            // other. Each getter is created once per type and property name.
            var type = typeof(T);
            Dictionary<string, FuncContainerBase> funcs;
            lock (GetterFuncCache)
            {
                if (!GetterFuncCache.ContainsKey(type))
                {
                    GetterFuncCache.Add(type, new Dictionary<string, FuncContainerBase>());
                }
                funcs = GetterFuncCache[type];
            }
            lock (funcs)
            {
                if (!funcs.ContainsKey(propertyName))
                {
                    FuncContainer<T, U> container = new FuncContainer<T, U>();
                    container.Func = CreateReusableFunc<T, U>(propertyName);
                    funcs.Add(propertyName, container);
                }
                // The first value type used for a property name is what gets stored; asking again
                // with a different U makes this cast throw.
                return (FuncContainer<T, U>)funcs[propertyName];
            }

        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="V"></typeparam>
        /// <param name="instance">The instance.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns></returns>
        public static V GetValue<T,V>(T instance, string propertyName) where T : XBase
        {
            // Looks up or creates the cached getter, then calls it on instance.
            return XBase.GetFunc<T,V>(propertyName).Func(instance);
        }

        /// <summary>
        /// Gets the value of list property.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="V"></typeparam>
        /// <param name="instance">The instance.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static List<V> GetValueList<T,V>(T instance, string propertyName, List<V> value) where T : XBase
        {
            return XBase.GetFunc<T, List<V>>(propertyName).Func(instance);
        }

        /// <summary>
        /// Creates a reusable Action to set a property
        /// </summary>
        /// <typeparam name="TClass">The type of the class.</typeparam>
        /// <typeparam name="TParam1">The type of the param1.</typeparam>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns></returns>
        public static Action<TClass, TParam1>
            CreateReusableAction<TClass, TParam1>(string propertyName)
            where TClass : XBase
        {

            // The setter comes from GetSetMethodOnDeclaringType and is bound as an open-instance
            // delegate, like the getter.
            MethodInfo SetMethodInfo = Extensions.GetSetMethodOnDeclaringType(typeof(TClass).GetProperty(propertyName));
            return (Action<TClass, TParam1>)Delegate.CreateDelegate(
                typeof(Action<TClass, TParam1>),
                null,
                SetMethodInfo);
        }


        /// <summary>
        /// Gets the action.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="U"></typeparam>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns></returns>
        public static ActionContainer<T, U> GetAction<T, U>(string propertyName) where T : XBase
        {
            // Same two-level locking as GetFunc, over the setter cache.
            var type = typeof(T);
            Dictionary<string, ActionContainerBase> actions;
            lock (SetterActionsCache)
            {
                if (!SetterActionsCache.ContainsKey(type))
                {
                    SetterActionsCache.Add(type, new Dictionary<string, ActionContainerBase>());
                }
                actions = SetterActionsCache[type];
            }
            lock (actions)
            {
                if (!actions.ContainsKey(propertyName))
                {
                    var container = new ActionContainer<T, U>();
                    container.Action = XBase.CreateReusableAction<T, U>(propertyName);
                    actions.Add(propertyName, container);
                }
                // As with getters, the first value type stored for a property name decides the
                // cast.
                return (ActionContainer<T, U>)actions[propertyName];
            }
        }


        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="V"></typeparam>
        /// <param name="instance">The instance.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">The value.</param>
        public static void SetValue<T, V>(T instance, string propertyName, V value) where T : XBase where V : XBase, new()
        {
            // V is an XBase type, so this sets a single child object.
            XBase.GetAction<T, V>(propertyName).Action(instance, value);
        }

        /// <summary>
        /// Sets the value of a list property.
        /// </summary>
        /// <typeparam name="T">The type of the t.</typeparam>
        /// <typeparam name="V">The type of the v.</typeparam>
        /// <param name="instance">The instance.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">The value.</param>
        public static void SetValueList<T, V>(T instance, string propertyName, List<V> value) where T : XBase where V : XBase, new()
        {
            // Sets a list-of-child property; ReadList uses it with the list it has just created.
            XBase.GetAction<T, List<V>>(propertyName).Action(instance, value);
        }

        #endregion

        #region Internal Child Object Build Methods

        /// <summary>
        /// Reads the list.
        /// </summary>
        /// <typeparam name="Z"></typeparam>
        /// <typeparam name="T"></typeparam>
        /// <param name="path">The path.</param>
        /// <param name="stuff">The stuff.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="useReUseCache">if set to <c>true</c> [use re use cache].</param>
        internal void ReadList<Z, T>(String path, XStuff stuff, String propertyName, bool useReUseCache = true)
            where Z : XBase
            where T : XBase, new()
        {
            // Reads one row's contribution to a child list property of this object; nothing
            // happens unless the child's container is among the required fields. One list per
            // parent object and property is created on the first row and remembered under
            // "path:ID"; a child ID is added to the list once, but the child is loaded and built
            // on every row it appears in. With useReUseCache, children with the same ID on one
            // path share one object across parents.
            var key = path + stuff.Seperator + propertyName;
            if (stuff.RequiredFields.ContainsKey(key))
            {
                FieldListContainer fli = (FieldListContainer)stuff.RequiredFields[key];
                // Example: path "XJob" and ID 15 give "XJob:15", the same key that ClearDownObject
                // and LoadPrecachedNotes use for this object.
                string createdpropskey = path + ":" + this.ID;
                int id = 0;
                // The child's ID comes from its container's ID column in the current row; DBNull
                // counts as 0.
                var result = stuff.DR[fli.IDFieldOrdinal];
                if (!Convert.IsDBNull(result))
                {
                    id = (int)result;
                }
                // if the id is 0, leave the property as null. if -1000 or less, this means its non-existant
                if (id > 0 || (id <= -1000) ) //<= NOT = !!, this means non-existant sub object
                {
                    List<T> itemList = null;
                    //setup the key lookup per object in the build tree
                    if (!stuff.CreatedProperties.ContainsKey(createdpropskey))
                    {
                        // The first child property of this parent creates its created-properties
                        // table; on later rows an existing list is found in it.
                        stuff.CreatedProperties.Add(createdpropskey, new Hashtable());
                    }
                    else if (stuff.CreatedProperties[createdpropskey].ContainsKey(propertyName))
                    {
                        itemList = (List<T>)stuff.CreatedProperties[createdpropskey][propertyName];
                    }
                    if (itemList == null)
                    {
                        //always create a new list - the list from the cache is not reused.
                        itemList = new List<T>();
                        Z obj = (Z)this;
                        // The new list is set on the parent through the cached setter and
                        // recorded, so later rows append to the same list.
                        SetValueList<Z, T>(obj, propertyName, itemList);
                        stuff.CreatedProperties[createdpropskey].Add(propertyName, itemList);
                    }
                    T item = default(T);
                    // now determine if we've already been down this route – with propertyname and created properties
                    if (!stuff.ListBuilderHashSets.ContainsKey(createdpropskey))
                    {
                        // ListBuilderHashSets holds, per parent and property, the child IDs
                        // already placed in the list.
                        stuff.ListBuilderHashSets.Add(createdpropskey, new Dictionary<string,HashSet<int>>());
                    }
                    if (!stuff.ListBuilderHashSets[createdpropskey].ContainsKey(propertyName))
                    {
                        stuff.ListBuilderHashSets[createdpropskey].Add(propertyName, new HashSet<int>()); 
                    }

                    // Example: rows for parent 15 carrying child IDs 3, 3 and 4 give a list
                    // holding 3 and 4, while LoadData and BuildResultSpecific run three times.
                    var buildList = !stuff.ListBuilderHashSets[createdpropskey][propertyName].Contains(id);
                    if (buildList) // if the object is already in the list, do not re-add it, but continue through the method because of 'attribution' in the list row.
                    {
                        stuff.ListBuilderHashSets[createdpropskey][propertyName].Add(id);
                    }
                        
                    //try to get a cached copy
                    var inCache = false;
                    ObjectReuseCache<T> objectcache = null;
                    if (useReUseCache) // we may want to disable cache reuse for getReferences
                    {
                        // The reuse cache is per child path, so the same child ID under another
                        // parent on that path yields the same object, and a change to it shows in
                        // both lists.
                        objectcache = stuff.ReuseCache.GetObjectReuseCache<T>(path + stuff.Seperator + propertyName);
                        if (objectcache.CachedObjects.ContainsKey(id))
                        {
                            item = objectcache.CachedObjects[id];
                            inCache = true;
                        }
                    }
                    // otherwise create a new object
                    if (item == null)
                    {
                        item = new T();
                    }
                    //add it to the list
                    if (buildList) 
                    {
                        itemList.Add(item);

                    }
                    item.ID = id;

                    //add it to the cache if necessary
                    if (objectcache != null && !inCache)
                    {
                        objectcache.CachedObjects.Add(id, item);
                    }
                    //create the classification container now if required
                    if (item is IXClassifications)
                    {
                        // The item is queued for classifications on every row it appears in, so
                        // one object can be queued more than once.
                        stuff.ItemsWithClassifications.Add((IXClassifications)item);
                    }
                    // pull in the rest of the native 'standard' columns
                    item.LoadData<Z>(stuff.DR, fli, stuff);
                    // Grandchildren are read through the child's own BuildResultSpecific, with the
                    // child's path.
                    item.BuildResultSpecific(fli.Path, stuff);
                }
            }
        }
        /// <summary>
        /// Reads the singleton.
        /// </summary>
        /// <typeparam name="Z"></typeparam>
        /// <typeparam name="T"></typeparam>
        /// <param name="path">The path.</param>
        /// <param name="stuff">The stuff.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="useReUseCache">if set to <c>true</c> [use re use cache].</param>
        internal void ReadSingleton<Z, T>(String path, XStuff stuff, String propertyName, bool useReUseCache = true)
            where Z : XBase
            where T : XBase, new()
        {
            // Reads one row's contribution to a single child property. Once the child exists for
            // this parent it is taken from the created-properties table and not loaded again; only
            // BuildResultSpecific runs again for the row.
            var key = path + stuff.Seperator + propertyName;
            if (stuff.RequiredFields.ContainsKey(key))
            {
                FieldListContainer fli = (FieldListContainer)stuff.RequiredFields[path + stuff.Seperator + propertyName];
                string createdpropskey = path + ":" + this.ID;
                T item = default(T);
                //if we havent been down this route before…
                if (!stuff.CreatedProperties.ContainsKey(createdpropskey)) // the container to track what references we've created and keep it on the object, in case we need to know about it at another level
                {
                    stuff.CreatedProperties.Add(createdpropskey, new Hashtable());
                }
                else if (stuff.CreatedProperties[createdpropskey].ContainsKey(propertyName))
                {
                    //if the singleton object has already been created, retrieve it.
                    item = (T)stuff.CreatedProperties[createdpropskey][propertyName];
                }
                if (item == null)
                {
                    int id = 0;
                    var result = stuff.DR[fli.IDFieldOrdinal];
                    if (!Convert.IsDBNull(result))
                    {
                        id = (int)result;
                    }
                    // if the id is 0, leave the property as null.
                    if (id > 0 || (id <= -1000) )  
                    {
                        // A child already in the reuse cache for this path is set on the parent as
                        // it is, without LoadData, since it was loaded when first met.
                        ObjectReuseCache<T> objectcache = null;
                        if (useReUseCache) // we may want to disable cache reuse for getReferences
                        {
                            objectcache = stuff.ReuseCache.GetObjectReuseCache<T>(path + stuff.Seperator + propertyName);
                            if (objectcache.CachedObjects.ContainsKey(id))
                            {
                                item = objectcache.CachedObjects[id];
                                Z obj = (Z)this;
                                SetValue<Z, T>(obj, propertyName, item);
                                stuff.CreatedProperties[createdpropskey].Add(propertyName, item);
                            }
                        }

                        // A new child is set on the parent and recorded before its ID and columns
                        // are filled.
                        if (item == null)
                        {
                            item = new T();
                            Z obj = (Z)this;
                            SetValue<Z, T>(obj, propertyName, item);
                            stuff.CreatedProperties[createdpropskey].Add(propertyName, item);
                            item.ID = id;
                            if (objectcache != null)
                            {
                                objectcache.CachedObjects.Add(id, item);
                            }
                            if (item is IXClassifications)
                            {
                                stuff.ItemsWithClassifications.Add((IXClassifications)item);
                            }
                            item.LoadData<Z>(stuff.DR, fli, stuff);
                        }
                    }
                }
                if (item != null) //always run BuildResultSpecific on the item if it exists
                {
                    item.BuildResultSpecific(fli.Path, stuff);
                }
            }


        }

        #endregion
        #region Pre-cache special stuff
        /// <summary>
        /// Loads the precached data into the result
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="flc">The FieldListContainer.</param>
        /// <param name="stuff"></param>
        private void LoadPrecachedObjects<T>(FieldListContainer flc, XStuff stuff) where T : XBase
        {
            // Fills this object's precached properties after its columns are loaded. Special items
            // copy values gathered in BuildPreloadCache; note and contract visit lists come from
            // their list caches; other objects are looked up by the value of their ID property,
            // first in the per-query cache and otherwise in the connection-specific one.
            string createdpropskey = flc.Path + ":" + this.ID;

            foreach (PrecacheItem prec in flc.PrecacheItems)
            {
                System.Type newtype = prec.ObjectProperty.PropertyType;

                if (prec.SpecialType == eXPrecachedSpecialType.DefaultCurrency)
                {
                    prec.ObjectProperty.SetValue(this, stuff.PreloadedObjectCache.SpecialItems.DefaultCurrency, null);
                }
                else if (prec.SpecialType == eXPrecachedSpecialType.Settings_WorkHours_DefaultStartTime)
                {
                    prec.ObjectProperty.SetValue(this, stuff.PreloadedObjectCache.SpecialItems.Settings_WorkHours_DefaultStartTime, null);
                }
                else if (prec.SpecialType == eXPrecachedSpecialType.Settings_WorkHours_DefaultEndTime)
                {
                    prec.ObjectProperty.SetValue(this, stuff.PreloadedObjectCache.SpecialItems.Settings_WorkHours_DefaultEndTime, null);
                }
                else if (prec.SpecialType == eXPrecachedSpecialType.UseTimestampOnNotesAndDescription
                    && stuff.PreloadedObjectCache.SpecialItems.UseTimestampOnNotesAndDescription != null)
                {
                    // The timestamp setting is only copied when it was read; otherwise the
                    // property keeps its value.
                    prec.ObjectProperty.SetValue(this, stuff.PreloadedObjectCache.SpecialItems.UseTimestampOnNotesAndDescription.Value, null);
                }
                else if (prec.SpecialType == eXPrecachedSpecialType.FGasRefrigerants)
                {
                    prec.ObjectProperty.SetValue(this, stuff.PreloadedObjectCache.SpecialItems.FGasRefrigerants, null);
                }
                else if (prec.SpecialType == eXPrecachedSpecialType.DatabaseType)
                {
                    prec.ObjectProperty.SetValue(this, stuff.PreloadedObjectCache.SpecialItems.DatabaseType, null);
                }
                else if (prec.SpecialType == eXPrecachedSpecialType.IncidentEnquiryValuatonMethod)
                {
                    prec.ObjectProperty.SetValue(this, stuff.PreloadedObjectCache.SpecialItems.IncidentEnquiryValuatonMethod, null);
                }
                else if (prec.SpecialType == eXPrecachedSpecialType.AccountsProvider)
                {
                    prec.ObjectProperty.SetValue(this, stuff.PreloadedObjectCache.SpecialItems.AccountsProvider, null);
                }
                else if (prec.SpecialType == eXPrecachedSpecialType.AlwaysAddJobLabourToCost)
                {
                    prec.ObjectProperty.SetValue(this, stuff.PreloadedObjectCache.SpecialItems.AlwaysAddJobLabourToCost, null);
                }
                else if (prec.SpecialType == eXPrecachedSpecialType.FinancialYearStartsMonth)
                {
                    prec.ObjectProperty.SetValue(this, stuff.PreloadedObjectCache.SpecialItems.FinancialYearStartsMonth, null);
                }
                else if (prec.SpecialType == eXPrecachedSpecialType.Settings_XJobCalculateJobItemCostInsteadOfFastField)
                {
                    prec.ObjectProperty.SetValue(this, stuff.PreloadedObjectCache.SpecialItems.Settings_XJobCalculateJobItemCostInsteadOfFastField, null);
                }
                else if (prec.IsList)
                {
                    // Only note and contract visit lists are filled here; list items of other
                    // types are left as they are.
                    if (newtype == typeof(List<XNote>)) //lists are fast with precached data and high fanout data
                    {
                        LoadPrecachedNotes(stuff, prec, createdpropskey);
                        stuff.CreatedPrecacheItems.Add(prec);
                    }
                    else if (newtype == typeof(List<XContractVisit>))
                    {
                        LoadPrecachedContractVisits(stuff, prec, createdpropskey);
                        stuff.CreatedPrecacheItems.Add(prec);
                    }
                }

                else if (stuff.PreloadedObjectCache.HasCache(newtype))
                {
                    // The ID is read through reflection and boxed; a nullable int property boxes
                    // to an int or null, so it matches the int keys of the lookup tables.
                    var id = prec.IDProperty.GetValue(this, null);
                    if (id != null)
                    {
                        var objectPreloadCache = stuff.PreloadedObjectCache.GetObjectPreloadCache(newtype).CachedObjects;
                        // An ID missing from the table leaves the property unset.
                        if (objectPreloadCache != null && objectPreloadCache.ContainsKey(id))
                        {
                            prec.ObjectProperty.SetValue(this, stuff.PreloadedObjectCache.GetObjectPreloadCache(newtype).CachedObjects[id], null);
                            stuff.CreatedPrecacheItems.Add(prec);
                        }
                    }
                }
                else
                {
                    var id = prec.IDProperty.GetValue(this, null);
                    if (id != null)
                    {
                        // Audits are looked up in both the server-date and the local-date caches
                        // by the object's ID property value.
                        if (newtype == typeof(XSkynetAudit))
                        {
                            //especially for this special pre-cache type we will load from server date and local date and return the latest.
                            var datObjectPreloadCache_ConnectionSpecific_DoNotClear = stuff.PreloadedObjectCache_DONOTCLEAR.GetObjectPreloadCache(typeof(XSkynetAudit_ServerDate)).CachedObjects;
                            var localObjectPreloadCache_ConnectionSpecific_DoNotClear = stuff.PreloadedObjectCache_DONOTCLEAR.GetObjectPreloadCache(typeof(XSkynetAudit_LocalDate)).CachedObjects;

                            XSkynetAudit datAudit = null;
                            if (datObjectPreloadCache_ConnectionSpecific_DoNotClear != null && datObjectPreloadCache_ConnectionSpecific_DoNotClear.ContainsKey(id))
                            {
                                datAudit = (XSkynetAudit)datObjectPreloadCache_ConnectionSpecific_DoNotClear[id];
                            }

                            XSkynetAudit localAudit = null;
                            if (localObjectPreloadCache_ConnectionSpecific_DoNotClear != null && localObjectPreloadCache_ConnectionSpecific_DoNotClear.ContainsKey(id))
                            {
                                localAudit = (XSkynetAudit)localObjectPreloadCache_ConnectionSpecific_DoNotClear[id];
                            }

                            if (localAudit != null && datAudit != null)
                            {
                                // When both copies exist the later DateModified wins, and a tie
                                // goes to the server-date copy.
                                prec.ObjectProperty.SetValue(this, datAudit.DateModified >= localAudit.DateModified ? datAudit : localAudit, null);
                            }
                            else
                            {
                                if (datAudit != null)
                                {
                                    prec.ObjectProperty.SetValue(this, datAudit, null);
                                }
                                else if (localAudit != null)
                                {
                                    prec.ObjectProperty.SetValue(this, localAudit, null);
                                }
                            }
                        }
                        else
                        {
                            var objectPreloadCache_ConnectionSpecific_DoNotClear = stuff.PreloadedObjectCache_DONOTCLEAR.GetObjectPreloadCache(newtype).CachedObjects;
                            if (objectPreloadCache_ConnectionSpecific_DoNotClear != null && objectPreloadCache_ConnectionSpecific_DoNotClear.ContainsKey(id))
                            {
                                prec.ObjectProperty.SetValue(this, stuff.PreloadedObjectCache_DONOTCLEAR.GetObjectPreloadCache(newtype).CachedObjects[id], null);
                                stuff.CreatedPrecacheItems.Add(prec);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the notes list from the preloaded notes cache unless this object's property was
        /// already filled in this build, and records it under createdpropskey so later rows skip
        /// it. The key is ForeignTable plus the ID value, as GetNotesCache built it; an ID without
        /// notes leaves the property unset.
        /// </summary>
        private void LoadPrecachedNotes(XStuff stuff, PrecacheItem item, string createdpropskey)
        {
            if (stuff.PreloadedObjectCache.HasCache(typeof(NotesListPreloadContainer)))
            {
                var hasCreatedPropKey = stuff.CreatedProperties.ContainsKey(createdpropskey);
                if (!hasCreatedPropKey || !stuff.CreatedProperties[createdpropskey].ContainsKey(item.ObjectProperty.Name))
                {
                    var objectPreloadCache = stuff.PreloadedObjectCache.GetObjectPreloadCache(typeof(NotesListPreloadContainer));

                    var id = item.IDProperty.GetValue(this, null);
                    if (id != null)
                    {
                        string key = item.ForeignTable + id.ToString();
                        if (objectPreloadCache.CachedObjects.ContainsKey(key))
                        {
                            var list = ((NotesListPreloadContainer)objectPreloadCache.CachedObjects[key]).Notes;
                            item.ObjectProperty.SetValue(this, list, null);
                            if (!hasCreatedPropKey)
                            {
                                stuff.CreatedProperties.Add(createdpropskey, new Hashtable());
                            }
                            stuff.CreatedProperties[createdpropskey].Add(item.ObjectProperty.Name, list);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same as LoadPrecachedNotes, for contract visit lists.
        /// </summary>
        private void LoadPrecachedContractVisits(XStuff stuff, PrecacheItem item, string createdpropskey)
        {
            if (stuff.PreloadedObjectCache.HasCache(typeof(ContractVisitListPreloadContainer)))
            {
                var hasCreatedPropKey = stuff.CreatedProperties.ContainsKey(createdpropskey);
                if (!hasCreatedPropKey || !stuff.CreatedProperties[createdpropskey].ContainsKey(item.ObjectProperty.Name))
                {
                    var objectPreloadCache = stuff.PreloadedObjectCache.GetObjectPreloadCache(typeof(ContractVisitListPreloadContainer));

                    var id = item.IDProperty.GetValue(this, null);
                    if (id != null)
                    {
                        string key = item.ForeignTable + id.ToString();
                        if (objectPreloadCache.CachedObjects.ContainsKey(key))
                        {
                            var list = ((ContractVisitListPreloadContainer)objectPreloadCache.CachedObjects[key]).Visits;
                            item.ObjectProperty.SetValue(this, list, null);
                            if (!hasCreatedPropKey)
                            {
                                stuff.CreatedProperties.Add(createdpropskey, new Hashtable());
                            }
                            stuff.CreatedProperties[createdpropskey].Add(item.ObjectProperty.Name, list);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the classification's container.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="item">The item.</param>
        /// <param name="classifications">The classifications.</param>
        private void BuildClassificationContainer<T>(T item, Hashtable classifications) where T : Interfaces.IXClassifications
        {
            // Objects without links get an empty list, so the container built at the end always
            // has one.
            if (item.ClassificationLinks == null)
            {
                item.ClassificationLinks = new List<XClassificationLink>();
            }

            if (classifications != null)
            {
                foreach (XClassificationLink cl in item.ClassificationLinks)
                {
                    // A link missing its classification object gets it from the table by
                    // ClassificationID; an ID not in the table leaves it null.
                    if (cl.Classification == null)
                    {
                        cl.Classification = (XClassification)classifications[cl.ClassificationID];
                    }
                    if (cl.Classification != null && cl.Classification.ParentClassification == null) //if cached copies, the XClassification.ParentClassification may be shared, so only set it if it isn't set
                    {
                        int? parentUpOneLevelID = null;

                        // ParentClassifications is a '|'-separated ID path whose second-last entry
                        // is the direct parent, e.g. "3|8|15" gives 8. A single entry or an empty
                        // second-last entry gives no parent, and a non-numeric entry makes
                        // Convert.ToInt32 throw.
                        string[] parentStrings = cl.Classification.ParentClassifications.Split('|');
                        if (parentStrings.Length > 1 && (!string.IsNullOrEmpty(parentStrings[parentStrings.Length - 2])))
                        {
                            parentUpOneLevelID = Convert.ToInt32(parentStrings[parentStrings.Length - 2]);
                        }

                        // A root with ParentID 0 becomes its own parent; otherwise the parent
                        // comes from the table and stays null when absent, so the next call tries
                        // again.
                        if (cl.Classification.ParentID == 0)
                        {
                            cl.Classification.ParentClassification = cl.Classification;
                        }
                        else if (parentUpOneLevelID != null && parentUpOneLevelID.Value > 0)
                        {
                            cl.Classification.ParentClassification = (XClassification)classifications[parentUpOneLevelID.Value];
                        }
                    }
                }
            }

            // The container is rebuilt on every call from the links and the item's
            // ClassificationTable.
            item.ClassificationContainer = new TClassificationContainer(item.ClassificationLinks, item.ClassificationTable);
        }
        #endregion

        #region Helper Child classes

        /// <summary>
        /// This class is used in the PreloadCacheContainer. It keeps the hashtable for the pre-cache items as well as the list of what has been pre-cached
        /// </summary>
        internal class ObjectPreloadCache // These sorts of thing are created per run of the DB search
        {
            /// <summary>
            /// Keyed as each loader chose: boxed ID, country code, CertDataID or a table-plus-ID
            /// string.
            /// </summary>
            public Hashtable CachedObjects = new Hashtable();
            protected int hash;

            /// <summary>
            /// Gets the object type that is being cached.
            /// </summary>
            /// <value>The type.</value>
            public Type Type { get; private set; }

            public ObjectPreloadCache(Type type)
            {
                this.Type = type;
                // Hash by the type's name, while Equals compares the Type itself.
                this.hash = type.Name.GetHashCode();
                CachedObjects = new Hashtable();
            }

            /// <summary>
            /// Empties the Hashtable itself, which for a table owned by the connection cache would
            /// empty that too; PreloadCacheContainer.Clear(true) leaves such tables alone.
            /// </summary>
            public void Clear()
            {
                this.CachedObjects.Clear();
                this.CachedObjects = null;
            }

            public override int GetHashCode()
            {
                return hash;
            }

            public override bool Equals(object obj)
            {
                return (obj != null && ((ObjectPreloadCache)obj).Type == Type);
            }
        }

        internal class PreloadCacheContainer
        {
            /// <summary>
            /// Caches keyed by the cached Type.
            /// </summary>
            protected Hashtable _caches = new Hashtable();

            public PreloadCacheContainer()
            {
                SpecialItems = new SpecialCachedItems();
            }

            public bool HasCache(Type type)
            {
                return (_caches[type] != null);
            }
            public int CacheCount
            {
                get
                {
                    return this._caches.Count;
                }
            }

            public List<Tuple<string, int>> GetCacheInfo()
            {
                List<Tuple<string, int>> results = new List<Tuple<string, int>>();
                foreach (DictionaryEntry c in _caches)
                {
                    results.Add(new Tuple<string, int>(((ObjectPreloadCache)c.Value).Type.Name, ((ObjectPreloadCache)c.Value).CachedObjects.Count));
                }
                return results;
            }
            /// <summary>
            /// Returns null for a type without a cache.
            /// </summary>
            public ObjectPreloadCache GetObjectPreloadCache(Type type)
            {
                return (ObjectPreloadCache)_caches[type];
            }

            /// <summary>
            /// The first registration for a type wins and later data is dropped; the Hashtable is
            /// stored by reference.
            /// </summary>
            public void CreatePreinitialisedCache(Hashtable data, Type type)
            {
                if (!HasCache(type))
                {
                    ObjectPreloadCache objpc = new ObjectPreloadCache(type);
                    objpc.CachedObjects = data;
                    _caches.Add(type, objpc);
                }
            }



            /// <summary>
            /// With false, each table is emptied before the map is dropped; with true only the map
            /// is dropped and the tables stay intact. Special items are disposed and dropped either
            /// way, and the map is set to null, so the container cannot be used again.
            /// </summary>
            public void Clear(bool onlyEmptyTheList = false)
            {
                if (!onlyEmptyTheList)
                {
                    foreach (DictionaryEntry item in _caches)
                    {
                        ((ObjectPreloadCache)item.Value).Clear();
                    }
                }
                this._caches.Clear();
                this._caches = null;
                if (SpecialItems != null)
                {
                    this.SpecialItems.Dispose();
                }
                this.SpecialItems = null;
            }
            
            /// <summary>
            /// Gets the special pre-cached items.
            /// </summary>
            /// <value>The special items.</value>
            public SpecialCachedItems SpecialItems { get; private set; }

            /// <summary>
            /// Settings gathered once per query for special precache items; null means the setting
            /// was not requested.
            /// </summary>
            public class SpecialCachedItems: IDisposable
            {
                #region IDisposable Members

                /// <summary>
                /// Only the currency reference is dropped; the other values stay.
                /// </summary>
                public void Dispose()
                {
                    if (DefaultCurrency != null)
                    {
                        DefaultCurrency = null;
                    }
                }

                #endregion

                public TCurrency DefaultCurrency { get; internal set; }
                public DateTime? Settings_WorkHours_DefaultStartTime { get; internal set; }
                public DateTime? Settings_WorkHours_DefaultEndTime { get; internal set; }
                public bool? UseTimestampOnNotesAndDescription { get; internal set; }
                public Garrora.FGas.FGasRefrigerent FGasRefrigerants { get; internal set; }
                public Core.eDatabaseType? DatabaseType { get; internal set; }
                public Garrora.Accounting.AccountsProvider? AccountsProvider { get; internal set; }
                public bool? AlwaysAddJobLabourToCost { get; internal set; }
                public int? FinancialYearStartsMonth { get; internal set; }
                public bool? Settings_XJobCalculateJobItemCostInsteadOfFastField { get; internal set; }
                public TIncidentItem.eEnquiryValuationMethod? IncidentEnquiryValuatonMethod { get; internal set; }
            }

        }


        /// <summary>
        /// This is a per FieldListContainer record created as the BuildTree recursion is processed. Equals and GetHashCode are overridden
        /// so that the same path elsewhere returns a valid match.
        /// </summary>
        public class FieldListContainer
        {
            /// <summary>
            /// The read path. 
            /// </summary>
            public string Path { get; set; }

            /// <summary>
            /// Access to the attributes of the parent type that caused the creation of this attribute
            /// </summary>
            public List<XAttribute> ParentAttributes { get; private set; }

            /// <summary>
            /// Set only for child containers, to the container whose dependency created them.
            /// </summary>
            public XBase.FieldListContainer ParentFieldListContainer { get; internal set; }

            /// <summary>
            /// Depth of the path, counting '.' and '$' characters: "A$B.C" gives 2, and the top
            /// path, a bare type name, gives 0.
            /// </summary>
            public int Level
            {
                get
                {
                    int c = 0;
                    var s = this.Path;
                    for (int i = 0; i < s.Length; i++)
                    {
                        var chr = s[i];
                        if (chr == '.' || chr == '$')
                        {
                            c += 1;
                        }
                    }
                    return c;
                }
            }

            /// <summary>
            /// Sort value based on the depth of the path and the number of fields of the container.
            /// </summary>
            public int ColumnSequenceSort
            {
                // Example: level 2 with 5 fields gives 19995; deeper containers sort higher, and
                // at one level a container with more fields sorts lower.
                get
                {
                    return Level * 10000 - this.FieldNames.Count;
                }
            }

            public List<FieldItem> FieldNames { get; private set; }
            public List<PrecacheItem> PrecacheItems { get; private set; }

            /// <summary>
            /// Null for the top container; every other container has one, and
            /// _InitGetDictionaryOrCollection reads its keys, table, read option and join type.
            /// </summary>
            public XAttribute.XForeignKeySpec ForeignKeySpec { get; set; }

            public string ParentTableName { get;set; }

            public string ParentPath { get; set;}

            public Dictionary<String, PropertyInfo> PropertyInfoCache { get; set;}

            public Type Type { get;set; }
            /// <summary>
            /// The ordinals are cached on first read, so they must not be read before each
            /// FieldItem.Ordinal has been set, or the wrong value is kept.
            /// </summary>
            int _IDFieldOrdinal;
            bool _IDFieldOrdinal_CACHED = false;
            int _GroupingFieldOrdinal;
            bool _GroupingFieldOrdinal_CACHED = false;

            #region Equality
            public override int GetHashCode()
            {
                return this.Path.GetHashCode();
            }

            /// <summary>
            /// Containers are equal by path alone.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                else
                {
                    return this.Path.Equals(((FieldListContainer)obj).Path);
                }
            }

            #endregion

            public FieldListContainer()
            {
                FieldNames = new List<FieldItem>();
                PrecacheItems = new List<PrecacheItem>();

                ParentAttributes = new List<XAttribute>();
            }

            public int IDFieldOrdinal
            {
                get
                {
                    if (!_IDFieldOrdinal_CACHED)
                    {
                        // ID is always present, since BuildFieldListContainers adds it to every
                        // new container.
                        _IDFieldOrdinal = this.FieldNames.Find(o => o.FieldName == "ID").Ordinal;
                        _IDFieldOrdinal_CACHED = true;
                    }
                    return _IDFieldOrdinal;
                }
            }
            public int GroupingFieldOrdinal
            {
                get
                {
                    if (!_GroupingFieldOrdinal_CACHED)
                    {
                        // Only containers that selected Grouping, the XAddress ones, have a
                        // Grouping item to find.
                        _GroupingFieldOrdinal = this.FieldNames.Find(o => o.FieldName == "Grouping").Ordinal;
                        _GroupingFieldOrdinal_CACHED = true;
                    }
                    return _GroupingFieldOrdinal;
                }
            }
        }

        public class FieldItem
        {
            /// <summary>
            /// This represents what is sent down the wire ie. [E].[ID].
            /// </summary>
            /// <value>The selected name of the field.</value>
            public string SelectedFieldName { get; private set; }

            /// <summary>
            /// This is what the field value is accessed by in the result
            /// </summary>
            /// <value>The name of the aliased field.</value>
            public string AliasedFieldName { get; internal set; }

            /// <summary>
            /// Note that the Ordinal is only populated and valid after the results have been requested.
            /// </summary>
            /// <value>The ordinal.</value>
            public int Ordinal { get; internal set; }

            /// <summary>
            /// This is the raw field name. ie. ID or ClassificationID or DateAdded etc
            /// </summary>
            /// <value>Name of the field.</value>
            public string FieldName { get; private set; }

            /// <summary>
            /// This is what the SQL actually selects ie [E].[ID] AS [E:ID]
            /// </summary>
            /// <value>The query as text.</value>
            public string QueryAsText
            {
                get
                {
                    return SelectedFieldName + " AS " + "[" + AliasedFieldName + "]";
                }
            }

            public System.Type PropertyType { get; private set; }

            public FieldItem(string fieldName, string selectedFieldName, string aliasedFieldName, System.Type propType)
            {
                FieldName = fieldName;
                SelectedFieldName = selectedFieldName;

                AliasedFieldName = aliasedFieldName;

                PropertyType = propType;
            }
        }

        /// <summary>
        /// One property filled after loading, either from a lookup or list cache through its ID
        /// property or, when special is true, from a special setting, in which case IDProperty and
        /// ForeignTable stay null.
        /// </summary>
        public class PrecacheItem
        {
            public bool special = false;

            public PrecacheItem(PropertyInfo objectProperty, PropertyInfo idProperty, string path, bool isList, string foreignTable = "")
            {
                this.special = false;
                this.ObjectProperty = objectProperty;
                this.IDProperty = idProperty;
                this.Path = path;
                this.IsList = isList;
                this.ForeignTable = foreignTable;
            }
            public PrecacheItem(PropertyInfo objectProperty, eXPrecachedSpecialType specialType, string path)
            {
                this.special = true;
                this.ObjectProperty = objectProperty;
                this.SpecialType = specialType;
                this.Path = path;
            }

            /// <summary>
            /// Gets the object property the PreCaches uses to assign the pre-cached data.
            /// </summary>
            public PropertyInfo ObjectProperty { get; private set; }

            /// <summary>
            /// Gets the ID property we use to read the ID from the result of the query.
            /// </summary>
            public PropertyInfo IDProperty { get; private set; }

            /// <summary>
            /// Gets a value indicating whether this data is a list of objects or a single object.
            /// </summary>
            public bool IsList { get; private set; }

            /// <summary>
            /// Gets the type of the special type.
            /// </summary>
            public eXPrecachedSpecialType SpecialType { get; private set; }

            /// <summary>
            /// Gets the path of the FieldListContainer this PreCache item is in.
            /// </summary>
            public string Path { get; private set; }

            /// <summary>
            /// Gets the name of the foreign table the pre-cached data belongs to ie the Address or Contact table.
            /// </summary>
            public string ForeignTable { get; private set; }
        }

        /// <summary>
        /// Receives each new top-level object from BuildResult; Contains is asked with the boxed
        /// row ID before an object is made, and Abort empties the result after a cancellation.
        /// </summary>
        private abstract class ItemAdderBase<T> where T : XBase, new()
        {
            public abstract void AddItem(T item);
            public abstract bool Contains(object key);
            public abstract void Abort();
        }

        private class HashTableAdder<T> : ItemAdderBase<T> where T : XBase, new()
        {
            private PropertyInfo keyPropInfo;
            /// <summary>
            /// IDs are tracked separately because the Hashtable may be keyed by another property.
            /// </summary>
            private HashSet<int> addedIDs = new HashSet<int>();

            public Hashtable HashTable { get; set; }

            public HashTableAdder(string altKeyProperty)
            {
                if (!string.IsNullOrEmpty(altKeyProperty))
                {
                    // An unknown alternate property name leaves keyPropInfo null, so results are
                    // keyed by ID.
                    keyPropInfo = new T().GetType().GetProperty(altKeyProperty);
                }
            }

            public override void AddItem(T item)
            {
                addedIDs.Add(item.ID);
                if (keyPropInfo == null)
                {
                    HashTable.Add(item.ID, item);
                }
                else
                {
                    HashTable.Add(keyPropInfo.GetValue(item, null), item);
                }
            }

            /// <summary>
            /// key must be a boxed int; BuildResult passes the row ID.
            /// </summary>
            public override bool Contains(object key)
            {
                return addedIDs.Contains((int)key);
            }

            public override void Abort()
            {
                HashTable.Clear();
                addedIDs.Clear();
            }
        }

        private class CollectionAdder<T, U> : ItemAdderBase<T> where T : XBase, new() where U : ICollection<T>, new()
        {
            /// <summary>
            /// Dict only records the IDs added, so Contains works for any ICollection.
            /// </summary>
            private Dictionary<int, bool> Dict;

            public U Collection { get; set; }

            public CollectionAdder()
            {
                Dict = new Dictionary<int, bool>();
            }

            public override void AddItem(T item)
            {
                Collection.Add(item);
                Dict.Add(item.ID, true);
            }

            public override bool Contains(object key)
            {
                return Dict.ContainsKey((int)key);
            }

            public override void Abort()
            {
                Collection.Clear();
                Dict.Clear();
            }
        }

        private class XBindingListAdder<T, U> : ItemAdderBase<T> where T : XBase, new() where U : ICollection<T>, new()
        {
            /// <summary>
            /// Maps each ID to its object and is handed to the binding list's Init.
            /// </summary>
            public Dictionary<int, T> ItemDictionary;

            public U Collection { get; set; }

            public XBindingListAdder()
            {
                ItemDictionary = new Dictionary<int, T>();
            }

            public override void AddItem(T item)
            {
                Collection.Add(item);
                ItemDictionary.Add(item.ID, item);
            }

            public override bool Contains(object key)
            {
                return ItemDictionary.ContainsKey((int)key);
            }

            public override void Abort()
            {
                Collection.Clear();
                ItemDictionary.Clear();
            }
        }

        private class DictionaryAdder<T, U> : ItemAdderBase<T> where T : XBase, new() where U : IDictionary<int, T>, new()
        {
            /// <summary>
            /// The target dictionary doubles as the record of added IDs.
            /// </summary>
            public U Dictionary { get; set; }

            public override void AddItem(T item)
            {
                Dictionary.Add(item.ID, item);
            }

            public override bool Contains(object key)
            {
                return Dictionary.ContainsKey((int)key);
            }

            public override void Abort()
            {
                Dictionary.Clear();
            }
        }
        #endregion
        #region ------------------------------Objects to store and reuse built objects-----------------------------
        /// <summary>
        /// One reuse cache per child path, for the length of one query.
        /// </summary>
        internal class ObjectReuseCacheContainer // These sorts of thing are created per run of the DB search
        {
            protected Hashtable _caches = new Hashtable();
            public ObjectReuseCacheContainer()
            {
            }

            public int CacheCount
            {
                get
                {
                    return this._caches.Count;
                }
            }

            public List<Tuple<string, int>> GetCacheInfo()
            {
                List<Tuple<string, int>> results = new List<Tuple<string, int>>();
                foreach (DictionaryEntry c in _caches)
                {
                    results.Add(new Tuple<string, int>(((ObjectReuseCacheBase)c.Value).Path, ((ObjectReuseCacheBase)c.Value).CacheItemCount));
                }
                return results;
            }

            /// <summary>
            /// Creates the cache for a path on first request; asking for the same path with another
            /// T makes the cast throw.
            /// </summary>
            public ObjectReuseCache<T> GetObjectReuseCache<T>(string path) where T : XBase
            {
                ObjectReuseCache<T> objrc = (ObjectReuseCache<T>)_caches[path];
                if (objrc == null)
                {
                    objrc = new ObjectReuseCache<T>(path);
                    _caches.Add(path, objrc);
                }
                return objrc;
            }

            /// <summary>
            /// Empties every path's cache, then drops them all.
            /// </summary>
            public void Clear()
            {
                foreach (DictionaryEntry item in _caches)
                {
                    ((ObjectReuseCacheBase)item.Value).Clear();
                }
                this._caches.Clear();
            }
        }
        /// <summary>
        /// This is a per path cache to reuse the T objects, so that the same object is not built again for every row it appears in.
        /// </summary>
        internal class ObjectReuseCache<T> : ObjectReuseCacheBase  where T : XBase
        {
            /// <summary>
            /// Child objects by ID for one path.
            /// </summary>
            public Dictionary<int, T> CachedObjects;

            public ObjectReuseCache(string path)
                : base(path)
            {
                CachedObjects = new Dictionary<int, T>();
            }

            public override void Clear()
            {
                CachedObjects.Clear();
            }

            public override int CacheItemCount
            {
                get
                {
                    return this.CachedObjects.Count;
                }
            }
        }

        internal abstract class ObjectReuseCacheBase
        {
            protected int hash;

            /// <summary>
            /// Hash by path, matching the path equality below.
            /// </summary>
            public ObjectReuseCacheBase(string path)
            {
                this.Path = path;
                this.hash = path.GetHashCode();
            }

            public string Path { get; protected set; }

            public abstract int CacheItemCount { get; }

            public abstract void Clear();

            public override int GetHashCode()
            {
                return this.hash;
            }

            public override bool Equals(object obj)
            {
                return obj != null && ((ObjectReuseCacheBase)obj).Path == this.Path;
            }
        }

        #endregion

        /// <summary>
        /// Progress data; each constructor fills only its own value fields, leaving the others at
        /// their defaults.
        /// </summary>
        public class XDBProgressEventArgs : EventArgs
        {
            /// <summary>
            /// Gets the type of the progress.
            /// </summary>
            /// <value>The type of the progress.</value>
            public eProgressType ProgressType { get; private set; }

            /// <summary>
            /// Gets the value.
            /// </summary>
            /// <value>The value.</value>
            public int Value { get; private set; }

            public string StringValue { get; private set; }
            public TimeSpan ValueTimespan { get; private set; }

            public XDBProgressEventArgs(eProgressType progressType, int value)
            {
                this.ProgressType = progressType;
                this.Value = value;
            }

            public XDBProgressEventArgs(eProgressType progressType, string stringvalue, int value)
            {
                this.ProgressType = progressType;
                this.StringValue = stringvalue;
                this.Value = value;
            }


            public XDBProgressEventArgs(eProgressType progressType, TimeSpan value)
            {
                this.ProgressType = progressType;
                this.ValueTimespan = value;
            }

            public enum eProgressType
            {
                NoOfDataRows, Complete, ReusedObjects, PreloadedObjects, ReuseCacheCount, PreloadCacheCount, PreloadTime, PreloadTimeNotCleared, QueryTime, ListBuildTime, PostTime, SQLIteration, PreloadCacheNotClearedCount, PreloadObjectsNotCleared
            }
        }

        public delegate void XDBProgressDelegate(object sender, XDBProgressEventArgs e);

        /// <summary>
        /// Access limits identifier names to 64 characters; GetAccessTruncatedFieldName keeps
        /// aliases within this.
        /// </summary>
        private const int ACCESS_MAX_ALIAS_SIZE = 64;
        /// <summary>
        /// Long name to alias, shared by every query in the process.
        /// </summary>
        private static Dictionary<string, string> AccessTruncatedAliases = new Dictionary<string, string>();
        /// <summary>
        /// Every alias handed out, used to keep aliases unique.
        /// </summary>
        private static Dictionary<string, bool> AccessTruncatedAliases_UsedTruncations = new Dictionary<string, bool>();

        /// <summary>
        /// Set to null by Dispose.
        /// </summary>
        public XDBProgressDelegate Progress;

        protected const string MULTIPLE_SEPARATOR = ", ";

        // ===== Data Loading ===== //
        #region Data Loading

        /// <summary>
        /// The search that GetList runs when the caller hands none in; by default one over this
        /// class's own table.
        /// </summary>
        public virtual TSearch GetSearchObject()
        {
            return new XTableSearch(GetDatabaseTableName, GetTBaseType());
        }

        /// <summary>
        /// The search field ("friendly name|(type)|table|column") that selects one object of this
        /// type by its ID.
        /// </summary>
        public virtual string GetSearchIDFieldName
        {
            // Example: a table name "[Job]" gives "ID|(int)|Job|ID"; brackets are trimmed from
            // both ends.
            get { return "ID|(int)|" + GetDatabaseTableName.Trim('[', ']') + "|ID"; }
        }

        /// <summary>
        /// Called on every row that reaches this object, with the object's container path, so child
        /// data can be read from each row.
        /// </summary>
        internal abstract void BuildResultSpecific(string path, XStuff stuff);

        /// <summary>
        /// Receives only the selected fields the base LoadData does not handle itself, ID included.
        /// </summary>
        protected abstract void LoadDataSpecific(System.Data.Common.DbDataReader dr, List<FieldItem> nonXBaseFieldItems);

        /// <summary>
        /// Copies the selected base columns from the row, passes the rest to LoadDataSpecific, then
        /// fills precached properties; a null container does nothing.
        /// </summary>
        internal virtual void LoadData<T>(System.Data.Common.DbDataReader dr, FieldListContainer flc, XStuff stuff) where T : XBase
        {
            if (flc != null)
            {
                List<FieldItem> nonXBaseFieldItems = new List<FieldItem>();
                foreach (FieldItem fi in flc.FieldNames)
                {
                    // Columns are matched by their database names, so "Demo" fills IsDemo and
                    // "__KeyGUID" fills KeyGUID.
                    switch (fi.FieldName)
                    {
                        case "Grouping":
                            Grouping = XAssignValue(Grouping, dr[fi.Ordinal]);
                            break;
                        case "DateAdded":
                            DateAdded = XAssignValue(DateAdded, dr[fi.Ordinal]);
                            break;
                        case "DateModified":
                            DateModified = XAssignValue(DateModified, dr[fi.Ordinal]);
                            break;
                        case "AddedUserID":
                            AddedUserID = XAssignValue(AddedUserID, dr[fi.Ordinal]);
                            break;
                        case "ModifiedUserID":
                            ModifiedUserID = XAssignValue(ModifiedUserID, dr[fi.Ordinal]);
                            break;
                        case "Archived":
                            Archived = XAssignValue(Archived, dr[fi.Ordinal]);
                            break;
                        case "Deleted":
                            Deleted = XAssignValue(Deleted, dr[fi.Ordinal]);
                            break;
                        case "Queued":
                            Queued = XAssignValue(Queued, dr[fi.Ordinal]);
                            break;
                        case "Demo":
                            IsDemo = XAssignValue(IsDemo, dr[fi.Ordinal]);
                            break;
                        case "VersionNumber":
                            VersionNumber = XAssignValue(VersionNumber, dr[fi.Ordinal]);
                            break;
                        case "CurrentVersion":
                            CurrentVersion = XAssignValue(CurrentVersion, dr[fi.Ordinal]);
                            break;
                        case "v3ID":
                            V3ID = XAssignValue(V3ID, dr[fi.Ordinal]);
                            break;
                        case "v3Table":
                            V3Table = XAssignValue(V3Table, dr[fi.Ordinal]);
                            break;
                        case "__KeyGUID":
                            KeyGUID = XAssignValue(KeyGUID, dr[fi.Ordinal]);
                            break;
                        case "__Draft":
                            IsDraft = XAssignValue(IsDraft, dr[fi.Ordinal]);
                            break;
                        case "__DraftDate":
                            DraftDate = XAssignValue(DraftDate, dr[fi.Ordinal]);
                            break;
                        case "CreatedBySystem":
                            CreatedBySystem = XAssignValue(CreatedBySystem, dr[fi.Ordinal]);
                            break;
                        case "SyncGUID":
                            SyncGUID = XAssignValue(SyncGUID, dr[fi.Ordinal]);
                            break;
                        case "SyncVersionGUID":
                            SyncVersionGUID = XAssignValue(SyncVersionGUID, dr[fi.Ordinal]);
                            break;
                        case "SyncPreviousVersionGUID":
                            SyncPreviousVersionGUID = XAssignValue(SyncPreviousVersionGUID, dr[fi.Ordinal]);
                            break;
                        case "SyncStatus":
                            SyncStatus = XAssignValue(SyncStatus, dr[fi.Ordinal]);
                            break;
                        case "PreviouslyAllocatedID":
                            PreviouslyAllocatedID = XAssignValue(PreviouslyAllocatedID, dr[fi.Ordinal]);
                            break;
                        case "OriginatorDBGUID":
                            OriginatorDBGUID = XAssignValue(OriginatorDBGUID, dr[fi.Ordinal]);
                            break;
                        case "_SKYNET_DatabaseGUID":
                            _SKYNET_DatabaseGUID = XAssignValue(_SKYNET_DatabaseGUID, dr[fi.Ordinal]);
                            break;
                        case "_SKYNET_ClientID":
                            _SKYNET_ClientID = XAssignValue(_SKYNET_ClientID, dr[fi.Ordinal]);
                            break;
                        // Any other column, ID included, is left for the derived class.
                        default:
                            nonXBaseFieldItems.Add(fi);
                            break;
                    }
                }
                // LoadDataSpecific is skipped when every selected column was a base one.
                if (nonXBaseFieldItems.Count > 0)
                {
                    LoadDataSpecific(dr, nonXBaseFieldItems);
                }
                // Precached objects come last because they read ID property values that the loads
                // above have just set.
                LoadPrecachedObjects<T>(flc, stuff);
            }
        }

        #endregion
    }
}
