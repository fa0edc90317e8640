
/*
 * Declares the auxiliary data table's nullable SQL Server columns and passes TAuxiliaryData to the
 * base constructor as the entity type this schema describes.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class AuxiliaryData : TableSchemaBase
    {
        public AuxiliaryData()
            : base(typeof(TAuxiliaryData))
        {
        }

        /// <summary>
        /// Row i pairs the name Columns[i, 0] with the type Columns[i, 1]; for example, Columns[4,
        /// 1] is "[int] NULL".
        /// </summary>
        public override string[,] Columns => new string[,]
                {
					{ "[Data]" ,"[nvarchar](MAX) NULL"},
					{ "[Data2]" ,"[nvarchar](MAX) NULL"},
					{ "[ShortCode]" ,"[nvarchar](100) NULL"},
					{ "[Description]" ,"[nvarchar](1000) NULL"},
					{ "[DataType]" ,"[int] NULL"},
					{ "[SchemaGuid]" ,"[nvarchar](100) NULL"},
                };
    }
}
