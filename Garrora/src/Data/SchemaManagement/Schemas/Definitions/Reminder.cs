/*
 * Defines the Reminder table for TReminder: twenty-three nullable columns plus two extra indexes
 * from GetExtraIndexes. The index list is the same for every database type requested.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class Reminder : TableSchemaBase
    {
        #region Constructors
        public Reminder() : base(typeof(TReminder))
        { }
        #endregion

        #region Public methods
        /// <summary>
        /// dbType is never read, so every database type gets both indexes, and each call builds a
        /// new list. ReminderIndex_1 is led by UserID then ForeignTable, and ReminderIndex_2 by
        /// ForeignTable then ForeignID. Each also takes a second column list: ID, ForeignID for the
        /// first and ID alone for the second.
        /// </summary>
        public override List<Garrora.Data.Sql.IndexInfo> GetExtraIndexes(Core.eDatabaseType dbType)
        {
            // The key lists name Archived, Deleted and __Draft, and the second lists name ID, but
            // Columns declares none of them, so the table must already have those columns when
            // these indexes are created.
            return new List<Garrora.Data.Sql.IndexInfo>() 
            { 
                  new Sql.IndexInfo("ReminderIndex_1", "UserID, ForeignTable, Archived, Deleted, __Draft", "ID, ForeignID", DatabaseTable, new List<string>() { "cf8dc19e-6de6-4cf3-9cb3-e02ba718cd34" })
                , new Sql.IndexInfo("ReminderIndex_2", "ForeignTable, ForeignID, Archived, Deleted, __Draft", "ID", DatabaseTable, new List<string>() { "f4ed5381-578e-4e21-bada-e1052cba6496" })
            };
        }
        /// <summary>
        /// StickyText is ntext, which SQL Server does not accept as an index key column. The four
        /// Sticky position and size values and StickyColour are plain nullable ints.
        /// </summary>
        public override string[,] Columns 
        {
            get
            {
                return new string[,] { 
                     { "[UserID]", "[int] NULL" }
                    , { "[ForeignTable]", "[nvarchar](50) NULL" }
                    , { "[ForeignID]", "[int] NULL" }
                    , { "[ForeignTable2]", "[nvarchar](50) NULL" }
                    , { "[ForeignID2]", "[int] NULL" }
                    , { "[ReminderSource]", "[nvarchar](50) NULL" }
                    , { "[InternalMessageType]", "[nvarchar](50) NULL" }
                    , { "[Snooze]", "[int] NULL" }
                    , { "[NoOfSnoozes]", "[int] NULL" }
                    , { "[Dismissed]", "[bit] NULL" }
                    , { "[ItemStart]", "[DateTime] NULL" }
                    , { "[ReminderDue]", "[DateTime] NULL" }
                    , { "[FirstDisplay]", "[DateTime] NULL" }
                    , { "[SnoozeStart]", "[DateTime] NULL" }
                    , { "[MachineName]", "[nvarchar](200) NULL" }
                    , { "[Application]", "[nvarchar](200) NULL" }
                    , { "[StickyLeft]", "[int] NULL" }
                    , { "[StickyTop]", "[int] NULL" }
                    , { "[StickyWidth]", "[int] NULL" }
                    , { "[StickyHeight]", "[int] NULL" }
                    , { "[StickyText]", "[ntext] NULL" }
                    , { "[StickyColour]", "[int] NULL" }
                    , { "[ReminderDueBeforeSnooze]", "[DateTime] NULL" }
                }; 
            }
        }
        #endregion
    }
}
