using Garrora.Data;

namespace Garrora.Containers
{
    /// <summary>
    /// An engineer, with the subcontractor company they work for when they are not staff of the
    /// owner company.
    /// </summary>
    public class EngineerContainer
    {
        public TContact Engineer { get; private set; }
        public TCompany SubContractorCompany { get; private set; }

        public int EngineerID
        {
            get { return Engineer != null ? Engineer.ID : 0; }
        }

        public EngineerContainer(TContact engineer)
        {
            Engineer = engineer;
        }

        public EngineerContainer(TContact engineer, TCompany subContractorCompany)
        {
            Engineer = engineer;
            SubContractorCompany = subContractorCompany;
        }
    }
}
