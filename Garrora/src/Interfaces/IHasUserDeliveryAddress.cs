/*
 * Holds a settable delivery TAddress and DeliveryAddressID, a UseUserDeliveryAddress flag and a
 * TCompany.
 */
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface IHasUserDeliveryAddress
    {
        #region Properties

        bool UseUserDeliveryAddress { get; }

        TAddress DeliveryAddress { get; set; }

        int DeliveryAddressID { get; set; }

        TCompany Company { get; }

        #endregion Properties
    }
}
