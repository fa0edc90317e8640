/*
 * Maps a row of the recurring-item table onto six plain fields: two foreign ID and table pairs, a
 * second foreign context and an invoice customer ID. It has no search object and reads no related
 * objects; LoadDataSpecific is its only data path.
 */
using Garrora.Search;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data.X
{
    public class XRecurringItem : XBase
    {
        /// <summary>
        /// The table name comes from the TRecurringItem metadata entry.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get
            {
                return TConst.ObjectMetadata[typeof(TRecurringItem)].DatabaseTable;
            }
        }

        /// <summary>
        /// Always returns null, so callers of this override get no search object for this type.
        /// </summary>
        public override TSearch GetSearchObject()
        {
            return null;
        }

        // Implementation - Simple fields

        [XField("ForeignID")]
        public int ForeignID { get; private set; }

        [XField("ForeignTable")]
        public string ForeignTable { get; private set; }

        [XField("ForeignID2")]
        public int ForeignID2 { get; private set; }

        [XField("ForeignTable2")]
        public string ForeignTable2 { get; private set; }

        [XField("InvoiceCustomerID")]
        public int InvoiceCustomerID { get; private set; }

        [XField("ForeignContext2")]
        public string ForeignContext2 { get; private set; }

        /// <summary>
        /// Empty: no singleton or list is read for this type.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
        }

        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (var item in nonXBaseFieldItems)
            {
                // Values are read by Ordinal and matched on field name. A property whose name is
                // not in the field list keeps its default of 0 or null.
                switch (item.FieldName)
                {
                    case ("ForeignID"):
                        this.ForeignID = XAssignValue(this.ForeignID, dr[item.Ordinal]);
                        break;

                    case ("ForeignTable"):
                        this.ForeignTable = XAssignValue(this.ForeignTable, dr[item.Ordinal]);
                        break;

                    case ("ForeignID2"):
                        this.ForeignID2 = XAssignValue(this.ForeignID2, dr[item.Ordinal]);
                        break;

                    case ("ForeignTable2"):
                        this.ForeignTable2 = XAssignValue(this.ForeignTable2, dr[item.Ordinal]);
                        break;

                    case ("InvoiceCustomerID"):
                        this.InvoiceCustomerID = XAssignValue(this.InvoiceCustomerID, dr[item.Ordinal]);
                        break;

                    case ("ForeignContext2"):
                        this.ForeignContext2 = XAssignValue(this.ForeignContext2, dr[item.Ordinal]);
                        break;
                }
            }
        }
    }
}
