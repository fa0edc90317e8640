
/*
 * Describes the table for TGPSPing with coordinates, accuracy, speed, a UserID and a ping time.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class GPSPing : TableSchemaBase
    {
        public GPSPing() : base(typeof(TGPSPing))
        {

        }

        /// <summary>
        /// Every decimal here is (10,6), which leaves four digits before the point, so a Speed of
        /// 10000 or more overflows.
        /// </summary>
        public override string[,] Columns => new string[,]
        {
                {"[Latitude]",  "[decimal](10,6) NULL" },
                {"[Longitude]",  "[decimal](10,6) NULL" },
                {"[Accuracy]",  "[decimal](10,6) NULL" },
                { "[UserID]",  "[int] NULL" },
                { "[Speed]",  "[decimal](10,6) NULL" },
                { "[PingDateTime]",  "[datetime] NULL" }
        };
    }
}
