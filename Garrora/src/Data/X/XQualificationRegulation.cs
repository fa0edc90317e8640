using Garrora.Search;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data.X
{
    /// <summary>
    /// Read-only row for a qualification regulation's description and URL.
    /// </summary>
    public class XQualificationRegulation : XBase
    {
        protected override string GetDatabaseTableName
        {
            get
            {
                return TConst.ObjectMetadata[typeof(TQualificationRegulation)].DatabaseTable;
            }
        }

        public override string GetSearchIDFieldName
        {
            get
            {
                // Pipe-separated search key: label, type, table and column, in the same form as
                // the call date key in XCall.
                return "ID|(int)|QualificationRegulation|ID";
            }
        }

        public override TSearch GetSearchObject()
        {
            return new TQualificationRegulationSearch();
        }

        #region Database Fields

        [XField("Description")]
        public string Description { get; private set; }
        [XField("URL")]
        public string URL { get; private set; }

        #endregion Database Fields

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
        }
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            #region X System Fields
            #endregion X System Fields
            #region Database Fields
            // Iterate over the fields - we don't know exatly what they are. The ordinal contains
            // the position the field is defined in the database - which will (should, has to) be the
            // exact same location within the DataReader - as given by GetOrdinal.
            foreach (FieldItem fieldItem in nonXBaseFieldItems)
            {
                switch (fieldItem.FieldName)
                {
                    // There is no default case; any other field name is skipped.
                    case "URL":
                        {
                            this.URL = XBase.XAssignValue(this.URL, dr[fieldItem.Ordinal]);
                            break;
                        }
                    case "Description":
                        {
                            this.Description = XBase.XAssignValue(this.Description, dr[fieldItem.Ordinal]);
                            break;
                        }
                        #endregion Database Fields
                }
            }
        }
    }
}
