/*
 * Represents goods received outside stock control, as an IGoodsInward whose IsStockAllocation is
 * always false. Batch details such as batch reference, serial, carrier and dates are columns on
 * its own row, loaded by LoadDataSpecific, rather than coming from a separate batch object.
 * BuildResultSpecific then reads the purchase order, purchase order item, cylinder, adding user
 * and product. The report properties pass values through from these objects and return an empty
 * string, null or 1 when the related object is absent. The location shown for these goods is the
 * cylinder description.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Garrora.Interfaces;
using Garrora.Search;

namespace Garrora.Data.X {
	public class XNonStockGI : XBase, IGoodsInward {
		#region XDataBaseTable
		protected override string GetDatabaseTableName { get { return TConst.ObjectMetadata[typeof(TNonStockGI)].DatabaseTable; } }
		#endregion

		#region Constructor
		public XNonStockGI() : base() { }
		#endregion

		#region New
		public override TSearch GetSearchObject() { return new TNonStockGISearch(); }
		#endregion

		#region Properties
		/// <summary>
		/// Fixed at false for every instance; no column or related object changes it.
		/// </summary>
		public bool IsStockAllocation { get { return false; } }

		[GarroraReportOptions((true), (true), "Qty")]
		[XField("Quantity")]
		public decimal Quantity { get; private set; }
		/// <summary>
		/// Returns Quantity unchanged; no unit-of-purchase scaling is applied to it.
		/// </summary>
		[XPropertyDependency("this", "Quantity")]
		public decimal DisplayQuantity { 
			get { 
				return Quantity; 
			} 
		}

		[GarroraReportOptions((true), (true), "BIN Ref")]
		[XField("BINRef")]
		public string BINRef { get; private set; }

		/// <summary>
		/// Nullable, so this date can be empty, unlike the non-nullable dates held on a batch
		/// object.
		/// </summary>
		[GarroraReportOptions((true), (false), "Expiry Date")]
		[XField("ExpiryDate")]
		public DateTime? ExpiryDate { get; private set; }

		[GarroraReportOptions((true), (true), "Batch Ref")]
		[XField("BatchRef")]
		public string BatchRef { get; private set; }

		/// <summary>
		/// The column here is named Serial, not SerialNo as it is on a batch.
		/// </summary>
		[GarroraReportOptions((true), (true), "Serial")]
		[XField("Serial")]
		public string Serial { get; private set; }

		[GarroraReportOptions((true), (true), "Carrier")]
		[XField("Carrier")]
		public string Carrier { get; private set; }

		[GarroraReportOptions((true), (false), "Received Date")]
		[XField("ReceivedDate")]
		public DateTime? ReceivedDate { get; private set; }

		[GarroraReportOptions((true), (true), "Supplier")]
		[XPropertyDependency("PurchaseOrder", "SupplierName")]
		public string SupplierName {
			get {
				if (PurchaseOrder != null) return PurchaseOrder.SupplierName;
				return "";
			}
		}

		[GarroraReportOptions((true), (true), "Order Date")]
		[XPropertyDependency("PurchaseOrder", "OrderDate")]
		public DateTime? POOrderDate {
			get {
				if (PurchaseOrder != null) return PurchaseOrder.OrderDate;
				return null;
			}
		}

		[GarroraReportOptions((true), (true), "PO Number")]
		[XPropertyDependency("PurchaseOrder", "FullPONumber")]
		public string FullPONumber {
			get {
				if (PurchaseOrder != null) return PurchaseOrder.FullPONumber;
				return "";
			}
		}

		/// <summary>
		/// Null means no purchase order was loaded, which is different from a loaded order whose
		/// flag is false. The other three flag properties below follow the same three-way reading.
		/// </summary>
		[XPropertyDependency("PurchaseOrder", "Deleted")]
		public bool? PODeleted {
			get {
				if (PurchaseOrder != null) return PurchaseOrder.Deleted;
				return null;
			}
		}

		[XPropertyDependency("PurchaseOrder", "Archived")]
		public bool? POArchived {
			get {
				if (PurchaseOrder != null) return PurchaseOrder.Archived;
				return null;
			}
		}

		[XPropertyDependency("PurchaseOrderItem", "Deleted")]
		public bool? POItemDeleted {
			get {
				if (PurchaseOrderItem != null) return PurchaseOrderItem.Deleted;
				return null;
			}
		}

		[XPropertyDependency("PurchaseOrderItem", "Archived")]
		public bool? POItemArchived {
			get {
				if (PurchaseOrderItem != null) return PurchaseOrderItem.Archived;
				return null;
			}
		}

		/// <summary>
		/// Returns null rather than 0 when no purchase order item is loaded, so a missing item is
		/// not read as a zero-quantity order line.
		/// </summary>
		[GarroraReportOptions((true), (false), "PO Item Qty")]
		[XPropertyDependency("PurchaseOrderItem", "Quantity")]
		public decimal? POItemQty {
			get {
				if (PurchaseOrderItem != null) return PurchaseOrderItem.Quantity;
				return null;
			}
		}

		[GarroraReportOptions((true), (false), "PO Item Unit of Purchase")]
		[XPropertyDependency("PurchaseOrderItem", "UnitOfPurchase")]
		public int UnitOfPurchase {
			get {
				if (PurchaseOrderItem != null) return PurchaseOrderItem.UnitOfPurchase;
				return 1;
			}
		}

		[GarroraReportOptions((true), (false), "PO Item Description")]
		[XPropertyDependency("PurchaseOrderItem", "Description_PlainText")]
		public string POItemDescription {
			get {
				if (PurchaseOrderItem != null) return PurchaseOrderItem.Description_PlainText;
				return "";
			}
		}

		[GarroraReportOptions((true), (false), "PO Item Part Ref")]
		[XPropertyDependency("PurchaseOrderItem", "PartReference")]
		public string POItemPartReference {
			get {
				if (PurchaseOrderItem != null) return PurchaseOrderItem.PartReference;
				return "";
			}
		}

		/// <summary>
		/// Both purchase order links use left joins over active and archived rows, so goods from an
		/// archived order can still reach it. With no match the property stays null and the text
		/// properties above return their fallbacks.
		/// </summary>
		[XForeignKey("PurchaseOrderItem", "ID", "POItemID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
		public XPurchaseOrderItem PurchaseOrderItem { get; private set; }

		[XForeignKey("PurchaseOrder", "ID", "POID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
		public XPurchaseOrder PurchaseOrder { get; private set; }

		[GarroraReportOptions((true), (false), "Cylinder Description")]
		[XPropertyDependency("Cylinder", "Description")]
		public string CylinderDescription {
			get {
				if (Cylinder != null) return Cylinder.Description;
				return "";
			}
		}

		/// <summary>
		/// Depends on this object's own CylinderDescription, which in turn depends on Cylinder, so
		/// the location text follows the cylinder link.
		/// </summary>
		[GarroraReportOptions((true), (false), "Location")]
		[XPropertyDependency("this", "CylinderDescription")]
		public string LocationText {
			get {
				return CylinderDescription;
			}
		}

		[XForeignKey("User", "ID", "AddedUserID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
		public XUser AddedByUser { get; private set; }

		[GarroraReportOptions((true), (true), "Received By")]
		[XPropertyDependency("AddedByUser", "DisplayName")]
		public string AddedByUserText {
			get {
				if (AddedByUser != null) return AddedByUser.DisplayName;
				return "";
			}
		}

		[XForeignKey("Cylinder", "ID", "CylinderID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
		public XCylinder Cylinder { get; private set; }

		[GarroraReportOptions((true), (false), "Product Type")]
		[XPropertyDependency("Product", "ProductType")]
		public string ProductTypeText {
			get {
				if (Product != null) return Product.ProductType;
				return "";
			}
		}

		[XForeignKey("Product", "ID", "ProductID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
		public XProduct Product { get; private set; }
		#endregion

		#region BuildResult
		/// <summary>
		/// Reads each of the five related objects declared with foreign-key attributes. The
		/// pass-through properties return real values only once these are populated.
		/// </summary>
		internal override void BuildResultSpecific(string path, XStuff stuff) {
			ReadSingleton<XNonStockGI, XPurchaseOrder>(path, stuff, "PurchaseOrder", true);
			ReadSingleton<XNonStockGI, XPurchaseOrderItem>(path, stuff, "PurchaseOrderItem", true);
			ReadSingleton<XNonStockGI, XCylinder>(path, stuff, "Cylinder", true);
			ReadSingleton<XNonStockGI, XUser>(path, stuff, "AddedByUser", true);
			ReadSingleton<XNonStockGI, XProduct>(path, stuff, "Product", true);
		}
		#endregion

		#region LoadData
		/// <summary>
		/// Seven columns are matched by name. The purchase order flags and descriptions come from
		/// related objects, not columns, so they have no case here.
		/// </summary>
		protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems) {
			foreach (FieldItem fi in nonXBaseFieldItems) {
				switch (fi.FieldName) {
					case "Quantity":
						Quantity = XAssignValue(Quantity, dr[fi.Ordinal]);
						break;
					case "BINRef":
						BINRef = XAssignValue(BINRef, dr[fi.Ordinal]);
						break;
					case "ExpiryDate":
						ExpiryDate = XAssignValue(ExpiryDate, dr[fi.Ordinal]);
						break;
					case "BatchRef":
						BatchRef = XAssignValue(BatchRef, dr[fi.Ordinal]);
						break;
					case "Serial":
						Serial = XAssignValue(Serial, dr[fi.Ordinal]);
						break;
					case "Carrier":
						Carrier = XAssignValue(Carrier, dr[fi.Ordinal]);
						break;
					case "ReceivedDate":
						ReceivedDate = XAssignValue(ReceivedDate, dr[fi.Ordinal]);
						break;
				}
			}
		}
		#endregion
	}
}
