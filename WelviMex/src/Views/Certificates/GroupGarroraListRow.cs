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
    /// The certificate window's "GroupMaker": the ticked rows of a table are put in one group (the
    /// rows' Group property), a new one unless another number is entered; 0 takes them out of
    /// their group.
    /// </summary>
    public class GroupGarroraListRow : Garrora.ControlLibrary.Window.GarroraBaseWindow, IResultHelperWindow
    {
        private readonly ListBox lstRows;
        private readonly TextBox tbGroup;
        private List<GarroraListRow> rows;

        public object Result { get { return rows; } }

        public GroupGarroraListRow()
        {
            var form = new HelperWindowForm(this, "Group Rows", Apply);
            lstRows = form.Add("Rows", new ListBox { Height = 300 });
            tbGroup = form.AddText("Group");
        }

        /// <summary>
        /// The table's rows come in as the source; with none the window is not shown.
        /// </summary>
        public void Init(object sourceData, ExternalCertificateFunctions externFunc, ref bool showWindow)
        {
            rows = sourceData as List<GarroraListRow>;
            showWindow = rows != null;
            if (rows != null)
            {
                foreach (var row in rows)
                {
                    lstRows.Items.Add(new CheckBox { Content = Describe(row), Tag = row });
                }
                tbGroup.Text = (rows.Select(r => r.Group ?? 0).DefaultIfEmpty(0).Max() + 1).ToString();
            }
        }

        /// <summary>
        /// The row's first few text values with its group, e.g. "1 Lights (group 2)".
        /// </summary>
        private static string Describe(GarroraListRow row)
        {
            string text = string.Join(" ", row.RowProperties.Select(p => p.getValue() as string).Where(s => !string.IsNullOrWhiteSpace(s)).Take(3));
            return row.Group > 0 ? string.Format("{0} (group {1})", text, row.Group) : text;
        }

        private void Apply()
        {
            var ticked = lstRows.Items.OfType<CheckBox>().Where(c => c.IsChecked == true).Select(c => (GarroraListRow)c.Tag).ToList();
            if (ticked.Count == 0 || !int.TryParse(tbGroup.Text, out int group) || group < 0)
            {
                MessageBox.Show("Tick the rows to group and enter the group number.", Title, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            foreach (var row in ticked)
            {
                row.Group = group;
            }
            DialogResult = true;
        }
    }
}
