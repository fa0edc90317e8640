/*
 * Exposes TRateLink and TRate lists with a TCurrency, a settable TravelAtWorkRates flag and a
 * parameterless ClearRateLinksCacheFlag call.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasRates
    {
        #region Properties

        List<TRateLink> RateLinks { get; }

        bool TravelAtWorkRates { get; set; }

        #endregion Properties

        #region Public Methods

        void ClearRateLinksCacheFlag();

        List<TRate> Rates { get; }

        TCurrency Currency { get; }

        #endregion Public Methods
    }
}
