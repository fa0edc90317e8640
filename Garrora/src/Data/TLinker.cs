/*
 * Stores and queries directed links between two database records, each identified by a table name
 * and ID and tagged with a link reason held as text. Constructors create and save a link, with
 * duplicate-key violations ignored. Static methods build SQL that matches a record on either side
 * of a link. Most queries run through GetListStart/GetListEnd and hydrate TLinker rows with
 * LoadData; GetListOfLinkedItems instead reads raw table/id pairs, which GetListOfLinkedObjects
 * turns into loaded objects. Persistence goes through the TBase overrides UpdateSpecific and
 * LoadDataSpecific.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Data.SqlClient;
using System.Data.Common;
using System.Reflection;
using System.Runtime.Serialization;
using Garrora.Interfaces;

namespace Garrora.Data
{
    [DataContract]
    public class TLinker : TBase
    {
        /// <summary>
        /// Both values are looked up once, when the type is first used, from the
        /// TConst.ObjectMetadata entry for TLinker; the SQL built in this class reads
        /// DatabaseTableName.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TLinker)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TLinker)].FriendlyName;

        /// <summary>
        /// One end of a link as returned by GetListOfLinkedItems: the table name and record ID of
        /// the record on the other side from the queried object.
        /// </summary>
        public struct LinkedItems
        {
            public string table;
            public int id;
        }

        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }

        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }


        #region Constructors

        private int _ID1;
        private int _ID2;
        private string _Table1;
        private string _Table2;
        private eLinkReason _Reason;

        /// <summary>
        /// Every setter below stores the value only when propertyChangeChecks approves it. It then
        /// passes MethodBase.GetCurrentMethod().Name to afterPropertyChanged, which inside a setter
        /// is the accessor name, for example "set_ID1", not "ID1".
        /// </summary>
        [DataMember]
        public int ID1
        {
            get { return this._ID1; }
            set
            {
                if (this.propertyChangeChecks(this, this._ID1, value, "ID1"))
                {
                    this._ID1 = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }


        [DataMember]
        public int ID2
        {
            get { return this._ID2; }
            set
            {
                if (this.propertyChangeChecks(this, this._ID2, value, "ID2"))
                {
                    this._ID2 = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("Table1"), DataMember]
        public string Table1
        {
            get { return this._Table1; }
            set
            {
                if (this.propertyChangeChecks(this, this._Table1, value, "Table1"))
                {
                    this._Table1 = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("Table2"), DataMember]
        public string Table2
        {
            get { return this._Table2; }
            set
            {
                if (this.propertyChangeChecks(this, this._Table2, value, "Table2"))
                {
                    this._Table2 = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public eLinkReason Reason
        {
            get { return this._Reason; }
            set
            {
                if (this.propertyChangeChecks(this, this._Reason, value, "Reason"))
                {
                    this._Reason = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Exposes the enum name of Reason for serialization, for example "ProjectSO".
        /// </summary>
        [DataMember]
        public string ReasonString
        {
            get
            {
                return _Reason.ToString();
            }
            // The setter discards any assigned value, so a deserialized ReasonString never changes
            // Reason.
            set { }
        }


        #endregion

        #region Definition

        /// <summary>
        /// Creates a new instance of the TLinker class
        /// </summary>
        public TLinker()
            : this(-1, eReadOptions.none)
        {
        }


        /// <summary>
        /// Creates a new instance of the TLinker class, loading the details from the database
        /// </summary>
        /// <param name="ItemID">ID of linker to load</param>
        /// <param name="opt">Read options for the item</param>
        public TLinker(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            // Links are kept without history and without object locking; only a positive ID
            // triggers a database read, so -1 from the parameterless constructor yields an empty,
            // unloaded instance.
            _keepHistory = false;
            UseLockingForThisObject = false;
            if (ItemID > 0)
                ReadDatabase();
        } //Load
        #region LINKER UTILS


        /// <summary>
        /// Exact match on both ends in the given order plus the reason; a reversed link is not
        /// found here.
        /// </summary>
        public static TLinker GetLinker(string table1, int id1, string table2, int id2, eLinkReason reason)
        {
            List<TLinker> results = GetList(Sql.Format("select * from Linker where [Table1]='{0}' and [Table2]='{1}' and [ID1]={2} and [ID2]={3} and [Reason]='{4}' {!dad}",
                table1,
                table2,
                id1,
                id2,
                reason));

            // Zero matches and more than one match both return null.
            if (results.Count == 1)
                return results[0];

            return null;
        }

        /// <summary>
        /// Same as GetLinker, but the second OR branch also accepts the link stored with table1/id1
        /// and table2/id2 swapped.
        /// </summary>
        public static TLinker GetLinker_TableOrderUnknown(string table1, int id1, string table2, int id2, eLinkReason reason)
        {
            List<TLinker> results = GetList(Sql.Format("select * from Linker where (([Table1]='{0}' and [Table2]='{1}' and [ID1]={2} and [ID2]={3} and [Reason]='{4}') or" +
                "([Table2]='{0}' and [Table1]='{1}' and [ID2]={2} and [ID1]={3} and [Reason]='{4}')) " +
                "{!dad}",
                table1,
                table2,
                id1,
                id2,
                reason));

            if (results.Count == 1)
                return results[0];

            return null;
        }

        /// <summary>
        /// Returns the first linker where the record appears on either side, whatever the reason or
        /// the other end; null if none.
        /// </summary>
        public static TLinker GetLinker(string table, int id)
        {
            List<TLinker> results = GetList(Sql.Format("select * from Linker where (([Table1]='{0}' and [id1]={1}) or ([Table2]='{0}' and [id2]={1})) {!dad}",
                table,
                id));

            if (results.Count >= 1)
                return results[0];

            return null;
        }


        /// <summary>
        /// Create a Linker (and save it), passing the table and id values and a reason for the link being setup.
        /// </summary>
        /// <param name="table1">Displayed table1 name </param>
        /// <param name="id1">Displayed table1 ID</param>
        /// <param name="table2">Displayed table2 name</param>
        /// <param name="id2">Displayed table2 ID</param>
        /// <param name="reason">Reason for linking the items</param>
        public TLinker(string table1, int id1, string table2, int id2, eLinkReason reason)
        {
            // Add() runs before the fields are set, and Update() persists them afterwards. A
            // GarroraKeyViolation from Update is swallowed, so creating a link that already exists
            // completes without error. This constructor does not chain to this(-1, ...), so the
            // history and locking settings of the loading constructor are not applied here.
            Add();
            Table1 = table1;
            ID1 = id1;
            Table2 = table2;
            ID2 = id2;
            Reason = reason;
            try
            {
                Update();
            }
            catch (Core.Exceptions.GarroraKeyViolation)
            {
            }
        }


        /// <summary>
        /// Update all links from an old table to a new table.
        /// </summary>
        /// <param name="Table1">The new table link type</param>
        /// <param name="Table2">The new table link name</param>
        /// <param name="reason">The reason to this SQL update</param>
        public static int NormalizeLinker(string Table1, string Table2, eLinkReason reason)
        {
            // The query looks for rows stored in the reverse orientation: Table1 equal to the
            // Table2 argument and Table2 equal to the Table1 argument.
            List<TLinker> LinksFound = GetList(Sql.Format("select * from Linker where Table1='{0}' and Table2='{1}' and Reason='{2}' {!dad}", Table2, Table1, reason));

            int tempID1, tempID2;
            int totalRecordsUpdated = 0;

            // Each found row has its tables and IDs swapped and is saved on its own. Example: row
            // (Job, 7, Invoice, 3) with NormalizeLinker("Invoice", "Job", r) becomes (Invoice, 3,
            // Job, 7). The return value counts the rows saved.
            foreach (TLinker tempLinker in LinksFound)
            {
                tempID1 = tempLinker.ID1;
                tempID2 = tempLinker.ID2;
                tempLinker.Table1 = Table1;
                tempLinker.Table2 = Table2;
                tempLinker.ID1 = tempID2;
                tempLinker.ID2 = tempID1;

                tempLinker.Update();

                totalRecordsUpdated++;
            }

            return totalRecordsUpdated;
        }

        /// <summary>
        /// Saves a link from o1 to o2 unless one already exists in either orientation with the same
        /// reason.
        /// </summary>
        public TLinker(TBase o1, TBase o2, eLinkReason reason)
        {
            // A null argument returns an unsaved, empty instance instead of throwing.
            if (o1 == null || o2 == null)
                return;


            // Both objects must implement IIsLinkable; otherwise a GarroraGeneralException is
            // thrown.
            if (o1 is IIsLinkable && o2 is IIsLinkable)
            {
                if (!IsLinked(o1, o2, reason))
                {
                    Add();
                    // The stored table names come from each object's _databaseTableName, and the
                    // IDs from its current ID.
                    Table1 = o1._databaseTableName;
                    ID1 = o1.ID;
                    Table2 = o2._databaseTableName;
                    ID2 = o2.ID;
                    Reason = reason;
                    try
                    {
                        Update();
                    }
                    catch (Core.Exceptions.GarroraKeyViolation)
                    {
                    }
                }
            }
            else
                throw new Core.Exceptions.GarroraGeneralException("Linked objects must use IIsLinkable interface");
        }


        /// <summary>
        /// Counts links between the two records in either orientation with the given reason. The
        /// result is false when either object lacks IIsLinkable, without querying.
        /// </summary>
        public static bool IsLinked(TBase o1, TBase o2, eLinkReason linkReason)
        {
            bool ret = false;
            if (o1 is IIsLinkable && o2 is IIsLinkable)
            {
                ret = Sql.ExecuteGetFirstValue(Sql.Format(
                    "select count(*) from linker " +
                    "where " +
                    "( " +
                    "(table1 = '{0}' and id1 = {1} and table2 = '{2}' and id2 = {3} and [Reason]='{4}') " + "{!dad} " +
                    ") " +
                    "or " +

                    "( " +
                    "(table2 = '{0}' and id2 = {1} and table1 = '{2}' and id1 = {3} and [Reason]='{4}') " + "{!dad} " +

                    ") ",
                    o1._databaseTableName, o1.ID, o2._databaseTableName, o2.ID, linkReason)).Value > 0;
            }
            return ret;
        }

        /// <summary>
        /// The overloads below fill in defaults: no type filter (null), direction ANY, reason ANY,
        /// and forward to the full overload.
        /// </summary>
        public static LinkedItems[] GetListOfLinkedItems(TBase o)
        {
            return GetListOfLinkedItems(null, eLinkDirection.ANY, o, eLinkReason.ANY);
        }

        public static LinkedItems[] GetListOfLinkedItems(TBase o, eLinkReason reason)
        {
            return GetListOfLinkedItems(null, eLinkDirection.ANY, o, reason);
        }


        public static LinkedItems[] GetListOfLinkedItems(eLinkDirection direction, TBase o, eLinkReason reason)
        {
            return GetListOfLinkedItems(null, direction, o, reason);
        }


        public static LinkedItems[] GetListOfLinkedItems(Type t, eLinkDirection direction, TBase o)
        {
            return GetListOfLinkedItems(t, direction, o, eLinkReason.ANY);
        }
   

        /// <summary>
        /// Builds one or two SELECTs returning only the far end of each link, aliased as t (table)
        /// and i (id). From selects links where o is on the Table1 side; To selects links where o
        /// is on the Table2 side; ANY joins both with UNION ALL.
        /// </summary>
        public static LinkedItems[] GetListOfLinkedItems(Type t, eLinkDirection direction, TBase o, eLinkReason reason)
        {
            // Starts with one slot; each row resizes the array to count + 1, so the first row
            // reuses this slot.
            LinkedItems[] ret = new LinkedItems[1];
            string type = "";

            // A non-null type is mapped to its table name and used to filter the far end's table;
            // the reason filter is added only when reason is not ANY.
            if (t != null)
                type = TConst.ObjectMetadata[t].DatabaseTable;

            string sql = "";

            // Example: From, no type and reason ANY, for a Job with ID 5, gives "select table2 as
            // t, id2 as i from linker where table1= 'Job' and id1 = 5 {!dad}".
            if (direction == eLinkDirection.From || direction == eLinkDirection.ANY)
            {
                sql += "select table2 as t, id2 as i from linker ";
                sql += "where table1= '{0}' and id1 = {1} ";
                if (type != "")
                    sql += " and table2 = '{2}' ";
                if (reason != eLinkReason.ANY)
                    sql += " and reason = '{3}' ";
                sql += "{!dad} ";
            }

            if (direction == eLinkDirection.ANY)
                sql += "union all ";

            if (direction == eLinkDirection.To || direction == eLinkDirection.ANY)
            {
                sql += "select table1 as t, id1 as i from linker ";
                sql += "where table2= '{0}' and id2 = {1} ";
                if (type != "")
                    sql += " and table1 = '{2}' ";
                if (reason != eLinkReason.ANY)
                    sql += " and reason = '{3}' ";
                sql += "{!dad} ";
            }
            // All four arguments are always supplied; placeholders {2} and {3} appear in the text
            // only when their filters were added.
            sql = Sql.Format(sql,
                o._databaseTableName,
                o.ID,
                type,
                reason.ToString());

            DbConnection cn = null;
            // The connection comes back through the ref parameter and is closed in the finally
            // block, whether reading succeeds or throws.
            DbDataReader dr = Sql.ExecuteSQLGetDR(ref cn, sql);

            try
            {
                int count = 0;
                while (dr.Read())
                {
                    string t1 = dr["t"].ToString();
                    int i1 = Convert.ToInt32(dr["i"]);
                    ret = (LinkedItems[])Utils.ResizeArray(ret, count + 1);
                    ret[count].table = t1;
                    ret[count].id = i1;
                    count++;
                }

                // An empty result returns null rather than an empty array, so callers must check
                // for null.
                if (count == 0)
                    return null;
                else
                    return ret;
            }
            finally
            {
                if (cn != null)
                    cn.Close();
            }
        }
        /// <summary>
        /// All links with the given reason, matched on the stored enum name.
        /// </summary>
        public static List<TLinker> GetList(eLinkReason reason)
        {
            return GetList(Sql.Format("SELECT * FROM {0} WHERE Reason = '{1}' {!dad}", DatabaseTableName, reason));
        }

        /// <summary>
        /// Retrieve a list of TLinker records that linked the reason supplied and were added / created after the minAddedDate
        /// </summary>
        /// <param name="reason"></param>
        /// <param name="minAddedDate"></param>
        /// <returns></returns>
        public static List<TLinker> GetList(eLinkReason reason, DateTime minAddedDate)
        {
            // The date is rendered by the current database's formatter. Only rows added strictly
            // after it are returned, oldest first.
            string FormattedDateTime = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(minAddedDate);
            return GetList(Sql.Format("SELECT * FROM {0} WHERE Reason = '{1}' and DateAdded > {2} {!dad} ORDER BY DateAdded ASC", DatabaseTableName, reason, FormattedDateTime));
        }


        /// <summary>
        /// Get a list of references that link to this object
        /// </summary>
        /// <param name="o">Object to search for</param>
        /// <returns></returns>
        public static List<TLinker> GetList(TBase o)
        {
            // These overloads fill in the same defaults as the GetListOfLinkedItems overloads and
            // return full TLinker rows.
            return GetList(null, eLinkDirection.ANY, o, eLinkReason.ANY);
        }


        public static List<TLinker> GetList(TBase o, eLinkReason reason)
        {
            return GetList(null, eLinkDirection.ANY, o, reason);
        }


        public static List<TLinker> GetList(eLinkDirection direction, TBase o, eLinkReason reason)
        {
            return GetList(null, direction, o, reason);
        }


        public static List<TLinker> GetList(Type t, eLinkDirection direction, TBase o)
        {
            return GetList(t, direction, o, eLinkReason.ANY);
        }

        /// <summary>
        /// Retrieves the intersection of linkers between Items 
        /// </summary>
        /// <param name="o1"></param>
        /// <param name="o2"></param>
        /// <returns></returns>
        public static List<TLinker> GetList(TBase o1, TBase o2)
        {
            // Loads every link touching o1 and every link touching o2, then keeps the o1 links
            // whose linker ID also appears in the o2 list. These are the links joining the two
            // records. Example: o1 has links 5 and 7, o2 has 7 and 9; the result is [7].
            List<TLinker> AllO1 = GetList(o1, eLinkReason.ANY);
            List<TLinker> AllO2 = GetList(o2, eLinkReason.ANY);
            List<TLinker> Ret = new List<TLinker>();
            foreach (TLinker o in AllO1)
            {
                if (AllO2.Find(o1linker =>
                {
                    return o1linker.ID == o.ID;
                }) != null)
                {
                    Ret.Add(o);
                }
            }

            return Ret;
        }



        /// <summary>
        /// Same From/To/ANY query shape as GetListOfLinkedItems, but it selects the whole linker
        /// row so each match is loaded into a TLinker.
        /// </summary>
        public static List<TLinker> GetList(Type t, eLinkDirection direction, TBase o, eLinkReason reason)
        {
            List<TLinker> ret = new List<TLinker>();
            TLinker l;

            DbContainer c = new DbContainer();
            int TopRecords = -1;

            string type = "";

            if (t != null)
                type = TConst.ObjectMetadata[t].DatabaseTable;

            string sql = "";




            if (direction == eLinkDirection.From || direction == eLinkDirection.ANY)
            {

                // Under Access the select also re-aliases id1, id2, table1 and table2 explicitly;
                // other databases use * plus the t and i aliases only.
                if (TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.Access)
                {
                    sql += "select *, table2 as t, id2 as i,   id1 as id1, id2 as id2, table1 as table1, table2 as table2 from linker ";
                }
                else
                {
                    sql += "select *, table2 as t, id2 as i from linker ";
                }

                sql += "where table1= '{0}' and id1 = {1} ";
                if (type != "")
                    sql += " and table2 = '{2}' ";
                if (reason != eLinkReason.ANY)
                    sql += " and reason = '{3}' ";
                sql += "{!dad} ";
            }

            if (direction == eLinkDirection.ANY)
                sql += "union all ";

            if (direction == eLinkDirection.To || direction == eLinkDirection.ANY)
            {
                if (TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.Access)
                {
                    sql += "select *, table1 as t, id1 as i ,   id1 as id1, id2 as id2, table1 as table1, table2 as table2 from linker ";
                }
                else
                {
                    sql += "select *, table1 as t, id1 as i from linker ";
                }

                sql += "where table2= '{0}' and id2 = {1} ";
                if (type != "")
                    sql += " and table1 = '{2}' ";
                if (reason != eLinkReason.ANY)
                    sql += " and reason = '{3}' ";
                sql += "{!dad} ";
            }
            sql = Sql.Format(sql,
                o._databaseTableName,
                o.ID,
                type,
                reason.ToString());

            int count = 0;
            try
            {
                // A null data reader means nothing to read, and an empty list is returned;
                // GetListEnd still runs through the outer finally.
                c = GetListStart(sql);

                if (c.dataReader == null)
                    return ret;

                DbConnection cn = null;
                try
                {

                    while (c.dataReader.Read())
                    {
                        count++;
                        l = new TLinker();
                        l.LoadData(c.dataReader);

                        ret.Add(l);

                        // TopRecords stays -1, so this break never fires and every row is loaded.
                        if (TopRecords >= 0 && count >= TopRecords)
                        {
                            break;
                        }
                    }

                }
                finally
                {
                    if (cn != null)
                        cn.Close();
                }



            }
            finally
            {
                GetListEnd(c);
            }

            return ret;
        }

        /// <summary>
        /// Keeps only linked objects implementing IObjectLinkDescription. An object is skipped when
        /// an already kept entry's ObjectLinkItem has the same table name and ID.
        /// </summary>
        public static List<IObjectLinkDescription> GetListOfLinkedObjects(TBase baseobject)
        {
            List<TBase> r = GetListOfLinkedObjects(null, eLinkDirection.ANY, baseobject, eLinkReason.ANY);
            List<IObjectLinkDescription> r2 = new List<IObjectLinkDescription>();
            foreach (TBase pBaseObject in r)
            {
                if (pBaseObject is IObjectLinkDescription)
                {
                    if (r2.Find(o=> {
                        return o.ObjectLinkItem._databaseTableName == pBaseObject._databaseTableName &&
                                              o.ObjectLinkItem.ID == pBaseObject.ID;                     
                    }) == null)
                    {
                        r2.Add(pBaseObject as IObjectLinkDescription);
                    }
                }
            }
            return r2;
        }

        /// <summary>
        /// Loads linked records as T in one query. The IDs of all matches go into an IN list
        /// against T's table, and the matches' table names are not used. With no matches, an empty
        /// list is returned.
        /// </summary>
        public static List<T> GetListOfLinkedObjects<T>(Type t, eLinkDirection direction, TBase o, eLinkReason reason,  eReadOptions readOptions) where T : TBase, new()
        {
            LinkedItems[] SortedMatches = GetListOfLinkedItems(t, direction, o, reason);
            List<T> r = new List<T>();
            if (SortedMatches == null)
                return r;

            // Example: matches with IDs 4 and 9 give "Select * From <T table> where ID in (4,9)
            // {!dad}".
            r = GetList<T>(Sql.Format("Select * From {0} where ID in ({1}) {!dad}", new T().DatabaseTable, string.Join(",", SortedMatches.Select(i =>i.id))));

            return r;           
        }

        public static List<TBase> GetListOfLinkedObjects(TBase o, eLinkReason reason)
        {
            return GetListOfLinkedObjects(null, eLinkDirection.ANY, o, reason);
        }


        public static List<TBase> GetListOfLinkedObjects(eLinkDirection direction, TBase o, eLinkReason reason)
        {
            return GetListOfLinkedObjects(null, direction, o, reason);
        }


        public static List<TBase> GetListOfLinkedObjects(Type t, eLinkDirection direction, TBase o)
        {
            return GetListOfLinkedObjects(t, direction, o, eLinkReason.ANY);
        }


        /// <summary>
        /// The default read option for the non-generic overloads is eReadOptions.Active.
        /// </summary>
        public static List<TBase> GetListOfLinkedObjects(Type t, eLinkDirection direction, TBase o, eLinkReason reason)
        {
            return GetListOfLinkedObjects(t, direction, o, reason, eReadOptions.Active);
        }

        /// <summary>
        /// Removes a link whose record no longer exists. Links to the linker table itself are
        /// skipped. When RecordDeletedOrNotThere is true, the first linker found for that record by
        /// GetLinker(table, id) is deleted.
        /// </summary>
        private static void killAllOrphans(string table, int id)
        {
            if (table == DatabaseTableName)
                return;
            if (TBase.RecordDeletedOrNotThere(table, id))
            {
                TLinker l = GetLinker(table, id);
                if (l != null)
                {
                    l.Delete();
                }
            }
        }

        /// <summary>
        /// Retrieves a list of objects that are linked to the table and id (new style)
        /// </summary>
        /// <param name="t">Type of the linker to filter</param>
        /// <param name="direction"></param>
        /// <param name="o">The base object to filter on</param>
        /// <param name="reason"></param>
        /// <param name="readOptions"></param>
        /// <returns></returns>
        public static List<TBase> GetListOfLinkedObjects(Type t, eLinkDirection direction, TBase o, eLinkReason reason, eReadOptions readOptions)
        {
            // Each table/id pair is loaded with Utils.ObjectFromTable. Null, deleted and archived
            // objects are left out, so the result can be shorter than the match list.
            LinkedItems[] SortedMatches = GetListOfLinkedItems(t, direction, o, reason);
            List<TBase> r = new List<TBase>();

            if (SortedMatches == null)
                return r;



            for (int i1 = 0; i1 < SortedMatches.Length; i1++)
            {
                try
                {
                    TBase o1 = Utils.ObjectFromTable(SortedMatches[i1].table, SortedMatches[i1].id, readOptions);
                    if (o1 != null && !o1.Deleted && !o1.Archived)
                        r.Add(o1);
                }
                catch (TargetInvocationException e1)
                {
                    // A RecordNotFoundException may arrive directly or wrapped in a
                    // TargetInvocationException from a reflective call. Both cases delete the
                    // orphaned link and continue; other exceptions propagate.
                    if (e1.InnerException is Core.Exceptions.RecordNotFoundException)
                        killAllOrphans(SortedMatches[i1].table, SortedMatches[i1].id);
                }
                catch (Core.Exceptions.RecordNotFoundException)
                {
                    killAllOrphans(SortedMatches[i1].table, SortedMatches[i1].id);
                }
            }

            return r;
        }



        #endregion

        /// <summary>
        /// Links between the given record and any record of tableB, in either orientation and with
        /// any reason.
        /// </summary>
        public static List<TLinker> GetList(string tableA, int idA, string tableB)
        {
            List<TLinker> ret = new List<TLinker>();
            TLinker l;

            DbContainer c = new DbContainer();
            int TopRecords = -1;

            string sql = "";

            sql += "select * from linker ";
            sql += "where table1= '{0}' and id1 = {1} ";
            sql += " and table2 = '{2}' ";
            sql += "{!dad} ";
            sql += "union all ";
            sql += "select * from linker ";
            sql += "where table2= '{0}' and id2 = {1} ";
            sql += " and table1 = '{2}' ";
            sql += "{!dad} ";
           
            // This call uses a Sql.Format overload taking two extra leading arguments before the
            // values for {0} to {2}.
            sql = Sql.Format(sql, false, "",
                tableA, idA, tableB);

            int count = 0;
            try
            {
                c = GetListStart(sql);

                if (c.dataReader == null)
                    return ret;

                DbConnection cn = null;
                // The reader opened by GetListStart is replaced by a second execution of the same
                // SQL, whose connection is closed in the inner finally.
                c.dataReader = Sql.ExecuteSQLGetDR(ref cn, sql);
                try
                {
                    while (c.dataReader.Read())
                    {
                        count++;
                        l = new TLinker();
                        l.LoadData(c.dataReader);

                        ret.Add(l);

                        if (TopRecords >= 0 && count >= TopRecords)
                        {
                            break;
                        }
                    }

                }
                finally
                {
                    if (cn != null)
                        cn.Close();
                }
            }
            finally
            {
                GetListEnd(c);
            }

            return ret;
        }
        #endregion
        #region Behaviour (non base presentation)

        /// <summary>
        /// Returns every linker row through the shared private GetList(string).
        /// </summary>
        public static List<TLinker> GetList()
        {
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        /// <summary>
        /// Finds all linkers where one of the two tables between the item is the tableone or tabletwo string variable.
        /// </summary>
        /// <param name="tableOne">The string used define the first item table name you want to search between</param>
        /// <param name="tableTwo">The string used define the second item table name you want to search between </param>
        /// <returns>TLinker record where table is one of the two supplied tables</returns>
        public static List<TLinker> GetList(string tableOne, string tableTwo)
        {
            // Matches rows whose Table1 equals tableOne or whose Table2 equals tableTwo; each
            // argument is tested against one column only.
            return GetList(Sql.Format("select * from {0} where Table1 = '{1}' OR Table2 = '{2}' {!dad}", 
                DatabaseTableName,
                tableOne,
                tableTwo));
        }

        /// <summary>
        /// Retrieve a list of links where Table1 equals table1, ID1 equals table1ID and Reason equals reason.
        /// </summary>
        /// <param name="table1">The name of the table where the linker should exist.</param>
        /// <param name="table1ID">The matching ID from the supplied table </param>
        /// <param name="reason">The reason to be passed when linking these items</param>
        /// <returns></returns>
        public static List<TLinker> GetList(string table1, int table1ID, eLinkReason reason)
        {
            // Only the Table1/ID1 side is matched, so a link stored with the record as Table2 is
            // not returned.
            return GetList(Sql.Format("select * from {0} where Table1 ='{1}' and ID1={2} and [Reason] = '{3}' {!dad}", 
                DatabaseTableName,
                table1,
                table1ID,
                reason));
        }

        public static List<TLinker> GetCallLinkers()
        {
            // The text is passed as-is, without Sql.Format. The table name and the literal
            // '[Call]' are compared exactly as written.
            return GetList("  select * from Linker where Table1 = '[Call]' or Table2 = '[Call]'");
        }

        /// <summary>
        /// Shared runner for a finished SQL string. It hydrates one TLinker per row with LoadData,
        /// returns an empty list when there is no reader, and always calls GetListEnd.
        /// </summary>
        private static List<TLinker> GetList(string sqlText)
        {

            TLinker o = new TLinker();
            List<TLinker> ret = new List<TLinker>();


            DbContainer c = new DbContainer();
            int TopRecords = -1;

            try
            {
                c = GetListStart(sqlText);

                if (c.dataReader == null)
                    return ret;

                int count = 0;
                while (c.dataReader.Read())
                {
                    count++;
                    o = new TLinker();
                    o.LoadData(c.dataReader);

                    ret.Add(o);

                    if (TopRecords >= 0 && count >= TopRecords)
                    {
                        break;
                    }
                }
            }
            finally
            {
                GetListEnd(c);
            }
            return ret;
        }




        #region DBObject Overrides

        /// <summary>
        /// Reports Archive as the delete method to TBase, which handles Delete() calls on linkers.
        /// </summary>
        protected override eDeleteMethod DeleteMethod() { return eDeleteMethod.Archive; }



        /// <summary>
        /// Writes only when something changed or a draft is saved. Reason is stored as its enum
        /// name so LoadDataSpecific can parse it back.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {

            ArrayList cArray = new ArrayList();
            int holdingVersionNo = this.VersionNumber;
            if (this.SomethingChanged || isDraft)
            {

                cArray.Add(new columnInfo("ID1", this.ID1));
                cArray.Add(new columnInfo("ID2", this.ID2));

                cArray.Add(new columnInfo("Table1", this.Table1));
                cArray.Add(new columnInfo("Table2", this.Table2));
                cArray.Add(new columnInfo("Reason", this.Reason.ToString()));

                try
                {
                    // DoUpdate returns the record ID and updates the version number through the
                    // ref argument. A key violation is swallowed, leaving ID unchanged, while
                    // VersionNumber is still copied from holdingVersionNo.
                    this.ID = DoUpdate(cArray, ref holdingVersionNo, isDraft);
                }
                catch (Core.Exceptions.GarroraKeyViolation)
                {
                }
                this.VersionNumber = holdingVersionNo;
            }
        }   //Update

        /// <summary>
        /// Reads straight into the backing fields, so the property setters' change checks and
        /// notifications are not triggered by a load.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {

            try
            {
                this._ID1 = AssignValue(this._ID1, dr["ID1"]);
                this._ID2 = AssignValue(this._ID2, dr["ID2"]);


                this._Table1 = AssignValue(this._Table1, dr["Table1"]);
                this._Table2 = AssignValue(this._Table2, dr["Table2"]);
                // Reason defaults to UNKNOWN. An empty stored value stays UNKNOWN. A name
                // Enum.Parse does not recognise throws ArgumentException and also becomes UNKNOWN.
                // Example: "ProjectSO" gives ProjectSO; "Foo" gives UNKNOWN.
                this._Reason = eLinkReason.UNKNOWN;
                string strReason = "";
                strReason = AssignValue(strReason, dr["Reason"]);

                if (!string.IsNullOrEmpty(strReason))
                {
                    try
                    {
                        this._Reason = (eLinkReason)Enum.Parse(typeof(eLinkReason), strReason);
                    }
                    catch (ArgumentException)
                    {
                        this._Reason = eLinkReason.UNKNOWN;
                    }
                }

            }
            catch (IndexOutOfRangeException e)
            {
                // A missing column surfaces as IndexOutOfRangeException from the reader indexer
                // and is reported through MissingColumnError instead of propagating.
                MissingColumnError(DatabaseTableName, e.Message);
            }


        }   //LoadData


        /// <summary>
        /// From means the queried object is on the Table1/ID1 side and the Table2 end is returned;
        /// To means the reverse; ANY combines both.
        /// </summary>
        public enum eLinkDirection
        {
            ANY,
            From,
            To
        }



        /// <summary>
        /// Reasons are stored and parsed by name, so renaming a member makes existing rows with the
        /// old name load as UNKNOWN. ANY is used in this class as a query wildcard that drops the
        /// reason filter.
        /// </summary>
        public enum eLinkReason
        {
            UNKNOWN,
            ANY,
            CreatePIFromPO,
            CreateQuoteFromIncident,
            CreateInvFromJob,
            CreatePOFromJob,
            CreateSalesOrderFromJob,
            CreatePOFromInvoice,
            CreatePOFromSO,
            CreateInvFromProject,
            ProjectSO,
            ProductLocationAssociation,
            ProjectPO,
            ProjectPI,
            ProjectJS,
            ProjectINV,
            ProjectQuote,
            CreateCallBackFromIncident,
            CreateCallFromIncident,
            CreateCreditFromInvoice,
            CompanyProduct,
            ContractEngineer,
            ContractAddresses,
            CreateJobFromContractVisit,
            CreateInvFromContract,
            QuoteItemFromIncident,  
            JobJob,
            CreateInvFromSO,
            CreateJobFromSO,
            CreateSOFromQuote,
            CreateInvFromQuote,
            CreateJobFromQuote,
            QuoteItemJCItem,
            JobSheetFromIncident,
            ProjectEngineerPlaning,
            CreatePOFromQuote,

            CreateCallFromServiceIncident,
            CreateJobFromServiceIncident,
            CreateQuoteFromServiceIncident,
            UserToBugTrackerItem,
            SignatureToUser,
            CreatePIFromJob,
            RefrigerationToObjectLinker,

            GarroraBugCompanyLink,
            CreatePCFromPI,

            UserToTemplateReport,
            CertificateReminderToCertificate,
            JobCertificate,
            ObjectToCertificate,
            CreateQuoteFromJob,
            ToInsurerShell
        }

        #endregion
        #endregion
    }
}
