/*
 * Declares the TPropertyChangeRestriction schema, whose rows hold a PropertyChangeID, a ForeignID
 * and a Restriction text.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class PropertyChangeRestriction : Schemas.TableSchemaBase
    {
        public PropertyChangeRestriction()
            : base(typeof(TPropertyChangeRestriction))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // Restriction is text up to 255 characters, and no constraint is declared over
                // these columns in this class.
                return new string[,]
                {
                    { "[PropertyChangeID]", "[int] NULL" },
                    { "[ForeignID]", "[int] NULL" },
                    { "[Restriction]", "[nvarchar](255) NULL" },
                };
            }
        }
    }
}
