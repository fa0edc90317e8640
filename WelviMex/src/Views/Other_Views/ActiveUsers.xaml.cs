/*
 * Shows the model's list of active licences in a grid, with a context menu that sends a shutdown
 * message to the session of the selected licence. The menu is suppressed unless the grid's
 * selected item is a TLicence. The menu item asks for Yes/No confirmation before queueing the
 * message, and the OK button just closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using Garrora.Data;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.WindowsUI;
using WelviMex.Controls_and_Objects.Models;
using System.Windows.Threading;

namespace WelviMex.Views.Other_Views
{
    /// <summary>
    /// Interaction logic for ActiveUsers.xaml
    /// </summary>
    public partial class ActiveUsers
    {
        #region Initialisation

        public ActiveUsersModel Model { get; set; }
        
        public ActiveUsers()
        {

            Model = new ActiveUsersModel();
            DataContext = Model;
            InitializeComponent();
        }

        #endregion Initialisation

        private void TableView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (sender is TableView)
            {
                // Marking the event handled stops the menu from opening when nothing, or something
                // other than a licence, is selected; this check applies only when the sender is
                // the TableView.
                if (!(gc_ActiveUsers.SelectedItem is TLicence))
                    e.Handled = true;
            }
        }

        private void MenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The as-cast gives null for a non-licence selection, and in that case the click does
            // nothing.
            var licence = gc_ActiveUsers.SelectedItem as TLicence;
            if (licence != null)
                if (licence != null)
                {
                    // The prompt names the user, the machine and the login date, so the right
                    // session can be confirmed before anything is sent.
                    var result = WinUIMessageBox.Show(
                        $"Shutdown application for user {licence.CurrentUser} on PC {licence.Machine}, with a login date of {licence.DateAdded.ToString()}?",
                        "Shutdown application", MessageBoxButton.YesNo,
                        MessageBoxImage.Question);

                    if (result == MessageBoxResult.Yes)
                    {
                        var SessionId = licence.SessionID;
                        // On Yes, a shutdown message is queued for that licence's session
                        // alone; constructing the TMessageQueue writes it.
                        var cm = new Garrora.Data.TMessageQueue(Garrora.eInternalMessageType.ShutdownImmediately, SessionId, string.Empty);
                    }
                }
        }

        private void btnOkay_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Closes without changing anything in the grid or the model.
            this.Close();
        }
    }
}
