/*
 * Reads the XML list types embedded in the assembly as byte arrays; each property opens its
 * resource again on every access, so each read returns a new array.
 */
using System.IO;

namespace Garrora.CertificateBuilder.Core.Properties
{
    /// <summary>
    /// The list types shipped with the library (src/Resources/*.xml, serialised CertificateTypes),
    /// read from the assembly.
    /// </summary>
    internal static class Resources
    {
        private static byte[] Read(string name)
        {
            // The resource name is the fixed prefix plus the name plus ".xml", e.g.
            // "DistributionBoard" gives
            // Garrora.CertificateBuilder.Core.Resources.DistributionBoard.xml; a name with no such
            // resource gives a null stream, and CopyTo then throws.
            using (Stream s = typeof(Resources).Assembly.GetManifestResourceStream("Garrora.CertificateBuilder.Core.Resources." + name + ".xml"))
            using (MemoryStream ms = new MemoryStream())
            {
                s.CopyTo(ms);
                return ms.ToArray();
            }
        }

        internal static byte[] PATTable_Type { get { return Read("PATTable_Type"); } }
        internal static byte[] CircuitDetails_Type { get { return Read("CircuitDetails_Type"); } }
        internal static byte[] DistributionBoard { get { return Read("DistributionBoard"); } }
    }
}
