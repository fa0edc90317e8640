/*
 * Represents stock of one batch held at one product location, with quantities read from its own
 * row and descriptive fields pulled from related objects. LoadDataSpecific fills the row's columns
 * first. BuildResultSpecific then reads the related location, batch and product and the list of
 * stock allocations, and the pass-through properties return an empty string or null while a
 * related object is missing. PhysicalQuantity is OriginalQuantity less two totals that are summed
 * lazily from the stock allocations and cached on this instance, so those allocations must be in
 * place before either total is first read.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Garrora.Search;

namespace Garrora.Data.X {
	public class XBatchLocationLink : XBase {
		#region XDataBaseTable
		protected override string GetDatabaseTableName { get { return TConst.ObjectMetadata[typeof(TBatchLocationLink)].DatabaseTable; } }
		#endregion

		#region New
		public override TSearch GetSearchObject() { return new TBatchLocationLinkSearch(); }
		#endregion

		#region Properties
		[XField("ProductID")]
		public int ProductID { get; private set; }

		[XField("ProductLocationID")]
		public int ProductLocationID { get; private set; }

		[GarroraReportOptions((true), (true), "Available Qty")]
		[XField("AvailableQuantity")]
		public decimal AvailableQuantity { get; private set; }

		[GarroraReportOptions((true), (true), "Original Qty")]
		[XField("OriginalQuantity")]
		public decimal OriginalQuantity { get; private set; }

		/// <summary>
		/// Worked example: original 100, dispatched 30 and adjustment 5 give 65. The dependency
		/// attribute lists all three inputs, including the two totals computed from allocations
		/// further down.
		/// </summary>
		[GarroraReportOptions((true), (true), "Physical Qty")]
		[XPropertyDependency("this", "AdjustmentQuantity", "OriginalQuantity", "DispatchedQuantity")]
		public decimal PhysicalQuantity {
			get {
				return OriginalQuantity - DispatchedQuantity - AdjustmentQuantity;
			}
		}

		[GarroraReportOptions((true), (true), "BIN Ref")]
		[XField("BINRef")]
		public string BINRef { get; private set; }

		/// <summary>
		/// Left join over active and archived locations, so a link whose location was archived can
		/// still reach it; with no match the property stays null and LocationDescription returns an
		/// empty string.
		/// </summary>
		[XForeignKey("ProductLocation", "ID", "ProductLocationID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
		public XProductLocation ProductLocation { get; private set; }

		[GarroraReportOptions((true), (true), "Location")]
		[XPropertyDependency("ProductLocation", "Description")]
		public string LocationDescription {
			get {
				if (ProductLocation != null) return ProductLocation.Description;
				return "";
			}
		}

		[XForeignKey("Batch", "ID", "BatchID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
		public XBatch Batch { get; private set; }

		[GarroraReportOptions((true), (false), "Carrier")]
		[XPropertyDependency("Batch", "Carrier")]
		public string Carrier {
			get {
				if (Batch != null) return Batch.Carrier;
				return "";
			}
		}

		[GarroraReportOptions((true), (true), "Serial")]
		[XPropertyDependency("Batch", "SerialNo")]
		public string SerialNo {
			get {
				if (Batch != null) return Batch.SerialNo;
				return "";
			}
		}

		[GarroraReportOptions((true), (true), "Batch Ref")]
		[XPropertyDependency("Batch", "BatchRef")]
		public string BatchRef {
			get {
				if (Batch != null) return Batch.BatchRef;
				return "";
			}
		}

		/// <summary>
		/// Nullable so that a link with no batch loaded reports null rather than a default date,
		/// even though the batch itself holds non-nullable dates.
		/// </summary>
		[GarroraReportOptions((true), (false), "Received Date")]
		[XPropertyDependency("Batch", "ReceivedDate")]
		public DateTime? ReceivedDate {
			get {
				if (Batch != null) return Batch.ReceivedDate;
				return null;
			}
		}

		[GarroraReportOptions((true), (false), "Expiry Date")]
		[XPropertyDependency("Batch", "ExpiryDate")]
		public DateTime? ExpiryDate {
			get {
				if (Batch != null) return Batch.ExpiryDate;
				return null;
			}
		}

		[GarroraReportOptions((true), (false), "Product Type")]
		[XPropertyDependency("Product", "ProductType")]
		public string ProductType {
			get {
				if (Product != null) return Product.ProductType;
				return "";
			}
		}

		[GarroraReportOptions((true), (false), "Product Code")]
		[XPropertyDependency("Product", "ProductCode")]
		public string ProductCode {
			get {
				if (Product != null) return Product.ProductCode;
				return "";
			}
		}

		[GarroraReportOptions((true), (false), "Product Desc")]
		[XPropertyDependency("Product", "Description")]
		public string ProductDescription {
			get {
				if (Product != null) return Product.Description;
				return "";
			}
		}

		[XForeignKey("Product", "ID", "ProductID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
		public XProduct Product { get; private set; }

		/// <summary>
		/// Unlike the singletons, the key pair points the other way (the allocation's
		/// BatchLocationLinkID against this row's ID), which is why this is a list. Only active
		/// allocations are requested, not archived ones.
		/// </summary>
		[XForeignKey("StockAllocation", "BatchLocationLinkID", "ID", eXReadOption.Active, eXJoinType.LEFT)]
		public List<XStockAllocation> StockAllocations { get; private set; }

		/// <summary>
		/// Backing value and flag for AdjustmentQuantity. Nothing here clears the flag, so the
		/// first computed total stays for the life of this object.
		/// </summary>
		decimal _AdjustmentQuantity;
		bool AdjustmentQuantity_CACHED = false;
		[XPropertyDependency("StockAllocations", "Quantity", "Adjustment")]
		public decimal AdjustmentQuantity {
			get {
				if (!AdjustmentQuantity_CACHED) {
					_AdjustmentQuantity = default(decimal);
					if (StockAllocations != null) {
						// Sums Quantity over allocations flagged Adjustment only. For example,
						// allocations of 2 (adjustment), 3 (adjustment) and 10 (not) give 5. With
						// no allocation list the total stays 0.
						_AdjustmentQuantity = StockAllocations.FindAll(o => o.Adjustment).Sum(o => o.Quantity);
					}
					AdjustmentQuantity_CACHED = true;
				}
				return _AdjustmentQuantity;
			}
		}

		decimal _DispatchedQuantity;
		bool DispatchedQuantity_CACHED = false;
		[GarroraReportOptions((true), (false), "Dispatched Qty")]
		[XPropertyDependency("StockAllocations", "DispatchedQuantity", "OutgoingStock")]
		public decimal DispatchedQuantity {
			get {
				if (!DispatchedQuantity_CACHED) {
					_DispatchedQuantity = default(decimal);
					if (StockAllocations != null) {
						// Unlike the adjustment total, this sums each outgoing allocation's
						// DispatchedQuantity, not its Quantity, so the two totals read different
						// fields of the same allocations.
						_DispatchedQuantity = StockAllocations.FindAll(o => o.OutgoingStock).Sum(o => o.DispatchedQuantity);
					}
					DispatchedQuantity_CACHED = true;
				}
				return _DispatchedQuantity;
			}
		}
		#endregion

		#region BuildResult
		internal override void BuildResultSpecific(string path, XStuff stuff) {
			// Reads the three singletons and the allocation list for this object at the given
			// path. The allocations are the input for AdjustmentQuantity and DispatchedQuantity.
			ReadSingleton<XBatchLocationLink, XProductLocation>(path, stuff, "ProductLocation", true);
			ReadSingleton<XBatchLocationLink, XBatch>(path, stuff, "Batch", true);
			ReadSingleton<XBatchLocationLink, XProduct>(path, stuff, "Product", true);
			ReadList<XBatchLocationLink, XStockAllocation>(path, stuff, "StockAllocations", true);
		}
		#endregion

		#region LoadData
		/// <summary>
		/// The computed quantities are not columns and so have no case here; any unmatched name
		/// leaves its property at the default.
		/// </summary>
		protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems) {
			foreach (FieldItem fi in nonXBaseFieldItems) {
				switch (fi.FieldName) {
					case "BINRef":
						BINRef = XAssignValue(BINRef, dr[fi.Ordinal]);
						break;
					case "ProductLocationID":
						ProductLocationID = XAssignValue(ProductLocationID, dr[fi.Ordinal]);
						break;
					case "AvailableQuantity":
						AvailableQuantity = XAssignValue(AvailableQuantity, dr[fi.Ordinal]);
						break;
					case "OriginalQuantity":
						OriginalQuantity = XAssignValue(OriginalQuantity, dr[fi.Ordinal]);
						break;
					case "ProductID":
						ProductID = XAssignValue(ProductID, dr[fi.Ordinal]);
						break;
				}
			}
		}
		#endregion
	}
}
