/*
 * Exposes two settable TAddress lists, Sites and SitesIncludingDeleted.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasAddress
    {
        #region Properties

        List<TAddress> Sites { get; set; }

        List<TAddress> SitesIncludingDeleted { get; set; }

        #endregion Properties
    }
}
