/*
 * Maps a ticket product row, a description and an integer order, for reports. XTicketKB attaches
 * one of these as its Product and shows the Description as ProductName.
 */
using System.Collections;
using Garrora.ReportClasses;
using System.Data.Common;
using System.Collections.Generic;

namespace Garrora.Data.X
{
    public class XTicketProduct : XBase
    {
        protected override string GetDatabaseTableName
        {
            get { return TConst.ObjectMetadata[typeof(TTicketProduct)].DatabaseTable;  }
        }
        public override IList RunReport(TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
        {
            return RunReport<XTicketProduct>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }

        [XField("Description")]
        public string Description { get; private set; }
        [XField("Order")]
        public int Order { get; private set; }

        /// <summary>
        /// Left empty because the class declares no linked objects to attach.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
        }

        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (var field in nonXBaseFieldItems)
            {

                switch (field.FieldName)
                {
                    case "Order":
                        // Order falls back to 0 whenever the value is not a boxed int, such as
                        // when it is null.
                        Order = XAssignValue(Order, dr[field.Ordinal]) as int? ?? 0;
                        break;

                    case "Description":
                        Description = XAssignValue(Description, dr[field.Ordinal]);
                        break;
                    // Any other column name is skipped.
                    default:
                        break;
                }
            }
        }
    }
}
