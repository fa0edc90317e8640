using Garrora.Accounting.Providers.Xero.Enums;
using Garrora.Accounting.Providers.Xero.Models;

namespace Garrora.Accounting.Providers.Xero.Extensions
{
    /// <summary>
    /// Defines extension methods for the eXeroPostStatus enumeration.
    /// </summary>
    public static class eXeroPostStatusExtensions
    {
        /// <summary>
        /// Converts an ErrorReason value to a eXeroPostStatus value.
        /// </summary>
        /// <param name="errorReason"></param>
        /// <returns>XeroPostFeedback.eXeroPostStatus</returns>
        public static XeroPostFeedback.eXeroPostStatus ToXeroPostStatus(this ErrorReason errorReason)
        {
            // Any reason not listed here is treated as a general exception.
            switch (errorReason)
            {
                case ErrorReason.None:
                    return XeroPostFeedback.eXeroPostStatus.Success;
                case ErrorReason.Authorisation:
                    return XeroPostFeedback.eXeroPostStatus.Unauthorised;
                case ErrorReason.Validation:
                    return XeroPostFeedback.eXeroPostStatus.ValidationErrors;
                default:
                    return XeroPostFeedback.eXeroPostStatus.Exception;
            }
        }
    }
}
