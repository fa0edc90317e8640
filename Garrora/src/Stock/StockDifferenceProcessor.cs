/*
 * Compares an earlier snapshot of stock-controlling items with their current state and issues
 * matching deallocations and allocations through StockRoutines, all under one transaction id.
 * Items are matched by Item.ID. Items present only in the old snapshot are fully deallocated.
 * Items present only now are allocated. Items present in both either get a reallocation toward a
 * target quantity or, if their product changed, a full deallocation followed by a new allocation.
 * When no snapshot is given, only the final cache reset runs, and that reset always covers every
 * item passed in.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;
using Garrora.Interfaces;
using static Garrora.Stock.Items;

namespace Garrora.Stock;

public class StockDifferenceProcessor
{
	/// <summary>
	/// Captures an item's batch summary, product allocation, product id and quantity at
	/// construction time. Its stock allocations are passed through CloneShallow into a new list, so
	/// later additions to or removals from the item's list do not alter this snapshot's list. With
	/// no product allocation, PA_ProductID is -1 and PA_Qty is 0.
	/// </summary>
	public class DifferenceContainer
	{
		public IHasStockAllocation Item;
		public List<BatchDispatchedQty> AllocationInfo;
		public List<TStockAllocation> StockAllocations;
		public TProductAllocation ProductAllocation;
		public decimal PA_Qty;
		public int PA_ProductID;
		public DifferenceContainer(IHasStockAllocation item)
		{
			this.Item = item;
			this.AllocationInfo = item.BatchSummary;
			this.ProductAllocation = item.ProductAllocation;
			this.StockAllocations = new List<TStockAllocation>();
			foreach (TStockAllocation stockAllocation in item.StockAllocations)
			{
				this.StockAllocations.Add(stockAllocation.CloneShallow());
			}
			if (item.ProductAllocation == null)
			{
				this.PA_Qty = 0m;
				this.PA_ProductID = -1;
				return;
			}
			this.PA_Qty = item.ProductAllocation.Quantity;
			this.PA_ProductID = item.ProductAllocation.ProductID;
		}
	}
	/// <summary>
	/// When AUTO is true, allocations run regardless of each item's
	/// PerformAllocationDeallocationOnSave flag.
	/// </summary>
	public static void ProcessStockChanges(bool AUTO, List<IHasStockAllocation> Items, List<StockDifferenceProcessor.DifferenceContainer> ProductAllocationsSnapshot)
	{
		List<StockDifferenceProcessor.DifferenceContainer> newSnap = new List<StockDifferenceProcessor.DifferenceContainer>();
		// Deleted items, items that do not control stock, and items without a product allocation
		// are left out. Their entries from the old snapshot then count as removed and are
		// deallocated below.
		foreach (IHasStockAllocation item in Items.FindAll((IHasStockAllocation o) => !o.InMemoryDeleted))
		{
			if (item.ControlsStock)
			{
				if (item.ProductAllocation != null)
				{
					newSnap.Add(new StockDifferenceProcessor.DifferenceContainer(item));
				}
			}
		}
		// The same id tags every StockRoutines call in this pass.
		Guid guid = Guid.NewGuid();
		string transactionId = guid.ToString();
		if (ProductAllocationsSnapshot != null)
		{
			foreach (StockDifferenceProcessor.DifferenceContainer beforePA in ProductAllocationsSnapshot)
			{
				// A removed item is deallocated using the old snapshot's product allocation, its
				// cloned stock allocations and the allocated quantity for its old product id.
				if (newSnap.Find((StockDifferenceProcessor.DifferenceContainer o) => o.Item.ID == beforePA.Item.ID) == null)
				{
					StockRoutines.DeAllocateAll(beforePA.ProductAllocation.StockControl_GetAllocatedQtyForProductID(beforePA.PA_ProductID), beforePA.StockAllocations, TConst.ObjectMetadata[beforePA.Item.GetType()].DatabaseTable, beforePA.Item.ID, beforePA.Item.ParentObject._databaseTableName, beforePA.Item.ParentObject.ID, transactionId, beforePA.ProductAllocation.ID, true);
				}
			}
		}
		if (ProductAllocationsSnapshot != null)
		{
			foreach (StockDifferenceProcessor.DifferenceContainer currentPA in newSnap)
			{
				// A new item is allocated only when AUTO or its own flag allows it. It uses the
				// preferred batches when present, and otherwise the item's LocationID.
				if (ProductAllocationsSnapshot.Find((StockDifferenceProcessor.DifferenceContainer o) => o.Item.ID == currentPA.Item.ID) == null && (AUTO || currentPA.Item.PerformAllocationDeallocationOnSave))
				{
					if (currentPA.Item.PreferredBatchInfo != null)
					{
						StockRoutines.AllocateStock(currentPA.StockAllocations, TConst.ObjectMetadata[currentPA.Item.GetType()].DatabaseTable, currentPA.Item.StockAllocationDetails, currentPA.Item.ID, currentPA.Item.ParentObject._databaseTableName, currentPA.Item.ParentObject.ID, currentPA.Item.Product, currentPA.Item.Quantity, currentPA.Item.AllocatedQuantity, transactionId, currentPA.Item.ProductAllocation.ID, currentPA.Item.PreferredBatchInfo.Batches);
					}
					else
					{
						// The cast requires the item to implement IMaterialItem; otherwise it
						// throws InvalidCastException.
						StockRoutines.AllocateStock(currentPA.StockAllocations, TConst.ObjectMetadata[currentPA.Item.GetType()].DatabaseTable, currentPA.Item.StockAllocationDetails, currentPA.Item.ID, currentPA.Item.ParentObject._databaseTableName, currentPA.Item.ParentObject.ID, currentPA.Item.Product, currentPA.Item.Quantity, currentPA.Item.AllocatedQuantity, transactionId, currentPA.Item.ProductAllocation.ID, new int?(((IMaterialItem)currentPA.Item).LocationID));
					}
				}
			}
			foreach (StockDifferenceProcessor.DifferenceContainer currentPA in newSnap)
			{
				StockDifferenceProcessor.DifferenceContainer oldPA = ProductAllocationsSnapshot.Find((StockDifferenceProcessor.DifferenceContainer o) => o.Item.ID == currentPA.Item.ID);
				if (oldPA != null)
				{
					// For the same product, the target is PreferredBatchInfo.TargetQty when set,
					// and the item Quantity otherwise. For example, Quantity 5 with TargetQty 3
					// and 5 allocated reallocates toward 3.
					if (currentPA.PA_ProductID == oldPA.PA_ProductID)
					{
						decimal targetQuantity = currentPA.Item.Quantity;
						if (currentPA.Item.PreferredBatchInfo != null && currentPA.Item.PreferredBatchInfo.TargetQty.HasValue)
						{
							targetQuantity = currentPA.Item.PreferredBatchInfo.TargetQty.Value;
						}
						// Changed stock allocations are saved before any reallocation. The cache
						// flag is then cleared so the next read reloads them.
						foreach (TStockAllocation stockAllocation in currentPA.ProductAllocation.StockAllocations)
						{
							if (stockAllocation.SomethingChanged)
							{
								stockAllocation.Update();
							}
						}
						currentPA.ProductAllocation.StockAllocations_CACHED = false;
						// A reduction goes ahead even without AUTO or the flag. For example,
						// Quantity 4 with 6 allocated and both off still reallocates, because
						// Quantity is below AllocatedQuantity. Increases need AUTO or the flag.
						if (targetQuantity != currentPA.Item.AllocatedQuantity && (AUTO || currentPA.Item.PerformAllocationDeallocationOnSave || currentPA.Item.Quantity < currentPA.Item.AllocatedQuantity))
						{
							if (currentPA.Item.PreferredBatchInfo != null)
							{
								// Without per-batch quantities, only the batch list is passed.
								// Otherwise the quantities, the returns flag and a trailing null
								// are passed as well.
								if (currentPA.Item.PreferredBatchInfo.Quantities == null)
								{
									StockRoutines.AllocateStock(currentPA.StockAllocations, TConst.ObjectMetadata[currentPA.Item.GetType()].DatabaseTable, currentPA.Item.StockAllocationDetails, currentPA.Item.ID, currentPA.Item.ParentObject._databaseTableName, currentPA.Item.ParentObject.ID, currentPA.Item.Product, targetQuantity, currentPA.Item.AllocatedQuantity, transactionId, currentPA.Item.ProductAllocation.ID, currentPA.Item.PreferredBatchInfo.Batches);
								}
								else
								{
									StockRoutines.AllocateStock(currentPA.StockAllocations, TConst.ObjectMetadata[currentPA.Item.GetType()].DatabaseTable, currentPA.Item.StockAllocationDetails, currentPA.Item.ID, currentPA.Item.ParentObject._databaseTableName, currentPA.Item.ParentObject.ID, currentPA.Item.Product, targetQuantity, currentPA.Item.AllocatedQuantity, transactionId, currentPA.Item.ProductAllocation.ID, currentPA.Item.PreferredBatchInfo.Batches, currentPA.Item.PreferredBatchInfo.Quantities, currentPA.Item.PreferredBatchInfo.AreReturns, null);
								}
							}
							else
							{
								// With no preferred batch info, targetQuantity equals Quantity, so
								// passing Quantity here is the same value.
								StockRoutines.AllocateStock(currentPA.StockAllocations, TConst.ObjectMetadata[currentPA.Item.GetType()].DatabaseTable, currentPA.Item.StockAllocationDetails, currentPA.Item.ID, currentPA.Item.ParentObject._databaseTableName, currentPA.Item.ParentObject.ID, currentPA.Item.Product, currentPA.Item.Quantity, currentPA.Item.AllocatedQuantity, transactionId, currentPA.Item.ProductAllocation.ID, new int?(((IMaterialItem)currentPA.Item).LocationID));
							}
						}
					}
					else
					{
						// When the product changed, everything under the old product is
						// deallocated first. The new product is then allocated only if AUTO or the
						// item's flag allows it.
						StockRoutines.DeAllocateAll(oldPA.ProductAllocation.StockControl_GetAllocatedQtyForProductID(oldPA.PA_ProductID), oldPA.StockAllocations, TConst.ObjectMetadata[oldPA.Item.GetType()].DatabaseTable, oldPA.Item.ID, oldPA.Item.ParentObject._databaseTableName, oldPA.Item.ParentObject.ID, transactionId, oldPA.ProductAllocation.ID, true);
						if (AUTO || currentPA.Item.PerformAllocationDeallocationOnSave)
						{
							if (currentPA.Item.PreferredBatchInfo != null)
							{
								StockRoutines.AllocateStock(currentPA.StockAllocations, TConst.ObjectMetadata[currentPA.Item.GetType()].DatabaseTable, currentPA.Item.StockAllocationDetails, currentPA.Item.ID, currentPA.Item.ParentObject._databaseTableName, currentPA.Item.ParentObject.ID, currentPA.Item.Product, currentPA.Item.Quantity, currentPA.Item.AllocatedQuantity, transactionId, currentPA.Item.ProductAllocation.ID, currentPA.Item.PreferredBatchInfo.Batches);
							}
							else
							{
								StockRoutines.AllocateStock(currentPA.StockAllocations, TConst.ObjectMetadata[currentPA.Item.GetType()].DatabaseTable, currentPA.Item.StockAllocationDetails, currentPA.Item.ID, currentPA.Item.ParentObject._databaseTableName, currentPA.Item.ParentObject.ID, currentPA.Item.Product, currentPA.Item.Quantity, currentPA.Item.AllocatedQuantity, transactionId, currentPA.Item.ProductAllocation.ID, new int?(((IMaterialItem)currentPA.Item).LocationID));
							}
						}
					}
				}
			}
		}
		// This loop covers all items, including deleted ones, so every product allocation's stock
		// list is reloaded on next access.
		foreach (IHasStockAllocation item in Items)
		{
			if (item.ProductAllocation != null)
			{
				item.ProductAllocation.StockAllocations_CACHED = false;
			}
		}
	}
}
