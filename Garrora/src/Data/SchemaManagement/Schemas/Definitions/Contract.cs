/*
 * Defines the contract table's schema. The base is bound to TContract, and Constraint spans
 * ContractNumber and TemplateGUID. Columns lists dates, company and contact links, value,
 * suspension, reminder and automatic visit settings.
 */
using static Garrora.Data.Sql;
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class Contract : TableSchemaBase
    {


        public Contract() : base(typeof(TContract)) { }

        public override IndexInfo Constraint
        {
            get
            {
                // The constraint uses two columns, ContractNumber then TemplateGUID. In Columns
                // below, these are a nullable int and a nullable nvarchar(100).
                return new IndexInfo("C_Contract", "[ContractNumber], [TemplateGUID]", "", DatabaseTable, new List<string> { "288f997a-b292-4a32-bc6e-b21ef308ddad" });
            }
        }

        public override string[,] Columns
        {
            get
            {
                // Description uses the {HTML} token instead of a SQL type. ReminderDays,
                // VisitReminderDays and AutoCreateVisitDays are int counts, while ReminderTime and
                // VisitReminderTime are datetime. ContractValue is decimal(18,2), so 2500.005
                // would be stored as 2500.01.
                return new string[,]
                {
                    { "[CompanyID]", "[int] NULL" },
                    { "[ContractNumber]", "[int] NULL" },
                    { "[StartDate]", "[datetime] NULL" },
                    { "[EndDate]", "[datetime] NULL" },
                    { "[Prefix]", "[nvarchar](20) NULL" },
                    { "[CustomerReference]", "[nvarchar](100) NULL" },
                    { "[Description]", "{HTML}" },
                    { "[ContactID]", "[int] NULL" },
                    { "[SuspendContract]", "[bit] NULL" },
                    { "[Components]", "[nvarchar](50) NULL" },
                    { "[ContractValue]", "[decimal](18,2) NULL" },
                    { "[SuspendedDate]", "[datetime] NULL" },
                    { "[SuspendedUser]", "[int] NULL" },
                    { "[ContractTypeClassification]", "[int] NULL" },
                    { "[ContractLevelClassificationID]", "[int] NULL" },
                    { "[TemplateGUID]", "[nvarchar](100) NULL" },
                    { "[IsTemplate]", "[bit] NULL" },
                    { "[OriginalContractID]", "[int] NULL" },
                    { "[EnableReminders]", "[bit] NULL" },
                    { "[RemindAllUsers]", "[bit] NULL" },
                    { "[ReminderDays]", "[int] NULL" },
                    { "[ReminderTime]", "[datetime] NULL" },
                    { "[ReminderStart]", "[datetime] NULL" },
                    { "[EnableVisitReminders]", "[bit] NULL" },
                    { "[VisitReminderDays]", "[int] NULL" },
                    { "[VisitReminderTime]", "[datetime] NULL" },
                    { "[AutoCreateVisits]", "[bit] NULL" },
                    { "[AutoCreateVisitDays]", "[int] NULL" },
                    { "[AutoCreateVisits_CreateJob]", "[bit] NULL" },
                    { "[Title]", "[nvarchar](100) NULL" },
                    { "[UseEngineersFromHeader]", "[bit] NULL" },
                    { "[TravelAtWorkRates]", "[bit] NULL" }
                };
            }
        }
    }
}
