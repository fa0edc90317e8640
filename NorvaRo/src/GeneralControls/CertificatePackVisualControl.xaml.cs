using Garrora.Data;
using Core;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NorvaRo.GeneralControls
{
    /// <summary>
    /// Visual of a certificate pack with its title.
    /// </summary>
    public partial class CertificatePackVisualControl : UserControl
    {
        /// <summary>
        /// Create visual of certificate pack
        /// </summary>
        public CertificatePackVisualControl(TVerifiedTemplatePack pack)
        {
            // InitializeComponent must run before any use of lbTitle, because the named element is
            // only created by the XAML load.
            this.InitializeComponent();
            this.DataContext = pack;
        }

        public CertificatePackVisualControl(TVerifiedTemplatePack pack, Color titleColour)
        {
            this.InitializeComponent();
            this.DataContext = pack;
            // Overrides any foreground the title got from style or inheritance; the
            // single-argument constructor leaves that default in place.
            this.lbTitle.Foreground = new SolidColorBrush(titleColour);
        }
    }
}
