
/*
 * Describes a table for TDiaryException with a DiaryID, two pairs of datetime columns and a
 * DeletedOccurrence flag.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class DiaryException : TableSchemaBase
    {
        public DiaryException() : base(typeof(TDiaryException))
        {

        }

        /// <summary>
        /// The brackets matter for [End], because END is a reserved word in T-SQL.
        /// </summary>
        public override string[,] Columns => new string[,]
        {
                { "[DiaryID]", "[int] NULL" },
                { "[Start]", "[datetime] NULL" },
                { "[End]", "[datetime] NULL" },
                { "[ExceptionStart]", "[datetime] NULL" },
                { "[ExceptionEnd]", "[datetime] NULL" },
                { "[DeletedOccurrence]", "[bit] NULL" }
        };
    }
}
