/*
 * A plain data holder for an organisation in the Xero library's IOrganisation form: names, tax and
 * currency settings, financial year end, lock dates, timezone, addresses and phones.
 */
using System;
using System.Collections.Generic;
using Xero.Api.Core.Model;

namespace Garrora.Accounting.Providers.Xero.Models
{
	public class XeroOrganisation : IOrganisation
	{
		public string Name { get; set; }

		public string LegalName { get; set; }

		public string ShortCode { get; set; }

		public bool? PaysTax { get; set; }

		public string OrganisationType { get; set; }

		public bool? IsDemoCompany { get; set; }

		public string BaseCurrency { get; set; }

		public string ApiKey { get; set; }

		public string CountryCode { get; set; }

		public string TaxNumber { get; set; }

		/// <summary>
		/// Year end is split into separate nullable day and month values, with no check here that
		/// together they form a valid date.
		/// </summary>
		public int? FinancialYearEndDay { get; set; }

		public int? FinancialYearEndMonth { get; set; }

		public DateTime? PeriodLockDate { get; set; }

		public DateTime? EndOfYearLockDate { get; set; }

		public DateTime? CreatedDateUtc { get; set; }

		public string Timezone { get; set; }

		public string LineOfBusiness { get; set; }

		public string RegistrationNumber { get; set; }

		public List<XeroAddress> Addresses { get; set; }

		/// <summary>
		/// Phones holds plain strings, while Addresses holds typed XeroAddress objects; no
		/// constructor creates either list, so both start null.
		/// </summary>
		public List<string> Phones { get; set; }
	}
}
