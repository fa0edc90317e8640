
/*
 * Defines a five-column notification table. The constructor binds the row type, and Columns
 * returns nullable name and type pairs.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    /// <summary>
    /// Notifications for a reminder, with NotificationSent tracking whether each has gone out.
    /// </summary>
    public class ReminderNotification : TableSchemaBase
    {
        #region Constructors
        public ReminderNotification() : base(typeof(TReminderNotification))
        { }
        #endregion

        #region Public methods
        public override string[,] Columns 
        { 
            get
            { 
                // NotificationType and NotificationValue are both nvarchar(50) text, so a value
                // longer than 50 characters will not fit. NotificationSent is a nullable bit.
                return new string[,] {
                    { "[ContactItemID]", "[int] NULL" }, 
                    { "[UserObjectInterestLinkID]", "[int] NULL" }, 
                    { "[NotificationType]", "[nvarchar](50) NULL" }, 
                    { "[NotificationValue]", "[nvarchar](50) NULL" }, 
                    { "[NotificationSent]", "[bit] NULL" } 
                }; 
            }
        }
        #endregion
    }
}
