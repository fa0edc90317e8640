/*
 * Exposes a location TAddress and an integer LocationAddressID, both read-only.
 */
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface IHasLocationAddress
    {
        #region Properties

        TAddress LocationAddress { get; }

        int LocationAddressID { get; }

        #endregion Properties
    }
}
