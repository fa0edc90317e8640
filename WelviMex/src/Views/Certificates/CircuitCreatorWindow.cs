using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Garrora.CertificateBuilder.Core.CertificateCore;
using NorvaRo.Controls.ApplicationWindows;
using NorvaRo.HelperWindow.Lookup;

namespace WelviMex.Views.Certificates
{
    /// <summary>
    /// The certificate window's "CircuitWizard": adds a run of circuits to a circuit table, numbered
    /// as the board designer's circuit wizard numbers them (CircuitGenerator); the phases of one
    /// multi-phase circuit share a group.
    /// </summary>
    public class CircuitCreatorWindow : Garrora.ControlLibrary.Window.GarroraBaseWindow, IResultHelperWindow
    {
        private readonly TextBox tbCount, tbStart, tbFormat, tbDesignation;
        private readonly ComboBox cbPhases;
        private List<GarroraListRow> rows;

        /// <summary>
        /// The same list that came in as the source, with the new rows appended.
        /// </summary>
        public object Result { get { return rows; } }

        public CircuitCreatorWindow()
        {
            var form = new HelperWindowForm(this, "Circuit Wizard", Create);
            tbCount = form.AddText("Number of circuits", "1");
            cbPhases = form.Add("Phases", new ComboBox { ItemsSource = new[] { 1, 3 }, SelectedIndex = 0 });
            tbStart = form.AddText("First circuit number", "1");
            tbFormat = form.AddText("Number format", "{Number}/L{Phase}");
            tbDesignation = form.AddText("Designation");
        }

        /// <summary>
        /// The table's rows come in as the source; with none the window is not shown.
        /// </summary>
        public void Init(object sourceData, ExternalCertificateFunctions externFunc, ref bool showWindow)
        {
            // Any other source leaves rows null and the window unshown, so Create never runs with
            // a null list.
            rows = sourceData as List<GarroraListRow>;
            showWindow = rows != null;
            if (rows != null)
            {
                // This is the highest numeric circuit number, with text that does not parse
                // counting as 0. For example, numbers "1", "2" and "7/L1" give 2, so the start is
                // 3. An empty table gives a start of 1.
                int last = rows.Select(r => int.TryParse(r.GetPropertyValue("CircuitNumber")?.ToString(), out int n) ? n : 0).DefaultIfEmpty(0).Max();
                tbStart.Text = (last + 1).ToString();
            }
        }

        private void Create()
        {
            // Count must be at least 1. The first number may be any int, including 0 or a negative
            // one.
            if (!int.TryParse(tbCount.Text, out int count) || count < 1 || !int.TryParse(tbStart.Text, out int start))
            {
                MessageBox.Show("Enter the number of circuits and the first circuit number.", Title, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Always a boxed int from { 1, 3 }, since index 0 is preselected.
            int phases = (int)cbPhases.SelectedItem;
            // The highest existing group is passed so new groups follow it. Rows with no group
            // count as 0.
            int lastGroup = rows.Select(r => r.Group ?? 0).DefaultIfEmpty(0).Max();

            foreach (var circuit in ElectricalDesigner.CircuitGenerator.Generate(count, phases, start, tbFormat.Text, lastGroup))
            {
                var row = NewRow();
                row.SetPropertyValue("CircuitNumber", circuit.Number);
                row.SetPropertyValue("CircuitDesignation", tbDesignation.Text);
                // The row count before the Add, so appended rows get consecutive display indexes
                // after the existing ones.
                row.SetPropertyValue("DisplayIndex", rows.Count);
                // Single-phase circuits get no Group.
                if (phases > 1)
                {
                    row.SetPropertyValue("Group", circuit.Group);
                }
                rows.Add(row);
            }
            DialogResult = true;
        }

        /// <summary>
        /// A blank row laid out as the table's rows are (the circuit type when the table is empty).
        /// </summary>
        private GarroraListRow NewRow()
        {
            var row = new GarroraListRow();
            // The new row copies the first row's property names and value types with null values.
            // DB properties keep their class type with ID 0.
            if (rows.Count > 0)
            {
                foreach (var p in rows[0].RowProperties)
                {
                    var db = p as GarroraDBProperty;
                    row.RowProperties.Add(db != null
                        ? new GarroraDBProperty(p.PropertyName, null, 0, db.GarroraClassType)
                        : GarroraProperty.Create(p.PropertyName, GarroraProperty.TypeToStringType(p.getValue()?.GetType() ?? typeof(string)), null));
                }
            }
            else
            {
                // An empty table has no row to copy, so the layout comes from the embedded circuit
                // details map.
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(CertificateType));
                using (var stream = new System.IO.MemoryStream(NorvaRo.Properties.Resources.CircuitDetailsMap))
                {
                    row.BuildRowFromParent((CertificateType)serializer.Deserialize(stream));
                }
            }
            return row;
        }
    }
}
