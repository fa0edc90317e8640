/*
 * Turns each CSV row, given as a dictionary from column name to value, into a TJob linked to a
 * customer, a location company, an invoice company, a site, a site contact and equipment. Records
 * that can't be matched in the database (companies, sites, equipment, contacts and contact links)
 * are created in memory and held in private lists, so later rows can reuse them. Each job is
 * wrapped in a JobContainer that carries notes, display strings and equipment IDs that are not
 * stored on the job. A row that can't be imported gets a warning, sets CurrentRecord to a blank
 * TJob and yields null. SaveSpecific writes the held records before the jobs, and CancelSpecific
 * cancels them instead.
 */
using Garrora.Data;
using Garrora.Data.X;
using Garrora.Search;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Garrora.CSV
{
    /// <summary>
    /// Job import handler built on TImportBase&lt;TJob&gt;. It keeps per-import state in lists, so
    /// a company, site, equipment item or contact that is missing from the database is created once
    /// and reused by every later row that names it.
    /// </summary>
    public class TJobImport : TImportBase<TJob>
    {
        /// <summary>
        /// Creates every per-import list empty. The getters and lookup methods below read these
        /// lists without null checks. The classification and country lists are loaded by field
        /// initializers, which run before this body.
        /// </summary>
        public TJobImport()
        {
            // LinkersInMemory and ClassificationsInMemory are inherited from the base class and
            // are only initialised here.
            LinkersInMemory = new List<TLinker>();
            _jobContainersInMemory = new List<JobContainer>();
            ClassificationsInMemory = new List<TClassification>();
            _newCompanies = new List<TCompany>();
            _newSites = new List<TAddress>();
            _newEquipment = new List<TEquipment>();
            _newContacts = new List<TContact>();
            _newContactLinks = new List<TContactLink>();
            // Holds responsible-contact names that were not found, so each unknown name is warned
            // about only once per import.
            unfound_responsible_contacts = new List<string>();
        }

        #region Public

        /// <summary>
        /// The job must be one this importer returned. For any other job FirstOrDefault gives null
        /// and reading the property throws. The same precondition holds for every container getter
        /// below except GetJobContainerForJob.
        /// </summary>
        public string Note_note(TJob job)
        {
            return _jobContainersInMemory.FirstOrDefault(o => o.Job == job).Note_note;
        }

        /// <summary>
        /// Returns Note_description. It holds the trimmed "Work to be done" column, or the
        /// template's description when the job came from a template and the row has no such column.
        /// </summary>
        public string Wtbd_note(TJob job)
        {
            return _jobContainersInMemory.FirstOrDefault(o => o.Job == job).Note_description;
        }

        /// <summary>
        /// Non-empty only when the job's site was created during this import. SaveSpecific uses
        /// this reference to look up the stored site ID.
        /// </summary>
        public string NewSiteRef(TJob job)
        {
            return _jobContainersInMemory.FirstOrDefault(o => o.Job == job).NewSiteRef;
        }

        /// <summary>
        /// Combines two sources. Equipment that already exists is built from its database ID, and
        /// equipment created in this import is taken from _newEquipment.
        /// </summary>
        public List<TEquipment> GetJobEquipment(TJob job)
        {
            List<TEquipment> items = new List<TEquipment>();
            JobContainer container = _jobContainersInMemory.FirstOrDefault(o => o.Job == job);

            // IDs of equipment found in the database by serial and address grouping during row
            // processing.
            foreach (int x in container.ExistingEquipmentIDs)
            {
                TEquipment i = new TEquipment(x);
                items.Add(i);
            }

            // IDs of equipment created in this import. They are matched against EquipmentID in
            // _newEquipment.
            foreach (int x in container.NewEquipmentIDs)
            {
                var i = _newEquipment.FirstOrDefault(o => o.EquipmentID == x);
                // Only items whose EquipmentID is greater than zero are returned.
                if (i.EquipmentID > 0)
                {
                    items.Add(i);
                }
            }

            return items;
        }

        /// <summary>
        /// Formats the job's location site as one line of address text, followed by " , " and the
        /// country text when Country is set.
        /// </summary>
        public string GetJobLocationAddressWithDescriptionAsString(TJob job)
        {
            TAddress addr = new TAddress();
            // A site created in this import is not in the database yet, so the in-memory copy is
            // used. Other sites are read with the Archived read option.
            if (_newSites.Any(o => o.ID == job.LocationAddressID))
            {
                addr = _newSites.First(o => o.ID == job.LocationAddressID);
            }
            else
            {
                addr = new TAddress(job.LocationAddressID, TBase.eReadOptions.Archived);
            }

            // Stays empty when the address has no country, so nothing is appended.
            string country = "";
            if (addr.Country != null)
            {
                country = string.Format(" , " + addr.Country.ToString());
            }
            return string.Format(addr.ToString(eAddressFormat.SingleLine, true) + country);
        }

        /// <summary>
        /// Returns the display text recorded for the site contact: the "Site Contact Fullname"
        /// value, or first name and surname joined by a space.
        /// </summary>
        public string GetJobLocationContactAsString(TJob job)
        {
            JobContainer container = _jobContainersInMemory.FirstOrDefault(o => o.Job == job);
            return container.LocationContact;
        }

        /// <summary>
        /// Returns the template contact's full name or the raw "Responsible Contact" value. It
        /// stays empty if neither was set.
        /// </summary>
        public string GetJobResponsibleContactAsString(TJob job)
        {
            JobContainer container = _jobContainersInMemory.FirstOrDefault(o => o.Job == job);
            return container.ResponsibleContact;
        }

        /// <summary>
        /// Returns the mobile of the matched or newly created site contact. It stays empty when no
        /// match had a mobile or no contact was resolved.
        /// </summary>
        public string GetJobLocationContactMobileAsString(TJob job)
        {
            JobContainer container = _jobContainersInMemory.FirstOrDefault(o => o.Job == job);
            return container.LocationContactMobile;
        }

        /// <summary>
        /// Returns the invoice company's name, which is set only when an invoice company was
        /// resolved.
        /// </summary>
        public string GetJobInvoiceCustomerAsString(TJob job)
        {
            JobContainer container = _jobContainersInMemory.FirstOrDefault(o => o.Job == job);
            return container.InvoiceCustomer;
        }

        /// <summary>
        /// Unlike the getters above, this returns null for a job that has no container.
        /// </summary>
        public JobContainer GetJobContainerForJob(TJob job)
        {
            return _jobContainersInMemory.FirstOrDefault(o => o.Job == job);
        }
        #endregion

        /// <summary>
        /// Choices for ImportOptions.LinkBy. JobForDictionary compares against these exact strings,
        /// so renaming a Description changes how customers are resolved. "Account Code" is the
        /// default.
        /// </summary>
        public override List<LinkFieldInfo> LinkFields
        {
            get
            {
                return new List<LinkFieldInfo>
                    {
                        new LinkFieldInfo {Description = "Customer"},
                        new LinkFieldInfo {Description = "Account Code", Default = true}
                    };
            }
        }

        /// <summary>
        /// Choices for ImportOptions.DuplicateField. The chosen column, together with the
        /// customer's company ID, identifies a duplicate job, both among rows already processed and
        /// in the database. "Our Ref" is the default.
        /// </summary>
        public override List<DuplicateFieldInfo> DuplicateFields
        {
            get
            {
                return new List<DuplicateFieldInfo>
                    {
                        new DuplicateFieldInfo {Description = "Our Ref", Default = true},
                        new DuplicateFieldInfo {Description = "Customer Ref"}
                    };
            }
        }

        /// <summary>
        /// Returns the built job, or null when the row was skipped. A skipped row has already had
        /// its warning added and CurrentRecord set to a blank TJob.
        /// </summary>
        public override TJob ProcessImportDictionary(Dictionary<string, string> dictionary)
        {
            TJob j = JobForDictionary(dictionary);
            if (j == null)
            {
                return null;
            }
            else
            {
                return j;
            }
        }

        /// <summary>
        /// True only when the key is present and ValueForKey gives text that is not null, empty or
        /// whitespace. Every column read in this class goes through this check first, which is why
        /// blank cells are treated like absent columns.
        /// </summary>
        private bool CheckDictionaryForNotNullKey(Dictionary<string, string> d, string key_string)
        {
            try
            {
                if (d.ContainsKey(key_string) && !string.IsNullOrWhiteSpace(ValueForKey(d, key_string, true)))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                // Rethrows unchanged, so a failure from ValueForKey reaches the caller with its
                // original stack.
                throw;
            }
        }

        /// <summary>
        /// Builds or reuses the job for one row. First it rejects rows with no reference or no
        /// usable customer. Next it resolves the customer's company ID and looks for a duplicate in
        /// memory, then in the database. It creates a job from a template or a blank job, attaches
        /// a container, and then fills links, dates, references, classifications, responsible
        /// contact and charges.
        /// </summary>
        private TJob JobForDictionary(Dictionary<string, string> dictionary)
        {
            TJob j = null;
            JobContainer jobContainer = null;

            string customer = "";
            string AccCode = "";
            string firstname = "";
            string surname_or_2nd_customer = "";
            string salutation = "";
            string ourRef = "";
            string custRef = "";
            int companyID = 0;

            // The two references are read first because a row with neither is rejected before any
            // database lookup.
            if (CheckDictionaryForNotNullKey(dictionary, "Our Ref"))
            {
                ourRef = ValueForKey(dictionary, "Our Ref", true);
            }
            if (CheckDictionaryForNotNullKey(dictionary, "Customer Ref"))
            {
                custRef = ValueForKey(dictionary, "Customer Ref", true);
            }

            // Both references are blank, so the row is rejected.
            if (ourRef == "" && custRef == "")
            {
                CurrentRecord = new TJob();
                AddWarning(String.Format("Our Ref and Cust Ref blank", custRef), "Job/line not imported");
                return j;
            }

            if (CheckDictionaryForNotNullKey(dictionary, "Customer"))
            {
                customer = ValueForKey(dictionary, "Customer", true);
            }
            if (CheckDictionaryForNotNullKey(dictionary, "Account Code"))
            {
                AccCode = ValueForKey(dictionary, "Account Code", true);
            }
            if (CheckDictionaryForNotNullKey(dictionary, "First Name"))
            {
                firstname = ValueForKey(dictionary, "First Name", true);
            }
            if (CheckDictionaryForNotNullKey(dictionary, "Surname"))
            {
                surname_or_2nd_customer = ValueForKey(dictionary, "Surname", true);
            }
            if (CheckDictionaryForNotNullKey(dictionary, "Salutation"))
            {
                salutation = ValueForKey(dictionary, "Salutation", true);
            }

            // In account-code mode a blank account code rejects the row, whatever the name columns
            // hold.
            if (ImportOptions.LinkBy.Equals("Account Code") && AccCode == "")
            {
                //No Account Code
                CurrentRecord = new TJob();
                AddWarning(String.Format("Account Code blank", custRef), "Job/line not imported");
                return j;
            }

            // In customer mode a company name, a first name or a surname is enough to pass this
            // check. For example, first name "Ann" with blank surname and blank company passes
            // here, but neither branch below matches, so companyID stays 0 and the row is rejected
            // at the not-found check.
            if (ImportOptions.LinkBy.Equals("Customer") && customer == "" && firstname == "" && surname_or_2nd_customer == "")
            {
                CurrentRecord = new TJob();
                AddWarning(String.Format("Customer blank", custRef), "Job/line not imported");
                return j;
            }

            // Account-code mode only looks up an existing company and creates none. An unknown
            // code leaves the ID at zero or below, and the row is rejected below.
            if (ImportOptions.LinkBy.Equals("Account Code") && AccCode != "")
            {
                companyID = TCompany.GetIDForAccountCode(AccCode, true, false);
            }
            else if (ImportOptions.LinkBy.Equals("Customer") && customer != "")
            {
                // In customer mode a company name takes precedence over first name and surname.
                companyID = TCompany.GetIDForCompanyName(customer);
                if (companyID <= 0)
                {
                    // An unknown name gets an unsaved company from memory, shared with later rows,
                    // and its ID is used for this job.
                    TCompany c = FindOrCreateNewCompany(customer);
                    companyID = c.ID;
                }
            }
            else if (ImportOptions.LinkBy.Equals("Customer") && customer == "" && firstname != "" && surname_or_2nd_customer != "")
            {
                // This branch runs only when both names are present, so FindOrCreateNewPerson does
                // not return null here.
                companyID = TCompany.GetIDForPersonName(firstname, surname_or_2nd_customer);
                if (companyID <= 0)
                {
                    TCompany p = FindOrCreateNewPerson(firstname, surname_or_2nd_customer, salutation);
                    companyID = p.ID;
                }
            }

            // Reached when no company was resolved. The warning joins the account code and the
            // company name, and one of the two is usually empty.
            if (companyID <= 0)
            {
                //No Customer
                CurrentRecord = new TJob();
                AddWarning(String.Format("Customer {0}{1} not found in database", AccCode, customer), "Job not imported.");
                return j;
            }

            // Looks for a job created by an earlier row of this import with the same reference and
            // company. Two rows with Our Ref "J100" for company 5 yield one job: the second row
            // reuses it, adds its equipment IDs to the same container and overwrites the job's
            // fields. When the chosen column is blank in this row, no in-memory match is tried.
            if (ImportOptions.DuplicateField.Equals("Our Ref") && CheckDictionaryForNotNullKey(dictionary, "Our Ref"))
            {
                j = _jobContainersInMemory.Select(o => o.Job).ToList().Find(o => o.JobRef.Equals(ourRef) && o.CompanyID.Equals(companyID));
            }
            else if (ImportOptions.DuplicateField.Equals("Customer Ref") && CheckDictionaryForNotNullKey(dictionary, "Customer Ref"))
            {
                // The same in-memory match, on OrderRef, for the "Customer Ref" duplicate mode.
                j = _jobContainersInMemory.Select(o => o.Job).ToList().Find(o => o.OrderRef.Equals(custRef) && o.CompanyID.Equals(companyID));
            }

            // Only jobs not found in memory are checked against the database and then created.
            if (j == null)
            {
                // Counts stored jobs for this company with the same Our Ref, asking only for the
                // ID column.
                if (ImportOptions.DuplicateField.Equals("Our Ref"))
                {
                    XJob xjobs = new XJob();
                    TSearchCriteriaGroup g = new TSearchCriteriaGroup();
                    g.Items.Add(new TSearchCriteriaItem("Customer|(int)|Job|CompanyID|CUSTOMER_SELECT_BUTTON", eSearchOperator.EQUALS, companyID));
                    g.Items.Add(new TSearchCriteriaItem("Our Ref|(string)|Job|JobRef", eSearchOperator.EQUALS, ourRef));
                    int count = xjobs.GetList<Garrora.Data.X.XJob>(new List<string> { "ID" }, g).Count;
                    // When ImportDuplicates is set, a matching stored job does not block the row,
                    // and a further job is created next to it.
                    if (count > 0 && !ImportOptions.ImportDuplicates)
                    {
                        CurrentRecord = new TJob();
                        AddWarning(String.Format("Company has Job with Our Ref '{0}' already", ourRef), "duplicate job not imported.");
                        return j;
                    }
                }
                else if (ImportOptions.DuplicateField.Equals("Customer Ref"))
                {
                    XJob xjobs = new XJob();
                    TSearchCriteriaGroup g = new TSearchCriteriaGroup();
                    g.Items.Add(new TSearchCriteriaItem("Customer|(int)|Job|CompanyID|CUSTOMER_SELECT_BUTTON", eSearchOperator.EQUALS, companyID));
                    g.Items.Add(new TSearchCriteriaItem("Customer Ref|(string)|Job|OrderRef", eSearchOperator.EQUALS, custRef));
                    int count = xjobs.GetList<Garrora.Data.X.XJob>(new List<string> { "ID" }, g).Count;
                    if (count > 0 && !ImportOptions.ImportDuplicates)
                    {
                        CurrentRecord = new TJob();
                        AddWarning(String.Format("Company has Job with Customer Ref '{0}' already", custRef), "duplicate job not imported.");
                        return j;
                    }
                }

                //Create Draft Job using template
                if (CheckDictionaryForNotNullKey(dictionary, "Template"))
                {
                    // Only reached when the Template column has text. If there are no templates,
                    // or none has that exact Title, j stays null and the row is rejected just
                    // below.
                    List<TJob> tj_templates = TJob.GetTemplates();
                    if (tj_templates.Count > 0)
                    {
                        // FirstOrDefault gives null when no template has a matching title.
                        TJob tj = tj_templates.FirstOrDefault(o => o.Title == ValueForKey(dictionary, "Template", true));
                        // Template titles are compared with ==, so the match is exact and
                        // case-sensitive.
                        if (tj != null)
                        {
                            j = TJob.CreateJobFromTemplate(tj);

                            // A job made from a template may already have a container. If not, the
                            // container is seeded with the template's notes and description
                            // without timestamps, and SaveSpecific later adds these as notes.
                            if (_jobContainersInMemory.Any(o => o.Job.ID == j.ID))
                            {
                                jobContainer = _jobContainersInMemory.First(o => o.Job.ID == j.ID);
                            }
                            else
                            {
                                jobContainer = new JobContainer(j,  j.Notes_NoTimeStamp, j.Description_NoTimeStamp);
                                _jobContainersInMemory.Add(jobContainer);
                            }

                            // Shows the template's responsible contact by full name. A
                            // "Responsible Contact" column found in the database replaces it
                            // further down.
                            TContact tc = new TContact(tj.ResponsibleContactID);
                            jobContainer.ResponsibleContact = tc.FullName;
                        }
                    }
                }
                else
                {
                    // Without a Template column a blank job is created and Add() is called on it.
                    j = new TJob();
                    j.Add();
                }

                // j can be null here only after a failed template match.
                if (j == null)
                {
                    CurrentRecord = new TJob();
                    AddWarning(String.Format("Template '{0}' not found in database", ValueForKey(dictionary, "Template", true)), "Job not imported.");
                    return j;
                }

                // The company is set only on newly created jobs. A job reused from an earlier row
                // keeps the company it matched on.
                j.CompanyID = companyID;
            }

            // Template jobs and jobs reused from earlier rows already have a container. Only a
            // blank new job gets a fresh one here.
            if (_jobContainersInMemory.Any(o => o.Job.ID == j.ID))
            {
                jobContainer = _jobContainersInMemory.First(o => o.Job.ID == j.ID);
            }
            else
            {
                jobContainer = new JobContainer(j);
                _jobContainersInMemory.Add(jobContainer);
            }

            // A later row for the same job replaces the earlier note text rather than adding to
            // it.
            if (CheckDictionaryForNotNullKey(dictionary, "Notes"))
            {
                string notes = ValueForKey(dictionary, "Notes", true);
                // Strips surrounding double quotes left by the CSV, for example "\"Call first\""
                // becomes "Call first".
                TrimQuotesMarks(ref notes);
                jobContainer.Note_note = notes;
            }

            if (CheckDictionaryForNotNullKey(dictionary, "Work to be done"))
            {
                string w = ValueForKey(dictionary, "Work to be done", true);
                TrimQuotesMarks(ref w);
                jobContainer.Note_description = w;
            }

            // CurrentRecord points at the job before the link helpers run, and those helpers may
            // add warnings.
            CurrentRecord = j;

            // Order matters in these calls. The location company must be set before the site,
            // because a new site's ForeignID is taken from it. The site must be set before the
            // contact and equipment, because they read the job's location address.
            SetJobInvoiceCustomer(dictionary, jobContainer);

            SetJobLocationCustomer(dictionary, j);
            SetJobLocationSite(dictionary, jobContainer);
            SetJobSiteLocationContact(dictionary, jobContainer);
            SetJobEquipment(dictionary, jobContainer);

            string call_ds = string.Empty;
            string start_ds = string.Empty;
            string end_ds = string.Empty;

            if (CheckDictionaryForNotNullKey(dictionary, "Call Date"))
            {
                call_ds = ValueForKey(dictionary, "Call Date", true);
            }
            // Call and start dates fall back to the current time when SetSafeDateForValue gives no
            // value, including when the column is absent.
            DateTime? call_dt = SetSafeDateForValue(call_ds);
            if (!call_dt.HasValue)
            {
                call_dt = DateTime.Now;
            }

            j.CallDate = call_dt.Value;

            if (CheckDictionaryForNotNullKey(dictionary, "Start Date"))
            {
                start_ds = ValueForKey(dictionary, "Start Date", true);
            }
            DateTime? s_dt = SetSafeDateForValue(start_ds);
            if (!s_dt.HasValue)
            {
                s_dt = DateTime.Now;
            }

            j.StartDate = s_dt.Value;

            if (CheckDictionaryForNotNullKey(dictionary, "End Date"))
            {
                end_ds = ValueForKey(dictionary, "End Date", true);
            }
            // The end date has no fallback. Without a value, EndDate is left unchanged and the job
            // becomes an all-day job instead.
            DateTime? e_dt = SetSafeDateForValue(end_ds);
            if (e_dt.HasValue)
            {
                j.EndDate = e_dt.Value;
            }
            else
            {
                j.AllDay = true;
            }

            if (CheckDictionaryForNotNullKey(dictionary, "Title"))
            {
                j.Title = ValueForKey(dictionary, "Title", true);
            }
            if (CheckDictionaryForNotNullKey(dictionary, "Prefix"))
            {
                j.Prefix = ValueForKey(dictionary, "Prefix", true);
            }

            // References are written from the row even on reused jobs. They match the values used
            // for the duplicate lookup.
            if (CheckDictionaryForNotNullKey(dictionary, "Our Ref"))
            {
                j.JobRef = ValueForKey(dictionary, "Our Ref", true);
            }

            if (CheckDictionaryForNotNullKey(dictionary, "Customer Ref"))
            {
                j.OrderRef = ValueForKey(dictionary, "Customer Ref", true);
            }

            // Fault code, category and status are matched by description against lists loaded when
            // the importer was created. An unknown value adds a warning and leaves the job's field
            // unchanged.
            if (CheckDictionaryForNotNullKey(dictionary, "Fault Code"))
            {
                TClassification tc = FaultCodeForValue(ValueForKey(dictionary, "Fault Code", true));
                if (tc != null)
                {
                    j.FaultCodeClassificationID = tc.ID;
                }
            }

            if (CheckDictionaryForNotNullKey(dictionary, "Category"))
            {
                TClassification tc = CategoryForValue(ValueForKey(dictionary, "Category", true));
                if (tc != null)
                {
                    j.CategoryClassificationID = tc.ID;
                }
            }

            if (CheckDictionaryForNotNullKey(dictionary, "Status"))
            {
                TClassification tc = StatusForValue(ValueForKey(dictionary, "Status", true));
                if (tc != null)
                {
                    j.StatusClassificationID = tc.ID;
                }
            }

            // Looks the name up as staff through TStaff.FindPerson. When it is found, both the ID
            // and the display text are set from the row.
            if (CheckDictionaryForNotNullKey(dictionary, "Responsible Contact"))
            {
                var tc = TStaff.FindPerson(ValueForKey(dictionary, "Responsible Contact", true));
                var unfoundrc = ValueForKey(dictionary, "Responsible Contact", true);
                if (tc != null)
                {
                    j.ResponsibleContactID = tc.ID;
                    jobContainer.ResponsibleContact = unfoundrc;
                }
                else
                {
                    // Warns only the first time a name is missing. For example, ten rows naming
                    // the same unknown person add one warning, and none of those jobs gets a
                    // responsible contact.
                    if (!unfound_responsible_contacts.Contains(unfoundrc))
                    {
                        unfound_responsible_contacts.Add(unfoundrc);
                        AddWarning(String.Format("Responsible Contact '{0}' not found in database", unfoundrc), "Responsible Contact not set for job");
                    }
                }
            }

            // Charges are parsed with SetSafeDecimalForValue, and tax codes are resolved through
            // TaxCodeForValue.
            if (CheckDictionaryForNotNullKey(dictionary, "Carriage"))
            {
                j.Carriage = SetSafeDecimalForValue(ValueForKey(dictionary, "Carriage", true));
            }

            if (CheckDictionaryForNotNullKey(dictionary, "Carriage Tax Code"))
            {
                j.CarriageTaxCodeID = TaxCodeForValue(ValueForKey(dictionary, "Carriage Tax Code", true));
            }

            if (CheckDictionaryForNotNullKey(dictionary, "CallOut Charge"))
            {
                j.Callout = SetSafeDecimalForValue(ValueForKey(dictionary, "CallOut Charge", true));
            }

            if (CheckDictionaryForNotNullKey(dictionary, "Callout Tax Code"))
            {
                j.CalloutTaxCodeID = TaxCodeForValue(ValueForKey(dictionary, "Callout Tax Code", true));
            }

            return j;
        }

        #region New Company

        /// <summary>
        /// Reuses a company created earlier in this import when its CompanyName matches exactly.
        /// Otherwise it creates a Company-type record, calls Add(), and keeps it in _newCompanies
        /// until save or cancel.
        /// </summary>
        private TCompany FindOrCreateNewCompany(string customerName)
        {
            TCompany c;
            if (_newCompanies.Any(o => o.CompanyName == customerName))
            {
                c = _newCompanies.FirstOrDefault(o => o.CompanyName == customerName);
            }
            else
            {
                c = new TCompany();
                c.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
                c.CompanyName = customerName;
                c.Type = TCompany.eCompanyType.Company;
                c.Add();
                _newCompanies.Add(c);
                // The warning is added only when the company is created, so later rows that reuse
                // it add no further warning.
                AddWarning(String.Format("Customer '{0}' not found in database", customerName), "New company record will be created upon saving");
            }

            return c;
        }

        /// <summary>
        /// Builds a Person-type company named after the two names. It returns null without creating
        /// anything if either name is empty.
        /// </summary>
        private TCompany FindOrCreateNewPerson(string firstname, string surname, string salutation)
        {
            if (string.IsNullOrEmpty(firstname) || string.IsNullOrEmpty(surname))
            {
                AddWarning(String.Format("Please provide first and surname for Person type company"), "New Person (Company) will not be created");
                return null;
            }

            // For example, "Ann" and "Lee" give "Ann Lee". This name is also the reuse key.
            string customerName = firstname + " " + surname;

            TCompany c;
            // People and companies share _newCompanies and are matched only by CompanyName. So a
            // company named "Ann Lee" created earlier is returned here too, and salutation and
            // names are set only on first creation.
            if (_newCompanies.Any(o => o.CompanyName == customerName))
            {
                c = _newCompanies.FirstOrDefault(o => o.CompanyName == customerName);
            }
            else
            {
                c = new TCompany();
                c.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
                c.CompanyName = customerName;
                c.FirstName = firstname;
                c.Surname = surname;
                c.Salutation = salutation;
                c.Type = TCompany.eCompanyType.Person;
                c.Add();
                _newCompanies.Add(c);
                AddWarning(String.Format("Customer '{0}' not found in database", customerName), "New company record will be created upon saving");
            }

            return c;
        }
        #endregion

        /// <summary>
        /// Sets LocationCompanyID from "Location Account Code" or, when that is blank, from
        /// "Location Company". Only the company-name route can create a new company.
        /// </summary>
        private void SetJobLocationCustomer(Dictionary<string, string> dictionary, TJob j)
        {
            int cid = 0;
            string accCode = "";
            // Location Account Code
            if (CheckDictionaryForNotNullKey(dictionary, "Location Account Code"))
            {
                accCode = ValueForKey(dictionary, "Location Account Code", true);
                // Lookup by account code only, with no creation. An unknown code ends at the
                // warning below.
                cid = TCompany.GetIDForAccountCode(accCode, true, false);
            }
            else if (CheckDictionaryForNotNullKey(dictionary, "Location Company"))
            {
                string compName = ValueForKey(dictionary, "Location Company", true);
                cid = TCompany.GetIDForCompanyName(compName);
                if (cid <= 0)
                {
                    TCompany c = FindOrCreateNewCompany(compName);
                    cid = c.ID;
                }
            }

            // Without a resolved company, LocationCompanyID keeps its existing value. The warning
            // shows the account code, which is empty when only a company name was given.
            if (cid <= 0)
            {
                AddWarning(String.Format("Location Customer with account code: '{0}' not found in database", accCode), "New company not created as no company name given");
                return;
            }
            j.LocationCompanyID = cid;
        }

        /// <summary>
        /// Sets InvoiceCompanyID and the invoice display name. It follows the same precedence as
        /// the location customer: account code first, then company name, and only the name route
        /// creates a company.
        /// </summary>
        private void SetJobInvoiceCustomer(Dictionary<string, string> dictionary, JobContainer jc)
        {
            TJob j = jc.Job;
            TCompany c = null;
            string accCode = "";
            int cid = 0;
            // Invoice Account Code
            if (CheckDictionaryForNotNullKey(dictionary, "Invoice Account Code"))
            {
                accCode = ValueForKey(dictionary, "Invoice Account Code", true);
                cid = TCompany.GetIDForAccountCode(accCode, true, false);
                if (cid > 0)
                {
                    // The company is loaded with the Active read option so its name can be shown.
                    c = new TCompany(cid, TBase.eReadOptions.Active);
                }
            }
            else if (CheckDictionaryForNotNullKey(dictionary, "Invoice Company"))
            {
                string compName = ValueForKey(dictionary, "Invoice Company", true);
                cid = TCompany.GetIDForCompanyName(compName);
                if (cid > 0)
                {
                    c = new TCompany(cid, TBase.eReadOptions.Active);
                }
                else
                {
                    // An unknown name reuses or creates an in-memory company, shared with the
                    // customer and location lookups.
                    c = FindOrCreateNewCompany(compName);
                    cid = c.ID;
                }
            }

            // An unresolved invoice company leaves InvoiceCompanyID unchanged, and no display name
            // is recorded.
            if (cid <= 0)
            {
                AddWarning(String.Format("Invoice Customer with account code: '{0}' not found in database", accCode), "New company not created as no company name given");
                return;
            }
            j.InvoiceCompanyID = cid;

            if (c != null)
            {
                jc.InvoiceCustomer = c.CompanyName;
            }
        }

        /// <summary>
        /// Adds one equipment ID to the container from the row's "Equipment Serial". Equipment is
        /// matched by serial within the job's location site. When the site was created in this
        /// import, the site's ID is used as the grouping; otherwise the stored address's Grouping
        /// is used.
        /// </summary>
        private void SetJobEquipment(Dictionary<string, string> dictionary, JobContainer jobContainer)
        {
            TJob job = jobContainer.Job;
            string eSerial;
            // Without a serial, no equipment is attached for this row.
            if (CheckDictionaryForNotNullKey(dictionary, "Equipment Serial"))
            {
                eSerial = ValueForKey(dictionary, "Equipment Serial", true);
            }
            else
            {
                return;
            }

            // get count of addresses assoc to job

            int eID = 0;
            // Counts stored, non-draft addresses with the job's location address ID. The result is
            // used only when the site was not created in this import.
            XAddress x_addresses = new XAddress();
            TSearchCriteriaGroup g = new TSearchCriteriaGroup();
            g.Items.Add(new TSearchCriteriaItem("ID|(int)|Address|ID", eSearchOperator.EQUALS, job.LocationAddressID));
            g.Items.Add(new TSearchCriteriaItem("__Draft|(bool)|Address|__Draft", eSearchOperator.EQUALS, false));
            List<Garrora.Data.X.XAddress> list_addr = x_addresses.GetList<Garrora.Data.X.XAddress>(new List<string> { "ID", "Description" }, g);

            // For a site created in this import, no stored equipment can belong to it, so only
            // equipment made earlier in this import is searched before creating a new item.
            if (_newSites.Any(o => o.ID == job.LocationAddressID))
            {

                // Reuses equipment from an earlier row with the same serial and the same new site,
                // so two rows naming serial "S1" at that site share one item.
                if (_newEquipment.Any(o => o.Serial == eSerial && o.AddressGrouping == job.LocationAddressID))
                {
                    var newEID = _newEquipment.FirstOrDefault(o => o.Serial == eSerial && o.AddressGrouping == job.LocationAddressID).EquipmentID;
                    jobContainer.NewEquipmentIDs.Add(newEID);
                }
                else
                {
                    //cancel new equipment in cancel override, cos needs to use CancelItemsInList

                    TEquipment e = new TEquipment();
                    // Add() is called before the fields are set. The item stays in _newEquipment
                    // until SaveSpecific or CancelSpecific.
                    e.Add();
                    e.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
                    e.Serial = eSerial;
                    if (CheckDictionaryForNotNullKey(dictionary, "Equipment Description"))
                    {
                        e.Description = ValueForKey(dictionary, "Equipment Description", true);
                    }
                    if (CheckDictionaryForNotNullKey(dictionary, "Equipment Make"))
                    {
                        e.Make = ValueForKey(dictionary, "Equipment Make", true);
                    }
                    if (CheckDictionaryForNotNullKey(dictionary, "Equipment Model"))
                    {
                        e.Model = ValueForKey(dictionary, "Equipment Model", true);
                    }
                    // Holds the in-memory site's ID as the grouping.
                    e.AddressGrouping = job.LocationAddressID;
                    _newEquipment.Add(e);
                    jobContainer.NewEquipmentIDs.Add(e.ID);
                    AddWarning(String.Format("Could not find Equipment with Serial: '{0}' in database", eSerial), String.Format("Equipment '{0}' will be added to Job Location Site on saving", e.Description));
                }
            }
            else
            {
                // Equipment is linked only when exactly one stored, non-draft address matches.
                // With none, for example when the address is a draft, the serial is ignored and no
                // warning is added.
                if (list_addr.Count == 1)
                {
                    TAddress addr = new TAddress(job.LocationAddressID, TBase.eReadOptions.Archived);
                    // The stored address's Grouping, not its ID, is the key for finding existing
                    // equipment.
                    eID = TEquipment.GetIDForSerialAndAddressGrouping(eSerial, addr.Grouping);
                    if (eID > 0)
                    {
                        jobContainer.ExistingEquipmentIDs.Add(eID);
                    }
                    else
                    {
                        // Before creating a new item, looks for equipment created earlier in this
                        // import with the same serial and grouping.
                        if (_newEquipment.Any(o => o.Serial == eSerial && o.AddressGrouping == addr.Grouping))
                        {
                            var nee = _newEquipment.FirstOrDefault(o => o.Serial == eSerial && o.AddressGrouping == addr.Grouping);
                            jobContainer.NewEquipmentIDs.Add(nee.EquipmentID);
                        }
                        else
                        {
                            if (!_newEquipment.Any(o => o.Serial == eSerial && o.AddressGrouping == addr.Grouping))
                            {
                                //cancel new equipment in cancel override, cos needs to use CancelItemsInList

                                TEquipment e = new TEquipment();
                                e.Add();
                                e.Serial = eSerial;
                                if (CheckDictionaryForNotNullKey(dictionary, "Equipment Description"))
                                {
                                    e.Description = ValueForKey(dictionary, "Equipment Description", true);
                                }
                                if (CheckDictionaryForNotNullKey(dictionary, "Equipment Make"))
                                {
                                    e.Make = ValueForKey(dictionary, "Equipment Make", true);
                                }
                                if (CheckDictionaryForNotNullKey(dictionary, "Equipment Model"))
                                {
                                    e.Model = ValueForKey(dictionary, "Equipment Model", true);
                                }

                                // New equipment for a stored site takes the address's Grouping, so
                                // later rows at that site match it at the lookup above.
                                e.AddressGrouping = addr.Grouping;
                                _newEquipment.Add(e);
                                jobContainer.NewEquipmentIDs.Add(e.ID);
                                AddWarning(String.Format("Equipment with Serial: '{0}' not found in database", eSerial), String.Format("Equipment '{0}' will be added to Job Location Site on saving", e.Description));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the job's location address from "Location Site Ref". The reference is looked up in
        /// the database first, then among sites created earlier in this import, and otherwise a new
        /// site is built from the "Location Site ..." columns. Without a reference, the company's
        /// main address is used.
        /// </summary>
        private void SetJobLocationSite(Dictionary<string, string> dictionary, JobContainer jc)
        {
            TJob j = jc.Job;
            if (CheckDictionaryForNotNullKey(dictionary, "Location Site Ref"))
            {
                string siteref = ValueForKey(dictionary, "Location Site Ref", true);
                // A positive ID is a stored site. An ID of 0 leads to the in-memory search or
                // creation. A negative ID matches neither branch, and the location address is left
                // unchanged.
                int sID = TAddress.GetIDForReference(siteref);
                if (sID > 0)
                {
                    j.LocationAddressID = sID;
                }
                else
                {
                    // Reuses a site created by an earlier row. NewSiteRef is recorded so the job
                    // can be repointed at the stored site after saving.
                    if (sID == 0 && _newSites.Any(o => o.Reference.Equals(siteref)))
                    {
                        jc.NewSiteRef = siteref;
                        j.LocationAddressID = _newSites.First(o => o.Reference.Equals(siteref)).ID;
                    }
                    else if (sID == 0 && !_newSites.Any(o => o.Reference.Equals(siteref)))
                    {
                        // Creates the site in memory and calls Add() before setting fields. It is
                        // written during SaveSpecific or discarded by CancelSpecific.
                        TAddress siteAddress = new TAddress();
                        siteAddress.Add();
                        siteAddress.Reference = siteref;
                        // The site is attached to the job's location company, which must already
                        // be set at this point.
                        siteAddress.ForeignTable = "[Company]";
                        siteAddress.ForeignID = j.LocationCompanyID;

                        if (CheckDictionaryForNotNullKey(dictionary, "Location Site Description"))
                        {
                            siteAddress.Description = ValueForKey(dictionary, "Location Site Description", true);
                        }
                        else
                        {
                            // With no description column, the reference doubles as the
                            // description.
                            siteAddress.Description = siteref;
                        }
                        if (CheckDictionaryForNotNullKey(dictionary, "Location Site Line 1"))
                        {
                            siteAddress.Line1 = ValueForKey(dictionary, "Location Site Line 1", true);
                        }
                        if (CheckDictionaryForNotNullKey(dictionary, "Location Site Line 2"))
                        {
                            siteAddress.Line2 = ValueForKey(dictionary, "Location Site Line 2", true);
                        }

                        if (CheckDictionaryForNotNullKey(dictionary, "Location Site Line 3"))
                        {
                            siteAddress.Line3 = ValueForKey(dictionary, "Location Site Line 3", true);
                        }

                        if (CheckDictionaryForNotNullKey(dictionary, "Location Site Town/City"))
                        {
                            siteAddress.Town = ValueForKey(dictionary, "Location Site Town/City", true);
                        }

                        if (CheckDictionaryForNotNullKey(dictionary, "Location Site Postcode"))
                        {
                            siteAddress.Postcode = ValueForKey(dictionary, "Location Site Postcode", true);
                        }

                        if (CheckDictionaryForNotNullKey(dictionary, "Location Site County/State"))
                        {
                            siteAddress.County = ValueForKey(dictionary, "Location Site County/State", true);
                        }

                        if (CheckDictionaryForNotNullKey(dictionary, "Location Site Country"))
                        {
                            // Stores the code of the TCountry returned by CountryForValue for the
                            // row's country text.
                            siteAddress.CountryCode = CountryForValue(ValueForKey(dictionary, "Location Site Country", true)).Code;
                        }

                        if (CheckDictionaryForNotNullKey(dictionary, "Location Site Telephone"))
                        {
                            siteAddress.Telephone = ValueForKey(dictionary, "Location Site Telephone", true);
                        }

                        if (CheckDictionaryForNotNullKey(dictionary, "Location Site Email"))
                        {
                            siteAddress.EmailAddress = ValueForKey(dictionary, "Location Site Email", true);
                        }

                        if (CheckDictionaryForNotNullKey(dictionary, "Location Site Notes"))
                        {
                            siteAddress.Notes_PlainText = ValueForKey(dictionary, "Location Site Notes", true);
                        }

                        // The job points at the in-memory site's ID for now. SaveSpecific looks
                        // the ID up again through NewSiteRef after the site has been written.
                        j.LocationAddressID = siteAddress.ID;
                        jc.NewSiteRef = siteref;
                        _newSites.Add(siteAddress);

                        AddWarning(String.Format("Site with reference '{0}' was not found in the database", siteref), String.Format("Site will be added to Customer '{0}' on saving", j.LocationCompanyName));
                    }
                }
            }
            else
            {
                // Without a site reference, the job's company's main address is used, and a
                // warning is added.
                j.LocationAddressID = j.Company.MainAddress.ID;
                AddWarning("No Site reference provided", "Job company main address will be used for location address");
            }
        }

        /// <summary>
        /// Resolves the job's address contact in two independent passes, first from "Site Contact
        /// Fullname" and then from first name plus surname. When both are given, the second pass
        /// runs last and its contact replaces the first.
        /// </summary>
        private void SetJobSiteLocationContact(Dictionary<string, string> dictionary, JobContainer jobContainer)
        {
            TJob j = jobContainer.Job;
            // This pass only matches existing contacts and creates none. The display name is
            // recorded even when nothing matches.
            if (CheckDictionaryForNotNullKey(dictionary, "Site Contact Fullname"))
            {
                // search for fullname in exisiting location address contacts first
                string fullname = ValueForKey(dictionary, "Site Contact Fullname", true);

                // Candidates come from the location address first and then from the company. The
                // first match in that order wins.
                var loc_addr_cons = new List<TContact>();
                if (j.LocationAddress != null)
                {
                    loc_addr_cons.AddRange(j.LocationAddress.Contacts);
                }
                var comp_cons = new List<TContact>();
                if (j.Company.Contacts != null)
                {
                    comp_cons.AddRange(j.Company.Contacts);
                }

                // Within each source, FirstNameSurname is tried before FullName. For example, "Ann
                // Lee" matches a contact whose FirstNameSurname is "Ann Lee" before one whose
                // FullName is "Ann Lee".
                if (loc_addr_cons.Count > 0
                    && loc_addr_cons.Any(o => o.FirstNameSurname == fullname))
                {
                    j.AddressContactID = loc_addr_cons.First(o => o.FirstNameSurname == fullname).ID;
                    jobContainer.LocationContactMobile = loc_addr_cons.First(o => o.FirstNameSurname == fullname).Mobile;
                }
                else if (loc_addr_cons.Count > 0
                    && loc_addr_cons.Any(o => o.FullName == fullname))
                {
                    j.AddressContactID = loc_addr_cons.First(o => o.FullName == fullname).ID;
                    jobContainer.LocationContactMobile = loc_addr_cons.First(o => o.FullName == fullname).Mobile;
                }
                else if (comp_cons.Count > 0
                    && comp_cons.Any(o => o.FirstNameSurname == fullname))
                {
                    j.AddressContactID = comp_cons.First(o => o.FirstNameSurname == fullname).ID;
                    jobContainer.LocationContactMobile = comp_cons.First(o => o.FirstNameSurname == fullname).Mobile;
                }
                else if (comp_cons.Count > 0
                    && comp_cons.Any(o => o.FullName == fullname))
                {
                    j.AddressContactID = comp_cons.First(o => o.FullName == fullname).ID;
                    jobContainer.LocationContactMobile = comp_cons.First(o => o.FullName == fullname).Mobile;
                }

                jobContainer.LocationContact = fullname;
            }

            // Both names must be present. Unlike the fullname pass, this one creates a contact
            // when no match is found.
            if (CheckDictionaryForNotNullKey(dictionary, "Site Contact First Name")
                && CheckDictionaryForNotNullKey(dictionary, "Site Contact Surname"))
            {
                // search for fullname in exisiting location address contacts first
                string firstname = ValueForKey(dictionary, "Site Contact First Name", true);
                string surname = ValueForKey(dictionary, "Site Contact Surname", true);
                string fullname = firstname + " " + surname;

                var loc_addr_cons = new List<TContact>();
                if (j.LocationAddress != null)
                {
                    loc_addr_cons.AddRange(j.LocationAddress.Contacts);
                }
                var comp_cons = new List<TContact>();
                if (j.Company.Contacts != null)
                {
                    comp_cons.AddRange(j.Company.Contacts);
                }

                // Matches on exact first name and surname, in the location address contacts, then
                // the company contacts, then contacts created earlier in this import.
                if (loc_addr_cons.Count > 0
                    && loc_addr_cons.Any(o => o.FirstName == firstname && o.Surname == surname))
                {
                    j.AddressContactID = loc_addr_cons.First(o => o.FirstName == firstname && o.Surname == surname).ID;
                    jobContainer.LocationContactMobile = loc_addr_cons.First(o => o.FirstName == firstname && o.Surname == surname).Mobile;
                }
                else if (comp_cons.Count > 0
                    && comp_cons.Any(o => o.FirstName == firstname && o.Surname == surname))
                {
                    j.AddressContactID = comp_cons.First(o => o.FirstName == firstname && o.Surname == surname).ID;
                    jobContainer.LocationContactMobile = comp_cons.First(o => o.FirstName == firstname && o.Surname == surname).Mobile;
                }
                else if (_newContacts.Any(o => o.FirstName == firstname && o.Surname == surname))
                {
                    // Contacts created earlier in this import are matched by name alone, whichever
                    // address they were created for.
                    j.AddressContactID = _newContacts.First(o => o.FirstName == firstname && o.Surname == surname).ID;
                    jobContainer.LocationContactMobile = _newContacts.First(o => o.FirstName == firstname && o.Surname == surname).Mobile;
                }
                else
                {
                    // Creates the contact in memory, parented to the location address. The mobile
                    // is set only when the column has text.
                    TContact c = new TContact();
                    c.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
                    c.Add();
                    c.ParentObject = j.LocationAddress;

                    c.FirstName = firstname;
                    c.Surname = ValueForKey(dictionary, "Site Contact Surname", true);
                    if (CheckDictionaryForNotNullKey(dictionary, "Site Contact Mobile"))
                    {
                        c.Mobile = ValueForKey(dictionary, "Site Contact Mobile", true);
                        jobContainer.LocationContactMobile = c.Mobile;
                    }
                    j.AddressContactID = c.ID;

                    // A contact link ties the new contact to the location address's grouping. The
                    // link and the contact are both held until save or cancel.
                    TContactLink cl = new TContactLink();
                    cl.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
                    cl.Add();
                    cl.AddressGrouping = j.LocationAddress.Grouping;
                    cl.ContactID = c.ID;
                    cl.ParentObject = j.LocationAddress;

                    _newContactLinks.Add(cl);
                    _newContacts.Add(c);
                }

                jobContainer.LocationContact = fullname;
            }
        }

        /// <summary>
        /// Links one equipment item to a job. SaveSpecific calls this after the job has been
        /// updated, and the link takes the job's table name and ID.
        /// </summary>
        private void AddNewEquipmentLink(TJob job, int equipmentID)
        {
            TEquipmentLink l = new TEquipmentLink();
            l.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
            l.Add();
            // The link is added to the job's link list and given the job as parent before its
            // fields are set and Update() is called.
            job.EquipmentLinksIncludingdeleted.Add(l);
            l.ParentObject = job;
            l.SomethingChanged = true;
            l.ForeignTable = job._databaseTableName;
            l.ForeignID = job.ID;
            l.EquipmentID = equipmentID;
            l.Update();

            // Called after the link has been updated.
            job.EquipmentItemAdded();
        }

        /// <summary>
        /// Looks a site up by description or reference according to ImportOptions.LinkBy. For any
        /// other LinkBy value, sID stays 0 and that is what ItemForID receives.
        /// </summary>
        private TAddress SiteForValue(string value)
        {
            int sID = 0;
            if (ImportOptions.LinkBy.Equals("Site Description"))
            {
                sID = TAddress.GetIDForDescription(value);
            }
            else if (ImportOptions.LinkBy.Equals("Site Reference"))
            {
                sID = TAddress.GetIDForReference(value);
            }

            return ItemForID<TAddress>(sID);
        }

        /// <summary>
        /// Matches a status by exact, case-sensitive description. Each miss adds a warning, so
        /// unlike responsible contacts, repeated unknown values repeat the warning.
        /// </summary>
        private TClassification StatusForValue(string value)
        {
            TClassification tc = null;
            if (statuses.Any(o => o.Description.Equals(value)))
            {
                tc = statuses.First(o => o.Description.Equals(value));
            }
            else
            {
                AddWarning(String.Format("Could not find '{0}' in Job Statuses, to import Job using this status, cancel import, add Status then import again", value), "No status set for Job");
            }

            return tc;
        }

        /// <summary>
        /// Same exact-description match as StatusForValue, against the job category list.
        /// </summary>
        private TClassification CategoryForValue(string value)
        {
            TClassification tc = null;
            if (categories.Any(o => o.Description.Equals(value)))
            {
                tc = categories.First(o => o.Description.Equals(value));
            }
            else
            {
                AddWarning(String.Format("Could not find '{0}' in Job Categories, to import Job using this category, cancel import, add Category then import again", value), "No category set for Job");
            }

            return tc;
        }

        /// <summary>
        /// Same exact-description match as StatusForValue, against the job fault code list.
        /// </summary>
        private TClassification FaultCodeForValue(string value)
        {
            TClassification tc = null;
            if (fault_codes.Any(o => o.Description.Equals(value)))
            {
                tc = fault_codes.First(o => o.Description.Equals(value));
            }
            else
            {
                AddWarning(String.Format("Could not find '{0}' in Job Fault Codes, to import Job using this Fault Code, cancel import, add Fault Code then import again", value), "No Fault Code set for Job");
            }

            return tc;
        }

        /// <summary>
        /// Removes every leading and every trailing double quote. For example, "\"\"Fix boiler\""
        /// becomes "Fix boiler", while quotes inside the text are kept.
        /// </summary>
        private void TrimQuotesMarks(ref string s)
        {
            // s must not be null. Callers pass only values that passed
            // CheckDictionaryForNotNullKey.
            if (s.StartsWith("\""))
            {
                s = s.TrimStart('"');
            }
            if (s.EndsWith("\""))
            {
                s = s.TrimEnd('"');
            }
        }

        #region Cancel and Save

        /// <summary>
        /// Discards everything this import created: new companies, sites, equipment, contact links
        /// and contacts, and then the jobs. A canceled handler is fired for each item.
        /// </summary>
        public override void CancelSpecific()
        {
            CancelItemsInList(_newCompanies);
            CancelItemsInList(_newSites);
            CancelItemsInList(_newEquipment);
            CancelItemsInList(_newContactLinks);
            CancelItemsInList(_newContacts);

            // Jobs found in the database count are not stored in containers; every container's job
            // was created by this import and is canceled here.
            foreach (JobContainer jc in _jobContainersInMemory)
            {
                jc.Job.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
                jc.Job.Cancel();
                FireItemCanceledHandler(jc.Job);
            }
            // Only the job container list is emptied here.
            _jobContainersInMemory.Clear();
        }

        /// <summary>
        /// Shared cancel step for any held list of TBase records, firing the canceled handler after
        /// each Cancel().
        /// </summary>
        private void CancelItemsInList<T>(List<T> list) where T : TBase
        {
            foreach (T t in list)
            {
                // This call is made on each item before Cancel().
                t.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
                t.Cancel();
                FireItemCanceledHandler(t);
            }
        }

        /// <summary>
        /// Writes everything held in memory, in the order companies, sites, equipment, contacts,
        /// contact links and then jobs, firing a saved handler for each record.
        /// </summary>
        public override void SaveSpecific()
        {
            // Companies go first. New sites can carry a ForeignID that points at one of these
            // companies.
            foreach (TCompany c in _newCompanies)
            {
                // A new company gets its account code generated just before its update.
                c.GenerateCompanyAccountCode_CRM(true);
                c.Update();
                FireItemSavedHandler(c);
            }

            // Sites are written before the jobs, so the reference lookup in the job loop can find
            // them.
            foreach (TAddress s in _newSites)
            {
                s.Update();
                FireItemSavedHandler(s);
            }

            foreach (TEquipment e in _newEquipment)
            {
                e.Update();
                FireItemSavedHandler(e);
            }

            // Contacts are written before the contact links that carry their IDs.
            foreach (TContact c in _newContacts)
            {
                c.Update();
                FireItemSavedHandler(c);
            }

            foreach (TContactLink c in _newContactLinks)
            {
                c.Update();
                FireItemSavedHandler(c);
            }

            // For each job: repoint a new site, update the job, add the held notes, then link the
            // equipment.
            foreach (JobContainer jc in _jobContainersInMemory)
            {
                // A job whose site was created in this import has its LocationAddressID looked up
                // again by reference now that the site has been written.
                if (!string.IsNullOrWhiteSpace(jc.NewSiteRef))
                {
                    jc.Job.LocationAddressID = TAddress.GetIDForReference(jc.NewSiteRef);
                }
                // The job is updated before notes and equipment links are added to it.
                jc.Job.Update();

                // Blank notes are skipped. The same text is passed as both arguments.
                if (!string.IsNullOrWhiteSpace(jc.Note_note))
                {
                    jc.Job.AddNote_Note(jc.Note_note, jc.Note_note);
                }

                if (!string.IsNullOrWhiteSpace(jc.Note_description))
                {
                    jc.Job.AddNote_Description(jc.Note_description, jc.Note_description);
                }

                // Existing and new equipment IDs are linked in the same way. New items were
                // updated above, before this loop runs.
                foreach (int eID in jc.ExistingEquipmentIDs)
                {
                    AddNewEquipmentLink(jc.Job, eID);
                }
                foreach (int eID in jc.NewEquipmentIDs)
                {
                    AddNewEquipmentLink(jc.Job, eID);
                }

                FireItemSavedHandler(jc.Job);
            }
        }
        #endregion

        /// <summary>
        /// Per-job data gathered while rows are processed. It is read by the public getters and by
        /// SaveSpecific.
        /// </summary>
        public class JobContainer
        {
            /// <summary>
            /// Set only by a constructor. Containers are looked up by this job.
            /// </summary>
            public TJob Job { get; private set; }
            public string Note_note { get; set; } = "";
            public string Note_description { get; set; } = "";
            public string NewSiteRef { get; set; } = "";
            /// <summary>
            /// Equipment found in the database. SaveSpecific links these IDs directly.
            /// </summary>
            public List<int> ExistingEquipmentIDs { get; private set; } = new List<int>();
            /// <summary>
            /// Equipment created in this import, identified by the IDs of items in _newEquipment.
            /// </summary>
            public List<int> NewEquipmentIDs { get; private set; } = new List<int>();
            /// <summary>
            /// Display strings. They default to empty and are never written to the job.
            /// </summary>
            public string LocationContact { get; set; } = "";
            public string LocationContactMobile { get; set; } = "";
            public string InvoiceCustomer { get; set; } = "";
            public string ResponsibleContact { get; set; } = "";

            /// <summary>
            /// Used for template jobs, so the template's notes and description are added as notes
            /// when the job is saved.
            /// </summary>
            public JobContainer(TJob job, string note_note, string note_desc)
            {
                Job = job;
                Note_note = note_note;
                Note_description = note_desc;
            }

            /// <summary>
            /// Used for blank new jobs. The notes start empty until the Notes or "Work to be done"
            /// columns fill them.
            /// </summary>
            public JobContainer(TJob job)
            {
                Job = job;
            }
        }

        /// <summary>
        /// Counts every record the import will save. For example, 3 jobs, 1 new company and 2 new
        /// sites give 6.
        /// </summary>
        public override int TotalRecords()
        {
            return _jobContainersInMemory.Count + _newCompanies.Count + _newSites.Count + _newEquipment.Count + _newContacts.Count + _newContactLinks.Count;
        }

        /// <summary>
        /// Records created during this import. They are written by SaveSpecific or canceled by
        /// CancelSpecific.
        /// </summary>
        private List<TCompany> _newCompanies;
        private List<TAddress> _newSites;
        private List<TEquipment> _newEquipment;
        private List<TContact> _newContacts;
        private List<TContactLink> _newContactLinks;
        /// <summary>
        /// Responsible-contact names already warned about in this import.
        /// </summary>
        private List<string> unfound_responsible_contacts;

        /// <summary>
        /// Loaded once, when the importer is created. Values added to these lists after that are
        /// not seen until a new importer is made.
        /// </summary>
        private List<TClassification> categories = TClassification.GetChildList("Job Category");
        private List<TClassification> statuses = TClassification.GetChildList("Job Status");
        private List<TClassification> fault_codes = TClassification.GetChildList("Job Fault Code");
        /// <summary>
        /// Loaded once when the importer is created.
        /// </summary>
        private List<TCountry> countries = TCountry.GetList();

        /// <summary>
        /// One container per job produced by this import, holding new jobs and jobs reused across
        /// rows.
        /// </summary>
        private List<JobContainer> _jobContainersInMemory;
    }
}
