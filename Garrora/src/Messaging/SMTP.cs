using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Threading;

namespace Garrora.Messaging
{
    /// <summary>
    /// One e-mail sent through an SMTP server: the customer's server from the e-mail settings the
    /// certificate program writes (Settings.Certification.Common.SMTP), or,
    /// for a system message, the server of Settings.SMTP_FOR_INTERNAL_USE_ONLY.
    /// </summary>
    public class SMTP
    {
        public bool SystemMessage;
        public string FromAddress = "";
        public string ToAddress = "";
        public string CC = "";
        public string Subject = "";
        public string Message = "";
        public bool SendAsHTML;
        public List<Attachment> Attachments;
        /// <summary>
        /// Further recipients, sent to along with ToAddress.
        /// </summary>
        public List<string> Recipients = new List<string>();
        /// <summary>
        /// "OK" after a send the server took, else the reason it failed.
        /// </summary>
        public string ResultMessage = "";

        public SMTP()
        {
        }

        public SMTP(bool systemMessage)
        {
            SystemMessage = systemMessage;
        }

        /// <summary>
        /// Sends the message. A user name, password or mail server given here is used in place
        /// of the one in the settings. Threaded, it is sent on a worker thread and true means only
        /// that it was handed over.
        /// </summary>
        public bool Send(bool threaded, string userName = "", string password = "", string mailServer = "")
        {
            if (threaded)
            {
                new Thread(() => SendNow(userName, password, mailServer)) { IsBackground = true }.Start();
                return true;
            }
            return SendNow(userName, password, mailServer);
        }

        private bool SendNow(string userName, string password, string mailServer)
        {
            try
            {
                string server = SystemMessage ? Settings.SMTP_FOR_INTERNAL_USE_ONLY.MailServer : Settings.Certification.Common.SMTP.MailServer;
                int port = SystemMessage ? Settings.SMTP_FOR_INTERNAL_USE_ONLY.ServerPort : Settings.Certification.Common.SMTP.ServerPort;
                bool ssl = SystemMessage ? Settings.SMTP_FOR_INTERNAL_USE_ONLY.UseSSL : Settings.Certification.Common.SMTP.UseSSL;
                string user = SystemMessage ? Settings.SMTP_FOR_INTERNAL_USE_ONLY.Username : Settings.Certification.Common.SMTP.Username;
                string pass = SystemMessage ? Settings.SMTP_FOR_INTERNAL_USE_ONLY.Password : Settings.Certification.Common.SMTP.Password;
                string from = FromAddress;
                if (string.IsNullOrEmpty(from))
                    from = SystemMessage ? Settings.SMTP_FOR_INTERNAL_USE_ONLY.FromAddress : Settings.Certification.Common.SMTP.FromAddress;
                if (!string.IsNullOrEmpty(mailServer)) server = mailServer;
                if (!string.IsNullOrEmpty(userName)) user = userName;
                if (!string.IsNullOrEmpty(password)) pass = password;

                using (MailMessage mail = new MailMessage())
                {
                    mail.From = new MailAddress(from);
                    AddAddresses(mail.To, ToAddress);
                    foreach (string r in Recipients)
                        AddAddresses(mail.To, r);
                    AddAddresses(mail.CC, CC);
                    mail.Subject = Subject ?? "";
                    mail.Body = Message ?? "";
                    mail.IsBodyHtml = SendAsHTML;
                    if (Attachments != null)
                    {
                        foreach (Attachment a in Attachments)
                            mail.Attachments.Add(a);
                    }

                    using (SmtpClient client = new SmtpClient(server, port))
                    {
                        client.EnableSsl = ssl;
                        if (!SystemMessage)
                            client.Timeout = Settings.Certification.Common.SMTP.Timeout * 1000;
                        if (!string.IsNullOrEmpty(user))
                            client.Credentials = new NetworkCredential(user, pass);
                        client.Send(mail);
                    }
                }
                ResultMessage = "OK";
                return true;
            }
            catch (Exception ex)
            {
                ResultMessage = ex.Message;
                return false;
            }
        }

        // Addresses may be given several to a string, split by ';' or ','.
        private static void AddAddresses(MailAddressCollection to, string addresses)
        {
            if (string.IsNullOrWhiteSpace(addresses))
                return;
            foreach (string a in addresses.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!string.IsNullOrWhiteSpace(a))
                    to.Add(a.Trim());
            }
        }
    }
}
