/*
 * Finds engineer planning rows through the shared TSearch machinery and turns them into typed
 * lists. A caller passes either one criteria item, which is wrapped in an AND group, or a whole
 * group. _GetList runs it, each returned TBase is cast to TEngineerPlanning, and GetJobs reduces
 * that list to the jobs the rows point at. While the query is built, GetJoins walks the criteria
 * tree and adds, for each field, the tables that field's column lives in, each under its own
 * prefix. Most of those chains lead back to the engineer planning table through its ForeignTable
 * and ForeignID link to a job.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garrora.Search
{
    public class TJobEngineerSearch : TSearch
    {
        /// <summary>
        /// Wrapping the single item in an AND group of one lets it take the same path as the group
        /// overload; with only one member the operator makes no difference to the result.
        /// </summary>
        public List<Garrora.Data.TEngineerPlanning> GetList(TSearchCriteriaItem searchCriteriaItem)
        {
            TSearchCriteriaGroup searchCriteriaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);

            searchCriteriaGroup.Items.Add(searchCriteriaItem);

            List<Data.TBase> lstBase = _GetList(searchCriteriaGroup);
            List<Garrora.Data.TEngineerPlanning> list = new List<Data.TEngineerPlanning>();
            foreach (Data.TBase b in lstBase)
            {
                // The cast through object converts each result, so any element that is not a
                // TEngineerPlanning throws InvalidCastException and the whole call fails rather
                // than skipping that element.
                list.Add((Data.TEngineerPlanning)(object)b);
            }

            return list;
        }

        /// <summary>
        /// Same as the overload above, except that the caller's group goes to _GetList unchanged,
        /// with its own operator and nesting.
        /// </summary>
        public List<Garrora.Data.TEngineerPlanning> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            List<Data.TBase> lstBase = _GetList(searchCriteriaGroup);
            List<Garrora.Data.TEngineerPlanning> list = new List<Data.TEngineerPlanning>();
            foreach (Data.TBase b in lstBase)
            {
                list.Add((Data.TEngineerPlanning)(object)b);
            }

            return list;
        }

        /// <summary>
        /// Runs the engineer search and keeps the Job of each row that has one. Rows whose Job is
        /// null are dropped, and duplicates are not removed, so two planning rows on the same job
        /// give that job twice, in the order the rows came back. An empty search result gives an
        /// empty list.
        /// </summary>
        public List<Data.TJob> GetJobs(TSearchCriteriaGroup searchCriteriaGroup)
        {
            List<Data.TJob> jobList = new List<Data.TJob>();

            List<Data.TEngineerPlanning> empList = GetList(searchCriteriaGroup);
            foreach(Data.TEngineerPlanning emp in empList)
            {
                if(emp.Job != null)
                {
                    jobList.Add(emp.Job);
                }              
            }

            return jobList;
        }

        /// <summary>
        /// A new list is built on every call, so changing the returned list has no effect on later
        /// searches.
        /// </summary>
        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>()
            {
                "Address",
                "Contact",
                "ContactLink",
            };
        }

        /// <summary>
        /// Joins below refer to this same table by its name with the square brackets trimmed, for
        /// example in the ForeignID conditions that tie a job copy to the planning row.
        /// </summary>
        protected override string GetPrimaryTableName()
        {
            return Data.TEngineerPlanning.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(Data.TEngineerPlanning);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        /// <summary>
        /// Adds, for every criteria field in the tree, the joins needed to reach the table that
        /// field reads. Groups are walked depth-first in item order, so joins are added in the
        /// order their fields are first met, whatever the group's AND or OR operator.
        /// </summary>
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
                // Branches are tried top to bottom and only the first one that matches adds joins,
                // so a field that would pass two tests gets the joins of the earlier one.
                TSearchCriteriaItem criteriaItem = (TSearchCriteriaItem)item;

                /*Job classification*/
                if (criteriaItem.Field.Contains("_JOB_") && criteriaItem.Field.Contains("_CLASSIFICATION_Classification"))
                {
                    // Classification fields are recognised by substrings of the field string
                    // rather than by a field class. The ON clauses and the second join are added
                    // only when AddJoinItem returns true for the link table, so in this branch the
                    // classification join is never added without its link.
                    if (AddJoinItem(joinTables, "_JOB_CLASSIFICATION_", Data.TClassificationLink.DatabaseTableName.Trim('[', ']'), true))
                    {
                        // create join from [_JOB_CLASSIFICATION_ClassificationLink] to [Job]
                        AddOnClauses(joinOnClauses, "[_JOB_CLASSIFICATION_" + Data.TClassificationLink.DatabaseTableName.Trim('[', ']') + "].[ForeignTable]='JobSheet'", "[_JOB_CLASSIFICATION_" + Data.TClassificationLink.DatabaseTableName.Trim('[', ']') + "].[ForeignID]=[" + Data.TJob.DatabaseTableName.Trim('[', ']') + "].[" + Data.TJob.TableColumns.ID + "]");

                        // create join from [_JOB_CLASSIFICATION_Classification] to [_JOB_CLASSIFICATION_ClassificationLink]
                        AddJoinItem(joinTables, "_JOB_CLASSIFICATION_", Data.TClassification.DatabaseTableName.Trim('[', ']'));
                        AddOnClauses(joinOnClauses, "[_JOB_CLASSIFICATION_" + Data.TClassification.DatabaseTableName.Trim('[', ']') + "].[" + Data.TClassification.TableColumns.ID + "]=[_JOB_CLASSIFICATION_" + Data.TClassificationLink.DatabaseTableName.Trim('[', ']') + "].[ClassificationID]");
                    }
                }
                
                /*TJobEngineerField.Contact*/
                else if (IsFieldInClass(typeof(TJobEngineerField.Contact), criteriaItem.Field))
                {
                    // Contact fields join the contact row straight from the planning row's
                    // ContactID, with no job in between.
                    if (AddJoinItem(joinTables, "_CONTACT_", Data.TContact.DatabaseTableName.Trim('[', ']'), true))
                    {
                        AddOnClauses(joinOnClauses, "[_CONTACT_" + Data.TContact.DatabaseTableName.Trim('[', ']') + "].[" + Data.TContact.TableColumns.ID + "]=[" + Data.TEngineerPlanning.DatabaseTableName.Trim('[', ']') + "].[" + Data.TEngineerPlanning.TableColumns.ContactID + "]");
                    }
                }

                /*TJobEngineerField.Job*/
                else if (IsFieldInClass(typeof(TJobEngineerField.Job), criteriaItem.Field))
                {
                    // ForeignID alone is not enough, because the planning row's ForeignTable says
                    // which table that ID belongs to; the extra condition stops a row linked to
                    // some other table from matching a job that happens to have the same ID.
                    if (AddJoinItem(joinTables, "_JOB_", Data.TJob.DatabaseTableName.Trim('[', ']'), true))
                    {
                        AddOnClauses(joinOnClauses, "[_JOB_" + Data.TJob.DatabaseTableName.Trim('[', ']') + "].[" + Data.TJob.TableColumns.ID + "]=[" + Data.TEngineerPlanning.DatabaseTableName.Trim('[', ']') + "].[" + Data.TEngineerPlanning.TableColumns.ForeignID + "] AND [" + Data.TEngineerPlanning.DatabaseTableName.Trim('[', ']') + "].[" + Data.TEngineerPlanning.TableColumns.ForeignTable + "] = '" + Data.TJob.DatabaseTableName + "'");
                    }
                }

                /*TJobEngineerField.Job.Company*/
                else if (IsFieldInClass(typeof(TJobEngineerField.Job.Company), criteriaItem.Field))
                {
                    // Company fields get their own copy of the job table under _COMPANY_. For
                    // example, if the job table name trims to Job, the alias is [_COMPANY_Job],
                    // and the company is joined on that copy's CompanyID. Because the alias is
                    // separate, this chain can sit beside the _JOB_ join when both kinds of field
                    // are searched.
                    if (AddJoinItem(joinTables, "_COMPANY_", Data.TJob.DatabaseTableName.Trim('[', ']'), true))
                    {
                        AddOnClauses(joinOnClauses, "[_COMPANY_" + Data.TJob.DatabaseTableName.Trim('[', ']') + "].[" + Data.TJob.TableColumns.ID + "]=[" + Data.TEngineerPlanning.DatabaseTableName.Trim('[', ']') + "].[" + Data.TEngineerPlanning.TableColumns.ForeignID + "] AND [" + Data.TEngineerPlanning.DatabaseTableName.Trim('[', ']') + "].[" + Data.TEngineerPlanning.TableColumns.ForeignTable + "] = '" + Data.TJob.DatabaseTableName + "'");

                        AddJoinItem(joinTables, "_COMPANY_", Data.TCompany.DatabaseTableName.Trim('[', ']'));
                        AddOnClauses(joinOnClauses, "[_COMPANY_" + Data.TCompany.DatabaseTableName.Trim('[', ']') + "].[" + Data.TCompany.TableColumns.ID + "]=[_COMPANY_" + Data.TJob.DatabaseTableName.Trim('[', ']') + "].[" + Data.TJob.TableColumns.CompanyID + "]");
                    }
                }

                /*TJobEngineerField.Job.InvoiceCompany*/
                else if (IsFieldInClass(typeof(TJobEngineerField.Job.InvoiceCompany), criteriaItem.Field))
                {
                    // The invoice company is joined from its own _INVOICECOMPANY_ job copy through
                    // the job's InvoiceCompanyID.
                    if (AddJoinItem(joinTables, "_INVOICECOMPANY_", Data.TJob.DatabaseTableName.Trim('[', ']'), true))
                    {
                        // This chain matches the company branch, but under its own prefix and
                        // through InvoiceCompanyID, so one search can filter on the customer and
                        // on the invoice company, each through its own job and company copies.
                        AddOnClauses(joinOnClauses, "[_INVOICECOMPANY_" + Data.TJob.DatabaseTableName.Trim('[', ']') + "].[" + Data.TJob.TableColumns.ID + "]=[" + Data.TEngineerPlanning.DatabaseTableName.Trim('[', ']') + "].[" + Data.TEngineerPlanning.TableColumns.ForeignID + "] AND [" + Data.TEngineerPlanning.DatabaseTableName.Trim('[', ']') + "].[" + Data.TEngineerPlanning.TableColumns.ForeignTable + "] = '" + Data.TJob.DatabaseTableName + "'");
                        AddJoinItem(joinTables, "_INVOICECOMPANY_", Data.TCompany.DatabaseTableName.Trim('[', ']'));
                        AddOnClauses(joinOnClauses, "[_INVOICECOMPANY_" + Data.TCompany.DatabaseTableName.Trim('[', ']') + "].[" + Data.TCompany.TableColumns.ID + "]=[_INVOICECOMPANY_" + Data.TJob.DatabaseTableName.Trim('[', ']') + "].[" + Data.TJob.TableColumns.InvoiceCompanyID + "]");
                    }
                }

                /*TJobEngineerField.Job.EquipmentLink*/
                else if (IsFieldInClass(typeof(TJobEngineerField.Job.EquipmentLink), criteriaItem.Field))
                {
                    // Equipment links hang off the job by their own ForeignTable and ForeignID
                    // pair, so a job with several links produces one joined row per link.
                    if (AddJoinItem(joinTables, "_EQUIPMENTLINK_", Data.TJob.DatabaseTableName.Trim('[', ']'), true))
                    {
                        AddOnClauses(joinOnClauses, "[_EQUIPMENTLINK_" + Data.TJob.DatabaseTableName.Trim('[', ']') + "].[" + Data.TJob.TableColumns.ID + "]=[" + Data.TEngineerPlanning.DatabaseTableName.Trim('[', ']') + "].[" + Data.TEngineerPlanning.TableColumns.ForeignID + "] AND [" + Data.TEngineerPlanning.DatabaseTableName.Trim('[', ']') + "].[" + Data.TEngineerPlanning.TableColumns.ForeignTable + "] = '" + Data.TJob.DatabaseTableName + "'");
                        AddJoinItem(joinTables, "_EQUIPMENTLINK_", Data.TEquipmentLink.DatabaseTableName.Trim('[', ']'));
                        AddOnClauses(joinOnClauses, "[_EQUIPMENTLINK_" + Data.TEquipmentLink.DatabaseTableName.Trim('[', ']') + "].[" + "ForeignID" + "]=[_EQUIPMENTLINK_" + Data.TJob.DatabaseTableName.Trim('[', ']') + "].[" + Data.TJob.TableColumns.ID + "] AND [_EQUIPMENTLINK_" + Data.TEquipmentLink.DatabaseTableName.Trim('[', ']') + "].[" + "ForeignTable" + "]='" + Data.TJob.DatabaseTableName + "' ");
                    }
                }

                /*TJobEngineerField.Job.Company.Address*/
                else if (IsFieldInClass(typeof(TJobEngineerField.Job.Company.Address), criteriaItem.Field))
                {
                    // The customer's current addresses are the Address rows whose ForeignTable and
                    // ForeignID point at the job's CompanyID, as the company search joins them.
                    if (AddJoinItem(joinTables, "_COMPANYADDRESS_", Data.TJob.DatabaseTableName.Trim('[', ']'), true))
                    {
                        AddOnClauses(joinOnClauses, "[_COMPANYADDRESS_" + Data.TJob.DatabaseTableName.Trim('[', ']') + "].[" + Data.TJob.TableColumns.ID + "]=[" + Data.TEngineerPlanning.DatabaseTableName.Trim('[', ']') + "].[" + Data.TEngineerPlanning.TableColumns.ForeignID + "] AND [" + Data.TEngineerPlanning.DatabaseTableName.Trim('[', ']') + "].[" + Data.TEngineerPlanning.TableColumns.ForeignTable + "] = '" + Data.TJob.DatabaseTableName + "'");
                        // A company with several current addresses produces one joined row per
                        // address.
                        AddJoinItem(joinTables, "_COMPANYADDRESS_", Data.TAddress.DatabaseTableName.Trim('[', ']'));
                        AddOnClauses(joinOnClauses, "[_COMPANYADDRESS_" + Data.TAddress.DatabaseTableName.Trim('[', ']') + "].[CurrentVersion]={true} AND [_COMPANYADDRESS_" + Data.TAddress.DatabaseTableName.Trim('[', ']') + "].[ForeignTable]='" + Data.TCompany.DatabaseTableName + "' AND [_COMPANYADDRESS_" + Data.TAddress.DatabaseTableName.Trim('[', ']') + "].[ForeignID]=[_COMPANYADDRESS_" + Data.TJob.DatabaseTableName.Trim('[', ']') + "].[" + Data.TJob.TableColumns.CompanyID + "]");
                    }
                }

                /*TJobEngineerField.Job.InvoiceCompany.Address*/
                else if (IsFieldInClass(typeof(TJobEngineerField.Job.InvoiceCompany.Address), criteriaItem.Field))
                {
                    // The same join as the customer's addresses, through the job's InvoiceCompanyID.
                    if (AddJoinItem(joinTables, "_INVOICECOMPANYADDRESS_", Data.TJob.DatabaseTableName.Trim('[', ']'), true))
                    {
                        AddOnClauses(joinOnClauses, "[_INVOICECOMPANYADDRESS_" + Data.TJob.DatabaseTableName.Trim('[', ']') + "].[" + Data.TJob.TableColumns.ID + "]=[" + Data.TEngineerPlanning.DatabaseTableName.Trim('[', ']') + "].[" + Data.TEngineerPlanning.TableColumns.ForeignID + "] AND [" + Data.TEngineerPlanning.DatabaseTableName.Trim('[', ']') + "].[" + Data.TEngineerPlanning.TableColumns.ForeignTable + "] = '" + Data.TJob.DatabaseTableName + "'");
                        AddJoinItem(joinTables, "_INVOICECOMPANYADDRESS_", Data.TAddress.DatabaseTableName.Trim('[', ']'));
                        // Apart from the prefix, this differs from the customer address join only
                        // in using the job's InvoiceCompanyID in place of CompanyID; the location
                        // branches below follow the same pattern with LocationCompanyID.
                        AddOnClauses(joinOnClauses, "[_INVOICECOMPANYADDRESS_" + Data.TAddress.DatabaseTableName.Trim('[', ']') + "].[CurrentVersion]={true} AND [_INVOICECOMPANYADDRESS_" + Data.TAddress.DatabaseTableName.Trim('[', ']') + "].[ForeignTable]='" + Data.TCompany.DatabaseTableName + "' AND [_INVOICECOMPANYADDRESS_" + Data.TAddress.DatabaseTableName.Trim('[', ']') + "].[ForeignID]=[_INVOICECOMPANYADDRESS_" + Data.TJob.DatabaseTableName.Trim('[', ']') + "].[" + Data.TJob.TableColumns.InvoiceCompanyID + "]");
                    }
                }

                /*TJobEngineerField.Job.LocationCompany*/
                else if (IsFieldInClass(typeof(TJobEngineerField.Job.LocationCompany), criteriaItem.Field))
                {
                    // The location company is joined from its own _LOCATIONCOMPANY_ job copy through
                    // the job's LocationCompanyID.
                    if (AddJoinItem(joinTables, "_LOCATIONCOMPANY_", Data.TJob.DatabaseTableName.Trim('[', ']'), true))
                    {
                        AddOnClauses(joinOnClauses, "[_LOCATIONCOMPANY_" + Data.TJob.DatabaseTableName.Trim('[', ']') + "].[" + Data.TJob.TableColumns.ID + "]=[" + Data.TEngineerPlanning.DatabaseTableName.Trim('[', ']') + "].[" + Data.TEngineerPlanning.TableColumns.ForeignID + "] AND [" + Data.TEngineerPlanning.DatabaseTableName.Trim('[', ']') + "].[" + Data.TEngineerPlanning.TableColumns.ForeignTable + "] = '" + Data.TJob.DatabaseTableName + "'");
                        AddJoinItem(joinTables, "_LOCATIONCOMPANY_", Data.TCompany.DatabaseTableName.Trim('[', ']'));
                        AddOnClauses(joinOnClauses, "[_LOCATIONCOMPANY_" + Data.TCompany.DatabaseTableName.Trim('[', ']') + "].[" + Data.TCompany.TableColumns.ID + "]=[_LOCATIONCOMPANY_" + Data.TJob.DatabaseTableName.Trim('[', ']') + "].[" + Data.TJob.TableColumns.LocationCompanyID + "]");
                    }
                }

                /*TJobEngineerField.Job.LocationCompany.Address*/
                else if (IsFieldInClass(typeof(TJobEngineerField.Job.LocationCompany.Address), criteriaItem.Field))
                {
                    // The same join as the customer's addresses, through the job's LocationCompanyID.
                    if (AddJoinItem(joinTables, "_LOCATIONCOMPANYADDRESS_", Data.TJob.DatabaseTableName.Trim('[', ']'), true))
                    {
                        AddOnClauses(joinOnClauses, "[_LOCATIONCOMPANYADDRESS_" + Data.TJob.DatabaseTableName.Trim('[', ']') + "].[" + Data.TJob.TableColumns.ID + "]=[" + Data.TEngineerPlanning.DatabaseTableName.Trim('[', ']') + "].[" + Data.TEngineerPlanning.TableColumns.ForeignID + "] AND [" + Data.TEngineerPlanning.DatabaseTableName.Trim('[', ']') + "].[" + Data.TEngineerPlanning.TableColumns.ForeignTable + "] = '" + Data.TJob.DatabaseTableName + "'");
                        AddJoinItem(joinTables, "_LOCATIONCOMPANYADDRESS_", Data.TAddress.DatabaseTableName.Trim('[', ']'));
                        AddOnClauses(joinOnClauses, "[_LOCATIONCOMPANYADDRESS_" + Data.TAddress.DatabaseTableName.Trim('[', ']') + "].[CurrentVersion]={true} AND [_LOCATIONCOMPANYADDRESS_" + Data.TAddress.DatabaseTableName.Trim('[', ']') + "].[ForeignTable]='" + Data.TCompany.DatabaseTableName + "' AND [_LOCATIONCOMPANYADDRESS_" + Data.TAddress.DatabaseTableName.Trim('[', ']') + "].[ForeignID]=[_LOCATIONCOMPANYADDRESS_" + Data.TJob.DatabaseTableName.Trim('[', ']') + "].[" + Data.TJob.TableColumns.LocationCompanyID + "]");
                    }
                }

                /*TJobEngineerField.Job.LocationAddress*/
                else if (IsFieldInClass(typeof(TJobEngineerField.Job.LocationAddress), criteriaItem.Field))
                {
                    // The location address is the one the job points at directly through
                    // LocationAddressID. Unlike the company address branches, there is therefore
                    // no ForeignTable test and no CurrentVersion filter here.
                    if (AddJoinItem(joinTables, "_LOCATIONADDRESS_", Data.TJob.DatabaseTableName.Trim('[', ']'), true))
                    {
                        AddOnClauses(joinOnClauses, "[_LOCATIONADDRESS_" + Data.TJob.DatabaseTableName.Trim('[', ']') + "].[" + Data.TJob.TableColumns.ID + "]=[" + Data.TEngineerPlanning.DatabaseTableName.Trim('[', ']') + "].[" + Data.TEngineerPlanning.TableColumns.ForeignID + "] AND [" + Data.TEngineerPlanning.DatabaseTableName.Trim('[', ']') + "].[" + Data.TEngineerPlanning.TableColumns.ForeignTable + "] = '" + Data.TJob.DatabaseTableName + "'");
                        AddJoinItem(joinTables, "_LOCATIONADDRESS_", Data.TAddress.DatabaseTableName.Trim('[', ']'));
                        AddOnClauses(joinOnClauses, "[_LOCATIONADDRESS_" + Data.TAddress.DatabaseTableName.Trim('[', ']') + "].[" + Data.TAddress.TableColumns.ID + "]=[_LOCATIONADDRESS_" + Data.TJob.DatabaseTableName.Trim('[', ']') + "].[" + Data.TJob.TableColumns.LocationAddressID + "]");
                    }
                }
            }
        }
    }
}
