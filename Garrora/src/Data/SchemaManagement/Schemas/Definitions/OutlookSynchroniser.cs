/*
 * Declares the fourteen nullable columns of the TOutlookSynchroniser schema. They hold a UserID,
 * Outlook profile details, store and calendar folder entry IDs with cached store and folder names,
 * two email-use bits, calendar sync and conflict modes, and a Machine name.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class OutlookSynchroniser : Schemas.TableSchemaBase
    {
        public OutlookSynchroniser()
            : base(typeof(TOutlookSynchroniser))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // CalendarSyncMode and CalendarConflictMode are nvarchar(10), so any mode name
                // written to them must fit in ten characters. The entry ID columns allow up to
                // 1000.
                return new string[,]
                {
                    { "[UserID]", "[int] NULL" },
                    { "[Description]", "[nvarchar](50) NULL" },
                    { "[Enabled]", "[bit] NULL" },
                    { "[ProfileName]", "[nvarchar](100) NULL" },
                    { "[ProfilePassword]", "[nvarchar](100) NULL" },
                    { "[StoreEntryID]", "[nvarchar](1000) NULL" },
                    { "[CalendarFolderEntryID]", "[nvarchar](1000) NULL" },
                    { "[CachedStoreName]", "[nvarchar](100) NULL" },
                    { "[CachedCalendarFolderName]", "[nvarchar](100) NULL" },
                    { "[IncludeInEmailSearches]", "[bit] NULL" },
                    { "[UseForSendingEmail]", "[bit] NULL" },
                    { "[CalendarSyncMode]", "[nvarchar](10) NULL" },
                    { "[CalendarConflictMode]", "[nvarchar](10) NULL" },
                    { "[Machine]", "[nvarchar](100) NULL" },
                };
            }
        }
    }
}
