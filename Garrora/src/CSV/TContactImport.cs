/*
 * Imports contacts onto existing company sites. Each row names a site by reference or by
 * description, as ImportOptions.LinkBy selects, and a new contact is added to that site and filled
 * from the row. A row whose site cannot be found produces a warning and no record. Any address
 * columns become a separate address tied to the new contact by foreign ID and table. Both the
 * looked-up site and that address go into _addresses, so SaveSpecific updates contacts first and
 * addresses after, and CancelSpecific cancels them in the same order.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;
namespace Garrora.CSV
{
    /// <summary>
    /// Contact importer over TImportBase; each row is linked to a site rather than matched against
    /// existing contacts.
    /// </summary>
    public class TContactImport : TImportBase<TContact>
    {
        /// <summary>
        /// Holds the sites that rows attached contacts to, plus contact addresses built from
        /// address columns. A site is added once per row that uses it, so three rows for one site
        /// put it here three times.
        /// </summary>
        private List<TAddress> _addresses;
        public TContactImport()
        {
            _addresses = new List<TAddress>();
            ClassificationsInMemory = new List<TClassification>();
            ClassificationLinksInMemory = new List<TClassificationLink>();
        }
        /// <summary>
        /// Choices for the column used to find a row's site; SiteForValue compares LinkBy against
        /// these exact descriptions.
        /// </summary>
        public override List<LinkFieldInfo> LinkFields
        {
            get
            {
                return new List<LinkFieldInfo>()
                {
                    new LinkFieldInfo()
                    {
                        Description = "Site Reference",
                        Default = true
                    },
                    new LinkFieldInfo()
                    {
                        Description = "Site Description"
                    }
                };
            }
        }
        public override TContact ProcessImportDictionary(Dictionary<string, string> dictionary)
        {
            // The row's value in the column named by LinkBy is the site key.
            string value = ValueForKey(dictionary, this.ImportOptions.LinkBy, true);
            TAddress site = SiteForValue(value);
            if (site == null)
            {
                AddWarning(string.Format("Could not find site {0}", value), "No action taken");
                return null;
            }
            TContact contact = null;
            site.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
            // The site is tracked so that SaveSpecific updates it and CancelSpecific cancels it
            // along with the new contact.
            _addresses.Add(site);
            contact = site.AddContact();
            contact.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
            CurrentRecord = contact;
            // Salutation and names are assigned without a presence check, unlike the optional
            // columns below.
            contact.Salutation = ValueForKey(dictionary, "Salutation", true);
            contact.FirstName = ValueForKey(dictionary, "First Name", true);
            contact.Surname = ValueForKey(dictionary, "Surname", true);
            if (dictionary.ContainsKey("Position"))
            {
                contact.Position = ValueForKey(dictionary, "Position", true);
            }
            // Nullable so MainAddressContact changes only when the row has a Main Contact column;
            // a false value there still clears the flag.
            bool? mainContact = null;
            if (dictionary.ContainsKey("Main Contact"))
            {
                mainContact = SetSafeBoolForValue(ValueForKey(dictionary, "Main Contact", true));
                // Before this contact becomes main, every other contact on the same parent site,
                // picked out by a different ID, gets the import switch applied too.
                if (mainContact.Value)
                {
                    foreach (TContact otherContact in ((TAddress)contact.ParentObject).Contacts.FindAll(delegate (TContact o)
                    {
                        return o.ID != contact.ID;
                    }))
                    {
                        otherContact.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
                    }
                }
            }
            if (mainContact.HasValue)
            {
                contact.MainAddressContact = mainContact.Value;
            }
            if (dictionary.ContainsKey("Invoice Contact"))
            {
                contact.InvoiceAddressContact = SetSafeBoolForValue(ValueForKey(dictionary, "Invoice Contact", true));
            }
            if (dictionary.ContainsKey("Engineer"))
            {
                contact.Engineer = SetSafeBoolForValue(ValueForKey(dictionary, "Engineer", true));
            }
            if (dictionary.ContainsKey("Tel"))
            {
                AddContactItemForContactMethod(eContactMethod.Telephone, ValueForKey(dictionary, "Tel", true), contact);
            }
            if (dictionary.ContainsKey("Fax"))
            {
                AddContactItemForContactMethod(eContactMethod.Fax, ValueForKey(dictionary, "Fax", true), contact);
            }
            if (dictionary.ContainsKey("Mobile"))
            {
                AddContactItemForContactMethod(eContactMethod.Mobile, ValueForKey(dictionary, "Mobile", true), contact);
            }
            if (dictionary.ContainsKey("Email"))
            {
                AddContactItemForContactMethod(eContactMethod.Email, ValueForKey(dictionary, "Email", true), contact);
            }
            if (dictionary.ContainsKey("Website"))
            {
                AddContactItemForContactMethod(eContactMethod.URL, ValueForKey(dictionary, "Website", true), contact);
            }
            if (dictionary.ContainsKey("Notes"))
            {
                contact.Notes = ValueForKey(dictionary, "Notes", true);
            }
            // Runs last, after the contact is filled, because the address it builds reads the
            // contact's ID.
            ProcessContactAddressForDictionary(dictionary, contact);
            return contact;
        }
        /// <summary>
        /// Turns the link value into a site. A LinkBy other than the two exact descriptions leaves
        /// the ID at 0, and that ID is still passed to ItemForID.
        /// </summary>
        private TAddress SiteForValue(string value)
        {
            int ID = 0;
            if (this.ImportOptions.LinkBy.Equals("Site Description"))
            {
                ID = TAddress.GetIDForDescription_CompanySiteOnly(value);
            }
            else if (this.ImportOptions.LinkBy.Equals("Site Reference"))
            {
                ID = TAddress.GetIDForReference_CompanySiteOnly(value);
            }
            return ItemForID<TAddress>(ID, false);
        }
        /// <summary>
        /// Builds an address owned by the contact, linked through ForeignID and ForeignTable, and
        /// tracks it only when it is not empty.
        /// </summary>
        private void ProcessContactAddressForDictionary(Dictionary<string, string> dictionary, TContact contact)
        {
            TAddress contactAddress = new TAddress();
            contactAddress.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
            contactAddress.Add();
            contactAddress.ForeignID = contact.ID;
            contactAddress.ForeignTable = TContact.DatabaseTableName;
            if (dictionary.ContainsKey("Address Description"))
            {
                contactAddress.Description = ValueForKey(dictionary, "Address Description", true);
            }
            if (dictionary.ContainsKey("Address Line 1"))
            {
                contactAddress.Line1 = ValueForKey(dictionary, "Address Line 1", true);
            }
            if (dictionary.ContainsKey("Address Line 2"))
            {
                contactAddress.Line2 = ValueForKey(dictionary, "Address Line 2", true);
            }
            if (dictionary.ContainsKey("Address Line 3"))
            {
                contactAddress.Line3 = ValueForKey(dictionary, "Address Line 3", true);
            }
            if (dictionary.ContainsKey("Address Town"))
            {
                contactAddress.Town = ValueForKey(dictionary, "Address Town", true);
            }
            if (dictionary.ContainsKey("Address Postcode"))
            {
                // The postcode is uppercased with the current culture, so "ab1 2cd" is stored as
                // "AB1 2CD".
                contactAddress.Postcode = ValueForKey(dictionary, "Address Postcode", true).ToUpper();
            }
            if (dictionary.ContainsKey("Address County"))
            {
                contactAddress.County = ValueForKey(dictionary, "Address County", true);
            }
            TCountry country = null;
            if (dictionary.ContainsKey("Address Country"))
            {
                country = CountryForValue(ValueForKey(dictionary, "Address Country", true), true);
                if (country != null)
                {
                    contactAddress.CountryCode = country.Code;
                }
            }
            if (dictionary.ContainsKey("Address Tel"))
            {
                // Unlike the company import, phone, mobile, fax, email and website are plain
                // fields on this address rather than contact items.
                contactAddress.Telephone = ValueForKey(dictionary, "Address Tel", true);
            }
            if (dictionary.ContainsKey("Address Mobile"))
            {
                contactAddress.Mobile = ValueForKey(dictionary, "Address Mobile", true);
            }
            if (dictionary.ContainsKey("Address Fax"))
            {
                contactAddress.Fax = ValueForKey(dictionary, "Address Fax", true);
            }
            if (dictionary.ContainsKey("Address Email"))
            {
                contactAddress.EmailAddress = ValueForKey(dictionary, "Address Email", true);
            }
            if (dictionary.ContainsKey("Address Website"))
            {
                contactAddress.URL = ValueForKey(dictionary, "Address Website", true);
            }
            // Only AddressOneLine decides here; description and the phone fields are not checked
            // separately, unlike the company import's test.
            if (AddressIsEmpty(contactAddress))
            {
                contactAddress.Cancel();
                contactAddress = null;
                return;
            }
            _addresses.Add(contactAddress);
        }
        private bool AddressIsEmpty(TAddress address)
        {
            return string.IsNullOrEmpty(address.AddressOneLine);
        }
        /// <summary>
        /// Contacts are updated before addresses. Each tracked address has the import switch
        /// applied to all its contact links, deleted ones included, before its own Update.
        /// </summary>
        public override void SaveSpecific()
        {
            foreach (TContact contact in ImportItems)
            {
                contact.Update();
                FireItemSavedHandler(contact);
            }
            foreach (TAddress address in _addresses)
            {
                foreach (TContactLink link in address.ContactLinks_IncludingDeleted)
                {
                    link.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
                }
                address.Update();
                FireItemSavedHandler(address);
            }
        }
        /// <summary>
        /// Cancels the new contacts, then every tracked address, which covers the looked-up sites
        /// as well as new contact addresses.
        /// </summary>
        public override void CancelSpecific()
        {
            foreach (TContact contact in ImportItems)
            {
                contact.Cancel();
                FireItemCanceledHandler(contact);
            }
            foreach (TAddress address in _addresses)
            {
                address.Cancel();
                FireItemCanceledHandler(address);
            }
        }
        /// <summary>
        /// Always returns -1 whatever the value, so no value maps to an existing contact ID.
        /// </summary>
        public override int RecordIDForValue(string value)
        {
            return -1;
        }
        /// <summary>
        /// Example: three rows for one site, each with address columns, give 3 contacts plus 6
        /// address entries (three site entries and three contact addresses), so 9 before
        /// classifications.
        /// </summary>
        public override int TotalRecords()
        {
            return ImportItems.Count + _addresses.Count + ClassificationsInMemory.Count + ClassificationLinksInMemory.Count;
        }
    }
}
