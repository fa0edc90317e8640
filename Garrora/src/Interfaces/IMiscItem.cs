/*
 * Miscellaneous line item that extends IItem with a date, item type, cost, supplier ID and totals,
 * with remote field-list attributes on the listed columns.
 */
using System;
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface IMiscItem : IItem, IAmAListType
    {
        [Remote.RemoteFieldListDefinition("Date", "dd/MM/yyyy", Remote.RemoteFieldListSpecialDataType.NONE, -1, false, false, null, null, false)]
        DateTime ItemDate { get; set; }

        /// <summary>
        /// Hides the IItem property with a get-only one, so through IMiscItem the plain-text
        /// description cannot be set, though it still can through IItem.
        /// </summary>
        [Remote.RemoteFieldListDefinition("Description", "", Remote.RemoteFieldListSpecialDataType.NONE, -1, false, false, null, null, false)]
        new string Description_PlainText { get; }

        [Remote.RemoteFieldListDefinition("Qty", "#0.00", Remote.RemoteFieldListSpecialDataType.NONE, -1, false, false, null, null, false)]
        new decimal Quantity { get; set; }

        eItemType ItemType { get; set; }

        /// <summary>
        /// Declared without new, yet it still hides IItem.Price.
        /// </summary>
        [Remote.RemoteFieldListDefinition("Price Each", "#0.00", Remote.RemoteFieldListSpecialDataType.NONE, -1, false, true, new Core.eMinorFlavour[] { Core.eMinorFlavour.Customer }, new TConst.ePriv[] { TConst.ePriv.GarroraRemote2ShowMaterialPrice }, false)]
        decimal Price { get; set; }

        /// <summary>
        /// Unlike Price, whose attribute names only the Customer flavour, this one names both
        /// Customer and Engineer.
        /// </summary>
        [Remote.RemoteFieldListDefinition("Total", "#0.00", Remote.RemoteFieldListSpecialDataType.NONE, -1, false, true, new Core.eMinorFlavour[] { Core.eMinorFlavour.Customer, Core.eMinorFlavour.Engineer }, new TConst.ePriv[] { TConst.ePriv.GarroraRemote2ShowMaterialPrice }, false)]
        decimal Total { get; }

        decimal CostTotal { get; }

        decimal CostEach { get; set; }

        new int TaxCodeID { get; set; }

        int SupplierID { get; set; }
    }
}
