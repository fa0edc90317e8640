/*
 * Declares the staff furlough table bound to TStaffFurlough, listing nullable columns with their
 * SQL types.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class StaffFurlough : TableSchemaBase
    {
        public StaffFurlough()
            : base(typeof(TStaffFurlough))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // One nullable bit column per weekday, Monday through Sunday, sits beside the
                // StartDate and EndDate pair and the 50-character Ref.
                return new string[,] {
                    { "[ContactID]", "[int] NULL" },
                    { "[StartDate]", "[datetime] NULL" },
                    { "[EndDate]", "[datetime] NULL" },
                    { "[Ref]", "[nvarchar](50) NULL " }, 
                    { "[Monday]", "[bit] NULL " }, 
                    { "[Tuesday]", "[bit] NULL " }, 
                    { "[Wednesday]", "[bit] NULL " }, 
                    { "[Thursday]", "[bit] NULL " }, 
                    { "[Friday]", "[bit] NULL " }, 
                    { "[Saturday]", "[bit] NULL " }, 
                    { "[Sunday]", "[bit] NULL " }, 
                };
            }
        }
    }
}
