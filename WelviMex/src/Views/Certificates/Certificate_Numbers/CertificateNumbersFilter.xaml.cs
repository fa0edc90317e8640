/*
 * Dialog that shows a caller-supplied FilterModel for editing and reports the user's choice
 * through DialogResult. The caller keeps its own reference to the same model, so edits made
 * through the bindings are visible to it afterwards.
 */
using WelviMex.Controls_and_Objects.Models;
using System.Windows;

namespace WelviMex.Views.Certificates.Certificate_Numbers
{
    /// <summary>
    /// Interaction logic for CertificateNumbersFilter.xaml
    /// </summary>
    public partial class CertificateNumbersFilter : Garrora.ControlLibrary.Window.GarroraBaseWindow
    {
        public FilterModel _Model;

        public CertificateNumbersFilter (FilterModel  model)
        {
            _Model = model;
            InitializeComponent();
            // DataContext is assigned after InitializeComponent, so the XAML bindings resolve
            // against the passed-in model.
            this.DataContext = _Model;
        }


        private void BtnOkay_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modally shown window closes it, and ShowDialog returns
            // this value to the caller.
            this.DialogResult = true;
        }


        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
