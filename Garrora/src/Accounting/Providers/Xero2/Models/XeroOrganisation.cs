/*
 * Carries an organisation's naming, tax, currency, year-end, lock-date and contact fields as
 * settable properties behind IOrganisation, so callers fill and read each value directly.
 */
using System;
using System.Collections.Generic;
using Xero.Api.Core.Model;

using Garrora.Accounting.Providers.XeroShared;


namespace Garrora.Accounting.Providers.Xero2.Models
{
    /// <summary>
    /// Plain holder of organisation details; nothing here fills or checks the fields.
    /// </summary>
    public class XeroOrganisation : IOrganisation
    {
        #region IOrganisation members

        public string Name { get; set; }
        public string LegalName { get; set; }
        public string ShortCode { get; set; }
        /// <summary>
        /// Nullable, so an unset value stays null and is distinct from an explicit false.
        /// </summary>
        public bool? PaysTax { get; set; }
        public string OrganisationType { get; set; }
        public bool? IsDemoCompany { get; set; }
        public string BaseCurrency { get; set; }
        public string ApiKey { get; set; }
        public string CountryCode { get; set; }
        public string TaxNumber { get; set; }
        /// <summary>
        /// Year end is split into two nullable ints read together with FinancialYearEndMonth; for
        /// example, a year end of 31 March is Day 31 and Month 3.
        /// </summary>
        public int? FinancialYearEndDay { get; set; }
        public int? FinancialYearEndMonth { get; set; }
        /// <summary>
        /// Both lock dates stay null unless a caller assigns them.
        /// </summary>
        public DateTime? PeriodLockDate { get; set; }
        public DateTime? EndOfYearLockDate { get; set; }
        public DateTime? CreatedDateUtc { get; set; }
        public string Timezone { get; set; }
        public string LineOfBusiness { get; set; }
        public string RegistrationNumber { get; set; }
        /// <summary>
        /// Lists are not created here, so they are null until assigned.
        /// </summary>
        public List<XeroAddress> Addresses { get; set; }
        public List<string> Phones { get; set; }

        #endregion IOrganisation members
    }
}
