/*
 * Reserves and releases product stock against a document line, working on batch-location links
 * that each carry an AvailableQuantity. The list-based AllocateStock overloads decide how much to
 * move and where. Deallocation totals the existing allocation records per link and gives back from
 * links that still hold undispatched stock. Allocation walks the product's links, default location
 * first and then oldest first, until the target is met. Both paths end in the per-link
 * AllocateStock, which locks one link, writes a signed TStockAllocation record tagged with the
 * run's guid and adjusts the link's available quantity; positive amounts allocate and negative
 * ones deallocate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using Garrora.Data;
using System.Threading;

namespace Garrora.Stock
{
    public class Items
    {
        /// <summary>
        /// One entry per link that gave stock in an allocation run: the allocating path stores the
        /// batch-location link ID in ProductLocationID and the amount taken in Quantity.
        /// </summary>
        public class StockLocation
        {
            public int ProductLocationID;
            public decimal Quantity;
        }

        /// <summary>
        /// Filled only by the allocating path of the full AllocateStock: locations lists the links
        /// that gave stock and AllocationOkay mirrors its return value; the early-return and
        /// deallocating paths leave both untouched.
        /// </summary>
        public class StockLocationDetails
        {
            public StockLocation[] locations;
            public bool AllocationOkay;
        }

        public class StockRoutines
        {
            /// <summary>
            /// Running totals for one batch-location link built from its allocation records: Qty
            /// nets allocations against deallocations, DispatchedQty sums what was dispatched from
            /// the allocations counted.
            /// </summary>
            private class BatchQty
            {
                public int ProductionLocationLinkID;
                public decimal Qty;
                public decimal DispatchedQty;
            }

            /// <summary>
            /// Gives back up to AllocatedQuantity across the links named in stockAllocations and
            /// returns true when anything was released. With clearDispatchedQty set, each positive
            /// record's dispatched quantity is first reset to zero and saved, so that stock counts
            /// as undispatched and can be released.
            /// </summary>
            public static bool DeAllocateAll(decimal AllocatedQuantity, List<Garrora.Data.TStockAllocation> stockAllocations, String tableName, int ID, String parentTable, int parentID, String guid, int productAllocationID, bool clearDispatchedQty)
            {
                List<BatchQty> batchqtys = new List<BatchQty>();

                decimal Remaining = AllocatedQuantity;

                foreach (Garrora.Data.TStockAllocation sa in stockAllocations)
                {
                    // Negative records are deallocations and always lower their link's net total;
                    // records for the same link share one BatchQty.
                    if (sa.Quantity < 0)
                    {
                        BatchQty bq = batchqtys.Find(o => o.ProductionLocationLinkID == sa.BatchLocationLinkID);
                        if (bq == null)
                        {
                            bq = new BatchQty();
                            bq.ProductionLocationLinkID = sa.BatchLocationLinkID;
                            batchqtys.Add(bq);
                        }
                        bq.Qty += sa.Quantity;
                        continue;
                    }

                    if (clearDispatchedQty)
                    {
                        if (sa.NewDispatchedQuantity > 0)
                        {
                            sa.NewDispatchedQuantity = 0;
                            sa.SomethingChanged = true;
                            sa.Update();
                        }
                    }

                    // Only allocations with undispatched stock add to the link's totals, so fully
                    // dispatched ones can't be released.
                    if (sa.NewDispatchedQuantity < sa.Quantity)
                    {
                        BatchQty bq = batchqtys.Find(o => o.ProductionLocationLinkID == sa.BatchLocationLinkID);

                        if (bq == null)
                        {
                            bq = new BatchQty();
                            bq.ProductionLocationLinkID = sa.BatchLocationLinkID;
                            batchqtys.Add(bq);
                        }


                        bq.Qty += sa.Quantity;
                        bq.DispatchedQty += sa.NewDispatchedQuantity;
                    }

                }

                decimal allocated = 0;

                // allocated holds the negative total released so far, so Remaining + allocated is
                // what is still owed, and each link releases the smaller of that and its
                // undispatched net amount. Example: Remaining 5, link A net 3 with 1 dispatched
                // releases 2 (allocated -2); link B net 10 releases min(3, 10) = 3, allocated
                // reaches -5 and the loop stops.
                foreach (BatchQty bq in batchqtys)
                {
                    if (bq.Qty > 0 && bq.DispatchedQty < bq.Qty)
                    {
                        decimal Remaining2 = Remaining + allocated;
                        decimal Required = Remaining2 < bq.Qty - bq.DispatchedQty ? Remaining2 : (bq.Qty - bq.DispatchedQty);
                        // The per-link call gets a negative quantity, which it books in full and
                        // returns as a negative number, or 0 when the link can't be loaded or
                        // locked.
                        decimal a = AllocateStock(bq.DispatchedQty, tableName, ID, parentTable, parentID, guid, bq.ProductionLocationLinkID, Required * (-1), false, productAllocationID, false);
                        allocated += a;
                    }
                    // Checked after every link, skipped ones too, so a Remaining of 0 stops after
                    // the first link.
                    if (allocated <= (-1 * Remaining)) break;
                }
                // True when at least part of the amount was released, not only when all of it was.
                return (allocated < 0);
            }

            /// <summary>
            /// Forwards to the full version with no preferred links, no per-link quantities, and
            /// deallocations not treated as returns.
            /// </summary>
            public static bool AllocateStock(List<Garrora.Data.TStockAllocation> stockAllocations, String tableName, StockLocationDetails StockAllocationDetails, int ID, String parentTable, int parentID, TProduct Product, decimal Quantity, decimal AllocatedQuantity, String guid, int productAllocationID, int? locationID)
            {
                return AllocateStock(stockAllocations, tableName, StockAllocationDetails, ID, parentTable, parentID, Product, Quantity, AllocatedQuantity, guid, productAllocationID, null, null, false, locationID);
            }
            public static bool AllocateStock(List<Garrora.Data.TStockAllocation> stockAllocations, String tableName, StockLocationDetails StockAllocationDetails, int ID, String parentTable, int parentID, TProduct Product, decimal Quantity, decimal AllocatedQuantity, String guid, int productAllocationID, List<TBatchLocationLink> preferredAllocationLocationLinks)
            {
                return AllocateStock(stockAllocations, tableName, StockAllocationDetails, ID, parentTable, parentID, Product, Quantity, AllocatedQuantity, guid, productAllocationID, preferredAllocationLocationLinks, null, false, null);
            }
            /// <summary>
            /// Moves a line's allocation from AllocatedQuantity to Quantity: a lower target
            /// releases the difference, a higher one reserves it. preferredAllocationLocationLinks,
            /// when given, limits which links are used, and allocation_or_deallocate_Quantities
            /// caps each link by the entry at the same index, so the two lists must line up element
            /// for element. A positive locationID restricts allocation to links at that product
            /// location.
            /// </summary>
            public static bool AllocateStock(List<Garrora.Data.TStockAllocation> stockAllocations, String tableName, StockLocationDetails StockAllocationDetails, int ID, String parentTable, int parentID, TProduct Product, decimal Quantity, decimal AllocatedQuantity, String guid, int productAllocationID, List<TBatchLocationLink> preferredAllocationLocationLinks, List<decimal> allocation_or_deallocate_Quantities, bool deallocationsAreReturns, int? locationID)
            {
                bool isDeallocating = Quantity < AllocatedQuantity;

                bool stockallocationokay = true;
                int stockcount = 0;

                // Nothing to move; returns true without touching StockAllocationDetails.
                if (Quantity == AllocatedQuantity)
                {
                    return stockallocationokay;
                }

                // Same per-link netting as DeAllocateAll, limited to preferred links when a list
                // is given, and without clearing dispatched quantities.
                if (isDeallocating)
                {
                    List<BatchQty> batchqtys = new List<BatchQty>();

                    decimal Remaining = AllocatedQuantity - Quantity;

                    foreach (Garrora.Data.TStockAllocation sa in stockAllocations)
                    {
                        if (preferredAllocationLocationLinks == null || preferredAllocationLocationLinks.Find(X => X.ID == sa.BatchLocationLinkID) != null)
                        {
                            if (sa.Quantity < 0)
                            {
                                BatchQty bq = batchqtys.Find(o => o.ProductionLocationLinkID == sa.BatchLocationLinkID);
                                if (bq == null)
                                {
                                    bq = new BatchQty();
                                    bq.ProductionLocationLinkID = sa.BatchLocationLinkID;
                                    batchqtys.Add(bq);
                                }
                                bq.Qty += sa.Quantity;
                                continue;
                            }

                            if (sa.NewDispatchedQuantity < sa.Quantity)
                            {
                                BatchQty bq = batchqtys.Find(o => o.ProductionLocationLinkID == sa.BatchLocationLinkID);

                                if (bq == null)
                                {
                                    bq = new BatchQty();
                                    bq.ProductionLocationLinkID = sa.BatchLocationLinkID;
                                    batchqtys.Add(bq);
                                }

                                bq.Qty += sa.Quantity;
                                bq.DispatchedQty += sa.NewDispatchedQuantity;
                            }
                        }
                    }

                    decimal allocated = 0;

                    foreach (BatchQty bq in batchqtys)
                    {
                        if (bq.Qty > 0 && bq.DispatchedQty < bq.Qty)
                        {
                            decimal Remaining2 = Remaining + allocated;
                            decimal Required = Remaining2 < bq.Qty - bq.DispatchedQty ? Remaining2 : (bq.Qty - bq.DispatchedQty);

                            decimal allocation_or_deallocate_Quantity;
                            // A per-link cap can only lower Required; links not found in the
                            // preferred list keep the computed amount.
                            if (allocation_or_deallocate_Quantities != null)
                            {
                                TBatchLocationLink found = preferredAllocationLocationLinks.Find(xx => xx.ID == bq.ProductionLocationLinkID);
                                if (found != null)
                                {
                                    int index = preferredAllocationLocationLinks.IndexOf(found);
                                    allocation_or_deallocate_Quantity = allocation_or_deallocate_Quantities[index];
                                    if (allocation_or_deallocate_Quantity < Required)
                                    {
                                        Required = allocation_or_deallocate_Quantity;
                                    }
                                }
                            }


                            // deallocationsAreReturns makes the written records returns instead of
                            // plain deallocations.
                            decimal a = AllocateStock(bq.DispatchedQty, tableName, ID, parentTable, parentID, guid, bq.ProductionLocationLinkID, Required * (-1), false, productAllocationID, deallocationsAreReturns);

                            allocated += a;
                        }
                        if (allocated <= (-1 * Remaining)) break;
                    }
                    // True when anything was released; AllocationOkay is not written on this path.
                    stockallocationokay = (allocated < 0);

                }
                else
                {
                    // With no product nothing is allocated and the result stays true.
                    if (Product != null)
                    {
                        List<TBatchLocationLink> batchLocationLinks = TBatchLocationLink.GetList(Product.ID);
                        int deflocid = Settings.Products.Defaults.ProductLocationID;
                        
                        // Links at the configured default location come first, because false sorts
                        // before true in OrderBy, then each group runs oldest first by DateAdded;
                        // without a usable default the whole list is simply oldest first.
                        if (Settings.Products.DefaultProductLocation && deflocid > 0 && batchLocationLinks.Exists(o => o.ProductLocationID == deflocid))
                        {
                            batchLocationLinks = batchLocationLinks.OrderBy(o => o.ProductLocationID != deflocid).ThenBy(o => o.DateAdded).ToList();
                        }
                        else
                        {
                            batchLocationLinks.Sort(delegate (TBatchLocationLink a, TBatchLocationLink b)
                            {
                                return a.DateAdded.CompareTo(b.DateAdded);
                            });
                        }

                        Garrora.Data.TProduct prod = new Garrora.Data.TProduct(Product.ID, Garrora.Data.TBase.eReadOptions.Archived);

                        // Starts with one null slot; if no link gives stock the array stays that
                        // way.
                        StockAllocationDetails.locations = new StockLocation[1];

                        if (batchLocationLinks.Count > 0)
                        {
                            decimal Remaining;
                            Remaining = 0;
                            // Remaining tracks the total allocated so far, starting from what was
                            // already allocated, and rises toward Quantity as links give stock.
                            Remaining = AllocatedQuantity;

                            for (int i = 0; i < batchLocationLinks.Count; i++)
                            {
                                TBatchLocationLink blllink = batchLocationLinks[i];

                                // A link is skipped when it is outside the preferred list, when
                                // its per-link quantity is zero or less, or when locationID is
                                // positive and the link sits at a different product location.
                                bool validPreferredAllocationLocation = (preferredAllocationLocationLinks == null || preferredAllocationLocationLinks.Find(X => X.ID == blllink.ID) != null);
                                decimal? quantity_to_reallocate = null;
                                if (validPreferredAllocationLocation && preferredAllocationLocationLinks != null && allocation_or_deallocate_Quantities != null)
                                {
                                    TBatchLocationLink found = preferredAllocationLocationLinks.Find(X => X.ID == blllink.ID);
                                    int index = preferredAllocationLocationLinks.IndexOf(found);
                                    quantity_to_reallocate = allocation_or_deallocate_Quantities[index];
                                    if (quantity_to_reallocate.Value <= 0)
                                    {
                                        validPreferredAllocationLocation = false;
                                    }
                                }
                                if (validPreferredAllocationLocation && locationID.HasValue && locationID.Value > 0 && blllink.ProductLocationID != locationID.Value)
                                {
                                    validPreferredAllocationLocation = false;
                                }

                                // Once the target is reached the remaining links are still visited
                                // but do nothing.
                                if (validPreferredAllocationLocation && Remaining < Quantity)
                                {
                                    int id = blllink.ID;

                                    decimal allocated = 0;

                                    // Sums what has been dispatched from this link across the
                                    // given records, passed as the per-link call's first argument.
                                    foreach (Garrora.Data.TStockAllocation stockallocation in stockAllocations)
                                    {
                                        if (stockallocation.BatchLocationLinkID == blllink.ID)
                                        {
                                            allocated += stockallocation.NewDispatchedQuantity;
                                        }
                                    }

                                    // Asks for the whole shortfall, capped by the per-link
                                    // quantity when reallocating. Example: Quantity 10 with 4
                                    // already allocated asks link A for 6; if A has only 2
                                    // available it returns 2, Remaining becomes 6, and link B is
                                    // asked for 4.
                                    decimal tryToAllocate = Quantity - Remaining;

                                    if (quantity_to_reallocate.HasValue)
                                    {
                                        //we are reallocating
                                        if (quantity_to_reallocate.Value < tryToAllocate)
                                        {
                                            tryToAllocate = quantity_to_reallocate.Value;
                                        }
                                    }

                                    decimal quantity = AllocateStock(allocated, tableName, ID, parentTable, parentID, guid, id, tryToAllocate, false, productAllocationID, false);

                                    // Requested versus granted is audited for every link tried,
                                    // including ones that gave nothing.
                                    string msg = String.Format("Asked for {0}, allocated {1}", tryToAllocate, quantity);

                                    Garrora.Data.TAudit.Write(TConst.eAuditLevel.Information, TConst.AuditType.Stock, msg, blllink);

                                    if (quantity > 0)
                                    {
                                        // The array grows by one slot per link that gave stock.
                                        StockAllocationDetails.locations = (StockLocation[])Utils.ResizeArray(StockAllocationDetails.locations, stockcount + 1);
                                        StockAllocationDetails.locations[stockcount] = new StockLocation();
                                        StockAllocationDetails.locations[stockcount].ProductLocationID = id;
                                        StockAllocationDetails.locations[stockcount].Quantity = quantity;
                                        stockcount++;

                                    }
                                    Remaining += quantity;
                                }
                            }
                        }
                        else
                        {
                            // A product with no batch-location links fails; a shortfall across
                            // existing links still reports success.
                            stockallocationokay = false;
                        }
                    }
                    StockAllocationDetails.AllocationOkay = stockallocationokay;
                }

                return stockallocationokay;

            }

            private const bool FULL_ALLOCATION_ONLY = false;

            /// <summary>
            /// Books a signed quantity against one batch-location link and returns the amount
            /// booked: for a positive request the smaller of it and the link's available quantity,
            /// for a negative request the full amount, and 0 when the link is missing, empty or
            /// can't be locked, or when onlyAllowFullAllocation is set and the link holds less than
            /// asked. A null guid gets a fresh one so every record is tagged; a negative ID throws
            /// as draft mode.
            /// </summary>
            public static decimal AllocateStock(decimal totalDispatchedThisBatch, String tableName, int ID, String parentTable, int parentID, String guid, int batchLocationLinkID, decimal requiredQuantity, bool onlyAllowFullAllocation, int productAllocationID, bool isReturn)
            {
                if (guid == null)
                {
                    guid = Guid.NewGuid().ToString();
                }

                if (ID < 0)
                {
                    throw new Core.Exceptions.GarroraGeneralException("Cannot Allocate Stock when in draft mode");
                }

                decimal retn = 0;
                decimal allocatethis;

                TBatchLocationLink batchLocationLink = null;
                try
                {
                    batchLocationLink = new TBatchLocationLink(batchLocationLinkID, TBase.eReadOptions.Active);
                }
                catch (Core.Exceptions.RecordNotFoundException)
                {
                    return 0;
                }

                // Up to three lock attempts: Locked waits 100 ms and retries, NotFound reloads the
                // link and retries, any other lock error gives up with 0. The counter drops in
                // finally so every attempt counts whatever its outcome.
                int deadlockprevention = 3;
                while (deadlockprevention > 0 && !batchLocationLink.HaveLock)
                {
                    try
                    {
                        batchLocationLink.Lock(true);
                        // An empty link can't satisfy a positive request, so the lock is released
                        // at once and nothing is booked; deallocations still go ahead.
                        if (batchLocationLink.AvailableQuantity <= 0 && requiredQuantity > 0)
                        {
                            batchLocationLink.Unlock();
                            return 0;
                        }
                    }
                    catch (Core.Exceptions.GarroraLockException clex)
                    {
                        if (clex.ErrorNumber == Core.eLockExceptionType.Locked)
                        {
                            System.Threading.Thread.Sleep(100);
                        }
                        else if (clex.ErrorNumber == Core.eLockExceptionType.NotFound)
                        {
                            try
                            {
                                batchLocationLink = new TBatchLocationLink(batchLocationLinkID, TBase.eReadOptions.Active);
                            }
                            catch (Core.Exceptions.RecordNotFoundException)
                            {
                                return 0;
                            }
                        }
                        else
                        {
                            return 0;
                        }
                    }
                    finally
                    {
                        deadlockprevention--;
                    }
                }
                // Also reached when all three attempts failed; without the lock nothing is booked
                // and 0 is returned.
                if (batchLocationLink != null && batchLocationLink.ID > 0 && batchLocationLink.HaveLock)
                {
                    try
                    {
                        // Every call in this file passes false for onlyAllowFullAllocation, so
                        // this test always passes for them.
                        if (batchLocationLink.AvailableQuantity >= requiredQuantity || (onlyAllowFullAllocation == false))
                        {
                            if (requiredQuantity > 0)
                            {
                                // only if positive number do we check. needs allocating
                                // Less is available, allocate that.
                                if (batchLocationLink.AvailableQuantity < requiredQuantity)
                                {
                                    allocatethis = batchLocationLink.AvailableQuantity;
                                }
                                else
                                {
                                    allocatethis = requiredQuantity;
                                }
                            }
                            else
                            {
                                allocatethis = requiredQuantity; // negative numbers are just allocated by definition
                            }
                            // The record is saved first, then the link's available quantity drops
                            // by the signed amount, so a deallocation raises it. Example:
                            // available 7 and allocatethis -3 give 10.
                            if (allocatethis != 0)
                            {
                                Garrora.Data.TStockAllocation sa = new Garrora.Data.TStockAllocation();
                                sa.Add();

                                if (allocatethis < 0)
                                {
                                    if (isReturn)
                                    {
                                        sa.Reason = "Return";
                                        sa.Return = true;
                                    }
                                    else
                                    {
                                        sa.Reason = "Deallocation";
                                    }

                                }
                                else
                                    sa.Reason = "Allocation";
                                sa.DispatchedQuantity = 0;
                                sa.Quantity = allocatethis;
                                sa.BatchLocationLinkID = batchLocationLinkID;
                                sa.GUID = guid;
                                sa.ProductAllocationID = productAllocationID;

                                sa.ForeignParentTable = parentTable;
                                sa.ForeignParentID = parentID;
                                sa.ForeignItemTable = tableName;
                                sa.ForeignItemID = ID;

                                sa.Update();

                                batchLocationLink.AvailableQuantity -= allocatethis;
                                batchLocationLink.Update();
                            }
                            retn = allocatethis;
                        }
                    }
                    finally
                    {
                        // The lock is released even if saving the record or the link throws.
                        batchLocationLink.Unlock();
                    }
                }
                else
                {
                    retn = 0;
                }

                return retn;
            }
        }

    }

}
