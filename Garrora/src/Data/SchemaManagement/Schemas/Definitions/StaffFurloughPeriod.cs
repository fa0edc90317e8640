/*
 * Declares the staff furlough period table, bound to TStaffFurloughPeriod, as a furlough ID with
 * nullable start and end datetimes.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class StaffFurloughPeriod : TableSchemaBase
    {
        public StaffFurloughPeriod()
            : base(typeof(TStaffFurloughPeriod))
        {
        }

        public override string[,] Columns => new string[,]
                {
					{ "[FurloughID]" ,"[int] NULL"},
					{ "[StartDate]" ,"[datetime] NULL"},
					{ "[EndDate]" ,"[datetime] NULL"},
                };
    }
}
