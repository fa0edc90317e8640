/*
 * Declares the device table bound to TSkynetDevice. It holds device identity and last user,
 * authentication and job counters, primary-device tracking, last position, app version, tokens and
 * sync timestamps.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class SkynetDevice : TableSchemaBase
    {
        public SkynetDevice()
            : base(typeof(TSkynetDevice))
        {
        }

        /// <summary>
        /// Latitude and longitude use decimal(18,6), six places after the point, so 51.5073509 is
        /// stored rounded as 51.507351.
        /// </summary>
        public override string[,] Columns => new string[,]
                {
					{ "[SkynetDataID]" ,"[int] NULL"},
					{ "[Device]" ,"[nvarchar](100) NULL"},
					{ "[LastUser]" ,"[nvarchar](100) NULL"},
					{ "[Authenticates]" ,"[int] NULL"},
					{ "[JobsRecieved]" ,"[int] NULL"},
					{ "[JobsSent]" ,"[int] NULL"},
					{ "[ContactID]" ,"[int] NULL"},
					{ "[IsPrimary]" ,"[bit] NULL"},
					{ "[PreviousPrimaryID]" ,"[int] NULL"},
					{ "[LastLatitude]" ,"[decimal](18,6) NULL"},
					{ "[LastLongitude]" ,"[decimal](18,6) NULL"},
					{ "[AppVersion]" ,"[nvarchar](100) NULL"},
					{ "[DeviceToken]" ,"[nvarchar](255) NULL"},
					{ "[LastSyncStart]" ,"[DateTime] NULL"},
					{ "[LastSyncEnd]" ,"[DateTime] NULL"},
					{ "[LastDownloadSyncEnd]" ,"[DateTime] NULL"},
					{ "[LastSyncVersion]" ,"[nvarchar](100) NULL"},
					{ "[GarroraToken]" ,"[nvarchar](255) NULL"},
					{ "[Application]" ,"[nvarchar](250) NULL"},
                };
    }
}
