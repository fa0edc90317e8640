/*
 * Bundles a stock-allocation item with its chosen batches, optional per-batch quantities, a
 * returns flag and an optional target quantity. The shorter constructors chain to the full one and
 * leave quantities and the target null. No constructor sets AreReturns, so it starts false.
 */
namespace Garrora.Stock;

using System.Collections.Generic;
using Garrora.Data;
using Garrora.Interfaces;

public class BatchInfoContainer
{
	public IHasStockAllocation Item;
	public bool AreReturns;
	public List<TBatchLocationLink> Batches;
	public List<decimal> Quantities;
	public decimal? TargetQty;
	public BatchInfoContainer(IHasStockAllocation item, List<TBatchLocationLink> batches) : this(item, batches, null)
	{
	}
	public BatchInfoContainer(IHasStockAllocation item, List<TBatchLocationLink> batches, List<decimal> quantities) : this(item, batches, quantities, null)
	{
	}
	public BatchInfoContainer(IHasStockAllocation item, List<TBatchLocationLink> batches, List<decimal> quantities, decimal? targetQty)
	{
		this.Item = item;
		this.Batches = batches;
		this.Quantities = quantities;
		this.TargetQty = targetQty;
	}
}
