/*
 * Pairs a certificate property map with a set of verification rules; both are fixed by the
 * constructor and exposed read-only, and Verify does not yet act on them.
 */
using Garrora.CertificateBuilder.Core.Serialisation;

namespace Garrora.CertificateBuilder.Core.CertificateVerification
{
    public class CertificateVerifier
    {
        public CertificateCore.PropertyMap CertificateMap { get; private set; }
        public Verification VerificationInfo { get; private set; }

        public CertificateVerifier(CertificateCore.PropertyMap certMap, Verification verifyInfo)
        {
            CertificateMap = certMap;
            VerificationInfo = verifyInfo;
        }

        public void Verify()
        {
        }
    }
}
