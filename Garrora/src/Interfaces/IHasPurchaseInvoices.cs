/*
 * Exposes a read-only TPurchaseInvoice list, with a parameterless ClearPurchaseInvoicesCachedFlag
 * call declared alongside it that returns nothing.
 */
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface IHasPurchaseInvoices
    {
        #region Public Methods

        void ClearPurchaseInvoicesCachedFlag();

        #endregion Public Methods

        #region Public Properties

        List<TPurchaseInvoice> PurchaseInvoices { get; }

        #endregion Public Properties
    }
}
