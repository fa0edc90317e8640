/*
 * Declares the staff salary table bound to TStaffSalary, listing nullable columns with their SQL
 * types.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class StaffSalary : TableSchemaBase
    {
        public StaffSalary()
            : base(typeof(TStaffSalary))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // Every rate, commission and target column shares decimal(18,2), giving two
                // decimal places, for example 12.50 for an hourly rate.
                return new string[,] { 
                    { "[ContactID]", "[int] NULL" },
                    { "[RecordDate]", "[datetime] NULL" },
                    { "[RecordType]", "[nvarchar](20) NULL" },
                    { "[HourlyRate1]", "[decimal](18,2) NULL" },
                    { "[HourlyRate2]", "[decimal](18,2) NULL" },
                    { "[HourlyRate3]", "[decimal](18,2) NULL" },
                    { "[MonthlyRate]", "[decimal](18,2) NULL" },
                    { "[CommissionStart]", "[decimal](18,2) NULL" },
                    { "[MonthlyTarget]", "[decimal](18,2) NULL" }
                };
            }
        }
    }
}
