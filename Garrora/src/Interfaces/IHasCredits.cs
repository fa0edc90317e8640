/*
 * Exposes a read-only TCredit list and CompanyID, plus a parameterless ClearCreditsCachedFlag call
 * that returns nothing.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasCredits
    {
        #region Properties

        List<TCredit> Credits { get; }

        #endregion Properties

        #region Public Methods

        void ClearCreditsCachedFlag();

        int CompanyID { get; }
        #endregion Public Methods
    }
}
