// Stand-in for DevExpress's WPF grid: the view's export of the grid as shown (the shown columns
// in their order, the shown rows after sorting and filtering) to CSV, and to .xls as an Excel
// XML spreadsheet (the plain workbook form that Excel opens under that name).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;

namespace DevExpress.Xpf.Grid
{
    public partial class DataViewBase
    {
        public void ExportToCsv(string filePath)
        {
            var text = new StringBuilder();
            foreach (List<string> line in ExportLines())
            {
                text.AppendLine(string.Join(",", line.Select(CsvField)));
            }
            File.WriteAllText(filePath, text.ToString(), Encoding.UTF8);
        }

        public void ExportToXls(string filePath)
        {
            var xml = new StringBuilder();
            xml.AppendLine("<?xml version=\"1.0\"?>");
            xml.AppendLine("<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\">");
            xml.AppendLine("<Worksheet ss:Name=\"Sheet1\"><Table>");
            foreach (List<string> line in ExportLines())
            {
                xml.Append("<Row>");
                foreach (string field in line)
                {
                    xml.Append("<Cell><Data ss:Type=\"String\">").Append(SecurityElement.Escape(field)).Append("</Data></Cell>");
                }
                xml.AppendLine("</Row>");
            }
            xml.AppendLine("</Table></Worksheet></Workbook>");
            File.WriteAllText(filePath, xml.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// The header line, then one line per shown row.
        /// </summary>
        private IEnumerable<List<string>> ExportLines()
        {
            if (Grid == null)
            {
                yield break;
            }
            List<GridColumn> columns = Grid.ShownColumns().ToList();
            yield return columns.Select(c => Convert.ToString(c.Header ?? c.FieldName)).ToList();
            foreach (object row in Grid.Items)
            {
                yield return columns.Select(c => Convert.ToString(c.UnboundType != DevExpress.Data.UnboundColumnType.Bound
                    ? Grid.GetUnboundValue(c, row)
                    : GridControl.GetCellValue(row, c.FieldName))).ToList();
            }
        }

        private static string CsvField(string field)
        {
            if (field.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
            {
                return field;
            }
            return "\"" + field.Replace("\"", "\"\"") + "\"";
        }
    }
}
