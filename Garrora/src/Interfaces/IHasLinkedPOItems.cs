/*
 * Exposes a read-only list of TPurchaseOrderItem entries named POItems.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasLinkedPOItems
    {
        #region Properties

        List<TPurchaseOrderItem> POItems { get; }

        #endregion Properties
    }
}
