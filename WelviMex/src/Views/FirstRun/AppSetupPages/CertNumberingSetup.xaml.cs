/*
 * Lets the user view and save certificate starting numbers during first-run setup, held in a
 * CertNumberingModel. The constructor shows the grid's loading panel and, when the init-run flag
 * is set, loads the model; the load callback binds the model and hides the panel on the control's
 * thread. An unregistered product leaves the grid disabled and puts a status message on the model.
 * Save and the update button both disable the grid, and the button turns it back on when the save
 * callback fires.
 */
using WelviMex.Controls_and_Objects.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using Garrora.CertificateBuilder.Core.Application;
namespace WelviMex.Views.FirstRun.AppSetupPages
{
    /// <summary>
    /// Interaction logic for CertNumberingSetup.xaml
    /// </summary>
    public partial class CertNumberingSetup : UserControl
    {
        CertNumberingModel model;

        public CertNumberingSetup()
        {
            InitializeComponent();
            model = new CertNumberingModel();
            gc_ActiveUsers.ShowLoadingPanel = true;

            // When this flag is false, Load is not called, so the DataContext stays unset and the
            // loading panel stays shown.
            if (Garrora.TConst.GARRORA4_INIT_RUN)
            {
                model.Load(new Action(() =>
                {
                    // Dispatcher.Invoke runs the binding and the panel change on the control's own
                    // thread, whatever thread the load callback comes from.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.DataContext = model;
                        gc_ActiveUsers.ShowLoadingPanel = false;
                    }));
                }));
            }

            if(ActivationModel.GetRegistrationStatus() != ApplicationCommon.eRegistrationStatus.Registered)
            {
                gc_ActiveUsers.IsEnabled = false;
                model.UploadStatus = "You must be registered to set your starting numbers";
            }

        }


        /// <summary>
        /// When the product is not registered, this does nothing and never calls OnCompleteAction,
        /// so a caller waiting on it gets no callback.
        /// </summary>
        public void Save(Action<bool> OnCompleteAction)
        {
            if (ActivationModel.GetRegistrationStatus() == ApplicationCommon.eRegistrationStatus.Registered)
            {
                gc_ActiveUsers.IsEnabled = false;

                model.Save(OnCompleteAction);
            }
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            gc_ActiveUsers.IsEnabled = false;
            // The grid is turned back on whether the save succeeded or failed, because the
            // callback ignores its bool.
            Save(new Action<bool>(b =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    gc_ActiveUsers.IsEnabled = true;
                }));
            }));
          
        }
    }
}
