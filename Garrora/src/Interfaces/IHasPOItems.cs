/*
 * Exposes a TPurchaseOrderItem list, a nullable OrderedQty and a parameterless
 * ClearPOItemsCACHEDFlag call that returns nothing.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasPOItems
    {
        #region Properties

        List<TPurchaseOrderItem> POItems { get; }

        decimal? OrderedQty { get; }

        #endregion Properties

        #region Public Methods

        void ClearPOItemsCACHEDFlag();

        #endregion Public Methods
    }
}
