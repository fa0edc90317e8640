
/*
 * Defines the refrigerant system table schema: the constructor binds it to TRefrigerentSystem,
 * IsUsedBySync reports true, and Columns returns pairs of name and SQL type. No constraint or
 * index is overridden here, so those come from TableSchemaBase.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    /// <summary>
    /// Refrigerant systems installed at a company location, with warranty and leak-test reminder
    /// settings.
    /// </summary>
    public class RefrigerentSystem : TableSchemaBase
    {
        #region Constructors
        /// <summary>
        /// Returns true, which marks the table as included in sync.
        /// </summary>
        public override bool IsUsedBySync
        {
            // The result is constant, so changing it to false would take this table out of sync
            // for every caller.
            get { return true; }
        }
        public RefrigerentSystem() : base(typeof(TRefrigerentSystem))
        { }
        #endregion

        #region Public methods
        public override string[,] Columns 
        { 
            // Description and SystemNotes are ntext and so have no length cap, unlike Reference
            // and PlantLocation, which are capped at 255 characters. GWP, CarbonDioxideTonnes and
            // the charge and capacity values keep two decimal places, so SQL Server rounds 12.345
            // to 12.35 on storage. WarrantyPeriod, LeakTestInterval and the reminder day counts
            // are plain ints with no unit in the schema.
            get
            { 
                // The two reminder container columns hold the IDs of interest link containers, one
                // for warranty and one for leak tests.
                return new string[,] {
                    { "[Description]", "[ntext] NULL" }, 
                    { "[GWP]", "[decimal](18,2) NULL" }, 
                    { "[CarbonDioxideTonnes]", "[decimal](18,2) NULL" }, 
                    { "[RefrigerentTypeID]", "[int] NULL" }, 
                    { "[InstallerID]", "[int] NULL" }, 
                    { "[CommissioningCompanyID]", "[int] NULL" }, 
                    { "[InstallationDate]", "[datetime] NULL" }, 
                    { "[CommissioningDate]", "[datetime] NULL" }, 
                    { "[WarrantyPeriod]", "[int] NULL" }, 
                    { "[Reference]", "[nvarchar](255) NULL" }, 
                    { "[DesignCharge]", "[decimal](18,2) NULL" }, 
                    { "[InitialCharge]", "[decimal](18,2) NULL" }, 
                    { "[AutomaticLeakDetection]", "[bit] NULL" }, 
                    { "[LeakTestInterval]", "[int] NULL" }, 
                    { "[PlantLocation]", "[nvarchar](255) NULL" }, 
                    { "[CoolingCapacity]", "[decimal](18,2) NULL" }, 
                    { "[HeatingCapacity]", "[decimal](18,2) NULL" }, 
                    { "[SystemNotes]", "[ntext] NULL" }, 
                    { "[CompanyID]", "[int] NULL" }, 
                    { "[LocationAddressID]", "[int] NULL" }, 
                    { "[ActionListsCompleteStored]", "[int] NULL" }, 
                    { "[EnableWarrantyReminder]", "[bit] NULL" }, 
                    { "[WarrantyReminderDays]", "[int] NULL" }, 
                    { "[NextWarrantyUserObjectInterestLinkContainerID]", "[int] NULL" }, 
                    { "[LeakTestUserObjectInterestLinkContainerID]", "[int] NULL" }, 
                    { "[EnableLeakTestReminder]", "[bit] NULL" }, 
                    { "[LeakTestReminderDays]", "[int] NULL" }, 
                    { "[LeakTestReminderDate]", "[datetime] NULL" } 
                }; 
            }
        }
        #endregion
    }
}
