using Garrora.Controls.Schedule.Core;
using Garrora.Data;
using Garrora.MSGraph.DBHelper;
using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.Linq;
using static Garrora.MSGraph.DBHelper.MSGraphDBHelper;

namespace Garrora.MSGraph
{
    /// <summary>
    /// Helpers that add attachments and notes to messages and trim recipient addresses before
    /// sending.
    /// </summary>
    public static class MessageExtension
    {
        /// <summary>
        /// Add an attachment to this message, if there are currently no attachments ensures they exist in case this is a new message
        /// </summary>
        public static void AddAttachmentFromFile(this Message msg, string file)
        {
            // Creating the collection first lets a new draft with no attachments collection accept
            // attachments.
            if (msg.Attachments == null)
            {
                msg.Attachments = new MessageAttachmentsCollectionPage();
            }
            msg.Attachments.Add(MSGraphHelper.GetFileAttachment(file));
        }

        /// <summary>
        /// Adds a list of files to the message attachments
        /// </summary>
        public static void AddAttachmentsFromFile(this Message msg, IEnumerable<string> files)
        {
            if (msg.Attachments == null)
            {
                msg.Attachments = new MessageAttachmentsCollectionPage();
            }
            foreach (var file in files)
            {
                msg.Attachments.Add(MSGraphHelper.GetFileAttachment(file));
            }
        }

        /// <summary>
        /// Adds an attachment to the message from the bytes given, and presents it as the fileName specified with the mime type specified e.g. "image/jpeg"
        /// </summary>
        public static void AddAttachmentFromBytes(this Message msg, byte[] content, string fileName, string mimeType)
        {
            if (msg.Attachments == null)
            {
                msg.Attachments = new MessageAttachmentsCollectionPage();
            }
            msg.Attachments.Add(MSGraphHelper.GetFileAttachment(content, fileName, mimeType));
        }

        /// <summary>
        /// For stream attachments up to 150mb
        /// 
        /// Adds an attachment to the draft message of the specified file name. The contents
        /// of the attachment will be filled in by a subsequent call to a SetContent call.
        /// <see href="https://docs.microsoft.com/en-us/graph/api/attachment-createuploadsession?view=graph-rest-1.0&amp;tabs=http">The API doc for send large attachments</see>
        /// 
        /// This call will create a json compliant request that references a file to be uploaded.
        /// This location is communicated to the draft message in the UploadUrl of this attachment.
        /// The caller will need to make a second HTTP request to the Upload url to fill in the 
        /// contents of the attachment.
        /// </summary>
        /// <param name="fileName">The name of the attachment in the message.</param>
        private static void AddLargeAttachmentForUploadSession(this Message msg, string fileName)
        {
            if (msg.Attachments == null)
            {
                msg.Attachments = new MessageAttachmentsCollectionPage();
            }
            // Only the name is set here; the content must be sent later through an upload session.
            msg.Attachments.Add(new ReferenceAttachment()
            {
                Name = fileName
            });

        }

        /// <summary>
        /// Appends a Garrora note to the HTML body and add any attachments garrora has
        /// </summary>
        /// <param name="msg">message to add the note to</param>
        /// <param name="note">the note to add</param>
        /// <param name="client">the client being used</param>
        public static void AppendNote(this Message msg, TNote note, MSGraphClient client)
        {
            // Body must not be null; Content may be null only in the HTML branch.
            var body = msg.Body.Content;

            //Convert to a text representation, hopefully convert images otherwise it becomes OLE or something ridiculous
            var newBody = Garrora.HTMLParser.TParseFunctions.StripHtmlGubbinsFromNote(note.Notes);
            if (msg.Body.ContentType == BodyType.Text)
            {
                //Everything to HTML
                msg.Body.ContentType = BodyType.Html;
                //Turn \r\n in the existing text into br/ tags
                msg.Body.Content = "<html><body>" + msg.Body.Content.Replace("\r\n", "\r\n<br/>") + newBody + "</body></html>";
            }
            else
            {
                //Prepend
                if (msg.Body.Content == null)
                {
                    // An empty HTML body gets a minimal body element so the index searches below
                    // find it.
                    msg.Body.Content = "<body></body>";
                }
                // The body start tag is matched in any case and with attributes; without one,
                // "<div>" is inserted at the start of the content.
                var startIndex = msg.Body.Content.IndexOf("<body", StringComparison.OrdinalIgnoreCase);
                startIndex = startIndex < 0 ? 0 : msg.Body.Content.IndexOf('>', startIndex) + 1;
                //Wrap the existing body in a new div tag and append the note after it
                msg.Body.Content = msg.Body.Content.Insert(startIndex, "<div>");
                // The end tag is looked up after the first insert, because that insert has shifted
                // every later index.
                var endIndex = msg.Body.Content.IndexOf("</body>", StringComparison.OrdinalIgnoreCase);
                if (endIndex < 0)
                {
                    endIndex = msg.Body.Content.Length;
                }
                msg.Body.Content = msg.Body.Content.Insert(endIndex, "</div>" + newBody);
            }

            //Add all attachments from the Garrora note to the outlook message
            List<DocumentModel> documents = MSGraphDBHelper.GetList<DocumentModel>(client.Context.DbConfig, Sql.Format(client.Context.DbConfig, "select * from {0} where foreignID={1} and foreignTable='{2}'  {!dad}", TDocument.DatabaseTableName, note.ID, note.DatabaseTable));
            foreach (var doc in documents)
            {
                if (msg.Attachments == null)
                {
                    msg.Attachments = new MessageAttachmentsCollectionPage();
                }

                var attachment = MSGraphHelper.GetFileAttachment(doc.Data, doc.Filename, doc.Description);
                // The file name doubles as the content ID, so inline references in the note must
                // use the file name, and duplicate file names share one ID.
                attachment.ContentId = doc.Filename;
                // The document's Description is passed as the MIME type argument.
                attachment.IsInline = true;
                msg.Attachments.Add(attachment);
            }
        }

        /// <summary>
        /// Participants created by garrora site may contain whitespace in the email which breaks the json request & email send
        /// </summary>
        public static void TrimParticipants(this Message msg)
        {
            List<Recipient> recips;
            if (msg.ToRecipients != null)
            {
                recips = msg.ToRecipients.ToList();
                // Recipients with no address are left unchanged rather than throwing.
                foreach (var r in recips.FindAll(x => x.EmailAddress?.Address != null))
                {
                    r.EmailAddress.Address = r.EmailAddress.Address.Trim();
                }
                // The list is written back so the change also holds when the collection returned a
                // copy.
                msg.ToRecipients = recips;
            }

            if (msg.CcRecipients != null)
            {
                recips = msg.CcRecipients.ToList();
                foreach (var r in recips.FindAll(x => x.EmailAddress?.Address != null))
                {
                    r.EmailAddress.Address = r.EmailAddress.Address.Trim();
                }
                msg.CcRecipients = recips;
            }

            if (msg.BccRecipients != null)
            {
                recips = msg.BccRecipients.ToList();
                foreach (var r in recips.FindAll(x => x.EmailAddress?.Address != null))
                {
                    r.EmailAddress.Address = r.EmailAddress.Address.Trim();
                }
                msg.BccRecipients = recips;
            }

            if (msg.ReplyTo != null)
            {
                recips = msg.ReplyTo.ToList();
                foreach (var r in recips.FindAll(x => x.EmailAddress?.Address != null))
                {
                    r.EmailAddress.Address = r.EmailAddress.Address.Trim();
                }
                msg.ReplyTo = recips;
            }

            if (msg.From?.EmailAddress?.Address != null)
            {
                msg.From.EmailAddress.Address = msg.From.EmailAddress.Address.Trim();
            }

            if (msg.Sender?.EmailAddress?.Address != null)
            {
                msg.Sender.EmailAddress.Address = msg.Sender.EmailAddress.Address.Trim();
            }
        }
    }
}
