/*
 * Models a non-stock goods-inward row: a received product quantity with bin, batch, carrier,
 * serial, expiry and received date, linked by ID to a purchase order item, a purchase order and a
 * cylinder. Every field setter goes through propertyChangeChecks and afterPropertyChanged from
 * TBase, and each related record is loaded lazily on first read and remembered with a public
 * _CACHED flag. The static GetList overloads run SQL through TSuperBase.GetListStart and
 * GetListEnd and build one object per row with LoadData, and the date overloads then filter that
 * list in memory. UpdateSpecific and LoadDataSpecific map the same eleven columns to and from the
 * database.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.Common;
using Core.Exceptions;
using Garrora.Interfaces;

namespace Garrora.Data
{

	/// <summary>
	/// When KeepHistory attribute is true this class provides persistent storage in the database
	/// and optimistic concurrency checking.  Optimistic concurrency checks the data to be updated
	/// has not been updated or deleted since it was read.  If it has it will raise an exception.
	/// When KeepHistory attribute is false it is always updated and deleted regardless, this is
	/// suitable for transient objects, those who are not important enough to keep all previous versions.
	/// A combined record is kept in a generic history table and individual change items are created
	/// in mirror versions of the original tables.
	/// </summary>
	public class TNonStockGI : TBase, IGoodsInward
	{
		/// <summary>
		/// Both names are looked up once in TConst.ObjectMetadata by this type, and the two Object
		/// Framework overrides hand them to TBase.
		/// </summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TNonStockGI)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TNonStockGI)].FriendlyName;

		private int _CylinderID = 0;
		private int _ProductID = 0;
		private decimal _Quantity = 0;
		private string _BINRef = "";
		private System.DateTime? _ExpiryDate = null;
		private string _BatchRef = "";
		private string _Carrier = "";
		private string _Serial = "";
		private System.DateTime? _ReceivedDate = null;
		private int _POItemID = 0;
		private int _POID = 0;

		/// <summary>
		/// Each related record pairs a private field with a public flag marked GarroraCacheFlag; a
		/// getter loads at most once and then returns the field until the flag is cleared.
		/// </summary>
		private TProduct _Product = null;
		[GarroraCacheFlag()]
		public bool Product_CACHED = false;

		private TCylinder _Cylinder = null;
		[GarroraCacheFlag()]
		public bool Cylinder_CACHED = false;

		private TPurchaseOrderItem _POItem = null;
		[GarroraCacheFlag()]
		public bool POItem_CACHED = false;

		private TUser _AddedByUser = null;
		[GarroraCacheFlag()]
		public bool AddedByUser_CACHED = false;

		#region	Object Framework

		protected override string GetObjectFriendlyName
		{
			get { return FriendlyName; }
		}

		protected override string GetDatabaseTableName
		{
			get { return DatabaseTableName; }
		}

		#endregion

		#region	Field Properties

		public int CylinderID
		{
			get { return this._CylinderID; }
			set
			{
				if (propertyChangeChecks(this, this._CylinderID, value, "CylinderID"))
				{
					this._CylinderID = value;
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		public int ProductID
		{
			get { return this._ProductID; }
			set
			{
				if (propertyChangeChecks(this, this._ProductID, value, "ProductID"))
				{
					this._ProductID = value;
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		public int POID
		{
			get { return this._POID; }
			set
			{
				if (propertyChangeChecks(this, this._POID, value, "POID"))
				{
					this._POID = value;
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		public decimal Quantity
		{
			get { return this._Quantity; }
			set
			{
				if (propertyChangeChecks(this, this._Quantity, value, "Quantity"))
				{
					this._Quantity = value;
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		public DateTime? ExpiryDate
		{
			get { return this._ExpiryDate; }
			set
			{
				if (propertyChangeChecks(this, this._ExpiryDate, value, "ExpiryDate"))
				{
					this._ExpiryDate = value;
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		public DateTime? ReceivedDate
		{
			get { return this._ReceivedDate; }
			set
			{
				if (propertyChangeChecks(this, this._ReceivedDate, value, "ReceivedDate"))
				{
					this._ReceivedDate = value;
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		/// <summary>
		/// Unlike the ProductID and CylinderID setters, this one clears POItem_CACHED, so the next
		/// read of POItem loads the item for the new ID.
		/// </summary>
		public int POItemID
		{
			get { return this._POItemID; }
			set
			{
				if (propertyChangeChecks(this, this._POItemID, value, "POItemID"))
				{
					this._POItemID = value;
					POItem_CACHED = false;
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// The DatabaseFieldName attribute names the column this property maps to.
		/// </summary>
		[DatabaseFieldName("BINRef")]
		public string BINRef
		{
			get { return this._BINRef; }
			set
			{
				if (propertyChangeChecks(this, this._BINRef, value, "BINRef"))
				{
					this._BINRef = value;
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		[DatabaseFieldName("BatchRef")]
		public string BatchRef
		{
			get { return this._BatchRef; }
			set
			{
				if (propertyChangeChecks(this, this._BatchRef, value, "BatchRef"))
				{
					this._BatchRef = value;
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		[DatabaseFieldName("Carrier")]
		public string Carrier
		{
			get { return this._Carrier; }
			set
			{
				if (propertyChangeChecks(this, this._Carrier, value, "Carrier"))
				{
					this._Carrier = value;
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}

		[DatabaseFieldName("Serial")]
		public string Serial
		{
			get { return this._Serial; }
			set
			{
				if (propertyChangeChecks(this, this._Serial, value, "Serial"))
				{
					this._Serial = value;
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}

		#endregion

		#region	Sibling Properties

		/// <summary>
		/// When not cached the field is reset to null first, so an ID of 0 or a missing record both
		/// yield null; the flag is set either way, so a failed lookup is not retried on every read.
		/// </summary>
		public TProduct Product
		{
			get
			{
				if (!Product_CACHED)
				{
					_Product = null;
					if (ProductID > 0)
					{
						try
						{
							this._Product = new TProduct(ProductID, eReadOptions.Any_USE_WITH_CARE);
						}
						catch (RecordNotFoundException)
						{
						}
					}

					Product_CACHED = true;
				}
				return _Product;
			}
		}

		/// <summary>
		/// The flag is only set after a successful load with an ID above 0, so with ID 0 every read
		/// returns the current field; a RecordNotFoundException from TCylinder is not caught here
		/// and reaches the caller.
		/// </summary>
		public TCylinder Cylinder
		{
			get
			{
				if (!Cylinder_CACHED && this._CylinderID > 0)
				{
					this._Cylinder = new TCylinder(this.CylinderID, eReadOptions.Archived);
					this.Cylinder_CACHED = true;
				}
				return _Cylinder;
			}
		}

		/// <summary>
		/// For a cylinder with Description "Tank A" and SerialNumber "123" this yields "Tank A -
		/// (123)"; with no cylinder it yields an empty string.
		/// </summary>
		[GarroraReportOptions(true, true, "Cylinder")]
		public string CylinderDescription
		{
			get
			{
				if (Cylinder != null) return String.Format("{0} - ({1})", Cylinder.Description, Cylinder.SerialNumber);
				else return "";
			}
		}

		public string ProductTypeText
		{
			get
			{
				if (this.Product == null)
					return "";
				return this.Product.ProductTypeAsString;
			}
		}

		public TPurchaseOrderItem POItem
		{
			get
			{
				if (!POItem_CACHED)
				{
					_POItem = null;
					if (POItemID > 0)
					{
						try
						{
							this._POItem = new TPurchaseOrderItem(this._POItemID, eReadOptions.Any_USE_WITH_CARE);
						}
						catch (RecordNotFoundException)
						{
						}
					}

					POItem_CACHED = true;
				}
				return _POItem;
			}
		}

		/// <summary>
		/// Reached through POItem, so it is null whenever the item ID is 0 or the item record is
		/// missing.
		/// </summary>
		public TPurchaseOrder PO
		{
			get
			{
				if (this.POItem == null)
					return null;
				return this.POItem.PurchaseOrder;
			}
		}

		#endregion

		#region	Other Properties

		/// <summary>
		/// A non-stock receipt reports no stock allocation, and its display quantity is the stored
		/// Quantity unchanged.
		/// </summary>
		public bool IsStockAllocation
		{
			get { return false; }
		}
		public decimal DisplayQuantity
		{
			get { return Quantity; }
		}

		public int UnitOfPurchase
		{
			get
			{
				if (this.POItem == null)
					return 0;
				return this.POItem.UnitOfPurchase;
			}
		}
		public string POItemDescription
		{
			get
			{
				if (this.POItem == null)
					return "";
				return this.POItem.Description_PlainText;
			}
		}
		public string POItemPartReference
		{
			get
			{
				if (this.POItem == null)
					return "";
				return this.POItem.PartReference;
			}
		}

		/// <summary>
		/// "N/A" marks a receipt with no cylinder; otherwise the text matches CylinderDescription.
		/// </summary>
		public string LocationText
		{
			get
			{
				if (this.Cylinder == null)
					return "N/A";
				return this.CylinderDescription;
			}
		}

		public string AddedByUserText
		{
			get
			{
				if (this.AddedByUser == null)
					return "";
				return this.AddedByUser.DisplayName;
			}
		}

		/// <summary>
		/// Loads from AddedUserID with no ID check and no catch, so a failed read propagates and
		/// leaves the flag unset for another attempt.
		/// </summary>
		public TUser AddedByUser
		{
			get
			{
				if (!AddedByUser_CACHED)
				{
					_AddedByUser = new TUser(this.AddedUserID, eReadOptions.Any_USE_WITH_CARE);
					AddedByUser_CACHED = true;
				}
				return _AddedByUser;
			}
		}



		public string FullPONumber
		{
			get
			{
				if (PO == null) return "";
				return PO.FullPONumber;
			}
		}

		public string SupplierName
		{
			get
			{
				if (PO == null || PO.Company == null) return "";
				return PO.Company.DisplayName;
			}
		}

		/// <summary>
		/// Null when there is no purchase order or it has no order date.
		/// </summary>
		public DateTime? POOrderDate
		{
			get
			{
				if (PO == null) return null;
				if (PO.OrderDate == null) return null;
				return PO.OrderDate.Value;
			}
		}

		public decimal? POItemQty
		{
			get
			{
				if (POItem == null) return null;
				return POItem.Quantity;
			}
		}

		#endregion


		#region	Constructors

		/// <summary>
		/// The default constructor passes -1 so nothing is read; only a positive ID triggers
		/// ReadDatabase, after history keeping is switched off.
		/// </summary>
		public TNonStockGI() : this(-1, eReadOptions.none) { }
		public TNonStockGI(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
			_keepHistory = false;

			if (ItemID > 0) ReadDatabase();
		}

		#endregion

		#region	Collections Members

		public static List<TNonStockGI> GetList()
		{
			return GetList(Sql.Format("select * from {0} ", DatabaseTableName));
		}

		/// <summary>
		/// The POID filter is applied in SQL, so only matching rows are loaded.
		/// </summary>
		public static List<TNonStockGI> GetListByPO(int POID)
		{
			return GetList(Sql.Format("select * from {0} WHERE {0}.[POID] = {1} {!dad}", DatabaseTableName, POID));
		}

		/// <summary>
		/// Loads every row for the product, then filters in memory: with useDates and PODate the
		/// purchase order's OrderDate must lie within startDate and endDate inclusive; with
		/// useDates alone the date part of ReceivedDate is used; PODate without useDates is ignored
		/// and the full list is returned. The order date keeps its time while the received date is
		/// cut to midnight, so with endDate at midnight of a day, an order placed at 15:00 that day
		/// is dropped but a receipt at 15:00 that day is kept.
		/// </summary>
		public static List<TNonStockGI> GetListForProduct(bool useDates, bool PODate, DateTime startDate, DateTime endDate, int productID)
		{
			var l = GetList(Sql.Format("select * from {0} WHERE [ProductID]=" + productID.ToString() + " {!dad}", DatabaseTableName));
			if (useDates && PODate)
			{
				return l.FindAll(o => 
				{
					// Each nested test drops the row at the first missing link; a null OrderDate
					// makes both lifted comparisons false, so such rows are dropped too.
					if(o.POItem!=null)
						if (o.POItem.PurchaseOrder != null)
							if (o.POItem.PurchaseOrder.OrderDate >= startDate)
								if (o.POItem.PurchaseOrder.OrderDate <= endDate)
									return true;
					return false;
				} );
			}
			else if(useDates)
			{
				return l.FindAll(o =>
				{
					// The null test and HasValue test check the same thing; a row without a
					// received date is dropped.
					if (o.ReceivedDate!=null)
						if (o.ReceivedDate.HasValue)
							if (o.ReceivedDate.Value.Date >= startDate)
								if (o.ReceivedDate.Value.Date <= endDate)
									return true;
					return false;
				});
			}
			else
				return l;
		}

		/// <summary>
		/// Applies the same two date filters as GetListForProduct, but over every row the SQL
		/// returns.
		/// </summary>
		public static List<TNonStockGI> GetList(bool useDates, bool PODate, DateTime startDate, DateTime endDate)
		{
			var l = GetList(Sql.Format("select * from {0} WHERE 1=1 {!dad}", DatabaseTableName));
			if (useDates && PODate)
			{
				return l.FindAll(o =>
				{
					if (o.POItem != null)
						if (o.POItem.PurchaseOrder != null)
							if (o.POItem.PurchaseOrder.OrderDate >= startDate)
								if (o.POItem.PurchaseOrder.OrderDate <= endDate)
									return true;
					return false;
				});
			}
			else if (useDates)
			{
				return l.FindAll(o =>
				{
					if (o.ReceivedDate != null)
						if (o.ReceivedDate.HasValue)
							if (o.ReceivedDate.Value.Date >= startDate)
								if (o.ReceivedDate.Value.Date <= endDate)
									return true;
					return false;
				});
			}
			else
				return l;
		}

		/// <summary>
		/// GetListEnd runs in the finally block, so the reader is released on the early return for
		/// a null reader and on any exception; with maxRecordsToGet at -1 the break never fires and
		/// rows stay in reader order.
		/// </summary>
		static List<TNonStockGI> GetList(string sqlText)
		{
			var tmp = new TNonStockGI();    // used to access non-static definitions
			List<TNonStockGI> lst = new List<TNonStockGI>();
			var dbc = new DbContainer();
			int maxRecordsToGet = -1;
			try
			{
				dbc = TSuperBase.GetListStart(sqlText, delegate (TGetListArgs f) { return; });

				if (dbc.dataReader == null) return lst;

				int No = 0;
				while (dbc.dataReader.Read())
				{
					No++;
					tmp = new TNonStockGI();
					tmp.LoadData(dbc.dataReader);
					lst.Add(tmp);
					if (maxRecordsToGet >= 0 && No >= maxRecordsToGet) break;
				}
			}
			finally { TSuperBase.GetListEnd(dbc, delegate { }); }

			return lst;
		}
		#endregion

		#region	Delete Members

		/// <summary>
		/// Deletion is requested through the Archive method from TBase.
		/// </summary>
		protected override eDeleteMethod DeleteMethod() { return eDeleteMethod.Archive; }

		#endregion

		#region	Update Members

		/// <summary>
		/// Columns are only written when a property changed or a draft is saved; DoUpdate returns
		/// the row ID and updates the version number through the ref argument, which is copied back
		/// afterwards.
		/// </summary>
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList cols = new ArrayList();
			int localVersionNumber = VersionNumber;

			if (this.SomethingChanged | isDraft)
			{
				cols.Add(new TBase.columnInfo("ProductID", this.ProductID));
				cols.Add(new TBase.columnInfo("Quantity", this.Quantity));
				cols.Add(new TBase.columnInfo("BINRef", this.BINRef));
				cols.Add(new TBase.columnInfo("ExpiryDate", this.ExpiryDate));
				cols.Add(new TBase.columnInfo("BatchRef", this.BatchRef));
				cols.Add(new TBase.columnInfo("Carrier", this.Carrier));
				cols.Add(new TBase.columnInfo("Serial", this.Serial));
				cols.Add(new TBase.columnInfo("ReceivedDate", this.ReceivedDate));
				cols.Add(new TBase.columnInfo("POItemID", this.POItemID));
				cols.Add(new TBase.columnInfo("POID", this.POID));
				cols.Add(new TBase.columnInfo("CylinderID", this.CylinderID));

				ID = DoUpdate(cols, ref localVersionNumber, isDraft);
				VersionNumber = localVersionNumber;
			}
		}

		#endregion

		#region	Load Data member

		/// <summary>
		/// A missing column makes the reader indexer throw IndexOutOfRangeException, which is
		/// reported through MissingColumnError with the table name; fields assigned before the
		/// missing column keep their new values.
		/// </summary>
		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
				_ProductID = TBase.AssignValue(_ProductID, dr["ProductID"]);
				_Quantity = TBase.AssignValue(_Quantity, dr["Quantity"]);
				_BINRef = TBase.AssignValue(_BINRef, dr["BINRef"]);
				_ExpiryDate = TBase.AssignValue(_ExpiryDate, dr["ExpiryDate"]);
				_BatchRef = TBase.AssignValue(_BatchRef, dr["BatchRef"]);
				_Carrier = TBase.AssignValue(_Carrier, dr["Carrier"]);
				_Serial = TBase.AssignValue(_Serial, dr["Serial"]);
				_ReceivedDate = TBase.AssignValue(_ReceivedDate, dr["ReceivedDate"]);
				_POItemID = TBase.AssignValue(_POItemID, dr["POItemID"]);
				_POID = TBase.AssignValue(_POID, dr["POID"]);
				_CylinderID = TBase.AssignValue(_CylinderID, dr["CylinderID"]);
			}
			catch (IndexOutOfRangeException ex) { MissingColumnError(DatabaseTableName, ex.Message); }
		}

		#endregion
	}
}
