/*
 * Gathers the installation's details into one text off the UI thread. The constructor starts Load
 * on a pool thread, which appends version, activation, database and machine lines to a single
 * builder. The result is published through ReegistryInfo, whose setter raises PropertyChanged, and
 * then OnAboutLoaded reports whether every step finished; both are raised on that pool thread.
 */
using Garrora;
using System;
using System.ComponentModel;
using System.Text;
using System.Threading.Tasks;

namespace WelviMex.Controls_and_Objects.Models
{
    /// <summary>
    /// The about screen: the installation's details (version, licence holder, product code,
    /// licences, database and machine) as one text the user can copy. The details are gathered
    /// off the UI thread; OnAboutLoaded tells whether that went through.
    /// </summary>
    public class AboutScreenModel : INotifyPropertyChanged
    {
        public delegate void OnAboutLoadedHandler(bool complete);
        public event OnAboutLoadedHandler OnAboutLoaded;

        public event PropertyChangedEventHandler PropertyChanged;

        private string _ReegistryInfo = "";

        public string ReegistryInfo
        {
            get { return _ReegistryInfo; }
            private set { _ReegistryInfo = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ReegistryInfo))); }
        }

        public AboutScreenModel()
        {
            // The constructor returns before any detail has been read.
            Task.Run(() => Load());
        }

        private void Load()
        {
            // Stays false unless every line up to the operating system one was appended without
            // throwing.
            bool complete = false;
            StringBuilder info = new StringBuilder();
            try
            {
                TContext.TContextInfo context = TContext.Current;
                info.AppendLine("Version: " + context.ApplicationVersion);
                if (context.ActivationInfo != null)
                {
                    info.AppendLine("Registered to: " + context.ActivationInfo.CompanyName);
                    info.AppendLine("Product code: " + context.ActivationInfo.ActivationCode);
                    info.AppendLine("Licences: " + context.ActivationInfo.Licences);
                }
                if (context.DbConfig != null)
                {
                    info.AppendLine("Database: " + context.DbConfig.DatabaseType);
                    // An Access database is shown by its file; any other type shows the server, an
                    // optional "\instance" and the database name.
                    if (context.DbConfig.DatabaseType == Core.eDatabaseType.Access)
                        info.AppendLine("File: " + context.DbConfig.FileLoc);
                    else
                        info.AppendLine("Server: " + context.DbConfig.Server + (string.IsNullOrEmpty(context.DbConfig.Instance) ? "" : "\\" + context.DbConfig.Instance) + ", " + context.DbConfig.DbName);
                }
                info.AppendLine("Machine: " + Environment.MachineName);
                info.AppendLine("Operating system: " + Environment.OSVersion);
                complete = true;
            }
            catch (Exception ex)
            {
                // Lines appended before the failure are kept, so the text shows how far gathering
                // got, followed by the error.
                info.AppendLine(ex.Message);
            }
            // Set before the event, so OnAboutLoaded handlers already read the final text.
            ReegistryInfo = info.ToString();
            OnAboutLoaded?.Invoke(complete);
        }
    }
}
