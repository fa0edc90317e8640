/*
 * Connects the application's accounts layer to QuickBooks Online through the Intuit IPP SDK,
 * implementing IAccountsProvider by reading and posting customers, vendors, items, accounts, terms
 * and tax codes. Each method that talks to the service first gets a ServiceContext from
 * GetServiceContext, which reads OAuth2 tokens and the realm ID from the statically imported
 * Connection settings, refreshes the access token when needed and checks the connection with a
 * CompanyInfo query. Single-record lookups put caller text into query strings through Escape and
 * use the first match. List reads go through ExecuteQuery, which pages until it gets an empty
 * page.
 */
using Garrora.Accounting.Interfaces;
using Garrora.Accounting.Interfaces.Test;
using Garrora.Data;
using static Garrora.Settings.Accounts.QBO;
using Intuit.Ipp.Core;
using Intuit.Ipp.Data;
using Intuit.Ipp.DataService;
using Intuit.Ipp.Exception;
using Intuit.Ipp.QueryFilter;
using Intuit.Ipp.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Garrora.Accounting.Providers.QuickBooksOnline
{
    /// <summary>
    /// Holds no instance state: every connection detail comes from the static Connection settings,
    /// so all instances share the same tokens and realm, and a token refresh done through one
    /// instance is seen by all of them.
    /// </summary>
    public class QBOAccountsProvider : IAccountsProvider, IDisposable
    {
        /// <summary>
        /// Pairs a numeric definition ID with a description. The private setters make it read-only
        /// once it is constructed.
        /// </summary>
        public class CustomField
        {
            public string Description { get; private set; }
            public int DefinitionID { get; private set; }

            public CustomField(int definitionID, string description)
            {
                DefinitionID = definitionID;
                Description = description;
            }
        }

        /// <summary>
        /// Chooses between sales-side and expense-side custom fields. Sales is 0 and Expense is 1.
        /// </summary>
        public enum eCustomFieldType
        {
            Sales = 0,
            Expense = 1
        }

        /// <summary>
        /// Always reports true. Callers that check this flag treat this provider as one that caches
        /// in memory.
        /// </summary>
        public bool UsesInMemoryCaching
        {
            get { return true; }
        }

        public QBOAccountsProvider()
        {
		}

        //Public statics
        public static string GetInvoiceSalesCustomFieldValue(eQBOSalesCustomFieldMapping fieldOption, TInvoice invoice)
        {
            string val = string.Empty;
            switch (fieldOption)
            {
            case eQBOSalesCustomFieldMapping.CustRef:
                    val = invoice.OrderReference;
                    break;
                case eQBOSalesCustomFieldMapping.OurRef:
                    val = invoice.InvoiceReference;
                    break;
                case eQBOSalesCustomFieldMapping.JobNos:
                    val = invoice.JobNumbers;
                    break;
                case eQBOSalesCustomFieldMapping.SiteDesc:
                    val = invoice.JobLocationAddress == null ? "" : invoice.JobLocationAddress.Description;
                    break;
                case eQBOSalesCustomFieldMapping.SiteLine1:
                    val = invoice.JobLocationAddress == null ? "" : invoice.JobLocationAddress.Line1;
                    break;
            }
            return val;
		}
		/// <summary>
		/// Only CustRef and OurRef map to a credit field. JobNos, SiteDesc, SiteLine1 and any other
		/// option fall through and return the empty string set at the start.
		/// </summary>
		public static string GetCreditSalesCustomFieldValue(eQBOSalesCustomFieldMapping fieldOption, TCredit credit)
        {
            string val = string.Empty;
            switch (fieldOption)
            {
                case eQBOSalesCustomFieldMapping.CustRef:
                    val = credit.OrderReference;
                    break;
                case eQBOSalesCustomFieldMapping.OurRef:
                    val = credit.InvoiceReference;
                    break;
            }
            return val;
        }
        /// <summary>
        /// Purchase-order version of the sales mapping. It reads SupplierRef, OurRef and JobNumber
        /// directly and gives "" for the site options when JobLocationAddress is null.
        /// </summary>
        public static string GetPOCustomFieldValue(eQBOPurchaseCustomFieldMapping fieldOption, TPurchaseOrder po)
        {
            string val = string.Empty;
            switch (fieldOption)
            {
                case eQBOPurchaseCustomFieldMapping.SuppRef:
                    val = po.SupplierRef;
                    break;
                case eQBOPurchaseCustomFieldMapping.OurRef:
                    val = po.OurRef;
                    break;
                case eQBOPurchaseCustomFieldMapping.JobNos:
                    val = po.JobNumber;
                    break;
                case eQBOPurchaseCustomFieldMapping.SiteDesc:
                    val = po.JobLocationAddress == null ? "" : po.JobLocationAddress.Description;
                    break;
                case eQBOPurchaseCustomFieldMapping.SiteLine1:
                    val = po.JobLocationAddress == null ? "" : po.JobLocationAddress.Line1;
                    break;
            }
            return val;
        }

        #region IAccountsProvider Members

        /// <summary>
        /// The document factories give back QBO-specific document objects for purchase credits,
        /// purchase orders, purchase product invoices, sales service credits and sales service
        /// invoices. Every other document type throws NotSupportedException, so callers must only
        /// ask for those five.
        /// </summary>
        public IInvoice CreatePurchaseCredit()
		{
			return new QBOPurchaseCredit();
		}

		public IPurchaseOrder CreatePurchaseOrder()
		{
			return new QBOPurchaseOrder();
		}

		public IInvoice CreatePurchaseProductInvoice()
		{
            return new QBOPurchaseInvoice();
		}

		/// <summary>
		/// Purchase records are not produced by this provider. Callers get NotSupportedException
		/// and should not use this path for QuickBooks Online.
		/// </summary>
		public IPurchaseRecord CreatePurchaseRecord()
		{
            throw new NotSupportedException();
        }

		public IInvoice CreatePurchaseServiceInvoice()
		{
            throw new NotSupportedException();
        }

		public ISalesOrder CreateSalesOrder()
		{
            throw new NotSupportedException();
        }

		public IInvoice CreateSalesProductInvoice()
		{
            throw new NotSupportedException(); 
        }

		public ISalesReceipt CreateSalesReceipt()
		{
            throw new NotSupportedException();
        }

		public ISalesRecord CreateSalesRecord()
		{
            throw new NotSupportedException();
        }

		public IInvoice CreateSalesServiceCredit()
		{
			return new QBOSalesCredit();
		}

		public IInvoice CreateSalesServiceInvoice()
		{
            return new QBOSalesInvoice();
		}

		public IStockRecords CreateStockRecords()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Prepares a value for a single-quoted literal in a query string by putting a backslash
		/// before each apostrophe, so O'Brien becomes O\'Brien. Null or empty input gives "", so
		/// the query compares against an empty literal and never against the text null.
		/// </summary>
		private string Escape(string s)
		{
			if (string.IsNullOrEmpty(s))
				return string.Empty;
			s = s.Replace(@"'", @"\'");
			return s;
		}

		/// <summary>
		/// Looks up a customer by exact DisplayName and returns the Id of the first match, or ""
		/// when there is none. Callers can test the result with string.IsNullOrEmpty to tell
		/// whether the customer was found.
		/// </summary>
		public string GetCustomerID(string name)
		{
			ServiceContext serviceContext = GetServiceContext();
			var accounts = new QueryService<Customer>(serviceContext)
						   .ExecuteIdsQuery("Select * From Customer Where DisplayName = '" + Escape(name) + "'").ToList();

			if (accounts.Count > 0)
				return accounts[0].Id;
			else
				return string.Empty;
		}

		/// <summary>
		/// Same as GetCustomerID but for Vendor entities: the first matching vendor Id, or "" when
		/// no vendor has that DisplayName.
		/// </summary>
		public string GetSupplierID(string name)
		{
			ServiceContext serviceContext = GetServiceContext();
			var accounts = new QueryService<Vendor>(serviceContext)
						   .ExecuteIdsQuery("Select * From Vendor Where DisplayName = '" + Escape(name) + "'").ToList();

			if (accounts.Count > 0)
				return accounts[0].Id;
			else
				return string.Empty;
		}

		/// <summary>
		/// Selects only Id, because the caller only needs to know whether at least one customer has
		/// this exact DisplayName.
		/// </summary>
		public bool CustomerExists(string name)
		{
			List<Customer> results = new QueryService<Customer>(GetServiceContext())
									 .ExecuteIdsQuery("SELECT Id From Customer WHERE DisplayName = '" + Escape(name) + "'").ToList();
			return results.Count > 0;
		}

		/// <summary>
		/// Nothing to release, because the provider holds no connections or handles between calls.
		/// </summary>
		public void Dispose()
		{
        }

        public List<AgedBalance> GetAgedBalances()
        {
            throw new NotSupportedException();
        }

        public List<Currency> GetCurrencies()
        {
            throw new NotSupportedException();
        }

		/// <summary>
		/// Builds a readable company summary, one fact per line, for showing after a connection
		/// check. GetServiceContext has already run a CompanyInfo query, so this is the second such
		/// query in the call.
		/// </summary>
		public string TestConnection()
		{
            ServiceContext serviceContext = GetServiceContext();
			QueryService<CompanyInfo> service = new QueryService<CompanyInfo>(serviceContext);
			StringBuilder sb = new StringBuilder();

            CompanyInfo ci = service.ExecuteIdsQuery("SELECT * FROM CompanyInfo").FirstOrDefault();
			sb.AppendLine("Company Name: " + ci.CompanyName);
			sb.AppendLine("Country: " + ci.Country);
			// The tax year start month is only added when the SDK marks it as specified. Otherwise
			// the enum's default value would be shown as if it were real.
			if (ci.TaxYearStartMonthSpecified)
				sb.AppendLine("Tax year starts: " + ci.TaxYearStartMonth.ToString());
			// Empty address parts are left out, and each part that is present is indented by three
			// spaces under the "Address:" heading.
			if (ci.CompanyAddr != null)
			{
				sb.AppendLine("Address:");
				if (!string.IsNullOrEmpty(ci.CompanyAddr.Line1))
					sb.AppendLine("   " + ci.CompanyAddr.Line1);

                if (!string.IsNullOrEmpty(ci.CompanyAddr.Line2))
                    sb.AppendLine("   " + ci.CompanyAddr.Line2);
                if (!string.IsNullOrEmpty(ci.CompanyAddr.Line3))
                    sb.AppendLine("   " + ci.CompanyAddr.Line3);
                if (!string.IsNullOrEmpty(ci.CompanyAddr.Line4))
                    sb.AppendLine("   " + ci.CompanyAddr.Line4);
                if (!string.IsNullOrEmpty(ci.CompanyAddr.Line5))
                    sb.AppendLine("   " + ci.CompanyAddr.Line5);
                if (!string.IsNullOrEmpty(ci.CompanyAddr.City))
                    sb.AppendLine("   " + ci.CompanyAddr.City);
                if (!string.IsNullOrEmpty(ci.CompanyAddr.PostalCode))
                    sb.AppendLine("   " + ci.CompanyAddr.PostalCode);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds an authenticated ServiceContext for the configured realm and checks it with a
        /// CompanyInfo query before returning it. A 401 on the first check triggers one token
        /// refresh and one more attempt, and any other failure is rethrown.
        /// </summary>
        internal ServiceContext GetServiceContext()
        {
            // Refreshes ahead of time only when both tokens are present and an access-token expiry
            // is recorded. For example, with an expiry of 12:05 and a current time of 11:58, 7
            // minutes remain, which is under 10, so the token is refreshed before any request is
            // made.
            if (!string.IsNullOrEmpty(Connection.OAuth2_AccessToken) && !string.IsNullOrEmpty(Connection.OAuth2_RefreshToken))
            {
                if (Connection.OAuth2_AccessTokenExpiration != null)
                {
                    // Task.Run(...).Wait() blocks the calling thread until the async refresh
                    // finishes, so the code below reads the updated Connection token rather than
                    // the old one.
                    if ((Connection.OAuth2_AccessTokenExpiration.Value - DateTime.Now).TotalMinutes < 10)
                        Task.Run<bool>(new Func<Task<bool>>(async () =>
                        {
                            return await OAuth2_Helper.RefreshToken();
                        })).Wait();
                }
            }

            // tryAgain marks the first pass and subsequentTry marks the one retry after a refresh.
            // Both are cleared at the start of each pass, so the loop runs at most twice.
            bool tryAgain = true;
            bool subsequentTry = false;
            ServiceContext serviceContext = null;
            while (tryAgain || subsequentTry)
            {
                // Records whether this is the first pass. Only a first-pass 401 may cause a
                // refresh, so a 401 on the retry is rethrown instead of looping.
                bool tryingRefreshToken = tryAgain;

                tryAgain = false;
                subsequentTry = false;
                // The validator and context are rebuilt on every pass so that a retry uses the
                // access token that the refresh just stored in Connection.
                OAuth2RequestValidator oauthValidator = new OAuth2RequestValidator(Connection.OAuth2_AccessToken);
                serviceContext = new ServiceContext(Connection.OAuth2_RealmID, IntuitServicesType.QBO, oauthValidator);
                try
                {
                    // This query is only a connection check: its result is not used, and it exists
                    // so that an expired or revoked token shows up here as an
                    // InvalidTokenException.
                    QueryService<CompanyInfo> service = new QueryService<CompanyInfo>(serviceContext);
                    CompanyInfo ci = service.ExecuteIdsQuery("SELECT * FROM CompanyInfo").FirstOrDefault();
                }
                catch (InvalidTokenException err)
                {
                    if (tryingRefreshToken)
                    {
                        // Only this exact message counts as an expired access token. Any other
                        // InvalidTokenException text is rethrown right away.
                        if (err.Message == "Unauthorized-401")
                        {
                            if (!string.IsNullOrEmpty(Connection.OAuth2_RefreshToken))
                            {
                                // The refresh token is used only while its own expiry is still in
                                // the future. Otherwise the original 401 is rethrown, because a
                                // new access token cannot be obtained.
                                if (Connection.OAuth2_RefreshTokenExpiration.Value > DateTime.Now)
                                {
                                    Task.Run<bool>(new Func<Task<bool>>(async () =>
                                    {
                                        return await OAuth2_Helper.RefreshToken();
                                    })).Wait();
                                    // Makes the loop run once more with tryingRefreshToken false,
                                    // so the next pass builds a context from the refreshed token
                                    // and gives up on another 401.
                                    subsequentTry = true;
                                }
                                else
                                {
                                    throw err;
                                }
                            }
                            else
                            {
                                throw err;
                            }
                        }
                        else
                            throw err;
                    }
                    else
                        throw err;
                }
            }
            return serviceContext;
        }
        #endregion

        /// <summary>
        /// Builds a display name from a TCompany. Companies use CompanyName, and people join
        /// Salutation, FirstName and Surname with single spaces, skipping empty parts. For example,
        /// Salutation "Mr", FirstName "" and Surname "Smith" give "Mr Smith", and a null Salutation
        /// with FirstName "Ann" gives "Ann". The result is trimmed.
        /// </summary>
        public static string GetCompanyName(TCompany c)
        {
			string name = c.CompanyName;
            if (c.Type == TCompany.eCompanyType.Person)
            {
                name = c.Salutation;
                if (!string.IsNullOrEmpty(c.FirstName))
                {
                    if (string.IsNullOrEmpty(name))
                        name = c.FirstName;
                    else
                        name = name + " " + c.FirstName;
                }

                if (!string.IsNullOrEmpty(c.Surname))
                {
                    if (string.IsNullOrEmpty(name))
                        name = c.Surname;
                    else
                        name = name + " " + c.Surname;
                }
			}
			return name.Trim();
        }

        /// <summary>
        /// Creates or updates a QuickBooks customer from a TCompany. Problems during Add or Update
        /// come back as QBOPostFeedback with ValidationErrors or Exception status. Failures before
        /// that point, such as getting the context or the lookup, are passed to
        /// QBOExceptionHelper.HandleException and thrown.
        /// </summary>
        public QBOPostFeedback CreateCustomerAndPost(TCompany garroraCompany, bool allowUpdate)
        {
            try
            {
                ServiceContext serviceContext = GetServiceContext();
                DataService service = new DataService(serviceContext);

                Intuit.Ipp.Data.Customer customer = null;
                bool isNew = true;
                // With allowUpdate, an existing customer is found by garroraCompany.DisplayName
                // and its fetched entity is reused, so Update targets that record. This match uses
                // DisplayName as the company holds it, while the DisplayName written below is
                // rebuilt from the name parts.
                if (allowUpdate)
                {
                    var existing = new QueryService<Intuit.Ipp.Data.Customer>(serviceContext)
                         .ExecuteIdsQuery("SELECT * FROM Customer Where DisplayName = '" + Escape(garroraCompany.DisplayName) + "'").ToList();
                    if(existing.Count>0)
                    {
                        customer = existing[0];
                        isNew = false;
                    }
                    else
                        customer = new Intuit.Ipp.Data.Customer();
                }
                else
                    customer = new Intuit.Ipp.Data.Customer();

                // Company-type records take CompanyName as both CompanyName and DisplayName.
                // People get a DisplayName built like GetCompanyName, except that it is not
                // trimmed, and the name parts are also stored in Title, GivenName and FamilyName.
                if (garroraCompany.Type == TCompany.eCompanyType.Company)
                {
                    customer.CompanyName = garroraCompany.CompanyName;
                    customer.DisplayName = garroraCompany.CompanyName;
                }
                else
                {
                    customer.DisplayName = garroraCompany.Salutation;
                    if (!string.IsNullOrEmpty(garroraCompany.FirstName))
                    {
                        if (!string.IsNullOrEmpty(customer.DisplayName))
                            customer.DisplayName += " ";
                        customer.DisplayName += garroraCompany.FirstName;
                    }
                    if (!string.IsNullOrEmpty(garroraCompany.Surname))
                    {
                        if (!string.IsNullOrEmpty(customer.DisplayName))
                            customer.DisplayName += " ";
                        customer.DisplayName += garroraCompany.Surname;
                    }
                    customer.FamilyName = garroraCompany.Surname;
                    customer.GivenName = garroraCompany.FirstName;
                    customer.Title = garroraCompany.Salutation;
                }

                // Currency is always set, so garroraCompany.Currency must not be null.
                customer.CurrencyRef = new ReferenceType { Value = garroraCompany.Currency.ISOCODEA };

                // MainAddress becomes the shipping address and InvoiceAddress becomes the billing
                // address, with Town mapped to City and Postcode to PostalCode. On an update, a
                // null address leaves the existing one on the fetched customer unchanged.
                if (garroraCompany.MainAddress != null)
                {
                    customer.ShipAddr = new PhysicalAddress();
                    customer.ShipAddr.Line1 = garroraCompany.MainAddress.Line1;
                    customer.ShipAddr.Line2 = garroraCompany.MainAddress.Line2;
                    customer.ShipAddr.Line3 = garroraCompany.MainAddress.Line3;
                    customer.ShipAddr.City = garroraCompany.MainAddress.Town;
                    customer.ShipAddr.PostalCode = garroraCompany.MainAddress.Postcode;
                    // CountryCode is only written when it is present, so an empty value does not
                    // overwrite one the customer already has.
                    if (!string.IsNullOrEmpty(garroraCompany.MainAddress.CountryCode))
                        customer.ShipAddr.CountryCode = garroraCompany.MainAddress.CountryCode;
                }

                if (garroraCompany.InvoiceAddress != null)
                {
                    customer.BillAddr = new PhysicalAddress();
                    customer.BillAddr.Line1 = garroraCompany.InvoiceAddress.Line1;
                    customer.BillAddr.Line2 = garroraCompany.InvoiceAddress.Line2;
                    customer.BillAddr.Line3 = garroraCompany.InvoiceAddress.Line3;
                    customer.BillAddr.City = garroraCompany.InvoiceAddress.Town;
                    customer.BillAddr.PostalCode = garroraCompany.InvoiceAddress.Postcode;
                    if (!string.IsNullOrEmpty(garroraCompany.InvoiceAddress.CountryCode))
                        customer.BillAddr.CountryCode = garroraCompany.InvoiceAddress.CountryCode;
                }

                // Phone, email and fax are only set when they are non-empty. The mobile number
                // comes from MainAddress, so it is skipped when there is no main address.
                if (!string.IsNullOrEmpty(garroraCompany.MainTelNo))
                {
                    customer.PrimaryPhone = new TelephoneNumber();
                    customer.PrimaryPhone.FreeFormNumber = garroraCompany.MainTelNo;
                }
                if (!string.IsNullOrEmpty(garroraCompany.MainEmailAddress))
                {
                    customer.PrimaryEmailAddr = new EmailAddress();
                    customer.PrimaryEmailAddr.Address = garroraCompany.MainEmailAddress;
                }
                if (garroraCompany.MainAddress != null && !string.IsNullOrEmpty(garroraCompany.MainAddress.Mobile))
                {
                    customer.Mobile = new TelephoneNumber();
                    customer.Mobile.FreeFormNumber = garroraCompany.MainAddress.Mobile;
                }
                if (!string.IsNullOrEmpty(garroraCompany.MainFax))
                {
                    customer.Fax = new TelephoneNumber();
                    customer.Fax.FreeFormNumber = garroraCompany.MainFax;
                }

                // The inner catch handles only Add and Update. ValidationException keeps its own
                // message, and other errors report the inner exception's message when there is
                // one, because the SDK often wraps the real cause.
                try
                {
                    if (isNew)
                        service.Add(customer);
                    else
                        service.Update(customer);
                }
                catch (ValidationException err)
                {
                    return new QBOPostFeedback(QBOPostFeedback.eQBOPostStatus.ValidationErrors, err.Message);
                }
                catch (Exception err)
                {
                    return new QBOPostFeedback(QBOPostFeedback.eQBOPostStatus.Exception, (err.InnerException == null) ? err.Message : err.InnerException.Message);
                }
                return new QBOPostFeedback(QBOPostFeedback.eQBOPostStatus.Success);
            }
            catch (Exception ex)
            {
                throw QBOExceptionHelper.HandleException(ex);
            }
        }

        /// <summary>
        /// Vendor version of CreateCustomerAndPost, with the same lookup, name building, address
        /// mapping, contact fields and error handling, but it writes an Intuit Vendor entity.
        /// </summary>
        public QBOPostFeedback CreateVendorAndPost(TCompany garroraCompany, bool allowUpdate)
        {
            try
            {
                ServiceContext serviceContext = GetServiceContext();
                DataService service = new DataService(serviceContext);

                Vendor vendor = null;
                bool isNew = true;
                // With allowUpdate, the first vendor whose DisplayName matches
                // garroraCompany.DisplayName is reused, so the save below becomes an Update. With
                // no match, or without allowUpdate, a new Vendor is added.
                if(allowUpdate)
				{
                    var existing = new QueryService<Vendor>(serviceContext)
                                  .ExecuteIdsQuery("SELECT * FROM Vendor Where DisplayName = '" + Escape(garroraCompany.DisplayName) + "'").ToList();
                    if (existing.Count > 0)
                    {
                        vendor = existing[0];
                        isNew = false;
                    }
                    else
                        vendor = new Vendor();
                }
                else
            		vendor = new Vendor();

                if (garroraCompany.Type == TCompany.eCompanyType.Company)
                {
                    vendor.CompanyName = garroraCompany.CompanyName;
                    vendor.DisplayName = garroraCompany.CompanyName;
                }
                else
                {
                    vendor.DisplayName = garroraCompany.Salutation;
                    if (!string.IsNullOrEmpty(garroraCompany.FirstName))
                    {
                        if (!string.IsNullOrEmpty(vendor.DisplayName))
                            vendor.DisplayName += " ";
                        vendor.DisplayName += garroraCompany.FirstName;
                    }
                    if (!string.IsNullOrEmpty(garroraCompany.Surname))
                    {
                        if (!string.IsNullOrEmpty(vendor.DisplayName))
                            vendor.DisplayName += " ";
                        vendor.DisplayName += garroraCompany.Surname;
                    }
                    vendor.FamilyName = garroraCompany.Surname;
                    vendor.GivenName = garroraCompany.FirstName;
                    vendor.Title = garroraCompany.Salutation;
                }

                // Every vendor gets a currency reference taken from the company's ISOCODEA, in the
                // same way as for customers.
                vendor.CurrencyRef = new ReferenceType { Value = garroraCompany.Currency.ISOCODEA };

                if (garroraCompany.MainAddress != null)
                {
                    vendor.ShipAddr = new PhysicalAddress();
                    vendor.ShipAddr.Line1 = garroraCompany.MainAddress.Line1;
                    vendor.ShipAddr.Line2 = garroraCompany.MainAddress.Line2;
                    vendor.ShipAddr.Line3 = garroraCompany.MainAddress.Line3;
                    vendor.ShipAddr.City = garroraCompany.MainAddress.Town;
                    vendor.ShipAddr.PostalCode = garroraCompany.MainAddress.Postcode;
                    if (!string.IsNullOrEmpty(garroraCompany.MainAddress.CountryCode))
                        vendor.ShipAddr.CountryCode = garroraCompany.MainAddress.CountryCode;
                }

                if (garroraCompany.InvoiceAddress != null)
                {
                    vendor.BillAddr = new PhysicalAddress();
                    vendor.BillAddr.Line1 = garroraCompany.InvoiceAddress.Line1;
                    vendor.BillAddr.Line2 = garroraCompany.InvoiceAddress.Line2;
                    vendor.BillAddr.Line3 = garroraCompany.InvoiceAddress.Line3;
                    vendor.BillAddr.City = garroraCompany.InvoiceAddress.Town;
                    vendor.BillAddr.PostalCode = garroraCompany.InvoiceAddress.Postcode;
                    if (!string.IsNullOrEmpty(garroraCompany.InvoiceAddress.CountryCode))
                        vendor.BillAddr.CountryCode = garroraCompany.InvoiceAddress.CountryCode;
                }

                if (!string.IsNullOrEmpty(garroraCompany.MainTelNo))
                {
                    vendor.PrimaryPhone = new TelephoneNumber();
                    vendor.PrimaryPhone.FreeFormNumber = garroraCompany.MainTelNo;
                }
                if (!string.IsNullOrEmpty(garroraCompany.MainEmailAddress))
                {
                    vendor.PrimaryEmailAddr = new EmailAddress();
                    vendor.PrimaryEmailAddr.Address = garroraCompany.MainEmailAddress;
                }
                if (garroraCompany.MainAddress != null && !string.IsNullOrEmpty(garroraCompany.MainAddress.Mobile))
                {
                    vendor.Mobile = new TelephoneNumber();
                    vendor.Mobile.FreeFormNumber = garroraCompany.MainAddress.Mobile;
                }
                if (!string.IsNullOrEmpty(garroraCompany.MainFax))
                {
                    vendor.Fax = new TelephoneNumber();
                    vendor.Fax.FreeFormNumber = garroraCompany.MainFax;
                }

                // Returns feedback instead of throwing for save errors, so the caller can show
                // validation messages from QuickBooks without leaving the posting flow.
                try
                {
                    if (isNew)
                        service.Add(vendor);
                    else
                        service.Update(vendor);
                }
                catch (ValidationException err)
                {
                    return new QBOPostFeedback(QBOPostFeedback.eQBOPostStatus.ValidationErrors, err.Message);
                }
                catch (Exception err)
                {
                    return new QBOPostFeedback(QBOPostFeedback.eQBOPostStatus.Exception, (err.InnerException == null) ? err.Message : err.InnerException.Message);
                }
                return new QBOPostFeedback(QBOPostFeedback.eQBOPostStatus.Success);
            }
            catch (Exception ex)
            {
                throw QBOExceptionHelper.HandleException(ex);
            }
        }

        /// <summary>
        /// Fetches every row for a query by adding paging clauses. The query text passed in must
        /// not already contain STARTPOSITION or MAXRESULTS.
        /// </summary>
        private List<T> ExecuteQuery<T>(ServiceContext serviceContext, string query)
		{
			List<T> retVal = new List<T>();
			QueryService<T> service = new QueryService<T>(serviceContext);
			int startPosition = 1;
			int maxResults = 100;
			bool finished = false;
			while(!finished)
			{
				// Requests pages of 100 starting at position 1. For 250 rows, the requests start
				// at positions 1, 101, 201 and 251 and return 100, 100, 50 and 0 rows. The empty
				// fourth page ends the loop, so a result always costs one more request than the
				// number of pages with data.
				string q = query + " STARTPOSITION " + startPosition.ToString() + " MAXRESULTS " + maxResults.ToString();
				var results = service.ExecuteIdsQuery(q);
				// The start position advances by the number of rows actually returned, so a short
				// page does not skip rows on the next request.
				startPosition += results.Count;
				finished = results.Count <= 0;
				retVal.AddRange(results);
			}
			return retVal;
		}

		/// <summary>
		/// Returns active top-level customers with addresses. Each sub-customer's addresses are
		/// merged into its top-level ancestor as site addresses, and the sub-customer itself is
		/// left out of the list. Errors go through QBOExceptionHelper.HandleException.
		/// </summary>
		private List<QBOCustomerAddress> _GetCustomerAddresses()
		{
			try
			{
                ServiceContext serviceContext = GetServiceContext();
				// Payment terms are loaded once and passed to every conversion, so each customer's
				// terms can be resolved without a query per customer.
				List<Term> terms = ExecuteQuery<Term>(serviceContext, "Select * From Term").ToList();

				List<QBOCustomerAddress> l = ExecuteQuery<Customer>(serviceContext, "Select * From Customer Where Active=true").ToList().ConvertAll(o => QBOCustomerAddress.Convert(o, terms));

				List<QBOCustomerAddress> retVal = new List<QBOCustomerAddress>();

				foreach (QBOCustomerAddress customer in l)
				{
					//Is this a sub-customer?
					if (customer.Level == 0)
						retVal.Add(customer);
                    else
                    {
						// The ancestor is the same object that sits in l, so addresses added to it
						// show up in retVal whether that ancestor was added earlier or is added
						// later in this loop.
						QBOCustomerAddress parentCustomer = FindParentAddress(l, customer);

						//Couldn't find parent? Not much we can do except add the child as a normal customer I guess
						if (parentCustomer == null)
							retVal.Add(customer);
						else if(customer.Addresses != null)
						{
							//Now you can have job sites that aren't on the bill or ship to - add them to the Must-use Job Sites if they aren't there already.
                            foreach(QBOAddressItem addy in customer.Addresses)
                            {
								// A clone is marked as a Site and described with the
								// sub-customer's name, so the sub-customer's own address object is
								// not changed. It is added only when IsSameAddress finds no equal
								// address already on the ancestor, which stops duplicates when
								// several sub-customers share an address.
								QBOAddressItem toAdd = addy.Clone();
								toAdd.GarroraAddressType = QBOAddressItem.eGarroraAddressType.Site;
								toAdd.Description = customer.Name;

								if (!parentCustomer.Addresses.Exists(o => o.IsSameAddress(toAdd, true)))
									parentCustomer.Addresses.Add(toAdd);
							}
                        }
					}
				}

				return retVal;
			}
			catch(Exception ex)
			{
				throw QBOExceptionHelper.HandleException(ex);
			}
		}

		private List<QBOSupplierAddress> _GetSupplierAddresses()
		{
            ServiceContext serviceContext = GetServiceContext();
			List<Term> terms = ExecuteQuery<Term>(serviceContext, "Select * From Term").ToList();

			List<Vendor> l = ExecuteQuery<Vendor>(serviceContext, "Select * From Vendor Where Active=true").ToList();

			return l.ConvertAll(o => QBOSupplierAddress.Convert(o, terms));
		}

		/// <summary>
		/// Casts each QBO customer address to the interface type. No filtering is done beyond what
		/// _GetCustomerAddresses already applies.
		/// </summary>
		public List<ICustomerAddress> GetCustomerAddresses()
		{
			return _GetCustomerAddresses().ConvertAll(o => (ICustomerAddress)o);
        }


        //This avoids a recursive routine
        private QBOCustomerAddress FindParentAddress(List<QBOCustomerAddress> allCustomersAllLevels, QBOCustomerAddress address)
        {
			// Follows ParentID links until it reaches a Level 0 customer. For a Level 2 customer C
			// whose parent is B (Level 1), whose parent is A (Level 0), the loop goes C to B to A
			// and returns A. Any missing link gives null, and the caller then lists the customer
			// as top-level.
			QBOCustomerAddress parent = address;
			bool doneLevel0 = false;
			while(!doneLevel0)
			{
				parent = allCustomersAllLevels.Find(o => o.Id == parent.ParentID);
				if (parent == null)
					return null;
				doneLevel0 = parent.Level == 0;
			}
            return parent;
        }

		/// <summary>
		/// Calls the parameterless overload, so the result is the same list of active customers.
		/// </summary>
		public List<ICustomerAddress> GetCustomerAddresses(bool registeredOnly)
		{
			return GetCustomerAddresses();
		}

		public string GetNextInvoiceRef()
		{
            throw new NotSupportedException();
        }

		public string GetNextPORef()
		{
            throw new NotSupportedException();
        }

        /// <summary>
        /// Loads every account through the paging helper and converts each one with
        /// QBOAccount.Convert into the nominal-record interface.
        /// </summary>
        public List<INominalRecord> GetNominalRecords()
        {
            ServiceContext serviceContext = GetServiceContext();
            return ExecuteQuery<Intuit.Ipp.Data.Account>(serviceContext, "select * from Account").ToList().ConvertAll<INominalRecord>(o => QBOAccount.Convert(o));
        }

        /// <summary>
        /// Builds stock records from Inventory, NonInventory and Service items. Other item types,
        /// such as groups or categories, are skipped. Tax codes are read with a single query that
        /// has no paging clauses, unlike the item list.
        /// </summary>
        public List<StockRecord> GetStockRecords()
        {
            try
            {
                ServiceContext serviceContext = GetServiceContext();
                QueryService<Intuit.Ipp.Data.TaxCode> chargeService = new QueryService<Intuit.Ipp.Data.TaxCode>(serviceContext);
                List<Intuit.Ipp.Data.TaxCode> taxCodes = chargeService.ExecuteIdsQuery("select * from TaxCode").ToList();


                List<Item> items = ExecuteQuery<Item>(serviceContext, "Select * from Item").ToList();

                List<QBOStockRecord> retVal = new List<QBOStockRecord>();
                foreach (Item item in items.Where(o=>o.Type == ItemTypeEnum.Inventory || o.Type == ItemTypeEnum.NonInventory || o.Type == ItemTypeEnum.Service))
                {
                    // The record is added to the list before it is filled in. Because the list
                    // holds a reference, the values set afterwards still appear in the result.
                    QBOStockRecord rec = new QBOStockRecord();
                    retVal.Add(rec);
                    rec.Id = item.Id;
                    rec.ProductCode = item.Sku;
                    rec.Description = item.Name;
                    rec.Name = item.Name;

                    rec.TaxCode = item.SalesTaxCodeRef == null ? null : item.SalesTaxCodeRef.Value;
                    rec.PurchaseTaxCode = item.PurchaseTaxCodeRef == null ? null : item.PurchaseTaxCodeRef.Value;
                    rec.CostPrice = Convert.ToDouble(item.PurchaseCost);
                    rec.SalesPrice = Convert.ToDouble(item.UnitPrice);
                    rec.ReorderLevel = Convert.ToDouble(item.ReorderPoint);
                    rec.QuantityInStock = Convert.ToDouble(item.QtyOnHand);

                    if (item.ExpenseAccountRef != null)
                        rec.PurchaseNominalCode = item.ExpenseAccountRef.Value;

                    // Item entities carry tax code references but not rate IDs. So the code looks
                    // up each referenced TaxCode and takes the rate from the first entry of its
                    // rate list. Codes with no rate details leave the rate ID unset.
                    if (item.SalesTaxCodeRef != null && !string.IsNullOrEmpty(item.SalesTaxCodeRef.Value))
                    {
                        Intuit.Ipp.Data.TaxCode taxCode = taxCodes.Find(o => o.Id == item.SalesTaxCodeRef.Value); //Should always find one
                        if (taxCode != null && taxCode.SalesTaxRateList != null && taxCode.SalesTaxRateList.TaxRateDetail != null && taxCode.SalesTaxRateList.TaxRateDetail.Length > 0)
                        {
                            rec.SalesTaxRateId = taxCode.SalesTaxRateList.TaxRateDetail[0].TaxRateRef.Value;
                        }
                    }
                    if (item.PurchaseTaxCodeRef != null && !string.IsNullOrEmpty(item.PurchaseTaxCodeRef.Value))
                    {
                        Intuit.Ipp.Data.TaxCode taxCode = taxCodes.Find(o => o.Id == item.PurchaseTaxCodeRef.Value); //Should always find one
                        if (taxCode != null && taxCode.PurchaseTaxRateList != null && taxCode.PurchaseTaxRateList.TaxRateDetail != null && taxCode.PurchaseTaxRateList.TaxRateDetail.Length > 0)
                        {
                            rec.PurchaseTaxRateId = taxCode.PurchaseTaxRateList.TaxRateDetail[0].TaxRateRef.Value;
                        }
                    }
                }

                return retVal.ConvertAll(z => (StockRecord)z);
            }
            catch (Exception ex)
            {
                throw QBOExceptionHelper.HandleException(ex);
            }
        }

		/// <summary>
		/// Casts each QBO supplier address to the interface type. Only active vendors are included,
		/// each converted with the shared terms list.
		/// </summary>
		public List<ISupplierAddress> GetSupplierAddresses()
		{
			return _GetSupplierAddresses().ConvertAll(o => (ISupplierAddress)o);
		}

		/// <summary>
		/// Returns the Id of the first item whose sku matches, or "" when there is none.
		/// GetStockID_ByName does the same lookup using Name.
		/// </summary>
		public string GetStockID(string sku)
		{
            ServiceContext serviceContext = GetServiceContext();
			var items = new QueryService<Item>(serviceContext)
						.ExecuteIdsQuery("Select Id From Item where sku='" + Escape(sku) + "'").ToList();

			if (items.Count > 0)
				return items[0].Id;
			else
                return string.Empty;
        }

		public string GetStockID_ByName(string name)
		{
			ServiceContext serviceContext = GetServiceContext();
			var items = new QueryService<Item>(serviceContext)
						.ExecuteIdsQuery("Select Id From Item where Name='" + Escape(name) + "'").ToList();

			if (items.Count > 0)
				return items[0].Id;
			else
				return string.Empty;
		}

		/// <summary>
		/// Reads the item's sales or purchase tax code reference, depending on the sales flag. It
		/// gives "" when no item matches or when the chosen reference is missing.
		/// </summary>
		public string GetTaxCode(string sku, bool sales)
		{
            ServiceContext serviceContext = GetServiceContext();
			List<Item> items = new QueryService<Item>(serviceContext)
						.ExecuteIdsQuery("Select * From Item where sku='" + Escape(sku) + "'").ToList();
			if (sales)
			{
				if (items.Count > 0 && items[0].SalesTaxCodeRef != null)
					return items[0].SalesTaxCodeRef.Value;
				else
					return string.Empty;
			}
			else
			{
				if (items.Count > 0 && items[0].PurchaseTaxCodeRef != null)
					return items[0].PurchaseTaxCodeRef.Value;
				else
					return string.Empty;
			}
		}

		//For some reason, although most product entities have SalesTaxCodeRef, they don't seem to have a SalesTaxRate. We need to look up the TaxRate manually
		public string GetTaxRateID(string sku, bool sales)
		{
			// Calls GetServiceContext twice, once inside GetTaxCode and once below, and loads the
			// full TaxCode list. So each call makes two connection checks and at least two more
			// queries.
			string taxCodeId = GetTaxCode(sku, sales);
			if (string.IsNullOrEmpty(taxCodeId))
				return string.Empty;

			ServiceContext serviceContext = GetServiceContext();

			List<Intuit.Ipp.Data.TaxCode> codes = ExecuteQuery<Intuit.Ipp.Data.TaxCode>(serviceContext, "Select * From TaxCode").ToList();

			Intuit.Ipp.Data.TaxCode code = codes.Find(o => o.Id == taxCodeId);

			if (code != null)
			{
				if (sales)
				{
					// Only the first rate detail is returned. For codes with several rates,
					// GetTaxCodes lists every rate instead.
					if (code.SalesTaxRateList != null && code.SalesTaxRateList.TaxRateDetail != null && code.SalesTaxRateList.TaxRateDetail.Length > 0)
						return code.SalesTaxRateList.TaxRateDetail[0].TaxRateRef.Value;
					else
						return string.Empty;
				}
				else
				{
					if (code.PurchaseTaxRateList != null && code.PurchaseTaxRateList.TaxRateDetail != null && code.PurchaseTaxRateList.TaxRateDetail.Length > 0)
						return code.PurchaseTaxRateList.TaxRateDetail[0].TaxRateRef.Value;
					else
						return string.Empty;
				}
			}
			else
				return string.Empty;
		}

		/// <summary>
		/// Same as GetTaxCode, but it matches the item by Name instead of sku.
		/// </summary>
		public string GetTaxCode_ByName(string productName, bool sales)
		{
			ServiceContext serviceContext = GetServiceContext();
			List<Item> items = new QueryService<Item>(serviceContext)
						.ExecuteIdsQuery("Select * From Item where Name='" + Escape(productName) + "'").ToList();
			if (sales)
			{
				if (items.Count > 0 && items[0].SalesTaxCodeRef != null)
					return items[0].SalesTaxCodeRef.Value;
				else
					return string.Empty;
			}
			else
			{
				if (items.Count > 0 && items[0].PurchaseTaxCodeRef != null)
					return items[0].PurchaseTaxCodeRef.Value;
				else
					return string.Empty;
			}
		}

		//For some reason, although most product entities have SalesTaxCodeRef, they don't seem to have a SalesTaxRate. We need to look up the TaxRate manually
		public string GetTaxRateID_ByName(string productName, bool sales)
		{
			// Works like GetTaxRateID but finds the item by name. It returns "" as soon as the
			// name lookup finds no tax code, before fetching the tax code list.
			string taxCodeId = GetTaxCode_ByName(productName, sales);
			if (string.IsNullOrEmpty(taxCodeId))
				return string.Empty;

			ServiceContext serviceContext = GetServiceContext();

			List<Intuit.Ipp.Data.TaxCode> codes = ExecuteQuery<Intuit.Ipp.Data.TaxCode>(serviceContext, "Select * From TaxCode").ToList();

			Intuit.Ipp.Data.TaxCode code = codes.Find(o => o.Id == taxCodeId);
			if (code != null)
			{
				if (sales)
				{
					if (code.SalesTaxRateList != null && code.SalesTaxRateList.TaxRateDetail != null && code.SalesTaxRateList.TaxRateDetail.Length > 0)
						return code.SalesTaxRateList.TaxRateDetail[0].TaxRateRef.Value;
					else
						return string.Empty;
				}
				else
				{
					if (code.PurchaseTaxRateList != null && code.PurchaseTaxRateList.TaxRateDetail != null && code.PurchaseTaxRateList.TaxRateDetail.Length > 0)
						return code.PurchaseTaxRateList.TaxRateDetail[0].TaxRateRef.Value;
					else
						return string.Empty;
				}
			}
			else
				return string.Empty;
		}

		/// <summary>
		/// A tax code entry for one rate on one side, sales or purchase. Key joins the code and
		/// rate ID, so code "5" with rate "12" gives "5_12". Key does not include IsSales, so the
		/// same rate on both sides of one code gives the same Key.
		/// </summary>
		public class QBOTaxRate : TaxCode
		{
			public bool IsSales { get; set; }
			public string RateDescription { get; set; }
			public string RateID { get; set; }
            public string Key
            {
                get { return string.Format("{0}_{1}",Code,RateID); }
            }
		}
		/// <summary>
		/// Lists one entry per pair of tax code and rate detail, for sales rates first and then
		/// purchase rates. A code with two sales rates and one purchase rate gives three entries.
		/// Rate details whose TaxRate is not in the fetched rate list are skipped.
		/// </summary>
		public List<TaxCode> GetTaxCodes()
		{
			List<TaxCode> retVal = new List<TaxCode>();

			ServiceContext serviceContext = GetServiceContext();

			List<TaxRate> taxRates = ExecuteQuery<TaxRate>(serviceContext, "Select * From TaxRate").ToList();

			List<Intuit.Ipp.Data.TaxCode> taxCodes = ExecuteQuery<Intuit.Ipp.Data.TaxCode>(serviceContext, "Select * From TaxCode").ToList();

			foreach (Intuit.Ipp.Data.TaxCode taxCode in taxCodes)
			{
                //Handle sales rates
                if (taxCode.SalesTaxRateList != null && taxCode.SalesTaxRateList.TaxRateDetail != null && taxCode.SalesTaxRateList.TaxRateDetail.Length > 0)
                {
                    foreach (TaxRateDetail rd in taxCode.SalesTaxRateList.TaxRateDetail)
                    {
                        TaxRate r = taxRates.Find(o => o.Id == rd.TaxRateRef.Value); //Should always find one
                        if (r != null)
                        {
                            QBOTaxRate rate = new QBOTaxRate();
                            rate.IsSales = true;
                            rate.Code = taxCode.Id;
                            // Description combines the code's description and name with the rate
                            // name and value. For example, "VAT", "Std", "Std Sales" and 20 give
                            // "VAT Std (Std Sales) (20%)".
                            rate.Description = taxCode.Description + " " + taxCode.Name + " (" + rd.TaxRateRef.name + ") (" + r.RateValue.ToString() + "%)";
                            rate.RateID = rd.TaxRateRef.Value;
                            rate.RateDescription = rd.TaxRateRef.name;
                            rate.Rate = Convert.ToDouble(r.RateValue);
                            retVal.Add(rate);
                        }
                    }
                }
                //Now handle purchase rates
                if (taxCode.PurchaseTaxRateList != null && taxCode.PurchaseTaxRateList.TaxRateDetail != null && taxCode.PurchaseTaxRateList.TaxRateDetail.Length > 0)
                {
                    foreach (TaxRateDetail rd in taxCode.PurchaseTaxRateList.TaxRateDetail)
                    {
                        TaxRate r = taxRates.Find(o => o.Id == rd.TaxRateRef.Value); //Should always find one
                        if (r != null)
                        {
                            QBOTaxRate rate = new QBOTaxRate();
                            rate.IsSales = false;
                            rate.Code = taxCode.Id;
                            rate.Description = taxCode.Description + " " + taxCode.Name + " (" + rd.TaxRateRef.name + ") (" + r.RateValue.ToString() + "%)";
                            rate.RateID = rd.TaxRateRef.Value;
                            rate.RateDescription = rd.TaxRateRef.name;
                            rate.Rate = Convert.ToDouble(r.RateValue);
                            retVal.Add(rate);
                        }
                    }
                }
			}

			return retVal;
		}

		/// <summary>
		/// Matches on the account Id, not on its name or number, so accountRef must be a QuickBooks
		/// account Id.
		/// </summary>
		public bool NominalExists(string accountRef)
		{
            ServiceContext serviceContext = GetServiceContext();
			List<Intuit.Ipp.Data.Account> results = new QueryService<Intuit.Ipp.Data.Account>(serviceContext)
									.ExecuteIdsQuery("Select * From Account Where Id='" + Escape(accountRef) + "'").ToList();
			return results.Count > 0;
        }

		/// <summary>
		/// Vendor version of CustomerExists: it selects only Id and reports whether any vendor has
		/// exactly this DisplayName.
		/// </summary>
		public bool SupplierExists(string name)
		{
			ServiceContext serviceContext = GetServiceContext();
			List<Vendor> results = new QueryService<Vendor>(serviceContext)
									 .ExecuteIdsQuery("SELECT Id From Vendor WHERE DisplayName = '" + Escape(name) + "'").ToList();
			return results.Count > 0;
		}
    }
}
