/*
 * Lets the user re-enter their login for the contact tied to this device. The username is
 * prefilled from the current user, and DoLogin sends the name and password to the sync service.
 * The reply is parsed into a TUser, which is accepted only if it belongs to the device's contact.
 * The record is then read again, saved with the new credentials and made the default login.
 * Success closes the dialog with true, a failure shows an error label, and Cancel closes with
 * false.
 */
#region Using

using System.Windows;
using Garrora.ControlLibrary.Window;
using WelviMex.Controls;
using WelviMex.Controls_and_Objects.Models;
using System.Windows.Controls;
using WelviMex.Controls_and_Objects.Services;
using Garrora.Skynet;
using Core.Exceptions;
using Garrora.Data;
using WelviMex.Controls_and_Objects;
using Core;
using WelviMex.Controls_and_Objects.Services.Sync;
using static Garrora.Settings.Certification;
using Garrora;

#endregion

namespace WelviMex.Views.Sync
{
    /// <summary>
    /// Interaction logic for ReenterPassword.xaml
    /// </summary>
    public partial class ReenterPassword : GarroraBaseWindow
    {
        #region Constructor

        public ReenterPassword()
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handlers

        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            // Hides any earlier error, so it reappears only if this attempt fails.
            lbMessage.Visibility = Visibility.Hidden;
            DoLogin();
        }

        #endregion

        #region Methods

        private void DoLogin()
        {         
            var skynetID = Device.SKYNET_CONTACT_ID;
            var passWord = tbPassword.Password;
            bool ret = false;

            // A blank password skips the service call and falls through to the error message.
            if (!string.IsNullOrWhiteSpace(passWord))
            {
                var userName = tbUsername.Text;

                //Grab the user stuff
                string userInfoResponse = App.ApplicationContainer.SyncronisationService.SubmitUser(userName, passWord);

                // A reply that is empty or just a pair of quotes counts as a failed login.
                if (!string.IsNullOrWhiteSpace(userInfoResponse) && userInfoResponse != "\"\"")
                {
                    var userInfo = GenericSync.SaveTBaseObject(ApplicationModel.CleanSkynetResponse(userInfoResponse), typeof(TUser)) as TUser;

                    // Rejects a user from another contact or not linked to the contact table.
                    if (userInfo != null && userInfo.ContactID == skynetID && userInfo.ForeignTable == TContact.DatabaseTableName)
                    {
                        // If no record exists for that ID, RecordNotFoundException is swallowed
                        // and ret stays false, so the error is shown.
                        try
                        {
                            userInfo = new TUser(userInfo.ID, TBase.DefaultReadOption);
                            userInfo.UseLockingForThisObject = false;
                            userInfo.Queued = false;
                            userInfo.ForeignTable = TContact.DatabaseTableName;
                            userInfo.UserName = userName;
                            userInfo.Password = passWord;
                            userInfo.Update();

                            Device.SKYNET_USER_ID = userInfo.ID;
                            TBase.SetUserInfo(new TUserInfo() { UserID = userInfo.ID }, true, true);
                            userInfo.SetAsDefaultLogin(TContext.Current.DbConfig.CurrentConnectionSpec);

                            ret = true;
                            this.DialogResult = true;

                        }
                        catch (RecordNotFoundException)
                        {

                        }
                    }
                }
            }
            
            if (!ret)
            {
                lbMessage.Content = "Incorrect login details";
                lbMessage.Visibility = Visibility.Visible;
            }
        }

        #endregion

        private void GarroraCertificateWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Prefills the name of the current user, so usually only the password is typed.
            tbUsername.Text = TContext.Current.UserInfo.User.UserName;
     }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
