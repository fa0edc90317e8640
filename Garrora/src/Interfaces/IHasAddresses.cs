/*
 * Exposes one settable list of TAddress objects named Addresses.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasAddresses
    {
        #region Properties

        List<TAddress> Addresses { get; set; }
        #endregion Properties
    }
}
