/*
 * Exposes two read-only TQuote lists, one named to include deleted quotes, and a parameterless
 * ClearQuotesCachedFlag call.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasQuotes
    {
        #region Properties

        List<TQuote> Quotes { get; }

        List<TQuote> QuotesIncludingDeleted { get; }

        #endregion Properties

        #region Public Methods

        void ClearQuotesCachedFlag();

        #endregion Public Methods
    }
}
