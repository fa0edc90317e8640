using Core.Licensing;
using Garrora;
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.Data;
using Garrora.Utilities;
using NorvaRo.Helpers;
using System;
using System.IO;
using System.Windows.Forms;

namespace ElectricalDesigner
{
    public static class Program
    {
        /// <summary>
        /// Name of a new board; {0} is the number of boards in the drawing.
        /// </summary>
        public const string DEFAULT_BORAD_NAME = "DB{0}";

        /// <summary>
        /// Hosts may pass the mode as a number (AppShell.Invoke): WelviMex's DB Designer menu opens 2,
        /// the library.
        /// </summary>
        public enum eOpenMode
        {
            Certificate,
            ConstructFromCert,
            Library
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
        /// Started on its own, the designer works on a new library project, once it has connected
        /// as the certificate program does before it opens the designer (its hosts set
        /// ConnectionSet).
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            TfrmMain.PreLoad();
            OpenModeMetaData openMode = new OpenModeMetaData() { OpenMode = eOpenMode.Library };
            openMode.ConnectionSet = SetConnection();
            if (openMode.ConnectionSet)
            {
                Application.Run(new TfrmMain(openMode));
                Init.Exit();
            }
        }

        /// <summary>
        /// The first v4 connection of config.xml, the database checked (a missing one is made on the
        /// user's word, with the connection's login), and Init.Initalize with the activation of
        /// config.xml; with no activation key, the certificate program's own: 5 licences of
        /// CertMatePlus in the edition AppFlavourHelper.MinorFlavourFromHashFile returns (the
        /// certificate program's). A problem is shown and gives false.
        /// </summary>
        private static bool SetConnection()
        {
            try
            {
                Activation activation;
                try
                {
                    activation = new Activation();
                }
                catch (global::Core.Licensing.Exceptions.ActivationException e) when (e.Error == Activation.Errors.eNoActivationKey)
                {
                    activation = new Activation(string.Empty)
                    {
                        MajorFlavour = global::Core.eMajorFlavour.CertMatePlus,
                        Licences = 5,
                        MinorFlavour = AppFlavourHelper.MinorFlavourFromHashFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "flavour.hash")).MinorFlavour
                    };
                }

                string connection = TDbConfig.KnownConnectionSpecs(true)[0];
                TContext.Current.DbConfig.CurrentConnectionSpec = connection;
                global::Core.Db.Errors status = Db.Exsists(connection);
                if (status == global::Core.Db.Errors.DatabaseDoesNotExsist && MessageBox.Show(string.Format("Cannot find the database of [{0}]. Create it?", connection),
                    "Garrora Board Designer", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    status = Db.CreateDb(eDatabaseTypeRequired.StandardApplication, activation.MajorFlavour, activation.MinorFlavour, connection,
                        TContext.Current.DbConfig.User, TContext.Current.DbConfig.Password, false, true, false, false, null);
                }
                if (status != global::Core.Db.Errors.NoErrors)
                {
                    MessageBox.Show(string.Format("Cannot connect to the database [{0}]: {1}\n\n{2}", connection, status, Db.ErrorMessage), "Garrora Board Designer");
                    return false;
                }

                TBase.SetUserInfo(new TUserInfo());
                TVersionInfo version = new TVersionInfo();
                return Init.Initalize(activation, activation.MajorFlavour, activation.MinorFlavour, eDatabaseTypeRequired.StandardApplication, version.Detailed(), version.Bits, null, null);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Garrora Board Designer");
                return false;
            }
        }
    }
}
