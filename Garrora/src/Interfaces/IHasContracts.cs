/*
 * Exposes a read-only TContract list together with a read-only TCompany.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasContracts
    {
        #region Properties

        List<TContract> Contracts { get; }

        TCompany Company { get; }

        #endregion Properties
    }
}
