/*
 * Groups at most two refrigerant allocations into one leak-test row and derives the row's display
 * values from them. AddAllocation keeps only the first two allocations it receives. The amount
 * properties search those allocations for the first Addition and the first Removal. The date and
 * the refrigerant description come from whichever allocation was added first.
 */
using System;
using System.Collections.Generic;

namespace Garrora.FGas
    {
    public class LeakTestViewItem
        {

        public int ID { get; set; }

        public List<Data.TRefrigerentAllocation> Allocations
            {
            get;
            private set;
            }

        public decimal AmountAdded
            {
            get {
                // Uses the first allocation marked Addition and returns 0 when there is none.
                // AmountRemoved works the same way for Removal.
                Data.TRefrigerentAllocation alloc = this.Allocations.Find( o => o.TransactionType == Data.TRefrigerentAllocation.eTransactionType.Addition );
                if ( alloc != null ) {
                    return alloc.AmountPositive;
                    }
                return 0m;
                }
            }
        
        public decimal AmountRemoved
            {
            get {
                Data.TRefrigerentAllocation alloc = this.Allocations.Find( o => o.TransactionType == Data.TRefrigerentAllocation.eTransactionType.Removal );
                if ( alloc != null ) {
                    return alloc.AmountPositive;
                    }
                return 0m;
                }
            }

        /// <summary>
        /// An addition of 5 and a removal of 2 gives 3. With no removal the whole added amount
        /// counts, and with no addition the result is negative or zero.
        /// </summary>
        public decimal LeakAmount
            {
            get {
                return this.AmountAdded - this.AmountRemoved;
                }
            }

        public DateTime LeakTestDate
            {
            get {
                // With no allocations this falls back to the current time, so the value changes on
                // every read.
                if ( Allocations.Count > 0 ) {
                    return Allocations[ 0 ].AllocationDate;
                    }
                return DateTime.Now;
                }
            }

        public string Refrigerant
            {
            get {
                if ( Allocations.Count > 0 ) {
                    return Allocations[ 0 ].RefrigerentTypeDescription;
                    }
                return string.Empty;
                }
            }


        public LeakTestViewItem()
            {
            this.Allocations = new List<Data.TRefrigerentAllocation>();
            }

        /// <summary>
        /// A third or later allocation is dropped without notice. The order of calls therefore
        /// decides which allocation supplies the date and the refrigerant.
        /// </summary>
        public void AddAllocation( Data.TRefrigerentAllocation alloc ) {
            if ( this.Allocations.Count < 2 ) {
                this.Allocations.Add( alloc );
                }
            }
        }
    }
