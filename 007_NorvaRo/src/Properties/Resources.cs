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
        private static string Read(string name)
        {
            using (Stream s = typeof(Resources).Assembly.GetManifestResourceStream("NorvaRo.Resources." + name + ".xml"))
            using (StreamReader r = new StreamReader(s))
            {
                return r.ReadToEnd();
            }
        }

        internal static string DBBoardMap { get { return Read("DBBoardMap"); } }
        internal static string CircuitDetailsMap { get { return Read("CircuitDetailsMap"); } }
        internal static string ObservationTypesMap { get { return Read("ObservationTypesMap"); } }
    }
}
