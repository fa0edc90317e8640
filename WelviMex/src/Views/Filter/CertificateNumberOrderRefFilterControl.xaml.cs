/*
 * Hosts a CertificateNumberOrderRefFilter model in a XAML user control and makes it the binding
 * source when the app is running.
 */
using System.Windows;
using System.Windows.Controls;
using WelviMex.Controls_and_Objects.Models;
namespace WelviMex.Views.Filter
{
    /// <summary>
    /// Interaction logic for CertificateNumberOrderRefFilterControl.xaml
    /// </summary>
    public partial class CertificateNumberOrderRefFilterControl : UserControl
    {
        public CertificateNumberOrderRefFilter Model { get; set; }

        public CertificateNumberOrderRefFilterControl()
        {
            
        }

        public CertificateNumberOrderRefFilterControl(CertificateNumberOrderRefFilter model)
        {
            InitializeComponent();

            Model = model;

            // The DataContext is assigned only at run time, so the designer never binds to the
            // passed-in model.
            if (!App.IsDesignMode)
                this.DataContext = Model;
        }
    }
}
