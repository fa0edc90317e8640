using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Garrora;
using Garrora.CertificateBuilder.Core.Application;
using NorvaRo.Helpers;

namespace WelviMex.Controls_and_Objects.Models
{
    /// <summary>
    /// What the whole program shares while it runs (App.ApplicationContainer): the mode it runs
    /// in, its flavour, the main window's tabs and the services the windows call.
    /// </summary>
    public partial class ApplicationModel
    {
        public delegate MainWindow getMainWindowRefHandler();
        public delegate TabItem requestTabFromAMinWindowHandler(string tabName);
        public delegate void setMainWidowTabHandler(TabItem tab);
        public delegate MainWindow.CreatePackage openOrCreateMainTabHander(Type pageType, TabItem container);

        public enum eMessageType
        {
            None,
            Information,
            Warning,
            Error,
            Fatal,
            Skynet,
            NotEnoughTabletLicences,
            LicenceAdded,
            TabletCodeEvent,
            RefreshLicences
        }

        /// <summary>
        /// Office, or Device for a field run (set from the running mode in App.Main, or on the
        /// running mode page).
        /// </summary>
        public ApplicationCommon.eApplicationMode ApplicationMode { get; set; }

        public Core.eMinorFlavour ApplicationMinorFlavour { get; set; }

        /// <summary>
        /// The running mode given on the command line or by execm.hash.
        /// </summary>
        public eApplicationRunningMode ArgsRunMode { get; set; }

        /// <summary>
        /// Cloud numbering once it has been turned on for this database, else numbers from the
        /// local pool.
        /// </summary>
        public ApplicationCommon.eNumberMode GetAppliationNumberMode
        {
            get
            {
                return Settings.Certification.ELLATRA.CloudNumberingSetupFromFeature ? ApplicationCommon.eNumberMode.Cloud : ApplicationCommon.eNumberMode.InApp;
            }
        }

        #region Main window
        public getMainWindowRefHandler MainWindowRefGetter { get; set; }
        public requestTabFromAMinWindowHandler RequestMainWindowTab { get; set; }
        public setMainWidowTabHandler SetMainWidowTab { get; set; }
        public openOrCreateMainTabHander OpenOrCreate { get; set; }

        public void ChangeMainWindowTab(TabItem tab)
        {
            if (SetMainWidowTab != null)
                SetMainWidowTab(tab);
        }
        #endregion

        /// <summary>
        /// The sync server sends a JSON value: a string comes quoted and escaped, and is
        /// returned as its plain text; anything else is returned trimmed.
        /// </summary>
        public static string CleanSkynetResponse(string response)
        {
            if (response == null)
                return null;
            string trimmed = response.Trim();
            if (trimmed.Length >= 2 && trimmed.StartsWith("\"") && trimmed.EndsWith("\""))
                return Newtonsoft.Json.JsonConvert.DeserializeObject<string>(trimmed);
            return trimmed;
        }

        public bool HasPriv(TConst.ePriv priv)
        {
            return TContext.Current.UserInfo != null && TContext.Current.UserInfo.User != null && TContext.Current.UserInfo.User.HasPrivilege(priv);
        }

        /// <summary>
        /// Tells the user that the privilege is missing; the link explains privileges.
        /// </summary>
        public void PrivilegeBox(TConst.ePriv priv, string uHelpUrl)
        {
            var result = DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show(String.Format("You do not have the privilege '{0}'.\n\nAsk your administrator to grant it. Would you like to read more about privileges?", priv), "Privileges", MessageBoxButton.YesNo, MessageBoxImage.Information);
            if (result == MessageBoxResult.Yes)
                LoadURLInSupportPage(uHelpUrl);
        }

        /// <summary>
        /// Ends the program at once, logging out first.
        /// </summary>
        public void ExitApp()
        {
            try
            {
                App.Loader.Logout();
                Init.Exit();
            }
            catch
            {
            }
            Process.GetCurrentProcess().Kill();
        }
    }
}
