/*
 * Turns each CSV row, given as a column-name-to-value dictionary, into a company record, either
 * reusing an existing company or creating one, together with its main and invoice addresses and
 * its main and invoice contacts. ProcessImportDictionary finds or makes the company through
 * ItemForImportOptions and stores it in CurrentRecord, then copies only the columns the row
 * contains. MainAddress, InvoiceAddress, MainContact and InvoiceContact read CurrentRecord so they
 * can reuse what the company already has. They cancel anything the row leaves empty and record
 * newly created addresses and contacts in _addresses and _contacts. ProcessAddressesAndContacts
 * then hangs the surviving contacts on the surviving addresses, and SaveSpecific and
 * CancelSpecific later walk those lists to update or cancel everything built during the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrora;
using Garrora.Data;
namespace Garrora.CSV
{
    /// <summary>
    /// Company importer over TImportBase; the members below override base hooks for duplicate
    /// matching, building one company per row, saving, cancelling and counting.
    /// </summary>
    public class TCompanyImport : TImportBase<TCompany>
    {
        /// <summary>
        /// New contacts created while building rows; contacts the company already had are reused
        /// and never added here. SaveSpecific updates and CancelSpecific cancels each entry.
        /// </summary>
        private List<TContact> _contacts;
        /// <summary>
        /// New addresses created for main or invoice details; reused addresses stay out of this
        /// list, so only these are saved, cancelled or deleted by the address loops in SaveSpecific
        /// and CancelSpecific.
        /// </summary>
        private List<TAddress> _addresses;
        /// <summary>
        /// Starts the run with empty tracking lists; the classification lists are base-class
        /// members whose Count TotalRecords reads, so they are created here too.
        /// </summary>
        public TCompanyImport()
        {
            _addresses = new List<TAddress>();
            _contacts = new List<TContact>();
            ClassificationsInMemory = new List<TClassification>();
            ClassificationLinksInMemory = new List<TClassificationLink>();
        }
        /// <summary>
        /// Columns a user can choose for matching incoming rows against existing companies, with
        /// Company Name as the default. RecordIDForValue compares the chosen description with the
        /// literal "Company Name", so renaming either entry changes which lookup runs.
        /// </summary>
        public override List<DuplicateFieldInfo> DuplicateFields
        {
            get
            {
                return new List<DuplicateFieldInfo>()
                {
                    new DuplicateFieldInfo()
                    {
                        Description = "Company Name",
                        Default = true
                    },
                    new DuplicateFieldInfo()
                    {
                        Description = "Customer Account Code"
                    }
                };
            }
        }
        /// <summary>
        /// Builds or updates one company from a row and returns it, or returns null when
        /// ItemForImportOptions yields no company for the row under the chosen duplicate field.
        /// </summary>
        public override TCompany ProcessImportDictionary(Dictionary<string, string> dictionary)
        {
            // The company type is parsed before the company is located, but it is only applied
            // further down when the row has a Company Type column.
            TCompany.eCompanyType companyType = CompanyTypeForValue(ValueForKey(dictionary, "Company Type", true));
            string field = this.ImportOptions.DuplicateField;
            // Looks up or creates the company using the duplicate field from ImportOptions; a null
            // result means the row is skipped and no address or contact is built.
            TCompany item = ItemForImportOptions<TCompany>(this.ImportOptions, dictionary, field);
            if (item == null)
            {
                return null;
            }
            item.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();

            // Must be set before the address and contact helpers run, because each of them
            // searches CurrentRecord for an existing main or invoice entry to reuse.
            CurrentRecord = item;

            // Every field below is written only when its column exists, so for a matched existing
            // company an absent column leaves the stored value untouched, while a present but
            // blank column is still assigned whatever ValueForKey returns.
            if (dictionary.ContainsKey("Company Name"))
            {
                item.CompanyName = ValueForKey(dictionary, "Company Name", true);
            }
            if (dictionary.ContainsKey("Customer Account Code"))
            {
                item.CustomerAccountCode = ValueForKey(dictionary, "Customer Account Code", true);
            }
            if (dictionary.ContainsKey("Supplier Account Code"))
            {
                item.SupplierAccountCode = ValueForKey(dictionary, "Supplier Account Code", true);
            }
            if (dictionary.ContainsKey("FirstName"))
            {
                item.FirstName = ValueForKey(dictionary, "FirstName", true);
            }
            if (dictionary.ContainsKey("Surname"))
            {
                item.Surname = ValueForKey(dictionary, "Surname", true);
            }
            if (dictionary.ContainsKey("Salutation"))
            {
                item.Salutation = ValueForKey(dictionary, "Salutation", true);
            }
            if (dictionary.ContainsKey("Currency (ISO 4217)"))
            {
                item.Currency = CurrencyForValue(ValueForKey(dictionary, "Currency (ISO 4217)", true));
            }
            if (dictionary.ContainsKey("Terms"))
            {
                // Terms and Credit Limit go through the SetSafe converters rather than being
                // assigned as raw text; the boolean flags further down do the same with
                // SetSafeBoolForValue.
                item.Terms = SetSafeIntForValue(ValueForKey(dictionary, "Terms", true));
            }
            if (dictionary.ContainsKey("Credit Limit"))
            {
                item.CreditLimit = SetSafeDecimalForValue(ValueForKey(dictionary, "Credit Limit", true));
            }
            if (dictionary.ContainsKey("VAT Number"))
            {
                item.VATNumber = ValueForKey(dictionary, "VAT Number", true);
            }
            if (dictionary.ContainsKey("Customer Nominal Code"))
            {
                item.CustomerNominalCode = ValueForKey(dictionary, "Customer Nominal Code", true);
            }
            if (dictionary.ContainsKey("Supplier Nominal Code"))
            {
                item.SupplierNominalCode = ValueForKey(dictionary, "Supplier Nominal Code", true);
            }
            if (dictionary.ContainsKey("Notes"))
            {
                item.Notes = ValueForKey(dictionary, "Notes", true);
            }
            if (dictionary.ContainsKey("Customer"))
            {
                item.Customer = SetSafeBoolForValue(ValueForKey(dictionary, "Customer", true));
            }
            if (dictionary.ContainsKey("Supplier"))
            {
                item.Supplier = SetSafeBoolForValue(ValueForKey(dictionary, "Supplier", true));
            }
            if (dictionary.ContainsKey("Subcontractor"))
            {
                item.CustomerType_SubContractor = SetSafeBoolForValue(ValueForKey(dictionary, "Subcontractor", true));
            }
            if (dictionary.ContainsKey("Designer"))
            {
                item.CustomerType_Designer = SetSafeBoolForValue(ValueForKey(dictionary, "Designer", true));
            }
            if (dictionary.ContainsKey("Installer"))
            {
                item.CustomerType_Installer = SetSafeBoolForValue(ValueForKey(dictionary, "Installer", true));
            }
            if (dictionary.ContainsKey("Other"))
            {
                item.Other = SetSafeBoolForValue(ValueForKey(dictionary, "Other", true));
            }
            if (dictionary.ContainsKey("Account Manager"))
            {
                // AccountManagerForValue returns null when no staff name matches, so an unmatched
                // name clears the account manager.
                item.AccountManager = AccountManagerForValue(ValueForKey(dictionary, "Account Manager", true));
            }
            if (dictionary.ContainsKey("Company Type"))
            {
                item.Type = companyType;
            }
            // The addresses are built before the contacts, and all four must exist before
            // ProcessAddressesAndContacts decides which contact sits on which address. Any of the
            // four may come back null when the row leaves it empty.
            TAddress mainAddress = MainAddress(dictionary);
            TAddress invoiceAddress = InvoiceAddress(dictionary);
            TContact mainContact = MainContact(dictionary);
            TContact invoiceContact = InvoiceContact(dictionary);

            ProcessAddressesAndContacts(mainAddress, invoiceAddress, mainContact, invoiceContact, item);
            return item;
        }
        /// <summary>
        /// Attaches the surviving contacts to the surviving addresses. A lone contact, main or
        /// invoice, goes on the chosen address and is flagged both main and invoice contact; with
        /// two contacts the main one gets only the main flag and the invoice one only the invoice
        /// flag. The main address is chosen whenever it exists, except for the invoice contact when
        /// both addresses and both contacts exist. When neither address or neither contact
        /// survives, nothing is attached.
        /// </summary>
        private void ProcessAddressesAndContacts(TAddress mainAddress, TAddress invoiceAddress, TContact mainContact, TContact invoiceContact, TCompany company)
        {
            bool thereIsMainAddress = mainAddress != null;
            bool thereIsInvoiceAddress = invoiceAddress != null;
            bool onlyMainAddress = thereIsMainAddress == true && thereIsInvoiceAddress == false;
            bool onlyInvoiceAddress = thereIsMainAddress == false && thereIsInvoiceAddress == true;
            bool mainAndInvoiceAddress = thereIsMainAddress == true && thereIsInvoiceAddress == true;
            bool thereIsMainContact = mainContact != null;
            bool thereIsInvoiceContact = invoiceContact != null;
            bool onlyMainContact = thereIsMainContact == true && thereIsInvoiceContact == false;
            bool onlyInvoiceContact = thereIsMainContact == false && thereIsInvoiceContact == true;
            bool mainAndInvoiceContact = thereIsMainContact == true && thereIsInvoiceContact == true;
            if (onlyMainAddress)
            {
                if (onlyMainContact)
                {
                    AddContact(mainContact, mainAddress, true, true);
                    return;
                }
                if (onlyInvoiceContact)
                {
                    AddContact(invoiceContact, mainAddress, true, true);
                    return;
                }
                if (mainAndInvoiceContact)
                {
                    AddContact(mainContact, mainAddress, true, false);
                    AddContact(invoiceContact, mainAddress, false, true);
                    return;
                }
            }
            else if (mainAndInvoiceAddress)
            {
                if (onlyMainContact)
                {
                    AddContact(mainContact, mainAddress, true, true);
                    return;
                }
                // With both addresses but only an invoice contact, the contact still goes on the
                // main address, not the invoice one, and carries both flags.
                if (onlyInvoiceContact)
                {
                    AddContact(invoiceContact, mainAddress, true, true);
                    return;
                }
                // This is the only case that splits the two contacts across the two addresses.
                if (mainAndInvoiceContact)
                {
                    AddContact(mainContact, mainAddress, true, false);
                    AddContact(invoiceContact, invoiceAddress, false, true);
                    return;
                }
            }
            else if (onlyInvoiceAddress)
            {
                // With no main address, whichever contacts exist all go on the invoice address.
                if (onlyMainContact)
                {
                    AddContact(mainContact, invoiceAddress, true, true);
                    return;
                }
                if (onlyInvoiceContact)
                {
                    AddContact(invoiceContact, invoiceAddress, true, true);
                    return;
                }
                if (mainAndInvoiceContact)
                {
                    AddContact(mainContact, invoiceAddress, true, false);
                    AddContact(invoiceContact, invoiceAddress, false, true);
                    return;
                }
            }
        }
        /// <summary>
        /// Adds an address to the company with the given main and invoice flags, unless the
        /// company's Addresses list already holds that same object, so repeated calls cannot attach
        /// it twice.
        /// </summary>
        private void AddAddressToCompany(TAddress address, TCompany company, bool mainAddress, bool invoiceAddress)
        {
            if (company.Addresses.Contains(address))
            {
                return;
            }
            company.AddAddress(address, mainAddress, invoiceAddress);
        }
        /// <summary>
        /// Parents a contact to an address and sets its main and invoice flags. It then adds the
        /// contact and a new TContactLink, carrying the address grouping and the contact ID, to the
        /// address's including-deleted collections.
        /// </summary>
        private void AddContact(TContact contact, TAddress address, bool mainContact, bool invoiceContact)
        {
            // Don't add a contact we already have
            if (contact.IsDraft == false)
            {
                return;
            }
            contact.ParentObject = address;
            contact.MainAddressContact = mainContact;
            contact.InvoiceAddressContact = invoiceContact;
            address.Contacts_IncludingDeleted.Add(contact);
            TContactLink link = new TContactLink();
            link.AddressGrouping = address.Grouping;
            link.ContactID = contact.ID;
            link.ParentObject = address;
            address.ContactLinks_IncludingDeleted.Add(link);
        }
        /// <summary>
        /// Reuses the company's existing main address or creates a new one, fills it from the (Main
        /// Address) columns and returns it. When the result holds too little to keep, it cancels
        /// the address, raises a warning and returns null instead.
        /// </summary>
        private TAddress MainAddress(Dictionary<string, string> dictionary)
        {
            TAddress address;
            TAddress mainAddress;
            mainAddress = CurrentRecord.Addresses.Find(delegate (TAddress o)
            {
                return o.MainAddress == true;
            });
            if (mainAddress != null)
            {
                address = mainAddress;
            }
            else
            {
                address = new TAddress();
                address.Add();
            }
            address.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
            if (dictionary.ContainsKey("(Main Address)Description"))
            {
                address.Description = ValueForKey(dictionary, "(Main Address)Description", true);
            }
            if (dictionary.ContainsKey("(Main Address)Reference"))
            {
                address.Reference = ValueForKey(dictionary, "(Main Address)Reference", true);
            }
            if (dictionary.ContainsKey("(Main Address)Line1"))
            {
                address.Line1 = ValueForKey(dictionary, "(Main Address)Line1", true);
            }
            if (dictionary.ContainsKey("(Main Address)Line2"))
            {
                address.Line2 = ValueForKey(dictionary, "(Main Address)Line2", true);
            }
            if (dictionary.ContainsKey("(Main Address)Line3"))
            {
                address.Line3 = ValueForKey(dictionary, "(Main Address)Line3", true);
            }
            if (dictionary.ContainsKey("(Main Address)Town"))
            {
                address.Town = ValueForKey(dictionary, "(Main Address)Town", true);
            }
            if (dictionary.ContainsKey("(Main Address)Postcode"))
            {
                address.Postcode = ValueForKey(dictionary, "(Main Address)Postcode", true);
            }
            if (dictionary.ContainsKey("(Main Address)County"))
            {
                address.County = ValueForKey(dictionary, "(Main Address)County", true);
            }
            TCountry mainCountry = null;
            if (dictionary.ContainsKey("(Main Address)Country"))
            {
                // An unresolved country leaves CountryCode as it was, whether that is a new
                // address's initial value or an existing address's stored code.
                mainCountry = CountryForValue(ValueForKey(dictionary, "(Main Address)Country", true), true);
            }
            if (mainCountry != null)
            {
                address.CountryCode = mainCountry.Code;
            }
            if (dictionary.ContainsKey("(Main Address)Tel"))
            {
                // Phone, fax, mobile, email and website become contact items on the address
                // through AddContactItemForContactMethod rather than plain fields.
                AddContactItemForContactMethod(eContactMethod.Telephone, ValueForKey(dictionary, "(Main Address)Tel", true), address);
            }
            if (dictionary.ContainsKey("(Main Address)Fax"))
            {
                AddContactItemForContactMethod(eContactMethod.Fax, ValueForKey(dictionary, "(Main Address)Fax", true), address);
            }
            if (dictionary.ContainsKey("(Main Address)Mobile"))
            {
                AddContactItemForContactMethod(eContactMethod.Mobile, ValueForKey(dictionary, "(Main Address)Mobile", true), address);
            }
            if (dictionary.ContainsKey("(Main Address)Email"))
            {
                AddContactItemForContactMethod(eContactMethod.Email, ValueForKey(dictionary, "(Main Address)Email", true), address);
            }
            if (dictionary.ContainsKey("(Main Address)Website"))
            {
                AddContactItemForContactMethod(eContactMethod.URL, ValueForKey(dictionary, "(Main Address)Website", true), address);
            }
            address.MainAddress = true;
            // For example, an address with no description, lines or reference but with a Tel value
            // still counts as empty.
            if (AddressIsEmpty(address))
            {
                // This also cancels a reused main address when it turns out empty; the caller then
                // gets null, and no contact is placed on a main address.
                address.Cancel();
                address = null;
                AddWarning(string.Format("Not enough address details provided for Main Address of {0}, please add Description, Line 1, 2 or 3 OR Reference", CurrentRecord.Description), "", ImportWarning.eImportWarningLevel.Normal);
            }
            else if (mainAddress == null)
            {
                // Only a newly created address is tracked and attached with the main flag; a
                // reused one already belongs to the company.
                _addresses.Add(address);
                CurrentRecord.AddAddress(address, true, false);
            }
            return address;
        }
        /// <summary>
        /// Mirrors MainAddress for the (Invoice Address) columns, with three differences. The new
        /// TAddress is built up front and discarded if an existing invoice address is found, an
        /// empty result raises no warning, and a new address is attached with only the invoice
        /// flag.
        /// </summary>
        private TAddress InvoiceAddress(Dictionary<string, string> dictionary)
        {
            TAddress address = new TAddress();
            TAddress invoiceAddress;
            invoiceAddress = CurrentRecord.Addresses.Find(delegate (TAddress o)
            {
                return o.InvoiceAddress == true;
            });
            if (invoiceAddress != null)
            {
                address = invoiceAddress;
            }
            else
            {
                address.Add();
            }
            if (dictionary.ContainsKey("(Invoice Address)Description"))
            {
                address.Description = ValueForKey(dictionary, "(Invoice Address)Description", true);
            }
            if (dictionary.ContainsKey("(Invoice Address)Reference"))
            {
                address.Reference = ValueForKey(dictionary, "(Invoice Address)Reference", true);
            }
            if (dictionary.ContainsKey("(Invoice Address)Line1"))
            {
                address.Line1 = ValueForKey(dictionary, "(Invoice Address)Line1", true);
            }
            if (dictionary.ContainsKey("(Invoice Address)Line2"))
            {
                address.Line2 = ValueForKey(dictionary, "(Invoice Address)Line2", true);
            }
            if (dictionary.ContainsKey("(Invoice Address)Line3"))
            {
                address.Line3 = ValueForKey(dictionary, "(Invoice Address)Line3", true);
            }
            if (dictionary.ContainsKey("(Invoice Address)Town"))
            {
                address.Town = ValueForKey(dictionary, "(Invoice Address)Town", true);
            }
            if (dictionary.ContainsKey("(Invoice Address)Postcode"))
            {
                address.Postcode = ValueForKey(dictionary, "(Invoice Address)Postcode", true);
            }
            if (dictionary.ContainsKey("(Invoice Address)County"))
            {
                address.County = ValueForKey(dictionary, "(Invoice Address)County", true);
            }
            TCountry invoiceCountry = null;
            if (dictionary.ContainsKey("(Invoice Address)Country"))
            {
                invoiceCountry = CountryForValue(ValueForKey(dictionary, "(Invoice Address)Country", true), true);
            }
            if (invoiceCountry != null)
            {
                address.CountryCode = invoiceCountry.Code;
            }
            if (dictionary.ContainsKey("(Invoice Address)Tel"))
            {
                AddContactItemForContactMethod(eContactMethod.Telephone, ValueForKey(dictionary, "(Invoice Address)Tel", true), address);
            }
            if (dictionary.ContainsKey("(Invoice Address)Fax"))
            {
                AddContactItemForContactMethod(eContactMethod.Fax, ValueForKey(dictionary, "(Invoice Address)Fax", true), address);
            }
            if (dictionary.ContainsKey("(Invoice Address)Mobile"))
            {
                AddContactItemForContactMethod(eContactMethod.Mobile, ValueForKey(dictionary, "(Invoice Address)Mobile", true), address);
            }
            if (dictionary.ContainsKey("(Invoice Address)Email"))
            {
                AddContactItemForContactMethod(eContactMethod.Email, ValueForKey(dictionary, "(Invoice Address)Email", true), address);
            }
            if (dictionary.ContainsKey("(Invoice Address)Website"))
            {
                AddContactItemForContactMethod(eContactMethod.URL, ValueForKey(dictionary, "(Invoice Address)Website", true), address);
            }
            address.InvoiceAddress = true;
            if (AddressIsEmpty(address))
            {
                address.Cancel();
                address = null;
            }
            else if (invoiceAddress == null)
            {
                // Only a newly created invoice address is tracked and attached with the invoice
                // flag.
                _addresses.Add(address);
                CurrentRecord.AddAddress(address, false, true);
            }
            return address;
        }
        /// <summary>
        /// Reuses the company contact flagged MainCompanyContact or adds a new one, then fills it
        /// from the (Main Contact) columns, including Engineer, which only the main contact reads.
        /// A contact left with no full name is cancelled and null is returned.
        /// </summary>
        private TContact MainContact(Dictionary<string, string> dictionary)
        {
            TContact contact = new TContact();
            TContact mainContact;
            mainContact = CurrentRecord.Contacts.Find(delegate (TContact o)
            {
                return o.MainCompanyContact == true;
            });
            if (mainContact != null)
            {
                contact = mainContact;
            }
            else
            {
                contact.Add();
            }
            contact.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
            if (dictionary.ContainsKey("(Main Contact)Salutation"))
            {
                contact.Salutation = ValueForKey(dictionary, "(Main Contact)Salutation", true);
            }
            if (dictionary.ContainsKey("(Main Contact)First Name"))
            {
                contact.FirstName = ValueForKey(dictionary, "(Main Contact)First Name", true);
            }
            if (dictionary.ContainsKey("(Main Contact)Surname"))
            {
                contact.Surname = ValueForKey(dictionary, "(Main Contact)Surname", true);
            }
            if (dictionary.ContainsKey("(Main Contact)Position"))
            {
                contact.Position = ValueForKey(dictionary, "(Main Contact)Position", true);
            }
            if (dictionary.ContainsKey("(Main Contact)Tel"))
            {
                AddContactItemForContactMethod(eContactMethod.Telephone, ValueForKey(dictionary, "(Main Contact)Tel", true), contact);
            }
            if (dictionary.ContainsKey("(Main Contact)Fax"))
            {
                AddContactItemForContactMethod(eContactMethod.Fax, ValueForKey(dictionary, "(Main Contact)Fax", true), contact);
            }
            if (dictionary.ContainsKey("(Main Contact)Mobile"))
            {
                AddContactItemForContactMethod(eContactMethod.Mobile, ValueForKey(dictionary, "(Main Contact)Mobile", true), contact);
            }
            if (dictionary.ContainsKey("(Main Contact)Email"))
            {
                AddContactItemForContactMethod(eContactMethod.Email, ValueForKey(dictionary, "(Main Contact)Email", true), contact);
            }
            if (dictionary.ContainsKey("(Main Contact)Website"))
            {
                AddContactItemForContactMethod(eContactMethod.URL, ValueForKey(dictionary, "(Main Contact)Website", true), contact);
            }
            if (dictionary.ContainsKey("(Main Contact)Engineer"))
            {
                contact.Engineer = SetSafeBoolForValue(ValueForKey(dictionary, "(Main Contact)Engineer", true));
            }
            if (ContactIsEmpty(contact))
            {
                contact.Cancel();
                contact = null;
            }
            else if (mainContact == null)
            {
                // Only a new contact is tracked for saving and cancelling; AddContact later skips
                // any contact whose IsDraft is false.
                _contacts.Add(contact);
            }
            return contact;
        }
        /// <summary>
        /// Works like MainContact for the (Invoice Contact) columns, with one extra rule. When the
        /// company's invoice contact is the same object as its main contact, it is returned at once
        /// and left untouched, so invoice columns cannot overwrite the details MainContact just
        /// wrote.
        /// </summary>
        private TContact InvoiceContact(Dictionary<string, string> dictionary)
        {
            TContact contact = new TContact();
            TContact invoiceContact;
            invoiceContact = CurrentRecord.Contacts.Find(delegate (TContact o)
            {
                return o.InvoiceCompanyContact == true;
            });
            if (invoiceContact != null)
            {
                contact = invoiceContact;
                // Example: a company whose single contact has both flags gets that contact back
                // here, and the row's (Invoice Contact) values are ignored.
                if (contact == CurrentRecord.Contacts.Find(delegate (TContact o)
                {
                    return o.MainCompanyContact == true;
                }))
                {
                    return contact;
                }
            }
            else
            {
                contact.Add();
            }
            contact.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
            if (dictionary.ContainsKey("(Invoice Contact)Salutation"))
            {
                contact.Salutation = ValueForKey(dictionary, "(Invoice Contact)Salutation", true);
            }
            if (dictionary.ContainsKey("(Invoice Contact)First Name"))
            {
                contact.FirstName = ValueForKey(dictionary, "(Invoice Contact)First Name", true);
            }
            if (dictionary.ContainsKey("(Invoice Contact)Surname"))
            {
                contact.Surname = ValueForKey(dictionary, "(Invoice Contact)Surname", true);
            }
            if (dictionary.ContainsKey("(Invoice Contact)Position"))
            {
                contact.Position = ValueForKey(dictionary, "(Invoice Contact)Position", true);
            }
            if (dictionary.ContainsKey("(Invoice Contact)Tel"))
            {
                AddContactItemForContactMethod(eContactMethod.Telephone, ValueForKey(dictionary, "(Invoice Contact)Tel", true), contact);
            }
            if (dictionary.ContainsKey("(Invoice Contact)Fax"))
            {
                AddContactItemForContactMethod(eContactMethod.Fax, ValueForKey(dictionary, "(Invoice Contact)Fax", true), contact);
            }
            if (dictionary.ContainsKey("(Invoice Contact)Mobile"))
            {
                AddContactItemForContactMethod(eContactMethod.Mobile, ValueForKey(dictionary, "(Invoice Contact)Mobile", true), contact);
            }
            if (dictionary.ContainsKey("(Invoice Contact)Email"))
            {
                AddContactItemForContactMethod(eContactMethod.Email, ValueForKey(dictionary, "(Invoice Contact)Email", true), contact);
            }
            if (dictionary.ContainsKey("(Invoice Contact)Website"))
            {
                AddContactItemForContactMethod(eContactMethod.URL, ValueForKey(dictionary, "(Invoice Contact)Website", true), contact);
            }
            if (ContactIsEmpty(contact))
            {
                contact.Cancel();
                contact = null;
            }
            else if (invoiceContact == null)
            {
                _contacts.Add(contact);
            }
            return contact;
        }
        /// <summary>
        /// A contact counts as empty when its FullName is null or empty, whatever its phone, email
        /// or position values.
        /// </summary>
        private bool ContactIsEmpty(TContact contact)
        {
            return string.IsNullOrEmpty(contact.FullName);
        }
        /// <summary>
        /// Used by MainAddress and InvoiceAddress. Example: an address with Reference "R1" and no
        /// lines or description is kept.
        /// </summary>
        private bool AddressIsEmpty(TAddress address)
        {
            // An address counts as present if the row gave it a line, a description or a reference;
            // a new address's own description, "<default address>", is not the row's.
            return (string.IsNullOrEmpty(address.AddressOneLine) && (string.IsNullOrEmpty(address.Description) || address.Description == "<default address>") && string.IsNullOrEmpty(address.Reference));
        }
        /// <summary>
        /// Parses the text into eCompanyType with the ToEnum extension, passing Company as the
        /// fallback value.
        /// </summary>
        private TCompany.eCompanyType CompanyTypeForValue(string value)
        {
            return value.ToEnum(TCompany.eCompanyType.Company);
        }
        /// <summary>
        /// Returns the first staff member whose first name and surname, joined by one space, equal
        /// the value exactly under string.Equals, which is ordinal and case-sensitive; returns null
        /// when none match. Example: FirstName "A" and Surname "B" match "A B" but not "a b" or "A
        /// B".
        /// </summary>
        private TContact AccountManagerForValue(string value)
        {
            return TStaff.GetList().Find(delegate (TStaff o)
            {
                return string.Format("{0} {1}", o.FirstName, o.Surname).Equals(value);
            });
        }
        /// <summary>
        /// Writes everything built during the run in a fixed order: companies, then tracked new
        /// addresses, then tracked new contacts, raising the saved event after each Update.
        /// </summary>
        public override void SaveSpecific()
        {
            foreach (TCompany company in ImportItems)
            {
                company.Update();
                FireItemSavedHandler(company);
            }
            foreach (TAddress address in _addresses)
            {
                address.Update();
                FireItemSavedHandler(address);
            }
            foreach (TContact contact in _contacts)
            {
                contact.Update();
                FireItemSavedHandler(contact);
            }
        }
        /// <summary>
        /// Tracked new addresses are cancelled first. Then the new addresses on each company are
        /// deleted before the company is cancelled.
        /// </summary>
        public override void CancelSpecific()
        {
            foreach (TAddress address in _addresses)
            {
                address.Cancel();
                FireItemCanceledHandler(address);
            }
            // Only the company loop checks ImportItems for null; the address loop above and the
            // contact loop below run regardless.
            if (ImportItems != null)
            {
                foreach (TCompany company in ImportItems)
                {
                    foreach (TAddress address in company.Addresses)
                    {
                        // Only addresses created in this run are deleted; addresses the company
                        // already had stay in place before the company itself is cancelled.
                        if (_addresses.Contains(address))
                        {
                            address.Delete(true, "TCompanyImport.CancelSpecific");
                        }
                    }
                    company.Cancel();
                    FireItemCanceledHandler(company);
                }
            }
            // Contacts are cancelled last, after the companies.
            foreach (TContact contact in _contacts)
            {
                contact.Cancel();
                FireItemCanceledHandler(contact);
            }
        }
        /// <summary>
        /// Maps a duplicate-field value to an existing company ID. Any DuplicateField other than
        /// the exact string "Company Name", including "Customer Account Code", falls through to the
        /// account-code lookup.
        /// </summary>
        public override int RecordIDForValue(string value)
        {
            if (this.ImportOptions.DuplicateField.Equals("Company Name"))
            {
                return TCompany.GetIDForCompanyName(value);
            }
            return TCompany.GetIDForAccountCode(value, true, false);
        }
        /// <summary>
        /// Counts every object the run will save or cancel: companies, classifications,
        /// classification links, new addresses and new contacts. Example: two companies, each with
        /// one new main address and one new contact and no classifications, give 2 + 0 + 0 + 2 + 2
        /// = 6.
        /// </summary>
        public override int TotalRecords()
        {
            return ImportItems.Count + ClassificationsInMemory.Count + ClassificationLinksInMemory.Count + _addresses.Count + _contacts.Count;
        }
    }
}
