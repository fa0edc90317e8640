/*
 * Turns a small fixed set of CSV-import certificate type keys into deserialised CertificateType
 * definitions and into display names. CertificateTypeNames and both switches share the same keys,
 * so adding a type means updating all three together.
 */
using Garrora.CertificateBuilder.Core.CertificateCore;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using CoreResources = Garrora.CertificateBuilder.Core.Properties.Resources;

namespace Garrora.CertificateBuilder.Shared.Network
{
    public class CsvImportCertificateTypeHelper
    {
        public static List<string> CertificateTypeNames = new List<string>()
        {
            "PATTable_Type",
            "CircuitDetails_Type",
            "DistributionBoard"
        };

        public static CertificateType GetCertificateType(string certificateType)
        {
            // The serializer is built on every call, including for unknown keys that end up
            // returning null.
            var serialiser = new XmlSerializer(typeof(CertificateType));
            switch (certificateType)
            {
                case "PATTable_Type":
                    // Each case wraps the embedded resource bytes in a MemoryStream, and the using
                    // block disposes it once Deserialize returns.
                    using (var stream = new MemoryStream(CoreResources.PATTable_Type))
                    {
                        return (CertificateType)serialiser.Deserialize(stream);
                    }
                case "CircuitDetails_Type":
                    using (var stream = new MemoryStream(CoreResources.CircuitDetails_Type))
                    {
                        return (CertificateType)serialiser.Deserialize(stream);
                    }
                case "DistributionBoard":
                    using (var stream = new MemoryStream(CoreResources.DistributionBoard))
                    {
                        return (CertificateType)serialiser.Deserialize(stream);
                    }
            }

            // Null or unrecognised keys match no case and fall through to null, so callers must
            // check the result.
            return null;
        }

        public static string GetCertificateTypeFriendlyName(string certificateType)
        {
            if (string.IsNullOrWhiteSpace(certificateType))
            {
                return "";
            }

            switch (certificateType)
            {
                case "PATTable_Type":
                    return "PAT Results";
                case "CircuitDetails_Type":
                    return "Circuit Details";
                case "DistributionBoard":
                    return "Distribution Board";
            }

            // Unrecognised keys come back unchanged, so "Foo" displays as "Foo".
            return certificateType;
        }
    }
}
