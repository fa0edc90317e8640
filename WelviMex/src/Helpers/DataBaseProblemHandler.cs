using static Garrora.DatabaseRetry;
using WelviMex.Views;
using WelviMex.Views.Other_Views;
using System.Windows;
using System.Windows.Threading;

namespace WelviMex.Helpers
{
    /// <summary>
    /// Responsible for hanlding when the database is unavailable (due to network outage)
    /// </summary>
    public static class DatabaseProblemHandler
    {
        /// <summary>
        /// Shows the connection problem window should the database connection encounter a problem and returns the chosen action
        /// </summary>
        /// <param name="showSelectConnectionBtn"></param>
        /// <param name="showExitBtn"></param>
        /// <param name="showIgnoreBtn"></param>
        public static eDatabaseRetryOptions HandleDatabaseProblem(bool showSelectConnectionBtn, bool showExitBtn, bool showIgnoreBtn)
        {
            // Ensure it's all on the UI thread
            return Application.Current.Dispatcher.Invoke(() =>
            {
                // Get a ref to the datbase window
                WelviMex.Views.Other_Views.DataConnectionProblem window =
                    new WelviMex.Views.Other_Views.DataConnectionProblem();
                // Make it's on top of all the other windows
                window.Topmost = true;
                // Set the buttons that need to be visible
                window.showSelectConnectionBtn = showSelectConnectionBtn;
                // Flags are set before ShowDialog, which blocks until the window closes. Because
                // Invoke is synchronous, a worker thread calling this waits for the user's choice.
                window.showExitBtn = showExitBtn;
                // The returned option is whatever WindowResult holds when the dialog closes.
                window.showIgnoreBtn = showIgnoreBtn;
                // Make it a modal window
                window.ShowDialog();
                // Return the action from the window
                return window.WindowResult;
            });
        }
    }
}
