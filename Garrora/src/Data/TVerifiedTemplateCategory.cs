/*
 * Stores template categories as a tree linked by string keys. Each row's ParentCategoryID holds
 * the CategoryID of its parent, and a null or empty ParentCategoryID marks a root. Parent,
 * Children and Parents navigate the tree by running a new query on every access, with Parents
 * calling Parent repeatedly up to the root. Rows are read through the private GetList, which fills
 * a new object per row via LoadData and LoadDataSpecific, and are saved through UpdateSpecific.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;

namespace Garrora.Data
{
    /// <summary>
    /// Describes an item with properties described in tables, and with a parser that can fetch data structures from the database.
    /// </summary>
    public class TVerifiedTemplateCategory : TBase
    {
        #region Class variables
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TVerifiedTemplateCategory)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(Garrora.Data.TVerifiedTemplateCategory)].FriendlyName;
        private string _Description;
        private string _CombinedDescription;
        /// <summary>
        /// Saved and loaded as given; nothing in this class builds or reads its contents.
        /// </summary>
        private string _SerialisedParentCategories;
        private string _ParentCategoryID;
        private string _CategoryID;
        #endregion

        #region "Define the properties for this class"
        protected override string GetObjectFriendlyName
        {
            get
            {
                return TVerifiedTemplateCategory.FriendlyName;
            }
        }
        protected override string GetDatabaseTableName
        {
            get
            {
                return TVerifiedTemplateCategory.DatabaseTableName;
            }
        }

        /// <summary>
        /// String key that children reference through their ParentCategoryID; it is distinct from
        /// the integer ID used to load a row.
        /// </summary>
        public string CategoryID
        {
            get { return this._CategoryID; }
            set
            {
                if (base.propertyChangeChecks(this, this._CategoryID, value, nameof(CategoryID)))
                {
                    this._CategoryID = value;
                    base.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string ParentCategoryID
        {
            get { return this._ParentCategoryID; }
            set
            {
                if (base.propertyChangeChecks(this, this._ParentCategoryID, value, nameof(ParentCategoryID)))
                {
                    this._ParentCategoryID = value;
                    base.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string Description
        {
            get { return this._Description; }
            set
            {
                if (base.propertyChangeChecks(this, this._Description, value, nameof(Description)))
                {
                    this._Description = value;
                    base.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string CombinedDescription
        {
            get { return this._CombinedDescription; }
            set
            {
                if (base.propertyChangeChecks(this, this._CombinedDescription, value, nameof(CombinedDescription)))
                {
                    this._CombinedDescription = value;
                    base.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string SerialisedParentCategories
        {
            get { return this._SerialisedParentCategories; }
            set
            {
                if (base.propertyChangeChecks(this, this._SerialisedParentCategories, value, nameof(SerialisedParentCategories)))
                {
                    this._SerialisedParentCategories = value;
                    base.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// A null ParentCategoryID and an empty one both count as root.
        /// </summary>
        public bool IsRoot
        {
            get
            {
                return string.IsNullOrEmpty(this.ParentCategoryID);
            }
        }

        public TVerifiedTemplateCategory Parent
        {
            get
            {
                if(this.IsRoot == false)
                {
                    // The query looks for a row whose CategoryID equals this ParentCategoryID,
                    // which finds the parent category. When there are several
                    // matches, only the first value is used.
                    int? id = Sql.ExecuteGetFirstValue(Sql.Format("select id from {0} where CategoryID='{1}' {!dad}",
                                TVerifiedTemplateCategory.DatabaseTableName, SqlLiteral(this.ParentCategoryID)));
                    // Each access reads the parent afresh with eReadOptions.Active; null when no
                    // row has that CategoryID.
                    if(id != null)
                    {
                        return new TVerifiedTemplateCategory((int)id, TBase.eReadOptions.Active);
                    }   
                }
                return null;
            }
        }

        /// <summary>
        /// Matches on ParentCategoryID, so the id returned belongs to a child of the given
        /// category, not to the category itself. Only the first value the query yields is returned.
        /// </summary>
        public static int? GetID(string parentCategoryID)
        {
            return Sql.ExecuteGetFirstValue(Sql.Format("select id from {0} where ParentCategoryID='{1}' {!dad}",
                                TVerifiedTemplateCategory.DatabaseTableName, SqlLiteral(parentCategoryID)));
        }

        

        /// <summary>
        /// Direct children only, queried anew on each access; a leaf gives an empty list.
        /// </summary>
        public List<TVerifiedTemplateCategory> Children
        {
            get
            {
                return GetList(Sql.Format("select * from {0} where ParentCategoryID = '{1}' {!dad}",
                                TVerifiedTemplateCategory.DatabaseTableName, SqlLiteral(this.CategoryID)));
            }
        }
        /// <summary>
        /// Starts with this category itself and then follows Parent until it returns null, so for C
        /// under B under A the list is [C, B, A]. Each step runs one query and one load. The walk
        /// ends only at a root or at a ParentCategoryID that matches no row.
        /// </summary>
        public List<TVerifiedTemplateCategory> Parents
        {
            get
            {
                List<TVerifiedTemplateCategory> parentCategories = new List<TVerifiedTemplateCategory>();

                for (var parentCategory = this; parentCategory != null; parentCategory = parentCategory.Parent)
                {
                    parentCategories.Add(parentCategory);
                }

                return parentCategories;
            }
        }

        #endregion

        #region "Constructors/Destructors. These call the parent class constructors"
        /// <summary>
        /// Each new category gets a fresh GUID string as its CategoryID, set through the property
        /// so change tracking records it.
        /// </summary>
        public TVerifiedTemplateCategory() : this(-1, eReadOptions.none)
        {
            this.CategoryID = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// The database is read only for a positive ItemID; -1 leaves a new, unsaved category.
        /// </summary>
        public TVerifiedTemplateCategory(int ItemID, TBase.eReadOptions opt) : base(ItemID, opt)
        {
            // Set this otherwise the history of the objects gets recorded, which takes a lot of time and space.
            this._keepHistory = false;
            // if an id is passed then try to evaluate the object from the database
            if (ItemID > 0)
            {
                this.ReadDatabase();
            }
        }
        #endregion

        #region "Database Serialisation."
        public static List<TVerifiedTemplateCategory> GetList()
        {
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", TVerifiedTemplateCategory.DatabaseTableName));
        }

        /// <summary>
        /// When includeDeleted is true, the {!dad} clause is left out of the query.
        /// </summary>
        public static List<TVerifiedTemplateCategory> GetList(bool includeDeleted)
        {
            string sql = Sql.Format("select * from {0} where 1=1 {!dad}", TVerifiedTemplateCategory.DatabaseTableName);
            if (includeDeleted == true)
            {
                sql = Sql.Format("select * from {0}", TVerifiedTemplateCategory.DatabaseTableName);
            }

            return GetList(sql);
        }

        /// <summary>
        /// Doubles single quotes for use inside a quoted SQL literal, so a'b becomes a''b; null
        /// stays null.
        /// </summary>
        private static string SqlLiteral(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Any exception is passed as text to DBGCallback, when one is set, and then dropped.
        /// Callers therefore get the rows read before the failure, possibly none. An optRec of -1
        /// means no row limit, and GetListEnd runs in finally.
        /// </summary>
        private static List<TVerifiedTemplateCategory> GetList(string sqlText)
        {
            TVerifiedTemplateCategory categoryItem = new TVerifiedTemplateCategory();
            List<TVerifiedTemplateCategory> itemList = new List<TVerifiedTemplateCategory>();
            TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();
            int optRec = -1;
            // Ensure that our dataReader gets closed in all circumstances
            try
            {
                dbc = TSuperBase.GetListStart(sqlText, null, null, false);
                if (dbc.dataReader == null)
                {
                    return itemList;
                }

                int recordCount = 0;
                while (dbc.dataReader.Read())
                {
                    recordCount += 1;
                    categoryItem = new TVerifiedTemplateCategory();
                    categoryItem.LoadData(dbc.dataReader, false);
                   
                    itemList.Add(categoryItem);
                    if (optRec >= 0 && recordCount >= optRec)
                        break;
                }
            }
            catch(Exception ex)
            {
                TSuperBase.DBGCallback?.Invoke(ex.ToString());
            }
            finally
            {
                TSuperBase.GetListEnd(dbc, null);
            }

            return itemList;
        }


        /// <summary>
        /// Deletion uses TBase's Archive method.
        /// </summary>
        protected override TBase.eDeleteMethod DeleteMethod()
        {
            return TBase.eDeleteMethod.Archive;
        }

        // Update the object's data to the RDBMS
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            // Don't use this statement to create new objects there is a separate Add method for this
            Debug.Assert(!(this.ID == DB_NEW_RECORD));
            System.Collections.ArrayList values = new System.Collections.ArrayList();
            int newVersionNumber = this.VersionNumber;
            // Nothing is written unless a property changed or a draft is being saved.
            if(this.SomethingChanged | isDraft)
            {
                values.Add(new TBase.columnInfo("CategoryID", this.CategoryID));
                values.Add(new TBase.columnInfo("ParentCategoryID", this.ParentCategoryID));
                values.Add(new TBase.columnInfo("Description", this.Description));
                values.Add(new TBase.columnInfo("CombinedDescription", this.CombinedDescription));
                values.Add(new TBase.columnInfo("SerialisedParentCategories", this.SerialisedParentCategories));
                this.ID = this.DoUpdate(values, ref newVersionNumber, isDraft);
                this.VersionNumber = newVersionNumber;
            }
        }
        // Load the object's data from the RDBMS
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            // A missing column makes the reader throw IndexOutOfRangeException, which is reported
            // through MissingColumnError. Fields assigned before the missing one keep their new
            // values.
            try
            {

                this._CategoryID = TBase.AssignValue(this._CategoryID, dr["CategoryID"]);
                this._ParentCategoryID = TBase.AssignValue(this._ParentCategoryID, dr["ParentCategoryID"]);
                this._Description = TBase.AssignValue(this._Description, dr["Description"]);
                this._CombinedDescription = TBase.AssignValue(this._CombinedDescription, dr["CombinedDescription"]);
                this._SerialisedParentCategories = TBase.AssignValue(this._SerialisedParentCategories, dr["SerialisedParentCategories"]);
            }
            catch(IndexOutOfRangeException exc)
            {
                MissingColumnError(TVerifiedTemplateCategory.DatabaseTableName, exc.Message);
            }       
           
        }
        #endregion
    }

}
