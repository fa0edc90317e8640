/*
 * Represents one link row that ties a product to a product location, with a bin reference and a
 * reorder level and quantity, mapped through TBase like the other data records. The scalar columns
 * are loaded by LoadDataSpecific and written by UpdateSpecific. The Product and ProductLocation
 * properties lazily build their objects from the stored IDs on first read and keep them until the
 * matching public cache flag is cleared. The static list methods build SQL filtered by product, by
 * location or by both, and pass it to a private reader loop that attaches the given parent object
 * to each result. Root walks up toward the owning TProduct.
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
    public class TProductLocationLink : TBase
    {
		// Shared database table and object friendly name values, allow foer static access to thesee properties
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TProductLocationLink)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TProductLocationLink)].FriendlyName;
		
        /// <summary>
        /// Both IDs default to 0, which the lazy getters treat as no link. The reorder fields are
        /// never stored below 0 through their setters.
        /// </summary>
        private int 				_ProductID;
        private int 				_ProductLocationID;
        private string 				_BINRef;
        private decimal 			_ReOrderLevel;
        private decimal 			_ReOrderQty;

        // Declare temp vars for child properties
        private TProduct 			    _Product;
        /// <summary>
        /// While this flag is true, the Product getter returns _Product as stored. Setting it to
        /// false makes the next read reload from ProductID.
        /// </summary>
        [GarroraCacheFlag]
        public bool                     Product_CACHED = false;

        private TProductLocation 		    _ProductLocation;
        [GarroraCacheFlag]
        public bool                     ProductLocation_CACHED = false;

        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }

        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        [DataMember]
        public int ProductID
        {
            get { return _ProductID; }
            set
            {
                if (propertyChangeChecks(this, _ProductID, value))
                {
                    _ProductID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public int ProductLocationID
        {
            get { return _ProductLocationID; }
            set
            {
                if (propertyChangeChecks(this, _ProductLocationID, value))
                {
                    _ProductLocationID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("BINRef")]
        [DataMember]
        public string BINRef
        {
            get { return _BINRef; }
            set
            {
                if (propertyChangeChecks(this, _BINRef, value))
                {
                    _BINRef = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [DataMember]
        public decimal ReOrderLevel
        {
            get { return _ReOrderLevel; }
            set
            {
                if (propertyChangeChecks(this, _ReOrderLevel, value))
                {
                    // The clamp runs after propertyChangeChecks has compared the raw value. For
                    // example, setting -5 while the level is already 0 still stores 0 and calls
                    // afterPropertyChanged.
                    if (value < 0)
                        value = 0;
                    _ReOrderLevel = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [DataMember]
        public decimal ReOrderQty
        {
            get { return _ReOrderQty; }
            set
            {
                if (propertyChangeChecks(this, _ReOrderQty, value))
                {
                    if (value < 0)
                        value = 0;
                    _ReOrderQty = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

		public TProduct Product
		{
			get
			{
				// A ProductID of 0 or less gives null without a query. A RecordNotFoundException
				// also leaves _Product null, but the flag is still set, so a missing product is
				// not looked up again until Product_CACHED is cleared.
				if (!Product_CACHED)
				{
					_Product = null;

					if (ProductID > 0)
					{
						try
						{
							_Product = new TProduct(ProductID, eReadOptions.Archived);
						}
						catch (Core.Exceptions.RecordNotFoundException)
						{
							// Ignore missing records
						}
					}

					Product_CACHED = true;
				}

				return _Product;
			}
			// Assignments are discarded; the product changes only through ProductID and the cache
			// flag.
			set {}
		}

		public TProductLocation ProductLocation
		{
			get
			{
				if (!ProductLocation_CACHED)
				{
					_ProductLocation = null;

					if (ProductLocationID > 0)
					{
						try
						{
							// The loaded location is given this link's ProductID before it is
							// cached.
							_ProductLocation = new TProductLocation(ProductLocationID, eReadOptions.Archived);
                            if (_ProductLocation != null)
                            {
                                _ProductLocation.ProductID = ProductID;
                            }
						}
						catch (Core.Exceptions.RecordNotFoundException)
						{
							// Ignore missing records
						}
					}

					ProductLocation_CACHED = true;
				}

				return _ProductLocation;
			}
			set {}
		}

        public TProductLocationLink CloneShallow()
        {
            // MemberwiseClone copies field values, so the clone shares the same cached Product and
            // ProductLocation objects and starts with the same cache flags.
            return (TProductLocationLink)this.MemberwiseClone();
        }
        public TProductLocationLink() : this(-1, eReadOptions.none) {}
        public TProductLocationLink(int ItemID, eReadOptions opt) : base(ItemID, opt) 
		{
            // Links are created without object locking and without history, and only a positive
            // ItemID triggers a read.
            UseLockingForThisObject = false;
			_keepHistory = false;
			if (ItemID > 0) ReadDatabase();
		}

        public override TBase Root
        {
            // FindRoot is asked for a TProduct, so the root is the owning product and not this
            // link.
            get { return FindRoot(typeof(TProduct)); }
        }

		public static List<TProductLocationLink> GetListForProduct(int productID, TBase parentObject)
		{
			// The private GetList attaches parentObject to each result, and Sql.Format expands
			// {!dad}.
			return GetList(Sql.Format("select * from {0} where [ProductID]={1} {!dad}", DatabaseTableName, productID), parentObject);
		}

        public static List<TProductLocationLink> GetListForLocation(int locationID, TBase parentObject)
        {
            return GetList(Sql.Format("select * from {0} where [ProductLocationID]={1} {!dad}", DatabaseTableName, locationID), parentObject);
        }

        public static List<TProductLocationLink> GetListForLocationAndProduct(int locationID, int productID, TBase parentObject)
        {
            return GetList(Sql.Format("select * from {0} where [ProductLocationID]={1} AND [ProductID]={2} {!dad}", DatabaseTableName, locationID, productID), parentObject);
        }

        public static List<TProductLocationLink> GetList()
        {
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName), null);
        }

        public static List<TProductLocationLink> GetListByProductLocationForeignID(int foreignID, string foreignTable)
        {
            // Rows are filtered by the joined location's ForeignID and ForeignTable. Because the
            // WHERE clause tests the joined table, links with no matching location are dropped
            // despite the LEFT JOIN. This method uses the inherited generic GetList, so no parent
            // object is attached.
            return GetList<TProductLocationLink>(Sql.Format("SELECT * FROM {0} "
                        + "LEFT JOIN {1} ON {1}.ID = {0}.ProductLocationID "
                        + "where {1}.ForeignID = {2} "
                        + "AND ForeignTable = '{3}' "
                        + "{!dad}", true, DatabaseTableName, new object[] { DatabaseTableName, TProductLocation.DatabaseTableName, foreignID, foreignTable }));

        }

        private static List<TProductLocationLink> GetList(string sqlText, TBase parentObject)
		{
			TProductLocationLink obj = new TProductLocationLink();
			List<TProductLocationLink> list = new List<TProductLocationLink>();
			TSuperBase.DbContainer db = new TSuperBase.DbContainer();
			// With maxRows at -1 the break never fires and every row is read; a non-negative value
			// would stop after that many objects.
			int maxRows = -1;

            try
            {

                // db starts as a fresh container, so the finally block has something to pass to
                // GetListEnd even if GetListStart throws. GetListEnd runs whether or not reading
                // succeeds.
                db = GetListStart(sqlText);
                if (db.dataReader != null)
                {
                    int count = 0;
                    while (db.dataReader.Read())
                    {
                        count++;
                        obj = new TProductLocationLink();
                        obj.LoadData(db.dataReader);
                        obj.ParentObject = parentObject;
                        list.Add(obj);
                        if (maxRows >= 0 && count >= maxRows)
                            break;
                    }
                }
            }
            finally
            {    
                GetListEnd(db);
            }
            return list;
		}
        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList values = new ArrayList();
			int versionNumber = VersionNumber;
			
			// All five columns are written together, and only when something changed or a draft is
			// being saved. DoUpdate supplies the ID to keep and may update versionNumber through
			// the ref parameter, which is then copied back.
			if (SomethingChanged || isDraft)
			{
				values.Add(new columnInfo("ProductID", ProductID));
				values.Add(new columnInfo("ProductLocationID", ProductLocationID));
				values.Add(new columnInfo("BINRef", BINRef));
				values.Add(new columnInfo("ReOrderLevel", ReOrderLevel));
				values.Add(new columnInfo("ReOrderQty", ReOrderQty));

				ID = DoUpdate(values, ref versionNumber, isDraft);
				VersionNumber = versionNumber;
			}
		}

		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
				// A column missing from the reader throws IndexOutOfRangeException, which is
				// reported through MissingColumnError. The fields after the missing column keep
				// their previous values.
				_ProductID = AssignValue(_ProductID, dr["ProductID"]);
				_ProductLocationID = AssignValue(_ProductLocationID, dr["ProductLocationID"]);
				_BINRef = AssignValue(_BINRef, dr["BINRef"]);
				_ReOrderLevel = AssignValue(_ReOrderLevel, dr["ReOrderLevel"]);
				_ReOrderQty = AssignValue(_ReOrderQty, dr["ReOrderQty"]);
			}
			catch (IndexOutOfRangeException e)
			{
				MissingColumnError(DatabaseTableName, e.Message);
			}
		}
    }
}
