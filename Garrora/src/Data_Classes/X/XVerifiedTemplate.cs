/*
 * Reads verified template records through the X data framework. LoadDataSpecific copies four text
 * columns, each marked for reporting and grouping, from a data reader, and there are no joins to
 * build.
 */
#pragma warning disable 1591

using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using Garrora.Data;
using Garrora.Data.X;

namespace Garrora.Data_Classes.X
{
	public class XVerifiedTemplate : XBase
	{
        /// <summary>
        /// The table name comes from TVerifiedTemplate's metadata.
        /// </summary>
        protected override string GetDatabaseTableName => TConst.ObjectMetadata[typeof(TVerifiedTemplate)].DatabaseTable;
        #region Fields
        #region SchemaGUID
        [GarroraReportOptions(true, false, "SchemaGUID")]
        [XField("SchemaGUID")]
        [XGroupable]
        public string SchemaGUID { get; private set; }

        #endregion
        #region BaseColour
        /// <summary>
        /// The region is named BaseColour, but both the property and the column it reads are
        /// BaseColourHex.
        /// </summary>
        [GarroraReportOptions(true, false, "BaseColourHex")]
        [XField("BaseColourHex")]
        [XGroupable]
        public string BaseColourHex { get; private set; }

        #endregion
        #region ShortCode
        [GarroraReportOptions(true, false, "ShortCode")]
        [XField("ShortCode")]
        [XGroupable]
        public string ShortCode { get; private set; }

        #endregion
        #region Description
        [GarroraReportOptions(true, false, "Description")]
        [XField("Description")]
        [XGroupable]
        public string Description { get; private set; }

        #endregion
		#endregion

        public override Search.TSearch GetSearchObject()
        {
            return new Search.TVerifiedTemplateSearch();
        }

        #region Custom Record Loader
        /// <summary>
        /// Field names are matched against the XField column names, so renaming a column means
        /// changing both the attribute and its case label here. Unknown names are passed over.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (var fieldItem in nonXBaseFieldItems)
            {
                switch (fieldItem.FieldName)
                {
                    case "ShortCode":
                        ShortCode = XAssignValue(ShortCode, dr[fieldItem.Ordinal]);
                        break;
                    case "SchemaGUID":
                        SchemaGUID = XAssignValue(SchemaGUID, dr[fieldItem.Ordinal]);
                        break;
                    case "Description":
                        Description = XAssignValue(Description, dr[fieldItem.Ordinal]);
                        break;
                    case "BaseColourHex":
                        BaseColourHex = XAssignValue(BaseColourHex, dr[fieldItem.Ordinal]);
                        break;
                }
            }
        }
        #endregion


        /// <summary>
        /// Left empty because this class declares no XForeignKey properties, so there are no joined
        /// objects to read.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
        }
    }
}
#pragma warning restore 1591
