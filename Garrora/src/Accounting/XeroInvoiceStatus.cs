/*
 * Xero invoice states in order: Draft (0), Submitted (1), Authorised (2).
 */
namespace Garrora.Accounting
{
    public enum XeroInvoiceStatus
    {
        Draft,
        Submitted,
        Authorised,
    }
}
