/*
 * Declares the TMailMergeTableStyle schema: a BaseObject name, a TableFormat name and seven bit
 * columns.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class MailMergeTableStyle : Schemas.TableSchemaBase
    {
        public MailMergeTableStyle()
            : base(typeof(TMailMergeTableStyle))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // All seven bit columns are declared NULL, so in a row each option can be true,
                // false or unset. Both text columns allow up to 255 characters.
                return new string[,]
                {
                    { "[BaseObject]", "[nvarchar](255) NULL" },
                    { "[TableFormat]", "[nvarchar](255) NULL" },
                    { "[Borders]", "[bit] NULL" },
                    { "[Shading]", "[bit] NULL" },
                    { "[Font]", "[bit] NULL" },
                    { "[Colour]", "[bit] NULL" },
                    { "[AutoFit]", "[bit] NULL" },
                    { "[HeadingRows]", "[bit] NULL" },
                    { "[LastRow]", "[bit] NULL" },
                };
            }
        }
    }
}
