namespace NorvaRo.BuildCertificate
{
    /// <summary>
    /// Source data of a helper window that needs the certificate it was opened from: the
    /// certificate window sets the ID before the helper starts.
    /// </summary>
    public interface ICertificateSourceData
    {
        int CertificateID { get; set; }
    }
}
