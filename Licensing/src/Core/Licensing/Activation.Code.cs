using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace Core.Licensing
{
    /// <summary>
    /// The activation of this install: the company name and product code stored in the config file
    /// (&lt;Product&gt;&lt;CompanyName/&gt;&lt;ProductCode/&gt;&lt;/Product&gt;), and what the code says.
    /// A product code is 16 characters (dashes and spaces are ignored) of the alphabet CODE_ALPHABET,
    /// 5 bits each, giving 10 bytes: major flavour, minor flavour, licences, expiry (2 bytes, days
    /// after 1 Jan 2010, 0 for none), flags (paid for, demo, second demo, minor version in the top 5
    /// bits, 31 for none), additional features, a 2-byte checksum of the first 7 bytes and a 1-byte
    /// check that ties the code to the company name; both are keyed by TCrypt's activation purpose.
    /// </summary>
    public partial class Activation
    {
        private const string CODE_ALPHABET = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        private const int CODE_LENGTH = 16;
        private const int NO_MINOR_VERSION = 31;
        private static readonly DateTime DATE_EPOCH = new DateTime(2010, 1, 1);

        private const string REGISTRY_APP_ID = "Licensing";
        private const string DEACTIVATED_PREFIX = "Deactivated ";

        public enum eProductStatus
        {
            PaidFor,
            NotPaidForNotExpiredYet,
            NotPaidForAndExpired
        }

        public string CompanyName { get; private set; }
        public string ActivationCode { get; private set; }
        public Core.eMajorFlavour MajorFlavour { get; set; }
        public Core.eMinorFlavour MinorFlavour { get; set; }
        public int Licences { get; set; }
        /// <summary>
        /// The expiry date; DateTime.MinValue when there is none.
        /// </summary>
        public DateTime Date { get; set; }
        public bool PaidFor { get; private set; }
        /// <summary>
        /// The product code itself is a demo code.
        /// </summary>
        public bool DemoByProductCode { get; private set; }
        public bool SecondDemo { get; private set; }
        /// <summary>
        /// -1 when the code carries no minor version.
        /// </summary>
        public int MinorVersion { get; private set; }
        public bool[] AdditionalFeatures { get; private set; }
        /// <summary>
        /// Set by the program when a demo has not been run for a long time.
        /// </summary>
        public bool LongTimeNoSee { get; set; }

        /// <summary>
        /// A demo: a demo code, or no code at all.
        /// </summary>
        public bool Demo
        {
            get { return DemoByProductCode || string.IsNullOrEmpty(ActivationCode); }
        }

        /// <summary>
        /// A demo that no company name was given for.
        /// </summary>
        public bool DemoAnonymous
        {
            get { return Demo && string.IsNullOrEmpty(CompanyName); }
        }

        public bool Expired
        {
            get { return Date != DateTime.MinValue && Date < DateTime.Now; }
        }

        public eProductStatus ProductStatus
        {
            get
            {
                if (PaidFor)
                    return eProductStatus.PaidFor;
                return Expired ? eProductStatus.NotPaidForAndExpired : eProductStatus.NotPaidForNotExpiredYet;
            }
        }

        public bool Sage200
        {
            get { return AdditionalFeatures[ActivationFeatures.SAGE200]; }
        }

        /// <summary>
        /// Reads the company name and product code stored in the config file and checks the code.
        /// Throws ActivationException: eMissingConfigFile, eInvalidConfigFile, eNoActivationKey, or
        /// the error of the code (see Activation(companyName, activationCode)).
        /// </summary>
        public Activation() : this(true)
        {
        }

        /// <summary>
        /// With readConfig false, an empty activation that only decodes codes (DecodeProductCode).
        /// </summary>
        public Activation(bool readConfig) : this(string.Empty)
        {
            if (readConfig)
            {
                string company;
                string code;
                ReadConfig(out company, out code);
                Apply(company, code);
            }
        }

        /// <summary>
        /// A demo for the company: no product code, one licence, no expiry date.
        /// </summary>
        public Activation(string companyName)
        {
            CompanyName = companyName ?? string.Empty;
            ActivationCode = string.Empty;
            Licences = 1;
            Date = DateTime.MinValue;
            MinorVersion = -1;
            AdditionalFeatures = new bool[ActivationFeatures.COUNT];
        }

        /// <summary>
        /// Checks the product code against the company name. Throws ActivationException:
        /// NoActivationInfoSupplied, CodeWrongLength or InvalidProductCode when the code cannot be
        /// read, was not issued by us or was deactivated, activationText when it was issued to
        /// another company name. An expired code is accepted; Expired says so.
        /// </summary>
        public Activation(string companyName, string activationCode) : this(companyName)
        {
            Apply(companyName, activationCode);
        }

        private void Apply(string companyName, string activationCode)
        {
            ActivationInfo info = DecodeProductCode(activationCode);
            if (!info.CheckSumOkay || IsDeactivated(activationCode))
            {
                throw new Exceptions.ActivationException("Invalid product code", Errors.InvalidProductCode);
            }
            if (CompanyCheck(companyName, Normalise(activationCode)) != FromCode(Normalise(activationCode))[9])
            {
                throw new Exceptions.ActivationException("The product code was not issued to " + companyName, Errors.activationText);
            }

            CompanyName = companyName;
            ActivationCode = activationCode;
            MajorFlavour = info.MajorFlavour;
            MinorFlavour = info.MinorFlavour;
            Licences = info.Licences;
            Date = info.Date;
            PaidFor = info.PaidFor;
            DemoByProductCode = info.Demo;
            SecondDemo = info.SecondDemo;
            MinorVersion = info.MinorVersion;
            AdditionalFeatures = info.Features.Flags;
        }

        /// <summary>
        /// Reads what a product code says. Throws ActivationException: NoActivationInfoSupplied
        /// for no code, CodeWrongLength, or InvalidProductCode for a character outside the code's
        /// alphabet. A code that reads but was not issued by us gives CheckSumOkay false.
        /// </summary>
        public ActivationInfo DecodeProductCode(string productCode)
        {
            if (string.IsNullOrEmpty(productCode))
            {
                throw new Exceptions.ActivationException("No product code supplied", Errors.NoActivationInfoSupplied);
            }
            string code = Normalise(productCode);
            if (code.Length != CODE_LENGTH)
            {
                throw new Exceptions.ActivationException("The product code must have " + CODE_LENGTH + " characters", Errors.CodeWrongLength);
            }
            if (code.Any(c => CODE_ALPHABET.IndexOf(c) < 0))
            {
                throw new Exceptions.ActivationException("The product code holds an invalid character", Errors.InvalidProductCode);
            }

            byte[] bytes = FromCode(code);
            ActivationInfo info = new ActivationInfo();
            info.MajorFlavour = (Core.eMajorFlavour)bytes[0];
            info.MinorFlavour = (Core.eMinorFlavour)bytes[1];
            info.Licences = bytes[2];
            int days = (bytes[3] << 8) | bytes[4];
            info.Date = days == 0 ? DateTime.MinValue : DATE_EPOCH.AddDays(days);
            info.PaidFor = (bytes[5] & 0x01) != 0;
            info.Demo = (bytes[5] & 0x02) != 0;
            info.SecondDemo = (bytes[5] & 0x04) != 0;
            int minorVersion = bytes[5] >> 3;
            info.MinorVersion = minorVersion == NO_MINOR_VERSION ? -1 : minorVersion;
            info.Features.Flags = new bool[ActivationFeatures.COUNT];
            for (int i = 0; i < ActivationFeatures.COUNT; i++)
            {
                info.Features.Flags[i] = (bytes[6] & (1 << i)) != 0;
            }
            byte[] checksum = Mac(ToHex(bytes, 7));
            info.CheckSumOkay = checksum[0] == bytes[7] && checksum[1] == bytes[8];
            return info;
        }

        /// <summary>
        /// Marks a product code as withdrawn on this machine (current user's registry); it is
        /// refused from then on.
        /// </summary>
        public static void Deactivate(string productCode)
        {
            if (!string.IsNullOrEmpty(productCode))
            {
                Core.Registry.WriteBool(REGISTRY_APP_ID, DEACTIVATED_PREFIX + Normalise(productCode), true, Core.Registry.eRegistryArea.CURRENT_USER);
            }
        }

        private static bool IsDeactivated(string productCode)
        {
            return Core.Registry.ReadBool(REGISTRY_APP_ID, DEACTIVATED_PREFIX + Normalise(productCode), Core.Registry.eRegistryArea.CURRENT_USER);
        }

        private static void ReadConfig(out string companyName, out string productCode)
        {
            string file = Core.CoreSettings.System.ConfigFile;
            if (!File.Exists(file))
            {
                throw new Exceptions.ActivationException("Cannot find the config file " + file, Errors.eMissingConfigFile);
            }
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.Load(file);
            }
            catch (XmlException e)
            {
                throw new Exceptions.ActivationException("Cannot read the config file " + file, Errors.eInvalidConfigFile, null, e);
            }
            // The last Product element holds the current code.
            XmlNodeList products = doc.GetElementsByTagName("Product");
            XmlNode product = products.Count > 0 ? products[products.Count - 1] : null;
            companyName = product?["CompanyName"]?.InnerText ?? string.Empty;
            productCode = product?["ProductCode"]?.InnerText ?? string.Empty;
            if (string.IsNullOrEmpty(productCode))
            {
                throw new Exceptions.ActivationException("No product code is stored", Errors.eNoActivationKey);
            }
        }

        private static string Normalise(string productCode)
        {
            return new string(productCode.Where(c => c != '-' && !char.IsWhiteSpace(c)).ToArray()).ToUpperInvariant();
        }

        private static byte[] FromCode(string code)
        {
            byte[] bytes = new byte[CODE_LENGTH * 5 / 8];
            int bit = 0;
            foreach (char c in code)
            {
                int value = CODE_ALPHABET.IndexOf(c);
                for (int b = 4; b >= 0; b--, bit++)
                {
                    if ((value & (1 << b)) != 0)
                        bytes[bit / 8] |= (byte)(0x80 >> (bit % 8));
                }
            }
            return bytes;
        }

        private static string ToHex(byte[] bytes, int count)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < count; i++)
            {
                sb.Append(bytes[i].ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// The last block of the text encrypted under the activation purpose (a CBC MAC).
        /// </summary>
        private static byte[] Mac(string text)
        {
            byte[] cipher = Convert.FromBase64String(Core.TCrypt.EncryptText(text, Core.TCrypt.ePurpose.ActivationCode));
            return cipher.Skip(cipher.Length - 8).ToArray();
        }

        private static byte CompanyCheck(string companyName, string code)
        {
            string company = (companyName ?? string.Empty).Trim().ToUpperInvariant();
            return Mac(company + "|" + ToHex(FromCode(code), 7))[0];
        }
    }
}
