
/*
 * Describes the table for TGPSCaptureSession: an EngineerID, start and end times, a description of
 * up to 100 characters, a NumberOfCaptures count and an Active flag.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class GPSCaptureSession : TableSchemaBase
    {
        public GPSCaptureSession() : base(typeof(TGPSCaptureSession))
        {

        }

        public override string[,] Columns => new string[,]
        {
                { "[EngineerID]",  "[int] NULL" },
                { "[StartDate]",  "[DateTime] NULL" },
                { "[EndDate]",  "[DateTime] NULL" },
                { "[SessionDescription]",  "[nvarchar](100) NULL" },
                { "[NumberOfCaptures]",  "[int] NULL" },
                { "[Active]",  "[bit] NULL" }
        };
    }
}
