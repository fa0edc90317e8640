
/*
 * Declares the column layout of the job costing item table as a two-dimensional array of name and
 * SQL type strings. The constructor passes the row type to TableSchemaBase. Columns is the only
 * member it overrides, so constraints, base indexes and sync participation all come from the base
 * class. The column set follows JobItem's closely, including the same six four-column rate
 * families, but it has no QuantityDispatched column.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    /// <summary>
    /// Table schema for job costing line items on a project. The columns mostly match job items,
    /// keyed by ProjectID and ProductID instead of JobID and ProductAllocationID.
    /// </summary>
    public class JobCostingItem : Schemas.TableSchemaBase
    {
        /// <summary>
        /// Gives the base class TJobCostingItem as the row type and sets nothing else, so every
        /// instance describes the same table.
        /// </summary>
        public JobCostingItem()
            : base(typeof(TJobCostingItem))
        {
        }

        /// <summary>
        /// Each row of the array is a pair: the bracketed column name at index 0 and its SQL type
        /// text at index 1. Every type except Description's declares NULL, so a row can be stored
        /// with any subset of these columns filled. Description's type is the token {HTML} rather
        /// than a bracketed SQL type.
        /// </summary>
        public override string[,] Columns
        {
            // A new array is built on every read, so a caller that edits the result changes no
            // other caller's copy. Price and CostEach are decimal(20,4) and keep four places for
            // unit amounts, while rates and totals keep two. TaxAmountNotRounded is decimal(22,6),
            // so a computed tax of 1.234567 fits there whole, while TaxAmount holds only two
            // decimal places.
            get
            {
                // No extra indexes are declared here, unlike JobItem.
                return new string[,]
                {
                    { "[ProjectID]", "[int] NULL" },
                    { "[ItemType]", "[nvarchar](50) NULL" },
                    { "[LocationID]", "[int] NULL" },
                    { "[ItemDate]", "[datetime] null"},
                    { "[ItemOrder]", "[decimal](18,2) NULL"},
                    { "[ContactID]", "[int] NULL" },
                    { "[ContactCompanyID]", "[int] NULL" },
                    { "[ProductID]", "[int] NULL" },
                    { "[Quantity]", "[decimal](18,2) NULL"},
                    { "[Price]", "[decimal](20,4) NULL"},
                    { "[Markup]", "[decimal](18,2) NULL"},
                    { "[PartRef]", "[nvarchar](100) null"},

                    { "[Description]", "{HTML}" },

                    { "[StartTime]", "[datetime] null"},
                    { "[EndTime]", "[datetime] null"},


                    { "[WorkRate]", "[decimal](18,2) NULL"},
                    { "[WorkCostRate]", "[decimal](18,2) NULL"},

                    { "[TravelTime]", "[decimal](18,2) NULL"},
                    { "[TravelRate]", "[decimal](18,2) NULL"},
                    { "[TravelCostRate]", "[decimal](18,2) NULL"},



                    { "[Mileage]", "[decimal](18,2) NULL"},
                    { "[MileageRate]", "[decimal](18,2) NULL"},
                    { "[MileageCostRate]", "[decimal](18,2) NULL"},

                    { "[CostEach]", "[decimal](20,4) NULL"},
                    { "[CostRate]", "[decimal](18,2) NULL"},
                    { "[CostTotal]", "[decimal](18,2) NULL"},
                    { "[TravelAtWorkRates]", "[bit] null" },




                    { "[ChargeOutRate_Description]", "[nvarchar](100) NULL "},
                    { "[ChargeOutRate_FirstX]", "[decimal](18,2) NULL"},
                    { "[ChargeOutRate_FirstXRate]", "[decimal](18,2) NULL"},
                    { "[ChargeOutRate_Rate]", "[decimal](18,2) NULL"},




                    { "[CostRate_Description]", "[nvarchar](100) NULL "},
                    { "[CostRate_FirstX]", "[decimal](18,2) NULL"},
                    { "[CostRate_FirstXRate]", "[decimal](18,2) NULL"},
                    { "[CostRate_Rate]", "[decimal](18,2) NULL"},




                    { "[MileageChargeOutRate_Description]", "[nvarchar](100) NULL "},
                    { "[MileageChargeOutRate_FirstX]", "[decimal](18,2) NULL"},
                    { "[MileageChargeOutRate_FirstXRate]", "[decimal](18,2) NULL"},
                    { "[MileageChargeOutRate_Rate]", "[decimal](18,2) NULL"},




                    { "[MileageCostRate_Description]", "[nvarchar](100) NULL "},
                    { "[MileageCostRate_FirstX]", "[decimal](18,2) NULL"},
                    { "[MileageCostRate_FirstXRate]", "[decimal](18,2) NULL"},
                    { "[MileageCostRate_Rate]", "[decimal](18,2) NULL"},




                    { "[TravelChargeOutRate_Description]", "[nvarchar](100) NULL "},
                    { "[TravelChargeOutRate_FirstX]", "[decimal](18,2) NULL"},
                    { "[TravelChargeOutRate_FirstXRate]", "[decimal](18,2) NULL"},
                    { "[TravelChargeOutRate_Rate]", "[decimal](18,2) NULL"},




                    { "[TravelCostRate_Description]", "[nvarchar](100) NULL "},
                    { "[TravelCostRate_FirstX]", "[decimal](18,2) NULL"},
                    { "[TravelCostRate_FirstXRate]", "[decimal](18,2) NULL"},
                    { "[TravelCostRate_Rate]", "[decimal](18,2) NULL"},




                    { "[UnitOfSale]", "[int] NULL" },


                    { "[TaxCodeID]", "[int] NULL" },
                    { "[TaxRate]", "[decimal](18,2) NULL"},
                    { "[TaxAmount]", "[decimal](18,2) NULL"},
                    { "[TaxAmountNotRounded]", "[decimal](22,6) NULL" },
                    { "[CostFromPOItem]", "[bit] NULL" },

                    { "[Total]", "[decimal](18,2) NULL"},
                    { "[v3Total]", "[decimal](18,2) NULL"},

                    { "[StatusClassificationID]", "[int] NULL" },
                    { "[HoursDurationDecimal]", "[decimal](20,4) NULL"},

                    { "[OutwardTravelStartTime]", "[datetime] null"},
                    { "[OutwardTravelEndTime]", "[datetime] null"},

                    { "[ReturnTravelStartTime]", "[datetime] null"},
                    { "[ReturnTravelEndTime]", "[datetime] null"},

                    { "[OutwardTravelDate]", "[datetime] null"},
                    { "[ReturnTravelDate]", "[datetime] null"},



                    { "[SupplierID]", "[int] NULL" },
                    { "[GroupID]", "[int] NULL" }



                };
            }
        }
    }
}
