/*
 * Exposes the contract visit an object is linked to, read-only.
 */
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface ILinkedContractVisit
    {
        TContractVisit LinkedContractVisit { get; }
    }
}
