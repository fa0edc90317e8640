/*
 * A coloured banner strip whose owner sets its text and background brush, and which reports
 * mouse-up on its text block through a close callback supplied at construction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Garrora.ControlLibrary.Banner
{
    /// <summary>
    /// Interaction logic for WindowBannerControl.xaml
    /// </summary>
    public partial class WindowBannerControl : Border
    {
        public delegate void OnCloseBannerHandler();
        /// <summary>
        /// Public and reassignable after construction, so the owner can swap the callback or clear
        /// it to null.
        /// </summary>
        public OnCloseBannerHandler OnCloseBanner;

        public WindowBannerControl(OnCloseBannerHandler closeHander)
        {
            InitializeComponent();
            OnCloseBanner = closeHander;
        }

        public void SetDisplayText(string text)
        {
            tbEditModeStatus.Text = text;
        }

        public void SetNotificationColour (SolidColorBrush brush)
        {
            Background = brush;
            // The border stays dark gray whatever brush is passed in. Only the fill changes.
            BorderBrush = Brushes.DarkGray;
        }

        private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The null-conditional call lets a banner built with a null handler ignore clicks
            // instead of throwing.
            OnCloseBanner?.Invoke();
        }
    }
}
