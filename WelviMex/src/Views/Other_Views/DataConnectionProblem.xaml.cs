/*
 * Modal dialog that offers choices after a database connection problem. Each button stores its
 * eDatabaseRetryOptions value in WindowResult and sets DialogResult to true, which closes the
 * window. Callers show it with DoShowDialog and then read WindowResult.
 */
using System.Windows;
using static Garrora.DatabaseRetry;
using Garrora.Data;

namespace WelviMex.Views.Other_Views
{
    /// <summary>
    /// Interaction logic for DataConnectionProblem.xaml
    /// </summary>
    public partial class DataConnectionProblem
    {
        public eDatabaseRetryOptions WindowResult { get; private set; }
        /// <summary>
        /// Of these three flags, only showExitBtn is read here, in Window_Loaded, so it must be set
        /// before the dialog is shown.
        /// </summary>
        public bool showSelectConnectionBtn { get; set; } = false;
        public bool showExitBtn { get; set; } = false;
        public bool showIgnoreBtn { get; set; } = false;

        public DataConnectionProblem()
        {
            InitializeComponent();
        }

        public bool DoShowDialog()
        {
            // ShowDialog returns a nullable bool, and true comes only from a button. Closing the
            // window any other way returns false and leaves WindowResult at the enum's default.
            if (ShowDialog() == true)
                return true;
            return false;
        }

        void btnIgnore_Click(object sender, RoutedEventArgs e)
        {
            WindowResult = eDatabaseRetryOptions.Ignore;
            DialogResult = true;
        }

        void btnRetry_Click(object sender, RoutedEventArgs e)
        {
            WindowResult = eDatabaseRetryOptions.Retry;
            DialogResult = true;
        }

        void btnSelectConnection_Click(object sender, RoutedEventArgs e)
        {
            WindowResult = eDatabaseRetryOptions.ChangeConnection;
            DialogResult = true;
        }


        void btnExit_Click(object sender, RoutedEventArgs e)
        {
            WindowResult = eDatabaseRetryOptions.Exit;
            DialogResult = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Hidden rather than Collapsed, so the Exit button keeps its layout space when it is
            // not shown.
            btnExit.Visibility = this.showExitBtn ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
