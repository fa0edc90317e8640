/*
 * Declares the TNonWorkTypeContactLink schema, whose rows pair a NonWorkTypeID with a ContactID
 * and a Paid bit.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class NonWorkTypeContactLink : Schemas.TableSchemaBase
    {
        public NonWorkTypeContactLink()
            : base(typeof(TNonWorkTypeContactLink))
        {
        }

        /// <summary>
        /// The constraint covers only NonWorkTypeID and ContactID and leaves Paid out. IndexInfo is
        /// qualified with Sql because this file has no using static for it.
        /// </summary>
        public override Sql.IndexInfo Constraint { get { return new Sql.IndexInfo("C_NONWORKTYPECONTACTLINK", "[NonWorkTypeID], [ContactID]", "", DatabaseTable, new List<string>() { "8627a75b-a335-4b28-9d1f-7168324a84c9" }); } }

        public override string[,] Columns
        {
            get
            {
                return new string[,]
                {
                    { "[NonWorkTypeID]", "[int] NULL" },
                    { "[ContactID]", "[int] NULL" },
                    { "[Paid]", "[bit] NULL" },
                };
            }
        }
    }
}
