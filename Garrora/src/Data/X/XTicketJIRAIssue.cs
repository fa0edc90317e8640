/*
 * Maps one row of the table registered for TTicketJIRAIssue onto read-only properties that reports
 * can show. RunReport passes this type to the shared generic report routine. LoadDataSpecific
 * copies each listed column from the reader's current row into the property of the same name.
 * Every value here is a plain ID or text, so BuildResultSpecific has nothing to attach.
 */
using System.Collections;
using Garrora.ReportClasses;
using System.Data.Common;
using System.Collections.Generic;

namespace Garrora.Data.X
{
    public class XTicketJIRAIssue : XBase
    {
        protected override string GetDatabaseTableName
        {
            get { return TConst.ObjectMetadata[typeof(TTicketJIRAIssue)].DatabaseTable;  }
        }
        /// <summary>
        /// Passes its own type as the type argument, so the shared generic routine builds
        /// XTicketJIRAIssue rows.
        /// </summary>
        public override IList RunReport(TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
        {
            return RunReport<XTicketJIRAIssue>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }

        [XField("JiraRef")]
        public string JiraRef { get; private set; }
        [XField("JiraURL")]
        public string JiraURL { get; private set; }
        [XField("JiraSprint")]
        public string JiraSprint { get; private set; }
        [XField("JiraIssueType")]
        public string JiraIssueType { get; private set; }
        [XField("JiraTitle")]
        public string JiraTitle { get; private set; }

        [XField("TicketID")]
        public int TicketID { get; private set; }
        [XField("JiraID")]
        public int JiraID { get; private set; }

        /// <summary>
        /// Left empty because this class declares no XForeignKey property, so there is no linked
        /// object to read.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
        }

        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            // Each field item carries a column name and an ordinal. The ordinal indexes the
            // reader's current row, so the reader must already be positioned on a row.
            foreach (var field in nonXBaseFieldItems)
            {

                switch (field.FieldName)
                {
                    case "TicketID":
                        // The result goes through an as int? cast. Anything that is not a boxed
                        // int, such as null, makes the ?? take over, so TicketID becomes 0 instead
                        // of throwing.
                        TicketID = XAssignValue(TicketID, dr[field.Ordinal]) as int? ?? 0;
                        break;
                    case "JiraID":
                        JiraID = XAssignValue(JiraID, dr[field.Ordinal]) as int? ?? 0;
                        break;
                    case "JiraURL":
                        JiraURL = XAssignValue(JiraURL, dr[field.Ordinal]);
                        break;
                    case "JiraRef":
                        JiraRef = XAssignValue(JiraRef, dr[field.Ordinal]);
                        break;
                    case "JiraSprint":
                        JiraSprint = XAssignValue(JiraSprint, dr[field.Ordinal]);
                        break;
                    case "JiraIssueType":
                        JiraIssueType = XAssignValue(JiraIssueType, dr[field.Ordinal]);
                        break;
                    case "JiraTitle":
                        JiraTitle = XAssignValue(JiraTitle, dr[field.Ordinal]);
                        break;
                    // Names without a case are ignored, so a new column needs both a property and
                    // a case here.
                    default:
                        break;
                }
            }
        }
    }
}
