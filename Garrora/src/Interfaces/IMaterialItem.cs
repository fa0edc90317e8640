/*
 * Material line item that extends IItem with product, stock, cost, markup, discount, tax and
 * location data, and puts remote field-list attributes on the columns it lists. Several IItem
 * members are redeclared here, mostly with new, which hides the IItem versions: code typed as
 * IMaterialItem binds to these, code typed as IItem binds to the base ones, and an implementing
 * class may give the two separate bodies.
 */
using System;
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface IMaterialItem : IItem, IAmAListType
    {
        eItemType ItemType { get; set; }

        string ProductPackageDescription { get; }

        TProduct Product { get; }

        decimal DispatchedStockQty { get; set; }

        /// <summary>
        /// Redeclared without new yet still hides IItem.Description_PlainText; its attribute
        /// differs from the base one, with 1 and true in place of -1 and false.
        /// </summary>
        [Remote.RemoteFieldListDefinition("Description", "", Remote.RemoteFieldListSpecialDataType.NONE, 1, true, false, null, null, false)]
        string Description_PlainText { get; set; }

        decimal DiscountAmount { get; }
        decimal MarkupAmount { get; }

        int StatusClassificationID { get; set; }
        TClassification StatusClassification { get; }

        /// <summary>
        /// Gains a getter here, where IItem only has a setter.
        /// </summary>
        new int TaxCodeID { get; set; }
        new decimal TaxAmount { get; }

        bool CostFromPOItems { get; set; }

        /// <summary>
        /// Markup, Price, Cost and Total all carry the Customer flavour and the
        /// GarroraRemote2ShowMaterialPrice privilege in their attributes.
        /// </summary>
        [Remote.RemoteFieldListDefinition("Markup", "00.00", Remote.RemoteFieldListSpecialDataType.NONE, -1, false, true, new Core.eMinorFlavour[] { Core.eMinorFlavour.Customer }, new TConst.ePriv[] { TConst.ePriv.GarroraRemote2ShowMaterialPrice }, false)]
        decimal Markup { get; set; }

        [Remote.RemoteFieldListDefinition("Date", "dd/MM/yyyy", Remote.RemoteFieldListSpecialDataType.NONE, -1, false, false, null, null, false)]
        DateTime ItemDate { get; set; }

        [Remote.RemoteFieldListDefinition("Qty", "#0.00", Remote.RemoteFieldListSpecialDataType.NONE, -1, false, false, null, null, false)]
        new decimal Quantity { get; set; }

        int UnitOfSale { get; set; }

        [Remote.RemoteFieldListDefinition("Code", "", Remote.RemoteFieldListSpecialDataType.NONE, 0, true, true, new Core.eMinorFlavour[] { Core.eMinorFlavour.Customer }, null, false)]
        new string PartRef { get; set; }

        [Remote.RemoteFieldListDefinition("Price", "#0.00", Remote.RemoteFieldListSpecialDataType.NONE, -1, false, true, new Core.eMinorFlavour[] { Core.eMinorFlavour.Customer }, new TConst.ePriv[] { TConst.ePriv.GarroraRemote2ShowMaterialPrice }, false)]
        new decimal Price { get; set; }

        [Remote.RemoteFieldListDefinition("Cost", "00.00", Remote.RemoteFieldListSpecialDataType.NONE, -1, false, true, new Core.eMinorFlavour[] { Core.eMinorFlavour.Customer }, new TConst.ePriv[] { TConst.ePriv.GarroraRemote2ShowMaterialPrice }, false)]
        decimal CostEach { get; set; }

        decimal SellEachPrice { get; }

        string SellEachPriceFormatted { get; }

        [Remote.RemoteFieldListDefinition("Total", "#0.00", Remote.RemoteFieldListSpecialDataType.NONE, -1, false, true, new Core.eMinorFlavour[] { Core.eMinorFlavour.Customer }, new TConst.ePriv[] { TConst.ePriv.GarroraRemote2ShowMaterialPrice }, false)]
        decimal Total { get; }

        string TotalFormatted { get; }

        decimal CostTotal { get; }

        string POItemTotalFormatted { get; }

        /// <summary>
        /// Settable location ID beside the read-only PreferredLocation product location.
        /// </summary>
        int LocationID { get; set; }

        TProductLocation PreferredLocation { get; }
    }
}
