/*
 * Code-behind for a view that edits one TypeCertificateFilter. Its XAML bindings work against the
 * model, which is set as the DataContext when not running in the designer.
 */
using WelviMex.Controls_and_Objects.Models;
using System.Windows.Controls;

namespace WelviMex.Views.Filter
{
    /// <summary>
    /// Interaction logic for CertificateTypeFilterControl.xaml
    /// </summary>
    public partial class CertificateTypeFilterControl : UserControl
    {
        public TypeCertificateFilter Model { get; set; }
        public CertificateTypeFilterControl()
        {
        }
        public CertificateTypeFilterControl(TypeCertificateFilter model)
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
