/*
 * Holds one line of a print document: which template it prints, which document it belongs to, its
 * place in the print order and whether it is included. GetList(documentID) is what
 * TPrintDocumentBuilder.Items calls; both GetList overloads share one reading loop that loads each
 * row through LoadDataSpecific and returns the list ordered by PrintIndex. The Template property
 * turns TemplateID into a TPrintTemplate on demand, and TemplateDescription and TemplateTitle read
 * through it. Saving goes through the TBase base, with UpdateSpecific supplying the four columns
 * and DeleteMethod asking for archiving.
 */
using Garrora.Components;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;

namespace Garrora.Data
{
    public class TPrintDocumentBuilderItem : TBase
    {
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TPrintDocumentBuilderItem)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TPrintDocumentBuilderItem)].FriendlyName;
        /// <summary>
        /// Starts true so a new item is included until told otherwise; a loaded row replaces it
        /// with the stored value.
        /// </summary>
        private bool _Include = true;
        private int _TemplateID;
        private int _DocumentID;
        private int _PrintIndex;
        private TPrintTemplate _Template;

        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }

        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }
        public int TemplateID
        {
            get { return _TemplateID; }
            set
            {
                // Each of these setters stores the value and raises afterPropertyChanged only when
                // propertyChangeChecks allows the change, so a rejected value leaves the field as
                // it was.
                if (propertyChangeChecks(this, _TemplateID, value, "TemplateID"))
                {
                    _TemplateID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public int DocumentID
        {
            get { return _DocumentID; }
            set
            {
                if (propertyChangeChecks(this, _DocumentID, value, "DocumentID"))
                {
                    _DocumentID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public int PrintIndex
        {
            get { return _PrintIndex; }
            set
            {
                if (propertyChangeChecks(this, _PrintIndex, value, "PrintIndex"))
                {
                    _PrintIndex = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public bool Include
        {
            get { return _Include; }
            set
            {
                if (propertyChangeChecks(this, _Include, value, "Include"))
                {
                    _Include = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public TPrintTemplate Template
        {
            // Loads the template the first time it is read, using the TemplateID of that moment,
            // and keeps it; later changes to TemplateID, or a reload of this item, do not replace
            // it.
            get { return _Template ??= new TPrintTemplate(_TemplateID, eReadOptions.AnyButDraft); }
        }

        /// <summary>
        /// Reading either of these triggers the template load above if it has not happened yet.
        /// </summary>
        public string TemplateDescription
        {
            get { return Template.Description; }
        }
        public string TemplateTitle
        {
            get { return Template.Title; }
        }

        public TPrintDocumentBuilderItem()
            : this(-1, eReadOptions.none)
        {
        }

        public TPrintDocumentBuilderItem(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            _keepHistory = false;
            if (ItemID > 0) ReadDatabase();
        }

        public static List<TPrintDocumentBuilderItem> GetList(int documentID)
        {
            // Filters on the DocumentID column, so passing a document's ID returns just that
            // document's items.
            return GetList(Sql.Format("select * from {0} where {1}={2} {!dad}", DatabaseTableName, "DocumentID", documentID));
        }

        public static List<TPrintDocumentBuilderItem> GetList()
        {
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        private static List<TPrintDocumentBuilderItem> GetList(string sqlText)
        {
            TPrintDocumentBuilderItem item = new TPrintDocumentBuilderItem();
            List<TPrintDocumentBuilderItem> myDataList = new List<TPrintDocumentBuilderItem>();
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
                    item = new TPrintDocumentBuilderItem();
                    item.LoadData(dbContainer.dataReader);
                    myDataList.Add(item);

                    // numOfRecords is fixed at -1, so this never ends the loop early.
                    if (numOfRecords >= 0 && rowNum >= numOfRecords) break;
                }

                // Ascending by PrintIndex; List.Sort is not stable, so items sharing a PrintIndex
                // can come out in any order among themselves. The early return for a missing
                // reader skips this, which is harmless since the list is empty then.
                myDataList.Sort((a, b) => a.PrintIndex.CompareTo(b.PrintIndex));
                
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
        /// All four columns are written together whenever anything changed or a draft is saved;
        /// Include is taken from its field, which holds the same value as the property.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            System.Collections.ArrayList myFields = new System.Collections.ArrayList();
            int versionNumber = VersionNumber;

            if (SomethingChanged || isDraft)
            {
                myFields.Add(new columnInfo("TemplateID", TemplateID));
                myFields.Add(new columnInfo("DocumentID", DocumentID));
                myFields.Add(new columnInfo("PrintIndex", PrintIndex));
                myFields.Add(new columnInfo("Include", _Include));
                ID = DoUpdate(myFields, ref versionNumber, isDraft);
                VersionNumber = versionNumber;
            }
        }

        /// <summary>
        /// Fills the fields directly, bypassing the setters and their checks; if a column is
        /// missing, fields read before it keep their new values, later ones keep their old ones,
        /// and the error goes to MissingColumnError.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _TemplateID = AssignValue(_TemplateID, dr["TemplateID"]);
                _DocumentID = AssignValue(_DocumentID, dr["DocumentID"]);
                _PrintIndex = AssignValue(_PrintIndex, dr["PrintIndex"]);
                _Include = AssignValue(_Include, dr["Include"]);
            }
            catch (IndexOutOfRangeException e)
            {
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }
    }
}
