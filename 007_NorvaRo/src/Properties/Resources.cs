using System.IO;

namespace NorvaRo.Properties
{
    /// <summary>
    /// The list types of the library item windows (serialised CertificateTypes): boards and
    /// circuits are the certificate library's own (003 src/Resources), observations are in
    /// src/Resources.
    /// </summary>
    internal static class Resources
    {
        private static byte[] Read(string name)
        {
            using (Stream s = typeof(Resources).Assembly.GetManifestResourceStream("NorvaRo.Resources." + name + ".xml"))
            using (MemoryStream ms = new MemoryStream())
            {
                s.CopyTo(ms);
                return ms.ToArray();
            }
        }

        internal static byte[] DBBoardMap { get { return Read("DBBoardMap"); } }
        internal static byte[] CircuitDetailsMap { get { return Read("CircuitDetailsMap"); } }
        internal static byte[] ObservationTypesMap { get { return Read("ObservationTypesMap"); } }
    }
}
