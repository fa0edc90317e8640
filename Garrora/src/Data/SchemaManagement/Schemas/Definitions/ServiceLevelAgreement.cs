
/*
 * Declares the service level agreement table bound to TServiceLevelAgreement, with Columns
 * returning nullable name and SQL type pairs.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class ServiceLevelAgreement : TableSchemaBase
    {
        public ServiceLevelAgreement()
            : base(typeof(TServiceLevelAgreement))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // ResponseTime and TriggerTime are plain ints with no unit recorded here. The
                // Job_, weekend and WorkDays_ columns reappear with identical types on the
                // agreement instance table, while DisplayColour, Hidden and Type exist only here.
                return new string[,] {
                    { "[Title]",  "[nvarchar](200) NULL" },
                    { "[SLAType]",  "[int] NULL" },
                    { "[ResponseTime]", "[int] NULL" },
                    { "[TriggerTime]", "[int] NULL" },
                    { "[Job_StartProperty]", "[nvarchar](100) NULL" },
                    { "[Job_EndType]", "[int] NULL" },
                    { "[DisplayColour]", "[int] NULL" },

                    { "[ExcludeWeekends]", "[bit] null"},
                    { "[WeekendStartDay]", "[int] NULL"},
                    { "[WeekendEndDay]", "[int] NULL"},
                    { "[WeekendStartTime]", "[datetime] NULL"},
                    { "[WeekendEndTime]", "[datetime] NULL"},
                    { "[Hidden]", "[bit] NULL"},

                    { "[WorkDays_DaysOfWeek]", "[int] NULL"},
                    { "[WorkDays_WorkingDayStartTime]", "[datetime] NULL"},
                    { "[WorkDays_WorkingDayEndTime]", "[datetime] NULL"},

                    { "[Type]", "[nvarchar](50) NULL"},
                };
            }
        }
    }
}
