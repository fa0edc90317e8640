/*
 * Holds a read-only print record that ties a print record type to a row in another table, with
 * optional contact and company ids. The base class passes LoadDataSpecific the columns it does not
 * handle, and each known name is copied into its property. No related objects are read.
 */
using System.Collections.Generic;
using static Garrora.Printing.PrintEngine;

#pragma warning disable 1591

namespace Garrora.Data.X
{
    public class XPrintRecord : XBase
    {
        #region Database Maintenance
        protected override string GetDatabaseTableName
        {
            get { return TConst.ObjectMetadata[typeof (TPrintRecord)].DatabaseTable; }
        }
        #endregion

        #region Data

        /// <summary>
        /// Stored in the database as an int and converted to the enum when loaded.
        /// </summary>
        [XField("PrintRecordType")]
        public TPrintRecordType PrintRecordType { get; private set; }

        [XField("ForeignID")]
        public int ForeignID { get; private set; }

        [XField("ForeignTable")]
        public string ForeignTable { get; private set; }

        [XField("OptionalContactID")]
        public int OptionalContactID { get; private set; }

        [XField("OptionalCompanyID")]
        public int OptionalCompanyID { get; private set; }
        #endregion

        #region Managed Code

        /// <summary>
        /// Left empty because this type has no related objects to read.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
        }


        /// <summary>
        /// Columns are matched by name, so the order of the cases does not matter. A column missing
        /// from the list leaves its property unchanged.
        /// </summary>
        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (FieldItem item in nonXBaseFieldItems)
            {
                switch (item.FieldName)
                {
                case "PrintRecordType":
                    // The enum is cast to int so XAssignValue works on the stored integer, then
                    // cast back. The cast back does not check that the value is defined.
                    PrintRecordType = (TPrintRecordType)XAssignValue((int)PrintRecordType, dr[item.Ordinal]);
                    break;
                case "ForeignID":
                    ForeignID = XAssignValue(ForeignID, dr[item.Ordinal]);
                    break;
                case "ForeignTable":
                    ForeignTable = XAssignValue(ForeignTable, dr[item.Ordinal]);
                    break;
                case "OptionalCompanyID":
                    OptionalCompanyID = XAssignValue(OptionalCompanyID, dr[item.Ordinal]);
                    break;
                case "OptionalContactID":
                    OptionalContactID = XAssignValue(OptionalContactID, dr[item.Ordinal]);
                    break;
                }
            }
        }
        #endregion
    }
}
