/*
 * Read-only view of a TRefrigerentAllocation transaction: date, notes, amount, origin,
 * destination, location, engineer, transaction type, commit state, refrigerant type and job
 * number.
 */
using System;
using Garrora.Data;


namespace Garrora.Interfaces
{
    public interface IRefrigerentAllocation
    {
        int ID { get; }
        DateTime AllocationDate { get; }
        string AllocationNotes { get; }
        decimal AmountPositive { get; }
        decimal Amount { get; }
        string DestinationDescription { get; }
        /// <summary>
        /// Destination, and origin below, each come in a plain form and a form that includes the
        /// type.
        /// </summary>
        string DestinationDescriptionWithType { get; }
        string EngineerName { get; }

        string LocationDescription { get; }
        string OriginDescription { get; }
        string OriginDescriptionWithType { get; }
        string TransactionGroupingTypeString { get; }
        string TransactionTypeString { get; }
        TRefrigerentAllocation.eTransactionType TransactionType { get; }
        bool Commited { get; }
        String RefrigerentTypeDescription { get; }
        int RefrigerentTypeID { get; }
        /// <summary>
        /// Nullable, so an allocation can have no job number; JobNoWithPrefix is its string form.
        /// </summary>
        int? JobNo { get; }

        String JobNoWithPrefix { get; }
    }
}
