/*
 * Maps one row of the item-group table onto read-only properties. The table name comes from the
 * metadata registered for TItemGroup, and LoadDataSpecific copies each listed column from the
 * reader into the property with the same name.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Garrora.Search;

namespace Garrora.Data.X
{
    public class XItemGroup : XBase
    {
        /// <summary>
        /// The name is not kept here; it is read from the metadata entry for TItemGroup on each
        /// access.
        /// </summary>
        protected override string GetDatabaseTableName { get { return TConst.ObjectMetadata[typeof(TItemGroup)].DatabaseTable; } }
        public override TSearch GetSearchObject() { throw new NotImplementedException(); }

        /// <summary>
        /// The setters are private, so only code in this class, such as LoadDataSpecific, can set
        /// these values.
        /// </summary>
        [XField("ForeignID")] public int ForeignID { get; private set; }
        [XField("ForeignTable")] public string ForeignTable { get; private set; }
        [XField("Description")] public string Description { get; private set; }
        [XField("Qty")] public decimal Qty { get; private set; }
        [XField("Order")] public decimal Order { get; private set; }

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
        }


        protected override void LoadDataSpecific(DbDataReader dr, List<XBase.FieldItem> nonXBaseFieldItems)
        {
            // Each entry gives a column name and its ordinal in the reader. Names matched by no
            // case below are skipped.
            foreach (FieldItem fi in nonXBaseFieldItems)
            {
                switch (fi.FieldName)
                {
                    case "Description":
                        // XAssignValue receives both the current property value and the raw column
                        // value read at that ordinal.
                        Description = XAssignValue(Description, dr[fi.Ordinal]);
                    break;

                    case "ForeignID":
                        ForeignID = XAssignValue(ForeignID, dr[fi.Ordinal]);
                    break;

                    case "ForeignTable":
                        ForeignTable = XAssignValue(ForeignTable, dr[fi.Ordinal]);
                    break;

                    case "Qty":
                        Qty = XAssignValue(Qty, dr[fi.Ordinal]);
                    break;

                    case "Order":
                        Order = XAssignValue(Order, dr[fi.Ordinal]);
                    break;
                }
            }
        }
    }
}
