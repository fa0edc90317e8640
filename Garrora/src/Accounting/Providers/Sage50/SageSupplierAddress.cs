using Garrora.Accounting.Interfaces;

namespace Garrora.Accounting.Providers.Sage50
{
    /// <summary>
    /// Supplier address reuses all business address handling; Supplier holds the supplier's
    /// account reference.
    /// </summary>
    internal class SageSupplierAddress : SageBusinessAddress, ISupplierAddress
    {
        public object Supplier { get; set; }
    }
}
