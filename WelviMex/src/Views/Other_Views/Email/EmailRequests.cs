/*
 * Sends an HTML system email to a fixed sales address asking for ELLATRA cover renewal, then tells
 * the user whether it was sent. The account manager name and expiry date come from system
 * settings. The company name and office licence count come from the current activation info. The
 * field mode licence count comes from decoding the tablet licence setting. A boolean in the
 * payload chooses between "expired" and "expires soon" wording.
 */
using System.Collections.Generic;
using System.Linq;
using Garrora;
using Garrora.Data;
using Garrora.Messaging;
using Garrora.CertificateBuilder.Core.Network;

namespace WelviMex.Views.Other_Views.Email
{
    public static class EmailRequests
    {
        public static void ExpiredCoverAccountManagerRequest(NotificationActionPayload payload)
        {
            string accountManagerName = "Unknown";
            string expiryDateStr = "Unknown";

            // These settings reads always replace the "Unknown" defaults above.
            accountManagerName = Garrora.Settings.System.SupportDenied_ELLATRA_AccountManager;
            expiryDateStr = Garrora.Settings.System.SupportDenied_ELLATRA_ExpiryDate.ToShortDateString();

            var smtp = new SMTP();

            smtp.SystemMessage = true;

            // The same address is used as sender and recipient.
            string emailAddress = "sales@vendor.example";
            smtp.FromAddress = emailAddress;
            smtp.ToAddress = emailAddress;


            smtp.Subject = accountManagerName + " - ELLATRA Cover Renewal Request from '" + TContext.Current.ActivationInfo.CompanyName + "'";

            string loggedInUser = "";
            // The user line stays empty when no user is logged in.
            if (TContext.Current.UserInfo.User != null)
            {
                loggedInUser = TContext.Current.UserInfo.User.DisplayName;
            }

            string fontStatement = "<font face=\"helvetica\">";

            // When Data is not a bool, no header block or opening font tag is written, and the
            // body begins with the logged-in user line.
            if (payload.Data is bool)
            {
                bool isExpired = ((bool)payload.Data);
                if (isExpired)
                {
                    // The runs of &nbsp; pad the labels so the values line up in the HTML body.
                    smtp.Message = fontStatement + "Account Manager:&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" + accountManagerName + "<BR>" + "Customer:&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" + TContext.Current.ActivationInfo.CompanyName + "<BR>" + "ELLATRA Cover EXPIRED " + expiryDateStr + "<BR>";
                }
                else
                {
                    smtp.Message = fontStatement + "Account Manager:&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" + accountManagerName + "<BR>" + "Customer:&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" + TContext.Current.ActivationInfo.CompanyName + "<BR>" + "ELLATRA Cover expires soon " + expiryDateStr + "<BR>";

                }

            }
            

            smtp.Message += "Logged in username:&nbsp;&nbsp;&nbsp;" + loggedInUser +"<br><br>";
           

        //Licence info
            smtp.Message += "No of Office licences: " + TContext.Current.ActivationInfo.Licences.ToString() +"<br/>";


            Core.Licensing.Activation prodActivation = new Core.Licensing.Activation();

            int tabletLicences = 0;
            try
            {
                tabletLicences = prodActivation.DecodeProductCode(Garrora.Settings.Certification.ELLATRA.TabletLicense).Licences;
            }
            catch { }   //if the code isn't valid, there is no tablet license

            // The count stays 0 when decoding the tablet licence setting throws.
            smtp.Message += "No of Field Mode licences: " + tabletLicences.ToString() + "<br/>";
                

             smtp.Message += "</font>";


            // An empty attachment list is set, so the email goes out with no attachments.
            smtp.Attachments = new List<System.Net.Mail.Attachment>();
           
            smtp.SendAsHTML = true;
            // The result of Send(false) alone decides which message box appears; both boxes are
            // owned by the main window.
            if (smtp.Send(false))
            {
                System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "Message sent. Thank you for confirming you wish to renew your cover, your account manager will be in touch soon. If you wish to speak to them directly you can call us on 0117 496 0000.", "Renewal email requested", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            }
            else
            {
                System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "Unable to contact the Garrora email servers from this PC.  If you would like to rewew your Garrora Cover please email or call us.", "Cannot Contact Server", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            }
            
        }
    }
}
