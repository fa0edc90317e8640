using System;

namespace Garrora.Accounting.Interfaces
{
    /// <summary>
    /// Represents an address associated with a supplier
    /// </summary>
    public interface ISupplierAddress : IBusinessAddress
    {
        /// <summary>
        /// Supplier is typed as Object, so callers must cast it.
        /// </summary>
        Object Supplier { get; set; }
    }
}
