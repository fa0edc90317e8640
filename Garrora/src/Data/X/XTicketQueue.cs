/*
 * Maps a ticket queue row to a description and an integer order for reports. Apart from its type
 * and table, it loads exactly as XTicketProduct does.
 */
using System.Collections;
using Garrora.ReportClasses;
using System.Data.Common;
using System.Collections.Generic;

namespace Garrora.Data.X
{
    public class XTicketQueue : XBase
    {
        protected override string GetDatabaseTableName
        {
            get { return TConst.ObjectMetadata[typeof(TTicketQueue)].DatabaseTable;  }
        }
        public override IList RunReport(TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
        {
            return RunReport<XTicketQueue>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }

        [XField("Description")]
        public string Description { get; private set; }
        [XField("Order")]
        public int Order { get; private set; }

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
        }

        /// <summary>
        /// Copies Order and Description from the current row and skips every other field.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (var field in nonXBaseFieldItems)
            {

                switch (field.FieldName)
                {
                    case "Order":
                        // A value that is not a boxed int, such as null, gives 0.
                        Order = XAssignValue(Order, dr[field.Ordinal]) as int? ?? 0;
                        break;

                    case "Description":
                        Description = XAssignValue(Description, dr[field.Ordinal]);
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
