using System.Windows;
using Garrora.ControlLibrary.Window;

namespace WelviMex.DatabaseConnection
{
    /// <summary>
    /// Asks for the SQL Server administrator password; with confirm the password is asked twice,
    /// as when a new one is being set.
    /// </summary>
    public partial class DatabasePassword : GarroraBaseWindow
    {
        private readonly bool confirm;

        public string saPassword { get; set; }

        public DatabasePassword(bool confirm)
        {
            this.confirm = confirm;
            InitializeComponent();
            if (!confirm)
            {
                lbConfirm.Visibility = Visibility.Collapsed;
                txtConfirm.Visibility = Visibility.Collapsed;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (confirm && txtPassword.Password != txtConfirm.Password)
            {
                MessageBox.Show("The passwords do not match", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            saPassword = txtPassword.Password;
            DialogResult = true;
        }
    }
}
