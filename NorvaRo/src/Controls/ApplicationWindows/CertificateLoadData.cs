/*
 * Bundles a certificate, its data record and its verified template into one object whose
 * properties are set only in the constructor.
 */
using Garrora.CertificateBuilder.Core;
using Garrora.Data;

namespace NorvaRo.Controls.ApplicationWindows
{
    public class CertificateLoadData
    {
        public Certificate Certificate { get; private set; }

        public TCertificateData CertificateData { get; private set;  }

        public TVerifiedTemplate Template { get; private set; }

        public CertificateLoadData(Certificate certificate, TCertificateData certificateData, TVerifiedTemplate certificateSchema)
        {
            Certificate = certificate;
            CertificateData = certificateData;
            // The certificateSchema argument is stored as Template.
            Template = certificateSchema;
        }

    }
}
