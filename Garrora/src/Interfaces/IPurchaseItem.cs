/*
 * Purchase line item with product, unit of purchase, price, quantity, discount, tax and
 * accounting-department fields; it does not extend IItem.
 */
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface IPurchaseItem
    {
        #region Properties (14)

        int ProductID { get; set; }
        int UnitOfPurchase { get; set; }
        string Description { get; set; }
        string Description_Formatted { get; set; }
        int TaxCodeID { get; set; }
        /// <summary>
        /// Read-only here, whereas IItem.ParentObject is settable.
        /// </summary>
        TBase ParentObject { get; }
        decimal PriceEach { get; set; }
        decimal Quantity { get; set; }
        decimal Discount { get; set; }
        string PartReference { get; set; }
        int AccountsDepartment { get; set; }
        string SageNominalCode { get; set; }
        string Sage200CostCentre { get; set; }
        string Sage200Dept { get; set; }

        #endregion Properties
    }
}
