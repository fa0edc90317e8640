/*
 * Turns a list of report rows into a CSV file. Properties of the row type marked with ReportColumn
 * become the columns, their Order fixes the column position, and Summary marks integer columns
 * that get a total in a final row. BoardReport is one such row type, holding a board's name and
 * its way and phase counts. ExportResults writes a header of quoted captions, one line per item
 * through RowBuilder, and the totals line, then saves the text to a file.
 */
using Garrora.CertificateBuilder.Core.CertificateCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace Garrora.CertificateBuilder.Core.CertificateCore
{
    /// <summary>
    /// Order is both the sort key for the header and the key RowBuilder uses to find a property. A
    /// type's orders must run 0, 1, 2 and so on, without gaps or repeats: a repeated order makes
    /// the cache's Add throw, and a gap leaves a cell empty.
    /// </summary>
    public class ReportColumn : Attribute
    {
        public ReportColumn(string caption, int order, string fieldname)
        {
            this.Caption = caption;
            this.Order = order;
            this.Fieldname = fieldname;
        }

        public string Caption { get; set; }
        public int Order { get; set; }
        public string Fieldname { get; set; }
        /// <summary>
        /// Whether to generate a summary for this column
        /// </summary>
        public bool Summary { get; set; }
    }

    public class BoardReport
    {
        public BoardReport(string name)
        {
            BoardName = name;
        }

        /// <summary>
        /// Not marked as a column, so it never appears in the export.
        /// </summary>
        public int BoardID { get; set; }

        [ReportColumn("Name", 0, "BoardName")]
        public string BoardName
        {
            get;
            private set;
        }

        [ReportColumn("Ways on Board", 1, "BoardWays", Summary = true)]
        public int BoardWays { get; set; }

        [ReportColumn("Spare Ways", 2, "BoardWaysSpare", Summary = true)]
        public int BoardWaysSpare { get; set; }

        [ReportColumn("3 Phase", 3, "ThreePhase", Summary = true)]
        public int ThreePhase { get; set; }

        [ReportColumn("1 Phase", 4, "SinglePhase", Summary = true)]
        public int SinglePhase { get; set; }

        /// <summary>
        /// Lists the four counts but not the board name.
        /// </summary>
        public string ToPrint()
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine($"Ways on board - {BoardWays}");
            builder.AppendLine($"Spare ways - {BoardWaysSpare}");
            builder.AppendLine($"3 phase - {ThreePhase}");
            builder.AppendLine($"Single phase - {SinglePhase}");

            return builder.ToString();
        }
    }

    public class ReportOutput<T>
    {
        /// <summary>
        /// Because this is a static field in a generic class, each row type T gets its own cache.
        /// The cache maps column Order to property descriptor.
        /// </summary>
        static Dictionary<int, PropertyDescriptor> Descriptors = new Dictionary<int, PropertyDescriptor>();

        public List<T> ReportItems { get; set; } = new List<T>();

        /// <summary>
        /// The report type being generated - bound to the actual class being generated here fro the PropertyMapReport
        /// </summary>
        /// <returns></returns>
        public Type GetReportType()
        {
            return typeof(T);
        }

        /// <summary>
        /// Not written by ExportResults.
        /// </summary>
        public int TotalBoards { get; set; }

        public string ReportTitle { get; set; }

        public void ExportResults(string filename)
        {
            
            List<ReportColumn> headerCols = new List<ReportColumn>();
            foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(GetReportType()))
            {
                ReportColumn columAttr = descriptor.Attributes.OfType<ReportColumn>().FirstOrDefault();
                if (columAttr != null)
                {
                    headerCols.Add(columAttr);
                }
            }
            headerCols.Sort((a, b) => a.Order.CompareTo(b.Order));

            List<string> columns = new List<string>();
            foreach (var col in headerCols)
            {
                // Every caption is wrapped in double quotes, whatever it contains.
                columns.Add($"\"{col.Caption}\"");
            }

            StringBuilder file = new StringBuilder();

            file.AppendLine(string.Join(",", columns));

            foreach (var report in ReportItems)
            {
                file.AppendLine(RowBuilder(report, headerCols));
            }

            // Generic Summary
            StringBuilder sum = new StringBuilder();

            // Builds the totals line: non-summary columns stay blank, and a comma follows every
            // column but the last. For two boards with 12 and 8 ways, the line starts ",20," after
            // the empty name column.
            int m = 0;
            foreach (var col in headerCols)
            {
                string sumValue = "";
                if (col.Summary)
                {
                    // Reads the property named by Fieldname through reflection and casts it to
                    // int, so a Summary column must name an int property.
                    sumValue = ReportItems.Sum(o => (int)o.GetType().GetProperty(col.Fieldname).GetValue(o)).ToString();
                }

                if (m < headerCols.Count - 1)
                {
                    sumValue += ",";
                }

                sum.Append(sumValue);

                m += 1;
            }

            file.AppendLine(sum.ToString());

            // Write failures are passed on to the caller so it knows the file was not written.
            File.WriteAllText(filename, file.ToString());
        }

        private string RowBuilder(T row, List<ReportColumn> columns)
        {
            // The cache is filled on the first call and then reused by every later export of the
            // same T.
            if (Descriptors.Count == 0)
            {
                foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(typeof(T)))
                {
                    foreach (Attribute attr in descriptor.Attributes)
                    {
                        ReportColumn rep = attr as ReportColumn;
                        if (rep != null)
                        {
                            Descriptors.Add(rep.Order, descriptor);
                        }
                    }
                }
            }

            StringBuilder builder = new StringBuilder();

            for (int i = 0; i < columns.Count; i++)
            {
                // Column i is filled from the descriptor whose Order is i; a missing descriptor or
                // a null value leaves the cell empty.
                if (Descriptors.ContainsKey(i))
                {
                    var value = Descriptors[i].GetValue(row);

                    if (value != null)
                    {
                        var toString = value.ToString();

                        // Values containing a line break or comma are wrapped in quotes so the
                        // line keeps its column count; all other values are written as they are.
                        if (toString.Contains("\n") || toString.Contains("\r") || toString.Contains(","))
                        {
                            toString = string.Format("\"{0}\"", toString);
                        }

                        builder.Append(toString);
                    }
                }

                if (i < columns.Count -1)
                {
                    builder.Append(",");
                }
            }

            return builder.ToString();
        }
    }
}
