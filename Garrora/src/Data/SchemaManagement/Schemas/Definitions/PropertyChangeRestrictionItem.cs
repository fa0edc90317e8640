/*
 * Declares the TPropertyChangeRestrictionItem schema with two nullable int columns, RestrictionID
 * and ForeignID.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class PropertyChangeRestrictionItem : Schemas.TableSchemaBase
    {
        public PropertyChangeRestrictionItem()
            : base(typeof(TPropertyChangeRestrictionItem))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // Both columns are plain nullable ints, with no constraint or index declared over
                // them here.
                return new string[,]
                {
                    { "[RestrictionID]", "[int] NULL" },
                    { "[ForeignID]", "[int] NULL" },
                };
            }
        }
    }
}
