/*
 * A notification banner that shows a status message on a caller-chosen background and, when its
 * text block is clicked, runs the close callback supplied to the constructor.
 */
using NorvaRo.Controls;
using WelviMex.Views.DBDesigner;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WelviMex.Views.Banner
{
    /// <summary>
    /// Interaction logic for WindowBannerControl.xaml
    /// </summary>
    public partial class WindowBannerControl
    {
	    public delegate void OnCloseBannerHandler();
	    public OnCloseBannerHandler OnCloseBanner;

        public WindowBannerControl( OnCloseBannerHandler closeHander)
	    {
		    InitializeComponent();
		    OnCloseBanner = closeHander;
	    }

	    public void SetDisplayText( string text)
	    {
		    this.tbEditModeStatus.Text = text;
	    }

	    public void SetNotificationColour( SolidColorBrush brush)
	    {
		    this.Background = brush;
		    // The border stays dark gray whatever background brush is passed.
		    this.BorderBrush = Brushes.DarkGray;
	    }

	    private void TextBlock_MouseUp( object sender, MouseButtonEventArgs e)
	    {
		// The null-conditional call means a banner built with a null handler ignores the click.
		OnCloseBanner?.Invoke();
	    }
	    
    }
}
