/*
 * Xero enums: how contacts are looked up, credit note states, and the reasons an API call can
 * fail.
 */
namespace Garrora.Accounting.Providers.Xero.Enums
{
    #region Connectivity
    public enum ContactLookupMode
    {
        ByAccountRef,
        ByName,
    }

    public enum CreditNoteStatus
    {
        SUBMITTED,
        AUTHORISED,
        PAID
    }

    public enum ErrorReason
    {
        Authorisation,
        Validation,
        Unknown,
        None,
        NotFound,
        NotAvailable,
        RateExceeded
    }

    #endregion
}
