
/*
 * Defines the Rate table for TRate as eight nullable columns.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class Rate : TableSchemaBase
    {
        #region Constructors
        public Rate() : base(typeof(TRate))
        { }
        #endregion

        #region Public methods
        /// <summary>
        /// Several definitions end with a space after NULL. SQL Server ignores it in DDL, but the
        /// text differs from the unspaced form used for the other columns. FirstX, FirstXRate and
        /// Rate keep two decimals.
        /// </summary>
        public override string[,] Columns 
        { 
            get
            { 
                return new string[,] {
                    { "[RateType]", "[nvarchar](20) NULL " }, 
                    { "[Description]", "[nvarchar](100) NULL " }, 
                    { "[FirstX]", "[decimal](18,2) NULL" }, 
                    { "[FirstXRate]", "[decimal](18,2) NULL" }, 
                    { "[Rate]", "[decimal](18,2) NULL" }, 
                    { "[CurrencyID]", "[int] NULL " }, 
                    { "[IsCostRate]", "[bit] NULL " },
                    { "[IsPredefined]", "[bit] NULL " } 
                }; 
            }
        }
        #endregion
    }
}
