
/*
 * Describes a two-column link table for TEngineerCompanyLink, pairing EngineerID with CompanyID
 * and declaring no index.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
	public class EngineerCompanyLink : TableSchemaBase
	{
		public EngineerCompanyLink() : base(typeof(TEngineerCompanyLink))
		{

		}

		public override string[,] Columns => new string[,]
        {
                { "[EngineerID]",  "[int] NULL" },
                { "[CompanyID]",  "[int] NULL" }
        };
	}
}
