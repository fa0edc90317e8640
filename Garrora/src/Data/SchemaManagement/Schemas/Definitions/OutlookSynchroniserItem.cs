/*
 * Declares the TOutlookSynchroniserItem schema, whose rows attach a SyncObject name and a
 * ReminderSetting to an OutlookSynchroniserID.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class OutlookSynchroniserItem : Schemas.TableSchemaBase
    {
        public OutlookSynchroniserItem()
            : base(typeof(TOutlookSynchroniserItem))
        {
        }

        /// <summary>
        /// The constraint is over OutlookSynchroniserID and SyncObject only, with ReminderSetting
        /// left out. A new IndexInfo is built on every read.
        /// </summary>
        public override Sql.IndexInfo Constraint { get { return new Sql.IndexInfo("C_OUTLOOKSYNCHRONISERITEM", "[OutlookSynchroniserID], [SyncObject]", "", DatabaseTable, new List<string>() { "9dac17dc-e819-48fa-a39a-31470e50be1b" }); } }

        public override string[,] Columns
        {
            get
            {
                return new string[,]
                {
                    { "[OutlookSynchroniserID]", "[int] NULL" },
                    { "[SyncObject]", "[nvarchar](50) NULL" },
                    { "[ReminderSetting]", "[nvarchar](50) NULL" },
                };
            }
        }
    }
}
