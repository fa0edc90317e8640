/*
 * Exposes a mixed list of ISalesInvoiceOrCredit items and a ClearInvoicesAndCreditsCachedFlag
 * call.
 */
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasInvoicesAndCredits
    {
        #region Public Methods

        void ClearInvoicesAndCreditsCachedFlag();

        List<ISalesInvoiceOrCredit> InvoicesAndCredits { get; }

        #endregion Public Methods
    }
}
