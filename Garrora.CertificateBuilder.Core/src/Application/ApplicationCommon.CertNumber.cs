using Garrora.Data;
using Garrora.Data_Classes.X.Interfaces;

namespace Garrora.CertificateBuilder.Core.Application
{
    public static partial class ApplicationCommon
    {
        /// <summary>
        /// The number a certificate shows: on a device the number it was given there; in the
        /// office the number the server allocated when there is one, else the number record
        /// ("-" when there is none).
        /// </summary>
        public static string GetCertNumber(IXCertificateData cert, eApplicationMode mode)
        {
            if (mode == eApplicationMode.Device)
                return cert.CertNo_Device;
            if (cert.ServerCertificateNumber > 0)
                return cert.ServerCertificateNumber.ToString();
            if (cert.CertificateNumber != null)
                return cert.CertificateNumber.Number.ToString();
            return "-";
        }

        public static string GetCertNumber(TCertificateData cert, eApplicationMode mode)
        {
            if (mode == eApplicationMode.Device)
                return cert.GetCertNo_DEVICE();
            if (cert.ServerCertificateNumber > 0)
                return cert.ServerCertificateNumber.ToString();
            if (cert.CertificateNumber != null)
                return cert.CertificateNumber.IsValid ? cert.CertificateNumber.Number.ToString() : "Invalid";
            return "-";
        }

        /// <summary>
        /// A queued certificate came from a device: until the office gives it a number it shows
        /// the number the device gave it.
        /// </summary>
        public static string GetCertNumber_QUEUED(IXCertificateData cert, eApplicationMode mode)
        {
            if (cert.ServerCertificateNumber <= 0 && cert.CertificateNumber == null && !string.IsNullOrWhiteSpace(cert.CertNo_Device))
                return cert.CertNo_Device;
            return GetCertNumber(cert, mode);
        }
    }
}
