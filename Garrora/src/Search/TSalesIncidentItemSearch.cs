/*
 * Runs criteria searches over incident items and returns the matches as TIncidentItem objects.
 * Both GetList overloads hand a criteria group to the inherited _GetList. The protected overrides
 * tell the base search its primary table and result type, which joined tables show archived data,
 * and which joins each criterion needs.
 */
using System;
using System.Collections.Generic;
using Core.Exceptions;
using System.Data.SqlClient;
using Core;
using Garrora.Data;

namespace Garrora.Search
{
    public class TSalesIncidentItemSearch : TSearch
    {
        /// <summary>
        /// A single criterion is wrapped in an AND group; with one item, the group applies just
        /// that criterion.
        /// </summary>
        public List<TIncidentItem> GetList(TSearchCriteriaItem searchCriteriaItem)
        {
            TSearchCriteriaGroup searchCriteriaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            searchCriteriaGroup.Items.Add(searchCriteriaItem);
            return GetList(searchCriteriaGroup);
        }

        public List<TIncidentItem> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            List<TBase> objs = _GetList(searchCriteriaGroup);
            List<TIncidentItem> retList = new List<TIncidentItem>();
            // Each object returned by _GetList is cast to TIncidentItem through object.
            foreach (TSuperBase obj in objs)
                retList.Add((TIncidentItem)(object)obj);
            return retList;
        }

        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string> { "Address", "Contact" };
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
        /// Recurses through groups so criteria nested at any depth add their joins. Each criterion
        /// takes at most one branch, and fields of the primary table match none of them, so they
        /// need no join.
        /// </summary>
        protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            if (item is TSearchCriteriaGroup)
            {
                foreach (TSearchItem criteriaItem in ((TSearchCriteriaGroup)item).Items)
                {
                    GetJoins(criteriaItem, joinTables, joinOnClauses);
                }
            }
            else if (item is TSearchCriteriaItem)
            {
                TSearchCriteriaItem criteriaItem = (TSearchCriteriaItem)item;

                if (IsFieldInClass(typeof(TSalesIncidentField.Company), criteriaItem.Field))
                {
                    // The ON clauses are added only when AddJoinItem returns true, so a second
                    // company criterion does not repeat them. The path is IncidentItem.IncidentID
                    // to _COMPANY_Incident.ID, then _COMPANY_Incident.CompanyID to
                    // _COMPANY_Company.ID; the company join is tried only after the incident join
                    // was added.
                    if (AddJoinItem(joinTables, "_COMPANY_", "Incident", true))
                    {
                        AddOnClauses(joinOnClauses, "[_COMPANY_Incident].[ID]" + "=[" + TSalesIncidentField.incidentItemTable + "].[IncidentID]");
                        AddJoinItem(joinTables, "_COMPANY_", "Company");
                        AddOnClauses(joinOnClauses, "[_COMPANY_Company].[ID]" + "=[_COMPANY_Incident].[CompanyID]");
                    }
                }
                else if (IsFieldInClass(typeof(TSalesIncidentField.Incident), criteriaItem.Field))
                {
                    if (AddJoinItem(joinTables, "_INCIDENT_", "Incident", true))
                    {
                        AddOnClauses(joinOnClauses, "[" + TSalesIncidentField.incidentTable + "].[ID]" + "=[" + TSalesIncidentField.incidentItemTable + "].[IncidentID]");
                    }
                }
                else if (IsFieldInClass(typeof(TSalesIncidentField.Address), criteriaItem.Field))
                {
                    if (AddJoinItem(joinTables, "_SITEADDRESS_", "Address", true))
                    {
                        AddOnClauses(joinOnClauses, "[_SITEADDRESS_Address].[ID]" + "=[" + TSalesIncidentField.incidentItemTable + "].[AddressLinkID]");
                    }
                }
                else if (IsFieldInClass(typeof(TSalesIncidentField.LocationAddress), criteriaItem.Field))
                {
                    if (AddJoinItem(joinTables, "_LOCATIONADDRESS_", "Address", true))
                    {
                        AddOnClauses(joinOnClauses, "[_LOCATIONADDRESS_Address].[ID]" + "=[" + TSalesIncidentField.incidentItemTable + "].[LocationAddressID]");
                    }
                }
                else if (IsFieldInClass(typeof(TSalesIncidentField.SalesProcess), criteriaItem.Field))
                {
                    // Sales process fields join the action list whose ID equals the item's
                    // SalesProcessID.
                    if (AddJoinItem(joinTables, "_SALESPROCESS_", "ActionList", "ActionList", true, false))
                    {
                        AddOnClauses(joinOnClauses, "[_SALESPROCESS_ActionList].[ID]" + "=[" + TSalesIncidentField.incidentItemTable + "].[SalesProcessID]");
                    }
                }
            }
        }
    }
}
