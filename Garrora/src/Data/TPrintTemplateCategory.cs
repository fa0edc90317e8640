/*
 * Stores the print template categories, each a database row with only a description. GetList reads
 * every row through LoadDataSpecific and returns them ordered by description, and ToString gives
 * that description so the objects can be shown directly in lists. InsertDefaults creates a fixed
 * set of categories one row at a time through the Add and Update calls of the TBase base, which
 * uses UpdateSpecific for the Description column and archives on delete.
 */
using System;
using System.Collections;
using System.Data.Common;
using System.Reflection;

namespace Garrora.Data
{
    public class TPrintTemplateCategory : TBase
    {
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TPrintTemplateCategory)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TPrintTemplateCategory)].FriendlyName;

        private string _Description;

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
                // Stores and raises afterPropertyChanged only when propertyChangeChecks accepts
                // the new value.
                if (propertyChangeChecks(this, _Description, value, "Description"))
                {
                    _Description = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public TPrintTemplateCategory()
            : this(-1, eReadOptions.none)
        {
        }

        public TPrintTemplateCategory(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            // Only a positive ItemID reads a row; otherwise the object stays blank with a null
            // description.
            _keepHistory = false;
            if (ItemID > 0) ReadDatabase();
        }
        public override string ToString()
        {
            // Returns null for a category whose description was never set or loaded.
            return _Description;
        }

        public static System.Collections.Generic.List<TPrintTemplateCategory> GetList()
        {
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        private static System.Collections.Generic.List<TPrintTemplateCategory> GetList(string sqlText)
        {
            TPrintTemplateCategory item = new TPrintTemplateCategory();
            System.Collections.Generic.List<TPrintTemplateCategory> myDataList = new System.Collections.Generic.List<TPrintTemplateCategory>();
            TSuperBase.DbContainer dbContainer = new TSuperBase.DbContainer();
            int numOfRecords = -1;

            try
            {
                dbContainer = TSuperBase.GetListStart(sqlText);
                // Without a reader the empty list comes back unsorted, and GetListEnd still runs
                // in the finally block.
                if (dbContainer.dataReader == null)
                    return myDataList;
                int rowNum = 0;
                while (dbContainer.dataReader.Read())
                {
                    rowNum++;
                    item = new TPrintTemplateCategory();
                    item.LoadData(dbContainer.dataReader);
                    myDataList.Add(item);

                    // numOfRecords is fixed at -1, so no row limit applies.
                    if (numOfRecords >= 0 && rowNum >= numOfRecords) break;
                }

                // Sorted by description; a category with a null description sorts first.
                myDataList.Sort((a, b) => string.Compare(a.Description, b.Description));
                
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
        /// Nothing is written unless something changed or a draft is saved; the ID and version
        /// number that DoUpdate hands back replace the current ones.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList myFields = new ArrayList();
            int versionNumber = VersionNumber;

            if (SomethingChanged || isDraft)
            {
                myFields.Add(new columnInfo("Description", Description));
                ID = DoUpdate(myFields, ref versionNumber, isDraft);
                VersionNumber = versionNumber;
            }
        }

        /// <summary>
        /// A missing Description column is reported through MissingColumnError rather than thrown
        /// to the caller.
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

        /// <summary>
        /// Writes six categories in the order shown, each as its own object with Add called before
        /// the description is set and Update called after; nothing here looks for existing rows
        /// first, so what a second call does depends on Add and Update alone.
        /// </summary>
        public static void InsertDefaults()
        {

            TPrintTemplateCategory t1 = new TPrintTemplateCategory();
            t1.Add();
            t1.Description = "Jobsheet";
            t1.Update();

            TPrintTemplateCategory t2 = new TPrintTemplateCategory();
            t2.Add();
            t2.Description = "Purchasing";
            t2.Update();

            TPrintTemplateCategory t3 = new TPrintTemplateCategory();
            t3.Add();
            t3.Description = "Sales";
            t3.Update();

            TPrintTemplateCategory t4 = new TPrintTemplateCategory();
            t4.Add();
            t4.Description = "Credit Control";
            t4.Update();

            TPrintTemplateCategory t5 = new TPrintTemplateCategory();
            t5.Add();
            t5.Description = "Projects";
            t5.Update();

            TPrintTemplateCategory t7 = new TPrintTemplateCategory();
            t7.Add();
            t7.Description = "Other";
            t7.Update();

        }
    }
}
