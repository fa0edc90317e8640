/*
 * Declares the audit table bound to TSkynetAudit. It replaces the SQL Server base index with one
 * led by ObjectType and ObjectID, adds two extra indexes, and lists columns with SQL types. Every
 * member returns newly built lists or arrays.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class SkynetAudit : TableSchemaBase
    {
        public SkynetAudit()
            : base(typeof(TSkynetAudit))
        {
        }

        /// <summary>
        /// A null StrippedTableName becomes an empty string. The key puts ObjectType and ObjectID
        /// ahead of the Archived, Deleted, __Draft and Queued flags.
        /// </summary>
        protected override List<Sql.IndexInfo> GetSQLServerBaseIndexes()
        {
            return new List<Sql.IndexInfo>
            {
                new Sql.IndexInfo("BASE_Index", "ObjectType, ObjectID, Archived, Deleted, __Draft, Queued", "", StrippedTableName??"", new List<string> {"52394a51-cf5e-4c68-b016-1a6d7f0d82ff"})    
            };
        }

        public override List<Sql.IndexInfo> GetExtraIndexes(Core.eDatabaseType dbType)
        {
            // Both indexes are returned whatever dbType is passed. Their third argument names
            // columns instead of the empty string used elsewhere: ID and DateAdded for the index
            // named "2", and DateModified for Origin.
            return new List<Sql.IndexInfo>()
            {
                new Sql.IndexInfo("2", "ObjectType, Archived, Deleted, Queued, __Draft, Origin, ObjectSyncGUID", "ID, DateAdded", DatabaseTable, new List<string> {"d48d4776-b049-4bc1-a880-641452b33385"}),
                new Sql.IndexInfo("Origin", "Origin", "DateModified", DatabaseTable, new List<string> {"4a086842-3a7e-4bbd-a575-e01599f39333"})
            };
        }

        public override string[,] Columns
        {
            get
            {
                // ObjectSyncGUID and ObjectVersionGUID are stored as nvarchar(100) text rather
                // than a uniqueidentifier type.
                return new string[,] {
                    { "[ObjectType]",  "[nvarchar](100) NULL" },
                    { "[ObjectTable]", "[nvarchar](100) NULL" },
                    { "[ObjectID]",  "[int] NULL" },
                    { "[ObjectSyncGUID]",  "[nvarchar](100) NULL" },
                    { "[ObjectVersionGUID]",  "[nvarchar](100) NULL" },

                    { "[ContactID]",  "[int] NULL" },
                    { "[SkynetDataID]",  "[int] NULL" },
                    { "[OriginalSkynetID]",  "[int] NULL" },

                    { "[Action]",  "[nvarchar](100) NULL" },
                    { "[IP]",  "[nvarchar](200) NULL" },
                    { "[Origin]", "[nvarchar](100) NULL" }
                };
            }
        }
    }
}
