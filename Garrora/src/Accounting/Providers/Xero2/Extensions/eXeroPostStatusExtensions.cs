/*
 * Translates an ErrorReason into the eXeroPostStatus used on XeroPostFeedback, with one fixed case
 * for each known reason and a catch-all for the rest.
 */
namespace Garrora.Accounting.Providers.Xero2.Extensions
{
    using Garrora.Accounting.Providers.Xero2.Enums;
    using Garrora.Accounting.Providers.Xero2.Models;

    public static class eXeroPostStatusExtensions
    {
        public static XeroPostFeedback.eXeroPostStatus ToXeroPostStatus(this ErrorReason errorReason)
        {
            switch (errorReason)
            {
                case ErrorReason.None:
                    return XeroPostFeedback.eXeroPostStatus.Success;

                case ErrorReason.Authorisation:
                    return XeroPostFeedback.eXeroPostStatus.Unauthorised;

                case ErrorReason.Validation:
                    return XeroPostFeedback.eXeroPostStatus.ValidationErrors;

                // Every other value, including an undefined number cast to ErrorReason, reports
                // Exception rather than throwing.
                default:
                    return XeroPostFeedback.eXeroPostStatus.Exception;
            }
        }
    }
}
