using Garrora.Printing;

namespace Garrora.CertificateBuilder.Core.Print
{
    /// <summary>
    /// Shows the preview of certificates laid out for printing, e.g. in the program's own window.
    /// </summary>
    public delegate void OnShowPrintPreviewHandler(PrintPreviewContainer container);

    /// <summary>
    /// A certificate made ready for the print engine: its print template with its data bound.
    /// </summary>
    public interface IPrintCertificate
    {
        OnShowPrintPreviewHandler PreviewHandler { get; set; }

        PrintEngine.PrintPackage GetPrintPackage();
    }
}
