/*
 * Builds a MailMessage from an EmailInfoContainer and sends it with an SmtpClient set up from
 * Settings.SMTP, which supplies the default sender, server, port, SSL, timeout and credentials.
 * The result goes back to the caller through the TMessageResponse it passes in. An exception
 * thrown while building or sending the message is caught and gives a false return.
 */
using System;
using System.Net;
using System.Net.Mail;

namespace Garrora.Email
{
    /// <summary>
    /// Sends an EmailInfoContainer through the SMTP server held in Settings.SMTP.
    /// </summary>
    public class SMTPEmailHelper
    {
        /// <summary>
        /// Returns true when the server took the message. On failure the reason goes to both
        /// Error and ResponseMessage of the response.
        /// </summary>
        public static bool SendSMTP_Main(EmailInfoContainer info, TMessageResponse response)
        {
            try
            {
                using (MailMessage mail = new MailMessage())
                {
                    // A null or empty Sender falls back to the configured from address; an
                    // ill-formed address throws and ends in the catch.
                    mail.From = new MailAddress(string.IsNullOrEmpty(info.Sender) ? Settings.SMTP.FromAddress : info.Sender);
                    info.Recipients?.ForEach(o => mail.To.Add(o));
                    info.CC?.ForEach(o => mail.CC.Add(o));
                    info.BCC?.ForEach(o => mail.Bcc.Add(o));
                    mail.Subject = info.Subject;
                    mail.Body = info.Message;
                    mail.IsBodyHtml = true;

                    if (info.AttachmentFilenames != null)
                    {
                        // Null or empty names are skipped, but a name of a missing file makes the
                        // Attachment constructor throw, so nothing is sent.
                        foreach (string f in info.AttachmentFilenames.FindAll(o => !string.IsNullOrEmpty(o)))
                        {
                            mail.Attachments.Add(new Attachment(f));
                        }
                    }
                    if (info.StreamAttachments != null)
                    {
                        foreach (StreamAttachment sa in info.StreamAttachments)
                        {
                            mail.Attachments.Add(new Attachment(sa.Stream, sa.Name, sa.MimeType));
                        }
                    }

                    using (SmtpClient client = new SmtpClient(Settings.SMTP.MailServer, Settings.SMTP.ServerPort))
                    {
                        client.EnableSsl = Settings.SMTP.UseSSL;
                        // The timeout setting is in seconds and SmtpClient wants milliseconds, so
                        // 30 becomes 30000.
                        client.Timeout = Settings.SMTP.Timeout * 1000;
                        // With no username set, no credentials are given to the client.
                        if (!string.IsNullOrEmpty(Settings.SMTP.Username))
                        {
                            client.Credentials = new NetworkCredential(Settings.SMTP.Username, Settings.SMTP.Password);
                        }
                        client.Send(mail);
                    }
                }
                response.ResponseMessage = "Sent";
                return true;
            }
            catch (Exception ex)
            {
                // Both fields get the exception's message, so a caller reading either one sees why
                // the send failed.
                response.Error = ex.Message;
                response.ResponseMessage = ex.Message;
                return false;
            }
        }
    }
}
