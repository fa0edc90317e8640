/*
 * Declares the TOutlookEntry schema, whose rows link an Outlook entry ID and folder ID to a
 * ForeignTable/ForeignID pair, with a UserID and the last sync modified dates on both sides.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class OutlookEntry : Schemas.TableSchemaBase
    {
        public OutlookEntry()
            : base(typeof(TOutlookEntry))
        {
        }

        /// <summary>
        /// The constraint spans the folder ID, entry ID, ForeignTable and ForeignID but leaves out
        /// UserID. Both ID columns are nvarchar(1000), so the four key columns together can be
        /// long.
        /// </summary>
        public override Sql.IndexInfo Constraint { get { return new Sql.IndexInfo("C_OUTLOOK_ENTRY", "[OutlookFolderID], [OutlookEntryID], [ForeignTable], [ForeignID]", "", DatabaseTable, new List<string>() { "61adba3b-bb99-4b84-b15f-b9b6c50ef748" }); } }

        public override string[,] Columns
        {
            get
            {
                return new string[,]
                {
                    { "[UserID]", "[int] NULL" },
                    { "[OutlookEntryID]", "[nvarchar](1000) NULL" },
                    { "[OutlookFolderID]", "[nvarchar](1000) NULL" },
                    { "[ForeignID]", "[int] NULL" },
                    { "[ForeignTable]", "[nvarchar](50) NULL" },
                    { "[LastSyncGarroraModifiedDate]", "[datetime] NULL" },
                    { "[LastSyncOutlookModifiedDate]", "[datetime] NULL" },
                    
                };
            }
        }
    }
}
