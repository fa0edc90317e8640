/*
 * Xero purchase order data: an optional contact Guid and a non-nullable delivery date.
 */
using System;

namespace Garrora.Accounting.Providers.XeroShared
{
    public interface IXeroPurchaseOrder
    {
        Nullable<Guid> ContactId { get; set; }
        DateTime DeliveryDate { get; set; }
    }
}
