/*
 * Holds a settable TaxCodeID beside a read-only TTaxCode.
 */
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface IHasTaxCode
    {
        #region Properties

        int TaxCodeID { get; set; }

        TTaxCode TaxCode { get; }

        #endregion Properties
    }
}
