/*
 * Manages one staff contact's login rights and tablet licensing. Init records the contact and its
 * owner company, and decides whether the current user may change this contact's password. It
 * detaches the allow-login handler while it runs. Checking allow-login asks for a password when
 * the user has none; if that dialog is refused, the user record is removed and the owner saved. A
 * RefreshLicences message starts a background worker that queries the server and activates the
 * response. The completion handler then decodes the tablet licence and reports the count, and
 * LicencesRefreshing stays true for that interval.
 */
using Garrora;
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.Network;
using Garrora.Data;
using WelviMex.Utilities;
using WelviMex.Views.Other_Views;
using WelviMex.Views.Other_Views.Login;
using DevExpress.Xpf.WindowsUI;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace WelviMex.Views.Staff
{
    /// <summary>
    /// Interaction logic for PrivledgesControl.xaml
    /// </summary>
    public partial class PrivledgesControl : UserControl, INotifyPropertyChanged
    {
        private TContact _Contact = null;
        /// <summary>
        /// Set in Init from the current user's identity and settings; see the comparison there.
        /// </summary>
        private bool _CanChangePasswords;
        /// <summary>
        /// True from the start of a licence refresh until its completion handler ends, whether
        /// decoding succeeded or failed.
        /// </summary>
        private bool _LicencesRefreshing = false;


        /// <summary>
        /// Owner company whose Update saves contact and user changes; it may be null, so every save
        /// is guarded.
        /// </summary>
        private TOwnerCompany parentOwner = null;
        /// <summary>
        /// Replaced by a new worker on each refresh request.
        /// </summary>
        private BackgroundWorker licenceWorker;

        #region Properties
        public TContact Contact
        {
            get
            {
                return _Contact;
            }
            set
            {
                _Contact = value;
                OnPropertyChanged("Contact");
            }
        }

        public bool CanChangePasswords
        {
            get
            {
                return _CanChangePasswords;
            }
            set
            {
                _CanChangePasswords = value;
                OnPropertyChanged("CanChangePasswords");
            }
        }

        public bool LicencesRefreshing
        {
            get
            {
                return _LicencesRefreshing;
            }
            set
            {
                _LicencesRefreshing = value;
                OnPropertyChanged("LicencesRefreshing");
            }
        }
        #endregion

        #region INotifyPropertyChanged declarations
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion


        #region Constructor
        public PrivledgesControl()
        {
            this.DataContext = this;
            InitializeComponent();
        }

        public void Init(TContact contact, TOwnerCompany ownerCompany)
        {
            // Detached while the contact is set up, so changes made here do not run
            // cb_AllowLogin_Checked, which itself ends by calling Init.
            cb_AllowLogin.Checked -= cb_AllowLogin_Checked;
            Contact = contact;
            parentOwner = ownerCompany;
            if (Contact.HasUser)
            {
                // When the contact's user is someone else, the setting read for the current user's
                // ID decides; for one's own account, changing the password is always allowed.
                if (Contact.User.ID != TContext.Current.UserInfo.UserID)
                {
                    CanChangePasswords = Garrora.Settings.Certification.Common.ReadCanChangePasswords(Garrora.TContext.Current.UserInfo.UserID);
                }
                else
                {
                    CanChangePasswords = true;
                }
              
                SetUpEvents();
            }
            cb_AllowLogin.Checked += cb_AllowLogin_Checked;
        }

       

        private void CertificationWrapper_OnTabletLicenceWarningFired(object sender, EventArgs e)
        {
        }

        private void CertificationWrapper_OnShowMessage(object sender, ShowMessageEventArgs e)
        {
            switch (e.MessageType)
            {
                case ShowMessageEventArgs.eMessageType.None:
                    {
                        break;
                    }
                    //Not enough licences
                case ShowMessageEventArgs.eMessageType.NotEnoughTabletLicences:
                    {
                        // Offers to make the contact an engineer instead; Yes sets Engineer and
                        // saves through the owner company when there is one.
                        var messageAnswer = WinUIMessageBox.Show(e.Message + "\n Would you like to make " + Contact.DisplayName + " an engineer?", e.Title, MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (messageAnswer == MessageBoxResult.Yes)
                        {
                            Contact.Engineer = true;
                            if (parentOwner != null)
                                parentOwner.Update();
                        }

                        break;
                    }
                case ShowMessageEventArgs.eMessageType.LicenceAdded:
                    {
                        WinUIMessageBox.Show(e.Message, e.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        break;
                    }

                case ShowMessageEventArgs.eMessageType.TabletCodeEvent:
                    {
                        WinUIMessageBox.Show(e.Message, e.Title, MessageBoxButton.OK, MessageBoxImage.Hand);

                        break;
                    }

                case ShowMessageEventArgs.eMessageType.RefreshLicences:
                    {
                        // A new worker is wired for each refresh, and the flag is raised before it
                        // starts so bindings can show progress.
                        licenceWorker = new BackgroundWorker();
                        licenceWorker.DoWork += LicenceWorker_DoWork;
                        licenceWorker.RunWorkerCompleted += LicenceWorker_RunWorkerCompleted;
                        LicencesRefreshing = true;
                        licenceWorker.RunWorkerAsync();

                        break;
                    }


            }
        }

        /// <summary>
        /// Handles the worker's completion once DoWork has finished, with or without an exception.
        /// </summary>
        private void LicenceWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                var activate = new Activation();
                // Decodes the tablet licence code from settings, after DoWork has activated the
                // server's response; Licences is the count shown to the user.
                var asnwer = activate.DecodeProductCode(Garrora.Settings.Certification.ELLATRA.TabletLicense);

                if (asnwer.Licences > 0)
                {
                   WinUIMessageBox.Show(string.Format("We found {0}. You may now try to enable tablet use again", asnwer.Licences), "Licence Refresh", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    WinUIMessageBox.Show("Cannot find avalible field licences \nPlease contact Garrora Support", "No Licences Avalible", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                }
            }
            catch (Exception ex)
            {
                // Only an ActivationException shows a message; any other caught exception is
                // dropped without one.
                if (ex is Core.Licensing.Exceptions.ActivationException)
                    WinUIMessageBox.Show("Invalid product code, cannot decode. Please contact Garrora support", "Error with product code", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            // Reached after success or any caught exception, so the refreshing flag clears either
            // way.
            LicencesRefreshing = false;
        }

        /// <summary>
        /// Runs on the worker thread: asks the server about new licences for this activation, then
        /// applies whatever it returns through ActivateProduct.
        /// </summary>
        private void LicenceWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            //Check the server for new Licences
            var tempActivationResponse = RestHelper.GetInstance(false).CheckForNewLicences(TContext.Current.ActivationInfo.CompanyName, TContext.Current.ActivationInfo.ActivationCode, Garrora.Settings.Certification.ELLATRA.TabletLicense, Core.eMinorFlavour.ELLATRA_Tablet);
            ActvationHelper.ActivateProduct(tempActivationResponse);
        }

        private void btnChangePassword_Click(object sender, RoutedEventArgs e)
        {
            ChangePassword();
        }


        /// <summary>
        /// Changes the password of the staff user
        /// </summary>
        /// <returns></returns>
        private bool ChangePassword()
        {
            if (Contact.HasUser)
            {
                // The window receives the minimum password strength from user settings.
                var changePasswordWindow = new ChangePasswordWindow(Garrora.Settings.Users.MinimumPasswordStrength);
                var result = changePasswordWindow.ShowDialog();

                if (result == true)
                {
                    // The password is assigned only when Lock(false) succeeds, yet an accepted
                    // dialog still returns true. True therefore means the dialog was accepted, not
                    // that the password changed.
                    if (Contact.Lock(false))
                    {
                        Contact.User.Password = changePasswordWindow.NewPassword;
                        if (parentOwner != null)
                            parentOwner.Update();
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // A contact without a user gets false and no dialog.
                return false;
            }
        }

     
        #endregion

        #region EventHandlers
        /// <summary>
        /// Reads Contact.User.Password directly, so it expects the contact's user to exist.
        /// </summary>
        private void cb_AllowLogin_Checked(object sender, RoutedEventArgs e)
        {
            // Only a user without a password is prompted; with a password, the handler just reruns
            // Init.
            if (String.IsNullOrEmpty(Contact.User.Password))
            {
                if (!ChangePassword())
                {
                    // A refused password dialog removes the login entirely: the user record is
                    // deleted, HasUser is cleared and the owner is saved.
                    if (Contact.User != null)
                        Contact.User.Delete();

                    Contact.HasUser = false;
                    if (parentOwner != null)
                        parentOwner.Update();
                }
            }
            // Rerunning Init recalculates CanChangePasswords and reattaches this handler, which
            // Init detached while running.
            Init(this.Contact, parentOwner);
        }
        #endregion

        #region Methods


        private void SetUpEvents()
        {
        }

        private void CertificationWrapper_OnCanUseTabletChanged(object sender, EventArgs e)
        {
            // When tablet permission changes, the synchronisation service's cached-contacts flag
            // is cleared.
            App.ApplicationContainer.SyncronisationService.SYNC_CONTACTS_CACHED = false;
        }

        #endregion
    }
}
