/*
 * Defines the filterable fields of ServiceLevelAgreementInstance rows attached to projects, and a
 * search that returns those instances. The search joins Project, the project's Company or its
 * location Address when a criterion needs them. Field constants follow the
 * "label|type|table|column|control" layout, where the table part is either the primary table or a
 * join alias such as "_PROJECT_Project". GetJoins picks a branch for each criteria item by
 * substring tests on the field text or by nested field class, and every join to Project also
 * requires ForeignTable='[Project]'.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;
using Core;
using System.Linq;
using Garrora.Search;

namespace Garrora.Search
{
    public class TServiceLevelAgreementProjectField : TSearchableFieldClass
    {
        #region VIRTUAL FIELDS
        /// <summary>
        /// Occupies the column part of the Triggered field below instead of a column name.
        /// </summary>
        public const string VIRTUAL_SLAPROJECTINSTANCE_TRIGGERED = "***VIRTUAL_SLAPROJECTINSTANCE_TRIGGERED";
        #endregion VIRTUAL FIELDS

        #region ServiceLevelAgreementInstance
        public const string SLATable = "ServiceLevelAgreementInstance";

        [GarroraCanFilter(false, true)]
        public const string ID = "ID" + "|" + "(int)" + "|" + SLATable + "|" + "ID";

        [GarroraCanFilter]
        public const string ServiceLevelAgreementID = "Service Level Agreement" + "|" + "(int)" + "|" + SLATable + "|" + "ServiceLevelAgreementID" + "|" + "SLA_SELECT_BUTTON";

        [GarroraCanFilter]
        public const string IsActive = "SLA Active" + "|" + "(bool)" + "|" + SLATable + "|" + "IsActive" + "|" + "BOOLEAN_YESNO_DROPDOWN";

        [GarroraCanFilter]
        public const string StartDateTime = "SLA Start Time" + "|" + "(datetime)" + "|" + SLATable + "|" + "StartDateTime";

        public override string CustomerRemoteSearchField
        {
            get
            {
                // Returns the same text as Company.CompanyName: an int filter on the ID of alias
                // "_COMPANY_PROJECT_Company". A customer filter therefore pulls in the company
                // join through the project.
                return "Company" + "|" + "(int)" + "|" + CompanyTable + "|" + "ID" + "|" + "CUSTOMER_SELECT_BUTTON";
            }
        }

        [GarroraCanFilter(false, true)]
        public const string ForeignTable = "Foreign Table" + "|" + "(string)" + "|" + SLATable + "|" + "ForeignTable";

        [GarroraCanFilter(false, false, eDatabaseType.SQLServer)]
        public const string Triggered = "Triggered" + "|" + "(string)" + "|" + SLATable + "|" + VIRTUAL_SLAPROJECTINSTANCE_TRIGGERED + "|" + "BOOLEAN_YESNO_DROPDOWN";

        [GarroraCanFilter(false, true)]
        public const string TriggerTime = "TriggerTime" + "|" + "(int)" + "|" + SLATable + "|" + "TriggerTime";
        #endregion ServiceLevelAgreementInstance

        #region Project
        /// <summary>
        /// The alias "_PROJECT_Project" must satisfy both the "_PROJECT_"/"_Project" checks in
        /// GetJoins and match the join alias built there; renaming it can silently drop the
        /// join.
        /// </summary>
        public const string ProjectTable = "_PROJECT_Project";

        public class Project
        {
            [GarroraCanFilter]
            public const string StartDate = "Project Start Date" + "|" + "(datetime)" + "|" + ProjectTable + "|" + "StartDate";

            [GarroraCanFilter]
            public const string CompleteDateTime = "Project Complete Date/Time" + "|" + "(datetime)" + "|" + ProjectTable + "|" + "CompleteDate";

            [GarroraCanFilter]
            public const string Complete = "Project Complete" + "|" + "(bool)" + "|" + ProjectTable + "|" + "Complete" + "|" + "BOOLEAN_YESNO_DROPDOWN";
        }
        #endregion Project

        #region Company
        /// <summary>
        /// "_COMPANY_PROJECT_Company" contains "_PROJECT_" but not "_Project", and Contains is
        /// case-sensitive. Company fields therefore miss the first GetJoins branch and reach the
        /// second one, which tests for "_COMPANY_" and "_COMPANY_PROJECT".
        /// </summary>
        public const string CompanyTable = "_COMPANY_PROJECT_Company";

        public class Company
        {
            [GarroraCanFilter]
            public const string CompanyName = "Company" + "|" + "(int)" + "|" + CompanyTable + "|" + "ID" + "|" + "CUSTOMER_SELECT_BUTTON";
        }
        #endregion Company

        #region Project Location Address
        /// <summary>
        /// Project is joined a second time under the "_LOCATIONADDRESS_" prefix, separate from
        /// "_PROJECT_Project", so location-address filters carry their own Project and Address
        /// pair.
        /// </summary>
        public const string ProjectLocationAddress_ProjectTable = "_LOCATIONADDRESS_Project";
        public const string ProjectLocationAddress_AddressTable = "_LOCATIONADDRESS_Address";

        public class ProjectLocationAddress
        {
            /// <summary>
            /// Grouping sits on the address alias and has no GarroraCanFilter attribute.
            /// GetSiteRemoteSearchField returns it, so a site filter joins Project and Address
            /// through the third GetJoins branch.
            /// </summary>
            public const string Grouping = "Grouping" + "|" + "(int)" + "|" + ProjectLocationAddress_AddressTable + "|" + "Grouping";
        }
        #endregion Project Location Address

        public override string GetSiteRemoteSearchField()
        {
            return ProjectLocationAddress.Grouping;
        }
    }

    public class TServiceLevelAgreementProjectSearch : TSearch
    {
        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>();
        }

        protected override string GetPrimaryTableName()
        {
            return TServiceLevelAgreementInstance.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TServiceLevelAgreementInstance);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        public List<TServiceLevelAgreementInstance> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            // Cast throws InvalidCastException if _GetList returns any item that is not a
            // TServiceLevelAgreementInstance. ToList then builds a new list from the cast items.
            return _GetList(searchCriteriaGroup).Cast<TServiceLevelAgreementInstance>().ToList();
        }

        protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            if (item is TSearchCriteriaGroup)
            {
                foreach (TSearchItem subItem in ((TSearchCriteriaGroup)item).Items)
                {
                    GetJoins(subItem, joinTables, joinOnClauses);
                }
            }
            else if (item is TSearchCriteriaItem)
            {
                TSearchCriteriaItem searchCriteriaItem = (TSearchCriteriaItem)item;

                // Contains is case-sensitive, so ProjectTable "_PROJECT_Project" must carry both
                // "_PROJECT_" and "_Project" for Project fields to join.
                if (searchCriteriaItem.Field.Contains("_PROJECT_") && searchCriteriaItem.Field.Contains("_Project"))
                {
                    if (AddJoinItem(joinTables, "_PROJECT_", "Project", true))
                    {
                        AddOnClauses(joinOnClauses, "[ServiceLevelAgreementInstance].[ForeignTable]='[Project]'", "[_PROJECT_Project].[ID]=[ServiceLevelAgreementInstance].[ForeignID]");
                    }
                }
                else if (searchCriteriaItem.Field.Contains("_COMPANY_") && searchCriteriaItem.Field.Contains("_COMPANY_PROJECT"))
                {
                    // The Company join needs the project first, because its ON clause reads
                    // [_PROJECT_Project].[CompanyID]. It is added only when this Project
                    // AddJoinItem call returns true.
                    if (AddJoinItem(joinTables, "_PROJECT_", "Project", true))
                    {
                        AddOnClauses(joinOnClauses, "[ServiceLevelAgreementInstance].[ForeignTable]='[Project]'", "[_PROJECT_Project].[ID]=[ServiceLevelAgreementInstance].[ForeignID]");
                        AddJoinItem(joinTables, "_COMPANY_PROJECT_", "Company");
                        AddOnClauses(joinOnClauses, "[_COMPANY_PROJECT_Company].[ID]=[_PROJECT_Project].[CompanyID]");
                    }
                }
                else if (IsFieldInClass(typeof(TServiceLevelAgreementProjectField.ProjectLocationAddress), searchCriteriaItem.Field))
                {
                    // The path runs from the instance's ForeignID to
                    // [_LOCATIONADDRESS_Project].[ID], then from that project's LocationAddressID
                    // to [_LOCATIONADDRESS_Address].[ID]. This branch is reached only when the
                    // field text failed both substring tests above. The Grouping field, whose
                    // table part is "_LOCATIONADDRESS_Address", is one such case.
                    if (AddJoinItem(joinTables, "_LOCATIONADDRESS_", "Project", true))
                    {
                        AddOnClauses(joinOnClauses, "[ServiceLevelAgreementInstance].[ForeignTable]='[Project]'", "[_LOCATIONADDRESS_Project].[ID]=[ServiceLevelAgreementInstance].[ForeignID]");
                        AddJoinItem(joinTables, "_LOCATIONADDRESS_", "Address");
                        AddOnClauses(joinOnClauses, "[_LOCATIONADDRESS_Address].[ID]=[_LOCATIONADDRESS_Project].[LocationAddressID]");
                    }
                }
            }
        }
    }
}
