/*
 * Maps an incident row to its IncidentNumber and a left-joined company. It exposes the company's
 * classification container, display name and account manager short name as flat properties, which
 * return null, string.Empty or "" when no company was loaded. BuildResultSpecific reads the
 * Company singleton alone, and RunReport forwards to the generic report runner with this type.
 */
namespace Garrora.Data.X
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using Garrora.ReportClasses;

    public class XTechIncident : XBase
    {
        [XField("IncidentNumber")]
        public int IncidentNumber { get; private set; }

        /// <summary>
        /// Unlike the cached wrappers on XTechIncidentItem, these getters read through Company on
        /// every call, so they reflect Company's current value.
        /// </summary>
        [XFoxyClassificationContainer(eClassificationTableName.Company, "Customer")]
        [XPropertyDependency("Company", "ClassificationContainer")]
        public TClassificationContainer CompanyClassificationContainer
        {
            get
            {
                return this.Company != null ? this.Company.ClassificationContainer : null;
            }
        }


        [XPropertyDependency("Company", "DisplayName")]
        public string CompanyName
        {
            get
            {
                return this.Company != null ? this.Company.DisplayName : string.Empty;
            }
        }

        [XForeignKey("Company", "ID", "CompanyID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT)]
        public XCompany Company { get; private set; }

        /// <summary>
        /// Pairs Quote's CompanyID and Active columns with this row's CompanyID and a literal true,
        /// using the Active read option.
        /// </summary>
        [XForeignKey("Quote", "CompanyID|Active", "CompanyID|#LITERAL_BOOL#{true}", eXReadOption.Active, eXJoinType.LEFT)]
        public List<XQuote> ActiveCompanyQuotes { get; private set; }

        [XPropertyDependency("Company", "AccountManagerShortName")]
        public string AccountManagerName
        {
            get
            {
                return (this.Company != null) ? this.Company.AccountManagerShortName : "";
            }
        }

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            this.ReadSingleton<XTechIncident, XCompany>(path, stuff, "Company", false);
        }

        protected override string GetDatabaseTableName
        {
            get
            {
                return TConst.ObjectMetadata[typeof(TIncident)].DatabaseTable;
            }
        }

        public override Garrora.Search.TSearch GetSearchObject()
        {
            throw new NotImplementedException();
        }


        public override System.Collections.IList RunReport(TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
        {
            return RunReport<XTechIncident>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }

        /// <summary>
        /// IncidentNumber is the one column copied here; company data arrives through
        /// BuildResultSpecific instead.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (var fi in nonXBaseFieldItems)
            {
                switch (fi.FieldName)
                {
                    case "IncidentNumber":
                        this.IncidentNumber = XAssignValue(this.IncidentNumber, dr[fi.Ordinal]);
                        break;
                }
            }
        }
    }
}
