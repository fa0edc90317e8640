/*
 * Exposes the applicable TSLA list and a HasSLA flag, both read-only.
 */
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface IHasSLA
    {
        #region Properties

        List<TSLA> ApplicableSLA { get; }

        bool HasSLA { get; }

        #endregion Properties
    }
}
