/*
 * Exposes only the Comments text of a ticket update row. XTicketUpdateNotification links one of
 * these to show those comments.
 */
using System.Collections;
using Garrora.ReportClasses;
using System.Data.Common;
using System.Collections.Generic;

namespace Garrora.Data.X
{
    public class XTicketUpdate : XBase
    {
        protected override string GetDatabaseTableName
        {
            get { return TConst.ObjectMetadata[typeof(TTicketUpdate)].DatabaseTable;  }
        }
        public override IList RunReport(TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
        {
            return RunReport<XTicketUpdate>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }

        [XField("Comments")]
        public string Comments { get; private set; }

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
        }

        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (var field in nonXBaseFieldItems)
            {
                // Only one column is used, so an if takes the place of the switch used elsewhere.
                // Every other field name is ignored.
                if (field.FieldName == "Comments")
                {
                    Comments = XAssignValue(Comments, dr[field.Ordinal]);
                }
            }
        }
    }
}
