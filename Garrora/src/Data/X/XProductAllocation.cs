/*
 * Represents a quantity of one product allocated, together with the stock allocations that fulfil
 * it. LoadDataSpecific reads the row's own columns, and BuildResultSpecific then reads the active
 * stock allocations and the product. Computed properties summarise those allocations: allocated
 * and dispatched totals, combined BIN references, and a per-batch-location summary that later
 * properties reduce to distinct serial numbers and BIN references. BINRef and BatchSummary are
 * computed once and cached on the instance, so the allocations must be populated before either is
 * first read.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using Garrora.Search;
using Garrora.Stock;

namespace Garrora.Data.X {
	public class XProductAllocation : XBase {
		#region XDataBaseTable
		protected override string GetDatabaseTableName { get { return TConst.ObjectMetadata[typeof(TProductAllocation)].DatabaseTable; } }
		#endregion

		#region Constructor
		public XProductAllocation() : base() { }
		#endregion

		#region New
		public override TSearch GetSearchObject() { return new TProductAllocationSearch(); }
		#endregion

		#region Properties
		[XForeignKey("Product", "ID", "ProductID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
		public XProduct Product { get; private set; }

		[XPropertyDependency("Product", "ProductCode")]
		public string ProductCode { get { return Product != null ? Product.ProductCode : string.Empty; } }

		[XPropertyDependency("Product", "WeightValue", "WeightUnit")]
		public string ProductWeight { get { return Product != null ? Product.WeightValue.ToString() + Product.WeightUnit : string.Empty; } }

		[XPropertyDependency("Product", "ProductCategoryDescription")]
		public string ProductCategory { get { return Product != null ? Product.ProductCategoryDescription : string.Empty; } }

		[XPropertyDependency("Product", "Description")]
		public string ProductDescription { get { return Product != null ? Product.Description : string.Empty; } }

		[XPropertyDependency("Product", "PackageDescription")]
		public string ProductPackageDescription { get { return Product != null ? Product.PackageDescription : string.Empty; } }

		[XField("ProductID")]
		public int ProductID { get; private set; }

		[XField("Quantity")]
		public decimal Quantity { get; private set; }

		/// <summary>
		/// Built from the allocations' own BINRef values across every allocation, unlike
		/// BINRefsCombined, which uses batch location links filtered by product and non-zero
		/// quantity.
		/// </summary>
		[XPropertyDependency("StockAllocations", "BINRef")]
		public string BINRef {
			get {
				if (!BINRef_CACHED) {
					List<string> binRefs = new List<string>();
					if (StockAllocations != null) {
						// Keeps the first occurrence of each non-empty reference in order. For
						// example, "A", "", "B", "A" give "A", then the separator, then "B".
						foreach (XStockAllocation o in StockAllocations.FindAll(_ => !string.IsNullOrEmpty(_.BINRef))) {
							if (!(binRefs.Contains(o.BINRef))) binRefs.Add(o.BINRef);
						}
					}
					StringBuilder sb = new StringBuilder();
					foreach (string s in binRefs) {
						if (sb.Length > 0) sb.Append(MULTIPLE_SEPARATOR);
						sb.Append(s);
					}
					_BINRef = sb.ToString();
					BINRef_CACHED = true;
				}
				return _BINRef;
			}
		}

		[XPropertyDependency("StockAllocations", "Quantity")]
		public decimal? StockAllocationQuantity {
			get {
				decimal? qty = null;
				if (StockAllocations != null) {
					foreach (XStockAllocation o in StockAllocations) {
						if (qty != null) qty += o.Quantity;
						else qty = o.Quantity;
					}
				}
				return qty;
			}
		}

		[XPropertyDependency("StockAllocations", "DispatchedQuantity")]
		public decimal? StockDispatchedQuantity {
			get {
				decimal? qty = null;
				if (StockAllocations != null) {
					foreach (XStockAllocation o in StockAllocations) {
						if (qty != null) qty += o.DispatchedQuantity;
						else qty = o.DispatchedQuantity;
					}
				}
				return qty;
			}
		}

		[XField("ControlsStock")]
		public bool ControlsStock { get; private set; }

		[XForeignKey("StockAllocation", "ProductAllocationID", "ID", eXReadOption.Active, eXJoinType.LEFT)]
		public List<XStockAllocation> StockAllocations { get; private set; }

		/// <summary>
		/// Cache for BINRef. Nothing here clears the flag, so the first joined string is kept.
		/// </summary>
		string _BINRef;
		bool BINRef_CACHED = false;

		[XPropertyDependency("this", "BatchSummary_SerialNumbers")]
		public string SerialNumbersCombined {
			get {
				StringBuilder sb = new StringBuilder();
				foreach (string s in BatchSummary_SerialNumbers) {
					sb.Append(sb.Length == 0 ? s : MULTIPLE_SEPARATOR + s);
				}
				return sb.ToString();
			}
		}

		[XPropertyDependency("this", "BatchSummary_BINRefs")]
		public string BINRefsCombined {
			get {
				StringBuilder sb = new StringBuilder();
				foreach (string s in BatchSummary_BINRefs) {
					sb.Append(sb.Length == 0 ? s : MULTIPLE_SEPARATOR + s);
				}
				return sb.ToString();
			}
		}

		/// <summary>
		/// Skips summary entries with no link or an empty serial, then removes duplicates; the
		/// combined text property above joins the result with the separator.
		/// </summary>
		[XPropertyDependency("this", "BatchSummary")]
		[XPropertyDependency("StockAllocations", "Serial")]
		public List<string> BatchSummary_SerialNumbers {
			get {
				return BatchSummary.FindAll(_ => _.BatchLocationLink != null && !string.IsNullOrEmpty(_.BatchLocationLink.SerialNo)).Select(_ => _.BatchLocationLink.SerialNo).Distinct().ToList<string>();
			}
		}

		[XPropertyDependency("this", "BatchSummary")]
		[XPropertyDependency("StockAllocations", "BINRef")]
		public List<string> BatchSummary_BINRefs {
			get {
				return BatchSummary.FindAll(_ => _.BatchLocationLink != null && !string.IsNullOrEmpty(_.BatchLocationLink.BINRef)).Select(_ => _.BatchLocationLink.BINRef).Distinct().ToList<string>();
			}
		}
		List<XBatchDispatchedQty> _BatchSummary;
		bool BatchSummary_CACHED = false;
		[XPropertyDependency("this", "ProductID")]
		[XPropertyDependency("StockAllocations", "BatchLocationLink_ProductID", "BatchLocationLinkID", "Quantity", "DispatchedQuantity")]
		public List<XBatchDispatchedQty> BatchSummary {
			get {
				if (!BatchSummary_CACHED) {
					_BatchSummary = new List<XBatchDispatchedQty>();
					if (StockAllocations != null) {
						// Only allocations whose link belongs to this allocation's product are
						// counted, so links for other products never enter the summary.
						foreach (XStockAllocation sa in StockAllocations.FindAll(_ => _.BatchLocationLink_ProductID == ProductID)) {
							XBatchDispatchedQty bd = _BatchSummary.Find(_ => _.BatchLocationLink.ID == sa.BatchLocationLinkID);
							if (bd == null) {
								bd = new XBatchDispatchedQty(
								   sa.BatchLocationLink,
								   sa.DispatchedQuantity,
								   sa.Quantity
								);
								_BatchSummary.Add(bd);
							} else {
								bd.Qty += sa.Quantity;
								bd.DispatchedQty += sa.DispatchedQuantity;
							}
						}
					}
					// Drops links whose summed quantity is zero. For example, allocations of 4 and
					// -4 on one link remove it, while 2 on another link is kept.
					_BatchSummary.RemoveAll(_ => _.Qty == 0);
					BatchSummary_CACHED = true;
				}
				return _BatchSummary;
			}
		}
		#endregion

		#region BuildResult
		internal override void BuildResultSpecific(string path, XStuff stuff) {
			// Reads the active stock allocations and then the product; the cached summaries above
			// depend on the allocations being read first.
			ReadList<XProductAllocation, XStockAllocation>(path, stuff, "StockAllocations", true);
			ReadSingleton<XProductAllocation, XProduct>(path, stuff, "Product", true);
		}
		#endregion

		#region LoadData
		protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems) {
			foreach (FieldItem fi in nonXBaseFieldItems) {
				switch (fi.FieldName) {
					case "Quantity":
						Quantity = XAssignValue(Quantity, dr[fi.Ordinal]);
						break;
					case "ControlsStock":
						ControlsStock = XAssignValue(ControlsStock, dr[fi.Ordinal]);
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
