
/*
 * Declares the table schema for the GalbeZoCustomerCertificateGroup data class, with two columns
 * and an ApplicationTypes list that is always empty.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions {

    /// <summary>
    /// T table schema: GarroraCustomerCertificateGroup.
    /// </summary>
    public class GalbeZoCustomerCertificateGroup : TableSchemaBase {

        public override System.Collections.Generic.List<eDatabaseTypeRequired> ApplicationTypes {
            get {
                return new System.Collections.Generic.List<eDatabaseTypeRequired>(); //empty
            }
        }
        
        /// <summary>
        /// The TableSchemaBase name check passes here without a T prefix, because the type name
        /// equals this class name.
        /// </summary>
        public GalbeZoCustomerCertificateGroup()
            : base(typeof(Garrora.Data.GalbeZoCustomerCertificateGroup)) {
        }

        public override string[,] Columns
        {
            get
            {
                return new string[,] {
                    { "[GroupName]", "[nvarchar](4000) NULL" },
                    { "[ApplicationFlavour]", "[nvarchar](100) NULL" },
                };
            }
        }
    }
}
