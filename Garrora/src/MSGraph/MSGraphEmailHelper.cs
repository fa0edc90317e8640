/*
 * Sends HTML email through Microsoft Graph on behalf of the current user, and lists the Office 365
 * accounts that user may send from. SendMSGraph resolves the sender account, builds the message
 * from an EmailInfoContainer, adds an optional signature and attachments, and reports failures
 * through the passed TMessageResponse. GetValidO365EmailAccounts gathers the user's own accounts
 * and, with the right privilege, shared ones.
 */
using Garrora.Data;
using Garrora.Email;
using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Garrora.MSGraph
{
    public class MSGraphEmailHelper
    {
        public static async Task<bool> SendMSGraph(EmailInfoContainer emailInfo, string senderAccountName, TNote signature, TMessageResponse mr)
        {
            bool result = false;
            var msGraphClient = MSGraphManager.GetClient(TContext.Current.UserInfo.UserID, TContext.Current);
            Microsoft.Identity.Client.IAccount fromAccount = null;
            // A sender name is required; without one the method returns false and leaves mr
            // untouched.
            if (!string.IsNullOrEmpty(senderAccountName))
            {
                fromAccount = await msGraphClient.GetAccountFromUsername(senderAccountName);
            }
            else
            {
                Console.WriteLine("_SendMSGraph: no valid office 365 account in sender info");
                return false;
            }
            // Account lookup and message building happen outside the try below, so exceptions from
            // them reach the caller instead of mr.
            Microsoft.Graph.Message email = new Message()
            {
                Subject = emailInfo.Subject,
                CcRecipients = emailInfo.CC.Select(x => new Recipient { EmailAddress = new EmailAddress { Address = x } }),
                BccRecipients = emailInfo.BCC.Select(x => new Recipient { EmailAddress = new EmailAddress { Address = x } }),
                ToRecipients = emailInfo.Recipients.Select(x => new Recipient { EmailAddress = new EmailAddress { Address = x } }),
                Body = new ItemBody
                {
                    Content = emailInfo.Message,
                    ContentType = BodyType.Html
                }
            };

            if (signature != null)
            {
                // The signature is appended to the body before attachments are gathered.
                email.AppendNote(signature, msGraphClient);
            }

            List<MSGraphAttachment> attachments = new List<MSGraphAttachment>();
            try
            {
                if (emailInfo.AttachmentFilenames != null && emailInfo.AttachmentFilenames.Count >= 1)
                {
                    // Null or empty filenames are skipped; file attachments come before stream
                    // attachments in the list.
                    foreach (var f in emailInfo.AttachmentFilenames.FindAll(o => !string.IsNullOrEmpty(o)))
                    {
                        var attachment = MSGraphHelper.GetMSGraphAttachment(f);
                        attachments.Add(attachment);
                    }
                }
                if (emailInfo.StreamAttachments != null)
                {
                    foreach (var sa in emailInfo.StreamAttachments)
                    {
                        var attachment = MSGraphHelper.GetMSGraphAttachment(sa.Stream, sa.Name, sa.MimeType);
                        attachments.Add(attachment);
                    }
                }

                // result becomes true only after the send call returns without throwing.
                await msGraphClient.SendMailAsync(email, attachments, fromAccount);
                result = true;
            }
            catch (ServiceException svcex)
            {
                // For Graph service errors the inner error message is stored, or an empty string
                // if there is none.
                mr.Error = svcex.Error?.Message ?? "";
                Console.Write("_SendMSGraph: " + svcex.Message);
            }
            catch (Exception ex)
            {
                mr.Error = ex.Message;
                Console.Write("_SendMSGraph: " + ex.Message);
            }

            return result;
        }



        /// <summary>
        /// Returns the user's own accounts sorted by username, then shared accounts sorted by
        /// username after them. Example: own b, d and shared a, c give b, d, a, c, not one merged
        /// order.
        /// </summary>
        public async Task<IEnumerable<Office365Account>> GetValidO365EmailAccounts(MSGraphClient client)
        {
            var RawAccounts = await client.GetAccountsNotFromSharedClient().ConfigureAwait(false);
            List<Office365Account> myAccounts = RawAccounts.OrderBy(o => o.Username).ToList().ConvertAll(o => new Office365Account() { Account = o, Shared = false });
            // Without this privilege, the result holds only accounts marked Shared = false.
            if (TContext.Current.UserInfo.User.HasPrivilege(TConst.ePriv.Office365CanUseSharedAccounts))
            {
                RawAccounts = await client.GetAccountsFromSharedClient().ConfigureAwait(false);
                myAccounts.AddRange(RawAccounts.OrderBy(o => o.Username).ToList().ConvertAll(o => new Office365Account() { Account = o, Shared = true }));
            }

            return myAccounts;
        }
    }
}
