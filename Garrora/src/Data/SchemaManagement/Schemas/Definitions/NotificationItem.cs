
/*
 * Declares the notification item table bound to TNotificationItem: a user ID, title and message, a
 * timestamp, action, type, a minimum version string, data and a server notification ID.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class NotificationItem : TableSchemaBase
    {
        public NotificationItem()
            : base(typeof(TNotificationItem))
        {
        }

        /// <summary>
        /// Title and Message are nvarchar(MAX), while Data is capped at 250 characters.
        /// </summary>
        public override string[,] Columns => new string[,]
                {
					{ "[UserID]" ,"[int] NULL"},
					{ "[Title]" ,"[nvarchar](MAX) NULL"},
					{ "[Message]" ,"[nvarchar](MAX) NULL"},
					{ "[NotificationDateTime]" ,"[datetime] NULL"},
					{ "[Action]" ,"[nvarchar](250) NULL"},
					{ "[Type]" ,"[nvarchar](250) NULL"},
					{ "[MinVersionForNotifcation]" ,"[nvarchar](250) NULL"},
					{ "[Data]" ,"[nvarchar](250) NULL"},
					{ "[ServerNotificationID]" ,"[int] NULL"},
                };
    }
}
