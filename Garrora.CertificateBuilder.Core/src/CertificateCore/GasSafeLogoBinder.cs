/*
 * Supplies the Gas Safe logo bytes for the "#GasSafeLogo" binding name, only when the settings
 * hold a logo document ID and mark the business as registered. The document is read once and
 * cached on the instance; any other name or a failed read returns null.
 */
using Garrora.Data;
using Garrora.Printing.Binding;

namespace Garrora.CertificateBuilder.Core.CertificateCore
{
    public class GasSafeLogoBinder : TemplateBinder
    {
        byte[] CACHED_DATA { get; set; } = null;

        public GasSafeLogoBinder() : base(null)
        {

        }

        public override object GetValue(string propertyname)
        {
            if (propertyname == "#GasSafeLogo")
            {
                if (CACHED_DATA != null)
                    return CACHED_DATA;

                // The cache check comes first, so once cached the image is returned even if the
                // registration setting later changes.
                if (Settings.Certification.Common.GasSafeLogoDocumentIDPointer > 0 && Settings.Certification.Common.IsGasSafeRegistered)
                {
                    try
                    {
                        TDocument td = new TDocument(Settings.Certification.Common.GasSafeLogoDocumentIDPointer, TBase.eReadOptions.AnyButDraft);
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
