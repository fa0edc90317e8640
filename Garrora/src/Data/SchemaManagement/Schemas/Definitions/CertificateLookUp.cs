
/*
 * Declares the certificate look-up table, bound to TCertificateLookUp, as eleven nullable columns
 * holding a type, code, descriptions, ordering, system identifiers and flags.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class CertificateLookUp : TableSchemaBase
    {
        public CertificateLookUp()
            : base(typeof(TCertificateLookUp))
        {
        }

        /// <summary>
        /// [Order] must stay bracketed because ORDER is a reserved word in T-SQL; both description
        /// columns are nvarchar(MAX).
        /// </summary>
        public override string[,] Columns => new string[,]
                {
					{ "[Type]" ,"[int] NULL"},
					{ "[Code]" ,"[nvarchar](150) NULL"},
					{ "[Description]" ,"[nvarchar](MAX) NULL"},
					{ "[ShortDescription]" ,"[nvarchar](MAX) NULL"},
					{ "[IsLegacy]" ,"[bit] NULL"},
					{ "[Order]" ,"[int] NULL"},
					{ "[RefCode]" ,"[nvarchar](150) NULL"},
					{ "[IsEditable]" ,"[bit] NULL"},
					{ "[SystemGUID]" ,"[nvarchar](100) NULL"},
					{ "[SystemHash]" ,"[nvarchar](100) NULL"},
					{ "[IsFavourite]" ,"[bit] NULL"},
                };
    }
}
