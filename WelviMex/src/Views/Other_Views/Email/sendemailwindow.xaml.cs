/*
 * Window for writing an email and sending it through the EmailModel it is bound to. On opening it
 * selects a manual-entry tab or a contacts tab, depending on whether the model has company
 * contacts, and adds a visual for each attachment. Each recipient, typed in or picked from the
 * contacts combo, goes into Model.Recipients and gets a visual in the panel; removing that visual
 * also removes its address from the list. Send checks the subject, recipients and sender, calls
 * SendEmail, and waits for the model's OnEmailSent event to report the result and close the
 * dialog.
 */
using WelviMex.Controls_and_Objects.Models;
using Garrora.Data;
using DevExpress.Xpf.WindowsUI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelviMex.Views.Other_Views.Email
{
    /// <summary>
    /// Interaction logic for SendEmailWindow.xaml
    /// </summary>
    public partial class SendEmailWindow : Garrora.ControlLibrary.Window.GarroraBaseWindow
    {
        public EmailModel Model { get; set; }

        /// <summary>
        /// DataContext is set before InitializeComponent so bindings find the model on load.
        /// SetUpVisuals must come after InitializeComponent because it uses named controls.
        /// </summary>
        public SendEmailWindow(EmailModel model)
        {
            Model = model;
            this.DataContext = Model;
            InitializeComponent();
            SetUpVisuals();
    }


        /// <summary>
        /// Very simple email address checking. checks for an @, checks that the top level domain is after the @, 
        /// checks that there is enought charaters (1 or more) after the top level domain,
        /// and checks that there are no spaces are in the address.
        /// </summary>
        /// <param name="emailValue"></param>
        /// <returns></returns>
        private bool IsEmailValidFormat(string emailValue)
        {
            string trimmedEmailValue = emailValue.Trim();
            
            var atIndex = trimmedEmailValue.IndexOf("@");
            var lastPeriodIndex = trimmedEmailValue.LastIndexOf(".");
            var spaceIndex = trimmedEmailValue.IndexOf(" ");

            return atIndex > 0 
                && lastPeriodIndex > atIndex 
                && trimmedEmailValue.Length - 1 > lastPeriodIndex 
                && spaceIndex == -1;
        }


        private void SetUpVisuals()
        {
            // With no contacts, the manual tab opens with focus in its text box. Otherwise the
            // contacts tab opens, and the combo is preset to the first existing recipient, if
            // there is one.
            if (Model.CompanyContacts.Count < 1)
            {
                tc_RecipaiantsTabControl.SelectedItem = ti_EnterEmail;
                tb_Manualemail.Focus();
            }
            else
            {
                tc_RecipaiantsTabControl.SelectedItem = ti_Contacts;
                if (Model.Recipients.Count > 0)
                    cb_contactEmailAddress.SelectedItem = Model.Recipients[0];
            }

            if (Model.Attachments.Count > 0)
            {
                attachmentsPanel.Visibility = Visibility.Visible;
            }
            else
                attachmentsPanel.Visibility = Visibility.Collapsed;

            foreach (string s in Model.Attachments)
            {
                EmailAttachmentVisual evisual = new EmailAttachmentVisual(s);
                pnlAttachments.Children.Add(evisual);
            }
        }

        private void btnAddEmail_Click(object sender, RoutedEventArgs e)
        {
            if (Model != null && !string.IsNullOrEmpty(Model.EnteredRecipentEmail) && IsEmailValidFormat(Model.EnteredRecipentEmail))
            {
                // Duplicates are not checked, so the same address can be added twice. Each remove
                // click then takes out one entry.
                Model.Recipients.Add(Model.EnteredRecipentEmail);
                EmailAddressVisual visual = new EmailAddressVisual(Model.EnteredRecipentEmail);

                // The visual raises its event with itself and its address, so the handler can
                // remove both the list entry and the panel child.
                visual.OnEmailRemoveClicked += Visual_OnEmailRemoveClicked;
                pnlEmailAddress.Children.Add(visual);

                Model.EnteredRecipentEmail = "";
                tb_Manualemail.Focus();
            }
        }

        private void Visual_OnEmailRemoveClicked(EmailAddressVisual sender, string emailAddress)
        {
            Model.Recipients.Remove(emailAddress);
            pnlEmailAddress.Children.Remove(sender);
        }

        private void btnAddContact_Click(object sender, RoutedEventArgs e)
        {
            // The as cast leaves contact null when the selection is not a TContactItem, and the
            // click then does nothing.
            var contact = cb_contactEmailAddress.SelectedItem as TContactItem;
            if (contact != null && Model != null)
            {
                Model.Recipients.Add(contact.Value);
                EmailAddressVisual visual = new EmailAddressVisual(contact.Value);

                visual.OnEmailRemoveClicked += Visual_OnEmailRemoveClicked;
                
                pnlEmailAddress.Children.Add(visual);
                // The manual entry field is also cleared when a contact is added.
                Model.EnteredRecipentEmail = "";
                tb_Manualemail.Focus();
            }
        }
        
        private void btnRemoveRecipent_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in this order, and the first one that fails shows a message, focuses the
            // matching field where there is one, and stops the send.
            if (Model.Subject.Trim()=="")
            {
                WinUIMessageBox.Show("Please enter a subject", "Missing Subject", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                tb_Subject.Focus();
                return;
            }

            if (Model.Recipients.Count == 0)
            {
                WinUIMessageBox.Show("Please add some recipients to the email", "Email", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Only an empty string counts as missing here; a sender made of spaces passes.
            if (Model.FromAddress == "")
            {
                WinUIMessageBox.Show("Please enter a from address", "Email", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                tbFromAddress.Focus();
                return;
            }

            // The wait cursor stays until OnEmailSent fires. Detaching before attaching keeps
            // repeated sends from wiring the handler twice and showing the result twice.
            this.Cursor = Cursors.Wait;
            Model.OnEmailSent -= Model_OnEmailSent;
            Model.OnEmailSent += Model_OnEmailSent;
            Model.SendEmail();
        }

        /// <summary>
        /// Item1 is the success flag, and Item2 is the text added to the success message.
        /// </summary>
        private void Model_OnEmailSent(Tuple<bool, string> succesfullySentTo)
        {
            this.Cursor = Cursors.Arrow;
            if (succesfullySentTo.Item1)
            {
                MessageBox.Show("Message sent successfully to " + succesfullySentTo.Item2, "Sent", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                try
                {
                    // Setting DialogResult throws when the window was not opened with ShowDialog;
                    // the catch then closes it instead.
                    this.DialogResult = true;
                }
                catch { this.Close();  }
            }
            else
                MessageBox.Show("Message Failed, please check your email settings and try again", "Sent", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.DialogResult = false;
            }
            catch { this.Close();  }
        }

        private void tb_Manualemail_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The add button is enabled only while the entered text passes the format check.
            var isEmail = IsEmailValidFormat(Model.EnteredRecipentEmail);
            btnAddEmail.IsEnabled = isEmail;
        }

        private void tb_Manualemail_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && IsEmailValidFormat(Model.EnteredRecipentEmail))
            {
                // The add handler is reused with null arguments, which it never reads.
                btnAddEmail_Click(null, null);
            }
        }
    }
}
