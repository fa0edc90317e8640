/*
 * Holds one validation finding: a message, a severity from Information up to Critical, and the
 * control it concerns, which may be unset.
 */
using Garrora.CertificateBuilder.Core.Controls;

namespace Garrora.CertificateBuilder.Core.Validation
{
    public class ValidationItem
    {
        public enum eValidationLevel
        {
            Information,
            Warning,
            Error,
            Critical
        }

        public eValidationLevel ValidationLevel { get; set; }
        public string Message { get; set; }
        public BaseControl ErrorControl { get; set; }
    }
}
