/*
 * Turns CSV rows into site addresses attached to customer companies, then reconciles main-address
 * flags before anything is saved. ProcessImportDictionary handles one row: it resolves the
 * customer, gets the site record to fill, links or creates the company, and copies the address,
 * contact-method, flag and main-contact columns. Import hands
 * CheckSiteImportForMultipleMainAddress to the base import as a callback over the imported sites.
 * That callback groups sites by company and adjusts flags so a company does not end with several
 * mains, or with none when a stored main is re-imported. SaveSpecific writes stored mains that
 * lost their flag, imported sites and companies held in memory, while CancelSpecific discards
 * sites and companies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.Data;

namespace Garrora.CSV
{
    public class TAddressImport : TImportBase<TAddress>
    {
        /// <summary>
        /// The two constants are both CSV column headers and the values
        /// ImportOptions.DuplicateField is compared against to choose whether sites are matched to
        /// stored ones by reference or by description.
        /// </summary>
        private const string siteRef = "Site Reference";
        private const string siteDesc = "Site Description";

        /// <summary>
        /// Customer of the row last processed by ProcessImportDictionary, or null when it was not
        /// found and no company was created. It persists between rows, and RecordIDForValue reads
        /// it when matching by reference.
        /// </summary>
        private TCompany company;

        // Stored main addresses of existing customers that lose the main flag to an imported site;
        // they are updated only when the import is saved.
        private List<TAddress> storedMainAddressesCleared = new List<TAddress>();
        #region Properties
        


        /// <summary>
        /// Volitale link fields that can be used to make a relationship between a site and another object.
        /// </summary>
        public override List<LinkFieldInfo> LinkFields => new List<LinkFieldInfo>
                                                          {
                                                              new LinkFieldInfo { Description = "Company Name",Default = true },
                                                              new LinkFieldInfo { Description = "Account Code"},
                                                          };

        /// <summary>
        /// The duplicate fields that can be used to check against existing data to prevent duplicate records in the database.
        /// </summary>
        public override List<DuplicateFieldInfo> DuplicateFields => new List<DuplicateFieldInfo>
                                                                    {
                                                                        new DuplicateFieldInfo { Description = siteRef,Default = true },
                                                                        new DuplicateFieldInfo { Description = siteDesc},
                                                                    };

        #endregion

        #region Constructor
     
        /// <summary>
        /// The in-memory lists start empty because TotalRecords sums their counts and the
        /// main-address check searches CompaniesInMemory.
        /// </summary>
        public TAddressImport()
        {
            CompaniesInMemory = new List<TCompany>();
            ClassificationsInMemory = new List<TClassification>();
            ClassificationLinksInMemory = new List<TClassificationLink>();
        }
        #endregion

        #region Import
        /// <summary>
        /// Must call this method from UI layer to begin import process.
        /// </summary>
        /// <param name="fileName">The file name</param>
        /// <param name="token">An instantiated cancellationToken</param>
        /// <param name="columnMapper">The mapper object containing all selected field delimiter options.</param>
        public void Import(string fileName, System.Threading.CancellationToken token, ImportColumnMapper columnMapper = null)
        {
            // Passes the main-address check to the base import as a callback that receives the
            // list of imported sites.
            Import(fileName, token, columnMapper, CheckSiteImportForMultipleMainAddress);
        }
        /// <summary>
        /// Works one company at a time. The first site seen for a company gathers every imported
        /// site of that company and records their IDs in checkedSiteIds, so later sites of the same
        /// company are skipped. Sites not linked to the company table with a positive ForeignID are
        /// left unchanged.
        /// </summary>
        private void CheckSiteImportForMultipleMainAddress(List<TAddress> importedSites)
        {
            List<int> checkedSiteIds = new List<int>();

            // Clears the main flag on every site in the given list; used when the flags as read
            // cannot be kept.
            Action<List<TAddress>> deleteAllMainAddresses = sites => { foreach (TAddress address in sites.Where(o => o.MainAddress)) { address.MainAddress = false; } };

            // If an imported site matches the first stored main by the chosen duplicate field,
            // that imported site is forced to main. Updating the stored main from a row whose Main
            // Address is false then does not leave the company without a main. Example by
            // description: stored main "Head Office" and a row "Head Office" with Main Address
            // false gives a site set back to main.
            void PreventSettingNoMainAddressForCompany(List<TAddress> r, List<TAddress> importedSitesForExistingCompany)
            {
                if (ImportOptions.DuplicateField.Equals(siteDesc) && importedSitesForExistingCompany.Any(o => o.Description.Equals(r[0].Description)))
                {
                    // Exsting site is already flagged as Main, ensure it is not turned off because no site will be Main
                    TAddress existing = importedSitesForExistingCompany.First(o => o.Description.Equals(r[0].Description));
                    if(!existing.MainAddress)
                    {
                        existing.MainAddress = true;
                    }
                }
                else if (ImportOptions.DuplicateField.Equals(siteRef) && importedSitesForExistingCompany.Any(o => o.Reference.Equals(r[0].Reference)))
                {
                    // Exsting site is already flagged as Main, ensure it is not turned off because no site will be Main
                    TAddress existing = importedSitesForExistingCompany.First(o => o.Reference.Equals(r[0].Reference));
                    if (!existing.MainAddress)
                    {
                        existing.MainAddress = true;
                    }
                }
            }

            foreach (TAddress site in importedSites)
            {
                if (!(checkedSiteIds.Contains(site.ID)))
                {
                    TCompany compForSite = null;

                    if (site.ForeignTable == TCompany.DatabaseTableName && site.ForeignID > 0)
                    {
                        // For a company created during this import, the imported sites alone
                        // decide the main flag. An address it already holds is removed only if it
                        // still has a new TAddress's default description.
                        if (CompaniesInMemory.Any(o => o.ID == site.ForeignID))
                        {
                            compForSite = CompaniesInMemory.First(o => o.ID == site.ForeignID);
                            var importedSitesForNewCompany = importedSites.Where(o => o.ForeignTable == TCompany.DatabaseTableName && o.ForeignID == compForSite.ID).ToList();

                            var numberMainSiteimported = importedSitesForNewCompany.Where(o => o.MainAddress).Count();

                            foreach (TAddress k in importedSitesForNewCompany)
                            {
                                checkedSiteIds.Add(k.ID);
                            }

                            // Traced cases: one imported site with no main flag and one held
                            // address removes the held address and makes the site main. Exactly
                            // one imported main removes the held address and keeps the flags. Two
                            // or more mains give a warning and every imported site of the company
                            // loses the flag. Several sites with no main change nothing.
                            if (importedSitesForNewCompany.Count == 1 && numberMainSiteimported == 0 && compForSite.AddressesNotInMemoryDeleted.Count == 1)
                            {
                                DeleteDefaultAddressForNewCompany(compForSite);
                                if (!importedSitesForNewCompany[0].MainAddress)
                                {
                                    importedSitesForNewCompany[0].MainAddress = true;
                                }
                            }
                            else if (numberMainSiteimported == 1)
                            {
                                DeleteDefaultAddressForNewCompany(compForSite);
                            }
                            else if (numberMainSiteimported > 1)
                            {
                                AddWarning($"Multiple sites set as Main Address for {compForSite.Description}", "If saved, no imported site will be set as Main Address.");
                                deleteAllMainAddresses(importedSitesForNewCompany);
                            }
                            // Skips the stored-company branch below, which would otherwise load
                            // the company from the database.
                            continue;
                        }

                        // A company not created here is loaded with active read options so its
                        // stored addresses can be compared with the imported sites.
                        compForSite = new TCompany(site.ForeignID, TBase.eReadOptions.Active);

                        if (compForSite != null)
                        {
                            // existing_MainAddresses holds stored addresses flagged main,
                            // newExistingAddresses_SameCompany every imported site of the company,
                            // and importedSitesForExistingCompany only those imported as main.
                            // When the company has no stored main, no branch below applies and the
                            // imported flags are kept as read.
                            List<TAddress> existing_MainAddresses = new List<TAddress>(compForSite.Addresses.Where(o => o.MainAddress).ToList());
                            var mainAddressesCount = existing_MainAddresses.Count();

                            var newExistingAddresses_SameCompany =
                                new List<TAddress>(
                                    importedSites.Where(o => o.ForeignTable == TCompany.DatabaseTableName && o.ForeignID == compForSite.ID)
                                        .ToList());

                            List<TAddress> importedSitesForExistingCompany = new List<TAddress>(
                                importedSites.Where(o =>
                                    o.ForeignTable == TCompany.DatabaseTableName && o.ForeignID == compForSite.ID && o.MainAddress)
                                    .ToList());

                            var importedSitesForExistingCompanyCount = importedSitesForExistingCompany.Count();

                            foreach (var k in newExistingAddresses_SameCompany)
                            {
                                checkedSiteIds.Add(k.ID);
                            }
                            if (mainAddressesCount == 1)
                            {
                                // No imported main: a re-imported stored main keeps its flag
                                // through PreventSettingNoMainAddressForCompany.
                                if (importedSitesForExistingCompanyCount == 0)
                                {
                                    PreventSettingNoMainAddressForCompany(existing_MainAddresses, newExistingAddresses_SameCompany);
                                }
                                else if (importedSitesForExistingCompanyCount == 1)
                                {
                                    TAddress existingMain = existing_MainAddresses[0];
                                    // The stored main is cleared only when the single imported
                                    // main is a different site and the stored main is not among
                                    // the imported rows at all, both judged by the duplicate
                                    // field. Because && binds tighter than ||, the last part reads
                                    // as description mode with no description match, or reference
                                    // mode with no reference match. Example by reference: stored
                                    // main A01 and rows B02 (main) and C03 clear A01, so B02 is
                                    // the only main. If a row for A01 is present, nothing is
                                    // cleared.
                                    if ((!(ImportOptions.DuplicateField.Equals(siteDesc) && existingMain.Description.Equals(importedSitesForExistingCompany[0].Description))) &&
                                        (!(ImportOptions.DuplicateField.Equals(siteRef) && existingMain.Reference.Equals(importedSitesForExistingCompany[0].Reference))) &&
                                        (ImportOptions.DuplicateField.Equals(siteDesc) &&
                                        !newExistingAddresses_SameCompany.Any(o => o.Description.Equals(existingMain.Description))
                                        || (ImportOptions.DuplicateField.Equals(siteRef) && !newExistingAddresses_SameCompany.Any(o => o.Reference.Equals(existingMain.Reference))))
                                        )
                                    {
                                        // Locking is turned off because the stored address
                                        // is not one of the import items. It is written only
                                        // when the user saves (SaveSpecific), so a cancelled
                                        // import leaves it main.
                                        existingMain.UseLockingForThisObject = false;
                                        existingMain.MainAddress = false;
                                        // Being in this list is what makes SaveSpecific write the
                                        // cleared flag; CancelSpecific does not process this list.
                                        storedMainAddressesCleared.Add(existingMain);
                                    }
                                }
                                else if (importedSitesForExistingCompanyCount > 1)
                                {
                                    // Several imported mains against one stored main: the stored
                                    // main wins. Imported mains that do not match it are cleared,
                                    // and a re-imported row for it is forced to main.
                                    AddWarning($"Multiple sites set as Main Address for {compForSite.Description}", "If saved, no imported site will be set as Main Address.");

                                    if (ImportOptions.DuplicateField.Equals(siteDesc))
                                    {
                                        var sitesOtherThanExisting = importedSitesForExistingCompany.Where(o => !o.Description.Equals(existing_MainAddresses[0].Description)).ToList();
                                        deleteAllMainAddresses(sitesOtherThanExisting);

                                        if (newExistingAddresses_SameCompany.Any(o => o.Description.Equals(existing_MainAddresses[0].Description)))
                                        {
                                            TAddress existingMain = newExistingAddresses_SameCompany.First(o => o.Description.Equals(existing_MainAddresses[0].Description));
                                            if (!existingMain.MainAddress)
                                            {
                                                existingMain.MainAddress = true;
                                            }
                                        }
                                    }
                                    else if (ImportOptions.DuplicateField.Equals(siteRef))
                                    {
                                        var sitesOtherThanExisting = importedSitesForExistingCompany.Where(o => !o.Reference.Equals(existing_MainAddresses[0].Reference)).ToList();
                                        deleteAllMainAddresses(sitesOtherThanExisting);

                                        if (newExistingAddresses_SameCompany.Any(o => o.Reference.Equals(existing_MainAddresses[0].Reference)))
                                        {
                                            TAddress existingMain = newExistingAddresses_SameCompany.First(o => o.Reference.Equals(existing_MainAddresses[0].Reference));
                                            if (!existingMain.MainAddress)
                                            {
                                                existingMain.MainAddress = true;
                                            }
                                        }
                                    }
                                }
                            }
                            else if (mainAddressesCount > 1)
                            {
                                // With more than one stored main, every imported main flag is
                                // cleared. Only a re-imported row for the first stored main as
                                // loaded is set to main, and the other stored mains are left as
                                // they are.
                                AddWarning($"Multiple sites already set as Main Address for {compForSite.Description}",
                                    "The first Main Address in the CSV will remain as a Main Address if already a Main Address, all other sites will not be imported as Main Address");
                                deleteAllMainAddresses(importedSitesForExistingCompany);
                                PreventSettingNoMainAddressForCompany(existing_MainAddresses, newExistingAddresses_SameCompany);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only companies created by this import are touched, and only index 0 of their held
        /// addresses is checked. It is deleted when its Description equals that of a freshly
        /// constructed TAddress. It is taken out of AddressesNotInMemoryDeleted before Delete, so
        /// later count checks no longer see it.
        /// </summary>
        private void DeleteDefaultAddressForNewCompany(TCompany company)
        {
            if (CompaniesInMemory.Contains(company) && company.AddressesNotInMemoryDeleted.Count > 0)
            {
                TAddress defaultAddress = new TAddress();
                TAddress compAddress = company.AddressesNotInMemoryDeleted[0];
                if (string.Equals(compAddress.Description, defaultAddress.Description))
                {
                    company.AddressesNotInMemoryDeleted.Remove(compAddress);
                    compAddress.Delete();
                }
            }
        }

        /// <summary>
        /// Returns null to skip the row when ItemForImportOptions gives no item, or when the
        /// customer is missing and CreateCompany is off. Otherwise it returns the filled site.
        /// </summary>
        public override TAddress ProcessImportDictionary(Dictionary<string, string> dictionary)
        {
            var duplicateField = ImportOptions.DuplicateField;
            var companyName = ValueForKey(dictionary, "Customer", true);
            // The company is resolved before ItemForImportOptions, so any RecordIDForValue lookup
            // made for this row uses this row's customer rather than the previous row's.
            company = CompanyForValue(companyName);

            var importNote = ItemForImportOptions(ImportOptions, dictionary, duplicateField);

            if (importNote == null)
            {
                return null;
            }

            importNote.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();

            CurrentRecord = importNote;

            if (company != null)
            {
                company.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
                importNote.ForeignID = company.ID;
                importNote.ForeignTable = TCompany.DatabaseTableName;
                importNote.CompanyID = company.ID;
            }
            else if(ImportOptions.CreateCompany)
            {
                // Create a new company
                company = new TCompany();
                // The new company gets Add() before its ID is copied into the site. It is then
                // registered through AddCompany, so SaveSpecific, CancelSpecific and the
                // main-address check see it.
                company.Add();
                company.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
                company.CompanyName = companyName;

                importNote.ForeignID = company.ID;
                importNote.ForeignTable = TCompany.DatabaseTableName;

                AddCompany(company);
            }
            else
            {
                // The warning names the site by the Description that ItemForImportOptions
                // produced, since the Description column is copied only further down.
                AddWarning($"Could not find company {companyName} for site {importNote.Description}", "No action taken");
                return null;
            }

            // Description and Reference are overwritten from the row even when the item is a
            // stored site matched by one of them.
            importNote.Description = ValueForKey(dictionary, siteDesc, true);
            importNote.Reference = ValueForKey(dictionary, siteRef, true);

            importNote.Line1 = ValueForKey(dictionary, "Line1", true);
            importNote.Line2 = ValueForKey(dictionary, "Line2", true);
            importNote.Line3 = ValueForKey(dictionary, "Line3", true);
            importNote.Town = ValueForKey(dictionary, "Town", true);
            importNote.County = ValueForKey(dictionary, "County", true);
            importNote.Postcode = ValueForKey(dictionary, "Postcode", true);
            importNote.Country = CountryForValue(ValueForKey(dictionary, "Country", false), false);

            // Each contact-method column is handed with the site to
            // AddContactItemForContactMethod, one call per method.
            AddContactItemForContactMethod(eContactMethod.Telephone,ValueForKey(dictionary, "Tel", true),importNote);
            AddContactItemForContactMethod(eContactMethod.Fax,ValueForKey(dictionary, "Fax", true),importNote);
            AddContactItemForContactMethod(eContactMethod.Mobile,ValueForKey(dictionary, "Mobile", true),importNote);
            AddContactItemForContactMethod(eContactMethod.Email,ValueForKey(dictionary, "Email", true),importNote);
            AddContactItemForContactMethod(eContactMethod.URL,ValueForKey(dictionary, "Website", true),importNote);

            importNote.Notes = ValueForKey(dictionary, "Notes", true);

            //process main/invoice address
            ProcessMainAndInvoiceAddress(dictionary, importNote);

            //process main contact
            ProcessMainContact(dictionary, importNote);

            return importNote;
        }

        /// <summary>
        /// Adding only when not already present keeps SaveSpecific and CancelSpecific from handling
        /// one company twice.
        /// </summary>
        private void AddCompany(TCompany company)
        {
            if (CompaniesInMemory.Contains(company))
            {
                return;
            }

            CompaniesInMemory.Add(company);
        }

        private void ProcessMainAndInvoiceAddress(Dictionary<string, string> dictionary, TAddress address)
        {
            // Both columns are parsed with SetSafeBoolForValue and always overwrite the site's
            // flags, so a stored site matched by the duplicate field takes the row's values. The
            // main-address check may later change MainAddress.
            bool main = SetSafeBoolForValue(ValueForKey(dictionary, "Main Address", true));
            bool invoice = SetSafeBoolForValue(ValueForKey(dictionary, "Invoice Address", false));

            address.MainAddress = main;
            address.InvoiceAddress = invoice;
        }

        /// <summary>
        /// Gets the main contact and assigns it to the site.
        /// If the main contact has already been imported, nothing is done.
        /// </summary>
        /// <param name="dictionary"></param>
        private void ProcessMainContact(Dictionary<string, string> dictionary, TAddress address)
        {
            // Extract main contact details
            var salutation = ValueForKey(dictionary, "(Main Contact)Salutation", true);
            var firstName = ValueForKey(dictionary, "(Main Contact)First Name", true);
            var surname = ValueForKey(dictionary, "(Main Contact)Surname", true);
            var main = true;  // We're processing main contact only
            var invoice = false; // Not specifying invoice capability in this case
            var telephone = ValueForKey(dictionary, "(Main Contact)Tel", true);
            var mobile = ValueForKey(dictionary, "(Main Contact)Mobile", true);
            var email = ValueForKey(dictionary, "(Main Contact)Email", true);
            var engineer = SetSafeBoolForValue(ValueForKey(dictionary, "(Main Contact)Engineer", true));
            var contactAddressLine1 = ValueForKey(dictionary, "(Main Contact)Line1", true);
            var contactAddressLine2 = ValueForKey(dictionary, "(Main Contact)Line2", true);
            var contactAddressLine3 = ValueForKey(dictionary, "(Main Contact)Line3", true);
            var contactAddressTown = ValueForKey(dictionary, "(Main Contact)Town", true);
            var contactAddressCounty = ValueForKey(dictionary, "(Main Contact)County", true);
            var contactAddressPostcode = ValueForKey(dictionary, "(Main Contact)Postcode", true);

            // Create an anonymous type from the details extracted
            var contactWrapper = new
            {
                Salutation = salutation,
                FirstName = firstName,
                Surname = surname,
                MainContact = main,
                InvoiceContact = invoice,
                Telephone = telephone,
                Mobile = mobile,
                Email = email,
                Engineer = engineer,
                AddressLine1 = contactAddressLine1,
                AddressLine2 = contactAddressLine2,
                AddressLine3 = contactAddressLine3,
                Town = contactAddressTown,
                County = contactAddressCounty,
                Postcode = contactAddressPostcode
            };

            // Get the contact from the list of contacts for this site.
            var contact = GetExistingContact(address, contactWrapper);

            // New contact to import
            if (contact == null)
            {
                // No match: a new contact is added to the site from the row's main-contact
                // columns.
                GetNewContact(address, contactWrapper);
            }
        }
        /// <summary>
        /// Creates the contact through address.AddContact and copies every wrapper field, including
        /// the contact's own address lines. The wrapper is read through dynamic, which binds to the
        /// anonymous type's properties at run time.
        /// </summary>
        private TContact GetNewContact(TAddress address, dynamic contactWrapper)
        {
            TContact newContact = address.AddContact();

            newContact.Salutation = contactWrapper.Salutation;
            newContact.FirstName = contactWrapper.FirstName;
            newContact.Surname = contactWrapper.Surname;
            newContact.MainAddressContact = contactWrapper.MainContact;
            newContact.InvoiceAddressContact = contactWrapper.InvoiceContact;
            newContact.Telephone = contactWrapper.Telephone;
            newContact.Mobile = contactWrapper.Mobile;
            newContact.EmailAddress = contactWrapper.Email;
            newContact.Engineer = contactWrapper.Engineer;
            newContact.Address.Line1 = contactWrapper.AddressLine1;
            newContact.Address.Line2 = contactWrapper.AddressLine2;
            newContact.Address.Line3 = contactWrapper.AddressLine3;
            newContact.Address.Town = contactWrapper.Town;
            newContact.Address.County = contactWrapper.County;
            newContact.Address.Postcode = contactWrapper.Postcode;

            return newContact;
        }

        /// <summary>
        /// Determines if a contact on the site exists that matches the details of the contact to import.
        /// 
        /// Note: A matching contact is determined by comparing salutation, first name, surname and the main and invoice contact flags.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="contactWrapper">Anonymous wrapper containing imported contact details</param>
        /// <returns></returns>
        private TContact GetExistingContact(TAddress address, dynamic contactWrapper)
        {
            // The candidates come from TContact.GetList by the site's ForeignID and Grouping, not
            // from the site itself. Names compare with string Equals, which is ordinal and
            // case-sensitive, so "Smith" and "smith" do not match and a second contact would be
            // added. MainContact is always true and InvoiceContact always false here, so only
            // main, non-invoice contacts can match. Phone, email and address columns take no part
            // in the match.
            return TContact.GetList(address.ForeignID, address.Grouping).Find(o => o.Salutation.Equals(contactWrapper.Salutation) && o.FirstName.Equals(contactWrapper.FirstName) && o.Surname.Equals(contactWrapper.Surname) && (contactWrapper.MainContact == o.MainAddressContact && contactWrapper.InvoiceContact == o.InvoiceAddressContact));
        }
        #endregion

        #region Save/Cancel

        /// <summary>
        /// - Garrora Implementation
        /// 
        /// Saves all sites and companies in memory to the database. 
        /// </summary>
        public override void SaveSpecific()
        {
            // A stored main address that an imported site replaces is cleared first. Sites are
            // saved before customers. FireItemSavedHandler is raised after each site and customer
            // update.
            foreach (TAddress stored in storedMainAddressesCleared)
            {
                // Stored mains cleared by the main-address check are written first, and no
                // FireItemSavedHandler is raised for them.
                stored.Update();
            }

            foreach(TAddress site in ImportItems)
            {
                site.Update();
                FireItemSavedHandler(site);
            }

            // The companies in memory 
            foreach (TCompany company in CompaniesInMemory)
            {
                // Save the company
                company.Update();
                FireItemSavedHandler(company);
            }
        }

        /// <summary>
        /// - Garrora Implementation
        /// 
        /// Removes all sites and companies in memory
        /// </summary>
        public override void CancelSpecific()
        {
            // ImportItems may be null here, and null entries in it are skipped.
            if (ImportItems != null)
            {
                foreach (TAddress item in ImportItems)
                {
                    if (item != null)
                    {
                        item.Cancel();
                        FireItemCanceledHandler(item);
                    }
                }
            }

            // Companies are cancelled after the sites. storedMainAddressesCleared is not
            // processed, so those addresses keep only their in-memory change.
            foreach(TCompany comp in CompaniesInMemory)
            {
                comp.Cancel();
                FireItemCanceledHandler(comp);
            }
        }
        #endregion

        #region TImportBase Implementation
        public override int RecordIDForValue(string value)
        {
            // A null or empty value returns 0, which names no stored site.
            if (string.IsNullOrEmpty(value))
            {
                return 0;
            }

            // When matching by description, the lookup covers all customers. When matching by
            // reference, the lookup is limited to the current row's customer; a row whose customer
            // is not found names no stored site.
            if (ImportOptions.DuplicateField.Equals(siteDesc))
            {
                return TAddress.GetIDForDescription(value);
            }
            else
            {
                // company?.ID ?? 0 sends 0 when this row's customer was not found.
                return TAddress.GetIDForReferenceWithCompany(value, company?.ID ?? 0);
            }
        }

        public override int TotalRecords()
        {
            // Counts everything the import may save: sites plus in-memory companies,
            // classifications and classification links.
            return ImportItems.Count + CompaniesInMemory.Count + ClassificationsInMemory.Count + ClassificationLinksInMemory.Count;
        }
        #endregion
    }
}
