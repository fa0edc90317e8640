/*
 * Checks that a certificate stored in the database survives being exported to a file and imported
 * back as a new certificate row. The test first stores a verified template and a certificate
 * record that share a fresh schema GUID. It then runs, in order, the export's load from the
 * database, its save to a temporary file, and the import's load from that file and write back.
 * Finally it reads the newest row of that schema and compares its date and map values with those
 * stored.
 */
using System;
using System.IO;
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Controls;
using Garrora.Data;
using Garrora.Tests;
using Xunit;

namespace CertificateBuilder.Tests
{
    [Collection("Database")]
    public class CertificateExportTests
    {
        /// <summary>
        /// The shared database fixture is only taken, not kept; the test reaches the database
        /// through the data classes themselves.
        /// </summary>
        public CertificateExportTests(NewDatabase db)
        {
        }

        [Fact]
        public void CertificateExportedFromTheDatabaseImportsAsANewCertificateOfItsTemplate()
        {
            // A verified template whose certificate fields map to the record's company and address.
            GarroraWindow page = new GarroraWindow() { Title = "Page 1" };
            page.Add(new TextBoxControl() { Binding = new CertificateProperty() { PropertyName = "ClientName", DataType = "STRING" } });
            Certificate template = new Certificate(page, "EICR") { CertificateType = "EICR" };
            foreach (string field in new[] { "CompanyID", "InstallationCompanyID", "AddressID", "InstallationAddressID" })
                template.CertificateToDatabaseProperties.Add(new DbPropertyToCertPropertyMapper() { CertProperty = "Cert" + field, DBProperty = field });
            // A fresh schema GUID ties the template and certificate together and lets the query
            // below pick out only this test's rows.
            string schema = Guid.NewGuid().ToString();
            TVerifiedTemplate verified = new TVerifiedTemplate();
            verified.Add();
            verified.SchemaGUID = schema;
            verified.ShortCode = "EICR";
            verified.Description = "Electrical installation condition report";
            verified.SchemaData = System.Text.Encoding.UTF8.GetBytes(template.SaveJson(null, false));
            verified.Update();

            PropertyMap map = new PropertyMap();
            map.PropertiesValues.Add(new GarroraProperty("ClientName", "ACME Ltd"));
            map.PropertiesValues.Add(new GarroraProperty("SiteName", "Café Zoë"));
            TCertificateData certificate = new TCertificateData();
            certificate.Add();
            certificate.SchemaGUID = schema;
            certificate.ShortCode = "EICR";
            certificate.CertificateDate = new DateTime(2026, 5, 1);
            certificate.CertificateJson = PropertyMap.SerializeMap(map);
            certificate.Update();

            // As the shell's export and import of certificates do it.
            CertificateExport export = new CertificateExport(certificate.ID);
            export.LoadExportData();
            Assert.Equal(schema, export.SchemaGuid);
            string file = Path.GetTempFileName();
            try
            {
                Assert.True(export.Save(file));
                CertificateExport.Load(file).ImportData();
            }
            finally
            {
                File.Delete(file);
            }

            // Only the original row and the imported row carry this GUID, so the highest ID under
            // it is the import.
            int? imported = Sql.ExecuteGetFirstValue(Sql.Format("select max(ID) from {0} where SchemaGUID = '{1}' {!dad}", TCertificateData.DatabaseTableName, schema));
            // This proves the import made a new row rather than finding the exported one; if the
            // query found nothing, the Value read below throws.
            Assert.NotEqual(certificate.ID, imported);
            TCertificateData read = new TCertificateData(imported.Value, TBase.eReadOptions.AnyButDraft);
            Assert.Equal(new DateTime(2026, 5, 1), read.CertificateDate);
            Assert.Equal("ACME Ltd", PropertyMap.DeserializePropertyMap(read.CertificateJson).FindProperty("ClientName").getValue());
            Assert.Equal("Café Zoë", PropertyMap.DeserializePropertyMap(read.CertificateJson).FindProperty("SiteName").getValue());
        }
    }
}
