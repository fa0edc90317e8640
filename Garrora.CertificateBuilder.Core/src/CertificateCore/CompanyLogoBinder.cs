/*
 * Supplies the company logo image for the "#CompanyLogo" binding name. On the first request, the
 * bytes are read from the document whose ID is stored in the certification settings, and they are
 * cached on the instance. Any other name, an unset pointer or a failed read returns null, and a
 * failed read is tried again on the next request.
 */
using Garrora.Data;
using Garrora.Printing.Binding;

namespace Garrora.CertificateBuilder.Core.CertificateCore
{
    public class CompanyLogoBinder : TemplateBinder
    {
        byte[] CACHED_DATA { get; set; } = null;

        public CompanyLogoBinder() : base(null)
        {

        }

        public override object GetValue(string propertyname)
        {
            if (propertyname == "#CompanyLogo")
            {
                if (CACHED_DATA != null)
                    return CACHED_DATA;

                if (Settings.Certification.Common.CompanyLogoDocumentIDPointer > 0)
                {
                    try
                    {
                        TDocument td = new TDocument(Settings.Certification.Common.CompanyLogoDocumentIDPointer, TBase.eReadOptions.AnyButDraft);
                        CACHED_DATA = td.Data;
                        return CACHED_DATA;
                    }
                    catch
                    {

                    }
                }
            }
            return null;
        }
    }
}
