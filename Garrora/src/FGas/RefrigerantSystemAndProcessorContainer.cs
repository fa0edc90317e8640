/*
 * Pairs a refrigerant system with the FGasTransactionProcessor that handles its transactions, so
 * callers can read the system's description, its running charge and its carbon equivalent from one
 * object. The charge is summed from the processor's combined allocations each time it is read.
 */
using Garrora.Data;
using Garrora.Interfaces;

namespace Garrora.FGas
{
    public class RefrigerantSystemAndProcessorContainer
    {
        public TRefrigerentSystem System { get; private set; }
        public FGasTransactionProcessor Processor { get; private set; }

        /// <summary>
        /// Builds a fresh processor for the system when the caller does not supply one.
        /// </summary>
        public RefrigerantSystemAndProcessorContainer(TRefrigerentSystem system) : this(system, new FGasTransactionProcessor(system))
        {
        }

        public RefrigerantSystemAndProcessorContainer(TRefrigerentSystem system, FGasTransactionProcessor processor)
        {
            System = system;
            this.Processor = processor;
        }

        public string Description
        {
            get
            {
                return this.System?.Description;
            }
        }

        public decimal? ActualSystemChargeAndTransactionQueueCalculated
        {
            get
            {
                // Starts at 0, so a processor with no allocations gives 0 rather than null.
                decimal? amount = 0;

                foreach (IRefrigerentAllocation allocation in this.Processor.CombinedAllocations)
                {
                    amount = amount + allocation.Amount;
                }

                return amount;
            }
        }

        public decimal CarbonDioxideTonnesCalculated
        {
            get
            {
                // Divides the charge by 1000 and then multiplies by the system's GWP. A charge of
                // 2500 with a GWP of 2088 gives 2.5 × 2088 = 5220. A null charge counts as 0.
                return (this.ActualSystemChargeAndTransactionQueueCalculated ?? 0) / (decimal)1000 * this.System.GWP;
            }
        }
    }
}
