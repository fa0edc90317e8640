/*
 * Tests the certificate builder's core: templates round-trip through JSON, export files load back
 * and don't show their values as plain text, and auto-numbered list columns continue and renumber.
 * It also checks that a component index save to a missing folder fails and that a board report
 * exports as CSV. NewTemplate builds the shared fixture: one page with a text box bound to
 * ClientName, a default value for it, and a Circuit type with an AUTONUMBER CircuitNo. Board
 * builds report rows by hand.
 */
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
            // The text box binding on the page becomes the template's only property, as the Single
            // assertion below checks.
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
            // PopulateMap fills the map from the configuration's default values, so ClientName
            // reads "ACME".
            Assert.Equal("ACME", loaded.Map.FindProperty("ClientName").getValue());
        }

        [Fact]
        public void ExportFileIsEncryptedAndImportsBackTheSameValues()
        {
            PropertyMap map = new PropertyMap();
            map.PropertiesValues.Add(new GarroraProperty("ClientName", "ACME Ltd"));
            // LoadExportData carries the certificate's map as its JSON; ImportData reads it back from there.
            CertificateExport export = new CertificateExport() { SchemaGuid = "5d1e7f0a", CertificateJson = PropertyMap.SerializeMap(map) };
            export.Addresses.Add(new CertificateAddress() { PropertyName = "InstallationAddress", Postcode = "AB1 2CD" });
            string file = Path.GetTempFileName();
            try
            {
                Assert.True(export.Save(file));
                // Read as ASCII, the saved bytes must not contain the client name as plain text.
                Assert.DoesNotContain("ACME Ltd", Encoding.ASCII.GetString(File.ReadAllBytes(file)));

                CertificateExport loaded = CertificateExport.Load(file);
                Assert.Equal("5d1e7f0a", loaded.SchemaGuid);
                Assert.Equal("ACME Ltd", PropertyMap.DeserializePropertyMap(loaded.CertificateJson).FindProperty("ClientName").getValue());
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
            // The rows are numbered 3 and 7, out of sequence, so the test can show that the next
            // number follows the highest value rather than the row count.
            foreach (int n in new[] { 3, 7 })
            {
                GarroraListRow row = Certificate.PopulateMapFromType(cert.Types[0]);
                row.SetPropertyValue("CircuitNo", n);
                rows.Add(row);
            }
            AutoNumberProcessor numbers = new AutoNumberProcessor(cert, rows, list);

            GarroraListRow added = Certificate.PopulateMapFromType(cert.Types[0]);
            numbers.ProcessAutoNumbers(added);
            // The highest existing number, 7, plus one gives 8; counting the rows would have given
            // 3.
            Assert.Equal(8, added.GetPropertyValue("CircuitNo"));

            numbers.ResetAutoNumbers();
            // Reset renumbers the existing rows in list order: 3 becomes 1 and 7 becomes 2.
            Assert.Equal(new object[] { 1, 2 }, rows.ConvertAll(r => r.GetPropertyValue("CircuitNo")).ToArray());
        }

        [Fact]
        public void ComponentIndexSavedToAMissingFolderReportsTheFailure()
        {
            // The folder is never created, so Save fails, and the test accepts any exception type.
            string file = Path.Combine(Path.GetTempPath(), "no-such-folder-" + System.Guid.NewGuid().ToString("N"), "components.xml");
            Assert.ThrowsAny<System.Exception>(() => ComponentManager.Save(file, new ComponentManager()));
        }

        private static GarroraListRow Board(string name, int[] groups, int spareIndex)
        {
            List<GarroraListRow> circuits = new List<GarroraListRow>();
            for (int i = 0; i < groups.Length; i++)
            {
                GarroraListRow circuit = new GarroraListRow();
                circuit.RowProperties.Add(new GarroraProperty("Group", groups[i]));
                // The circuit at spareIndex is typed "S" and every other "B"; -1 leaves the board
                // with no spare.
                circuit.RowProperties.Add(new GarroraProperty("CircuitType", i == spareIndex ? "S" : "B"));
                circuits.Add(circuit);
            }
            GarroraListRow board = new GarroraListRow();
            board.RowProperties.Add(new GarroraProperty("Designation", name));
            board.RowProperties.Add(new GarroraProperty("CircuitDetails", circuits));
            // The designation is the row's display field, which shows up in the report's Name
            // column.
            board.SetDisplayField("Designation");
            return board;
        }

        [Fact]
        public void BoardReportCsvCountsWaysSparesAndPhasesWithTotals()
        {
            // The builder's RunReport action: a report over the DistributionBoards property.
            List<GarroraListRow> boards = new List<GarroraListRow>() { Board("DB1", new[] { 1, 1, 1, 2, 3 }, 3), Board("DB2", new[] { 4, 5 }, -1) };
            // As traced from the expected CSV, DB1 has five circuits in groups 1,1,1,2,3 with one
            // spare, at index 3. The three circuits sharing group 1 count as one 3-phase supply,
            // and groups 2 and 3 count as two 1-phase supplies, giving 5,1,1,2. DB2 has two lone
            // groups, giving 2,0,0,2. The last row sums the columns with no name: 7,1,1,4.
            NICBoardReport report = new NICBoardReport(new GarroraProperty("DistributionBoards", boards));
            report.Process();
            string file = Path.GetTempFileName();
            try
            {
                report.GetReport().ExportResults(file);

                // Only the header row has quoted fields.
                Assert.Equal(new[]
                {
                    "\"Name\",\"Ways on Board\",\"Spare Ways\",\"3 Phase\",\"1 Phase\"",
                    "DB1,5,1,1,2",
                    "DB2,2,0,0,2",
                    ",7,1,1,4"
                }, File.ReadAllLines(file));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
