namespace Garrora.ThingCreator
{
    /// <summary>
    /// What the purchase lines of a document are turned into: purchase orders (PO, also called
    /// Create) or purchase invoices (PI).
    /// </summary>
    public enum ePOPICreateMode
    {
        PO = 0,
        Create = PO,
        PI = 1
    }
}
