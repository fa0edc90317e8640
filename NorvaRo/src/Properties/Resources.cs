using System.IO;

namespace NorvaRo.Properties
{
    /// <summary>
    /// The list types of the library item windows (serialised CertificateTypes): boards and
    /// circuits are the certificate library's own (Garrora.CertificateBuilder.Core
    /// src/Resources), observations are in
    /// src/Resources.
    /// </summary>
    public static class Resources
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

        public static byte[] DBBoardMap { get { return Read("DBBoardMap"); } }
        public static byte[] CircuitDetailsMap { get { return Read("CircuitDetailsMap"); } }
        public static byte[] ObservationTypesMap { get { return Read("ObservationTypesMap"); } }
    }
}
