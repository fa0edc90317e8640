/*
 * Carries one company and one address together as a single value.
 */
namespace Garrora.Data
{
    public class CompanyAddressPair
    {
        public TCompany Company { get; set; }
        public TAddress Address { get; set; }

    }
}
