/*
 * Gives report rows for incidents, pulling the owning company and that company's active quotes
 * through foreign-key attributes that the base class reads. Properties derived from Company return
 * null or an empty string when no company was loaded. Quote totals are summed once, on first read,
 * and then cached. BuildResultSpecific names the relations to read by property name, and
 * LoadDataSpecific copies the one plain column, IncidentNumber, from the data reader.
 */
using Garrora.ReportClasses;
using Core;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data.X
{
    public class XSalesIncident : XBase
    {
        #region Data
        /// <summary>
        /// The table name comes from the TIncident metadata entry, so this row type reads the same
        /// table as that object.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get { return TConst.ObjectMetadata[typeof(TIncident)].DatabaseTable; }
        }

        /// <summary>
        /// Passes its own type as the generic argument so the base report code builds
        /// XSalesIncident rows.
        /// </summary>
        public override IList RunReport(TReportTemplate report, string cacheGuid, eMinorFlavour minorFlavour, int customerID,
           int userID, int contactID, IEnumerable<int> siteGroupings)
        {
            return RunReport<XSalesIncident>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }
        #endregion

        /// <summary>
        /// Returns null rather than an empty container when Company was not loaded.
        /// </summary>
        [XFoxyClassificationContainer(eClassificationTableName.Company, "Customer")]
        [XPropertyDependency("Company", new[] { "ClassificationContainer" })]
        public TClassificationContainer CompanyClassificationContainer
        {
            get
            {
                if (Company != null)
                    return Company.ClassificationContainer;
                return null;
            }
        }

        #region [XSalesIncident] Fields
        [XField("IncidentNumber")]
        public int IncidentNumber { get; private set; }

        // Incident Company Name
        [XPropertyDependency("Company", new[] { "DisplayName" })]
        public string CompanyName
        {
            get
            {
                if (Company != null)
                    return Company.DisplayName;
                return string.Empty;
            }
        }

        #endregion

        //Each XSalesIncident can have 1 XCompany via its Company.ID
        [XForeignKey("Company", "ID", "CompanyID", eXReadOption.NONE_UseWithCare)]
        public XCompany Company
        {
            get;
            private set;
        }

        /// <summary>
        /// The pipe-separated lists pair up by position: Quote.CompanyID matches this row's
        /// CompanyID, and Quote.Active must be the literal true.
        /// </summary>
        [XForeignKey("Quote", "CompanyID|Active", 
            "CompanyID|#LITERAL_BOOL#{true}", eXReadOption.Active)]
        public List<XQuote> ActiveCompanyQuotes
        {
            get;
            private set;
        }

        [XPropertyDependency("Company", new[] { "AccountManagerShortName" })]
        public string AccountManagerName
        {
            get
            {
                if (Company != null)
                    return Company.AccountManagerShortName;
                return "";
            }
        }

        /// <summary>
        /// Backing value and flag for the cached sum; once the flag is set, later reads never look
        /// at ActiveCompanyQuotes again.
        /// </summary>
        decimal? _AllActiveCompanyQuoteValue;
        bool AllActiveCompanyQuoteValue_CACHED = false;
        [XPropertyDependency("ActiveCompanyQuotes", new[] { "TotalNativeCurrency" })]
        public decimal? AllActiveCompanyQuoteValue
        {
            get
            {
                // Starts from null, not zero, so a missing or empty quote list yields null. With
                // totals 100 and 50 the first quote sets 100 and the second adds 50, giving 150.
                if (AllActiveCompanyQuoteValue_CACHED == false)
                {
                    _AllActiveCompanyQuoteValue = null;
                    if (ActiveCompanyQuotes != null)
                    {
                        foreach (XQuote q in ActiveCompanyQuotes)
                        {
                            if (_AllActiveCompanyQuoteValue != null)
                            {
                                _AllActiveCompanyQuoteValue += q.TotalNativeCurrency;
                            }
                            else
                            {
                                _AllActiveCompanyQuoteValue = q.TotalNativeCurrency;
                            }
                        }
                    }
                    // Must only be reached after ActiveCompanyQuotes is populated, or the null
                    // result is cached for good.
                    AllActiveCompanyQuoteValue_CACHED = true;
                }
                return _AllActiveCompanyQuoteValue;
            }
        }

        /// <summary>
        /// The string names must match the property names above, because the reads are matched by
        /// name.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            ReadSingleton<XSalesIncident, XCompany>(path, stuff, "Company", false);
            ReadList<XSalesIncident, XQuote>(path, stuff, "ActiveCompanyQuotes", false);
        }

        /// <summary>
        /// Only IncidentNumber is handled here; other non-base column names fall through the switch
        /// unchanged.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (FieldItem fi in nonXBaseFieldItems)
            {
                switch (fi.FieldName)
                {
                    case "IncidentNumber":
                        IncidentNumber = XAssignValue(IncidentNumber, dr[fi.Ordinal]);
                        break;

                }
            }
        }

    }
}
