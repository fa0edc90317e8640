/*
 * Keeps in-memory lookups of stock records, currencies, contacts, contact account refs, nominals
 * and tracking items fetched from an accounts provider, so repeated existence and tax-code checks
 * don't each call the provider. Each public lookup checks the matching Loaded flag, calls a
 * private Load method to rebuild the dictionary under its lock when the flag is false, then reads
 * under that same lock. The Invalidate methods only reset a flag so the next lookup reloads, while
 * Clear also empties the dictionaries. The provider passed in decides which methods are allowed
 * and the key form: QuickBooks Online stock and contact-name keys are upper-cased, Xero keys are
 * kept as given. The flags don't record which provider filled a dictionary, so later calls read
 * whatever the first load stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.Accounting.Interfaces;
using Garrora.Accounting.Providers.Xero;
using Garrora.Accounting.Providers.QuickBooksOnline;
using Garrora.Data;
using Garrora.Accounting.Providers.XeroShared;
using Garrora.Accounting.Providers;
using Microsoft.Win32;

namespace Garrora.Accounting.Caching
{
    /// <summary>
    /// Holds no provider of its own; every public method takes the provider as a parameter, and
    /// type checks on it choose the branch. Each dictionary is guarded by locking on the dictionary
    /// object itself.
    /// </summary>
    public class AccountsCache
    {
        /// <summary>
        /// Each flag says whether its dictionary has been filled. Lookups read it outside the lock,
        /// so two callers that both see false each run a full reload in turn; since every reload
        /// clears first, the last load's contents remain.
        /// </summary>
        public bool StockRecordsLoaded = false;
        public bool CurrenciesLoaded = false;
        public bool ContactsLoaded = false;
        public bool ContactAccountRefsIncArchivedLoaded = false;
        public bool NominalsLoaded = false;
        public bool TrackingLoaded = false;

        /// <summary>
        /// Resets only the flag and keeps the entries; the next contact lookup calls
        /// LoadContactAddresses, which clears both contact dictionaries before refilling them. The
        /// other Invalidate methods work the same way for their own dictionaries.
        /// </summary>
        public void InvalidateContactCache()
        {
            ContactsLoaded = false;
        }
        public void InvalidateStockRecordsCache()
        {
            StockRecordsLoaded = false;
        }
        public void InvalidateCurrenciesCache()
        {
            CurrenciesLoaded = false;
        }
        public void InvalidateTrackingCache()
        {
            TrackingLoaded = false;
        }
        public void InvalidateContactAccountRefsIncArchivedCache()
        {
            ContactAccountRefsIncArchivedLoaded = false;
        }

        /// <summary>
        /// StockRecordsByName isn't emptied here, but StockRecordsLoaded becomes false, so the next
        /// stock lookup rebuilds both stock indexes together.
        /// </summary>
        public void Clear()
        {
            lock (StockRecords)
            {
                StockRecords.Clear();
                StockRecordsLoaded = false;
            }
            lock (Currencies)
            {
                Currencies.Clear();
                CurrenciesLoaded = false;
            }
            // Takes ContactsByName before ContactsByAccountRef, the same order as
            // LoadContactAddresses, so the two cannot block each other.
            lock (ContactsByName)
            {
                lock (ContactsByAccountRef)
                {
                    ContactsByAccountRef.Clear();
                    ContactsByName.Clear();
                    ContactsLoaded = false;
                }
            }
            lock (ContactAccountRefsIncArchived)
            {
                ContactAccountRefsIncArchived.Clear();
                ContactAccountRefsIncArchivedLoaded = false;
            }
            lock (Nominals)
            {
                Nominals.Clear();
                NominalsLoaded = false;
            }
            lock (Tracking)
            {
                Tracking.Clear();
                TrackingLoaded = false;
            }
        }

        #region private cache loading methods

        /// <summary>
        /// Rebuilds Nominals from a QuickBooks Online provider, keyed by AccountRef; records with
        /// an empty ref are skipped and for a repeated ref the first record wins. The cast needs a
        /// QBOAccountsProvider, which NominalExists checks first. There's no catch, so a provider
        /// failure reaches the caller with NominalsLoaded still false.
        /// </summary>
        private void LoadNominals(IAccountsProvider ap)
        {
            lock (Nominals)
            {
                Nominals.Clear();
                foreach (var nr in ((QBOAccountsProvider)ap).GetNominalRecords())
                {
                    if (!string.IsNullOrEmpty(nr.AccountRef) && !Nominals.ContainsKey(nr.AccountRef))
                    {
                        Nominals.Add(nr.AccountRef, nr);
                    }
                }
                NominalsLoaded = true;
            }
        }

        /// <summary>
        /// Rebuilds both stock indexes, by product code and by name, from one pass over the
        /// provider's records. Keying depends on the provider type, and failures are either logged
        /// or rethrown depending on it too.
        /// </summary>
        private void LoadStockRecordCache(IAccountsProvider ap)
        {
            try
            {
                lock (StockRecords)
                {
                    StockRecords.Clear();
                    StockRecordsByName.Clear();

                    foreach (StockRecord sr in ap.GetStockRecords())
                    {
                        // A QuickBooks record with no product code goes under a fresh GUID string,
                        // so it is still cached, can't clash with another key, and is never found
                        // by a code lookup.
                        if (ap is QBOAccountsProvider && string.IsNullOrEmpty(sr.ProductCode))
                        {
                            StockRecords.Add(Guid.NewGuid().ToString(), sr);
                        }
                        else if (ap is QBOAccountsProvider)
                        {
                            // Upper-cased, as the QuickBooks lookups upper-case their input.
                            if (!StockRecords.ContainsKey(sr.ProductCode.ToUpper()))
                            {
                                StockRecords.Add(sr.ProductCode.ToUpper(), sr);
                            }
                        }
                        else if (ap is Providers.Xero2.Xero2AccountsProvider)
                        {
                            // Xero2 keys are exact, so 'abc' and 'ABC' are both kept; an exact
                            // repeat keeps the first record.
                            if (!StockRecords.ContainsKey(sr.ProductCode))
                            {
                                StockRecords.Add(sr.ProductCode, sr);
                            }
                        }
                        else
                        {
                            // Other providers add directly, so a repeated code makes Add throw an
                            // ArgumentException, which the catch below handles by provider type.
                            StockRecords.Add(sr.ProductCode, sr);
                        }

                        // The name index follows the same pattern: empty names get a GUID key,
                        // QuickBooks names are upper-cased with the first one winning, and all
                        // other names are added as given.
                        if (string.IsNullOrEmpty(sr.Name))
                        {
                            StockRecordsByName.Add(Guid.NewGuid().ToString(), sr);
                        }
                        else if (ap is QBOAccountsProvider)
                        {
                            if (!StockRecordsByName.ContainsKey(sr.Name.ToUpper()))
                            {
                                StockRecordsByName.Add(sr.Name.ToUpper(), sr);
                            }
                        }
                        else
                        {
                            StockRecordsByName.Add(sr.Name, sr);
                        }
                    }

                    // Set only once both indexes are complete; any failure leaves it false so the
                    // next lookup tries the load again.
                    StockRecordsLoaded = true;
                }
            }
            catch (Exception ex)
            {
                // Only Xero providers other than Xero2 have the failure logged and swallowed; the
                // dictionaries may then hold only the records added before it, and
                // StockRecordsLoaded stays false. Xero2 and every non-Xero provider rethrow.
                if (ap is IXeroAccountsProvider)
                {
                    if (ap is Providers.Xero2.Xero2AccountsProvider)
                    {
                        throw ex;
                    }

                    if (ex.InnerException == null)
                    {
                        TAudit.Write(TConst.AuditType.General, "Loading Xero LoadStockRecordCache cache: " + ex.Message);
                    }
                    else
                    {
                        TAudit.Write(TConst.AuditType.General, "Loading Xero LoadStockRecordCache cache: " + ex.Message + " (" + ex.InnerException.Message + ")");
                    }
                }
                else
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Rebuilds Currencies keyed by Code, where a repeated code makes Add throw. Failures
        /// follow LoadStockRecordCache: logged for Xero providers other than Xero2, rethrown
        /// otherwise, with CurrenciesLoaded left false in both cases.
        /// </summary>
        private void LoadCurrencyCache(IAccountsProvider ap)
        {
            try
            {
                lock (Currencies)
                {
                    Currencies.Clear();

                    foreach (Currency c in ap.GetCurrencies())
                    {
                        Currencies.Add(c.Code, c);
                    }

                    CurrenciesLoaded = true;
                }
            }
            catch (Exception ex)
            {
                if (ap is Providers.Xero.IXeroAccountsProvider)
                {
                    if (ap is Providers.Xero2.Xero2AccountsProvider)
                    {
                        throw ex;
                    }

                    if (ex.InnerException == null)
                    {
                        TAudit.Write(TConst.AuditType.General, "Loading Xero LoadCurrencyCache cache: " + ex.Message);
                    }
                    else
                    {
                        TAudit.Write(TConst.AuditType.General, "Loading Xero LoadCurrencyCache cache: " + ex.Message + " (" + ex.InnerException.Message + ")");
                    }
                }
                else
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Keys tracking items by the string form of their Id. Only Xero2 failures are rethrown;
        /// all others are logged, TrackingLoaded stays false, and GetTracking then returns whatever
        /// was added before the failure and tries the load again on its next call.
        /// </summary>
        private void LoadTrackingCache(IXeroAccountsProvider xap)
        {
            try
            {
                lock (Tracking)
                {
                    Tracking.Clear();

                    foreach (IXeroTracking t in xap.GetTracking())
                    {
                        Tracking.Add(t.Id.ToString(), t);
                    }

                    TrackingLoaded = true;
                }
            }
            catch (Exception ex)
            {
                if (xap is Providers.Xero2.Xero2AccountsProvider)
                {
                    throw ex;
                }

                if (ex.InnerException == null)
                {
                    TAudit.Write(TConst.AuditType.General, "Loading Xero tracking cache: " + ex.Message);
                }
                else
                {
                    TAudit.Write(TConst.AuditType.General, "Loading Xero tracking cache: " + ex.Message + " (" + ex.InnerException.Message + ")");
                }
            }
        }

        /// <summary>
        /// Builds a set of the contact account refs the provider returns, skipping empty refs and
        /// keeping repeats once. A non-Xero provider is rejected before the try, so that exception
        /// reaches the caller; every failure inside the try is only logged, leaving the flag false
        /// and AccountRefInUse answering from an empty or partial set.
        /// </summary>
        private void LoadContactAccountRefsLoadedInArchived(IAccountsProvider ap)
        {
            if (!(ap is IXeroAccountsProvider))
            {
                throw new NotSupportedException("Only supported for xeroaccountsprovider");
            }

            try
            {
                lock (ContactAccountRefsIncArchived)
                {
                    ContactAccountRefsIncArchived.Clear();

                    foreach (string accountRef in ((XeroAccountsProvider)ap).GetContactAccountRefs(true))
                    {
                        if (!string.IsNullOrEmpty(accountRef) && !ContactAccountRefsIncArchived.ContainsKey(accountRef))
                        {
                            ContactAccountRefsIncArchived.Add(accountRef, true);
                        }
                    }

                    ContactAccountRefsIncArchivedLoaded = true;
                }
            }
            catch (Exception ex)
            {
                if (ex.InnerException == null)
                {
                    TAudit.Write(TConst.AuditType.General, "Loading Xero LoadContactAccountRefsLoadedInArchived cache: " + ex.Message);
                }
                else
                {
                    TAudit.Write(TConst.AuditType.General, "Loading Xero LoadContactAccountRefsLoadedInArchived cache: " + ex.Message + " (" + ex.InnerException.Message + ")");
                }
            }
        }

        /// <summary>
        /// Rebuilds both contact indexes while holding both locks, taken name first and account ref
        /// second, the same order as Clear. Xero addresses go into ContactsByName by Description
        /// and into ContactsByAccountRef by CustomerRef, with empty keys skipped and the first
        /// duplicate kept. For QuickBooks Online only ContactsByName is filled: customers first,
        /// then suppliers, keyed by upper-cased Name.
        /// </summary>
        private void LoadContactAddresses(IAccountsProvider ap)
        {
            if (!(ap is IXeroAccountsProvider) && !(ap is Providers.QuickBooksOnline.QBOAccountsProvider))
            {
                throw new NotSupportedException("Only supported for xeroaccountsprovider");
            }

            try
            {
                lock (ContactsByName)
                {
                    lock (ContactsByAccountRef)
                    {
                        ContactsByName.Clear();
                        ContactsByAccountRef.Clear();

                        if (ap is IXeroAccountsProvider)
                        {
                            foreach (IBusinessAddress a in ((IXeroAccountsProvider)ap).GetALLAddresses())
                            {
                                // A contact with no Description stays out of the name index but
                                // can still be indexed by its account ref below.
                                if (string.IsNullOrEmpty(a.Description))
                                {
                                    TAudit.Write(TConst.AuditType.Debug, "Xero LoadContactAddresses - a.Description is null/empty - skipped.  a.CustomerRef is '" + a.CustomerRef + "'  a.ContactName is '" + a.ContactName + "' a.Description is '" + a.Description + "'");
                                }
                                else
                                {
                                    //xero can have different contacts with the same name - I discovered its because the db allows duplicate names if they are marked as ARCHIVED
                                    //This causes LoadContactAddresses to break with "An item with the same key has already been added" so
                                    //we're just going to try and add the contact - the first one in wins and we ignore duplicates.
                                    try
                                    {
                                        ContactsByName.Add(a.Description, a);
                                    }
                                    catch (ArgumentException aex)
                                    {
                                        TAudit.Write(TConst.AuditType.Debug, "Xero LoadContactAddresses - ArgumentException adding to dictionary BY NAME.  a.CustomerRef is '" + a.CustomerRef + "' a.ContactName is '" + a.ContactName + "' a.Description is '" + a.Description + "', exception message:" + aex.Message);
                                    }
                                }

                                if (!string.IsNullOrEmpty(a.CustomerRef))
                                {
                                    //see comment above re Xero allowing duplicate names using archived contacts
                                    try
                                    {
                                        ContactsByAccountRef.Add(a.CustomerRef, a);
                                    }
                                    catch (ArgumentException aex)
                                    {
                                        TAudit.Write(TConst.AuditType.Debug, "Xero LoadContactAddresses - ArgumentException adding to dictionary BY ACCOUNT REF.  a.CustomerRef is '" + a.CustomerRef + "' a.ContactName is '" + a.ContactName + "' a.Description is '" + a.Description + "', exception message:" + aex.Message);
                                    }
                                }
                            }
                        }
                        else
                        {
                            foreach (IBusinessAddress customer in ((QBOAccountsProvider)ap).GetCustomerAddresses())
                            {
                                // Upper-cased so that lookups which upper-case their input match
                                // regardless of case. There's no per-item catch here, so a name
                                // shared by a customer and a supplier, such as 'Acme' and 'ACME',
                                // makes Add throw into the outer catch, which rethrows for
                                // QuickBooks.
                                ContactsByName.Add(customer.Name.ToUpper(), customer);
                            }

                            foreach (IBusinessAddress supplier in ((QBOAccountsProvider)ap).GetSupplierAddresses())
                            {
                                ContactsByName.Add(supplier.Name.ToUpper(), supplier);
                            }
                        }


                        // Reached only when every address has been processed, because duplicates
                        // in the Xero branch are caught item by item.
                        ContactsLoaded = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // As in the other loaders, Xero providers other than Xero2 have the failure logged
                // with ContactsLoaded left false; Xero2 and QuickBooks rethrow.
                if (ap is IXeroAccountsProvider)
                {
                    if (ap is Providers.Xero2.Xero2AccountsProvider)
                    {
                        throw ex;
                    }

                    if (ex.InnerException == null)
                    {
                        TAudit.Write(TConst.AuditType.General, "Loading Xero LoadContactAddresses cache: " + ex.Message);
                    }
                    else
                    {
                        TAudit.Write(TConst.AuditType.General, "Loading Xero LoadContactAddresses cache: " + ex.Message + " (" + ex.InnerException.Message + ")");
                    }
                }
                else
                {
                    throw ex;
                }
            }
        }

        #endregion

        #region public methods for cache

        /// <summary>
        /// Returns a list copied under the lock, so callers can iterate it while another thread
        /// reloads. Only providers that use in-memory caching are handled; any other makes this
        /// throw.
        /// </summary>
        public List<IXeroTracking> GetTracking(IXeroAccountsProvider ap)
        {
            List<IXeroTracking> result;

            if (ap.UsesInMemoryCaching)
            {
                if (!TrackingLoaded)
                {
                    LoadTrackingCache(ap);
                }

                lock (Tracking)
                {
                    result = Tracking.Values.ToList();
                }
            }
            else
            {
                throw new Exception("This should not be reachable");
            }

            return result;
        }

        /// <summary>
        /// Checks a name against the name index, loading it first if needed. QuickBooks names match
        /// regardless of case, so 'acme ltd' finds 'ACME LTD'; Xero names must match the
        /// Description exactly. Without in-memory caching the provider's CustomerNameExists answers
        /// instead.
        /// </summary>
        public bool ContactNameExists(IAccountsProvider ap, string name)
        {
            if (!(ap is IXeroAccountsProvider) && !(ap is Providers.QuickBooksOnline.QBOAccountsProvider))
            {
                throw new NotSupportedException("Not supported for this provider");
            }

            if (ap.UsesInMemoryCaching)
            {
                if (!ContactsLoaded)
                {
                    LoadContactAddresses(ap);
                }

                lock (ContactsByName)
                {
                    if (ap is QBOAccountsProvider)
                    {
                        return ContactsByName.ContainsKey(name.ToUpper());
                    }
                    else
                    {
                        return ContactsByName.ContainsKey(name);
                    }
                }
            }
            else
            {
                return ((IXeroAccountsProvider)ap).CustomerNameExists(name);
            }
        }

        /// <summary>
        /// Exact match against the account-ref set that LoadContactAccountRefsLoadedInArchived
        /// builds. A provider without in-memory caching makes this throw.
        /// </summary>
        public bool AccountRefInUse(IAccountsProvider ap, string accRef)
        {
            if (ap.UsesInMemoryCaching)
            {
                if (!ContactAccountRefsIncArchivedLoaded)
                {
                    LoadContactAccountRefsLoadedInArchived(ap);
                }

                lock (ContactAccountRefsIncArchived)
                {
                    return ContactAccountRefsIncArchived.ContainsKey(accRef);
                }
            }
            else
            {
                throw new NotSupportedException("Only supported for xeroaccountsprovider");
            }
        }

        /// <summary>
        /// Looks the ref up in ContactsByAccountRef, which only the Xero branch of
        /// LoadContactAddresses fills. Without in-memory caching the provider's CustomerExists
        /// answers instead.
        /// </summary>
        public bool ContactExists(IAccountsProvider ap, string accountRef)
        {
            if (ap.UsesInMemoryCaching)
            {
                if (!ContactsLoaded)
                {
                    LoadContactAddresses(ap);
                }

                lock (ContactsByAccountRef)
                {
                    return ContactsByAccountRef.ContainsKey(accountRef);
                }
            }
            else
            {
                return ap.CustomerExists(accountRef);
            }
        }

        /// <summary>
        /// Unlike the checks above, this loads the contact cache whatever UsesInMemoryCaching says.
        /// Guid.Empty is returned both for an unknown ref and for a contact whose Guid is null, so
        /// callers can't tell those two cases apart.
        /// </summary>
        public Guid GetContactGuidForAccountRef(IAccountsProvider ap, string accountRef)
        {
            if (!ContactsLoaded)
            {
                LoadContactAddresses(ap);
            }

            lock (ContactsByAccountRef)
            {
                return ContactsByAccountRef.ContainsKey(accountRef) ? (ContactsByAccountRef[accountRef].Guid ?? Guid.Empty) : Guid.Empty;
            }
        }

        /// <summary>
        /// Matches names as ContactNameExists does, upper-cased for QuickBooks and exact for Xero;
        /// an unknown name or a null Guid gives Guid.Empty.
        /// </summary>
        public Guid GetContactGuidForContactName(IAccountsProvider ap, string name)
        {
            if (!ContactsLoaded)
            {
                LoadContactAddresses(ap);
            }

            lock (ContactsByAccountRef)
            {
                if (ap is QBOAccountsProvider)
                {
                    return ContactsByName.ContainsKey(name.ToUpper()) ? (ContactsByName[name.ToUpper()].Guid ?? Guid.Empty) : Guid.Empty;
                }
                else
                {
                    return ContactsByName.ContainsKey(name) ? (ContactsByName[name].Guid ?? Guid.Empty) : Guid.Empty;
                }
            }
        }

        /// <summary>
        /// Same name matching as GetContactGuidForContactName; returns the contact's Id converted
        /// to int, or 0 when the name isn't in the index.
        /// </summary>
        public int GetContactIdForContactName(IAccountsProvider ap, string name)
        {
            if (!ContactsLoaded)
            {
                LoadContactAddresses(ap);
            }

            lock (ContactsByAccountRef)
            {
                if (ap is QBOAccountsProvider)
                {
                    return ContactsByName.ContainsKey(name.ToUpper()) ? Convert.ToInt32(ContactsByName[name.ToUpper()].Id) : 0;
                }
                else
                {
                    return ContactsByName.ContainsKey(name) ? Convert.ToInt32(ContactsByName[name].Id) : 0;
                }
            }
        }

        /// <summary>
        /// Accepts only Xero and QuickBooks providers. With in-memory caching it returns a list
        /// copied from Currencies under the lock; without it, the provider's own list is returned
        /// as it comes.
        /// </summary>
        public List<Currency> GetCurrencies(IAccountsProvider ap)
        {
            List<Currency> currencies;

            if (ap is Providers.Xero.IXeroAccountsProvider || ap is QBOAccountsProvider)
            {
                if (ap.UsesInMemoryCaching)
                {
                    if (!CurrenciesLoaded)
                    {
                        LoadCurrencyCache(ap);
                    }

                    lock (Currencies)
                    {
                        currencies = Currencies.Values.ToList();
                    }
                }
                else
                {

                    return ap.GetCurrencies();
                }
            }
            else
            {
                throw new NotSupportedException("Not supported by this provider");

            }

            return currencies;
        }



        /// <summary>
        /// A null or empty name returns null before any load. Otherwise the name is trimmed and
        /// upper-cased, so ' widget ' finds a record named 'Widget', whose key was stored as
        /// 'WIDGET'.
        /// </summary>
        public StockRecord GetStockRecordByName(IAccountsProvider ap, string name)
        {
            if (!(ap is QBOAccountsProvider))
            {
                throw new NotSupportedException("Not supported in this provider");
            }

            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            if (!StockRecordsLoaded)
            {
                LoadStockRecordCache(ap);
            }

            name = name.Trim();

            lock (StockRecords)
            {
                return StockRecordsByName.ContainsKey(name.ToUpper()) ? StockRecordsByName[name.ToUpper()] : null;
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on AccountRef. The null test is false only when the ref is
        /// absent, because LoadNominals reads AccountRef from each record before storing it, so no
        /// stored record is null.
        /// </summary>
        public bool NominalExists(IAccountsProvider ap, string nominal)
        {
            if (!(ap is QBOAccountsProvider))
            {
                throw new NotSupportedException("Not supported in this provider");
            }

            if (!NominalsLoaded)
            {
                LoadNominals(ap);
            }

            lock (Nominals)
            {
                return (Nominals.ContainsKey(nominal) ? Nominals[nominal] : null) != null;
            }
        }

        /// <summary>
        /// A null or empty code returns null without loading, so it can never reach records stored
        /// under GUID keys.
        /// </summary>
        public StockRecord GetStockRecordByCode(IAccountsProvider ap, string code)
        {
            if (!(ap is QBOAccountsProvider))
            {
                throw new NotSupportedException("Not supported in this provider");
            }

            if (string.IsNullOrEmpty(code))
            {
                return null;
            }

            if (!StockRecordsLoaded)
            {
                LoadStockRecordCache(ap);
            }

            lock (StockRecords)
            {
                // The code is upper-cased before lookup, as the keys were on load.
                return StockRecords.ContainsKey(code.ToUpper()) ? StockRecords[code.ToUpper()] : null;
            }
        }

        /// <summary>
        /// For QuickBooks the code is upper-cased to match the stored keys; for Xero it must match
        /// exactly. Records stored under GUID keys because they had no code are never found here.
        /// </summary>
        public bool InventoryStockCodeExists(IAccountsProvider ap, string code)
        {
            if (!(ap is IXeroAccountsProvider) && !(ap is Providers.QuickBooksOnline.QBOAccountsProvider))
            {
                throw new NotSupportedException("Only supported for xeroaccountsprovider");
            }

            if (!StockRecordsLoaded)
            {
                LoadStockRecordCache(ap);
            }

            lock (StockRecords)
            {
                if (ap is Providers.QuickBooksOnline.QBOAccountsProvider)
                {
                    return StockRecords.ContainsKey(code.ToUpper());
                }
                else
                {
                    return StockRecords.ContainsKey(code);
                }
            }
        }

        /// <summary>
        /// Xero only, with an exact-code lookup; an unknown code gives an empty string rather than
        /// null.
        /// </summary>
        public string GetInventorySalesNominalCode(IAccountsProvider ap, string productCode)
        {
            if (!(ap is IXeroAccountsProvider))
            {
                throw new NotSupportedException("Only supported for xeroaccountsprovider");
            }

            if (!StockRecordsLoaded)
            {
                LoadStockRecordCache(ap);
            }

            lock (StockRecords)
            {
                return StockRecords.ContainsKey(productCode) ? StockRecords[productCode].SalesNominalCode : string.Empty;
            }
        }

        /// <summary>
        /// Same lookup as GetInventorySalesNominalCode, returning the purchase nominal code
        /// instead.
        /// </summary>
        public string GetInventoryPurchaseNominalCode(IAccountsProvider ap, string productCode)
        {
            if (!(ap is IXeroAccountsProvider))
            {
                throw new NotSupportedException("Only supported for xeroaccountsprovider");
            }

            if (!StockRecordsLoaded)
            {
                LoadStockRecordCache(ap);
            }

            lock (StockRecords)
            {
                return StockRecords.ContainsKey(productCode) ? StockRecords[productCode].PurchaseNominalCode : string.Empty;
            }
        }

        /// <summary>
        /// Returns the record's TaxCode, looked up by upper-cased code for QuickBooks and by exact
        /// code for Xero; an unknown code gives an empty string.
        /// </summary>
        public string GetInventorySalesTaxType(IAccountsProvider ap, string productCode)
        {
            if (!(ap is IXeroAccountsProvider) && !(ap is QBOAccountsProvider))
            {
                throw new NotSupportedException("Not supported for this provider");
            }

            if (!StockRecordsLoaded)
            {
                LoadStockRecordCache(ap);
            }

            lock (StockRecords)
            {
                if (ap is QBOAccountsProvider)
                {
                    return StockRecords.ContainsKey(productCode.ToUpper()) ? StockRecords[productCode.ToUpper()].TaxCode : string.Empty;
                }
                else
                {
                    return StockRecords.ContainsKey(productCode) ? StockRecords[productCode].TaxCode : string.Empty;
                }
            }
        }

        /// <summary>
        /// QuickBooks only; casts the stored record to QBOStockRecord to read its sales tax rate
        /// id, with an empty string for an unknown code.
        /// </summary>
        public string GetInventorySalesTaxID(IAccountsProvider ap, string productCode)
        {
            if (!(ap is QBOAccountsProvider))
            {
                throw new NotSupportedException("Not supported for this provider");
            }

            if (!StockRecordsLoaded)
            {
                LoadStockRecordCache(ap);
            }

            lock (StockRecords)
            {
                return StockRecords.ContainsKey(productCode.ToUpper()) ? ((QBOStockRecord)StockRecords[productCode.ToUpper()]).SalesTaxRateId : string.Empty;
            }
        }

        /// <summary>
        /// Counterpart of GetInventorySalesTaxID, returning the purchase tax rate id.
        /// </summary>
        public string GetInventoryPurchaseTaxID(IAccountsProvider ap, string productCode)
        {
            if (!(ap is QBOAccountsProvider))
            {
                throw new NotSupportedException("Not supported for this provider");
            }

            if (!StockRecordsLoaded)
            {
                LoadStockRecordCache(ap);
            }

            lock (StockRecords)
            {
                return StockRecords.ContainsKey(productCode.ToUpper()) ? ((QBOStockRecord)StockRecords[productCode.ToUpper()]).PurchaseTaxRateId : string.Empty;
            }
        }

        /// <summary>
        /// The _ByName lookups use StockRecordsByName with the upper-cased name but don't trim it,
        /// unlike GetStockRecordByName, so ' Widget' doesn't match 'WIDGET'.
        /// </summary>
        public string GetInventorySalesTaxType_ByName(IAccountsProvider ap, string name)
        {
            if (!(ap is QBOAccountsProvider))
            {
                throw new NotSupportedException("Not supported for this provider");
            }

            if (!StockRecordsLoaded)
            {
                LoadStockRecordCache(ap);
            }

            lock (StockRecords)
            {
                return StockRecordsByName.ContainsKey(name.ToUpper()) ? StockRecordsByName[name.ToUpper()].TaxCode : string.Empty;
            }
        }

        /// <summary>
        /// Same name lookup as GetInventorySalesTaxType_ByName, returning PurchaseTaxCode.
        /// </summary>
        public string GetInventoryPurchaseTaxType_ByName(IAccountsProvider ap, string name)
        {
            if (!(ap is QBOAccountsProvider))
            {
                throw new NotSupportedException("Not supported for this provider");
            }

            if (!StockRecordsLoaded)
            {
                LoadStockRecordCache(ap);
            }

            lock (StockRecords)
            {
                return StockRecordsByName.ContainsKey(name.ToUpper()) ? StockRecordsByName[name.ToUpper()].PurchaseTaxCode : string.Empty;
            }
        }

        /// <summary>
        /// Same name lookup, casting to QBOStockRecord for the sales tax rate id.
        /// </summary>
        public string GetInventorySalesTaxID_ByName(IAccountsProvider ap, string name)
        {
            if (!(ap is QBOAccountsProvider))
            {
                throw new NotSupportedException("Not supported for this provider");
            }

            if (!StockRecordsLoaded)
            {
                LoadStockRecordCache(ap);
            }

            lock (StockRecords)
            {
                return StockRecordsByName.ContainsKey(name.ToUpper()) ? ((QBOStockRecord)StockRecordsByName[name.ToUpper()]).SalesTaxRateId : string.Empty;
            }
        }

        /// <summary>
        /// Same name lookup, casting to QBOStockRecord for the purchase tax rate id.
        /// </summary>
        public string GetInventoryPurchaseTaxID_ByName(IAccountsProvider ap, string name)
        {
            if (!(ap is QBOAccountsProvider))
            {
                throw new NotSupportedException("Not supported for this provider");
            }

            if (!StockRecordsLoaded)
            {
                LoadStockRecordCache(ap);
            }

            lock (StockRecords)
            {
                return StockRecordsByName.ContainsKey(name.ToUpper()) ? ((QBOStockRecord)StockRecordsByName[name.ToUpper()]).PurchaseTaxRateId : string.Empty;
            }
        }

        /// <summary>
        /// Counterpart of GetInventorySalesTaxType, returning PurchaseTaxCode with the same
        /// per-provider key rules.
        /// </summary>
        public string GetInventoryPurchaseTaxType(IAccountsProvider ap, string productCode)
        {
            if (!(ap is IXeroAccountsProvider) && !(ap is QBOAccountsProvider))
            {
                throw new NotSupportedException("Not supported for this provider");
            }

            if (!StockRecordsLoaded)
            {
                LoadStockRecordCache(ap);
            }

            lock (StockRecords)
            {
                if (ap is QBOAccountsProvider)
                {
                    return StockRecords.ContainsKey(productCode.ToUpper()) ? StockRecords[productCode.ToUpper()].PurchaseTaxCode : string.Empty;
                }
                else
                {
                    return StockRecords.ContainsKey(productCode) ? StockRecords[productCode].PurchaseTaxCode : string.Empty;
                }
            }
        }
        #endregion

        #region private members
        /// <summary>
        /// Keys are case-sensitive; for QuickBooks the stock keys are upper-cased on load and the
        /// lookups upper-case their input.
        /// </summary>
        private Dictionary<string, StockRecord> StockRecords = new Dictionary<string, StockRecord>();
        /// <summary>
        /// Holds the same records as StockRecords, keyed by Name. It has no lock of its own; every
        /// access goes through the StockRecords lock.
        /// </summary>
        private Dictionary<string, StockRecord> StockRecordsByName = new Dictionary<string, StockRecord>();
        private Dictionary<string, Currency> Currencies = new Dictionary<string, Currency>();
        /// <summary>
        /// Both contact indexes are filled together by LoadContactAddresses and share the
        /// ContactsLoaded flag.
        /// </summary>
        private Dictionary<string, IBusinessAddress> ContactsByAccountRef = new Dictionary<string, IBusinessAddress>();
        private Dictionary<string, IBusinessAddress> ContactsByName = new Dictionary<string, IBusinessAddress>();
        /// <summary>
        /// Used as a set: every value stored is true and only the keys are read.
        /// </summary>
        private Dictionary<string, bool> ContactAccountRefsIncArchived = new Dictionary<string, bool>();
        private Dictionary<string, INominalRecord> Nominals = new Dictionary<string, INominalRecord>();
        /// <summary>
        /// Keyed by the string form of each tracking item's Id.
        /// </summary>
        private Dictionary<string, IXeroTracking> Tracking = new Dictionary<string, IXeroTracking>();

        #endregion
    }
}
