using System.Collections.Generic;
using Garrora.Printing;

namespace Garrora.CertificateBuilder.Core.Print
{
    /// <summary>
    /// Sends printable certificates to the print engine: Print, Preview and WYSIWYG open the
    /// preview (through the handler given, else the engine's own window), from which the pages
    /// are printed or saved as PDF under the file name given; PDF writes the file named; ROM_Print
    /// sends the pages straight to the printer as one job named by the file name. A failure (no
    /// template, no printer, a file that can't be written) is thrown to the caller.
    /// </summary>
    public static class CertificatePrinter
    {
        public static OutputReport Output(Certificate certificate, IPrintCertificate printable, eOutputMode outputMode, string outputFilename, PrintEngine.PrintEngineOutputGenerationEvent generationEvents = null)
        {
            return Output(new List<IPrintCertificate> { printable }, outputMode, printable.PreviewHandler, outputFilename, generationEvents);
        }

        public static OutputReport OutputBatch(List<IPrintCertificate> certificates, eOutputMode outputMode, OnShowPrintPreviewHandler previewHandler)
        {
            return Output(certificates, outputMode, previewHandler, string.Empty, null);
        }

        private static OutputReport Output(List<IPrintCertificate> certificates, eOutputMode outputMode, OnShowPrintPreviewHandler previewHandler, string outputFilename, PrintEngine.PrintEngineOutputGenerationEvent generationEvents)
        {
            OutputReport report = new OutputReport();
            PrintEngine engine = new PrintEngine("") { AllPrintPackages = certificates.ConvertAll(o => o.GetPrintPackage()) };
            switch (outputMode)
            {
                case eOutputMode.PDF:
                    engine.ProcessPackages(engine.AllPrintPackages);
                    report.Completed = engine.OutputPDF(engine.AllPrintPackages, outputFilename, generationEvents);
                    if (report.Completed)
                        report.GeneratedPDFFilename = outputFilename;
                    break;
                case eOutputMode.ROM_Print:
                    engine.ProcessPackages(engine.AllPrintPackages);
                    report.Completed = engine.OutputPrint(engine.AllPrintPackages, outputFilename, generationEvents);
                    break;
                default:
                    if (previewHandler != null)
                        previewHandler(new PrintPreviewContainer(engine));
                    else
                        engine.Print(engine.AllPrintPackages);
                    report.Completed = true;
                    break;
            }
            return report;
        }
    }
}
