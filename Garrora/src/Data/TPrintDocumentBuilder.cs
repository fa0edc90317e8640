/*
 * Represents a print document as one database row holding a description, and reaches its item rows
 * through TPrintDocumentBuilderItem, matching their DocumentID column to this object's ID.
 * Instances come from the ID constructor, which reads one row, or from the GetList overloads,
 * which stream every row of the table through LoadData and LoadDataSpecific. Saving and deleting
 * are driven by the TBase base: UpdateSpecific supplies the Description column and DeleteMethod
 * asks for archiving. Table and friendly names are looked up per type in TConst.ObjectMetadata and
 * handed to the base through the two overridden properties.
 */
using Garrora.Components;
using System;
using System.Reflection;
using System.Data.Common;

namespace Garrora.Data
{
    public class TPrintDocumentBuilder : TBase
    {
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TPrintDocumentBuilder)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TPrintDocumentBuilder)].FriendlyName;
        private string _Description;
        private System.Collections.Generic.List<TPrintDocumentBuilderItem> _Items;

        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }

        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }
        [DatabaseFieldName("Description")]
        public string Description
        {
            get { return _Description; }
            set
            {
                // The value is stored and afterPropertyChanged raised only when
                // propertyChangeChecks allows it; the name passed comes from reflection on the
                // running accessor, so it is set_Description rather than Description.
                if (propertyChangeChecks(this, _Description, value, "Description"))
                {
                    _Description = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public System.Collections.Generic.List<TPrintDocumentBuilderItem> Items
        {
            // Runs a fresh query on every read and overwrites _Items, so each access returns a new
            // list ordered by PrintIndex; callers that loop over Items should read it once into a
            // local.
            get { return _Items = TPrintDocumentBuilderItem.GetList(base.ID); }
        }

        public TPrintDocumentBuilder()
            : this(-1, eReadOptions.none)
        {
        }

        /// <summary>
        /// An ItemID of zero or below, such as the parameterless constructor's -1, skips the
        /// database read and leaves a blank object; history keeping is switched off before any
        /// read.
        /// </summary>
        public TPrintDocumentBuilder(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            _keepHistory = false;
            if (ItemID > 0) ReadDatabase();
        }

        public static System.Collections.Generic.List<TPrintDocumentBuilder> GetList()
        {
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        public static System.Collections.Generic.List<TPrintDocumentBuilder> GetList(TDataEventContainer dec)
        {
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName), dec);
        }

        /// <summary>
        /// Same loop as the private GetList(string), but each object gets the container's
        /// lock-error and state-change handlers before LoadData, so events raised while loading
        /// already reach them; the container's end handler is passed on to GetListEnd.
        /// </summary>
        private static System.Collections.Generic.List<TPrintDocumentBuilder> GetList(string sqlText, TDataEventContainer dec)
        {
            TPrintDocumentBuilder item = new TPrintDocumentBuilder();
            System.Collections.Generic.List<TPrintDocumentBuilder> myDataList = new System.Collections.Generic.List<TPrintDocumentBuilder>();
            TSuperBase.DbContainer dbContainer = new TSuperBase.DbContainer();
            int numOfRecords = -1;

            try
            {
                dbContainer = TSuperBase.GetListStart(sqlText);
                // With no reader the empty list is returned, and the finally block still passes
                // the container to GetListEnd.
                if (dbContainer.dataReader == null)
                    return myDataList;
                int rowNum = 0;
                while (dbContainer.dataReader.Read())
                {
                    rowNum++;
                    item = new TPrintDocumentBuilder();
                    if (dec != null)
                    {
                        item.OnLockError += dec.OnLockError;
                        item.OnStateChange += dec.OnStateChange;
                    }
                    item.LoadData(dbContainer.dataReader);
                    myDataList.Add(item);

                    // numOfRecords stays -1, so this limit never stops the loop and every row is
                    // read.
                    if (numOfRecords >= 0 && rowNum >= numOfRecords) break;
                } 
            }
            finally
            {
                TSuperBase.GetListEnd(dbContainer, dec != null ? (TSuperBase.EndGetListHandler)dec.OnEndGetList : null);
            }

            return myDataList;
        }

        private static System.Collections.Generic.List<TPrintDocumentBuilder> GetList(string sqlText)
        {
            TPrintDocumentBuilder item = new TPrintDocumentBuilder();
            System.Collections.Generic.List<TPrintDocumentBuilder> myDataList = new System.Collections.Generic.List<TPrintDocumentBuilder>();
            TSuperBase.DbContainer dbContainer = new TSuperBase.DbContainer();
            int numOfRecords = -1;

            try
            {
                dbContainer = TSuperBase.GetListStart(sqlText);
                if (dbContainer.dataReader == null)
                    return myDataList;
                int rowNum = 0;
                while (dbContainer.dataReader.Read())
                {
                    rowNum++;
                    item = new TPrintDocumentBuilder();
                    item.LoadData(dbContainer.dataReader);
                    myDataList.Add(item);

                    if (numOfRecords >= 0 && rowNum >= numOfRecords) break;
                }
            }
            finally
            {
                TSuperBase.GetListEnd(dbContainer);
            }

            return myDataList;
        }

        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        /// <summary>
        /// Writes only when something changed or a draft is saved; DoUpdate takes the column list,
        /// can move the version number through the ref argument, and returns the ID that replaces
        /// this object's ID.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            System.Collections.ArrayList myFields = new System.Collections.ArrayList();
            int versionNumber = VersionNumber;

            if (SomethingChanged || isDraft)
            {
                myFields.Add(new columnInfo("Description", Description));
                ID = DoUpdate(myFields, ref versionNumber, isDraft);
                VersionNumber = versionNumber;
            }
        }

        /// <summary>
        /// A result set without a Description column throws IndexOutOfRangeException from the
        /// reader indexer; it is caught and reported through MissingColumnError instead of ending
        /// the load.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _Description = AssignValue(_Description, dr["Description"]);
            }
            catch (IndexOutOfRangeException e)
            {
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }
    }
}
