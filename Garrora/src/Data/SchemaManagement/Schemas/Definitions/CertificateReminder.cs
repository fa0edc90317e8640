
/*
 * Declares the certificate reminder table bound to TCertificateReminder: a company ID, title and
 * reminder type, due date, enable flag, time and start, a day count and a link container ID.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class CertificateReminder : TableSchemaBase
    {
        public CertificateReminder()
            : base(typeof(TCertificateReminder))
        {
        }

        /// <summary>
        /// All nine columns are nullable, so a row can leave any of them NULL.
        /// </summary>
        public override string[,] Columns => new string[,]
                {
					{ "[CompanyID]" ,"[int] NULL"},
					{ "[Title]" ,"[nvarchar](250) NULL"},
					{ "[ReminderType]" ,"[nvarchar](250) NULL"},
					{ "[ReminderDueDate]" ,"[DateTime] NULL"},
					{ "[ReminderEnabled]" ,"[bit] NULL"},
					{ "[ReminderTime]" ,"[DateTime] NULL"},
					{ "[ReminderStartDateTime]" ,"[DateTime] NULL"},
					{ "[UserObjectInterestLinkContainerID]" ,"[int] NULL"},
					{ "[ReminderDays]" ,"[int] NULL"},
                };
    }
}
