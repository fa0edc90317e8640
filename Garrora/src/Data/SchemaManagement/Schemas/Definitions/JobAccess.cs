/*
 * Declares the table schema built on TJobAccess as nine name and SQL type pairs, passing that type
 * to the base constructor. Every column is declared NULL, so a row can leave any of them empty.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class JobAccess : Schemas.TableSchemaBase
    {
        public JobAccess() : base(typeof(TJobAccess))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // AppointmentDateTime is nvarchar(100) rather than datetime like the columns
                // around it, so it holds text and not a date value.
                return new string[,]
                {
                    { "[JobID]", "[int] NULL" },
                    { "[VisitDateTime]", "[datetime] NULL"},
                    { "[AppointmentDateTime]", "[nvarchar](100) NULL"},
                    { "[AppointmentAM]", "[bit] NULL"},
                    { "[AppointmentPM]", "[bit] NULL"},
                    { "[AppointmentETC]", "[datetime] NULL"},
                    { "[AppointmentETA]", "[datetime] NULL"},

                    { "[AccessType]", "[int] NULL" },
                    { "[AccessItemNo]", "[int] NULL" }
                };
            }
        }
    }
}
