/*
 * Runs a dialog that confirms and starts a bulk creation of certificates through a bound model,
 * then offers Close and Stop. Create checks that a cert type is selected, asks for confirmation,
 * disables both buttons and hands the model a completion callback. That callback re-enables the
 * primary button as Close and shows Stop.
 */
using Garrora.ControlLibrary.Window;
using Core;
using System;
using System.Windows;

namespace WelviMex.Views.Certificates
{
    public partial class BulkCreateCertsWindow : GarroraBaseWindow
    {
        /// <summary>
        /// Set by the completion callback; after that the primary button closes the dialog with a
        /// true result instead of creating again.
        /// </summary>
        private bool PrimaryButtonClose;
        private BulkCreateModel model = new BulkCreateModel();

        public BulkCreateCertsWindow()
        {
            InitializeComponent();
            this.DataContext = model;
        }

        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            if (PrimaryButtonClose)
            {
                this.DialogResult = true;
                return;
            }

            if (model.SelectedCert != null)
            {
                if (MessageBox.Show(string.Format("Are you sure you want to create {0} {1}s", model.CreateCount, model.SelectedCert.ShortCodeAndDescription), "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    pnlStatus.Visibility = Visibility.Visible;
                    // Both buttons stay disabled until the callback runs, so no second run starts
                    // meanwhile; Cancel is never re-enabled.
                    btnCreate.IsEnabled = false;
                    btnCancel.IsEnabled = false;
                    model.CreateCerts(new Action(() =>
                    {
                        // The dispatcher runs these control updates on the UI thread, whatever
                        // thread calls back.
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            btnCreate.IsEnabled = true;
                            btnCreate.Content = "Close";
                            btnStop.Visibility = Visibility.Visible;
                            PrimaryButtonClose = true;
                        }));
                    }));
                }
            }
            else
            {
                MessageBox.Show("Please selected a cert type before proceeding", "Cert Type", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {

            model.Undo();
            // Stop is shown only by the completion callback and is hidden once clicked.
            btnStop.Visibility = Visibility.Collapsed;
        }
    }
}
