
/*
 * Defines the Report table for TReport as five nullable columns.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class Report : TableSchemaBase
    {
        #region Constructors

        public Report() : base(typeof(TReport))
        { }

        #endregion

        #region Public Methods

        /// <summary>
        /// ReportData is varbinary(MAX) and holds bytes of any length up to 2 GB. IsUserTemplate
        /// and IsWidget are bits that can also be NULL.
        /// </summary>
        public override string[,] Columns
        {
            get
            {
                return new string[,] 
                {
                    { "[ReportDescription]", "[nvarchar](100) NULL" }
                    , { "[ReportCategory]", "[nvarchar](100) NULL" }
                    , { "[ReportData]", "[varbinary](MAX) NULL" }
                    , { "[IsUserTemplate]", "[bit] NULL" }
                    , { "[IsWidget]", "[bit] NULL" }
                }; 
            }
        }
        #endregion
    }
}
