
/*
 * Declares the TObjectColour schema, whose eight nullable columns store BackColour and ForeColour
 * ints alongside user, grid and property columns and an Idx.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class ObjectColour : TableSchemaBase
    {
        public ObjectColour() : base(typeof(TObjectColour))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // GridName, GridIdentifier, Property and PropertyValue are each capped at 100
                // characters. No constraint is declared over them in this class.
                return new string[,]
                {
                    { "[BackColour]", "[int] NULL" },
                    { "[ForeColour]", "[int] NULL" },
                    { "[GridName]", "[nvarchar](100) NULL" },
                    { "[UserID]", "[int] NULL" },
                    { "[GridIdentifier]", "[nvarchar](100) NULL" },
                    { "[Property]", "[nvarchar](100) NULL" },
                    { "[PropertyValue]", "[nvarchar](100) NULL" },
                    { "[Idx]", "[int] NULL" },
                };
            }
        }
    }
}
