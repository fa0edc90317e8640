/*
 * Writes a table's rows to a CSV file. Export writes one header line built from the first row,
 * then one line per row, and saves the text as UTF-8. Header cells come from the column headers of
 * every table in the certificate bound to the same property as the originating table, matched to
 * each row property by property name. Values containing spaces, commas, quotes or line breaks are
 * quoted with inner quotes doubled. If the write throws, the user sees a message box and Export
 * returns false.
 */
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;

namespace Garrora.CertificateBuilder.Core.GarroraListRowFormatter
{
    public class GarroraListRowExporter
    {
        private Certificate cert;

        public List<GarroraListRow> List { get; private set; }

        private TableControl TableControl { get; set; }

        public GarroraListRowExporter(Certificate Cert, List<GarroraListRow> rows, TableControl originTable)
        {
            // The list is copied, so changes to the caller's list afterwards don't affect the
            // export, but the row objects themselves are shared with the caller.
            cert = Cert;
            // we now clone the original list.
            List = new List<GarroraListRow>(rows);
            TableControl = originTable;
        }

        public bool Export(string filename)
        {
            StringBuilder sbCSV = new StringBuilder();

            // Build the Header
            if (List.Count > 0)
            {
                // The header is built from the first row only, so every row is expected to have
                // the same properties in the same order. An empty list writes an empty file and
                // still returns true.
                sbCSV.AppendLine(BuildHeader(List[0]));
            }

            // Build the rows of the header/properties
            foreach (GarroraListRow row in List)
            {
                sbCSV.AppendLine(BuildRow(row));
            }

            try
            {
                File.WriteAllText(filename, sbCSV.ToString(), Encoding.UTF8);
                return true;
            }
            catch (Exception)
            {
                // Any exception is caught and its details are dropped; the caller only sees false.
                MessageBox.Show(string.Format("An error occured writing to the file {0}", filename), "Export", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            return false;
        }

        private string BuildHeader(GarroraListRow row)
        {
            StringBuilder sbHeader = new StringBuilder();
            // Includes the originating table and any other table bound to the same property.
            // Columns are joined in table order, so when a property name appears in several tables
            // the first header wins.
            List<TableControl> tables = cert.FindAll<TableControl>().FindAll(delegate (TableControl o) { return o.Binding.PropertyName == TableControl.Binding.PropertyName; });
            List<TableColumn> columns = new List<TableColumn>();
            foreach (TableControl tc in tables)
            {
                columns.AddRange(tc.VisibleColumns);
            }

            for (int j = 0; j < row.RowProperties.Count; j++)
            {
                GarroraProperty cp = row.RowProperties[j];

                TableColumn tcolumn = columns.Find(delegate(TableColumn o) { return o.ColumnBinding.PropertyName == cp.PropertyName; });
                if (tcolumn != null)
                {
                    sbHeader.Append(string.Format("\"{0}\"", tcolumn.ColumnHeader));
                }
                else
                {
                    // An unmatched property leaves an empty header cell, and the comma after it
                    // keeps later columns aligned.
                    sbHeader.Append("");
                }

                if (j < row.RowProperties.Count - 1)
                {
                    sbHeader.Append(",");
                }
            }

            return sbHeader.ToString();
        }

        private string BuildRow(GarroraListRow row)
        {
            StringBuilder rowBuilder = new StringBuilder();

            // iterate the properties
            for (int j = 0; j < row.RowProperties.Count; j++)
            {
                // A null value is written as an empty field.
                string val = row.RowProperties[j].getValue()?.ToString() ?? "";
                string returnVal = val;

                // escape is values have whitespace, commas, quotes or line breaks
                if (val.Contains(" ") || val.Contains(",") || val.Contains("\"") || val.Contains("\n") || val.Contains("\r"))
                {
                    // For example, a,b becomes "a,b", and say "hi" becomes "say ""hi""". Values
                    // with only a space are quoted too.
                    returnVal = string.Format("\"{0}\"", val.Replace("\"", "\"\""));
                }

                // append
                rowBuilder.Append(returnVal);

                // append comma if not the last
                if (j < row.RowProperties.Count - 1)
                {
                    rowBuilder.Append(",");
                }
            }
            return rowBuilder.ToString();
        }
    }
}
