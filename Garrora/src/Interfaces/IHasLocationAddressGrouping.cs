/*
 * Exposes a location TAddress with an integer LocationGrouping in place of an address ID.
 */
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface IHasLocationAddressGrouping
    {
        #region Properties

        TAddress LocationAddress { get; }

        int LocationGrouping { get; }

        #endregion Properties
    }
}
