namespace Garrora.CertificateBuilder.Core.Print
{
    /// <summary>
    /// The outcome of printing certificates: whether the output was made to its end (not
    /// cancelled), and the PDF file written (blank unless one was).
    /// </summary>
    public class OutputReport
    {
        public bool Completed { get; set; }
        public string GeneratedPDFFilename { get; set; } = string.Empty;
    }
}
