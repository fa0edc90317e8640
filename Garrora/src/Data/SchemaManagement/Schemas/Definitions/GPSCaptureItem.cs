
/*
 * Describes the table for TGPSCaptureItem, holding coordinates, LogDate, ItemIndex and Accuracy
 * for a GPSCaptureSessionID.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class GPSCaptureItem : TableSchemaBase
    {
        public GPSCaptureItem() : base(typeof(TGPSCaptureItem))
        {

        }

        /// <summary>
        /// Latitude and Longitude keep six decimal places here. CurrentBatteryLevel is
        /// decimal(10,6), so it tops out at 9999.999999.
        /// </summary>
        public override string[,] Columns => new string[,]
        {
                { "[GPSCaptureSessionID]",  "[int] NULL" },
                { "[Latitude]",  "[decimal](18,6) NULL" },
                { "[Longitude]",  "[decimal](18,6) NULL" },
                { "[LogDate]",  "[DateTime] NULL" },
                { "[ItemIndex]",  "[int] NULL" },
                { "[Accuracy]",  "[int] NULL" },
                { "[CurrentBatteryLevel]",  "[decimal](10,6) NULL" }
        };
    }
}
