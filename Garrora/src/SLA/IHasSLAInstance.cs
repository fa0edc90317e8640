/*
 * Exposes a read-only service level agreement instance held by the implementer.
 */
namespace Garrora.SLA
{
    using Garrora.Data;

    public interface IHasSLAInstance
    {
        TServiceLevelAgreementInstance Instance { get; }
    }
}
