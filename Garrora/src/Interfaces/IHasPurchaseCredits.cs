/*
 * Exposes TPurchaseCredit records and a parameterless ClearPurchaseCreditsCachedFlag call.
 */
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface IHasPurchaseCredits
    {
        #region Public Methods

        /// <summary>
        /// Takes a carriage flag and the selected TPurchaseInvoiceItem entries, and returns a
        /// TPurchaseCredit.
        /// </summary>
        TPurchaseCredit CreatePurchaseCredit(bool includeCarriage, List<TPurchaseInvoiceItem> selectedItems);

        void ClearPurchaseCreditsCachedFlag();

        #endregion Public Methods

        #region Properties

        List<TPurchaseCredit> PurchaseCredits { get; }

        #endregion Properties
    }
}
