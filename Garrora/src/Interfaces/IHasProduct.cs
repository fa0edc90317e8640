/*
 * Exposes a nullable ProductID, which is the only settable member. The other members are
 * read-only: the product, code, part reference, unit of sale, quantity, descriptions and
 * ItemOrder.
 */
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface IHasProduct
    {
        #region Properties

        int? ProductID { get; set; }

        TProduct Product { get; }

        string ProductCodeAndType { get; }

        string PartRef { get; }

        int UnitOfSale { get; }

        decimal Quantity { get; }

        string Description { get; }

        string Description_Formatted { get; }

        decimal ItemOrder { get; }

        #endregion Properties
    }
}
