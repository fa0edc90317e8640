/*
 * Declares the qualification item table bound to TQualificationItem. It links a qualification and
 * level to a row named by ForeignTable and ForeignID and records validity and training dates. It
 * also carries three link container ID columns and three reminder enable-and-days pairs.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class QualificationItem : TableSchemaBase
    {
        /// <summary>
        /// Only the entity type is passed on, and the constructor sets nothing else.
        /// </summary>
        public QualificationItem()
            : base(typeof(TQualificationItem))
        {
        }

        /// <summary>
        /// ForeignTable holds a table name as text and ForeignID an int, so one column pair can
        /// point at rows of different tables.
        /// </summary>
        public override string[,] Columns => new string[,]
                {
					{ "[QualificationID]" ,"[int] NULL"},
					{ "[QualificationLevelID]" ,"[int] NULL"},
					{ "[ForeignTable]" ,"[nvarchar](255) NULL"},
					{ "[ForeignID]" ,"[int] NULL"},
					{ "[ValidFrom]" ,"[datetime] NULL"},
					{ "[ValidTo]" ,"[datetime] NULL"},
					{ "[TrainingFrom]" ,"[datetime] NULL"},
					{ "[TrainingTo]" ,"[datetime] NULL"},
					{ "[TrainingCompanyID]" ,"[int] NULL"},
					{ "[QualificationValidUserObjectInterestLinkContainerID]" ,"[int] NULL"},
					{ "[QualificationTrainingDueUserObjectInterestLinkContainerID]" ,"[int] NULL"},
					{ "[QualificationTrainingActualDateUserObjectInterestLinkContainerID]" ,"[int] NULL"},
					{ "[EnableExpiryReminder]" ,"[bit] NULL"},
					{ "[ExpiryReminderDays]" ,"[int] NULL"},
					{ "[NextTrainingDate]" ,"[datetime] NULL"},
					{ "[TrainingReference]" ,"[nvarchar](255) NULL"},
					{ "[EnableTrainingActualDateReminder]" ,"[bit] NULL"},
					{ "[TrainingActualDateReminderDays]" ,"[int] NULL"},
					{ "[EnableTrainingDueReminder]" ,"[bit] NULL"},
					{ "[TrainingDueReminderDays]" ,"[int] NULL"},
                };
    }
}
