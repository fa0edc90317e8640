/*
 * Reads a product component row for reports: its description and the ID of the product it belongs
 * to. XTicketKB links one of these as ProductComponent and shows its Description.
 */
using System.Collections;
using Garrora.ReportClasses;
using System.Data.Common;
using System.Collections.Generic;

namespace Garrora.Data.X
{
    public class XTicketProductComponent : XBase
    {
        protected override string GetDatabaseTableName
        {
            get { return TConst.ObjectMetadata[typeof(TTicketProductComponent)].DatabaseTable;  }
        }
        public override IList RunReport(TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
        {
            return RunReport<XTicketProductComponent>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }

        [XField("Description")]
        public string Description { get; private set; }

        /// <summary>
        /// Both this attribute and the case below use nameof(ProductID). Renaming the property
        /// therefore also renames the column it maps to.
        /// </summary>
        [XField(nameof(ProductID))]
        public int ProductID { get; private set; }

        /// <summary>
        /// Left empty because ProductID is kept as a plain number, not as a linked product object.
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
                    case "Description":
                        Description = XAssignValue(Description, dr[field.Ordinal]);
                        break;
                    case nameof(ProductID):
                        // A null or non-int value leaves ProductID at 0, which the rows cannot
                        // tell apart from a real 0.
                        ProductID = XAssignValue(ProductID, dr[field.Ordinal]) as int? ?? 0;
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
