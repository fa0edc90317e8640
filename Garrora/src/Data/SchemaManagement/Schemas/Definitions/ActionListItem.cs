
/*
 * Declares the TActionListItem table schema, which is marked for sync and relies only on the
 * inherited base index. It has no [ForeignID] or [ForeignTable] column, so on SQL Server that
 * index covers just Archived, Deleted, __Draft and Queued.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions {
    public class ActionListItem : TableSchemaBase {

        public override bool IsUsedBySync {
            get {
                return true;
            }
        }              

        /// <summary>
        /// TableSchemaBase's constructor throws unless the passed type derives from TBase and its
        /// name contains this class's name, as "TActionListItem" contains "ActionListItem".
        /// </summary>
        public ActionListItem()
            : base(typeof(TActionListItem)) {

        }

        /// <summary>
        /// ColumnsIncludingStandardColumns places these rows, in this order, after the standard
        /// TBase columns.
        /// </summary>
        public override string[,] Columns {
            get {
                return new string[,] {
                    { "[ActionListID]", "[int] NULL" },
                    { "[Description]", "[nvarchar](max) NULL" },
                    { "[CompletePercent]", "[int] NULL" },
                    { "[Complete]", "[bit] NULL" },
                    { "[TemplateID]", "[int] NULL" },
                    { "[IsQuestion]", "[bit] NULL" },
                    { "[Answer]", "[nvarchar](1000) NULL"},
                    { "[LinkItemID]", "[int] NULL" },
                    { "[QuestionActionListTemplateID]", "[int] NULL" },
                    { "[CompleteDate]", "[DateTime] NULL" },
                    { "[Comments]", "[nvarchar](255) NULL" },
                    { "[Path]", "[nvarchar](100) NULL" },
                    { "[AnswerLinkItemID]", "[int] NULL" },
                    { "[FreeType]",  "[nvarchar](200) NULL" },
                    { "[UserValueNumber]",  "[decimal](18,2) NULL" },
                    { "[UserValueYesNo]",  "[bit] NULL" },
                    { "[UserValueDateTime]",  "[datetime] NULL" },
                    { "[UserValueMemo]",  "[nvarchar](max) NULL" }
                };
            }
        }
    }
}
