/*
 * Checks that a certificate prints to a PDF through a print template held in the database.
 * StorePrintTemplate builds a one-page document and packs it as published print templates are
 * held. It stores that as a published Print template and returns its GUID, which the certificate's
 * configuration then names. The test fills the certificate's map, asks the print service for a PDF
 * in one print mode, and reads the PDF's text back with pdftotext to find the placeholders filled
 * in.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Text;
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Controls;
using Garrora.CertificateBuilder.Core.Print;
using Garrora.Data;
using Garrora.Printing.Serialisation;
using Garrora.Printing.Shared.Components;
using Garrora.Printing.Shared.Document;
using Garrora.Printing.Shared.Entities;
using Garrora.Tests;
using WelviMex.Controls_and_Objects.Services;
using Xunit;

namespace CertificateBuilder.Tests
{
    [Collection("Database")]
    public class CertificatePrintTests
    {
        public CertificatePrintTests(NewDatabase db)
        {
        }

        // A print template as the service publishes it (deflated document XML in base 64), stored as
        // the template sync stores a Print-type template: the client from the certificate's map,
        // the short code from its record, the print mode's title and a table of its circuits.
        private static string StorePrintTemplate()
        {
            DocumentOutline doc = new DocumentOutline() { Title = "EICR" };
            doc.AddStyle(new StyleComponent() { Class = "body", FontName = "Arial", FontSize = 10, ForeColor = Color.Black });
            PageEntity page = doc.AddPage();
            page.Add(new TextEntity() { Text = "Client: {{ClientName}} ({{ShortCode}}, {{Mode.Title}})", ClassName = "body", Transform = new TransformComponent() { X = 0.5f, Y = 0.5f } });
            TableEntity table = new TableEntity() { PropertyName = "Circuits", ClassName = "body", RowClass = "body", Transform = new TransformComponent() { X = 0.5f, Y = 1 }, Size = new SizeComponent() { Width = 6, Height = 3 } };
            table.AddColumn("Circuit").PropertyName = "Designation";
            page.Add(table);
            byte[] xml = Encoding.UTF8.GetBytes(DocumentSerialiser.SerialiseXMLGetContents(doc));
            // Disposing the deflate stream at the end of the using writes its last block; ToArray
            // below still works because a closed MemoryStream keeps its bytes.
            MemoryStream deflated = new MemoryStream();
            using (DeflateStream deflate = new DeflateStream(deflated, CompressionMode.Compress))
                deflate.Write(xml, 0, xml.Length);

            TVerifiedTemplate print = new TVerifiedTemplate() { SchemaGUID = Guid.NewGuid().ToString(), ShortCode = "EICR", Description = "EICR print", TemplateType = TVerifiedTemplate.eTemplateType.Print, SchemaVersion = 1, Published = true };
            // SchemaData holds the UTF-8 bytes of the base 64 text, not the raw deflated bytes.
            print.SchemaData = Encoding.UTF8.GetBytes(Convert.ToBase64String(deflated.ToArray()));
            print.Add(false);
            print.Update();
            return print.SchemaGUID;
        }

        [Fact]
        public void ACertificatePrintsToPdfThroughTheStoredPrintTemplate()
        {
            GarroraWindow window = new GarroraWindow() { Title = "Page 1" };
            window.Add(new TextBoxControl() { Binding = new CertificateProperty() { PropertyName = "ClientName", DataType = "STRING" } });
            Certificate cert = new Certificate(window, "EICR") { CertificateType = "EICR" };
            // The print template is found by the stored template's schema GUID, passed in through
            // the configuration's file-name setting.
            cert.Configuration.PrintTemplateFilename = StorePrintTemplate();
            CertificatePrintMode mode = new CertificatePrintMode() { Title = "Final", PrintMode = CertificatePrintMode.ePrintMode.Stamped };
            cert.Configuration.PrintModes.Add(mode);
            GarroraListRow row = new GarroraListRow();
            row.RowProperties.Add(new GarroraProperty("Designation", "Lighting ground floor"));
            PropertyMap map = new PropertyMap();
            map.PropertiesValues.Add(new GarroraProperty("ClientName", "ACME Ltd"));
            map.PropertiesValues.Add(new GarroraProperty("Circuits", new List<GarroraListRow>() { row }));
            Certificate.PopulateMap(cert, map);
            string pdf = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            try
            {
                // As GeneratePDFFile and the certificate window's print hand it to the print service.
                OutputReport report = new PrintService().Output(cert, new TCertificateData() { ShortCode = "EICR" }, eOutputMode.PDF, pdf, mode);

                Assert.Equal(pdf, report.GeneratedPDFFilename);
                // pdftotext must be on the path; with -layout and the output named "-", the PDF's
                // text goes to standard output.
                Process p = Process.Start(new ProcessStartInfo("pdftotext", "-layout \"" + pdf + "\" -") { RedirectStandardOutput = true, UseShellExecute = false });
                // Standard output is read to its end before waiting, so a full pipe can't stall
                // the child while the test waits on it.
                string text = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // Traced through the text entity, the client name comes from the map, the short
                // code from the record passed to the service, and the last part from the print
                // mode's title.
                Assert.Contains("Client: ACME Ltd (EICR, Final)", text);
                // The row's Designation from the Circuits list reaching the PDF shows that the
                // table drew the list.
                Assert.Contains("Lighting ground floor", text);
            }
            finally
            {
                File.Delete(pdf);
            }
        }
    }
}
