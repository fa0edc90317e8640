/*
 * Stores classification records in one table as a tree: each row names its parent through
 * ParentID, and rows with ParentID 0 are roots. The LoadDataSpecific and UpdateSpecific overrides
 * map columns to and from the private fields, and UpdateSpecific also rebuilds a pipe-separated
 * ancestor string on every save. Static finders format SQL with Sql.Format and hand it to
 * GetListSQL, which builds one object per row and sorts the list by description. Parent,
 * RootClassification, FullPath and Children read ancestors or descendants from the database on
 * demand. The Insert methods seed read-only or internal root rows and then their children.
 */
using Garrora.Data.DatabaseDataManager;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing;
using System.Runtime.Serialization;
using System.Reflection;

/// <summary>
///	This object represents a Classification e.g. Tasking/Job/Type
/// </summary>
namespace Garrora.Data {
    /// <summary>
    /// Data contract serialization carries only members marked [DataMember], and Description
    /// travels under the name ClassificationDescription. The computed FullPath,
    /// RootClassificationID and ParentClassifications have empty or ignoring setters, so a
    /// deserializer can assign them without changing the object.
    /// </summary>
    [DataContract]
    [Serializable()]
    public class TClassification : TBase, Garrora.Interfaces.IIsSyncable {
        /// <summary>The names of this table's columns, for SQL built from them.</summary>
        public static class TableColumns
        {
            public const string ID = "ID";
            public const string ParentClassifications = "ParentClassifications";
            public const string RemoteHideForCustomer = "RemoteHideForCustomer";
            public const string RemoteHideForEngineer = "RemoteHideForEngineer";
        }

        #region Constructors
        /// <summary>
        /// Passing -1 skips the database read in the main constructor, so the object starts empty.
        /// Add and Update must then be called to store it, which is the order every Insert method
        /// below follows.
        /// </summary>
        public TClassification() : this(-1, eReadOptions.none) { }


        public bool IsSendToAll { get; set; } = true;


        /// <summary>
        /// Locking and history logging are switched off here, before any load. The other two
        /// constructors chain to this one, so both settings hold for every instance. Only a
        /// positive ItemID triggers ReadDatabase; zero or negative IDs leave the fields at their
        /// defaults.
        /// </summary>
        public TClassification(int ItemID, eReadOptions opt)
            : base(ItemID, opt) {
            UseLockingForThisObject = false;
            _keepHistory = false; //Stop logging classifications work histories
            if (ItemID > 0) { ReadDatabase(); }
        }

        /// <summary>
        /// Chaining with -1 means nothing is read before the ID is known. GetID may find an
        /// existing row, or create one through this very object when create is true. ReadDatabase
        /// then reloads the row, so both paths end with the stored values. When GetID returns 0, no
        /// read happens.
        /// </summary>
        public TClassification(int parentID, string description, bool create)
            : this(-1, eReadOptions.Archived) {
            this.ID = GetID(parentID, description, create);
            if (_ID > 0) { ReadDatabase(); }
        }
        #endregion Constructors

        #region Public Static Methods
        /// <summary>
        /// This is an instance method because the create path uses this object as the new row. With
        /// no matching row and create false, it returns 0. With create true, it adds the row, sets
        /// ParentID and Description, saves, and returns the ID the save produced. The same query
        /// text is kept so it can be run again after a key violation.
        /// </summary>
        public int GetID(int parentID, string description, bool create) {
            string query = Sql.Format(@"select ID from {0} where [ParentID] = {1} AND [Description] = '{2}' {!deleted} {!draft}",
                DatabaseTableName, parentID, description);

            // A null result counts as no match, and only that case reaches the create branch.
            int? ret = Sql.ExecuteGetFirstValue(query);
            if (!ret.HasValue) {
                if (create) {
                    try {
                        // Add runs before the properties are set, the same order the Insert
                        // methods use, and Update then stores the values.
                        this.Add(false);

                        this.ParentID = parentID;
                        this.Description = description;

                        this.Update();

                        return this.ID;
                    }
                    catch (Core.Exceptions.GarroraKeyViolation) {
                        ret = Sql.ExecuteGetFirstValue(query);
                        return (!ret.HasValue) ? 0 : ret.Value;
                    }
                }
                return 0;
            }
            return ret.Value;
        }

        /// <summary>
        /// Finds which child of the classification classificationID is attached to one foreign
        /// record. The ClassificationLink row for foreignID and the enum name of foreignTable must
        /// point at a classification whose ParentID equals classificationID. For example, if record
        /// 15 links to classifications 40 and 52 and only 52 has ParentID 9, then GetValue(9,
        /// table, 15) loads 52. A missing value becomes -1 through ??, and any result that is not
        /// positive returns null.
        /// </summary>
        public static TClassification GetValue(int classificationID, eClassificationTableName foreignTable, int foreignID) {
            TClassification value = null;

            int Value =
                Sql.ExecuteGetFirstValue(Sql.Format(@"select ClassificationLink.ClassificationID from ClassificationLink, Classification " +
                                                "where ForeignID = {0} and ForeignTable = '{1}' " +
                                                "and ClassificationLink.ClassificationID = Classification.ID " +
                                                "and Classification.ParentID = {2} ",
                                                    foreignID, foreignTable.ToString(), classificationID)) ?? -1;

            if (Value > 0) {
                value = new TClassification(Value, eReadOptions.Any_USE_WITH_CARE);
            }

            return value;
        }

        /// <summary>
        /// The first element of a list sorted by Description is taken. Rows with equal descriptions
        /// are not ordered against each other, so this code does not fix which duplicate is
        /// returned. The method returns 0 when no root row matches.
        /// </summary>
        public static int GetRootItemByDesc(string desc) {
            List<TClassification> list = GetListSQL(Sql.Format("select * from {0} where {0}.[ParentID]=0 AND [Description]='{1}' {!dad} ", DatabaseTableName, desc));

            //description is not unique, this is only used to pick up readonly defaults
            if (list.Count == 0)
                return 0;

            return list[0].ID;
        }

        /// <summary>
        /// Returns null when no row carries the identifier, unlike the other ID finders here, which
        /// return 0 or -1. The identifier is set by the read-only insert overloads that accept one.
        /// </summary>
        public static int? GetID(string internalIdentifier) {
            return Sql.ExecuteGetFirstValue(Sql.Format("Select ID From {0} Where InternalIdentifier = '{1}'", DatabaseTableName, internalIdentifier));
        }

        /// <summary>
        /// Returns every root row (ParentID 0), whatever tables it is registered for and whether or
        /// not it is internal.
        /// </summary>
        public static List<TClassification> GetRootList() {
            return GetListSQL(Sql.Format("select * from {0} where {0}.[ParentID]=0 {!dad} ", DatabaseTableName));
        }
        public static List<TClassification> GetRootList(eClassificationTableName table) {
            return GetRootList(table, false);
        }
        /// <summary>
        /// Returns the roots registered for one table, joined through the ClassificationTable link
        /// rows on ClassificationID. Unless includeInternal is true, only rows whose Internal
        /// column is NULL or false are kept, which hides the rate roots InsertDefaults creates as
        /// internal. Under SQL join rules, a root with two link rows for the same table name
        /// appears twice.
        /// </summary>
        public static List<TClassification> GetRootList(eClassificationTableName table, bool includeInternal) {
            string sql = "select {0}.* from {0} INNER JOIN {1} ON {1}.[ClassificationID]={0}.[ID] ";

            sql += "where {0}.[ParentID]=0 AND {1}.[TableName]='{2}' ";
            if (!includeInternal) {
                sql += "AND ({0}.[Internal] IS NULL OR {0}.[Internal]={false}) ";
            }

            // The {!dad} token is formatted once for this class's table and once for the link
            // table, and both results are appended after the main text has been formatted.
            var dadPrefix = Sql.Format("{!dad}", true, DatabaseTableName);
            var dadPrefix2 = Sql.Format("{!dad}", true, TClassificationTable.DatabaseTableName);

            // The join needs {0} to resolve to this class's table, {1} to the link table and {2}
            // to the enum name. Keep that mapping if this argument list is edited.
            sql = Sql.Format(sql, true, DatabaseTableName, DatabaseTableName, TClassificationTable.DatabaseTableName, table.ToString());

            sql = sql + " " + dadPrefix + " " + dadPrefix2;

            return GetListSQL(sql);
        }


        /// <summary>
        /// Returns -1 when no root row has the description. With more than one match, the first
        /// value returned by the query is used.
        /// </summary>
        public static int GetRootLevelDescriptionID(string rootLevelDescription) {
            var test = Sql.ExecuteGetFirstValue(Sql.Format("select id from {0} where description='{1}' and parentID=0 {!dad} {!draft}",
            DatabaseTableName,
            rootLevelDescription));

            if (test.HasValue) { return test.Value; }

            return -1;
        }

        /// <summary>
        /// This function will return a list of child classification objects from a chosen parent description
        /// </summary>
        public static List<TClassification> GetChildList(string parentDescription) {
            // GetListSQL returns the children sorted by Description. If any child has a positive
            // Order, the list is re-sorted by Order. For example, B (Order 2), A (Order 0) and C
            // (Order 1) come back as A, B, C, and the re-sort gives A, C, B. When every Order is 0
            // or below, alphabetical order is kept. An unknown parent description gives ID -1,
            // which the next query matches against ParentID.
            var result = GetChildList(GetRootLevelDescriptionID(parentDescription));
            if (result.Exists(o => o.Order > 0)) {
                result.Sort((a, b) => a.Order.CompareTo(b.Order));
            }
            return result;
        }
        /// <summary>
        /// This function will return a list of child classification objects from a chosen parent id
        /// </summary>
        /// <param name="parentID">TClassification.ID</param>
        /// <returns>List of TClassification</returns>
        public static List<TClassification> GetChildList(int parentID) {
            // Returns direct children only. The Children property collects every level below.
            return GetListSQL(Sql.Format("select * from {0} where [ParentID]={1} {!dad} {!draft}", DatabaseTableName, parentID));
        }
        public static List<TClassification> GetList() {
            // The clause where 1=1 lets the appended tokens follow a WHERE clause, just as they
            // follow real conditions in the other queries.
            return GetListSQL(Sql.Format("select * from {0} where 1=1 {!dad} {!draft}", DatabaseTableName));
        }
        public static List<TClassification> GetDefaultList(eClassificationTableName table) {
            return GetDefaultList(table.ToString());
        }
        public static List<TClassification> GetDefaultList(string table) {
            return GetDefaultList(table, true);
        }
        /// <summary>
        /// Lists the classifications linked to a table. When requireShowByDefault is true, only
        /// link rows with ShowByDefault set are kept; the two-argument overload passes true. The
        /// {!dad} and {!draft} tokens for both tables are formatted first, appended, and then the
        /// whole text is formatted.
        /// </summary>
        public static List<TClassification> GetDefaultList(string table, bool requireShowByDefault) {
            string sql = @"select {0}.* from {0} INNER JOIN {1} ON ({1}.ClassificationID={0}.ID) ";
            if (requireShowByDefault)
                sql += "where {1}.[ShowByDefault]={true} ";
            sql += @"AND {1}.[TableName]= '{2}' ";

            string dadPrefix = Sql.Format("{!dad} {!draft}", true, DatabaseTableName);
            string dadPrefix2 = Sql.Format("{!dad} {!draft}", true, "ClassificationTable");

            sql = sql + dadPrefix + " " + dadPrefix2 + " ";

            // The SQL needs {0} to be this class's table, {1} the ClassificationTable link table
            // and {2} the table name.
            sql = Sql.Format(sql,
                                true,
                                DatabaseTableName, DatabaseTableName,
                                "ClassificationTable", table);
            return GetListSQL(sql);
        }
        public static List<TClassification> GetAllInUse(eClassificationTableName table) {
            return GetAllInUse(table.ToString());
        }
        /// <summary>
        /// Returns every classification registered for the table at any depth, whatever its
        /// ShowByDefault or Internal flags. Here {1} must be the table name and {2} the link table.
        /// That is why the last two arguments come in the opposite order to GetDefaultList.
        /// </summary>
        public static List<TClassification> GetAllInUse(string table) {
            string sql = @"SELECT {0}.* FROM {0} INNER JOIN {2} ";
            sql += @"ON ({2}.[ClassificationID] = {0}.[ID]) ";
            sql += @"WHERE {2}.[TableName] = '{1}' ";

            string dadPrefix = Sql.Format("{!dad} {!draft}", true, DatabaseTableName);
            string dadPrefix2 = Sql.Format("{!dad} {!draft}", true, "ClassificationTable");

            sql = sql + dadPrefix + " " + dadPrefix2 + " ";

            sql = Sql.Format(sql,
                             true,
                             DatabaseTableName, DatabaseTableName,
                             table, "ClassificationTable");
            return GetListSQL(sql);
        }
        /// <summary>
        /// The shared loader behind every list query in this class. It opens a reader through
        /// GetListStart and builds one object per row with LoadData. GetListEnd runs in finally, so
        /// the reader is released even when a row fails to load. An absent reader gives an empty
        /// list. A recordLimit of -1 means no cap; a positive n would stop after n rows.
        /// </summary>
        public static List<TClassification> GetListSQL(string sqlText) {
            TClassification dataObject = new TClassification();
            List<TClassification> ret = new List<TClassification>();
            TSuperBase.DbContainer sc = null;
            const int recordLimit = -1;

            try {
                sc = GetListStart(sqlText, null, null, false);
                if (sc.dataReader == null) {
                    return ret;
                }

                int items = 0;
                while (sc.dataReader.Read()) {
                    items++;
                    // A new instance is needed for each row because the list holds references.
                    // Reusing one object would fill the list with copies of the last row read.
                    dataObject = new TClassification();
                    dataObject.LoadData(sc.dataReader, false);
                    ret.Add(dataObject);

                    if (recordLimit >= 0 && items >= recordLimit) {
                        break;
                    }
                }

                // Sorting here overrides any ORDER BY in sqlText. string.CompareTo compares using
                // the current culture, so the order can differ between locales. Description turns
                // null into "", so this comparison does not throw on rows with no description.
                ret.Sort((a, b) => a.Description.CompareTo(b.Description));
            }
            finally {
                GetListEnd(sc, null);
            }
            return ret;
        }
        #endregion Public Static Methods

        #region Protected Methods
        /// <summary>
        /// Deletion archives the row instead of removing it.
        /// </summary>
        protected override eDeleteMethod DeleteMethod() { return eDeleteMethod.Archive; }
        /// <summary>
        /// Builds the column list for DoUpdate and writes back the ID and version it returns.
        /// Nothing is saved unless SomethingChanged or isDraft is true; otherwise the object keeps
        /// its ID and version unchanged.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID) {

            ArrayList dbColumnsList = new ArrayList();
            // Copied into a local variable because DoUpdate takes it by ref. The value DoUpdate
            // leaves there becomes the new VersionNumber.
            int currentVersionNumber = VersionNumber;

            // If nothing has changed and nothing is being changed, then return
            if (SomethingChanged | isDraft) {

                // Append || to the value
                _ParentClassifications = "|" + _ID.ToString() + "|";

                // Has it a parent
                if (Parent != null) {

                    // Iterate through the parent objects
                    TClassification item = Parent;

                    // Need to iterate
                    bool iterate = true;
                    // Walks up from the parent, appending each ancestor's ID, and stops once the
                    // next parent's ID is not positive. Example: saving 42, whose parent is 7,
                    // whose parent is the root 3, gives "|42|7|3|". Each step reads a parent from
                    // the database through Parent. The ParentID chain must end at a root for this
                    // loop to finish.
                    while (iterate) {

                        // Reset
                        iterate = false;

                        // Add this a parent value
                        _ParentClassifications = _ParentClassifications + item.ID.ToString() + "|";

                        // And again
                        if (item.Parent.ID > 0) {
                            iterate = true;
                            item = item.Parent;
                        }
                    }
                }

                //copy the data to the DBColumns
                dbColumnsList.Add(new columnInfo("Description", Description));
                // ParentID is saved as it is held, and 0 marks a root, the value every root-level
                // query in this class filters on.
                dbColumnsList.Add(new columnInfo("ParentID", ParentID));
                dbColumnsList.Add(new columnInfo("ClassificationType",
                                                 ClassificationType.ToString()));
                // Free-value settings are stored only for Free and FreeMulti. Other types write
                // null to both columns, so free settings left on those types are not kept.
                if (ClassificationType == eClassificationType.Free || ClassificationType == eClassificationType.FreeMulti) {
                    dbColumnsList.Add(new columnInfo("FreeType",
                                                     FreeType.ToString()));
                    dbColumnsList.Add(new columnInfo("FreeNumericFormat",
                                                     FreeNumericFormat.ToString()));
                }
                else {
                    dbColumnsList.Add(new columnInfo("FreeType", null));
                    dbColumnsList.Add(new columnInfo("FreeNumericFormat", null));
                }
                dbColumnsList.Add(new columnInfo("AllowUserValues",
                                                 AllowUserValues));
                dbColumnsList.Add(new columnInfo("Internal",
                                                 Internal));
                dbColumnsList.Add(new columnInfo("ParentClassifications",
                                                 _ParentClassifications));
                dbColumnsList.Add(new columnInfo("ReadOnly",
                                                 ReadOnly));
                dbColumnsList.Add(new columnInfo("DefaultValue",
                                                 DefaultValue));
                dbColumnsList.Add(new columnInfo("Colour",
                                                 _DisplayColour));
                dbColumnsList.Add(new columnInfo("RemoteHideForEngineer",
                                                 RemoteHideForEngineer));
                dbColumnsList.Add(new columnInfo("RemoteHideForCustomer",
                                                 RemoteHideForCustomer));
                dbColumnsList.Add(new columnInfo("Order",
                                                 Order));
                dbColumnsList.Add(new columnInfo("InternalIdentifier",
                                                 _InternalIdentifier));

                // Do update
                ID = (DoUpdate(dbColumnsList, ref currentVersionNumber, isDraft));

                // Update version number with new value
                VersionNumber = currentVersionNumber;
            }
        }
        /// <summary>
        /// Copies one reader row into the fields, passing each field's current value to AssignValue
        /// along with the column value. Enum columns are stored as text and mapped by exact,
        /// case-sensitive switches. A missing column makes the reader's name indexer throw
        /// IndexOutOfRangeException, which is reported through MissingColumnError. Fields before
        /// that column keep their newly read values, and later fields keep their old ones.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr) {
            try {
                _DisplayColour = AssignValue(_DisplayColour, dr["Colour"]);
                _Description = AssignValue(_Description, dr["Description"]);
                _ParentID = AssignValue(_ParentID, dr["ParentID"]);
                _AllowUserValues = AssignValue(_AllowUserValues, dr["AllowUserValues"]);
                _Internal = AssignValue(_Internal, dr["Internal"]);
                _ParentClassifications = AssignValue(_ParentClassifications, dr["ParentClassifications"]);
                _RemoteHideForCustomer = AssignValue(_RemoteHideForCustomer, dr["RemoteHideForCustomer"]);
                _RemoteHideForEngineer = AssignValue(_RemoteHideForEngineer, dr["RemoteHideForEngineer"]);

                string _classType = "";
                _classType = AssignValue(_classType, dr["ClassificationType"]);
                // The text comes from ClassificationType.ToString() in UpdateSpecific. Any value
                // other than Single, Free or FreeMulti loads as Multi. That includes "Multi"
                // itself and the "NA" written for items created by InsertDefaultItem.
                switch (_classType) {
                    case "Single":
                        _ClassificationType = eClassificationType.Single;
                        break;
                    case "Free":
                        _ClassificationType = eClassificationType.Free;
                        break;
                    case "FreeMulti":
                        _ClassificationType = eClassificationType.FreeMulti;
                        break;
                    default:
                        _ClassificationType = eClassificationType.Multi;
                        break;
                }

                // Text is set before the switch and is also the switch's fallback, so unmatched or
                // empty text loads as Text.
                _FreeType = eClassificationFreeType.Text;
                string _freeType = "";
                _freeType = AssignValue(_classType, dr["FreeType"]);
                switch (_freeType) {
                    case ("DateTime"):
                        _FreeType = eClassificationFreeType.DateTime;
                        break;
                    case ("Number"):
                        _FreeType = eClassificationFreeType.Number;
                        break;
                    case ("YesNo"):
                        _FreeType = eClassificationFreeType.YesNo;
                        break;
                    case ("MemoText"):
                        _FreeType = eClassificationFreeType.MemoText;
                        break;
                    default:
                        _FreeType = eClassificationFreeType.Text;
                        break;
                }

                // WholeNumber is both an explicit case and the fallback, so any unrecognised
                // format loads as WholeNumber.
                _FreeNumericFormat = eClassificationFreeNumberFormat.WholeNumber;
                string _freeNumberFormat = "";
                _freeNumberFormat = AssignValue(_classType, dr["FreeNumericFormat"]);
                switch (_freeNumberFormat) {
                    case "Decimal":
                        _FreeNumericFormat = eClassificationFreeNumberFormat.Decimal;
                        break;
                    case "Currency":
                        _FreeNumericFormat = eClassificationFreeNumberFormat.Currency;
                        break;
                    case "WholeNumber":
                        _FreeNumericFormat = eClassificationFreeNumberFormat.WholeNumber;
                        break;
                    default:
                        _FreeNumericFormat = eClassificationFreeNumberFormat.WholeNumber;
                        break;
                }


                _ReadOnly = AssignValue(_ReadOnly, dr["ReadOnly"]);
                _DefaultValue = AssignValue(_DefaultValue, dr["DefaultValue"]);

                // Order is the sort key GetChildList(string) applies when any sibling has a
                // positive value.
                _Order = AssignValue(_Order, dr["Order"]);

                _InternalIdentifier = AssignValue(_InternalIdentifier, dr["InternalIdentifier"]);
            }
            catch (IndexOutOfRangeException IndEx) {
                // Reports the table name and the exception's message instead of letting the
                // exception propagate from the load.
                MissingColumnError(DatabaseTableName, IndEx.Message);
            }
        }
        #endregion Protected Methods

        #region Public Static Methods
        // Functions to allow internal codes to be built during install
        public static int InsertDefaultItem(string name, int parentID) {
            // Creates a child with type NA and no user values, the shape InsertDefaults uses for
            // every item under a root.
            return InsertDefaultItem(name, parentID, eClassificationType.NA, false);
        }
        /// <summary>
        /// Each call adds a row: Add first, then the properties, then Update, and it returns the
        /// stored ID. No lookup is done first; GetID with create true is the lookup-first path in
        /// this class. If the save fails, the exception reaches the caller.
        /// </summary>
        public static int InsertDefaultItem(string name, int parentID, eClassificationType type, bool allowUserValues) {
            TClassification dataObject = new TClassification();
            dataObject.Add();

            dataObject.ClassificationType = type;
            dataObject.AllowUserValues = allowUserValues;

            dataObject.Description = name;
            dataObject.ParentID = parentID;

            dataObject.Update();
            return dataObject.ID;
        }
        public static int InsertReadOnlyDefaultItem(string name, int parentID) {
            // Same steps as InsertDefaultItem plus ReadOnly = true. InsertDefaults uses this for
            // the root of each group.
            return InsertReadOnlyDefaultItem(name, parentID, eClassificationType.NA, false);
        }
        public static int InsertReadOnlyDefaultItem(string name, int parentID,
                                                    eClassificationType type, bool allowUserValues) {
            // The steps follow the same order as InsertDefaultItem, with ReadOnly set before the
            // save.
            TClassification dataObject = new TClassification();
            dataObject.Add();

            dataObject.ClassificationType = type;
            dataObject.AllowUserValues = allowUserValues;

            dataObject.Description = name;
            dataObject.ParentID = parentID;

            dataObject.ReadOnly = true;

            dataObject.Update();
            return dataObject.ID;
        }
        public static int InsertReadOnlyDefaultItem(string name, int parentID,
                                                    eClassificationType type, bool allowUserValues,
                                                    string internalIdetifier) {
            // Also stores an internal identifier, which GetID(string) can look up later without
            // matching on the description.
            TClassification dataObject = new TClassification();
            dataObject.Add();

            dataObject.ClassificationType = type;
            dataObject.AllowUserValues = allowUserValues;

            dataObject.Description = name;
            dataObject.ParentID = parentID;

            dataObject.ReadOnly = true;
            dataObject.InternalIdentifier = internalIdetifier;

            dataObject.Update();
            return dataObject.ID;
        }
        public static int InsertReadOnlyDefaultItem(string name, int parentID,
                                            eClassificationType type, bool allowUserValues,
                                            string internalIdetifier, eClassificationFreeType freeType) {
            // Also sets FreeType, which decides the value type GetTypeFromFreeType reports for
            // this classification.
            TClassification dataObject = new TClassification();
            dataObject.Add();

            dataObject.ClassificationType = type;
            dataObject.AllowUserValues = allowUserValues;

            dataObject.Description = name;
            dataObject.ParentID = parentID;
            dataObject.FreeType = freeType;

            dataObject.ReadOnly = true;
            dataObject.InternalIdentifier = internalIdetifier;

            dataObject.Update();
            return dataObject.ID;
        }
        public static int InsertInternalDefaultItem(string name, int parentID) {
            // Creates an internal child with type NA and no user values.
            return InsertInternalDefaultItem(name, parentID, eClassificationType.NA, false);
        }
        public static int InsertInternalDefaultItem(string name, int parentID,
                                                    eClassificationType type, bool allowUserValues) {
            // Internal = true keeps the row out of GetRootList(table) unless includeInternal is
            // passed.
            TClassification dataObject = new TClassification();
            dataObject.Add();

            dataObject.ClassificationType = type;
            dataObject.AllowUserValues = allowUserValues;

            dataObject.Description = name;
            dataObject.ParentID = parentID;

            dataObject.Internal = true;

            dataObject.Update();
            return dataObject.ID;
        }
        /// <summary>
        /// Each insert has its own empty catch, so a failure is dropped and the next insert still
        /// runs.
        /// </summary>
        public static void InsertBUGDefaults() {
            // Create the BUG Type classifications
            try { InsertReadOnlyDefaultItem("Bug Type", 0, eClassificationType.Single, false); } catch { }

            // Create the bug status classifications
            try { InsertReadOnlyDefaultItem("Bug Status", 0, eClassificationType.Single, false); } catch { }

            // Create the bug application classification
            try { InsertReadOnlyDefaultItem("Bug Application", 0, eClassificationType.Single, false); } catch { }
        }
        /// <summary>
        /// Same per-insert catch as InsertBUGDefaults, for two single-choice roots.
        /// </summary>
        public static void InsertQualificationDefaults() {
            // Create the regulation classifications
            try { InsertReadOnlyDefaultItem("Regulation Title", 0, eClassificationType.Single, false); } catch { }

            try { InsertReadOnlyDefaultItem("Regulation Description", 0, eClassificationType.Single, false); } catch { }
        }
        /// <summary>
        /// Creates free-value roots with fixed internal identifiers, so other code can find them
        /// with GetID(string) instead of by description. Failures are dropped one insert at a time.
        /// </summary>
        public static void InsertELLATRACertificationDefaults() {
            try {
                InsertReadOnlyDefaultItem("ELLATRA Enrolment Number", 0,
                                         eClassificationType.Free, false,
                                         "ELLATRA_ENROLMENT_NUMBER");
            }
            catch {
            }
            try {
                InsertReadOnlyDefaultItem("ELLATRA Registration Number", 0,
                                         eClassificationType.Free, false,
                                         "ELLATRA_REGISTRATION_NUMBER");
            }
            catch {
            }
            try {
                InsertReadOnlyDefaultItem("ELLATRA Branch Number", 0,
                                         eClassificationType.Free, false,
                                         "ELLATRA_BRANCH_NUMBER");
            }
            catch {
            }
        }
        /// <summary>
        /// Creates free-value roots with the YesNo free type, so GetTypeFromFreeType reports bool
        /// for them. Each has its own identifier and its own empty catch.
        /// </summary>
        public static void InsertELLATRACertificationCustomerTypes() {
            try {
                InsertReadOnlyDefaultItem("Designer", 0,
                                         eClassificationType.Free, false,
                                         "CUSTOMERTYPE_DESIGNER", eClassificationFreeType.YesNo);
            }
            catch {
            }
            try {
                InsertReadOnlyDefaultItem("Installer", 0,
                                         eClassificationType.Free, false,
                                         "CUSTOMERTYPE_INSTALLER", eClassificationFreeType.YesNo);
            }
            catch {
            }
            try {
                InsertReadOnlyDefaultItem("Subcontractor", 0,
                                         eClassificationType.Free, false,
                                         "CUSTOMERTYPE_SUBCONTRACTOR", eClassificationFreeType.YesNo);
            }
            catch {
            }
        }

        /// <summary>
        /// Seeds the standard groups. Each group is one read-only root with ParentID 0, followed by
        /// children inserted with that root's ID as parent. The essentialsOnly flag skips every
        /// block guarded by !essentialsOnly and keeps the rest. No call here catches, so an
        /// exception from any insert ends the method at that point. Every call overwrites itemID,
        /// so it only ever holds the last child's ID.
        /// </summary>
        public static void InsertDefaults(bool essentialsOnly) {
            int readOnlyID, itemID;

            // Create the Job Statuses
            if (!essentialsOnly) {
                readOnlyID = InsertReadOnlyDefaultItem("Job Status", 0,
                                              eClassificationType.Single, false);

                // Children are inserted in the order listed, but list queries return them sorted
                // by Description. Their Order stays 0, so GetChildList(string) keeps alphabetical
                // order.
                itemID = InsertDefaultItem("Assigned", readOnlyID);
                itemID = InsertDefaultItem("Awaiting Customer", readOnlyID);
                itemID = InsertDefaultItem("Awaiting Parts", readOnlyID);
                itemID = InsertDefaultItem("Cancelled", readOnlyID);
                itemID = InsertDefaultItem("Complete", readOnlyID);
                itemID = InsertDefaultItem("Further Works Required", readOnlyID);
                itemID = InsertDefaultItem("In Progress", readOnlyID);
                itemID = InsertDefaultItem("On Hold", readOnlyID);
                itemID = InsertDefaultItem("Unassigned", readOnlyID);
            }

            // Job Equipment Category values
            readOnlyID = InsertReadOnlyDefaultItem("Equipment Category", 0,
                                                      eClassificationType.Single, false);

            // Equipment Category is seeded in both modes.
            itemID = InsertDefaultItem("Air Conditioning", readOnlyID);
            itemID = InsertDefaultItem("Electrical", readOnlyID);
            itemID = InsertDefaultItem("Gas", readOnlyID);
            itemID = InsertDefaultItem("Indoor", readOnlyID);
            itemID = InsertDefaultItem("Mechanical", readOnlyID);
            itemID = InsertDefaultItem("Outdoor", readOnlyID);

            // Refrigerants
            readOnlyID = InsertReadOnlyDefaultItem("Refrigerant", 0,
                                          eClassificationType.Single, false);

            // These descriptions are stored exactly as written and are matched later only by exact
            // text.
            itemID = InsertDefaultItem("R-117", readOnlyID);
            itemID = InsertDefaultItem("R-12", readOnlyID);
            itemID = InsertDefaultItem("R-125", readOnlyID);
            itemID = InsertDefaultItem("R-13", readOnlyID);
            itemID = InsertDefaultItem("R-134a", readOnlyID);
            itemID = InsertDefaultItem("R-22", readOnlyID);
            itemID = InsertDefaultItem("R-401A", readOnlyID);
            itemID = InsertDefaultItem("R-404A", readOnlyID);
            itemID = InsertDefaultItem("R-406A", readOnlyID);
            itemID = InsertDefaultItem("R-407A", readOnlyID);
            itemID = InsertDefaultItem("R-407C", readOnlyID);
            itemID = InsertDefaultItem("R-408A", readOnlyID);
            itemID = InsertDefaultItem("R-409A", readOnlyID);
            itemID = InsertDefaultItem("R-410A", readOnlyID);
            itemID = InsertDefaultItem("R-502", readOnlyID);
            itemID = InsertDefaultItem("R-744", readOnlyID);

            // Tool Record Action type
            readOnlyID = InsertReadOnlyDefaultItem("Tool Record Action Type", 0,
                                          eClassificationType.Single, false);

            // Tool Record Action Type is seeded in both modes.
            itemID = InsertDefaultItem("Calibration", readOnlyID);
            itemID = InsertDefaultItem("Maintenance", readOnlyID);
            itemID = InsertDefaultItem("Repair", readOnlyID);

            // Staff Record Types
            readOnlyID = InsertReadOnlyDefaultItem("Staff Record Type", 0,
                                          eClassificationType.Single, true);

            // The Staff Record Type root above is created with allowUserValues true, unlike most
            // roots here. Its children still get false from InsertDefaultItem.
            itemID = InsertDefaultItem("Disciplinary", readOnlyID);
            itemID = InsertDefaultItem("General", readOnlyID);
            itemID = InsertDefaultItem("Lateness", readOnlyID);
            itemID = InsertDefaultItem("Other", readOnlyID);
            itemID = InsertDefaultItem("Sick", readOnlyID);


            // Vehicle record action types
            readOnlyID = InsertReadOnlyDefaultItem("Vehicle record action type", 0,
                                          eClassificationType.Single, false);

            // Vehicle record action type is seeded in both modes.
            itemID = InsertDefaultItem("Insurance", readOnlyID);
            itemID = InsertDefaultItem("MOT", readOnlyID);
            itemID = InsertDefaultItem("Service", readOnlyID);
            itemID = InsertDefaultItem("Tax", readOnlyID);
            itemID = InsertDefaultItem("Tyre Maintainence", readOnlyID);


            // F GAS Action types
            readOnlyID = InsertReadOnlyDefaultItem("F-Gas Action Type", 0,
                                          eClassificationType.Single, false);

            // F-Gas Action Type is seeded in both modes.
            itemID = InsertDefaultItem("Follow up Action", readOnlyID);
            itemID = InsertDefaultItem("Leak Test", readOnlyID);
            itemID = InsertDefaultItem("Refrigerant Addition", readOnlyID);
            itemID = InsertDefaultItem("Refrigerant Removal", readOnlyID);
            itemID = InsertDefaultItem("Testing of Leak Detection System", readOnlyID);


            // Pressure types
            readOnlyID = InsertReadOnlyDefaultItem("Pressure Type", 0,
                                          eClassificationType.Single, false);

            // Pressure Type is seeded in both modes.
            itemID = InsertDefaultItem("Pascal (Pa)", readOnlyID);
            itemID = InsertDefaultItem("Bar (bar)", readOnlyID);
            itemID = InsertDefaultItem("Atmosphere (atm)", readOnlyID);
            itemID = InsertDefaultItem("Torr (Torr)", readOnlyID);
            itemID = InsertDefaultItem("Psi", readOnlyID);

            if (!essentialsOnly) {
                // Job Category values
                readOnlyID = InsertReadOnlyDefaultItem("Job Category", 0,
                                                       eClassificationType.Single, false);

                // Job Category is seeded only when essentialsOnly is false.
                itemID = InsertDefaultItem("Call Out", readOnlyID);
                itemID = InsertDefaultItem("Contract", readOnlyID);
                itemID = InsertDefaultItem("Emergency", readOnlyID);
                itemID = InsertDefaultItem("Installation", readOnlyID);
                itemID = InsertDefaultItem("Parts Supply", readOnlyID);
                itemID = InsertDefaultItem("Quoted Works", readOnlyID);
                itemID = InsertDefaultItem("Routine Maintenance", readOnlyID);
            }

            if (!essentialsOnly) {
                // PurchaseOrder Category values
                readOnlyID = InsertReadOnlyDefaultItem("PO Category", 0,
                                                       eClassificationType.Single, false);

                itemID = InsertDefaultItem("Consumables", readOnlyID);
                itemID = InsertDefaultItem("Hardware", readOnlyID);
                itemID = InsertDefaultItem("Job Materials", readOnlyID);
                itemID = InsertDefaultItem("Labour", readOnlyID);
                itemID = InsertDefaultItem("Miscellaneous", readOnlyID);
                // Descriptions such as "Parts Supply" repeat across groups. Each copy is a
                // separate row, distinguished by its ParentID.
                itemID = InsertDefaultItem("Parts Supply", readOnlyID);
                itemID = InsertDefaultItem("Stock", readOnlyID);
                itemID = InsertDefaultItem("Subcontractor", readOnlyID);
            }

            // Purchase Invoice Category values
            readOnlyID = InsertReadOnlyDefaultItem("PI Category", 0,
                                                   eClassificationType.Single, false);

            // PI Category is seeded in both modes, while PO Category above is seeded only in full
            // mode.
            itemID = InsertDefaultItem("Consumables", readOnlyID);
            itemID = InsertDefaultItem("Hardware", readOnlyID);
            itemID = InsertDefaultItem("Job Materials", readOnlyID);
            itemID = InsertDefaultItem("Labour", readOnlyID);
            itemID = InsertDefaultItem("Miscellaneous", readOnlyID);
            itemID = InsertDefaultItem("Parts Supply", readOnlyID);
            itemID = InsertDefaultItem("Stock", readOnlyID);
            itemID = InsertDefaultItem("Subcontractor", readOnlyID);

            if (!essentialsOnly) {
                // Job Fault Code values
                readOnlyID = InsertReadOnlyDefaultItem("Job Fault Code", 0,
                                              eClassificationType.Single, false);

                // Job Fault Code is seeded only when essentialsOnly is false.
                itemID = InsertDefaultItem("Company Fault", readOnlyID);
                itemID = InsertDefaultItem("Contract", readOnlyID);
                itemID = InsertDefaultItem("Emergency", readOnlyID);
                itemID = InsertDefaultItem("Installation", readOnlyID);
                itemID = InsertDefaultItem("Parts Supply", readOnlyID);
                itemID = InsertDefaultItem("Quoted Works", readOnlyID);
                itemID = InsertDefaultItem("Routine Maintenance", readOnlyID);
            }

            if (!essentialsOnly) {
                // Sales Order Category values
                readOnlyID = InsertReadOnlyDefaultItem("Sales Order Category", 0,
                                              eClassificationType.Single, false);

                // Sales Order Category is seeded only when essentialsOnly is false.
                itemID = InsertDefaultItem("Call Out", readOnlyID);
                itemID = InsertDefaultItem("Contract", readOnlyID);
                itemID = InsertDefaultItem("Emergency", readOnlyID);
                itemID = InsertDefaultItem("Installation", readOnlyID);
                itemID = InsertDefaultItem("Labour", readOnlyID);
                itemID = InsertDefaultItem("Miscellaneous", readOnlyID);
                itemID = InsertDefaultItem("Parts Supply", readOnlyID);
                itemID = InsertDefaultItem("Quoted Works", readOnlyID);
                itemID = InsertDefaultItem("Routine Maintenance", readOnlyID);
            }

            if (!essentialsOnly) {
                // Invoice Category values
                readOnlyID = InsertReadOnlyDefaultItem("Invoice Category", 0,
                                                       eClassificationType.Single, false);

                // Invoice Category is seeded only when essentialsOnly is false.
                itemID = InsertDefaultItem("Callout", readOnlyID);
                itemID = InsertDefaultItem("Contract", readOnlyID);
                itemID = InsertDefaultItem("Hardware", readOnlyID);
                itemID = InsertDefaultItem("Labour", readOnlyID);
                itemID = InsertDefaultItem("Maintenance", readOnlyID);
                itemID = InsertDefaultItem("Miscellaneous", readOnlyID);
                itemID = InsertDefaultItem("Part Invoice", readOnlyID);
                itemID = InsertDefaultItem("Parts Supply", readOnlyID);
                itemID = InsertDefaultItem("Quoted Works", readOnlyID);
            }

            if (!essentialsOnly) {
                // Quote Category values
                readOnlyID = InsertReadOnlyDefaultItem("Quote Category", 0,
                                                       eClassificationType.Single, false);

                // Quote Category is seeded only when essentialsOnly is false.
                itemID = InsertDefaultItem("Contract", readOnlyID);
                itemID = InsertDefaultItem("Follow Up Works", readOnlyID);
                itemID = InsertDefaultItem("Install", readOnlyID);
                itemID = InsertDefaultItem("Parts Supply", readOnlyID);
                itemID = InsertDefaultItem("Repairs", readOnlyID);
                itemID = InsertDefaultItem("Routine Maintenance", readOnlyID);
                itemID = InsertDefaultItem("Warranty", readOnlyID);
            }

            if (!essentialsOnly) {
                // Quote Status Values
                readOnlyID = InsertReadOnlyDefaultItem("Quote Status", 0,
                                                       eClassificationType.Single, false);

                // Quote Status is seeded only when essentialsOnly is false. Unlike the other
                // children here, its items are not listed alphabetically, but lists still return
                // them sorted by description.
                itemID = InsertDefaultItem("Awaiting Information", readOnlyID);
                itemID = InsertDefaultItem("Budget", readOnlyID);
                itemID = InsertDefaultItem("Complete", readOnlyID);
                itemID = InsertDefaultItem("In Production", readOnlyID);
                itemID = InsertDefaultItem("Not Proceeding", readOnlyID);
                itemID = InsertDefaultItem("Pending", readOnlyID);
                itemID = InsertDefaultItem("Preparing Quotation", readOnlyID);
                itemID = InsertDefaultItem("Quotation Submitted", readOnlyID);
                itemID = InsertDefaultItem("Accepted", readOnlyID);
                itemID = InsertDefaultItem("Rejected", readOnlyID);
            }

            //contract type values
            var conTypeReadOnlyID = InsertReadOnlyDefaultItem("Contract Type", 0,
                                          eClassificationType.Single, true);
            // Both contract roots are created with allowUserValues true before any of their
            // children. Each child call must therefore name the matching root variable.
            var conLevelReadOnlyID = InsertReadOnlyDefaultItem("Contract Level", 0,
                                          eClassificationType.Single, true);


            // These children belong to Contract Type.
            itemID = InsertDefaultItem("Parts Only", conTypeReadOnlyID);
            itemID = InsertDefaultItem("PPM", conTypeReadOnlyID);
            itemID = InsertDefaultItem("Service Contract", conTypeReadOnlyID);

            // These children belong to Contract Level.
            itemID = InsertDefaultItem("Gold", conLevelReadOnlyID);
            itemID = InsertDefaultItem("Silver", conLevelReadOnlyID);
            itemID = InsertDefaultItem("Bronze", conLevelReadOnlyID);


            // The rate roots are internal rather than read-only, so table-based root lists hide
            // them unless internal rows are asked for. Any lookup by description must match their
            // long fixed descriptions exactly.
            var workRateInternalID = InsertInternalDefaultItem("Work Rate Classification 1e895787-77aa-4009-a388-2b898c57519f", 0,
                                                       eClassificationType.Single, false);

            itemID = InsertDefaultItem("Normal Rate", workRateInternalID);
            itemID = InsertDefaultItem("Overtime Rate 1", workRateInternalID);
            itemID = InsertDefaultItem("Overtime Rate 2", workRateInternalID);
            itemID = InsertDefaultItem("Overtime Rate 3", workRateInternalID);

            var travelRateInternalID = InsertInternalDefaultItem("Travel Rate Classification d283c01a-1620-44c4-a43e-7768e7a49c57", 0,
                                                       eClassificationType.Single, false);

            // Travel rate children hang under the internal root created just above.
            itemID = InsertDefaultItem("Travel Rate", travelRateInternalID);
            itemID = InsertDefaultItem("Travel Rate (Out of hours)", travelRateInternalID);

            var mileageRateInternalID = InsertInternalDefaultItem("Mileage Rate Classification 031f2cea-bfab-4500-b1e9-ae006ccc9410", 0,
                                                       eClassificationType.Single, false);

            // Mileage rate children hang under their own internal root.
            itemID = InsertDefaultItem("Mileage Rate", mileageRateInternalID);
            itemID = InsertDefaultItem("Mileage Rate (Out of hours)", mileageRateInternalID);

            var calloutRateInternalID = InsertInternalDefaultItem("Callout Classification 5155deef-ce22-48a6-9872-30637da3b690", 0,
                                                       eClassificationType.Single, false);

            // The callout root gets a single child.
            itemID = InsertDefaultItem("Callout Rate", calloutRateInternalID);

            if (!essentialsOnly) {
                // Task Status
                readOnlyID = InsertReadOnlyDefaultItem("Task Status", 0,
                                                       eClassificationType.Single, false);

                // Task Status is seeded only when essentialsOnly is false.
                itemID = InsertDefaultItem("Cancelled", readOnlyID);
                itemID = InsertDefaultItem("Completed", readOnlyID);
                itemID = InsertDefaultItem("Deferred", readOnlyID);
                itemID = InsertDefaultItem("In Progress", readOnlyID);
                itemID = InsertDefaultItem("Not Started", readOnlyID);
                itemID = InsertDefaultItem("On Hold", readOnlyID);
            }

            if (!essentialsOnly) {
                // Task Priority values
                readOnlyID = InsertReadOnlyDefaultItem("Task Priority", 0,
                                                       eClassificationType.Single, false);

                // Task Priority is seeded only when essentialsOnly is false.
                itemID = InsertDefaultItem("Low", readOnlyID);
                itemID = InsertDefaultItem("Medium", readOnlyID);
                itemID = InsertDefaultItem("High", readOnlyID);
            }


            if (!essentialsOnly) {
                // Project type values
                readOnlyID = InsertReadOnlyDefaultItem("Project Type", 0,
                                                       eClassificationType.Single, false);

                // Project Type is seeded only when essentialsOnly is false.
                itemID = InsertDefaultItem("Install", readOnlyID);
                itemID = InsertDefaultItem("Maintenance", readOnlyID);
                itemID = InsertDefaultItem("Quoted Works", readOnlyID);
                itemID = InsertDefaultItem("Repairs", readOnlyID);
            }

            if (!essentialsOnly) {
                // Project Status
                readOnlyID = InsertReadOnlyDefaultItem("Project Status", 0,
                                                       eClassificationType.Single, false);

                // Project Status is seeded only when essentialsOnly is false.
                itemID = InsertDefaultItem("Awaiting Information", readOnlyID);
                itemID = InsertDefaultItem("Budget", readOnlyID);
                itemID = InsertDefaultItem("Complete", readOnlyID);
                itemID = InsertDefaultItem("In Production", readOnlyID);
                itemID = InsertDefaultItem("Not Proceeding", readOnlyID);
                itemID = InsertDefaultItem("Pending", readOnlyID);
                itemID = InsertDefaultItem("Preparing Quotation", readOnlyID);
                itemID = InsertDefaultItem("Quotation Submitted", readOnlyID);
            }

            if (!essentialsOnly) {
                // Sales Call Type
                readOnlyID = InsertReadOnlyDefaultItem("Sales Call Type", 0,
                                                       eClassificationType.Single, false);

                // Sales Call Type is seeded only when essentialsOnly is false, but the Sales Call
                // Status, Campaign and Source groups below are seeded in both modes.
                itemID = InsertDefaultItem("Install", readOnlyID);
                itemID = InsertDefaultItem("Parts Supply", readOnlyID);
                itemID = InsertDefaultItem("Quoted Works", readOnlyID);
                itemID = InsertDefaultItem("Repairs", readOnlyID);
            }

            // Sales Call status
            readOnlyID = InsertReadOnlyDefaultItem("Sales Call Status", 0,
                                                   eClassificationType.Single, false);

            itemID = InsertDefaultItem("Active", readOnlyID);
            itemID = InsertDefaultItem("Lost to Competitor", readOnlyID);
            itemID = InsertDefaultItem("Not Interested", readOnlyID);
            itemID = InsertDefaultItem("On Hold Permanently", readOnlyID);
            itemID = InsertDefaultItem("On Hold Call Back", readOnlyID);

            // Sales Call Campaign
            readOnlyID = InsertReadOnlyDefaultItem("Sales Call Campaign", 0,
                                                   eClassificationType.Single, false);

            // Sales Call Campaign gets two placeholder children.
            itemID = InsertDefaultItem("Marketing Campaign 1", readOnlyID);
            itemID = InsertDefaultItem("Marketing Campaign 2", readOnlyID);

            // Sales Call Source
            readOnlyID = InsertReadOnlyDefaultItem("Sales Call Source", 0,
                                                   eClassificationType.Single, false);

            // Sales Call Source children are stored with exactly the descriptions written here.
            itemID = InsertDefaultItem("Bing", readOnlyID);
            itemID = InsertDefaultItem("Google", readOnlyID);
            itemID = InsertDefaultItem("Yahoo", readOnlyID);
            itemID = InsertDefaultItem("Other Search Engine", readOnlyID);
            itemID = InsertDefaultItem("Our Web site", readOnlyID);
            itemID = InsertDefaultItem("Facebook", readOnlyID);
            itemID = InsertDefaultItem("Twitter", readOnlyID);
            itemID = InsertDefaultItem("Google plus", readOnlyID);
            itemID = InsertDefaultItem("Word of Mouth", readOnlyID);
            itemID = InsertDefaultItem("Print Advertising", readOnlyID);
            itemID = InsertDefaultItem("Existimg Customer", readOnlyID);
            itemID = InsertDefaultItem("Recomendation", readOnlyID);
            itemID = InsertDefaultItem("Exhibition", readOnlyID);

            // Communication Type

            readOnlyID = InsertReadOnlyDefaultItem("Communication Type", 0, eClassificationType.Single, false);

            // Communication Type is seeded in both modes.
            itemID = InsertDefaultItem("Telephone", readOnlyID);
            itemID = InsertDefaultItem("Email", readOnlyID);
            itemID = InsertDefaultItem("Fax", readOnlyID);
            itemID = InsertDefaultItem("Mobile", readOnlyID);
            itemID = InsertDefaultItem("URL", readOnlyID);
            itemID = InsertDefaultItem("Unknown", readOnlyID);
            itemID = InsertDefaultItem("Mail Merge", readOnlyID);
            itemID = InsertDefaultItem("Other", readOnlyID);

            // TechIncident Category values
            readOnlyID = InsertReadOnlyDefaultItem("TechIncident Category", 0,
                                                   eClassificationType.Single, false);

            // TechIncident Category is seeded in both modes.
            itemID = InsertDefaultItem("Bug/Error", readOnlyID);
            itemID = InsertDefaultItem("Contract", readOnlyID);
            itemID = InsertDefaultItem("Install", readOnlyID);
            itemID = InsertDefaultItem("Setup", readOnlyID);
            itemID = InsertDefaultItem("Support", readOnlyID);

            // General Incident Priority values
            readOnlyID = InsertReadOnlyDefaultItem("General Incident Priority", 0,
                                                   eClassificationType.Single, false);

            // General Incident Priority is seeded in both modes and has one more level than Task
            // Priority.
            itemID = InsertDefaultItem("Low", readOnlyID);
            itemID = InsertDefaultItem("Medium", readOnlyID);
            itemID = InsertDefaultItem("High", readOnlyID);
            itemID = InsertDefaultItem("Urgent", readOnlyID);

            // Tech Incident Fault values
            readOnlyID = InsertReadOnlyDefaultItem("Tech Incident Fault", 0,
                                                   eClassificationType.Single, false);

            // Tech Incident Fault is seeded in both modes.
            itemID = InsertDefaultItem("Customer", readOnlyID);
            itemID = InsertDefaultItem("None", readOnlyID);
            itemID = InsertDefaultItem("Us", readOnlyID);

            // Tech Incident Status values
            readOnlyID = InsertReadOnlyDefaultItem("Tech Incident Status", 0,
                                                   eClassificationType.Single, false);

            // Tech Incident Status is seeded in both modes.
            itemID = InsertDefaultItem("Awaiting Customer", readOnlyID);
            itemID = InsertDefaultItem("Awaiting Owner Company", readOnlyID);
            itemID = InsertDefaultItem("Closed", readOnlyID);
            itemID = InsertDefaultItem("On Hold", readOnlyID);
            itemID = InsertDefaultItem("Open", readOnlyID);
            itemID = InsertDefaultItem("Update Required", readOnlyID);

            // Tech Incident Fault Code values
            readOnlyID = InsertReadOnlyDefaultItem("Tech Incident Fault Code", 0,
                                                   eClassificationType.Single, false);

            // Tech Incident Fault Code is seeded in both modes.
            itemID = InsertDefaultItem("Bug", readOnlyID);
            itemID = InsertDefaultItem("Error", readOnlyID);
            itemID = InsertDefaultItem("Data", readOnlyID);

            // TechIncident Department
            readOnlyID = InsertReadOnlyDefaultItem("Tech Incident Dept", 0,
                                                   eClassificationType.Single, false);

            // Tech Incident Dept is seeded in both modes.
            itemID = InsertDefaultItem("Install", readOnlyID);
            itemID = InsertDefaultItem("Projects", readOnlyID);
            itemID = InsertDefaultItem("Reactive", readOnlyID);
            itemID = InsertDefaultItem("Spares", readOnlyID);

            if (!essentialsOnly) {
                // Staff Departments 
                readOnlyID = InsertReadOnlyDefaultItem("Staff Department", 0,
                                                       eClassificationType.Single, false);

                // Staff Department is seeded only when essentialsOnly is false. These calls
                // discard the returned IDs.
                InsertDefaultItem("Admin", readOnlyID);
                InsertDefaultItem("Techincal", readOnlyID);
                InsertDefaultItem("Sales", readOnlyID);
            }

            // Contact type defaults are seeded by a separate routine after all the classification
            // groups.
            Garrora.Data.DatabaseDataManager.InsertContactTypesDefaults.InsertContactTypes();

            // Add ELLATRA codes 
            if (!IsDeviceMode() && TContext.Current.ApplicationFlavour.Major == Core.eMajorFlavour.Categories && TContext.Current.ApplicationFlavour.Minor == Core.eMinorFlavour.ELLATRA) {
                InsertELLATRACertificationCustomerTypes();
                InsertELLATRACertificationDefaults();
            }
        }
        #endregion Public Static Methods

        #region Data Fields

        /// <summary>
        /// Both values are read once, when the class is initialised, from the metadata registered
        /// for this type. Every query in this class formats DatabaseTableName into its SQL.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TClassification)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TClassification)].FriendlyName;
        #endregion Data Fields

        #region Data Properties
        /// <summary>
        /// These overrides expose the same static names to base-class code through the instance.
        /// </summary>
        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        /// <summary>
        /// Holds "|own ID|parent ID|...|root ID|", as loaded from the database or as rebuilt by the
        /// last UpdateSpecific call.
        /// </summary>
        [DataMember]
        public string ParentClassifications {
            get { return (_ParentClassifications); }
            set {
                //ignore so linq doesn't get this value from databse.
            }
        }

        string _DefaultValue;
        string _Description;
        int _ParentID;
        /// <summary>
        /// Set by LoadDataSpecific's text mapping, which falls back to Multi for unknown text.
        /// </summary>
        eClassificationType _ClassificationType;
        eClassificationFreeType _FreeType;
        eClassificationFreeNumberFormat _FreeNumericFormat;
        bool _AllowUserValues;
        bool _Internal;
        string _ParentClassifications;
        bool _ReadOnly;
        /// <summary>
        /// Holds the ARGB integer behind DisplayColour and is copied directly to and from the
        /// Colour column.
        /// </summary>
        int _DisplayColour;
        bool _RemoteHideForEngineer, _RemoteHideForCustomer;

        int _Order;
        string _InternalIdentifier;

        /// <summary>
        /// A null description reads back as "", so callers and the description sort never see null.
        /// Every setter here follows one pattern: propertyChangeChecks decides whether the
        /// assignment goes ahead, and afterPropertyChanged receives the setter's own method name.
        /// For this property the runtime names that method "set_Description".
        /// </summary>
        [DatabaseFieldName("Description")]
        [DataMember(Name = "ClassificationDescription")]
        public virtual string Description {
            get { return (_Description ?? ""); }
            set {
                if (propertyChangeChecks(this, _Description, value, "Description")) {
                    _Description = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Saved to the RemoteHideForEngineer column with the same guarded setter pattern.
        /// </summary>
        public bool RemoteHideForEngineer {
            get { return (_RemoteHideForEngineer); }
            set {
                if (propertyChangeChecks(this, _RemoteHideForEngineer, value, "RemoteHideForEngineer")) {
                    _RemoteHideForEngineer = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Saved to the RemoteHideForCustomer column with the same guarded setter pattern.
        /// </summary>
        public bool RemoteHideForCustomer {
            get { return (_RemoteHideForCustomer); }
            set {
                if (propertyChangeChecks(this, _RemoteHideForCustomer, value, "RemoteHideForCustomer")) {
                    _RemoteHideForCustomer = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Stored as a 32-bit ARGB integer to fit the Colour column. Color.Red, for example, is
        /// stored as -65536 (0xFFFF0000) and read back through Color.FromArgb. The change check
        /// compares ARGB integers, so a named colour and an unnamed colour with the same ARGB count
        /// as equal.
        /// </summary>
        public Color DisplayColour {
            get { return Color.FromArgb(_DisplayColour); }
            set {
                if (propertyChangeChecks(this, _DisplayColour, value.ToArgb(), "DisplayColour")) {
                    _DisplayColour = value.ToArgb();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// New rows created by the Insert methods keep the default of 0.
        /// </summary>
        public int Order {
            get { return _Order; }
            set {
                if (propertyChangeChecks(this, _Order, value, "Order")) {
                    _Order = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// A ParentID of 0 marks a root. Parent, RootClassification, FullPath and the ancestor
        /// string all follow this value upward.
        /// </summary>
        [DataMember]
        public int ParentID {
            get { return (_ParentID); }
            set {
                if (propertyChangeChecks(this, _ParentID, value, "ParentID")) {
                    _ParentID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public eClassificationType ClassificationType {
            get { return (_ClassificationType); }
            set {
                if (propertyChangeChecks(this, _ClassificationType, value, "ClassificationType")) {
                    _ClassificationType = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// The InsertReadOnlyDefaultItem overloads set this flag to true for the group roots they
        /// create.
        /// </summary>
        [DataMember]
        public bool ReadOnly {
            get { return (_ReadOnly); }
            set {
                if (propertyChangeChecks(this, _ReadOnly, value, "ReadOnly")) {
                    _ReadOnly = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("DefaultValue")]
        [DataMember]
        public string DefaultValue {
            get { return (_DefaultValue); }
            set {
                if (propertyChangeChecks(this, _DefaultValue, value, "DefaultValue")) {
                    _DefaultValue = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// The type of the value a link of this classification holds, by its free type: DateTime?,
        /// decimal, bool, or string for text and memo text (the types property-change rules test).
        /// </summary>
        public Type GetTypeFromFreeType() {
            // DateTime maps to the nullable type here, while
            // classificationFreeTypeToTypeDictionary maps it to plain DateTime. Text, MemoText and
            // any other value fall through to string.
            switch (FreeType) {
                case eClassificationFreeType.DateTime:
                    return typeof(DateTime?);
                case eClassificationFreeType.Number:
                    return typeof(decimal);
                case eClassificationFreeType.YesNo:
                    return typeof(bool);
                default:
                    return typeof(string);
            }
        }

        [DataMember]
        public eClassificationFreeType FreeType {
            get {
                return (_FreeType);
            }
            set {
                if (propertyChangeChecks(this, _FreeType, value, "FreeType")) {
                    _FreeType = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public eClassificationFreeNumberFormat FreeNumericFormat {
            get {
                return (_FreeNumericFormat);
            }
            set {
                if (propertyChangeChecks(this, _FreeNumericFormat, value, "FreeNumericFormat")) {
                    _FreeNumericFormat = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public bool AllowUserValues {
            get { return (_AllowUserValues); }
            set {
                if (propertyChangeChecks(this, _AllowUserValues, value, "AllowUserValues")) {
                    _AllowUserValues = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public bool Internal {
            get { return (_Internal); }
            set {
                if (propertyChangeChecks(this, _Internal, value, "Internal")) {
                    _Internal = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        #endregion Data Properties

        #region Public Methods
        /// <summary>
        /// Each call rebuilds FullPath, which reads every ancestor from the database.
        /// </summary>
        public override string ToString() { return FullPath; }

        /// <summary>
        /// Compares the string with each enum name exactly, case included, so "job" does not match
        /// "Job". It returns UNKNOWN when nothing matches or parsing fails.
        /// </summary>
        public static eClassificationTableName ConvertStringToeClassificationTableName(string tableName) {
            eClassificationTableName result = eClassificationTableName.UNKNOWN;
            foreach (string name in Enum.GetNames(typeof(eClassificationTableName))) {
                if (tableName == name) {
                    try {
                        result = (eClassificationTableName)Enum.Parse(typeof(eClassificationTableName), name);
                    }
                    catch {
                        result = eClassificationTableName.UNKNOWN;
                    }
                }
            }
            return result;
        }

        // Returns a reference to the parent object
        public TClassification Parent {
            get {
                // Each access builds and reads a new object, so nothing is cached between calls.
                // For a root, with ParentID 0, the constructor skips the database read and the
                // result is an unread object, not null.
                return new TClassification(_ParentID, eReadOptions.Archived);
            }
        }

        [DataMember]
        public int RootClassificationID {
            get {
                // Returns -1 when this object is its own root and the root's ID otherwise. In the
                // chain 3 ← 7 ← 42, both 7 and 42 give 3, while 3 gives -1. The second branch
                // evaluates RootClassification again, repeating the walk.
                if (RootClassification.ID == ID) {
                    return -1;
                }
                else {
                    return RootClassification.ID;
                }
            }
            set { }//don't change.
        }

        public TClassification RootClassification {
            get {
                // Walks up through Parent until the next parent's ID is not positive. It returns
                // the last real ancestor, or this object when it has no parent. Each step reads
                // one row, and the chain must end at a root for the loop to stop.
                TClassification result = this;
                TClassification parent = Parent;
                while (parent != null && parent.ID > 0) {
                    result = parent;
                    parent = parent.Parent;
                }
                return result;
            }
        }

        [DataMember]
        public string FullPath {
            get {
                // Prepends ancestor descriptions joined by " / " but leaves out the root, because
                // only ancestors with a positive ParentID are added. Example: root "Job Status"
                // (3) ← "Open" (7) ← "Urgent" (42). For 42 the path is "Open / Urgent", for 7 it
                // is "Open", and for the root it is just "Job Status".
                string result = Description;
                TClassification parent = Parent;
                while (parent != null && (parent.ID > 0)) {
                    if (parent.ParentID > 0) {
                        result = parent.Description + " / " + result;
                    }
                    parent = parent.Parent;
                }
                return result;
            }
            set { } //so Linq doesn't get this value from databse.
        }
        #endregion Public Methods

        #region Sync stuff
        /// <summary>
        /// Once Children has built its list, this flag is true and later reads return the cached
        /// list without querying. Nothing in this class sets it back to false, so tree changes made
        /// after that are not reflected on this instance.
        /// </summary>
        [GarroraCacheFlag] public bool Children_CACHED;
        List<TClassification> _Children;
        public List<TClassification> Children {
            get {
                if (!Children_CACHED) {
                    List<TClassification> result = new List<TClassification>();
                    // Builds the list depth-first: each direct child is followed at once by all of
                    // its descendants, taken from that child's own cached Children. Each level
                    // comes sorted by Description from GetListSQL. For example, children B and A,
                    // where A has a child A1, give A, A1, B.
                    foreach (var child in GetChildList(_ID)) {
                        result.Add(child);
                        foreach (var grandchild in child.Children) //crawled recursively.
                        {
                            result.Add(grandchild);
                        }
                    }
                    _Children = result;
                    Children_CACHED = true;
                }
                return _Children;
            }
        }




        /// <summary>
        /// Builds a new dictionary on every access, so changes to one returned instance do not
        /// affect later calls. Here DateTime maps to the non-nullable type.
        /// </summary>
        public static Dictionary<eClassificationFreeType, Type> classificationFreeTypeToTypeDictionary {
            get {
                return new Dictionary<eClassificationFreeType, Type>() {
                    {eClassificationFreeType.DateTime, typeof(DateTime) },
                    {eClassificationFreeType.Number, typeof(decimal) },
                    {eClassificationFreeType.MemoText, typeof(string) },
                    {eClassificationFreeType.Text, typeof(string) },
                    {eClassificationFreeType.YesNo, typeof(bool) }
                };
            }
        }

        [DataMember]
        public string InternalIdentifier {
            get { return (_InternalIdentifier); }
            set {
                if (propertyChangeChecks(this, _InternalIdentifier, value, "InternalIdentifier")) {
                    _InternalIdentifier = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        #endregion
    }
}
