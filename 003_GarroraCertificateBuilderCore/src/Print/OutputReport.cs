namespace Garrora.CertificateBuilder.Core.Print
{
    /// <summary>
    /// The outcome of printing certificates: how they were output, whether the output was made to
    /// its end (not cancelled), and the PDF file written (blank unless one was).
    /// </summary>
    public class OutputReport
    {
        public eOutputMode OutputMode { get; set; }
        public bool Completed { get; set; }
        public string GeneratedPDFFilename { get; set; } = string.Empty;
    }
}
