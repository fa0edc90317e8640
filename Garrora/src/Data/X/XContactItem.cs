/*
 * Maps a row of the contact item table onto an object holding its type, two values, a description
 * and two flags. LoadDataSpecific copies each listed column from the reader by ordinal, matching
 * column names against the XField names. BuildResultSpecific has nothing to load because the class
 * declares no child objects.
 */
using Garrora.Search;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data.X
{
    /// <summary>
    /// X database class for the ContactItem table.
    /// </summary>
    public class XContactItem : XBase
    {
        /// <summary>
        /// The table name is taken from the metadata registered for TContactItem.
        /// </summary>
        protected override string GetDatabaseTableName { get { return TConst.ObjectMetadata[typeof(TContactItem)].DatabaseTable; } }

        public override TSearch GetSearchObject()
        {
            return new TContactItemSearch();
        }

        #region DBFields
        [XField("ContactType")]
        public string ContactType { get; private set; }

        [XField("Value")]
        public string Value { get; private set; }

        [XField("Value2")]
        public string Value2 { get; private set; }

        [XField("Description")]
        public string Description { get; private set; }

        [XField("Default")]
        public bool Default { get; private set; }

        [XField("PrivateStaffData")]
        public bool PrivateStaffData { get; private set; }

        #endregion

        /// <summary>
        /// Left empty because there are no XForeignKey properties to read.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
        }

        /// <summary>
        /// Each case label must match an XField name and other names are skipped, so a new column
        /// needs both a property and a case here.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            // Load database fields into the XBase instance fields
            foreach (FieldItem f in nonXBaseFieldItems)
            {
                switch (f.FieldName)
                {
                    case "ContactType":
                        ContactType = XAssignValue(ContactType, dr[f.Ordinal]);
                        break;
                    case "Value":
                        Value = XAssignValue(Value, dr[f.Ordinal]);
                        break;
                    case "Value2":
                        Value2 = XAssignValue(Value2, dr[f.Ordinal]);
                        break;
                    case "Description":
                        Description = XAssignValue(Description, dr[f.Ordinal]);
                        break;
                    case "Default":
                        Default = XAssignValue(Default, dr[f.Ordinal]);
                        break;
                    case "PrivateStaffData":
                        PrivateStaffData = XAssignValue(PrivateStaffData, dr[f.Ordinal]);
                        break;
                }
            }
        }
    }
}
