/*
 * Defines the RateLink table for TRateLink: eight nullable columns and a C_RATELINK constraint
 * spanning four of them.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class RateLink : TableSchemaBase
    {
        #region Constructors
        public RateLink() : base(typeof(TRateLink))
        { }
        #endregion

        #region Public methods
        /// <summary>
        /// The constraint covers ClassificationID, ForeignTable, ForeignID and ForeignGrouping in
        /// that order, and each is declared in Columns. A new IndexInfo is built on each read.
        /// </summary>
        public override Sql.IndexInfo Constraint
        {
            get
            {
                return new Sql.IndexInfo("C_RATELINK", "[ClassificationID], [ForeignTable], [ForeignID], [ForeignGrouping]", "", DatabaseTable, new List<string>() { "feb719f5-16d4-41e8-ab14-40088cc25325" });
            }
        }
        /// <summary>
        /// ForeignTable is nvarchar(100), so each constraint key combines text of up to 100
        /// characters with three ints. The other four columns are plain nullable ints outside the
        /// constraint.
        /// </summary>
        public override string[,] Columns 
        { 
            get
            { 
                return new string[,] {
                    { "[ChargeOutRateID]", "[int] NULL" }, 
                    { "[CostRateID]", "[int] NULL" }, 
                    { "[ForeignID]", "[int] NULL" }, 
                    { "[ForeignGrouping]", "[int] NULL" }, 
                    { "[ForeignTable]", "[nvarchar](100) NULL " },
                    { "[ClassificationID]", "[int] NULL" },
                    { "[CustomChargeOutRateID]", "[int] NULL" }, 
                    { "[CustomCostRateID]", "[int] NULL" } 
                }; 
            }
        }
        #endregion
    }
}
