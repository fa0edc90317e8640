
/*
 * Defines the PropertyAction table for TPropertyAction as a fixed list of eight columns.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class PropertyAction : TableSchemaBase
    {
        #region Constructors
        public PropertyAction() : base(typeof(TPropertyAction))
        { }
        #endregion

        #region Public methods
        /// <summary>
        /// Every definition is bracketed SQL type text ending in NULL except Message, whose
        /// definition is the braced text {HTML}. Keep that exact text, since it is what callers of
        /// Columns receive for that column.
        /// </summary>
        public override string[,] Columns
        {
            get
            {
                return new string[,] {
                     { "[PropertyChangeID]", "[int] NULL" },
                     { "[PrintTemplateID]", "[int] NULL" },
                     { "[Message]", "{HTML}" },
                     { "[PropertyActionType]", "[nvarchar](255) NULL" },
                     { "[Subject]", "[nvarchar](255) NULL" },
                     { "[FromEmail]", "[nvarchar](255) NULL" },
                     { "[ActionEnabled]", "[bit] NULL" },
                     { "[IncludeGarroraCert]", "[bit] NULL" } }
                ;
            }
        }
        #endregion
    }
}
