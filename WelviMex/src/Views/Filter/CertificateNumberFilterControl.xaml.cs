/*
 * Hosts a CertificateNumberFilter model in a XAML user control and binds the control to that model
 * when the app is running.
 */
using System.Windows;
using System.Windows.Controls;
using WelviMex.Controls_and_Objects.Models;
namespace WelviMex.Views.Filter
{
    /// <summary>
    /// Interaction logic for CertificateNumberFilterControl.xaml
    /// </summary>
    public partial class CertificateNumberFilterControl : UserControl
    {
        public CertificateNumberFilter Model { get; set; }

        public CertificateNumberFilterControl()
        {
          
        }

        public CertificateNumberFilterControl(CertificateNumberFilter model)
        {
            InitializeComponent();

            Model = model;

            // The DataContext is skipped in design mode, so the designer never binds to the model.
            if(!App.IsDesignMode)
                this.DataContext = Model;
        }
    }
}
