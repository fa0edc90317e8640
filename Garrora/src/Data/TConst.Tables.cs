namespace Garrora
{
    public partial class TConst
    {
        /// <summary>The purchase invoice table's name, for the X layer's field and join attributes,
        /// which need a constant.</summary>
        public const string TPurchaseInvoiceTable = "PurchaseInvoice";
    }
}
