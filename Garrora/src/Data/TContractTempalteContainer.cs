/*
 * Holds a TContractVisit and a TRecurringItem together as plain settable properties, with no logic
 * of its own.
 */
namespace Garrora.Data
{
    public class TContractTempalteContainer
    {
        public TContractVisit Visit { get; set; }
        public TRecurringItem RecurringItem { get; set; }
    }
}
