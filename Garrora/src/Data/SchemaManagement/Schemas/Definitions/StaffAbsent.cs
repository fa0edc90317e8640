/*
 * Declares the staff absence table bound to TStaffAbsent, listing nullable columns with their SQL
 * types.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class StaffAbsent : TableSchemaBase
    {
        public StaffAbsent()
            : base(typeof(TStaffAbsent))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // AbsentDuration and AbsentType are nvarchar(20) text, while StartTime and EndTime
                // use datetime.
                return new string[,] {
                    { "[ContactID]", "[int] NULL" },
                    { "[AbsentDate]", "[datetime] NULL" },
                    { "[AbsentDuration]", "[nvarchar](20) NULL " },
                    { "[AbsentType]", "[nvarchar](20) NULL " }, 
                    { "[StartTime]", "[datetime] NULL" },
                    { "[EndTime]", "[datetime] NULL" }
                };
            }
        }
    }
}
