/*
 * Describes the call table for TCall, with 22 nullable columns and a single extra index,
 * CallIndex. It overrides neither Constraint nor the base index, and it leaves IsUsedBySync at the
 * base value.
 */
using static Garrora.Data.Sql;
using Core;
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class Call : TableSchemaBase
    {
        public Call() : base(typeof(TCall))
        {

        }

        /// <summary>
        /// Returns CallIndex for every dbType. Its key list runs InternalCallType, EnableReminders,
        /// the Archived, Deleted and __Draft flags, AssignedContactID, then ReminderStart. The
        /// second list names nearly every other column, including names not declared in Columns
        /// such as ID, DateAdded and SyncGUID. That string is kept by hand, so renaming a column
        /// below leaves its old name in it.
        /// </summary>
        public override List<IndexInfo> GetExtraIndexes(eDatabaseType dbType)
        {
            return new List<IndexInfo>()
            {
                new IndexInfo("CallIndex", "InternalCallType, EnableReminders, Archived, Deleted, __Draft, AssignedContactID, ReminderStart","ID, IncidentID, ContactID, CallDateAndTime, PrintTemplateTitle, CommunicationTemplateTitle, CommunicationType, Outgoing, Complete, AssignedUserID, TypeClassificationID, CompanyID, RemindAllUsers, ReminderDays, ReminderTime, DateAdded, DateModified, AddedUserID, ModifiedUserID, Demo, VersionNumber, Grouping, CurrentVersion, v3ID, v3Table, __KeyGUID, __DraftDate, SyncGUID, SyncVersionGUID, SyncPreviousVersionGUID, SyncStatus, CreatedBySystem", DatabaseTable, new List<string>() { "401fe8ee-1a0b-4c6e-a546-23b6b9d46421" })
            };
        }

        /// <summary>
        /// Outgoing, Complete and the other bit columns allow NULL, so a filter on Complete = 0
        /// skips rows where the flag was never set.
        /// </summary>
        public override string[,] Columns => new string[,]
        {
                { "[IncidentID]",  "[int] NULL" },
                { "[ContactID]",  "[int] NULL" },
                { "[CallDateAndTime]",  "[DateTime] NULL" },
                { "[PrintTemplateTitle]",  "[nvarchar](255) NULL" },
                { "[CommunicationTemplateTitle]",  "[nvarchar](255) NULL" },
                { "[CommunicationType]",  "[nvarchar](50) NULL" },
                { "[Outgoing]",  "[bit] NULL" },
                { "[Complete]",  "[bit] NULL" },
                { "[AssignedUserID]",  "[int] NULL" },
                { "[InternalCallType]",  "[int] NULL" },
                { "[TypeClassificationID]",  "[int] NULL" },
                { "[CompanyID]",  "[int] NULL" },
                { "[EnableReminders]",  "[bit] NULL" },
                { "[RemindAllUsers]",  "[bit] NULL" },
                { "[ReminderDays]",  "[int] NULL" },
                { "[ReminderTime]",  "[datetime] NULL" },
                { "[ReminderStart]",  "[datetime] NULL" },
                { "[AssignedContactID]",  "[int] NULL" },
                { "[ForeignTable]",  "[nvarchar](100) NULL" },
                { "[ForeignID]",  "[int] NULL" },
                { "[Anonymised]",  "[bit] NULL" },
                { "[AnonymisedDate]",  "[datetime] NULL" },
        };
    }
}
