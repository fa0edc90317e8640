/*
 * Describes a table that holds a version hash with the application version parts, a message and
 * success flags beside it. It passes its T type to the base constructor, returns its columns as a
 * new array on each get, and adds a unique constraint so that no hash value repeats.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions {
    public class DataVersionHash : TableSchemaBase {

        public DataVersionHash()
            : base(typeof(TDataVersionHash)) {

        }

        /// <summary>
        /// Each hash value may appear in only one row.
        /// </summary>
        public override Sql.IndexInfo Constraint {
            get {
                return new Sql.IndexInfo("C_UniqueVersionHash",
                    "[VersionHash]",
                    "",
                    DatabaseTable,
                    new List<string> { "8a50477f-85d8-4106-a4c5-219b0522e86a" });
            }
        }

        public override string[,] Columns {
            get {
                // The three version fields are each nvarchar(20), so longer version text will not
                // fit.
                return new string[,] {
                    { "[VersionHash]", "[nvarchar](50) NULL" },
                    { "[ApplicationVersion]", "[nvarchar](20) NULL"},
                    { "[ApplicationMajor]", "[nvarchar](20) NULL"},
                    { "[ApplicationMinor]", "[nvarchar](20) NULL"},
                    { "[Message]", "[nvarchar](255) NULL" },
                    { "[Success]", "[bit] NULL" },
                    { "[SkippedAtDatabaseCreate]", "[bit] NULL" },
                };
            }
        }
    }


}
