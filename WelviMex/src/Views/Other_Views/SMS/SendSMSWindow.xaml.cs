/*
 * Collects an SMS recipient and message through a bound SMSMessageModel and sends it with the
 * from-number and credentials in Garrora.Settings.TextMessage. CheckIfCanSendSMS checks those
 * settings and is the only caller of LoadAddMenu, so the add-contact dropdown stays empty until it
 * runs. Picking a dropdown entry copies a telephone or mobile contact value into the model's
 * recipient. The OK button checks the message text, sends it, reports either the remaining credits
 * or the error, and closes the window in both cases.
 */
using Garrora;
using Garrora.Data;
using Garrora.Messaging;
using WelviMex.Controls_and_Objects.Models;
using DevExpress.Xpf.WindowsUI;
using System.Windows;
using System.Windows.Controls;

namespace WelviMex.Views.Other_Views.SMS
{
    /// <summary>
    /// Interaction logic for SendSMSWindow.xaml
    /// </summary>
    public partial class SendSMSWindow : Garrora.ControlLibrary.Window.GarroraBaseWindow
    {
        public SMSMessageModel Model { get; set; }

        public SendSMSWindow()
        {
            // Model has no initializer, so it is still null here and this constructor always
            // creates a fresh model.
            if (Model == null)
            {
                Model = new SMSMessageModel();
            }

            DataContext = Model;
            InitializeComponent();
        }

        /// <summary>
        /// Writes to the bound model; a later dropdown pick overwrites it.
        /// </summary>
        public void SetToNumber(string number)
        {
            Model.ToNumber = number;
        }

        public SendSMSWindow(SMSMessageModel model)
        {
            // The caller's model object is used as is, so edits made in the window show on the
            // caller's instance.
            Model = model;
            DataContext = Model;
            InitializeComponent();
        }

        public bool CheckIfCanSendSMS()
        {

            // All three settings must be non-empty. If any is missing, the method returns false
            // without loading the dropdown.
            if((string.IsNullOrEmpty(Garrora.Settings.TextMessage.FromNumber)) || (string.IsNullOrEmpty(Garrora.Settings.TextMessage.Username))|| (string.IsNullOrEmpty(Garrora.Settings.TextMessage.Password)))
            {
                WinUIMessageBox.Show("Invalid SMS Settings, Please check your SMS Settings", "Invalid Settings", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            LoadAddMenu();
            return true;
        }

        private void LoadAddMenu()
        {
          
            //clear the contact dispatch dropdown
            btnAdd.Items.Clear();
            // Contacts are listed only when HasPrivileges approves the address privileges.
            // Otherwise the dropdown stays empty and is disabled below.
            if (TContext.Current.UserInfo.User.HasPrivileges(Garrora.TConst.ePriv.CanEditAddresses, Garrora.TConst.ePriv.CanViewAddresses))
            {
                //add all the contacts
                var oCompany = new TOwnerCompany();
                if (oCompany != null)
                {
                    // Each telephone or mobile item of each contact gets its own entry, so a
                    // contact with one phone and one mobile appears twice. Tag keeps the item so
                    // MenuItem_Click can read its Value.
                    foreach (TContact oContact in oCompany.Contacts)
                    {
                        foreach (TContactItem oContactItem in oContact.ContactItems)
                        {
                            if (oContactItem.ContactType == eContactMethod.Telephone || oContactItem.ContactType == eContactMethod.Mobile)
                            {
                                //add an item to the dispatch items

                                string sDisplay = oContactItem.Contact.FullName + " - " + oContactItem.DisplayNameWithoutDescription;
                                var n1m = new MenuItem() { Header = sDisplay, Tag = oContactItem };
                                n1m.Click += MenuItem_Click;
                                btnAdd.Items.Add(n1m);
                            }
                        }
                    }
                }
            }



            //set the visibility depending on whether there are any items to add
            if (btnAdd.Items.Count == 0)
            {
                // Nothing in this method enables the button again.
                btnAdd.IsEnabled = false;
            }
        }


        /// <summary>
        /// called when the user selects a menu item from the Add Contact Method button
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            var item = sender as MenuItem;
            if (item != null)
            {
                var mno = item.Tag as TContactItem;
                if (mno != null)
                {
                    // Replaces any recipient already typed.
                    Model.ToNumber = mno.Value;
                }
            }
        }

        private void btnOkay_Click(object sender, RoutedEventArgs e)
        {
            //Checks first if there is enough text

            var sms = new Garrora.Messaging.SMS();
            // A null or empty message stops here before anything is sent, and the window stays
            // open.
            if (string.IsNullOrEmpty(Model.Message))
            {
                MessageBox.Show("Cannot send blank SMS message. \nPlease enter a message to send", "Blank Message",MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }


            // With no from-number the click does nothing and the window stays open.
            if (!string.IsNullOrEmpty(Garrora.Settings.TextMessage.FromNumber))
            {
                sms.FromNumber = Garrora.Settings.TextMessage.FromNumber;

                System.Console.WriteLine(Model.ToNumber.Length);

                sms.ToNumber = Model.ToNumber;

                System.Console.WriteLine(sms.ToNumber.Length);

                sms.Message = Model.Message;

                // On success a second call with the same credentials fetches the credit count.
                // Both outcomes close the window.
                if (sms.Send(Garrora.Settings.TextMessage.Username, Garrora.Settings.TextMessage.Password))
                {
                    int credits = sms.RemainingSMSCredits(Garrora.Settings.TextMessage.Username, Garrora.Settings.TextMessage.Password);
                    WinUIMessageBox.Show($"Message sent - You have {credits} remaining","",MessageBoxButton.OK, MessageBoxImage.Information);
                    this.Close();
                }
                else
                {
                    WinUIMessageBox.Show(sms.ErrorMessage, "", MessageBoxButton.OK, MessageBoxImage.Error);
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Closes without sending.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
