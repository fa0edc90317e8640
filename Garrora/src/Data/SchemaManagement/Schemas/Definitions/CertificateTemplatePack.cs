/*
 * Declares two table schemas, a pack link table and a pack table, each passing its T type to the
 * base constructor and listing its columns as pairs of bracketed name and SQL type. Only the link
 * schema adds a unique constraint and an empty application type list. SchemaCache creates both
 * through their parameterless constructors and caches their Columns under the schema's Type name.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions {

    public class VerifiedTemplatePackLink : TableSchemaBase {
        /// <summary>
        /// The empty list means this table is not listed for any application type.
        /// </summary>
        public override List<eDatabaseTypeRequired> ApplicationTypes
        {
            get {
                // The list is built fresh on each get, so a caller that adds to it does not change
                // later results.
                return new List<eDatabaseTypeRequired>();
            }
        }

        public VerifiedTemplatePackLink()
            : base(typeof(TVerifiedTemplatePackLink)) {

        }

        /// <summary>
        /// Each pack can be linked to each customer only once.
        /// </summary>
        public override Sql.IndexInfo Constraint {
            get {
                // For example, pack 5 linked to customer 12 is allowed once. A second (5, 12) row
                // breaks the constraint, while (5, 13) does not. The empty third argument adds no
                // columns beyond the key pair.
                return new Sql.IndexInfo("C_PackLinkUnique", 
                                        "[CertificatePackID],[GarroraCustomerID]", 
                                        "", 
                                        DatabaseTable,
                                        new List<string> { "116b7ce7-7887-48e5-86f7-7ac5456e4e8e" });
            }
        }

        public override string[,] Columns {
            get {
                return new string[,] {
                    { "[CertificatePackID]", "[int] NULL" },
                    { "[GarroraCustomerID]", "[int] NULL" },
                    { "[PackLinkType]", "[int] NULL" },
                };
            }
        }
    }

    public class VerifiedTemplatePack : TableSchemaBase {
        public VerifiedTemplatePack()
            : base(typeof(TVerifiedTemplatePack)) {

        }

        public override string[,] Columns {
            get {
                return new string[,] {
                    { "[Client_Title]", "[nvarchar](255) NULL" },
                    { "[IconFilename]", "[nvarchar](150) NULL" },
                    { "[PackGuid]", "[nvarchar](100) NULL" },
                    { "[CertificateGroupID]", "[int] NULL" },
                    { "[BaseColourHex]", "[nvarchar](10) NULL" },
                    { "[IsEnabled]", "[bit] NULL" },

                };
            }
        }
    }
}
