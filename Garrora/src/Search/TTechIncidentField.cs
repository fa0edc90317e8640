/*
 * Describes the incident-item fields a search can filter on, a default search, and the search that
 * runs them. Each field is a pipe-separated constant whose table part is either IncidentItem or a
 * prefixed alias created by the search's join code, so renaming a constant or a prefix on one side
 * breaks the other. TTechIncidentItemSearch wraps a single criterion in a group and hands groups
 * to the inherited _GetList. Its GetForcedJoins inner-joins the incident and its company. GetJoins
 * walks the criteria tree and adds further joins only for the nested field classes that a
 * criterion uses.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Search
{
    public class TTechIncidentField : TSearchableFieldClass
    {
        /// <summary>
        /// IncidentItem is the table the joins below hang off, named without a prefix. The others
        /// are a join prefix plus a table: "_SITEADDRESS_" plus "Address" gives siteAddressTable,
        /// the alias created when an Address field is used.
        /// </summary>
        public const string incidentItemTable = "IncidentItem";
        public const string incidentTable = "_INCIDENT_Incident";
        private const string incidentActionListTable = "_SALESPROCESS_ActionList";
        private const string incidentCompanyTable = "_COMPANY_Company";
        private const string companyAddressTable = "_COMPANYADDRESS_Address";
        private const string siteAddressTable = "_SITEADDRESS_Address";
        private const string locationAddressTable = "_LOCATIONADDRESS_Address";

        [GarroraCanFilter()]
        public const string DateAdded = "Created Date|(datetime)|" + incidentItemTable + "|DateAdded";
        [GarroraCanFilter()]
        public const string EnquiryNo = "Enquiry No|(int)|" + incidentItemTable + "|IncidentItemNumber";
        [GarroraCanFilter()]
        public const string Priority = "Priority|(string)|" + incidentItemTable + "|Priority|INCIDENT_PRIORITY_DROPDOWN";
        [GarroraCanFilter()]
        public const string ResponsibleContactID = "Assigned To|(int)|" + incidentItemTable + "|ResponsibleContactID|STAFF_MEMBERS_DROPDOWN";
        [GarroraCanFilter()]
        public const string IncidentCallDate = "Incident Date|(datetime)|" + incidentItemTable + "|DateCreated";
        [GarroraCanFilter()]
        public const string IncidentClosedDate = "Closed Date|(datetime)|" + incidentItemTable + "|ClosedDate";
        [GarroraCanFilter(false, false)]
        public const string CategoryClassificationID = "Category|(int)|" + incidentItemTable + "|TypeClassificationID|TECH_CATEGORY_DROPDOWN";
        [GarroraCanFilter(false, false)]
        public const string TechFaultCodeID = "Fault Code|(int)|" + incidentItemTable + "|TechFaultCode|TECH_FAULTCODE_DROPDOWN";
        [GarroraCanFilter()]
        public const string GroupAssignment = "Group Assignment|(int)|" + incidentItemTable + "|GroupAssignment|TECH_GROUP_ASSIGNMENT_DROPDOWN";
        [GarroraCanFilter()]
        public const string Open = "Open|(bool)|" + incidentItemTable + "|Open|BOOLEAN_YESNO_DROPDOWN";

        /// <summary>
        /// Builds a group with one criterion, Open equal to true. It passes that criterion,
        /// together with the descriptor list built from this type including internal descriptors,
        /// to BuildCriteriaItemWithFieldDescriptor.
        /// </summary>
        public override TSearchCriteriaGroup GetDefaultSearch()
        {
            TFieldDescriptorList fieldList = new TFieldDescriptorList(typeof(TTechIncidentField));

            TSearchCriteriaGroup group = new TSearchCriteriaGroup();
            group.Items.Add(BuildCriteriaItemWithFieldDescriptor(new TSearchCriteriaItem(Open, eSearchOperator.EQUALS, true), fieldList.FieldDescriptorsIncludingInternal));

            return group;
        }

        /// <summary>
        /// LocationAddress and Address name the same columns under different aliases. This keeps
        /// their fields distinct for IsFieldInClass, and each joins its own copy of the address
        /// tables.
        /// </summary>
        public class LocationAddress
        {
            [GarroraCanFilter()]
            public const string Line1 = "Location Address Line 1|(string)|" + locationAddressTable + "|Line1";
            [GarroraCanFilter()]
            public const string Line2 = "Location Address Line 2|(string)|" + locationAddressTable + "|Line2";
            [GarroraCanFilter()]
            public const string Postcode = "Location Address Postcode|(string)|" + locationAddressTable + "|Postcode";
        }

        public class Address
        {
            [GarroraCanFilter()]
            public const string Line1 = "Site Address Line 1|(string)|" + siteAddressTable + "|Line1";
            [GarroraCanFilter()]
            public const string Line2 = "Site Address Line 2|(string)|" + siteAddressTable + "|Line2";
            [GarroraCanFilter()]
            public const string Postcode = "Site Address Postcode|(string)|" + siteAddressTable + "|Postcode";
        }

        /// <summary>
        /// Incident fields use the _INCIDENT_ alias, which is separate from the _COMPANY_Incident
        /// alias that the forced joins create.
        /// </summary>
        public class Incident
        {
            [GarroraCanFilter()]
            public const string CompanyID = "Company|(int)|" + incidentTable + "|CompanyID|CUSTOMER_SELECT_BUTTON";
        }

        /// <summary>
        /// Company fields read _COMPANY_Company, the alias named both by GetForcedJoins and by the
        /// Company branch of GetJoins.
        /// </summary>
        public class Company
        {
            [GarroraCanFilter()]
            public const string AccountManagerID = "Account Manager|(int)|" + incidentCompanyTable + "|AccountManagerID|ACCOUNT_MANAGER_DROPDOWN";
        }
    }

    public class TTechIncidentItemSearch : TSearch
    {
        /// <summary>
        /// Wraps one criterion in an AND group so it goes through the same path as a group search;
        /// with a single item, the AND has nothing else to combine.
        /// </summary>
        public List<TIncidentItem> GetList(TSearchCriteriaItem searchCriteriaItem)
        {
            TSearchCriteriaGroup topLevelSearchCriteriaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            topLevelSearchCriteriaGroup.Items.Add(searchCriteriaItem);

            return GetList(topLevelSearchCriteriaGroup);
        }

        /// <summary>
        /// Uses the same cast loop as the stock allocation search: each element must be a
        /// TIncidentItem, or the cast throws InvalidCastException.
        /// </summary>
        public List<TIncidentItem> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            List<Garrora.Data.TBase> list = _GetList(searchCriteriaGroup);
            List<TIncidentItem> returnList = new List<Garrora.Data.TIncidentItem>();

            foreach (TSuperBase item in list)
            {
                returnList.Add((TIncidentItem)item);
            }

            return returnList;
        }

        /// <summary>
        /// Returns Address and Contact as bare table names, in a new list on each call.
        /// </summary>
        protected override List<string> TablesShowingArchivedData()
        {
            List<string> list = new List<string>();
            list.Add("Address");
            list.Add("Contact");

            return list;
        }

        protected override string GetPrimaryTableName()
        {
            return TIncidentItem.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TIncidentItem);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        /// <summary>
        /// Inner-joins the incident and then its company. The Company ON clause refers to
        /// _COMPANY_Incident, so both are added in this order and only when the first call returns
        /// true.
        /// </summary>
        protected override void GetForcedJoins(List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            if (this.AddINNERJoinItem(joinTables, "_COMPANY_", "Incident", true))
            {
                AddOnClauses(joinOnClauses,
                             new[]
                             {
                                "[_COMPANY_Incident].[ID]=[" + TTechIncidentField.incidentItemTable + "].[IncidentID]"
                             });

                this.AddINNERJoinItem(joinTables, "_COMPANY_", "Company");
                AddOnClauses(joinOnClauses,
                             new[]
                             {
                                "[_COMPANY_Company].[ID]=[_COMPANY_Incident].[CompanyID]"
                             });
            }
        }

        /// <summary>
        /// Uses the same recursive walk as the stock allocation search: groups recurse, and each
        /// single criterion adds joins for the first nested field class that holds its Field.
        /// </summary>
        protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            if (item is TSearchCriteriaGroup)
            {
                foreach (TSearchItem item2 in ((TSearchCriteriaGroup)item).Items)
                {
                    GetJoins(item2, joinTables, joinOnClauses);
                }
            }
            else if (item is TSearchCriteriaItem)
            {
                TSearchCriteriaItem item3 = (TSearchCriteriaItem)item;

                if (IsFieldInClass(typeof(TTechIncidentField.Company), item3.Field))
                {
                    // Names the same _COMPANY_Incident and _COMPANY_Company aliases as
                    // GetForcedJoins, but adds them with AddJoinItem, and the ON clauses follow
                    // only when it returns true. For example, a criterion on
                    // Company.AccountManagerID joins _COMPANY_Incident on IncidentItem.IncidentID,
                    // then _COMPANY_Company on that incident's CompanyID.
                    if (this.AddJoinItem(joinTables, "_COMPANY_", "Incident", true))
                    {
                        AddOnClauses(joinOnClauses,
                                     new[]
                                     {
                                        "[_COMPANY_Incident].[ID]=[" + TTechIncidentField.incidentItemTable + "].[IncidentID]"
                                     });

                        this.AddJoinItem(joinTables, "_COMPANY_", "Company");
                        AddOnClauses(joinOnClauses,
                                     new[]
                                     {
                                        "[_COMPANY_Company].[ID]=[_COMPANY_Incident].[CompanyID]"
                                     });
                    }
                }
                else if (IsFieldInClass(typeof(TTechIncidentField.Incident), item3.Field))
                {
                    // Joins the incident a second time, under _INCIDENT_Incident (which equals
                    // incidentTable), on IncidentItem.IncidentID.
                    if (this.AddJoinItem(joinTables, "_INCIDENT_", "Incident", true))
                    {
                        AddOnClauses(joinOnClauses,
                                     new[]
                                     {
                                        "[" + TTechIncidentField.incidentTable + "].[ID]=[" + TTechIncidentField.incidentItemTable + "].[IncidentID]"
                                     });
                    }
                }
                else if (IsFieldInClass(typeof(TTechIncidentField.Address), item3.Field))
                {
                    // Passes the alias AddressLink1, so the link table is named
                    // _SITEADDRESS_AddressLink1. The two conditions keep only links whose
                    // ForeignID is this item's ID and whose ForeignTable holds '[IncidentItem]'.
                    if (this.AddJoinItem(joinTables, "_SITEADDRESS_", "AddressLink", "AddressLink1", true, false))
                    {
                        AddOnClauses(joinOnClauses,
                                     new[]
                                     {
                                        "[_SITEADDRESS_AddressLink1].[ForeignID]=[" + TTechIncidentField.incidentItemTable + "].[ID]",
                                        "[_SITEADDRESS_AddressLink1].[ForeignTable]='[IncidentItem]'"
                                     });

                        // The address join refers to the link alias above, so it stays after it
                        // and inside this branch.
                        this.AddJoinItem(joinTables, "_SITEADDRESS_", "Address");
                        AddOnClauses(joinOnClauses,
                                     new[]
                                     {
                                        "[_SITEADDRESS_Address].[ID]=[_SITEADDRESS_AddressLink1].[AddressID]"
                                     });
                    }
                }
                else if (IsFieldInClass(typeof(TTechIncidentField.LocationAddress), item3.Field))
                {
                    // Builds the same link-then-address chain under the _LOCATIONADDRESS_ prefix,
                    // with identical link conditions, so it can appear alongside the site address
                    // joins in one query.
                    if (this.AddJoinItem(joinTables, "_LOCATIONADDRESS_", "AddressLink", "AddressLink1", true, false))
                    {
                        AddOnClauses(joinOnClauses,
                                     new[]
                                     {
                                        "[_LOCATIONADDRESS_AddressLink1].[ForeignID]=[" + TTechIncidentField.incidentItemTable + "].[ID]",
                                        "[_LOCATIONADDRESS_AddressLink1].[ForeignTable]='[IncidentItem]'"
                                     });

                        this.AddJoinItem(joinTables, "_LOCATIONADDRESS_", "Address");
                        AddOnClauses(joinOnClauses,
                                     new[]
                                     {
                                        "[_LOCATIONADDRESS_Address].[ID]=[_LOCATIONADDRESS_AddressLink1].[AddressID]"
                                     });
                    }
                }
            }
        }
    }
}
