using System.IO;

namespace WelviMex.Properties
{
    /// <summary>
    /// The program's embedded files. DBBoard_Template is the distribution board certificate
    /// template (JSON: the DistributionBoard and CircuitDetails_Type list types) that the board
    /// designer, the board library and the board conversions build their rows from.
    /// </summary>
    internal static class Resources
    {
        private static byte[] Read(string name)
        {
            using (Stream s = typeof(Resources).Assembly.GetManifestResourceStream("WelviMex.Resources." + name))
            using (MemoryStream ms = new MemoryStream())
            {
                s.CopyTo(ms);
                return ms.ToArray();
            }
        }

        internal static byte[] DBBoard_Template { get { return Read("DBBoard_Template.json"); } }
    }
}
