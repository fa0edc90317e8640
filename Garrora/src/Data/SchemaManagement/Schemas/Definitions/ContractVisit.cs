/*
 * Defines the contract visit table, which holds visits and visit templates for a contract along
 * with recurrence fields. It adds one index keyed on the template and recurrence columns.
 */
using Core;
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class ContractVisit : TableSchemaBase
    {
        public ContractVisit() : base(typeof(TContractVisit)) { }

        /// <summary>
        /// The index keys on IsTemplate and CreatedFromRecurringItemID, ahead of the Archived,
        /// Deleted, __Draft and Queued flags. RecurringOccurrenceDate is given as the third
        /// argument. The index is the same for any dbType.
        /// </summary>
        public override List<Sql.IndexInfo> GetExtraIndexes(eDatabaseType dbType)
        {
            return new List<Sql.IndexInfo>
                    {
                        new Sql.IndexInfo("ContractItem_RecurringOccurrenceDate_Index_1", "IsTemplate, CreatedFromRecurringItemID, Archived, Deleted, __Draft, Queued", "RecurringOccurrenceDate", DatabaseTable, new List<string>{"7d490f70-3aa8-4a1e-8fc3-ea49f76d6868"})
                    };
        }

        public override string[,] Columns
        {
            get
            {
                // TemplateGUID's type text is nvarchar(100) with no NULL clause, unlike every
                // other row here.
                return new string[,]
                {
                    { "[ContractID]", "[int] NULL" },
                    { "[Title]", "[nvarchar](200) NULL" },
                    { "[SiteID]", "[int] NULL" },
                    { "[NewSiteID]", "[int] NULL" },
                    { "[Complete]", "[bit] NULL" },
                    { "[StartDate]", "[datetime] NULL" },
                    { "[EndDate]", "[datetime] NULL" },
                    { "[IsTemplate]", "[bit] NULL" },
                    { "[IsTemplateActive]", "[bit] NULL" },
                    { "[TemplateDescription]", "[nvarchar](200) NULL" },
                    { "[TemplateGUID]", "[nvarchar](100)" },
                    { "[CreatedFromRecurringItemID]", "[int] NULL" },
                    { "[RecurringOccurrenceDate]", "[datetime] NULL" },
                    { "[ReminderStart]", "[datetime] NULL" },
                    { "[AllDay]", "[bit] NULL" },
                    { "[TemplateNumDays]", "[int] NULL" },
                    { "[StandardJobTemplateID]", "[int] NULL" }
                };
            }
        }
    }
}
