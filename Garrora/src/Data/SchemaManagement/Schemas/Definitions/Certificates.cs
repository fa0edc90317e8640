/*
 * Declares five table schemas for certificate history, setup servers, help context items, a
 * certificate change log and certificate numbers. Each passes its T type to the base constructor
 * and returns its columns as a new array of bracketed name and SQL type pairs on every get. Two of
 * them return an empty application type list, and only the number schema adds a unique constraint.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions {
    /// <summary>
    /// This class is internal, but SchemaCache still instantiates it through
    /// Activator.CreateInstance.
    /// </summary>
    internal class CertificateHistory : TableSchemaBase {
        /// <summary>
        /// SchemaCache needs this parameterless constructor because it builds every Definitions
        /// type with no arguments.
        /// </summary>
        public CertificateHistory()
            : base(typeof(TCertificateHistory)) {
        }

        public override string[,] Columns {
            get {
                // HistoryData has no length cap, while MachineName holds at most 200 characters.
                return new string[,]
                {
                    { "[CertificateID]", "[int] NULL" },
                    { "[HistoryData]", "[nvarchar](MAX) NULL" },
                    { "[HistoryType]", "[int] NULL" },
                    { "[MachineName]", "[nvarchar](200) NULL" },
                };
            }
        }
    }

    public class CertificateSetupServer : TableSchemaBase {
        /// <summary>
        /// The empty list means this table is not listed for any application type.
        /// </summary>
        public override System.Collections.Generic.List<eDatabaseTypeRequired> ApplicationTypes {
            get {
                // The list is built fresh on each get, so a caller that changes it does not alter
                // later results.
                return new System.Collections.Generic.List<eDatabaseTypeRequired>(); //empty
            }
        }

        public CertificateSetupServer()
            : base(typeof(TCertificateSetupServer)) {
        }

        public override string[,] Columns {
            get {
                return new string[,]
                {
                    { "[ServerPin]", "[nvarchar](10) NULL" },
                    { "[ServerIP]", "[nvarchar](50) NULL" },
                    { "[ServerConfig]", "[nvarchar](MAX) NULL" },
                };
            }
        }
    }

    public class HelpContextItem : TableSchemaBase {
        /// <summary>
        /// The empty list means this table is not listed for any application type.
        /// </summary>
        public override System.Collections.Generic.List<eDatabaseTypeRequired> ApplicationTypes {
            get {
                return new System.Collections.Generic.List<eDatabaseTypeRequired>(); //empty
            }
        }

        public HelpContextItem()
            : base(typeof(THelpContextItem)) {
        }

        public override string[,] Columns {
            get {
                // Title and URL allow nvarchar(MAX), while HelpContext and ApplicationFlavour are
                // capped at 150 characters.
                return new string[,]
                {
                    { "[HelpContext]", "[nvarchar](150) NULL" },
                    { "[Title]", "[nvarchar](MAX) NULL" },
                    { "[URL]", "[nvarchar](MAX) NULL" },
                    { "[ApplicationFlavour]", "[nvarchar](150) NULL" },
                };
            }
        }
    }

    public class CertificateChangeLog : TableSchemaBase {
        public CertificateChangeLog()
            : base(typeof(TCertificateChangeLog)) {
        }

        public override string[,] Columns {
            get {
                // OriginalValue and NewValue allow nvarchar(MAX), while Reason is capped at 100
                // characters and PropertyName at 150, so longer values in those two columns will
                // not fit.
                return new string[,]
                {
                    { "[CertificateID]", "[int] NULL" },
                    { "[OriginalValue]", "[nvarchar](MAX) NULL" },
                    { "[NewValue]", "[nvarchar](MAX) NULL" },
                    { "[Reason]", "[nvarchar](100) NULL" },
                    { "[DataHash]", "[nvarchar](100) NULL" },
                    { "[PropertyName]", "[nvarchar](150) NULL" },
                };
            }
        }
    }

    public class CertificateNumber : TableSchemaBase {
        public CertificateNumber()
            : base(typeof(TCertificateNumber)) {
        }

        /// <summary>
        /// The unique pair (SchemaGUID, Number) keeps any number from being issued twice within the
        /// same schema GUID.
        /// </summary>
        public override Sql.IndexInfo Constraint {
            get {
                // Because the key is the pair, the same Number may repeat under different
                // SchemaGUIDs. For example, ("A", 100) and ("B", 100) can both exist, but a second
                // ("A", 100) is rejected.
                return new Sql.IndexInfo("C_CERTIFICATENUMBER_TABLE",
                        "[SchemaGUID], [Number]",
                        "",
                        DatabaseTable,
                        new List<string> { "47a63993-459f-45f2-8a09-493136422ab1" });
            }
        }

        /// <summary>
        /// A new array is returned on each get. SchemaCache keeps the first array it reads under
        /// this schema's Type name and returns that same array afterwards.
        /// </summary>
        public override string[,] Columns {
            get {
                return new string[,]
                {
                    { "[SchemaGUID]", "[nvarchar](100) NULL" }, //1, 2, 3 etc
                    { "[TypeCode]", "[nvarchar](20) NULL" }, //100, 200, 300 etc
                    { "[DataHash]", "[nvarchar](255) NULL" },
                    { "[Number]", "[int] NULL" }, //first available number, looking for duplicates

                    { "[Used]", "[bit] NULL" },
                    { "[CertDataID]", "[int] NULL" },
                    { "[Flavour]", "[nvarchar](50) NULL" },
                    { "[CreatedFromOrderNumber]", "[nvarchar](50) NULL" },

                    { "[IsStartingNumber]", "[bit] null" },
                    { "[SOID]", "[int] NULL" },
                };
            }
        }
    }
}
