/*
 * Two card source values; CreateWindow is zero and the default.
 */
namespace WelviMex.Views.Certificates
{
    public enum eCertificateCardSource { CreateWindow, CertificateSettings }
}
