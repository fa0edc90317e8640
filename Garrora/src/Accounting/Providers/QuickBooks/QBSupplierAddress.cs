/*
 * Extends the shared business address with a Supplier slot that can hold any object.
 */
using Garrora.Accounting.Interfaces;

namespace Garrora.Accounting.Providers.QuickBooks
{
    class QBSupplierAddress : QBBusinessAddress, ISupplierAddress
    {
        #region ISupplierAddress Members

        public object Supplier { get; set; }

        #endregion
    }
}
