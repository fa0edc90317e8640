/*
 * Persists a product category, a description plus a ParentID that places it in a tree of
 * categories, through the TBase read, update and archive cycle. Constructors read the row only for
 * a positive ID, and LoadDataSpecific and UpdateSpecific map the two columns. Static GetList
 * overloads run SQL, load each row and sort by description, and InsertDefaults seeds a fixed set
 * of top-level categories. Child and product counts come from count queries; the product count and
 * the customer-category prices are cached per instance behind flag fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using System.Web;
using System.Data.Common;
using System.Runtime.Serialization;
using Garrora.Interfaces;

namespace Garrora.Data
{
	[DataContract]
	public class TProductCategory : TBase, IIsSyncable
	{
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TProductCategory)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TProductCategory)].FriendlyName;

		protected override string GetObjectFriendlyName { get { return FriendlyName; } }
		protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

		[DataMember]
		public int ParentID
		{
			get => _ParentID;
			// propertyChangeChecks decides whether the assignment happens; the name passed on is
			// the accessor's reflected name, "set_ParentID".
			set { if (propertyChangeChecks(this, _ParentID, value)) { _ParentID = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

        public int SubCategories
        {
            // Runs a count query on every read, with no caching, over the rows whose parentid
            // equals this category's ID.
            get { return Sql.ExecuteGetFirstValue(Sql.Format("select count(*) from {0} where parentid={1} {!dad}", DatabaseTableName, _ID)).Value; }
        }

		[DataMember(Name = "ProductCategoryDescription")]
		[DatabaseFieldName("Description")]
		public string Description
		{
			// A null description reads as an empty string, so ToString and the sort in GetList
			// never get null.
			get { if (_Description == null) return ""; return _Description; }
            set { if (propertyChangeChecks(this, _Description, value)) { _Description = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}
		private int _ParentID;
		private string _Description;

        #region performance_stuff

        public bool IsSendToAll { get; set; }

        public List<TProductPricesCustomerCategory> ProductPricesByCategory
        {
            get
            {
                // Loaded once through GetListByCategoryID; setting ProductPricesByCategory_CACHED
                // to false makes the next read reload it.
                if (!ProductPricesByCategory_CACHED)
                {
                    _ProductPricesByCategory = TProductPricesCustomerCategory.GetListByCategoryID(this.ID);
                    
                    ProductPricesByCategory_CACHED = true;
                }

                return _ProductPricesByCategory;
            }
        }

        private List<TProductPricesCustomerCategory> _ProductPricesByCategory;
        [GarroraCacheFlag]
        public bool ProductPricesByCategory_CACHED = false;

        #endregion

        public TProductCategory()
            : this(-1, eReadOptions.none)
		{
		}

		public TProductCategory(int ItemID, eReadOptions opt)
			: base(ItemID, opt)
		{
            _keepHistory = false;
			// Only a positive ID reads the row, so the default constructor's -1 gives an empty,
			// unsaved object.
			if (ItemID > 0) ReadDatabase();
		}

		public override string ToString()
		{
			return Description; 
		}

        #region performance_stuff

        public int Count
        {
            get
            {
                if (!Count_CACHED)
                {
                    // Counts the products whose productcategoryid is this ID, once, until
                    // Count_CACHED is cleared.
                    _Count = Sql.ExecuteGetFirstValue(Sql.Format("select count(*) from {0} where productcategoryid={1} {!dad}", TProduct.DatabaseTableName, this.ID)).Value;
                    
                    Count_CACHED = true;
                }
                
                return _Count;
            }
            // Assigning stores the value and marks it cached, so a count worked out elsewhere
            // skips the query.
            set
            {
                _Count = value;
                Count_CACHED = true;
            }
        }

        private int _Count;
        [GarroraCacheFlag]
        public bool Count_CACHED = false;

        #endregion

		public static List<TProductCategory> GetList(int parentID)
		{
            return GetList(Sql.Format("select * from {0} where parentid={1} {!dad}", DatabaseTableName, parentID));
		}

        public static List<TProductCategory> GetList()
		{
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        /// <summary>
        /// Runs the caller's query text as given through the shared loader.
        /// </summary>
        public static List<TProductCategory> GetListSQL(string sqlText)
        {
            return GetList(sqlText);
        }

        /// <summary>
        /// Reads each row into a new object, then sorts by Description with string.CompareTo, which
        /// is culture-aware. With totalRecords fixed at -1, the record limit never stops the loop.
        /// GetListEnd runs in finally, including when the reader is null and an empty list is
        /// returned.
        /// </summary>
        private static List<TProductCategory> GetList(string sqlText)
        {
            TProductCategory item = new TProductCategory();
            List<TProductCategory> l = new List<TProductCategory>();

            DbContainer dbContainer = new DbContainer();
            int totalRecords = -1;

            try
            {
                dbContainer = GetListStart(sqlText);

                if (dbContainer.dataReader == null)
                    return l;

                int records = 0;

                while (dbContainer.dataReader.Read())
                {
                    records += 1;

                    item = new TProductCategory();
                    item.LoadData(dbContainer.dataReader, false);

                    l.Add(item);

                    if (totalRecords >= 0)
                    {
                        if (records >= totalRecords)
                            break;
                    }
                }

                l.Sort(
                    delegate(TProductCategory o1,
                        TProductCategory o2)
                    {
                        return o1.Description.CompareTo(o2.Description);
                    });

            }
            finally
            {
                GetListEnd(dbContainer);
            }

            return l;
        }

		protected override eDeleteMethod DeleteMethod()
		{
			// Deletion uses the Archive method.
			return eDeleteMethod.Archive;
		}

		protected override void UpdateSpecific( bool isDraft, int previousID)
		{
			ArrayList l = new ArrayList();
            int version = VersionNumber;

			// Writes only ParentID and Description, and only when something changed or a draft is
			// saved. DoUpdate returns the ID and updates version by ref, which is stored back.
			if (SomethingChanged || isDraft)
			{
				l.Add(new columnInfo("ParentID", ParentID));
				l.Add(new columnInfo("Description", Description));
				
                ID = DoUpdate(l, ref version, isDraft);
                VersionNumber = version;
			}
		}
		

		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
				_ParentID = AssignValue(_ParentID, dr["ParentID"]);
				_Description = AssignValue(_Description, dr["Description"]);
			}
			catch (IndexOutOfRangeException ex)
			{
				// A missing column, which the reader's name indexer reports as an
				// IndexOutOfRangeException, is passed to MissingColumnError with the table name.
				MissingColumnError(DatabaseTableName, ex.Message);
			}
		}

		/// <summary>
		/// Each call adds eight new top-level categories with ParentID 0. Existing rows are not
		/// checked, so running it twice creates duplicates.
		/// </summary>
		public static void InsertDefaults()
		{
            insertDefault("Hardware");
            insertDefault("Electrical");
            insertDefault("Consumables");
            insertDefault("Miscellaneous");
            insertDefault("Mechanical");
            insertDefault("Tools");
            insertDefault("Refrigeration");
            insertDefault("Equipment");
        }

        private static void insertDefault(string description)
        {
            // Add() comes first, then Description is set, then Update() writes the row.
            TProductCategory c = new TProductCategory();
            c.Add();
            c.Description = description;
            c.Update();
        }
	}
}
