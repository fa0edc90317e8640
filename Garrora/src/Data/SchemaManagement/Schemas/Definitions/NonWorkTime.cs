/*
 * Declares the TNonWorkTime schema, whose four nullable columns hold a ContactID, a Start and End
 * datetime, and a NonWorkTypeID.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class NonWorkTime : Schemas.TableSchemaBase
    {
        public NonWorkTime()
            : base(typeof(TNonWorkTime))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // The brackets on each name matter most for [End], since END is a reserved word in
                // T-SQL.
                return new string[,]
                {
                    { "[ContactID]", "[int] NULL" },
                    { "[Start]", "[datetime] NULL" },
                    { "[End]", "[datetime] NULL" },
                    { "[NonWorkTypeID]", "[int] NULL" },
                };
            }
        }
    }
}
