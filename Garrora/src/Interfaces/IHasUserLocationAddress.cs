/*
 * Holds a settable location TAddress and LocationAddressID, a UseUserLocationAddress flag and a
 * TCompany.
 */
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface IHasUserLocationAddress
    {
        #region Properties

        bool UseUserLocationAddress { get; }

        TAddress LocationAddress { get; set; }

        int LocationAddressID { get; set; }

        TCompany Company { get; }

        #endregion Properties
    }
}
