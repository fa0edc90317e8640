/*
 * Declares the table bound to TServiceLevelAgreementInstance, with one extra index keyed by
 * ForeignID and ForeignTable and a Columns list of name and SQL type pairs. Each row carries a
 * ForeignID and ForeignTable pair together with ServiceLevelAgreementID and
 * ServiceLevelAgreementLinkerID integer columns. Every member builds new objects on each call.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class ServiceLevelAgreementInstance : TableSchemaBase
    {
        public ServiceLevelAgreementInstance()
            : base(typeof(TServiceLevelAgreementInstance))
        {
        }

        /// <summary>
        /// Returns the same index for every dbType. Its key runs ForeignID, ForeignTable, then the
        /// Archived, Deleted, __Draft and Queued flags, on DatabaseTable.
        /// </summary>
        public override List<Sql.IndexInfo> GetExtraIndexes(Core.eDatabaseType dbType)
        {
            return new List<Sql.IndexInfo>()
            {
                new Sql.IndexInfo("ForeignIDForeignTableIndex", "ForeignID, ForeignTable, Archived, Deleted, __Draft, Queued", "", DatabaseTable, new List<string> {"62f3634f-8561-496b-b14c-c25c00b74fb7"})
            };
        }

        public override string[,] Columns
        {
            get
            {
                // Repeats the timing and calendar columns of the agreement table with matching
                // types: ResponseTime, TriggerTime, and the Job_, weekend and WorkDays_ groups. It
                // adds StartDateTime, EndDateTime, IsActive, LocationAddressID and the two
                // PCNProcessed bit flags.
                return new string[,] {
                    { "[ForeignID]",  "[int] NULL" },
                    { "[ForeignTable]",  "[nvarchar](100) NULL" },

                    { "[ServiceLevelAgreementLinkerID]",  "[int] NULL" },
                    { "[ServiceLevelAgreementID]",  "[int] NULL" },

                    { "[ResponseTime]", "[int] NULL" },
                    { "[TriggerTime]", "[int] NULL" },
                    { "[StartDateTime]", "[datetime] NULL" },
                    { "[EndDateTime]", "[datetime] NULL" },
                    
                    { "[LocationAddressID]", "[int] NULL" },
                    { "[IsActive]", "[bit] NULL" },

                    { "[Job_StartProperty]", "[nvarchar](100) NULL" },
                    { "[Job_EndType]", "[int] NULL" },

                    { "[ExcludeWeekends]", "[bit] null"},
                    { "[WeekendStartDay]", "[int] NULL"},
                    { "[WeekendEndDay]", "[int] NULL"},
                    { "[WeekendStartTime]", "[datetime] NULL"},
                    { "[WeekendEndTime]", "[datetime] NULL"},

                    { "[WorkDays_DaysOfWeek]", "[int] NULL"},
                    { "[WorkDays_WorkingDayStartTime]", "[datetime] NULL"},
                    { "[WorkDays_WorkingDayEndTime]", "[datetime] NULL"},

                    { "[PCNProcessed_Breached]", "[bit] null"},
                    { "[PCNProcessed_Triggered]", "[bit] null"},
                };
            }
        }
    }
}
