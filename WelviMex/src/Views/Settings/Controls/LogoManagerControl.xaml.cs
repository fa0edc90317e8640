/*
 * Shows a logo image in a settings panel and hands the load and remove buttons to a LogoManager.
 * The constructor registers SetImage with the manager so the manager can push the current image,
 * or null, back into the control. SetImage picks a stretch mode from the image size and shows the
 * remove button only while an image is set. The panel title also comes from the manager.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using WelviMex.Controls_and_Objects.Services;

namespace WelviMex.Views.Settings.Controls
{
    /// <summary>
    /// Interaction logic for LogoManagerControl.xaml
    /// </summary>
    public partial class LogoManagerControl : UserControl
    {
        LogoManager Manager;

        /// <summary>
        /// Creates an instance of the LogoManagerControl with a specified LogoManager
        /// </summary>
        /// <param name="manager">A LogoManager for managing a Logo</param>
        public LogoManagerControl(LogoManager manager)
        {
            InitializeComponent();
            Manager = manager;
            // This must follow InitializeComponent because SetImage uses the named controls
            // imgLogo and btnRemoveLogo.
            Manager.RegisterImageSetCallback(SetImage);
            lbLogoTitle.Text = manager.LogoLabelTitle;
        }

        private void btnLoadLogo_Click(object sender, RoutedEventArgs e)
        {
            if (Manager != null)
            {
                Manager.LoadLogo();
            }
        }

        private void btnRemoveLogo_Click(object sender, RoutedEventArgs e)
        {
            if (Manager != null)
            {
                Manager.ClearLogo();
            }
        }

        private void SetImage(BitmapSource bmpFrame)
        {
            // A null frame means there is no logo, so the image is cleared and the remove button
            // is hidden.
            if(bmpFrame == null)
            {
                imgLogo.Source = null;
                btnRemoveLogo.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }
            // Native size is kept only when both pixel dimensions are strictly smaller than the
            // Image box. For example, a 100x50 bitmap in a 200x100 box is not stretched, while a
            // 250x50 one is scaled uniformly to fit.
            if (bmpFrame.PixelHeight < imgLogo.Height && bmpFrame.PixelWidth < imgLogo.Width)
            {
                imgLogo.Stretch = System.Windows.Media.Stretch.None;
            } else
            {
                imgLogo.Stretch = System.Windows.Media.Stretch.Uniform;
            }
            imgLogo.Width = pnlImageContainr.Width;
            imgLogo.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            imgLogo.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            imgLogo.Source = bmpFrame;
            btnRemoveLogo.Visibility = System.Windows.Visibility.Visible;
        }
    }
}
