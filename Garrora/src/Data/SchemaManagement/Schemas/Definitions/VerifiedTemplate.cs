/*
 * Declares the verified template table bound to TVerifiedTemplate, with binary schema data and its
 * metadata, a constraint on SchemaGUID, and no extra indexes for any database type.
 */
using System;
using System.Collections.Generic;
using Core;
using static Garrora.Data.Sql;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class VerifiedTemplate : TableSchemaBase
    {
        public VerifiedTemplate()
            : base(typeof(TVerifiedTemplate))
        {
        }

        /// <summary>
        /// The bracketed name must stay in step with the SchemaGUID row in Columns.
        /// </summary>
        public override IndexInfo Constraint => new IndexInfo("C_VerifiedTemplateSchema", "[SchemaGUID]", "",
            this.DatabaseTable, new List<String>() { "71093527-a6c9-477e-abf3-2ba9bd882b5d" });


        /// <summary>
        /// The dbType argument is ignored, and every call returns a new empty list, so no extra
        /// indexes are declared for any database.
        /// </summary>
        public override List<IndexInfo> GetExtraIndexes(eDatabaseType dbType)
        {
            return new List<IndexInfo>();
        }

        /// <summary>
        /// SchemaData stores bytes as varbinary(MAX), and CategoryID is an nvarchar(100) string
        /// rather than an int.
        /// </summary>
        public override string[,] Columns => new string[,]
                {
					{ "[SchemaData]" ,"[varbinary](MAX) NULL"},
					{ "[ShortCode]" ,"[nvarchar](100) NULL"},
					{ "[Description]" ,"[nvarchar](1000) NULL"},
					{ "[SchemaVersion]" ,"[int] NULL"},
					{ "[SchemaGUID]" ,"[nvarchar](100) NULL"},
					{ "[TemplateName]" ,"[nvarchar](1000) NULL"},
					{ "[TemplateType]" ,"[int] NULL"},
					{ "[BaseColourHex]" ,"[nvarchar](20) NULL"},
					{ "[CheckedOut]" ,"[bit] NULL"},
					{ "[CategoryID]" ,"[nvarchar](100) NULL"},
					{ "[Published]" ,"[bit] NULL"},
					{ "[Favourite]" ,"[bit] NULL"},
                    { "[PackGuid]" ,"[nvarchar](50) NULL"},
                    { "[SchemaDataLength]" ,"[int] NULL"},
                };
    }
}
