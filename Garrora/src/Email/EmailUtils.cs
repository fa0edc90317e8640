/*
 * Records an outgoing email as completed call records. When the object the email was about has
 * calls, one call per distinct recipient contact is linked to that object; otherwise a single call
 * is linked to the parent company or the object's company. Each call's notes hold the message
 * followed by one line per recipient address.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;
using System.Web.Configuration;
using System.Web;
using Garrora.Interfaces;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography.X509Certificates;

namespace Garrora.Email
{
    public class EmailUtils
    {
        public static void AddCommsRecordForEmail(TBase baseObject, TCompany parentCompany, List<Tuple<int, string>> emailRecipients, string message, TCommunicationTemplate emailTemplate, TPrintTemplate printTemplate)
        {
            List<int> contactIDs = new List<int>();

            // Works on a copy, so removing entries leaves the caller's list intact.
            List<Tuple<int, string>> innerEmailRecipients = new List<Tuple<int, string>>(emailRecipients);

            // Entries with contact ID 0 are dropped only when other IDs are present: IDs 0, 5, 5
            // leave 5, 5, while IDs 0, 0 are kept.
            if (innerEmailRecipients.Select(o => o.Item1).Distinct().ToList().Count > 1)
            {
                innerEmailRecipients.RemoveAll(o => o.Item1 == 0);
            }

            if (baseObject is IHasCalls)
            {
                foreach (Tuple<int, string> email in innerEmailRecipients)
                {
                    // Each contact gets one call, so IDs 5, 5 produce a single call.
                    if (!contactIDs.Contains(email.Item1))
                    {
                        contactIDs.Add(email.Item1);

                        TCall call = new TCall(TCall.eCallType.Call);
                        call.Add();
                        call.TypeClassificationID = EnumToClassification.GetClassificationFromEnum(eContactMethod.Email, "Communication Type").ID;
                        call.Outgoing = true;
                        if (baseObject is IHasCompany && ((IHasCompany)baseObject).Company != null)
                        {
                            call.Company = ((IHasCompany)baseObject).Company;
                        }
                        // A recipient with ID 0 leaves ContactID unset.
                        if (email.Item1 > 0)
                        {
                            call.ContactID = email.Item1;
                        }
                        if (emailTemplate != null)
                        {
                            call.CommunicationTemplateTitle = emailTemplate.Title;
                        }
                        if (printTemplate != null)
                        {
                            call.PrintTemplateTitle = printTemplate.Description;
                        }
                        call.CommunicationType = eContactMethod.Email;

                        // The call is linked to the object the email was about, by its table name
                        // and ID.
                        call.ForeignTable = baseObject._databaseTableName;
                        call.ForeignID = baseObject.ID;

                        // Stamped with the current local time and marked complete.
                        call.CallDateAndTime = DateTime.Now;
                        call.Complete = true;
                        call.AssignedContactID = TBase.GetUserInfo().User.ContactID;

                        call.Notes = message;

                        if (baseObject != null)
                        {
                            // The lines come from the original emailRecipients, so every address
                            // is listed, including entries removed earlier and those of other
                            // contacts.
                            foreach (string emailText in emailRecipients.Select(o => o.Item2))
                            {
                                call.Notes = call.Notes + @"<p>" + baseObject.ToString() + " email sent </br>sent to: " + emailText + "</p>";
                            }
                        }

                        call.Update();
                    }
                }
            }
            else if (parentCompany != null || baseObject is IHasCompany)
            {
                // A passed parentCompany takes precedence over the object's own company; if both
                // are null, no call is made.
                TCompany company = parentCompany != null ? parentCompany : ((IHasCompany)baseObject).Company;
                if (company != null)
                {
                    TCall call = new TCall(TCall.eCallType.Call);
                    call.Add();
                    if (emailTemplate != null)
                    {
                        call.CommunicationTemplateTitle = emailTemplate.Title;
                    }
                    if (printTemplate != null)
                    {
                        call.PrintTemplateTitle = printTemplate.Description;
                    }
                    call.TypeClassificationID = EnumToClassification.GetClassificationFromEnum(eContactMethod.Email, "Communication Type").ID;
                    call.Outgoing = true;
                    call.Company = company;
                    call.AssignedContactID = TBase.GetUserInfo().User.ContactID;

                    // Here the call is linked to the company rather than to the object the email
                    // was about.
                    call.ForeignTable = company._databaseTableName;
                    call.ForeignID = company.ID;

                    call.CallDateAndTime = DateTime.Now;
                    call.Complete = true;

                    // A contact object is also attached to the call as its contact.
                    if (baseObject is TContact)
                    {
                        call.Contact = (TContact)baseObject;
                    }

                    call.Notes = message;

                    // With a null baseObject, for example when only parentCompany is given, the
                    // notes hold just the message.
                    if (baseObject != null)
                    {
                        foreach (string emailText in emailRecipients.Select(o => o.Item2))
                        {
                            call.Notes = call.Notes + @"<p>" + baseObject.ToString() + " email sent </br>sent to: " + emailText + "</p>";
                        }
                    }

                    call.Update();
                }
            }
        }
    }
}
