/*
 * Code-behind for a view that edits one CertificateNumberUsedFilter. FilterControlBase builds it
 * and passes in the model, which its XAML bindings then use through the DataContext.
 */
using WelviMex.Controls_and_Objects.Models;
using System.Windows.Controls;

namespace WelviMex.Views.Filter
{
    /// <summary>
    /// Interaction logic for CertificateNumberUsedFilterControl.xaml
    /// </summary>
    public partial class CertificateNumberUsedFilterControl : UserControl
    {
        public CertificateNumberUsedFilter Model { get; set; }
        /// <summary>
        /// Leaves Model null and does not load the XAML layout.
        /// </summary>
        public CertificateNumberUsedFilterControl()
        {
        }
        public CertificateNumberUsedFilterControl(CertificateNumberUsedFilter model)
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
