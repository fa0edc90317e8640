/*
 * Declares the staff vacation table bound to TStaffVacation, listing nullable columns with their
 * SQL types.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class StaffVacation : TableSchemaBase
    {
        public StaffVacation()
            : base(typeof(TStaffVacation))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // VacationDuration is nvarchar(20) text, while StartTime and EndTime use datetime.
                return new string[,] {
                    { "[ContactID]", "[int] NULL" },
                    { "[VacationDate]", "[datetime] NULL" },
                    { "[VacationDuration]", "[nvarchar](20) NULL " },
                    { "[StartTime]", "[datetime] NULL" },
                    { "[EndTime]", "[datetime] NULL" }
                };
            }
        }
    }
}
