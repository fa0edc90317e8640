using System.Collections.Generic;
using System.IO;
using System.Text;
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Controls;
using Xunit;

namespace CertificateBuilder.Tests
{
    public class CertificateTests
    {
        // A one-page template: a text box bound to ClientName (defaulting to "ACME") and a board type
        // whose CircuitNo is numbered automatically.
        private static Certificate NewTemplate()
        {
            GarroraWindow page = new GarroraWindow() { Title = "Page 1" };
            page.Add(new TextBoxControl() { Binding = new CertificateProperty() { PropertyName = "ClientName", DataType = "STRING" } });
            Certificate cert = new Certificate(page, "EICR") { CertificateType = "EICR" };
            cert.Configuration.DefaultPropertyValues.Add(new CertificatePropertyDefault() { PropertyName = "ClientName", Value = "ACME" });
            CertificateType circuit = new CertificateType() { TypeName = "Circuit" };
            circuit.TypeProperties.Add(new CertificateProperty() { PropertyName = "CircuitNo", DataType = "AUTONUMBER" });
            cert.Types.Add(circuit);
            return cert;
        }

        [Fact]
        public void TemplateJsonLoadsWithItsPropertiesAndDefaults()
        {
            // The program keeps a template as the JSON text of SaveJson and opens it with LoadFromJSON.
            Certificate loaded = Certificate.LoadFromJSON(NewTemplate().SaveJson(null, false));

            Assert.Equal("EICR", loaded.Configuration.Type);
            Assert.Equal("ClientName", Assert.Single(loaded.Properties).PropertyName);
            Assert.Equal("AUTONUMBER", loaded.Types[0].TypeProperties[0].DataType);
            // A new certificate from the template starts with the default value.
            Certificate.PopulateMap(loaded);
            Assert.Equal("ACME", loaded.Map.FindProperty("ClientName").getValue());
        }

        [Fact]
        public void ExportFileIsEncryptedAndImportsBackTheSameValues()
        {
            PropertyMap map = new PropertyMap();
            map.PropertiesValues.Add(new GarroraProperty("ClientName", "ACME Ltd"));
            CertificateExport export = new CertificateExport() { SchemaGuid = "5d1e7f0a", Properties = map };
            export.Addresses.Add(new CertificateAddress() { PropertyName = "InstallationAddress", Postcode = "AB1 2CD" });
            string file = Path.GetTempFileName();
            try
            {
                Assert.True(export.Save(file));
                Assert.DoesNotContain("ACME Ltd", Encoding.ASCII.GetString(File.ReadAllBytes(file)));

                CertificateExport loaded = CertificateExport.Load(file);
                Assert.Equal("5d1e7f0a", loaded.SchemaGuid);
                Assert.Equal("ACME Ltd", loaded.Properties.FindProperty("ClientName").getValue());
                Assert.Equal("AB1 2CD", loaded.Addresses[0].Postcode);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AutoNumbersFollowTheHighestRowAndRenumberFromOne()
        {
            Certificate cert = NewTemplate();
            CertificateProperty list = new CertificateProperty() { PropertyName = "Circuits", DataType = "LIST", ListType = "Circuit" };
            List<GarroraListRow> rows = new List<GarroraListRow>();
            foreach (int n in new[] { 3, 7 })
            {
                GarroraListRow row = Certificate.PopulateMapFromType(cert.Types[0]);
                row.SetPropertyValue("CircuitNo", n);
                rows.Add(row);
            }
            AutoNumberProcessor numbers = new AutoNumberProcessor(cert, rows, list);

            GarroraListRow added = Certificate.PopulateMapFromType(cert.Types[0]);
            numbers.ProcessAutoNumbers(added);
            Assert.Equal(8, added.GetPropertyValue("CircuitNo"));

            numbers.ResetAutoNumbers();
            Assert.Equal(new object[] { 1, 2 }, rows.ConvertAll(r => r.GetPropertyValue("CircuitNo")).ToArray());
        }
    }
}
