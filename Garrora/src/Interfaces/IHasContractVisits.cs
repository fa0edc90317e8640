/*
 * Exposes TContractVisit records, with a parameterless ClearContractVisitCacheFlag call declared
 * alongside them.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasContractVisits
    {
        #region Public Methods

        void ClearContractVisitCacheFlag();

        List<TContractVisit> ContractVisits { get; }

        #endregion Public Methods
    }
}
