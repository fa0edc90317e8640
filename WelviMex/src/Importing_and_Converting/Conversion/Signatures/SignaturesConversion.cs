using System;

namespace WelviMex.Importing_and_Converting.Conversion.Signatures
{
    /// <summary>
    /// The old program's signature cipher. It refuses (NotSupportedException): the old Signatures
    /// table keeps each image enciphered under a key that is withheld from these sources, and no
    /// file holds the cipher. The certificate conversions that meet a signature
    /// (CertificateSignatures.convertToGarroraSignature) then carry on without it.
    /// </summary>
    public static class SignaturesConversion
    {
        private const string Withheld = "Signatures of the old program can't be converted: their key is not part of this program";

        public static string ASCIIEncrypt(string data, string key)
        {
            throw new NotSupportedException(Withheld);
        }

        public static byte[] ToGarroraSignatureData(string imageData)
        {
            throw new NotSupportedException(Withheld);
        }
    }
}
