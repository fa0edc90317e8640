using System.Windows;
using System.Windows.Controls;

namespace WelviMex.Utilities.SplashScreen
{
    /// <summary>
    /// Shown when the only known database connection timed out: try it again or stop.
    /// </summary>
    public partial class TimeoutAdvice : Page
    {
        private readonly CertificatetionSoftwareLoader Loader;

        public TimeoutAdvice(CertificatetionSoftwareLoader Loader)
        {
            this.Loader = Loader;
            InitializeComponent();
        }

        private void btnRetry_Click(object sender, RoutedEventArgs e)
        {
            Loader.frmSplash.SetLoading(true);
            Loader.DoPreConnectionFnctions();
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Loader.ThrowAbort("Database timeout");
        }
    }
}
