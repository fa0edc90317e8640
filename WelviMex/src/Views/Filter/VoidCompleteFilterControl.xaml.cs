/*
 * Code-behind for a view that edits one VoidCompleteCertificateFilter. FilterControlBase creates
 * it for each displayed filter of that type, and its XAML binds to the model through the
 * DataContext.
 */
using WelviMex.Controls_and_Objects.Models;
using System.Windows.Controls;

namespace WelviMex.Views.Filter
{
    /// <summary>
    /// Interaction logic for VoidCompleteFilterControl.xaml
    /// </summary>
    public partial class VoidCompleteFilterControl : UserControl
    {
        public VoidCompleteCertificateFilter Model { get; set; }
        public VoidCompleteFilterControl(VoidCompleteCertificateFilter model)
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
