/*
 * Exposes a read-only TInvoice list, with a parameterless ClearInvoicesCachedFlag call declared
 * alongside it.
 */
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface IHasInvoices
    {
        #region Properties

        List<TInvoice> Invoices { get; }

        #endregion Properties

        #region Public Methods

        void ClearInvoicesCachedFlag();

        #endregion Public Methods
    }
}
