using System.Collections.Generic;
using System.IO;
using System.Text;
using ElectricalDesigner.Core;
using ElectricalDesigner.Core.Project;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Xunit;

namespace ElectricalDesigner.Tests
{
    /// <summary>
    /// The designer's project as TfrmMain saves and opens it: a .edpj file, a library item and the
    /// boards of a certificate.
    /// </summary>
    public class ProjectTests
    {
        // A supply feeding DB1, whose second circuit feeds DB2, with a note tied to DB1: what the
        // toolbox builds (CircuitGenerator gives the circuits of a 6-way board).
        private static Project NewProject()
        {
            Project project = new Project() { Title = "Unit 4" };
            DistributionBoard db1 = new DistributionBoard() { Designation = "DB1" };
            db1.AddChildren(CircuitGenerator.Generate(6, 1, 1, "{Number}", 0).ConvertAll<BaseNode>(c => c));
            DistributionBoard db2 = new DistributionBoard() { Designation = "DB2", NoOfPhases = "3" };
            db1.Children[1].AddChild(db2);
            MainSupply supply = new MainSupply();
            supply.AddChild(db1);
            project.Model.ProjectSupplies.Add(supply);
            project.Model.Comments.Add(new DrawingComment() { Text = "Garage", AtttachmentNode = db1 });
            return project;
        }

        private static void AssertSameDrawing(Project loaded)
        {
            DistributionBoard db1 = (DistributionBoard)loaded.Model.ProjectSupplies[0].Children[0];
            Assert.Equal("DB1", db1.Designation);
            Assert.Equal(6, db1.Children.Count);
            Assert.Equal("2", ((Circuit)db1.Children[1]).Number);
            DistributionBoard db2 = (DistributionBoard)db1.Children[1].Children[0];
            Assert.Equal("3", db2.NoOfPhases);
            Assert.Same(db1.Children[1], db2.Parent);
        }

        [Fact]
        public void EdpjFileSavedAndOpenedGivesTheSameDrawing()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".edpj");
            try
            {
                NewProject().SaveJson(file);
                Project loaded = Project.LoadJson(file);

                Assert.Equal("Unit 4", loaded.Title);
                AssertSameDrawing(loaded);
                Assert.Same(loaded.Model.ProjectSupplies[0].Children[0], loaded.Model.Comments[0].AtttachmentNode);
                Assert.False(loaded.IsDirty);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void LibraryItemKeepsTheDrawingThroughItsAsciiData()
        {
            // TfrmMain stores Save() as ASCII text in TAuxiliaryData.Data and opens it back the same way.
            string data = ASCIIEncoding.ASCII.GetString(NewProject().Save());
            Project loaded = Project.Load(ASCIIEncoding.ASCII.GetBytes(data));

            AssertSameDrawing(loaded);
        }

        [Fact]
        public void CertificateBoardsSavedToTheMapOpenAsTheSameTree()
        {
            Project project = NewProject();
            PropertyMap map = new PropertyMap();
            map.PropertiesValues.Add(new GarroraProperty(JSystem.BOARDS_PROPERTY, project.SaveToMap(null, null)));
            // As stored in TCertificateData.CertificateJson and read back by OpenCertificate.
            PropertyMap stored = PropertyMap.DeserializePropertyMap(PropertyMap.SerializeMap(map));

            JSystem system = new JSystem();
            system.LoadFromMap(stored);
            Project opened = new Project();
            opened.Model = ProjectModel.LoadFromJson(system, opened, boards => null);

            Assert.Equal(2, system.Boards.Count);
            Assert.Empty(opened.BoardPurgatory);
            AssertSameDrawing(opened);
        }

        [Fact]
        public void ABoardRowChangedInTheMapRaisesTheMapsChangeUnlessDisabled()
        {
            PropertyMap map = new PropertyMap();
            map.PropertiesValues.Add(new GarroraProperty(JSystem.BOARDS_PROPERTY, NewProject().SaveToMap(null, null)));
            map.HookEvents();
            List<GarroraProperty> raised = new List<GarroraProperty>();
            map.OnCertificatePropertyChanged += p => raised.Add(p);
            GarroraListRow board = ((List<GarroraListRow>)map.FindProperty(JSystem.BOARDS_PROPERTY).Value)[0];

            board.SetPropertyValue("Designation", "DB9", true);
            Assert.Empty(raised);
            // As WelviMex's board designer renames a board.
            board.SetPropertyValue("Designation", "DB7", false);
            Assert.Equal("DB7", Assert.Single(raised).getValue());
            // As a grid bound to the boards' table edits a cell.
            System.ComponentModel.TypeDescriptor.GetProperties(board)["Designation"].SetValue(board, "DB8");
            Assert.Equal(2, raised.Count);
        }
    }
}
