/*
 * Loads and saves company records in the database. UpdateTerrific, reached through the
 * UpdateSpecific override, first saves the contact items and writes the company row through
 * DoUpdate. It then saves the dependent notes, user, rate links, addresses, documents,
 * classifications and SLA linker, stamping each with the company's ID and table. The static
 * GetList overloads and lookups build SQL strings with Sql.Format tokens and pass them to
 * GetListSQL or Sql.ExecuteGetFirstValue. GetListSQL turns reader rows into TCompany objects,
 * drops rows repeated by joins and sorts the result by OrderName. The three
 * ContactItemDisplayInfoItem slots are filled by SetDefaultContactItemLayout and serialized into
 * one column on save.
 */
using System;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Garrora.Interfaces;

namespace Garrora.Data
{
    #region -- TCOMPANY --

    public partial class TCompany : TBase,IDuplicateCheck<TCompany>,IHasNotes,IHasDocuments,IHasEmailRefreshThread,IHasClassifications,IIsLinkable,Garrora.Interfaces.IHasRates,Garrora.Interfaces.IHasCostRates,Garrora.Interfaces.IHasCurrency,Garrora.Interfaces.IHasJobSheets,Garrora.Interfaces.IHasQuotes,Garrora.Interfaces.IHasInvoices,Garrora.Interfaces.IHasSalesOrders,Garrora.Interfaces.IHasContact,Garrora.Interfaces.IHasContactItems,Garrora.Interfaces.IHasPurchaseOrders,Garrora.Interfaces.IHasPurchaseInvoices,Garrora.Interfaces.IIsGenericSearchable,INetworkNotifyOnDelete,Garrora.Interfaces.IHasContacts,Garrora.Interfaces.IHasAddresses,Garrora.Interfaces.IHasProjects,Garrora.Interfaces.IHasIncidents,Garrora.Interfaces.IHasInvoicesAndCredits,Garrora.Interfaces.IHasCalls,Garrora.Interfaces.IHasRefrigerentTransactions,Garrora.Interfaces.IBase,Garrora.Interfaces.IHasQualifications,Garrora.Interfaces.IRemoteCustomerIsolation,Garrora.Interfaces.IRemoteSiteIsolation,Garrora.SLA.IObjectWithSLA, IChksum, IIsSyncable, Garrora.Interfaces.IAudit, Garrora.Interfaces.ISupportsPropertyChangeNotificationsV2
    {

        /// <summary>
        /// Saves the company and everything that hangs off it, in order. The main row is written
        /// only when something changed or a draft is being saved. The notes, user, rate links,
        /// addresses, documents, classifications and SLA linker are saved on every call.
        /// </summary>
        private void UpdateTerrific(bool isDraft, int previousID)
        {
            ArrayList columns = new ArrayList();

            // The ID and version returned by DoUpdate are held in these locals and copied back to
            // the object only near the end, after the child lists have been saved.
            int tmpID = ID;
            int tmpVersion = VersionNumber;
            bool Draft = IsDraft; /* Don't set it here. We're checking whether it's Draft during the Update, to know whether to save the Address for a personal company */

            //these must be saved before rows are contingent on it...
            if (_ContactItemsIncludingDeleted != null)
            {
                // The third argument is true here, as for rate links, while addresses and
                // documents pass false. After saving, items flagged InMemoryDeleted are dropped
                // from the in-memory list so they are not saved again.
                SaveList(_ContactItemsIncludingDeleted, e =>
                {
                    e.ForeignID = ID;
                    e.ForeignTable = TCompany.DatabaseTableName;
                }, true);
                _ContactItemsIncludingDeleted.RemoveAll(o => { return o.InMemoryDeleted; });
            }

            if (SomethingChanged || isDraft)
            {
                string recordType = TCompany.GetRecordTypeString(Type);
                //anything that is not a customer or supplier becomes other
                if (!Customer && !Supplier)
                {
                    // Guarantees at least one role flag is set. Other is only ever switched on
                    // here, never off, so a company that is also a customer or supplier keeps
                    // whatever Other value it already had.
                    _Other = true;
                }

                columns.Add(new columnInfo("RecordType", recordType));
                columns.Add(new columnInfo("CompanyName", CompanyName));
                columns.Add(new columnInfo("Salutation", Salutation));
                columns.Add(new columnInfo("FirstName", FirstName));
                columns.Add(new columnInfo("Surname", Surname));
                columns.Add(new columnInfo("Customer", Customer));
                columns.Add(new columnInfo("Supplier", Supplier));
                columns.Add(new columnInfo("Other", Other));
                columns.Add(new columnInfo("CurrencyID", Currency.ID));
                columns.Add(new columnInfo("DurationFromBase", DurationFromBase));
                columns.Add(new columnInfo("DistanceFromBase", DistanceFromBase));
                columns.Add(new columnInfo("AccountManagerID", _AccountManagerID));
                columns.Add(new columnInfo("TravelAtWorkRates", _TravelAtWorkRates));
                columns.Add(new columnInfo("CustomerAccountCode", _CustomerAccountCode));
                columns.Add(new columnInfo("SupplierAccountCode", _SupplierAccountCode));
                columns.Add(new columnInfo("CustomerNominalCode2", _CustomerNominalCode));
                columns.Add(new columnInfo("SupplierNominalCode2", _SupplierNominalCode));
                columns.Add(new columnInfo("OverrideProductVATCode", _OverrideProductVATCode));
                columns.Add(new columnInfo("GeneralVATCode", _GeneralVATCode));
                columns.Add(new columnInfo("MaterialsVATCode", _MaterialsVATCode));
                columns.Add(new columnInfo("LabourVATCode", _LabourVATCode));
                columns.Add(new columnInfo("MiscVATCode", _MiscVATCode));
                columns.Add(new columnInfo("CarriageVATCode", _CarriageVATCode));
                columns.Add(new columnInfo("CalloutVATCode", _CalloutVATCode));
                columns.Add(new columnInfo("Terms", _Terms));
                columns.Add(new columnInfo("NettMonthly", _NettMonthly));
                columns.Add(new columnInfo("AccountsDepartment", AccountsDepartment));
                columns.Add(new columnInfo("VATNumber", VATNumber));

                // Null slots are skipped rather than kept as gaps, so if only Item2 is set the
                // serialized list holds one entry, in position one.
                var contactItemDisplay = new List<TContactItemDisplay>();
                if (ContactItemDisplayInfoItem1 != null)
                    contactItemDisplay.Add(new TContactItemDisplay(ContactItemDisplayInfoItem1.ContactItemID, ContactItemDisplayInfoItem1.GlobalSettingID));
                if (ContactItemDisplayInfoItem2 != null)
                    contactItemDisplay.Add(new TContactItemDisplay(ContactItemDisplayInfoItem2.ContactItemID, ContactItemDisplayInfoItem2.GlobalSettingID));
                if (ContactItemDisplayInfoItem3 != null)
                    contactItemDisplay.Add(new TContactItemDisplay(ContactItemDisplayInfoItem3.ContactItemID, ContactItemDisplayInfoItem3.GlobalSettingID));

                columns.Add(new columnInfo("ContactItemDisplaySerialization", ContactItem.CalculateContactItemDisplaySerialization(contactItemDisplay)));
                columns.Add(new columnInfo("QBCustomerListID", QBCustomerListID));
                columns.Add(new columnInfo("QBSupplierListID", QBSupplierListID));
                columns.Add(new columnInfo("OnHold", OnHold));
                columns.Add(new columnInfo("OnHoldDate", OnHoldDate));
                columns.Add(new columnInfo("Commissioned", Commissioned));
                columns.Add(new columnInfo("CashOnly", CashOnly));
                columns.Add(new columnInfo("CeasedTrading", CeasedTrading));
                columns.Add(new columnInfo("CeasedTradingDate", CeasedTradingDate));
                columns.Add(new columnInfo("CreditLimit", CreditLimit));
                columns.Add(new columnInfo("MarkupDiscount", MarkupDiscount));
                columns.Add(new columnInfo("Sage200SalesCostCentre", Sage200SalesCostCentre));
                columns.Add(new columnInfo("Sage200SalesDept", _Sage200SalesDept));
                columns.Add(new columnInfo("Sage200PurchaseCostCentre", Sage200PurchaseCostCentre));
                columns.Add(new columnInfo("Sage200PurchaseDept", Sage200PurchaseDept));
                columns.Add(new columnInfo("MiscDescription", MiscDescription));
                columns.Add(new columnInfo("MiscColour", MiscColour));
                columns.Add(new columnInfo("Misc", Misc));
                columns.Add(new columnInfo("StatusClassificationID", StatusClassificationID));
                columns.Add(new columnInfo("PrimarySLAType", PrimarySLAType));
                columns.Add(new columnInfo("ContactsWithHubspotID", ContactsWithHubspotID));
                columns.Add(new columnInfo("Anonymised", _Anonymised));
                columns.Add(new columnInfo("AnonymisedDate", _AnonymisedDate));
                // DoUpdate writes the column list and returns the row's ID. It takes the version
                // by ref so the new version number comes back in tmpVersion.
                tmpID = DoUpdate(columns, ref tmpVersion, isDraft, previousID);

                if (MainAddress != null)
                {
                    // Once the company row has been rewritten, the main address's sync status is
                    // cleared, so a contact sync treats that address as needing to be sent again.
                    Garrora.Utilities.ContactSyncHelpers.ClearSyncStatus(TAddress.DatabaseTableName, this.MainAddress.ID, false);
                }
            }

            // All three note types are written on every save, even when no company column changed.
            TNote.SetNotes(this, _TechNotes, _TechNotes_Formatted, IsDemo, TNote.eNoteType.CustomerTechNotes);
            TNote.SetNotes(this, _JobNotes, _JobNotes_Formatted, IsDemo, TNote.eNoteType.CustomerJobNotes);
            TNote.SetNotes(this, Notes, Notes_Formatted, IsDemo, TNote.eNoteType.CustomerNotes);

            if (User != null)
            {
                // The second callback undeletes the linked user if it is deleted or archived, so
                // attaching a user to the company always leaves it active.
                SaveItem(_User, e =>
                {
                    e.ForeignID = ID;
                    e.ForeignTable = TCompany.DatabaseTableName;
                }
                , e =>
                {
                    if (e.Deleted || e.Archived)
                        e.Undelete();
                }
                );
            }

            // Keeps at most one user per company. With no user, every user listed for the company
            // is deleted; otherwise every listed user whose ID differs from _User is deleted.
            if (User == null)
            {
                foreach (var user in TUser.GetListForCompany(this.ID))
                {
                    user.Delete("by TCompany.UpdateSpecific");
                }
            }
            else
            {
                foreach (var user in TUser.GetListForCompany(this.ID))
                {
                    if (user.ID != _User.ID)
                        user.Delete("by TCompany.UpdateSpecific");
                }
            }

            SaveList(_RateLinks, rl => { rl.ForeignID = ID; rl.ForeignTable = DatabaseTableName; }, true);

            // Default address and contact creation runs for rows already in the database. It can
            // run a second time further down when IsDraft holds; the address part then only fires
            // if Addresses is still null or empty.
            if (IsInDB()) CreateDefaultAddressAndContact_UpdateSpecific();

            if (_Addresses != null)
            {
                // Only addresses not marked for in-memory deletion take part in choosing a main
                // address. FindAll returns a new list, so the sort below does not reorder
                // Addresses itself.
                List<TAddress> addrs = Addresses.FindAll(o => { return !o.InMemoryDeleted; });

                // If no remaining address is main, an invoice address is promoted first; otherwise
                // the one with the lowest Grouping wins. For example, with groupings 7 and 3 and
                // no invoice address, the address with grouping 3 becomes main.
                if (!addrs.Exists(o => { return o.MainAddress; }) && addrs.Count > 0)
                {
                    if (addrs.Exists(o => { return o.InvoiceAddress; }))
                        addrs.Find(o => { return o.InvoiceAddress; }).MainAddress = true;
                    else
                    {
                        addrs.Sort((a, b) => a.Grouping.CompareTo(b.Grouping));
                        addrs[0].MainAddress = true;
                    }
                }
                // The full Addresses list is saved, including items marked deleted, each stamped
                // with this company's ID, table and demo flag.
                SaveList<TAddress>(Addresses, e =>
                {
                    e.ForeignID = ID;
                    e.ForeignTable = DatabaseTable;
                    e.IsDemo = IsDemo;
                }, false);
            }

            if (IsDraft)
            {
                CreateDefaultAddressAndContact_UpdateSpecific();
            }

            // Documents with data and documents without data are kept in two lists, so each list
            // is saved separately.
            SaveList<TDocument>(_DocumentsIncludingDeleted, e =>
            {
                e.ForeignObject = this;
            }, false);

            SaveList<TDocument>(_DocumentsNoDataIncludingDeleted, e =>
            {
                e.ForeignObject = this;
            }, false);

            if (_ClassificationContainer != null)
            {
                // Both the plain classifications and the list that includes defaults are saved.
                TClassificationLink.SaveMethod(_ClassificationContainer.Classifications);
                TClassificationLink.SaveMethod(_ClassificationContainer.ClassificationsIncludingDefaults);
            }

            // The pending deleted invoice address is cleared once the save has finished with it.
            deletedInvoiceAddress = null;
            VersionNumber = tmpVersion;
            ID = tmpID;

            // The SLA linker is saved last, after ID has been set to the value DoUpdate returned.
            SaveItem<TServiceLevelAgreementLinker>(_SLALinker, s =>
            {
                s.ForeignID = ID;
                s.ForeignTable = DatabaseTableName;
            }
            , null);
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            this.UpdateTerrific(isDraft, previousID);
        }

        /// <summary>
        /// Creates a default address when there are no addresses and DontCreateAddresses is false.
        /// It also treats a null Addresses as empty, whatever that flag says.
        /// </summary>
        private void CreateDefaultAddressAndContact_UpdateSpecific()
        {
            if (Addresses == null || (Addresses.Count == 0 && !DontCreateAddresses))
            {
                CreateDefaultAddress();
            }

            try
            {
                // A default contact is added only for person-type records, when the CRM setting
                // asks for it, a main address exists and there are no contacts yet. Any exception
                // from this check or the creation is caught and ignored, so the save carries on.
                if (Type == eCompanyType.Person && Settings.CRM.CreateDefaultContactWhenPerson == true && this.MainAddress != null && this.Contacts.Count == 0)
                {
                    CreateDefaultContact();
                }
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Three optional display slots, null when empty. UpdateTerrific serializes them in order
        /// into ContactItemDisplaySerialization, and SetDefaultContactItemLayout fills them.
        /// </summary>
        public TContactItemDisplay ContactItemDisplayInfoItem1 { get; set; } = null;

        public TContactItemDisplay ContactItemDisplayInfoItem2 { get; set; } = null;

        public TContactItemDisplay ContactItemDisplayInfoItem3 { get; set; } = null;

        /// <summary>
        /// Walks the main address, contact, every address with its contact items and contacts, and
        /// every job with its items. Each value is read only for the side effect of fetching it.
        /// The concatenated string is never used.
        /// </summary>
        public void DeepRead()
        {
            string junk = "";

            // do this to load the telephone numbers as well.
            junk += MainAddress.Description;
            junk += MainAddress.Line1;
            junk += Contact.FullName;

            foreach (TAddress adr in Addresses)
            {
                junk += adr.Line1;
                junk += adr.Telephone;

                foreach (TContactItem contactItem in adr.ContactItemsIncludingDeleted)
                {
                    junk += contactItem.Value;
                }

                foreach (TContact contact in adr.Contacts)
                {
                    junk += contact.FullName + contact.Address.Telephone;
                }
            }


            foreach (TJob job in Jobs)
            {
                junk += job.Title;

                foreach (TJobItem jobitem in job.JobItems_IncludingDeleted)
                {
                    junk += jobitem.Description;
                }
            }
        }

        /// <summary>
        /// Format a single line for the frontend companyname parameter to be stored
        /// </summary>
        public static string FormatOrderName(eCompanyType type, string companyName, string firstName, string surname)
        {
            // For a person the name is built surname first, so "John" and "Smith" give "Smith,
            // John". Any other type uses the company name unchanged.
            return type == eCompanyType.Person ? surname + ", " + firstName : companyName;
        }

        public static List<TCompany> GetListEx()
        {
            // Same result as GetList(): all customers, suppliers and others, without the main
            // address preloaded.
            return GetList(false);
        }

        public static List<TCompany> GetList()
        {
            return GetList(false);
        }

        public static List<TCompany> GetListFor(string foreignTable, int foreignID, TLinker.eLinkReason reason)
        {
            // Selects companies linked from the given foreign row with the given reason. The
            // {!dad} fragments for the linker and company tables are formatted separately and
            // appended after the where clause.
            string sqlTemplate = "select Company.* from Company left join linker on (Table1 = '{0}' and ID1 = {1}) where Company.ID = Linker.ID2 and Linker.reason = '{2}'";
            string linker = Sql.Format("{!dad}", true, TLinker.DatabaseTableName);
            string company = Sql.Format("{!dad}", true, DatabaseTableName);
            string sql = String.Format("{0} {1} {2}", Sql.Format(sqlTemplate, foreignTable, foreignID, reason), linker, company);

            return GetListSQL(sql, null, false);
        }

        /// <summary>
        /// Passing all three role flags as true matches any company with at least one role set.
        /// </summary>
        public static List<TCompany> GetList(bool preloadAddress)
        {
            return GetList(true, true, true, null, preloadAddress);
        }

        /// <summary>
        /// Lists the companies whose addresses are linked to the given engineer
        /// </summary>
        public static List<TCompany> GetListForPreferedEngineerID(int engineerID)
        {
            // Companies are reached through their addresses: LinkerAddress rows for the engineer
            // match addresses by Grouping, and those addresses belong to Company rows. Only
            // current address versions count, and DISTINCT removes companies found through several
            // addresses.
            StringBuilder sql = new StringBuilder();
            sql.Append(@"select DISTINCT Company.* from LinkerAddress");
            sql.Append(@" right join Address on (LinkerAddress.AddressGrouping = Address.Grouping)");
            sql.Append(@" right join Company on (Address.ForeignID = Company.ID)");
            sql.Append(@" where Address.ForeignTable = '[Company]' and LinkerAddress.ForeignID = {0} and LinkerAddress.Reason = 'EngineerToAddress' AND Address.CurrentVersion = 1");

            var company = Sql.Format("{!dad}", true, DatabaseTableName);
            var linker = Sql.Format("{!dad}", true, TLinkerAddress.DatabaseTableName);
            var address = Sql.Format("{!dad}", true, TAddress.DatabaseTableName);
            // Each table's {!dad} fragment is appended straight after the where clause. The
            // engineer ID fills {0} only in the final Sql.Format call below.
            sql.Append(company);
            sql.Append(linker);
            sql.Append(address);

            return GetList<TCompany>(Sql.Format(sql.ToString(), engineerID));
        }

        public static List<TCompany> GetArchivedAndDeleted()
        {
            // Returns rows that are archived or deleted, as a direct counterpart to the filtered
            // lists.
            return GetListSQL(Sql.Format("select {0}.* FROM {0} WHERE [archived]={true} OR [deleted]={true}", TCompany.DatabaseTableName), null, false);
        }

        public static List<TCompany> GetList(Garrora.Components.TDataEventContainer deh)
        {
            return GetList(true, true, true, deh);
        }

        public static List<TCompany> GetList(bool Customer, bool Supplier, bool Other, Garrora.Components.TDataEventContainer deh)
        {
            return GetList(Customer, Supplier, Other, deh, false);
        }

        public static List<TCompany> GetList(bool Customer, bool Supplier, bool Other, Garrora.Components.TDataEventContainer deh, bool preloadAddress)
        {
            string SQL;

            // With preloading, the main address columns come back under PRELOAD_ADDRESS_ aliases.
            // The LEFT JOIN keeps companies that have no current main address.
            if (preloadAddress)
            {
                SQL = @"select {0}.*, [Address].[Line1] AS [PRELOAD_ADDRESS_Line1], [Address].[Line2] AS [PRELOAD_ADDRESS_Line2], [Address].[Line3] AS [PRELOAD_ADDRESS_Line3], [Address].[Town] AS [PRELOAD_ADDRESS_Town], [Address].[County] AS [PRELOAD_ADDRESS_County], [Address].[Postcode] AS [PRELOAD_ADDRESS_Postcode], [Address].[CountryCode] AS [PRELOAD_ADDRESS_CountryCode] from {0} LEFT JOIN [Address] ON ([Address].[ForeignID] = [Company].[ID] AND [Address].[ForeignTable] = '{0}' AND [Address].[CurrentVersion]={true} AND [Address].[MainAddress]={true}) where 1=1 {!dad} ";
            }
            else
            {
                SQL = "select {0}.* from {0} where 1=1 {!dad} ";
            }

            // The role filter starts from "1=2" so each selected role can be added with "or".
            // Customer and Supplier alone give "and (1=2 or ...[customer]= {true} or
            // ...[supplier]= {true} )". With no flags set, no role filter is added at all.
            if (Customer | Supplier | Other)
            {
                string WhereClause;
                WhereClause = "";
                WhereClause += " and (1=2 ";

                if (Customer)
                {
                    WhereClause += " or " + TCompany.DatabaseTableName + ".[customer]= {true} ";
                }

                if (Supplier)
                {
                    WhereClause += " or " + TCompany.DatabaseTableName + ".[supplier]= {true} ";
                }

                if (Other)
                {
                    WhereClause += " or " + TCompany.DatabaseTableName + ".[other]={true} ";
                }

                WhereClause += " ) ";

                SQL += WhereClause;
            }

            // Both {0} placeholders receive the company table name.
            SQL = Sql.Format(SQL, true, DatabaseTableName, DatabaseTableName);

            return GetListSQL(SQL, deh, preloadAddress);
        }

        /// <summary>
        /// Unlike GetList, this query has no {!dad} token. With no role flags the clause becomes
        /// "(1=2 or 1=1 )", which matches every row.
        /// </summary>
        public static List<TCompany> GetListIncludingArchived(bool customer, bool supplier, bool other)
        {
            string SQL;

            SQL = "select * from {0} where (1=2 ";

            if (customer)
            {
                SQL += " or " + TCompany.DatabaseTableName + ".[customer]= {true} ";
            }

            if (supplier)
            {
                SQL += " or " + TCompany.DatabaseTableName + ".[supplier]= {true} ";
            }

            if (other)
            {
                SQL += " or " + TCompany.DatabaseTableName + ".[other]={true} ";
            }

            SQL += (customer | supplier | other) ? " ) " : " or 1=1 ) ";

            SQL = Sql.Format(SQL, TCompany.DatabaseTableName);

            return GetList<TCompany>(SQL);
        }


        public static int GetIDForQBListID(string QBListID, bool customer, bool supplier)
        {
            string sql = "";
            // Single quotes are doubled before the value goes into the literal, so O'Neil is
            // matched as 'O''Neil'. A null ID stays null.
            QBListID = QBListID?.Replace("'", "''");

            // Customer takes precedence: when both flags are true only the customer list ID is
            // searched. When neither is true no query runs and 0 is returned.
            if (customer == true)
            {
                sql = Sql.Format("select ID from Company where [QBCustomerListID] = '{0}' {!dad}", QBListID);
            }
            else
            {
                if (supplier == true)
                {
                    sql = Sql.Format("select ID from Company where [QBSupplierListID] = '{0}' {!dad}", QBListID);
                }
            }

            if (sql != "")
            {
                // Only the first value is used. If several companies match, the database's row
                // order decides which one is returned, and 0 stands for no match.
                int? val = Sql.ExecuteGetFirstValue(sql);
                return val != null ? (int)val : 0;
            }
            return 0;
        }

        public static int GetIDForAccountCode(string accountCode, bool customer, bool supplier)
        {
            // Empty or whitespace codes return 0 without querying. As with the QuickBooks lookup,
            // the customer code takes precedence over the supplier code.
            if (string.IsNullOrWhiteSpace(accountCode))
                return 0;

            string sql = "";
            accountCode = accountCode.Replace("'", "''");

            if (customer == true)
            {
                sql = Sql.Format("select ID from Company where [CustomerAccountCode] = '{0}' {!dad}", accountCode);
            }
            else if (supplier == true)
            {
                sql = Sql.Format("select ID from Company where [SupplierAccountCode] = '{0}' {!dad}", accountCode);
            }

            if (sql != "")
            {
                var val = Sql.ExecuteGetFirstValue(sql);
                return val != null ? (int)val : 0;
            }
            return 0;
        }

        public static int GetIDForCompanyName(string companyName)
        {
            if (string.IsNullOrWhiteSpace(companyName))
                return 0;

            string sql = "";
            // Matches the exact stored company name after doubling quotes. It returns the first
            // match's ID, or 0 when the name is blank or nothing matches.
            sql = Sql.Format("select ID from Company where [CompanyName] = '{0}' {!dad}", companyName.Replace("'", "''"));

            if (sql != "")
            {
                var val = Sql.ExecuteGetFirstValue(sql);
                return val != null ? (int)val : 0;
            }
            return 0;
        }

        public static int GetIDForPersonName(string firstname, string surname)
        {
            string sql = "";
            // Only PERSON records match, and both first name and surname must be equal.
            sql = Sql.Format("select ID from Company where [RecordType] = 'PERSON' and [FirstName] = '{0}' and [Surname] = '{1}' {!dad}", firstname.Replace("'", "''"), surname.Replace("'", "''"));

            if (sql != "")
            {
                int? val = Sql.ExecuteGetFirstValue(sql);
                return val != null ? (int)val : 0;
            }
            return 0;
        }

        public static List<TSuperBase> GetSearchListSQL(string SQL)
        {
            return GetSearchListSQL(SQL, Garrora.Search.TSearch.ePreloadMode.NONE);
        }

        public static List<TSuperBase> GetSearchListSQL(string SQL, Garrora.Search.TSearch.ePreloadMode preloadMode)
        {
            List<TSuperBase> Result = new List<TSuperBase>();

            // The address columns are preloaded only in the COMPANYSEARCH_Address mode. The
            // companies are returned upcast to TSuperBase for the generic search.
            foreach (TCompany Rec in TCompany.GetListSQL(SQL, null, preloadMode == Garrora.Search.TSearch.ePreloadMode.COMPANYSEARCH_Address))
            {
                Result.Add(Rec);
            }

            return Result;
        }

        /// <summary>
        /// Returns _all_ companies with a given grouping attribute. 
        /// </summary>
        /// <param name="grouping">Grouping attribute determines which Company "history" is retrieved</param>
        public static List<TCompany> GetListOfCompanyHistory(int grouping)
        {
            // Every row sharing the grouping value is returned, one per saved version, except
            // those filtered by the deleted and draft tokens.
            string SQL = Sql.Format("select * from {0} where [grouping]={1} {!deleted} {!draft}", DatabaseTableName, grouping);
            return GetListSQL(SQL, null, false);
        }




        #region -- DB READ / WRITE--
        /// <summary>
        /// Look up company; return true if a customer/supplier/other, according to parameter.
        /// </summary>
        /// <returns>True/False</returns>   
        public static bool IsCompany(int companyID, eCompanyClassificationType classiifcationType)
        {
            // Counts rows with this ID that carry the requested role flag. A null or zero count
            // gives false.
            string sql = "select count(id) from Company where ID={0} and ";

            switch (classiifcationType)
            {
                case eCompanyClassificationType.Customer:
                    sql += "Customer={true} ";
                    break;
                case eCompanyClassificationType.Supplier:
                    sql += "Supplier={true}";
                    break;
                case eCompanyClassificationType.Other:
                    sql += "Other = {true}";
                    break;
            }

            int? found = Sql.ExecuteGetFirstValue(Sql.Format(sql, companyID));

            if ((found == null) || (found == 0))
                return false;
            return true;
        }

        public static List<TCompany> GetSubContractorsWithEngineers()
        {
            // Finds companies with at least one address linked through ContactLink to a contact
            // flagged as an engineer. DISTINCT stops a company with several such contacts from
            // appearing more than once.
            return GetListSQL(Sql.Format(
                "SELECT DISTINCT [Company].* FROM ((([Company] " +
                "INNER JOIN [Address] ON [Address].[ForeignID] = [Company].[ID]) " +
                "INNER JOIN [ContactLink] ON [ContactLink].[AddressGrouping] = [Address].[Grouping]) " +
                "INNER JOIN [Contact] ON [Contact].[ID] = [ContactLink].[ContactID]) " +
                "WHERE [Address].[ForeignTable] = '[Company]' AND [Contact].[Engineer] = {true} {!dad}"
                , true, DatabaseTableName
                ), null, false);
        }

        /// <summary>
        /// This method actually populates the info
        /// </summary>
        /// <param name="SQL"></param>
        /// <param name="deh"></param>
        /// <param name="preloadAddress"></param>
        /// <returns></returns>
        public static List<TCompany> GetListSQL(string SQL, Garrora.Components.TDataEventContainer deh = null, bool preloadAddress = false)
        {
            TSuperBase.DbContainer results = new TSuperBase.DbContainer();

            TCompany item = new TCompany();
            List<TCompany> list = new List<TCompany>();
            // A limit of -1 means unlimited: the break below also needs displayLimit >= 0, so with
            // -1 every row is read.
            int displayLimit = -1;
            List<int> existanceCheck = new List<int>();
            // The duplicate check uses a case-insensitive text search, so any query containing
            // JOIN, including LEFT JOIN, drops repeated company IDs.
            bool containsJoin = SQL.ToUpper().Contains("JOIN");
            try
            {
                results = GetListStart(SQL);

                // If the query returned no reader, the list comes back empty, and GetListEnd still
                // runs in the finally block.
                if (results.dataReader == null)
                    return list;

                int counter = 0;

                while (results.dataReader.Read())
                {
                    int dataLineID = (int)results.dataReader["ID"];
                    //only add if this is the first instance of the specifc dataLine (If it's a join)
                    if (containsJoin && existanceCheck.Contains(dataLineID))
                    {
                        //do nothing
                    }
                    else
                    {
                        existanceCheck.Add(dataLineID);
                        counter++;
                        item = new TCompany();

                        if (deh != null)
                        {
                            // The event handlers are attached before LoadData so lock and state
                            // events raised while loading reach the caller.
                            item.OnLockError += deh.OnLockError;
                            item.OnStateChange += deh.OnStateChange;
                        }

                        item.LoadData(results.dataReader, false);

                        if (preloadAddress)
                        {
                            // This reads the PRELOAD_ADDRESS_ columns from the same row. It needs
                            // a query that selects them, as GetList does when preloadAddress is
                            // set.
                            item.PreloadMainAddress(results.dataReader);
                        }

                        list.Add(item);
                        if (counter >= displayLimit && displayLimit >= 0)
                        {
                            break;
                        }
                    }
                }
                // Results are sorted by OrderName whatever ORDER BY the SQL carried.
                list.Sort((p1, p2) => p1.OrderName.CompareTo(p2.OrderName));
            }
            finally
            {
                GetListEnd(results);
            }
            return list;
        }

        /// <summary>
        ///     Converts from the string RecordType of the DB to an enum type
        /// </summary>
        /// <param name="recordType">The record type in a string format</param>
        /// <returns></returns>
        public static eCompanyType GetCompanyType(string recordType)
        {
            // The match is exact and case-sensitive. "PERSON" and "COMPANY" map to their types,
            // and anything else, such as "person" or null, gives Unknown.
            switch (recordType)
            {
                case "PERSON": return eCompanyType.Person;
                case "COMPANY": return eCompanyType.Company;
                default: return eCompanyType.Unknown;
            }
        }
        #endregion

        /// <summary>
        /// This function is called to set a default company item layout before the susequent save.
        /// </summary>
        public void SetDefaultContactItemLayout()
        {
            // Runs only when no layout has been stored yet. Only as many slots as there are
            // returned items are set. For example, two items set Item1 and Item2 and leave Item3
            // with whatever value it already had.
            if (this._ContactItemDisplaySerialization == null || this._ContactItemDisplaySerialization == "")
            {
                List<TContactItemDisplay> InfoDisplayValue = ContactItem.SetDefaultContactItemLayout("[Company]", ID, this._ContactItemDisplaySerialization, ContactItems);
                if(InfoDisplayValue.Count > 0)
                {
                    ContactItemDisplayInfoItem1 = InfoDisplayValue[0];
                }
                if (InfoDisplayValue.Count > 1)
                {
                    ContactItemDisplayInfoItem2 = InfoDisplayValue[1];
                }
                if (InfoDisplayValue.Count > 2)
                {
                    ContactItemDisplayInfoItem3 = InfoDisplayValue[2];
                }
            }
        }
    }

    #endregion -- TCompany --
}
