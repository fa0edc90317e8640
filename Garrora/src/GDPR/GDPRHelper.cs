/*
 * Strips personal data from a company or contact record and from the records hung off it, then
 * optionally deletes the root record. AnonymiseCompany clears the company fields, and can
 * anonymise its addresses and, through contact links on those addresses, every linked contact via
 * AnonymiseContact. It then marks the company's calls and GDPR audit rows before deleting the
 * company. AnonymiseContact likewise walks addresses, contact items, staff records, calls, users
 * and audit rows for one contact. Each record is altered the same way: the flags are relaxed,
 * fields are overwritten, it is marked Anonymised with a timestamp, flagged as changed and
 * updated.
 */
using Garrora.Data;
using Core.Exceptions;
using System;
using System.Collections.Generic;

namespace Garrora.GDPR {
    public static class GDPRHelper {
        public static void AnonymiseCompany(TCompany company, bool anonymiseAddress) {
            // When the company being anonymised is the owner company, its linked contacts are
            // treated as staff, so AnonymiseContact also clears emergency details, date of birth,
            // notes and staff records for them.
            bool isOwnerCompany = TOwnerCompany.GetID() == company.ID;

            //Anonymise the company record and archive
            company.UseLockingForThisObject = false;
            company.CanUpdateArchivedOrDeleted = true;
            company.DisablePropertyChangeChecks = true;
            company.DisablePropertyChangeNotifications = true;

            company.Type = TCompany.eCompanyType.Company;
            company.Salutation = string.Empty;
            company.Surname = string.Empty;
            company.FirstName = string.Empty;
            // Customer only gives "Anonymised Customer" and Supplier only gives "Anonymised
            // Supplier". Both or neither fall through to "Anonymised Company".
            if (company.Customer && !company.Supplier) {
                company.CompanyName = "Anonymised Customer";
            } else if (!company.Customer && company.Supplier) {
                company.CompanyName = "Anonymised Supplier";
            } else {
                company.CompanyName = "Anonymised Company";
            }

            company.Anonymised = true;
            // DateTime.Now is read separately for each record, so timestamps across one run differ
            // slightly.
            company.AnonymisedDate = DateTime.Now;
            // The plain-text form decides whether notes exist. Empty notes stay empty rather than
            // gaining placeholder text.
            if (!string.IsNullOrEmpty(company.Notes_PlainText))
                company.Notes = "Anonymised notes";
            // clear customer/ supplier account codes as much data
            company.CustomerAccountCode = "";
            company.SupplierAccountCode = "";
            // SetSomethingChanged precedes every Update in this class, so the record is written
            // even though property change checks are off.
            company.SetSomethingChanged();
            company.Update();

            //Anonymise address
            if (anonymiseAddress) {
                // Selects address rows owned by this company, e.g. ID 42 gives ForeignID = 42 and
                // ForeignTable = '[Company]'. Each address is anonymised before its contacts are
                // looked up.
                foreach (TAddress addr in TAddress.GetListSQL(Sql.Format("select * from address where ForeignID = " + company.ID + " and ForeignTable = '[Company]'"))) {
                    AnonymiseAddress(addr, false);

                    List<TContact> contacts = new List<TContact>();
                    // Contacts are reached through links whose AddressGrouping matches the
                    // address, so a contact linked to several company addresses is processed once
                    // per address.
                    foreach (TContactLink c in TContactLink.GetListSQL(Sql.Format("select * from {0} where {0}.[AddressGrouping]={1}", TContactLink.DatabaseTableName, addr.Grouping))) {
                        // A ContactID of zero or less is skipped. A contact whose record cannot be
                        // loaded is skipped silently through the empty catch.
                        if (c.ContactID > 0) {
                            try {
                                contacts.Add(new TContact(c.ContactID, TBase.eReadOptions.Any_USE_WITH_CARE));
                            } catch (RecordNotFoundException) { }
                        }
                    }

                    foreach (TContact c in contacts) {
                        // Linked contacts keep their own addresses and items anonymised but are
                        // not deleted (last argument false).
                        AnonymiseContact(c, isOwnerCompany, true, true, false);
                    }
                }
            }

            // Calls are only flagged and have their notes replaced. No other call field is
            // touched.
            foreach (TCall c in TCall.GetList<TCall>("SELECT * FROM [Call] WHERE [CompanyID] = " + company.ID.ToString())) {
                c.UseLockingForThisObject = false;
                c.CanUpdateArchivedOrDeleted = true;
                c.DisablePropertyChangeChecks = true;
                c.DisablePropertyChangeNotifications = true;

                if (!string.IsNullOrEmpty(c.Notes))
                    c.Notes = "Anonymised notes";

                c.Anonymised = true;
                c.AnonymisedDate = DateTime.Now;
                c.SetSomethingChanged();
                c.Update();
            }

            // Only audit rows for this company whose Message starts with "GDPR" are rewritten.
            // Other audit history is left as is.
            foreach (TAudit a in TAudit.GetList<TAudit>("SELECT * FROM [Audit] WHERE [TableID] = " + company.ID.ToString() + " AND [Table]='" + TCompany.DatabaseTableName + "' AND [Message] LIKE 'GDPR%'")) {
                a.UseLockingForThisObject = false;
                a.CanUpdateArchivedOrDeleted = true;
                a.DisablePropertyChangeChecks = true;
                a.DisablePropertyChangeNotifications = true;

                // An export entry keeps a wording that says an export happened. Any other GDPR
                // entry gets a generic description.
                if (a.Message == TConst.AuditType.GDPRExport.ToString())
                    a.Description = "Data for an anonymised company  was exported";
                else
                    a.Description = "Anonymised log entry for a company";

                a.Anonymised = true;
                a.AnonymisedDate = DateTime.Now;
                a.SetSomethingChanged();
                a.Update();
            }

            // The delete comes last, after the calls and audit rows keyed by this company's ID
            // have been updated.
            company.Delete();
        }

        /// <summary>
        /// Callers choose the scope: isStaff widens what is cleared, the two anonymise flags
        /// control addresses and contact items, and deleteTheContact decides whether the record
        /// survives.
        /// </summary>
        public static void AnonymiseContact(TContact contact, bool isStaff, bool anonymiseAddress, bool anonymiseContactItems, bool deleteTheContact) {
            contact.UseLockingForThisObject = false;
            contact.CanUpdateArchivedOrDeleted = true;
            contact.DisablePropertyChangeChecks = true;
            contact.DisablePropertyChangeNotifications = true;

            contact.Salutation = string.Empty;
            contact.Surname = string.Empty;
            contact.MiddleName = string.Empty;
            if (isStaff)
                contact.FirstName = "Anonymised Staff Member";
            else
                contact.FirstName = "Anonymised Contact";

            // Emergency contact, date of birth and notes are cleared only for staff. For an
            // ordinary contact the notes are kept.
            if (isStaff) {
                contact.EmergencyContact = "";
                contact.EmergencyContactTelNumber = "";
                contact.DOB = null;
                if (!string.IsNullOrEmpty(contact.Notes_PlainText))
                    contact.Notes = "Anonymised notes";
            }

            contact.Anonymised = true;
            contact.AnonymisedDate = DateTime.Now;
            contact.SetSomethingChanged();
            contact.Update();

            if (anonymiseAddress) {
                // Addresses owned directly by the contact are anonymised with the contact-address
                // layout (description set, Line1 cleared).
                foreach (TAddress a in TAddress.GetListSQL(Sql.Format("select * from address where ForeignID = " + contact.ID + " and ForeignTable = '[Contact]'"))) {
                    AnonymiseAddress(a, true);
                }
            }

            if (anonymiseContactItems) {
                // Get all contact items for a Contact and then only bring back those with values
                List<TContactItem> listContactItems = TContactItem.GetListSQL("SELECT * FROM [ContactItem] WHERE [ForeignTable]='[Contact]' AND [ForeignID]=" + contact.ID.ToString(), null)
                    .FindAll(o => (!String.IsNullOrEmpty(o.Value) || !String.IsNullOrEmpty(o.Value2)));

                foreach (TContactItem i in listContactItems) {
                    i.UseLockingForThisObject = false;
                    i.CanUpdateArchivedOrDeleted = true;
                    i.DisablePropertyChangeChecks = true;
                    i.DisablePropertyChangeNotifications = true;

                    // The replacement text names the item type, built as "Anonymised " followed by
                    // the ContactType's ToString text, while Value2 is emptied.
                    i.Value = "Anonymised " + i.ContactType.ToString();
                    i.Value2 = string.Empty;

                    i.Anonymised = true;
                    i.AnonymisedDate = DateTime.Now;
                    i.SetSomethingChanged();
                    i.Update();
                }
            }

            if (isStaff) {
                foreach (TStaffRecord r in TBase.GetList<TStaffRecord>("SELECT * FROM [StaffRecord] WHERE [ContactID] = " + contact.ID.ToString())) {
                    r.UseLockingForThisObject = false;
                    r.CanUpdateArchivedOrDeleted = true;
                    r.DisablePropertyChangeChecks = true;
                    r.DisablePropertyChangeNotifications = true;

                    if (!string.IsNullOrEmpty(r.Notes))
                        r.Notes = "Anonymised notes";
                    // The classification is reset to 0 alongside the notes.
                    r.RecordTypeClassificationID = 0;

                    r.Anonymised = true;
                    r.AnonymisedDate = DateTime.Now;
                    r.SetSomethingChanged();
                    r.Update();
                }
            }

            foreach (TCall c in TCall.GetList<TCall>("SELECT * FROM [Call] WHERE [ContactID] = " + contact.ID.ToString())) {
                c.UseLockingForThisObject = false;
                c.CanUpdateArchivedOrDeleted = true;
                c.DisablePropertyChangeChecks = true;
                c.DisablePropertyChangeNotifications = true;

                if (!string.IsNullOrEmpty(c.Notes))
                    c.Notes = "Anonymised notes";

                c.Anonymised = true;
                c.AnonymisedDate = DateTime.Now;
                c.SetSomethingChanged();
                c.Update();
            }

            // User rows pointing at this contact are only flagged Anonymised with a date. Their
            // other fields are not changed here.
            foreach (TUser u in TUser.GetList<TUser>("SELECT * FROM [User] WHERE [ForeignTable] = '[Contact]' AND [ForeignID] = " + contact.ID.ToString())) {
                u.UseLockingForThisObject = false;
                u.CanUpdateArchivedOrDeleted = true;
                u.DisablePropertyChangeChecks = true;
                u.DisablePropertyChangeNotifications = true;

                u.Anonymised = true;
                u.AnonymisedDate = DateTime.Now;
                u.SetSomethingChanged();
                u.Update();
            }

            foreach (TAudit a in TAudit.GetList<TAudit>("SELECT * FROM [Audit] WHERE [TableID] = " + contact.ID.ToString() + " AND [Table]='" + TContact.DatabaseTableName + "' AND [Message] LIKE 'GDPR%'")) {
                a.UseLockingForThisObject = false;
                a.CanUpdateArchivedOrDeleted = true;
                a.DisablePropertyChangeChecks = true;
                a.DisablePropertyChangeNotifications = true;

                if (a.Message == TConst.AuditType.GDPRExport.ToString())
                    a.Description = "Data for an anonymised " + (isStaff ? "staff member" : "contact") + " was exported";
                else
                    a.Description = "Anonymised log entry for a contact";

                a.Anonymised = true;
                a.AnonymisedDate = DateTime.Now;
                a.SetSomethingChanged();
                a.Update();
            }

            // When false, the contact stays in place as an anonymised record. AnonymiseCompany
            // always passes false.
            if (deleteTheContact)
                contact.Delete();
        }

        private static void AnonymiseAddress(TAddress a, bool istContactAddress) {
            //Have to do it this was as our Update method doesn't update all fields!
            a.UseLockingForThisObject = false;
            a.CanUpdateArchivedOrDeleted = true;
            a.DisablePropertyChangeChecks = true;
            a.DisablePropertyChangeNotifications = true;

            // Contact addresses carry the marker text in Description. Company addresses carry it
            // in Line1 and leave Description empty.
            if (istContactAddress) {
                a.Description = "Anonymised Address";
                a.Line1 = string.Empty;
            } else {
                a.Description = string.Empty;
                a.Line1 = "Anonymised Address";
            }
            a.Line2 = string.Empty;
            a.Line3 = string.Empty;
            a.Town = string.Empty;
            a.County = string.Empty;
            a.Postcode = string.Empty;

            a.Anonymised = true;
            a.AnonymisedDate = DateTime.Now;
            a.SetSomethingChanged();
            a.Update();

            // This statement rewrites every Address row sharing this Grouping, not only the loaded
            // one. It uses the contact-style layout and the database server's GETDATE() for the
            // date.
            Sql.Execute(Sql.Format("update [Address] set Description = 'Anonymised Address', Line1='', Line2='', Line3='', Town='', County='', PostCode='', Anonymised={true}, AnonymisedDate=GETDATE() WHERE [Grouping]=" + a.Grouping.ToString()));

            // Get all contact items for an Address and then only bring back those with values
            List<TContactItem> listContactItems = TContactItem.GetListSQL("SELECT * FROM [ContactItem] WHERE [ForeignTable]='[Address]' AND [ForeignGrouping]=" + a.Grouping.ToString(), null)
                .FindAll(o => (!String.IsNullOrEmpty(o.Value) || !String.IsNullOrEmpty(o.Value2)));

            foreach (TContactItem i in listContactItems) {
                i.UseLockingForThisObject = false;
                i.CanUpdateArchivedOrDeleted = true;
                i.DisablePropertyChangeChecks = true;
                i.DisablePropertyChangeNotifications = true;

                // Each remaining item's Value becomes "Anonymised " plus its type text, and Value2
                // is emptied, as for contact items.
                i.Value = "Anonymised " + i.ContactType.ToString();
                i.Value2 = string.Empty;

                i.Anonymised = true;
                i.AnonymisedDate = DateTime.Now;
                i.SetSomethingChanged();
                i.Update();
            }
        }
    }

}
