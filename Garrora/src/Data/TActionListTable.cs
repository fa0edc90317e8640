/*
 * Maps a row that links an action list to an eActionListGroups value, plus a show-by-default flag,
 * onto a TBase record. Each setter stores a value only when propertyChangeChecks allows it, then
 * calls afterPropertyChanged. The ActionList property lazily reads the linked TActionList and
 * keeps ActionListID in step when it is assigned. GetID finds the row for an (ActionListID,
 * TableName) pair and can create it on the same object, which the three-argument constructor
 * relies on before it reads. UpdateSpecific writes the three columns, and LoadDataSpecific reads
 * them back, parsing TableName from its stored name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Garrora.Data
{
    [DataContract]
    public class TActionListTable : TBase
    {
        /// <summary>
        /// Both names are looked up once, when the type is first used, and are then returned by the
        /// GetObjectFriendlyName and GetDatabaseTableName overrides below.
        /// </summary>
        public static string DatabaseTableName = Garrora.TConst.ObjectMetadata[typeof(TActionListTable)].DatabaseTable;
        public static string FriendlyName = Garrora.TConst.ObjectMetadata[typeof(TActionListTable)].FriendlyName;

        public int ActionListID
        {
            get { return _ActionListID; }
            set
            {
                // Inside a setter, GetCurrentMethod().Name is the accessor's name, here
                // "set_ActionListID", not the plain property name, and that is the text passed to
                // afterPropertyChanged.
                if (propertyChangeChecks(this, _ActionListID, value))
                {
                    _ActionListID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        int _ActionListID;

        /// <summary>
        /// The value is written as the enum member's name text (see UpdateSpecific) and parsed back
        /// by name, so renaming a member stops existing rows from loading into it.
        /// </summary>
        [DatabaseFieldName("TableName")]
        public eActionListGroups TableName
        {
            get { return _TableName; }
            set
            {
                if (propertyChangeChecks(this, _TableName, value))
                {
                    _TableName = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        eActionListGroups _TableName;

        public bool ShowByDefault
        {
            get { return _ShowByDefault; }
            set
            {
                if (propertyChangeChecks(this, _ShowByDefault, value))
                {
                    _ShowByDefault = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        bool _ShowByDefault;

        /// <summary>
        /// The first get with ActionList_CACHED false reads the TActionList for ActionListID with
        /// eReadOptions.Active and sets the flag. Later gets return that same instance until the
        /// flag is cleared.
        /// </summary>
        public TActionList ActionList
        {
            get
            {
                Utils.DebugGetter(ActionList_CACHED, _ID, "TActionListTable.ActionList");
                if (ActionList_CACHED)
                {
                    return _ActionList;
                }

                _ActionList = new TActionList(this.ActionListID, TBase.eReadOptions.Active);
                ActionList_CACHED = true;

                return _ActionList;
            }
            set
            {
                // Assigning an object also marks it cached and copies its ID straight into
                // _ActionListID, so the ActionListID setter's change handling does not run for
                // that ID.
                if (propertyChangeChecks(this, _ActionList, value))
                {
                    _ActionList = value;
                    ActionList_CACHED = true;
                    _ActionListID = value.ID;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        TActionList _ActionList;
        /// <summary>
        /// This is the public cache flag for ActionList; setting it to false makes the next get
        /// read the action list again.
        /// </summary>
        [GarroraCacheFlag]
        public bool ActionList_CACHED;

        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }


        /// <summary>
        /// Default Empty Constructor
        /// This creates a new object in memory.
        /// This will normally be used to create a new empty/blank record.
        /// </summary>
        public TActionListTable() : this(-1) { }

        /// <summary>
        /// Constructor - generic
        /// Can be used to create BLANK or NEW Object or use the opt parameter of
        /// TBase.eReadOptions to read specific object BUT IF YOU ARE SELECTING BY PRIMARY KEY YOU SHOULD USE THE eReadOptions.Active/Any constructor.
        /// </summary>
        public TActionListTable(int ItemID, eReadOptions opt = eReadOptions.none) : base(ItemID, opt)
        {
            // Records of this type are neither locked nor given history. Only a positive ItemID
            // causes a read, so the default constructor, which passes -1, yields an empty record.
            UseLockingForThisObject = false;
            _keepHistory = false;

            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }

        /// <summary>
        /// This chains with ItemID -1, so nothing is read yet. GetID then supplies the ID, possibly
        /// by inserting this very object, and only a positive result is read back from the
        /// database.
        /// </summary>
        public TActionListTable(int actionListID, eActionListGroups tableName, bool create) : this(-1, eReadOptions.Archived)
        {
            ID = GetID(actionListID, tableName, create);

            if (_ID > 0)
            {
                ReadDatabase();
            }
        }

        /// <summary>
        /// Returns the ID of the row that matches the pair under the {!deleted} and {!draft}
        /// filters, or 0 when there is none and create is false. With create true, this object
        /// becomes the new row: Add(false), set both keys, Update, then return the assigned ID.
        /// </summary>
        public int GetID(int actionListID, eActionListGroups tableName, bool create)
        {
            // tableName is formatted inside quotes, so a member is matched by its name text, which
            // is the same text UpdateSpecific writes.
            string sql = Sql.Format("select ID from {0} where [ActionListID] = {1} AND [TableName] = '{2}' {!deleted} {!draft}",
                DatabaseTableName, actionListID, tableName);
            int? result = Sql.ExecuteGetFirstValue(sql);
            if (result == null)
            {
                if (create)
                {
                    try
                    {
                        this.Add(false);

                        this.ActionListID = actionListID;
                        this.TableName = tableName;
                        this.Update();

                        return this.ID;
                    }
                    catch (Core.Exceptions.GarroraKeyViolation)
                    {
                        result = Sql.ExecuteGetFirstValue(sql);
                        return result == null ? 0 : result.Value;
                    }
                }
                else
                {
                    return 0;
                }
            }

            return result.Value;
        }

        public static List<TActionListTable> GetList(int actionListID)
        {
            // Returns only the rows for one action list, with the {!dad} filter applied as in the
            // unfiltered overload.
            return GetList(Sql.Format("select * from {0} where {0}.[ActionListID]={1} {!dad} ", DatabaseTableName, actionListID));
        }

        static public List<TActionListTable> GetList()
        {
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad} ", DatabaseTableName));
        }

        /// <summary>
        /// GetListStart opens a reader and each row becomes a fresh object filled by LoadData. The
        /// finally block makes GetListEnd run on the early return and on an exception. A null
        /// reader yields an empty list, and with maxListItems at -1 the limit test never fires, so
        /// every row is returned.
        /// </summary>
        static private List<TActionListTable> GetList(string sqlText)
        {
            TActionListTable obj = new TActionListTable();
            List<TActionListTable> list = new List<TActionListTable>();
            DbContainer dbc = null;
            int maxListItems = -1;

            try
            {
                dbc = GetListStart(sqlText);

                if (dbc.dataReader == null)
                {
                    return list;
                }

                int counter = 0;
                while (dbc.dataReader.Read())
                {
                    counter++;
                    obj = new TActionListTable();
                    obj.LoadData(dbc.dataReader, false);
                    list.Add(obj);
                    if ((maxListItems >= 0) && (counter >= maxListItems))
                    {
                        break;
                    }
                }
            }
            finally
            {
                GetListEnd(dbc);
            }
            return list;
        }

        protected override eDeleteMethod DeleteMethod() { return eDeleteMethod.Archive; }

        /// <summary>
        /// Nothing is written unless SomethingChanged or isDraft is true. DoUpdate returns the row
        /// ID and sets newVersion through ref, which then becomes VersionNumber.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            //any database fields (excluding keys) setup a list
            ArrayList updates = new ArrayList();
            int newVersion = VersionNumber;
            if (SomethingChanged || isDraft)
            {
                // This covers an ActionList whose ID was still -1 when it was assigned and that
                // has since been saved. For example, _ActionListID -1 with _ActionList.ID 42
                // writes 42.
                if (_ActionListID == -1 && _ActionList != null && _ActionList.ID > 0)
                {
                    _ActionListID = _ActionList.ID;
                }
                updates.Add(new columnInfo("ActionListID", ActionListID));
                updates.Add(new columnInfo("TableName", TableName.ToString()));
                updates.Add(new columnInfo("ShowByDefault", ShowByDefault));

                ID = DoUpdate(updates, ref newVersion, isDraft);
                VersionNumber = newVersion;
            }
        }

        /// <summary>
        /// Columns are read by name, and the DbDataReader indexer throws IndexOutOfRangeException
        /// for an absent column. That is reported through MissingColumnError, and the fields after
        /// it stay unread.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _ActionListID = AssignValue(_ActionListID, dr["ActionListID"]);
                string s = "";
                s = AssignValue(s, dr["TableName"]);
                // The parse is case-sensitive. A null or unknown name is ignored, leaving
                // _TableName at its previous value.
                try
                {
                    _TableName = (eActionListGroups)Enum.Parse(typeof(eActionListGroups), s);
                }
                catch (ArgumentNullException) { }
                catch (ArgumentException) { }
                _ShowByDefault = AssignValue(_ShowByDefault, dr["ShowByDefault"]);
            }
            catch (IndexOutOfRangeException e)
            {
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }
    }
}
