/*
 * Declares the job item table for TableSchemaBase: its row type, its part in sync, one SQL Server
 * base index, one extra index and the column layout. Both index methods build a fresh single-entry
 * list on every call, and both key on JobID ahead of the Archived, Deleted, __Draft and Queued
 * flags. The two indexes differ only in name, in how they name the table, and in the GUID string
 * each carries. Columns returns name and type pairs, and only Description lacks a NULL
 * declaration.
 */
using System.Collections.Generic;
using static Garrora.Data.Sql;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    /// <summary>
    /// Table schema for the line items of a job: parts, labour, travel and mileage, with charge and
    /// cost rates, tax and totals.
    /// </summary>
    public class JobItem : Schemas.TableSchemaBase
    {
        /// <summary>
        /// This table takes part in sync.
        /// </summary>
        public override bool IsUsedBySync { get { return true; } }

        /// <summary>
        /// Gives the base class TJobItem as the row type; no other state is set here.
        /// </summary>
        public JobItem()
            : base(typeof(TJobItem))
        {
        }

        /// <summary>
        /// SQL Server base index that leads with JobID and the state flags, so loading all items
        /// for one job is fast.
        /// </summary>
        protected override List<IndexInfo> GetSQLServerBaseIndexes()
        {
            // StrippedTableName ?? "" means a null table name reaches IndexInfo as an empty string
            // rather than null. The third argument is empty here, whereas Linker's base index
            // passes ID1, ID2 and Reason in that position, so this index covers no extra columns.
            // Because JobID leads the key, a query that filters on JobID and the four state flags
            // can seek straight to one job's items.
            return new List<IndexInfo>()
            {
                new IndexInfo("BASE_Index", "JobID, Archived, Deleted, __Draft, Queued", "", StrippedTableName ?? "", new List<string>() { "c0f33277-a903-4871-93ba-e1aa3af0c0ec" })
            };
        }

        /// <summary>
        /// The extra JobIDIndex uses the same key columns as the base index.
        /// </summary>
        public override List<IndexInfo> GetExtraIndexes(Core.eDatabaseType dbType)
        {
            // The dbType parameter is never read, so the same index is returned for every database
            // type. This index names its table through DatabaseTable instead of StrippedTableName.
            // Its list holds a different GUID string from the one in the base index.
            return new List<IndexInfo>()
            {
                new IndexInfo("JobIDIndex", "JobID, Archived, Deleted, __Draft, Queued", "", DatabaseTable, new List<string>() { "a1f7e031-209a-47fd-bbae-fb92942cc54c" })
            };
        }

        /// <summary>
        /// Rows are bracketed name and SQL type pairs, in the same shape as JobCostingItem's
        /// Columns. QuantityDispatched sits beside Quantity with the same decimal(18,2) type and
        /// has no counterpart in JobCostingItem. Every column except Description declares NULL, so
        /// a row can be stored with any subset of fields filled.
        /// </summary>
        public override string[,] Columns
        {
            // Price and CostEach carry four decimal places, TaxAmountNotRounded carries six, and
            // the other decimals carry two. For example, decimal(18,2) leaves 16 digits before the
            // point, so its largest value is 9999999999999999.99. The trailing comma after the
            // SupplierID row is allowed in a C# array initializer and adds no row.
            get
            {
                // Each rate family has four columns: Description, FirstX, FirstXRate and Rate. The
                // names suggest one rate for the first X units and another for the units after
                // that.
                return new string[,]
                {
                    { "[JobID]", "[int] NULL" },
                    { "[LocationID]", "[int] NULL" },
                    { "[ItemType]", "[nvarchar](50) NULL" },
                    { "[ItemDate]", "[datetime] null"},
                    { "[ItemOrder]", "[decimal](18,2) NULL"},
                    { "[ContactID]", "[int] NULL" },
                    { "[ContactCompanyID]", "[int] NULL" },
                    { "[ProductAllocationID]", "[int] NULL" },
                    { "[Quantity]", "[decimal](18,2) NULL"},
                    { "[QuantityDispatched]", "[decimal](18,2) NULL"},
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
                    { "[TravelAtWorkRates]", "[bit] NULL" },




                    { "[Mileage]", "[decimal](18,2) NULL"},
                    { "[MileageRate]", "[decimal](18,2) NULL"},
                    { "[MileageCostRate]", "[decimal](18,2) NULL"},

                    { "[CostEach]", "[decimal](20,4) NULL"},
                    { "[CostRate]", "[decimal](18,2) NULL"},
                    { "[CostTotal]", "[decimal](18,2) NULL"},
                    { "[UnitOfSale]", "[int] NULL" },

                    { "[Total]", "[decimal](18,2) NULL"},

                    { "[TaxCodeID]", "[int] NULL" },
                    { "[TaxRate]", "[decimal](18,2) NULL"},
                    { "[TaxAmount]", "[decimal](18,2) NULL"},
                    { "[TaxAmountNotRounded]", "[decimal](22,6) NULL" },
                    { "[CostFromPOItem]", "[bit] NULL" },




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




                    { "[v3Total]", "[decimal](18,2) NULL"},


                    { "[StatusClassificationID]", "[int] NULL" },
                    { "[HoursDurationDecimal]", "[decimal](20,4) NULL"},

                    { "[OutwardTravelStartTime]", "[datetime] null"},
                    { "[OutwardTravelEndTime]", "[datetime] null"},

                    { "[ReturnTravelStartTime]", "[datetime] null"},
                    { "[ReturnTravelEndTime]", "[datetime] null"},

                    { "[OutwardTravelDate]", "[datetime] null"},
                    { "[ReturnTravelDate]", "[datetime] null"},

                    { "[GroupID]", "[int] NULL" },
                    { "[SupplierID]", "[int] NULL" },
                };
            }
        }
    }
}
