using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Text;
using Garrora;
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Controls;
using Garrora.CertificateBuilder.Core.Print;
using Garrora.Data;
using Garrora.Printing;
using Garrora.Printing.Serialisation;
using Garrora.Printing.Shared.Components;
using Garrora.Printing.Shared.Document;
using Garrora.Printing.Shared.Entities;
using Xunit;

namespace CertificateBuilder.Tests
{
    public class CertificatePrintTests
    {
        // A print template made with the engine and kept as the designer keeps it (deflated XML): the
        // client from the certificate's map, the short code from its record, the print mode's title
        // and a table of its circuits.
        private static string SaveTemplate()
        {
            DocumentOutline doc = new DocumentOutline() { Title = "EICR" };
            doc.AddStyle(new StyleComponent() { Class = "body", FontName = "Arial", FontSize = 10, ForeColor = Color.Black });
            PageEntity page = doc.AddPage();
            page.Add(new TextEntity() { Text = "Client: {{ClientName}} ({{ShortCode}}, {{Mode.Title}})", ClassName = "body", Transform = new TransformComponent() { X = 0.5f, Y = 0.5f } });
            TableEntity table = new TableEntity() { PropertyName = "Circuits", ClassName = "body", RowClass = "body", Transform = new TransformComponent() { X = 0.5f, Y = 1 }, Size = new SizeComponent() { Width = 6, Height = 3 } };
            table.AddColumn("Circuit").PropertyName = "Designation";
            page.Add(table);
            byte[] xml = Encoding.UTF8.GetBytes(DocumentSerialiser.SerialiseXMLGetContents(doc));
            string file = Path.GetTempFileName();
            using (FileStream fs = File.Create(file))
            using (DeflateStream deflate = new DeflateStream(fs, CompressionMode.Compress))
                deflate.Write(xml, 0, xml.Length);
            return file;
        }

        // A saved certificate as GeneratePDFFile finds it: its template (JSON, naming the print
        // template and a Stamped mode), its record and its map (JSON), the map populated into the
        // template.
        private static CertificationPrintableCertificate Printable(string printTemplate, string client, string circuit)
        {
            GarroraWindow window = new GarroraWindow() { Title = "Page 1" };
            window.Add(new TextBoxControl() { Binding = new CertificateProperty() { PropertyName = "ClientName", DataType = "STRING" } });
            Certificate template = new Certificate(window, "EICR") { CertificateType = "EICR" };
            template.Configuration.PrintTemplateFilename = printTemplate;
            template.Configuration.PrintModes.Add(new CertificatePrintMode() { Title = "Final", PrintMode = CertificatePrintMode.ePrintMode.Stamped });

            GarroraListRow row = new GarroraListRow();
            row.RowProperties.Add(new GarroraProperty("Designation", circuit));
            PropertyMap map = new PropertyMap();
            map.PropertiesValues.Add(new GarroraProperty("ClientName", client));
            map.PropertiesValues.Add(new GarroraProperty("Circuits", new List<GarroraListRow>() { row }));

            Certificate cert = Certificate.LoadFromJSON(template.SaveJson(null, false));
            Certificate.PopulateMap(cert, PropertyMap.DeserializePropertyMap(PropertyMap.SerializeMap(map)));
            TCertificateData data = new TCertificateData() { ShortCode = "EICR" };
            CertificationPrintableCertificate pc = new CertificationPrintableCertificate(data, false, true, cert.Configuration.PrintTemplateFilename, cert, "");
            pc.Mode = cert.Configuration.PrintModes.Find(o => o.PrintMode == CertificatePrintMode.ePrintMode.Stamped);
            return pc;
        }

        private static string PdfText(string file)
        {
            Process p = Process.Start(new ProcessStartInfo("pdftotext", "-layout \"" + file + "\" -") { RedirectStandardOutput = true, UseShellExecute = false });
            string text = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return text;
        }

        [Fact]
        public void CertificatesArePrintedThroughTheirTemplateToPdf()
        {
            // A record is built only once the data layer has started; no database is read here.
            TConst.GARRORA4_INIT_RUN = true;
            string template = SaveTemplate();
            string single = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            string batch = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            try
            {
                // One certificate to a PDF, as PrintService.GeneratePDFFile sends it.
                CertificationPrintableCertificate pc = Printable(template, "ACME Ltd", "Lighting ground floor");
                int pages = 0;
                PrintEngine.PrintEngineOutputGenerationEvent events = new PrintEngine.PrintEngineOutputGenerationEvent();
                events.PageGenerated += (package, page, number, count) => pages++;
                OutputReport report = CertificatePrinter.Output(pc.Certificate, pc, eOutputMode.PDF, single, events);

                Assert.Equal(single, report.GeneratedPDFFilename);
                Assert.Equal(1, pages);
                string text = PdfText(single);
                Assert.Contains("Client: ACME Ltd (EICR, Final)", text);
                Assert.Contains("Lighting ground floor", text);

                // Two certificates in one preview, as PrintService.OutputBatch shows them, saved
                // from the preview as PDF.
                var certificates = new List<IPrintCertificate>() { Printable(template, "Bravo Homes", "Kitchen ring"), Printable(template, "Charlie Farms", "Barn sockets") };
                CertificatePrinter.OutputBatch(certificates, eOutputMode.WYSIWYG, ppc => ppc.SavePDF(batch));

                text = PdfText(batch);
                Assert.Contains("Client: Bravo Homes", text);
                Assert.Contains("Kitchen ring", text);
                Assert.Contains("Client: Charlie Farms", text);
                Assert.Contains("Barn sockets", text);
            }
            finally
            {
                File.Delete(template);
                File.Delete(single);
                File.Delete(batch);
            }
        }
    }
}
