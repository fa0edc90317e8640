/*
 * Supplier link for an item: a settable supplier ID and the read-only supplier company.
 */
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface IItemHasSupplier
    {
        int SupplierID { get; set; }
        TCompany Supplier { get; }

    }
}
