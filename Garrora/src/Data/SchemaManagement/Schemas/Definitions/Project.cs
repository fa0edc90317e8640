/*
 * Describes the project table to the schema layer: the constructor binds the schema to the
 * TProject row type, Constraint returns one unique index on ProjectNumber against DatabaseTable,
 * and Columns returns the column list as pairs of name and SQL type. Both getters build a new
 * object on every read, so a caller that changes the returned list or array does not affect later
 * reads. The class keeps no state of its own and overrides neither IsUsedBySync nor the base index
 * methods, so those come from TableSchemaBase.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class Project : TableSchemaBase
    {
        #region Constructors
        public Project() : base(typeof(TProject))
        { }
        #endregion

        #region Public methods
        /// <summary>
        /// Uniqueness constraint on ProjectNumber; two projects cannot share a number once the
        /// constraint is applied.
        /// </summary>
        public override Garrora.Data.Sql.IndexInfo Constraint
        {
            // The column list names ProjectNumber in brackets, matching the bracketed name in
            // Columns. The third argument is an empty string, as in the other constraints.
            get
            {
                // The GUID list is passed through to IndexInfo unchanged; keep it as it stands
                // when editing the constraint.
                return new Sql.IndexInfo("C_ProjectNumber", "[ProjectNumber]", "", DatabaseTable, new List<string>() { "d61a9635-f067-48f3-8232-225edfb1b6ec" });
            }
        }
        /// <summary>
        /// Project columns; every one is NULL-able, including ProjectNumber, which is also the
        /// constraint key.
        /// </summary>
        public override string[,] Columns
        {
            // Each row pairs a column name with its SQL type. Because the array is rectangular,
            // every row must hold exactly two entries, so a row with one entry fails to compile.
            // Dates such as StartDate and ReminderTime are datetime, flags are bit, and
            // ReminderDays is a plain int with no unit in the schema.
            get
            {
                // ExchangeRate uses decimal(22,6), so a rate keeps six decimal places (for example
                // 1.234567), while money totals keep two under decimal(18,2).
                return new string[,] {
                    { "[ProjectNumber]", "[int] NULL" },
                    { "[Revision]", "[nvarchar](20) NULL" },
                    { "[CompanyID]", "[int] NULL" },
                    { "[AddressGrouping]", "[int] NULL" },
                    { "[LocationAddressID]", "[int] NULL" },
                    { "[Description]", "[nvarchar](200) NULL" },
                    { "[Ref]", "[nvarchar](50) NULL" },
                    { "[CustomerRef]", "[nvarchar](50) NULL" },
                    { "[StartDate]", "[datetime] NULL" },
                    { "[EndDate]", "[datetime] NULL" },
                    { "[ProjectDate]", "[datetime] NULL" },
                    { "[TenderDate]", "[datetime] NULL" },
                    { "[ActiveProject]", "[bit] NULL" },
                    { "[Direct]", "[bit] NULL" },
                    { "[ProjectTypeClassificationID]", "[int] NULL" },
                    { "[ProjectStatusClassificationID]", "[int] NULL" },
                    { "[TravelAtWorkRates]", "[bit] NULL" },
                    { "[CurrencyID]", "[int] NULL" },
                    { "[ExchangeRate]", "[decimal](22,6) NULL" },
                    { "[ExchangeRateDate]", "[datetime] NULL" },
                    { "[Contribution]", "[decimal](18,2) NULL" },
                    { "[DefaultLabourMarkup]", "[decimal](18,2) NULL" },
                    { "[DefaultMaterialsMarkup]", "[decimal](18,2) NULL" },
                    { "[DefaultMiscMarkup]", "[decimal](18,2) NULL" },
                    { "[TotalEstimatedCharge]", "[decimal](18,2) NULL" },
                    { "[TotalEstimatedCost]", "[decimal](18,2) NULL" },
                    { "[OverallMarkup]", "[decimal](18,2) NULL" },
                    { "[EnableReminders]", "[bit] NULL" },
                    { "[RemindAllUsers]", "[bit] NULL" },
                    { "[ReminderDays]", "[int] NULL" },
                    { "[ReminderTime]", "[datetime] NULL" },
                    { "[ReminderStart]", "[datetime] NULL" },
                    { "[v3Address]", "[nvarchar](255) NULL" },
                    { "[v3LocationAddress]", "[nvarchar](255) NULL" },
                    { "[GroupedView]", "[bit] NULL" },
                    { "[EstimatedTotalCost_INVALIDATED]", "[bit] NULL" },
                    { "[CostSetting]", "[nvarchar](30) NULL" },
                    { "[ActionListsCompleteStored]", "[int] NULL" },
                    { "[Complete]", "[bit] NULL" },
                    { "[ResponsibleUserID]", "[int] NULL" },
                    { "[CompleteDate]", "[datetime] NULL" }
                };
            }
        }

        #endregion
    }
}
