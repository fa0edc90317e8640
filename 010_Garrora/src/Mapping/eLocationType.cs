namespace Garrora.Mapping
{
    using Garrora.Data;
    using Garrora.Interfaces;
    using Garrora.MSGraph;
    using Garrora.Remote;
    using Garrora.Soap.Google;
    using global::MSGraphManager;

    /// <summary>
    /// The values are implicit ordinals, so inserting a member changes the numbers of every member
    /// after it.
    /// </summary>
    public enum eLocationType
    {
        Customer,
        Supplier,
        CustomerAndSupplier,
        Job,
        Other
    }
}
