/*
 * Exposes TPurchaseOrder records, a ClearPurchaseOrdersCachedFlag call and a TLinker.eLinkReason
 * named LinkToPOReason.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasPurchaseOrders
    {
        List<TPurchaseOrder> PurchaseOrders { get; }
        void ClearPurchaseOrdersCachedFlag();

        TLinker.eLinkReason LinkToPOReason { get; }
    }
}
