using Garrora.Data;
using Garrora.Data.X;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Garrora.Interfaces
{
    /// <summary>
    /// Refrigerant transactions in a BindingList, so grid bindings see additions and removals.
    /// </summary>
    public interface IHasRefrigerentTransactions : IBase
    {
        #region Properties

        /// <summary>
        /// List of refrigerent transactions
        /// </summary>
        BindingList<TRefrigerentAllocation> RefrigerentTransactions { get; }

        List<XRefrigerentAllocation> Allocations { get; }

        /// <summary>
        /// Actual system charge calcualted (if data complete enough)
        /// </summary>
        Nullable<decimal> ActualSystemChargeCalculated { get; }

        /// <summary>
        /// Max refrigerant allowed. Decide by whichever is higher, DeclaredSum or declaredChargeKG
        /// </summary>
        decimal MaxRefrigerant { get; }

        /// <summary>
        /// Min refrigerant allowed. Decide by whichever is lower, DeclaredSum or declaredChargeKG
        /// </summary>
        decimal MinRefrigerant { get; }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Makes the next read of the transactions load them again.
        /// </summary>
        void ClearTransactionCacheFlag();

        string Description { get; }

        #endregion Public Methods
    }
}
