using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Controls;

namespace NorvaRo.Controls
{
    /// <summary>
    /// Lookup field of a DBLookupControl that allows lookups: the record is picked from the
    /// lookup window that the "..." button opens, and fills the bound property and the linked
    /// properties as CertDBLookup does.
    /// </summary>
    public class CertDBDropdownLookup : CertDBLookup
    {
        public CertDBDropdownLookup(DBLookupControl ddc, GarroraDBProperty property, PropertyMap Cert, string PropertyName, Certificate certificate)
            : base(ddc, property, Cert, PropertyName, certificate)
        {
        }
    }
}
