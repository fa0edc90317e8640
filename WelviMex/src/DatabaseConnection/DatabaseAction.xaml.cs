using System.Windows;
using Garrora.ControlLibrary.Window;

namespace WelviMex.DatabaseConnection
{
    /// <summary>
    /// Asks what to do when the connection's database is not there: create it (Yes), run in
    /// restore mode (Restore) or stop (No, also when the window is closed).
    /// </summary>
    public partial class DatabaseAction : GarroraBaseWindow
    {
        public enum eResults
        {
            No,
            Yes,
            Restore
        }

        public eResults Result { get; set; } = eResults.No;

        public string Message
        {
            get { return tbMessage.Text; }
            set { tbMessage.Text = value; }
        }

        public DatabaseAction()
        {
            InitializeComponent();
        }

        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            Result = eResults.Yes;
            DialogResult = true;
        }

        private void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            Result = eResults.Restore;
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = eResults.No;
            DialogResult = false;
        }
    }
}
