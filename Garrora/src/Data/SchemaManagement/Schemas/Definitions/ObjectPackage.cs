
/*
 * Declares the fourteen nullable columns of the TObjectPackage schema. These keep a JSon text body
 * and its size next to the parent object, ID and guid columns, a VersionGuidsHash and a
 * PackageVersion.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class ObjectPackage : TableSchemaBase
    {
        public ObjectPackage() : base(typeof(TObjectPackage))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // JSon is nvarchar(max), the only unbounded column here, with JSonSize beside it
                // as a plain int. iData1 to iData3 are int columns, and sData1 to sData3 are
                // 200-character text columns.
                return new string[,]
                {
                    { "[ParentObject]", "[nvarchar](200) NULL" },
                    { "[ParentID]", "[int] NULL" },
                    { "[ParentSyncGuid]", "[nvarchar](200) NULL" },
                    { "[ParentVersionGuid]", "[nvarchar](200) NULL" },
                    { "[VersionGuidsHash]", "[nvarchar](200) NULL" },
                    { "[PackageVersion]", "[int] NULL" },
                    { "[JSon]", "[nvarchar](max) NULL" },
                    { "[JSonSize]", "[int] NULL" },
                    { "[iData1]", "[int] NULL" },
                    { "[iData2]", "[int] NULL" },
                    { "[iData3]", "[int] NULL" },
                    { "[sData1]", "[nvarchar](200) NULL" },
                    { "[sData2]", "[nvarchar](200) NULL" },
                    { "[sData3]", "[nvarchar](200) NULL" },
                };
            }
        }
    }
}
