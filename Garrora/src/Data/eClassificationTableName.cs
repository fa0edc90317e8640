namespace Garrora.Data
{
    /// <summary>
    /// The table a classification belongs to. Stored by name in the ForeignTable column of the classification links.
    /// </summary>
    public enum eClassificationTableName
    {
        none,
        UNKNOWN,
        InheritFrom,
        Address,
        Company,
        Contact,
        Contract,
        Equipment,
        IncidentItem,
        Invoice,
        JobSheet,
        Product,
        Project,
        PurchaseCredit,
        PurchaseInvoice,
        PurchaseOrder,
        Quote,
        Repair,
        SalesOrder,
        ServiceIncident
    }
}
