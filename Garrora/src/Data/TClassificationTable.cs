/*
 * Maps one row that links a classification to a table name, with a display flag and an order, and
 * finds or creates that row on demand. The (classificationID, tableName) constructors call GetID,
 * which queries for a live row and, when create is set, inserts one through Add and Update before
 * ReadDatabase loads it. Setters pass each change through propertyChangeChecks and
 * afterPropertyChanged. UpdateSpecific writes the four columns back only when something changed,
 * and LoadDataSpecific fills the fields from a reader row. The linked TClassification is loaded
 * lazily and cached behind Classification_CACHED.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Web;
using Core.Exceptions;
using Garrora.Interfaces;

namespace Garrora.Data
{
    [DataContract]
    public class TClassificationTable : TBase, IIsSyncable
    {
        /// <summary>
        /// Looked up once per type from TConst.ObjectMetadata when the class is first used; every
        /// query here and the base overrides read these values.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TClassificationTable)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TClassificationTable)].FriendlyName;

        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        public bool IsSendToAll { get; set; } = true;

        #region private variables
        private int _ClassificationID;
        private string _TableName;
        private bool _ShowByDefault;
        private int _Order;

        private TClassification _Classification;
        /// <summary>
        /// Set once Classification has been loaded, even when the lookup found nothing, so the
        /// getter does not query again; clearing it forces a reload.
        /// </summary>
        [GarroraCacheFlag]
        public bool Classification_CACHED;
        #endregion

        #region public properties

        [DataMember]
        public int ClassificationID
        {
            set
            {
                // propertyChangeChecks decides whether the value is applied. afterPropertyChanged
                // receives the accessor name from MethodBase, which inside a setter is
                // "set_ClassificationID" rather than the property name; the other setters follow
                // the same pattern.
                if (propertyChangeChecks(this, _ClassificationID, value, "ClassificationID"))
                { _ClassificationID = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); }
            }
            get { return _ClassificationID; }
        }
        [DataMember]
        [DatabaseFieldName("TableName")]
        public string TableName
        {
            set
            {
                if (propertyChangeChecks(this, _TableName, value, "TableName"))
                { _TableName = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); }
            }
            get { return _TableName; }
        }
        [DataMember]
        public bool ShowByDefault
        {
            set
            {
                if (propertyChangeChecks(this, _ShowByDefault, value, "ShowByDefault"))
                { _ShowByDefault = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); }
            }
            get { return _ShowByDefault; }
        }
        [DataMember]
        public int Order
        {
            set
            {
                if (propertyChangeChecks(this, _Order, value, "Order"))
                { _Order = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); }
            }
            get { return _Order; }
        }
        public TClassification Classification
        {
            get
            {
                Utils.DebugGetter(Classification_CACHED, _ID, "TClassificationTable.Classification");
                // A cached null is returned as it is, so a missing classification is looked up
                // only once.
                if (Classification_CACHED) return _Classification;
                try
                {
                    _Classification = new TClassification(ClassificationID, eReadOptions.Any_USE_WITH_CARE);
                }
                catch (RecordNotFoundException e)
                {
                    // A missing record leaves the property null instead of throwing; any other
                    // exception propagates and leaves the cache flag unset.
                    _Classification = null;
                }

                Classification_CACHED = true;
                return _Classification;
            }
            set
            {
                if (propertyChangeChecks(this, _Classification, value, "Classification"))
                {
                    _Classification = value;
                    // The ID is copied from the object so that ClassificationID, which
                    // UpdateSpecific writes, stays in step with Classification.
                    _ClassificationID = value.ID;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region constructors
        /// <summary>
        /// An ID of -1 means no row, so nothing is read.
        /// </summary>
        public TClassificationTable()
            : this(-1, eReadOptions.none)
        { }

        public TClassificationTable(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            // Locking and history are turned off for every instance, including those built by the
            // other constructors, since all of them chain here.
            this.UseLockingForThisObject = false;
            _keepHistory = false;
            if (ItemID > 0)
                ReadDatabase();
        }

        /// <summary>
        /// Finds the row for this classification and table name, creating it when create is true;
        /// if GetID returns 0 the object stays unread.
        /// </summary>
        public TClassificationTable(int classificationID, string tableName, bool create)
            : this(-1, eReadOptions.Archived)
        {
            ID = GetID(classificationID, tableName.ToString(), create);

            if (_ID > 0)
                ReadDatabase();
        }

        public TClassificationTable(int classificationID, eClassificationTableName tableName, bool create)
            : this(-1, eReadOptions.Archived)
        {
            ID = GetID(classificationID, tableName.ToString(), create);

            if (_ID > 0)
                ReadDatabase();
        }

        /// <summary>
        /// Returns the ID of the live row for the pair, the new ID when create is true and no row
        /// exists, or 0 when nothing is found or created.
        /// </summary>
        public int GetID(int classificationID, string tableName, bool create)
        {
            string sqlText = Sql.Format
                (
                "select ID from {0} where [CLassificationID] = {1} AND [TableName] = '{2}' {!deleted} {!draft}",
                DatabaseTableName,
                classificationID,
                tableName?.Replace("'", "''")
                );
            int? id = Sql.ExecuteGetFirstValue(sqlText);
            if (id == null)
            {
                if (create)
                {
                    try
                    {
                        // Calling Add, setting both keys and then calling Update inserts this very
                        // object, so after a successful create the instance already holds the new
                        // row.
                        this.Add(false);
                        this.ClassificationID = classificationID;
                        this.TableName = tableName;
                        this.Update();
                        return this.ID;
                    }
                    catch (GarroraKeyViolation k)
                    {
                        // once again some other nodes beat us to it. So we have to get that
                        // row. If the bxact found the right contact and address combination
                        // but hasn't committed, we will still get -1;
                        id = Sql.ExecuteGetFirstValue(sqlText);
                        // 0 is the not-found result that the constructors test with _ID > 0.
                        return id != null ? id.Value : 0;
                    }
                }
                else
                    return 0;
            }
            else
                return id.Value;
        }


        public static List<TClassificationTable> GetList(int classificationID)
        {
            return GetListSQL
                (
                Sql.Format
                    ("select * from {0} where {0}.[ClassificationID]={1} {!dad} {!draft}",
                        DatabaseTableName, classificationID
                    )
                );
        }

        public static List<TClassificationTable> GetList()
        {
            return GetListSQL(Sql.Format("select * from {0} where 1=1 {!dad} {!draft}", DatabaseTableName));
        }

        public new static List<TClassificationTable> GetListSQL(string sqlText)
        {
            TClassificationTable o = new TClassificationTable();
            var o2s = new List<TClassificationTable>();

            TSuperBase.DbContainer dbOb = null;
            // With limit at -1 the loop reads every row; a non-negative value would stop it after
            // that many rows.
            int limit = -1;

            try
            {
                dbOb = GetListStart(sqlText);
                // A null reader yields an empty list rather than an error.
                if (dbOb.dataReader == null)
                    return o2s;
                var count = 0;
                while (dbOb.dataReader.Read())
                {
                    count += 1;
                    o = new TClassificationTable();
                    o.LoadData(dbOb.dataReader, false);
                    o2s.Add(o);
                    if (limit >= 0 && count >= limit)
                        break;
                }
            }
            finally
            {
                // Runs on every exit, including the early empty return and any exception thrown by
                // LoadData.
                GetListEnd(dbOb, null);
            }

            return o2s;
        }
        #endregion

        protected override eDeleteMethod DeleteMethod()
        {
            // Tells the base class to use its Archive delete method for this type.
            return eDeleteMethod.Archive;
        }
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            var columnInfos = new ArrayList();
            int versionNumber = VersionNumber;
            // Nothing is written unless a property changed or a draft is being saved.
            if (SomethingChanged || isDraft)
            {
                // If only the Classification object was set, and it holds a saved record, its ID
                // fills the missing ClassificationID before the columns are built.
                if (_ClassificationID == -1 && _Classification != null && _Classification.ID > 0)
                    _ClassificationID = _Classification.ID;

                columnInfos.Add(new columnInfo("ClassificationID", ClassificationID));
                columnInfos.Add(new columnInfo("TableName", TableName));
                columnInfos.Add(new columnInfo("ShowByDefault", ShowByDefault));
                columnInfos.Add(new columnInfo("Order", Order));
                
                // DoUpdate returns the row ID and advances versionNumber by reference, which is
                // then copied back.
                ID = DoUpdate(columnInfos,ref versionNumber,isDraft);
                VersionNumber = versionNumber;
            }
        }
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _ClassificationID = AssignValue(_ClassificationID, dr["ClassificationID"]);
                _TableName = AssignValue(_TableName, dr["TableName"]);
                _ShowByDefault = AssignValue(_ShowByDefault, dr["ShowByDefault"]);
                _Order = AssignValue(_Order, dr["Order"]);
                // A stored order of zero or less falls back to the ID: a row with ID 42 and Order
                // 0 loads with Order 42.
                if (_Order <= 0)
                    _Order = ID;
            }
            catch (IndexOutOfRangeException e)
            {
                // A column missing from the reader raises IndexOutOfRangeException, which is
                // reported against this table through MissingColumnError.
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }
    }
}
