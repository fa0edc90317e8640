/*
 * Same enums as the Xero namespace, with PreconditionFailed, InternalServerError and
 * NotImplemented added after RateExceeded. The first seven reasons therefore keep the values 0 to
 * 6 in both.
 */
namespace Garrora.Accounting.Providers.Xero2.Enums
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
        RateExceeded,
        PreconditionFailed,
        InternalServerError,
        NotImplemented
    }

    #endregion
}
