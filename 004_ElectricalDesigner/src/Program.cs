using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.CertificateCore;
using System;
using System.Windows.Forms;

namespace ElectricalDesigner
{
    public static class Program
    {
        /// <summary>
        /// Name of a new board; {0} is the number of boards in the drawing.
        /// </summary>
        public const string DEFAULT_BORAD_NAME = "DB{0}";

        public enum eOpenMode
        {
            Library,
            Certificate,
            ConstructFromCert
        }

        /// <summary>
        /// What the designer was opened on: a library item or certificate (OpeningID), or the
        /// property map of a certificate being built (CertificateMap, OriginalCertificate).
        /// </summary>
        public class OpenModeMetaData
        {
            public eOpenMode OpenMode { get; set; }
            public int OpeningID { get; set; }
            public bool ConnectionSet { get; set; }
            public Certificate OriginalCertificate { get; set; }
            public PropertyMap CertificateMap { get; set; }
        }

        /// <summary>
        /// Started on its own, the designer works on a new library project.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            TfrmMain.PreLoad();
            Application.Run(new TfrmMain(new OpenModeMetaData() { OpenMode = eOpenMode.Library }));
        }
    }
}
