/*
 * Objects that carry an SLA expose a settable linker, a read-only agreement and descriptor, and
 * DeCache. IObjectWithSLAInstance adds a settable instance. eSLATypes has explicit values 0 to 5,
 * so reordering its members does not change their numbers.
 */
namespace Garrora.SLA
{
    using Garrora.Data;
    using Garrora.Interfaces;

    public interface IObjectWithSLA : IBase
    {
        TServiceLevelAgreementLinker SLALinker { get; set; }
        TServiceLevelAgreement ServiceLevelAgreement { get; }
        string SLADescriptor { get; }
        void DeCache();
    }

    public interface IObjectWithSLAInstance : IObjectWithSLA
    {
        TServiceLevelAgreementInstance ServiceLevelAgreementInstance { get; set; }
    }

    public enum eSLATypes
    {
        None = 0,
        Company = 1,
        Contract = 2,
        Equipment = 3,
        Job = 4,
        Address = 5
    }
}
