using System.Windows.Controls;
using Garrora.ControlLibrary.Panels;

namespace WelviMex.Controls_and_Objects.Models
{
    public partial class ApplicationModel
    {
        /// <summary>
        /// The main window's timed and idle tasks (postman, sync, licence check, notifications,
        /// backup).
        /// </summary>
        public Garrora.DistributionCenter TaskDispatcher { get; } = new Garrora.DistributionCenter();

        public SlidePanel NotificationsPanel { get; set; }

        public int LastSeenReminderCount { get; set; }

        /// <summary>
        /// Opens the support tab of the main window at the address.
        /// </summary>
        public void LoadURLInSupportPage(string url)
        {
            TabItem tab = RequestMainWindowTab != null ? RequestMainWindowTab("tabSupport") : null;
            if (tab == null || OpenOrCreate == null)
                return;
            var package = OpenOrCreate(typeof(Views.Support.SupportPage), tab);
            ChangeMainWindowTab(tab);
            var page = package?.Control as Views.Support.SupportPage;
            if (page != null)
                page.NavigateToURL(url);
        }

        /// <summary>
        /// Shows a message in the main window's status bar; sync messages go to the sync part.
        /// </summary>
        public void PostStatusBarUpdate(string message, eMessageType type)
        {
            MainWindow main = MainWindowRefGetter != null ? MainWindowRefGetter() : null;
            if (main == null)
                return;
            if (type == eMessageType.Skynet)
                main.UpdateSkynetStatusBar(message);
            else
                main.UpdateScreenStatusBar(message);
        }
    }
}
