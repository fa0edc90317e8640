/*
 * Hosts an embedded web browser for support pages, driven by buttons and an address box that
 * navigates on Enter. Fixed destinations and typed addresses go through the URL setter, which
 * validates the address, navigates and mirrors it into the box, while back, forward and refresh
 * act on the browser directly. A typed address starting with the shell scheme is intercepted to
 * put a shell window behind an access code checked by the server.
 */
using Garrora.CertificateBuilder.Core.Network;
using WelviMex.Views.Shell;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelviMex.Views.Support
{
    /// <summary>
    /// Interaction logic for SupportPage.xaml
    /// </summary>
    public partial class SupportPage : UserControl
    {
        /// <summary>
        /// Last address set through the property; the getter reports it only while the browser has
        /// no source yet.
        /// </summary>
        private string _URL = "https://redirect.vendor.example/31/";

        public string URL
        {
            get
            {
                if (WebBrowser.Source != null && !string.IsNullOrEmpty(WebBrowser.Source.ToString()))
                {
                    return WebBrowser.Source.ToString();
                }
                else
                {
                    return _URL;
                }
            }
            set
            {
                try
                {
                    // An address that is not well formed is ignored, so the field, the browser and
                    // the box keep their previous state.
                    if (Uri.IsWellFormedUriString(value, UriKind.RelativeOrAbsolute))
                    {
                        _URL = value;
                        this.WebBrowser.Navigate(value);
                        tbURL.Text = _URL;
                    }
                }
                catch (UriFormatException)
                {
                    // If navigation throws a URI format error, the page falls back to the vendor
                    // home page.
                    _URL = "https://www.vendor.example";
                    this.WebBrowser.Navigate(_URL);
                    tbURL.Text = _URL;
                }
            }
        }

        public SupportPage()
        {
            InitializeComponent();
            this.DataContext = this;

            // Assigning the property rather than the field makes the browser navigate and fills
            // the address box.
            URL = GetSupportURL();

            HideScriptErrors(this.WebBrowser, true);


            // The shop button appears only in Office mode.
            bool isClientBuild = ( App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Office );

            btnBuy.Visibility = isClientBuild ? Visibility.Visible : Visibility.Collapsed;

            this.tbURL.KeyUp += TbURL_KeyUp;

        }

        private void TbURL_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                NavigateToURL(tbURL.Text);
            }
        }


        public void HideScriptErrors(WebBrowser wb, bool hide)
        {
            // Reads the WPF control's private COM browser field by reflection and sets its Silent
            // property so script errors raise no dialogs; if the field does not exist, the call
            // does nothing.
            var fiComWebBrowser = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
            if (fiComWebBrowser == null)
                return;
            var objComWebBrowser = fiComWebBrowser.GetValue(wb);
            if (objComWebBrowser == null)
            {
                // A null COM object means the browser is not ready yet, so the call is repeated
                // from the Loaded event.
                wb.Loaded += (o, s) => HideScriptErrors(wb, hide); //In case we are to early
                return;
            }
            objComWebBrowser.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, objComWebBrowser, new object[] { hide });
        }

        public void NavigateToURL(string url)
        {
            // Case-insensitive prefix check; the address reaches the browser only when it does not
            // match.
            if (url.ToLower().StartsWith("garrora://shell"))
            {
                ShellAccess sa = new ShellAccess();
                if (sa.ShowDialog() == true)
                {
                    // The shell window opens only when the dialog is confirmed and the entered
                    // code passes the server check.
                    if (RestHelper.GetInstance(false).CheckShellAccess(sa.tbAccessCode.Password))
                    {
                        ShellWindow shell = new ShellWindow();
                        shell.Show();
                    }
                    else
                        MessageBox.Show("Access code not accepted, please contact Garrora Support for shell access");
                }
            }
            else
            {
                URL = url;
            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            if (this.WebBrowser.CanGoBack)
            {
                this.WebBrowser.GoBack();
            }
        }

        private void btnForawrd_Click(object sender, RoutedEventArgs e)
        {
            if (this.WebBrowser.CanGoForward)
            {
                this.WebBrowser.GoForward();
            }
        }

        private string GetSupportURL()
        {
            return "https://redirect.vendor.example/31/#ProductUpdates";
        }

        private void btnSupport_Click(object sender, RoutedEventArgs e)
        {
            URL = GetSupportURL();
        }

        private void btnBuy_Click(object sender, RoutedEventArgs e)
        {
            URL = @"https://shop.certbody.example/certificates/e-certs";
        }

        private void btnNews_Click(object sender, RoutedEventArgs e)
        {
            URL = @"https://blog.vendor.example/";
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            this.WebBrowser.Refresh();
        }
    }
}
