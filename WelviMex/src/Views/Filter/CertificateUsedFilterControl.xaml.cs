/*
 * Code-behind for a view that edits one UsedCertificateFilter. There is no parameterless
 * constructor, so the view is always created with a filter object passed in.
 */
using WelviMex.Controls_and_Objects.Models;
using System.Windows.Controls;

namespace WelviMex.Views.Filter
{
    /// <summary>
    /// Interaction logic for CertificateUsedFilterControl.xaml
    /// </summary>
    public partial class CertificateUsedFilterControl : UserControl
    {
        public UsedCertificateFilter Model { get; set; }
        public CertificateUsedFilterControl(UsedCertificateFilter model)
        {
            InitializeComponent();
            Model = model;
            if (!App.IsDesignMode)
            {
                this.DataContext = Model;
            }
        }
    }
}
