/*
 * Collects, for the send e-mail window, the distinct e-mail contact items of the given
 * certificates and addresses, and sends the chosen recipients an e-mail with the given files
 * attached. The constructor fills the attachments, the contact list, and the sender and subject
 * from the SMTP settings once. The window then adds to Recipients and edits Subject and
 * FromAddress, whose setters raise PropertyChanged for the bindings. SendEmail reads these at the
 * moment it is called, releases the attachment files and reports the result through OnEmailSent.
 */
using Garrora;
using Garrora.Data;
using Garrora.Messaging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Mail;

namespace WelviMex.Controls_and_Objects.Models
{
    /// <summary>
    /// The send e-mail window: the files to attach, the e-mail addresses of the contacts of the
    /// records they came from (a certificate's address and its contacts), the recipients chosen
    /// and the subject; the body is the default one of the e-mail settings. SendEmail sends it
    /// through the SMTP settings and raises OnEmailSent with whether it went and to whom.
    /// </summary>
    public class EmailModel : INotifyPropertyChanged
    {
        public delegate void OnEmailSentHandler(Tuple<bool, string> succesfullySentTo);
        public event OnEmailSentHandler OnEmailSent;

        public event PropertyChangedEventHandler PropertyChanged;

        private string _EnteredRecipentEmail = "";
        private string _Subject = "";
        private string _FromAddress;

        public List<string> Attachments { get; private set; }
        public List<TContactItem> CompanyContacts { get; private set; }
        public List<string> Recipients { get; private set; }

        public string EnteredRecipentEmail
        {
            get { return _EnteredRecipentEmail; }
            set { _EnteredRecipentEmail = value; RaisePropertyChanged(nameof(EnteredRecipentEmail)); }
        }

        public string Subject
        {
            get { return _Subject; }
            // A null subject is stored as "", so SendEmail always gets a string here; FromAddress
            // does the same.
            set { _Subject = value ?? ""; RaisePropertyChanged(nameof(Subject)); }
        }

        public string FromAddress
        {
            get { return _FromAddress; }
            set { _FromAddress = value ?? ""; RaisePropertyChanged(nameof(FromAddress)); }
        }

        public EmailModel(List<string> attachments, List<TBase> sources)
        {
            Attachments = attachments ?? new List<string>();
            Recipients = new List<string>();
            FromAddress = Settings.Certification.Common.SMTP.FromAddress;
            Subject = Settings.Certification.Common.SMTP.DefaultSubject;

            CompanyContacts = new List<TContactItem>();
            foreach (TBase source in sources ?? new List<TBase>())
            {
                TCertificateData certificate = source as TCertificateData;
                // A certificate gives the contacts of its Address; any other source is used only
                // if it is itself a TAddress, and the rest are skipped.
                TAddress address = certificate != null ? certificate.Address : source as TAddress;
                if (address == null)
                    continue;

                // The items of the address and of each of its contacts are chained into one
                // sequence; a null list counts as empty.
                IEnumerable<TContactItem> items = address.ContactItems ?? new List<TContactItem>();
                foreach (TContact contact in address.Contacts ?? new List<TContact>())
                    items = items.Concat(contact.ContactItems ?? new List<TContactItem>());

                foreach (TContactItem item in items)
                {
                    // Only e-mail items with a non-blank value are kept, and an item already added
                    // by ID is not added again, so two certificates at one address list its
                    // e-mails once.
                    if (item.ContactType == eContactMethod.Email && !string.IsNullOrWhiteSpace(item.Value) && !CompanyContacts.Any(o => o.ID == item.ID))
                        CompanyContacts.Add(item);
                }
            }
        }

        public void SendEmail()
        {
            SMTP smtp = new SMTP();
            smtp.FromAddress = FromAddress;
            smtp.Recipients.AddRange(Recipients);
            smtp.Subject = Subject;
            smtp.Message = Settings.Certification.Common.SMTP.DefaultEmailBody;
            // The files are opened as attachments here and disposed right after Send, whether or
            // not it returned true.
            smtp.Attachments = Attachments.Select(path => new Attachment(path)).ToList();

            bool sent = smtp.Send(false);
            foreach (Attachment attachment in smtp.Attachments)
                attachment.Dispose();

            OnEmailSent?.Invoke(new Tuple<bool, string>(sent, string.Join(", ", Recipients)));
        }

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
