/*
 * Unit tests for core code that needs no database: reversible and one-way text encryption,
 * usage-keyed AES packing and its error codes, licence price totals per flavour, and the refusal
 * of product codes that fail their checks. Each failure case asserts the error code carried by the
 * thrown exception, not only the exception's type.
 */
using Core;
using Core.Exceptions;
using Core.Licensing;
using Xunit;

namespace Core.Tests
{
    public class CryptTests
    {
        [Fact]
        public void TCrypt_RoundTripsAndOneWayCannotBeDecrypted()
        {
            string secret = "p4ssw0rd £";
            string encrypted = TCrypt.EncryptText(secret, TCrypt.ePurpose.UserPassword);
            Assert.NotEqual(secret, encrypted);
            Assert.Equal(secret, TCrypt.DecryptText(encrypted, TCrypt.ePurpose.UserPassword));

            // The third argument asks for one-way encryption, whose result carries HashTag,
            // repeats for the same input and can't be decrypted.
            string hash = TCrypt.EncryptText(secret, TCrypt.ePurpose.UserPassword, true);
            Assert.StartsWith(TCrypt.HashTag, hash);
            Assert.Equal(hash, TCrypt.EncryptText(secret, TCrypt.ePurpose.UserPassword, true));
            Assert.Throws<CantDecryptOneWayEncryption>(() => TCrypt.DecryptText(hash, TCrypt.ePurpose.UserPassword));
        }

        [Fact]
        public void GarroraAES_RoundTripsAndRefusesBadInput()
        {
            string packed = GarroraAES.PackAESData("MSGraph", "token-123");
            Assert.Equal("token-123", GarroraAES.UnpackAESData("MSGraph", packed));

            Assert.Equal(eGarroraAESError.MissingUsage,
                Assert.Throws<GarroraAESException>(() => GarroraAES.PackAESData("", "x")).AESError);
            Assert.Equal(eGarroraAESError.InvalidBase64,
                Assert.Throws<GarroraAESException>(() => GarroraAES.UnpackAESData("MSGraph", "not base64!")).AESError);
        }
    }

    public class SettingsTests
    {
        [Fact]
        public void PriceList_TotalsByFlavour()
        {
            // Garrora service: the secondary price covers the first two licences.
            Assert.Equal(45m, GarroraCustomerPriceList.CalculateTotal(10m, 25m, eMajorFlavour.Garrora4, eMinorFlavour.GarroraService, 4));
            // For four licences above, 25 + 2 × 10 = 45; one licence still costs the whole 25.
            Assert.Equal(25m, GarroraCustomerPriceList.CalculateTotal(10m, 25m, eMajorFlavour.Garrora4, eMinorFlavour.GarroraService, 1));
            // Tablet certification: the first licence is free.
            Assert.Equal(20m, GarroraCustomerPriceList.CalculateTotal(10m, 25m, eMajorFlavour.Tablet, eMinorFlavour.Certification_ELLATRA, 3));
            // With three licences the tablet case costs 2 × 10 = 20, while the sales flavour
            // charges all three, 3 × 10 = 30.
            Assert.Equal(30m, GarroraCustomerPriceList.CalculateTotal(10m, 25m, eMajorFlavour.Remote2016, eMinorFlavour.Sales, 3));
        }
    }

    public class ActivationTests
    {
        [Fact]
        public void ProductCode_NotIssuedIsRefusedWithItsError()
        {
            Assert.Equal(Activation.Errors.InvalidProductCode,
                Assert.Throws<Core.Licensing.Exceptions.ActivationException>(() => new Activation("Sample Company", "ABCD-EFGH-JKLM-NPQR")).Error);
            Assert.Equal(Activation.Errors.CodeWrongLength,
                Assert.Throws<Core.Licensing.Exceptions.ActivationException>(() => new Activation(false).DecodeProductCode("12345")).Error);
            Assert.Equal(Activation.Errors.InvalidProductCode,
                Assert.Throws<Core.Licensing.Exceptions.ActivationException>(() => new Activation(false).DecodeProductCode("ABCD-EFGH-JKLM-NPQ0")).Error);
            // Decoding alone doesn't throw for this code; it only reports that the checksum fails,
            // while constructing an activation with it is refused.
            Assert.False(new Activation(false).DecodeProductCode("ABCD-EFGH-JKLM-NPQR").CheckSumOkay);
        }
    }
}
