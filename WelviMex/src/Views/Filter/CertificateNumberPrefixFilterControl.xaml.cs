/*
 * Code-behind for a view that edits one CertificateNumberPrefixFilter. FilterControlBase creates
 * it with that filter as its model.
 */
using WelviMex.Controls_and_Objects.Models;
using System.Windows.Controls;

namespace WelviMex.Views.Filter
{
    public partial class CertificateNumberPrefixFilterControl : UserControl
    {
        public CertificateNumberPrefixFilter Model { get; set; }
        public CertificateNumberPrefixFilterControl()
        {
        }
        public CertificateNumberPrefixFilterControl(CertificateNumberPrefixFilter model)
        {
            InitializeComponent();
            Model = model;
            // The model becomes the binding source only at run time; in the designer the
            // DataContext is left unset.
            if (!App.IsDesignMode)
            {
                this.DataContext = Model;
            }
        }
    }
}
