/*
 * A dialog that lets the user pick templates in GC_TemplateList; OK copies the selection into
 * SelectedTemplates and returns true, while Cancel returns false.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Garrora.ControlLibrary.Window;
using Garrora.Data;

#endregion

namespace WelviMex.Views.Settings.CertSettings
{
    public partial class SelectVerifiedTemplateWindow : GarroraBaseWindow
    {
        public SelectVerifiedTemplateWindow()
        {
            DataContext = this;

            InitializeComponent();
        }

        public List<TVerifiedTemplate> SelectedTemplates { get; set; }

        private void BtnOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Cast throws if any selected item is not a TVerifiedTemplate; the catch then
                // closes the window, leaving SelectedTemplates unassigned.
                SelectedTemplates =
                    new List<TVerifiedTemplate>(GC_TemplateList.SelectedItems.Cast<TVerifiedTemplate>());
                DialogResult = true;
            }
            catch
            {
                Close();
            }
        }

        private void BtnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Setting DialogResult throws when the window was not opened with ShowDialog, so
                // the catch falls back to a plain Close.
                DialogResult = false;
            }
            catch
            {
                Close();
            }
        }
    }
}
