namespace Garrora.CertificateBuilder.Core.Application
{
    /// <summary>
    /// What the certificate programs share about how they run: the mode (office or field
    /// device), how certificate numbers are allocated and the state of the registration.
    /// </summary>
    public static partial class ApplicationCommon
    {
        /// <summary>
        /// Office runs against the office database; Device is the field (tablet/laptop) mode
        /// with its own device database that syncs to the office.
        /// </summary>
        public enum eApplicationMode
        {
            Office,
            Device,
            RemoteWeb,
            HQMode
        }

        /// <summary>
        /// InApp numbers come from the local number pool; Cloud numbers are requested from the
        /// vendor service.
        /// </summary>
        public enum eNumberMode
        {
            InApp,
            Cloud
        }

        public enum eRegistrationStatus
        {
            NotRegistered,
            Registered,
            RegisteredTrialPolicy,
            Trial,
            HQ
        }
    }
}
