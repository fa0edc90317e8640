
/*
 * Defines the Repair table for TRepair as six nullable columns, with no constraint or extra index.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class Repair : TableSchemaBase
    {
        #region Constructors

        public Repair() : base(typeof(TRepair))
        { }

        #endregion

        #region Public Methods

        /// <summary>
        /// RepairNotes is limited to 100 characters; under SQL Server's default settings a longer
        /// value makes the insert or update fail instead of being cut short.
        /// </summary>
        public override string[,] Columns
        {
            get
            {
                return new string[,] 
                { 
                     { "[ForeignID]", "[int] NULL" }
                    , { "[ForeignTable]", "[nvarchar](100) NULL" }
                    , { "[ComponentTypeClassificationID]", "[int] NULL" }
                    , { "[RepairActionCodeClassificationID]", "[int] NULL" }
                    , { "[RepairNotes]", "[nvarchar](100) NULL" }
                    , { "[EquipmentID]", "[int] NULL" }
                }; 
            }
        }
        #endregion
    }
}
