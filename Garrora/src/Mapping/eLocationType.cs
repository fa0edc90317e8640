/*
 * Classifies a map location; CustomerAndSupplier covers a place that is both.
 */
namespace Garrora.Mapping
{
    public enum eLocationType
    {
        Customer,
        Supplier,
        CustomerAndSupplier,
        Job,
        Other
    }
}
