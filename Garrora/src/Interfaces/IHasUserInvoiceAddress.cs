/*
 * Holds a settable invoice TAddress and InvoiceAddressID, a UseUserInvoiceAddress flag and a
 * TCompany.
 */
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface IHasUserInvoiceAddress
    {
        #region Properties

        bool UseUserInvoiceAddress { get; }

        TAddress InvoiceAddress { get; set; }

        int InvoiceAddressID { get; set; }

        TCompany Company { get; }

        #endregion Properties
    }
}
