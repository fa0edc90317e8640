using System;

namespace WelviMex.Importing_and_Converting.Conversion.Signatures
{
    /// <summary>
    /// Stand-in for the old program's signature cipher. The old Signatures table keeps each image
    /// enciphered under a key that is withheld from these sources, and no file holds the cipher, so
    /// an old signature can't be read here: each call says so. The certificate conversions that
    /// meet a signature (CertificateSignatures.convertToGarroraSignature) then carry on without it.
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
