/*
 * Searches jobs. GetList wraps its criteria in an AND group, runs the base _GetList and casts each
 * result to TJob. GetJoins walks the criteria tree and, for each leaf criterion, picks one join
 * chain from its Field string. The chain adds the joined tables under alias prefixes such as
 * _JOB_CLASSIFICATION_ or _STAFF_, together with the ON clauses that tie them back to Job. Only
 * the first matching branch runs for a criterion, and the first AddJoinItem call in each branch
 * decides whether the rest of that chain is added. Address, Contact and Classification are listed
 * as tables showing archived data.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;

namespace Garrora.Search
{
    public class TJobTemplateSearch : TSearch
    {
        /// <summary>
        /// A lone criterion is wrapped in a new AND group of one item and passed to the group
        /// overload. With a single item, the AND operator changes nothing.
        /// </summary>
        public new List<TJob> GetList(TSearchCriteriaItem searchCriteriaItem)
        {
            TSearchCriteriaGroup searchCriteriaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            searchCriteriaGroup.Items.Add(searchCriteriaItem);

            return GetList(searchCriteriaGroup);
        }

        /// <summary>
        /// Because this method hides the base GetList with new, a call made through a TSearch
        /// reference reaches the base method instead. Each _GetList result is cast explicitly, so
        /// an item that is not a TJob throws InvalidCastException. Results keep the order _GetList
        /// gave them.
        /// </summary>
        public new List<TJob> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            var result = _GetList(searchCriteriaGroup);

            List<TJob> returnList = new List<TJob>();

            foreach (var item in result)
            {
                returnList.Add((TJob)item);
            }

            return returnList;
        }

        /// <summary>
        /// A fresh list is built on each call, so a caller that changes it does not affect later
        /// calls.
        /// </summary>
        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>() { "Address", "Contact", "Classification" };
        }

        protected override string GetPrimaryTableName()
        {
            return TJob.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TJob);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        /// <summary>
        /// Groups recurse into their children, so criteria at any depth are reached. For a leaf,
        /// the tests run top to bottom and the first true one wins. The four classification tests
        /// look for substrings in Field, while the rest ask IsFieldInClass about a nested TJobField
        /// class. A Field that matches none of them adds no join.
        /// </summary>
        protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            if (item is TSearchCriteriaGroup)
            {
                TSearchCriteriaGroup tempItem = (TSearchCriteriaGroup)item;

                foreach (TSearchItem childItem in tempItem.Items)
                {
                    GetJoins(childItem, joinTables, joinOnClauses);
                }
            }
            else if (item is TSearchCriteriaItem)
            {
                TSearchCriteriaItem tempItem = (TSearchCriteriaItem)item;

                #region child Classification search
                // The job's own classification links: ClassificationLink rows are joined where
                // ForeignTable is 'JobSheet' and ForeignID equals the job's ID.
                if (tempItem.Field.Contains("_JOB_") && tempItem.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink"))
                {
                    // The ON clauses and any further joins in this block are added only when this
                    // first AddJoinItem call returns true. The later AddJoinItem calls inside a
                    // block are not checked.
                    if (AddJoinItem(joinTables, "_JOB_CLASSIFICATIONLINK_", "ClassificationLink", true))
                    {
                        AddOnClauses(joinOnClauses,
                            "[_JOB_CLASSIFICATIONLINK_ClassificationLink].[ForeignTable]='JobSheet'",
                            "[_JOB_CLASSIFICATIONLINK_ClassificationLink].[ForeignID]=[Job].[ID]"
                            );
                    }
                }
                else if (tempItem.Field.Contains("_JOB_") && tempItem.Field.Contains("_CLASSIFICATION_Classification"))
                {
                    // Classification is reached through the link table. The link is joined first,
                    // with the same 'JobSheet' and job ID test, and then Classification is joined
                    // on the link's ClassificationID. The link is added first because
                    // Classification's ON clause names the link alias.
                    if (AddJoinItem(joinTables, "_JOB_CLASSIFICATION_", "ClassificationLink", true))
                    {
                        AddOnClauses(joinOnClauses,
                        "[_JOB_CLASSIFICATION_ClassificationLink].[ForeignTable]='JobSheet'",
                        "[_JOB_CLASSIFICATION_ClassificationLink].[ForeignID]=[Job].[ID]"
                      );

                        AddJoinItem(joinTables, "_JOB_CLASSIFICATION_", "Classification");

                        AddOnClauses(joinOnClauses,
                        "[_JOB_CLASSIFICATION_Classification].[ID]=[_JOB_CLASSIFICATION_ClassificationLink].[ClassificationID]"
                      );
                    }
                }

                else if (tempItem.Field.Contains("_COMPANY_") && tempItem.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink"))
                {
                    // Company classification links go one step further out. Company is joined as
                    // _COMPANY_CLASSIFICATIONLINK_Company on Job.CompanyID, and then the link rows
                    // whose ForeignTable is 'Company' and whose ForeignID is that company's ID.
                    if (AddJoinItem(joinTables, "_COMPANY_CLASSIFICATIONLINK_", "Company", true))
                    {
                        AddOnClauses(joinOnClauses,
                            "[_COMPANY_CLASSIFICATIONLINK_Company].[ID]=[Job].[CompanyID]"
                            );

                        AddJoinItem(joinTables, "_COMPANY_CLASSIFICATIONLINK_", "ClassificationLink");

                        AddOnClauses(joinOnClauses,
                            "[_COMPANY_CLASSIFICATIONLINK_ClassificationLink].[ForeignTable]='Company'",
                            "[_COMPANY_CLASSIFICATIONLINK_ClassificationLink].[ForeignID]=[_COMPANY_CLASSIFICATIONLINK_Company].[ID]"
                            );
                    }
                }
                else if (tempItem.Field.Contains("_COMPANY_") && tempItem.Field.Contains("_CLASSIFICATION_Classification"))
                {
                    // Trace for a Field containing '_COMPANY_' and
                    // '_CLASSIFICATION_Classification': Company joins on Job.CompanyID,
                    // ClassificationLink joins on ForeignTable 'Company' and that company's ID,
                    // and Classification joins on the link's ClassificationID. All three aliases
                    // carry the _COMPANY_CLASSIFICATION_ prefix. They are separate from the plain
                    // _COMPANY_ alias further down, so Company can appear more than once in one
                    // query.
                    if (AddJoinItem(joinTables, "_COMPANY_CLASSIFICATION_", "Company", true))
                    {
                        AddOnClauses(joinOnClauses,
                            "[_COMPANY_CLASSIFICATION_Company].[ID]=[Job].[CompanyID]"
                            );
                        AddJoinItem(joinTables, "_COMPANY_CLASSIFICATION_", "ClassificationLink");
                        AddOnClauses(joinOnClauses,
                        "[_COMPANY_CLASSIFICATION_ClassificationLink].[ForeignTable]='Company'",
                        "[_COMPANY_CLASSIFICATION_ClassificationLink].[ForeignID]=[_COMPANY_CLASSIFICATION_Company].[ID]"
                      );

                        AddJoinItem(joinTables, "_COMPANY_CLASSIFICATION_", "Classification");

                        AddOnClauses(joinOnClauses,
                        "[_COMPANY_CLASSIFICATION_Classification].[ID]=[_COMPANY_CLASSIFICATION_ClassificationLink].[ClassificationID]"
                      );
                    }
                }
                #endregion
                else if (IsFieldInClass(typeof(TJobField.Invoice), tempItem.Field))
                {
                    // Invoices are reached through the VInvoiceLinker table, matched on
                    // ForeignTable and the job's ID, and then Invoice is joined on the linker's
                    // InvoiceID. This call passes two more arguments than the other AddJoinItem
                    // calls in this method.
                    if (AddJoinItem(joinTables, "_INVOICE_", "VInvoiceLinker", "VInvoiceLinker", true, true))
                    {
                        AddOnClauses(joinOnClauses,
                            "[_INVOICE_VinvoiceLinker].[ForeignTable] = '[Job]' AND [_INVOICE_VinvoiceLinker].[ForeignID]=[Job].[ID]"
                        );

                        AddJoinItem(joinTables, "_INVOICE_", "Invoice");

                        AddOnClauses(joinOnClauses,
                          "[_INVOICE_Invoice].[ID]=[_INVOICE_VInvoiceLinker].[InvoiceID]"
                        );
                    }
                }
                else if (IsFieldInClass(typeof(TJobField.Staff), tempItem.Field))
                {
                    // Staff is a three-step chain: planning rows on JobID, then their ContactLink,
                    // then the Contact. Each ON clause names the alias added just before it.
                    if (AddJoinItem(joinTables, "_STAFF_", "EngineerPlanning", true))
                    {
                        AddOnClauses(joinOnClauses, "[_STAFF_EngineerPlanning].[JobID]=[Job].[ID]");
                        AddJoinItem(joinTables, "_STAFF_", "ContactLink");
                        AddOnClauses(joinOnClauses, "[_STAFF_ContactLink].[ID]=[_STAFF_EngineerPlanning].[ContactLinkID]");
                        AddJoinItem(joinTables, "_STAFF_", "Contact");
                        AddOnClauses(joinOnClauses, "[_STAFF_Contact].[ID]=[_STAFF_ContactLink].[ContactID]");
                    }
                }

                else if (IsFieldInClass(typeof(TJobField.Items), tempItem.Field))
                {
                    // Job items are joined directly on their JobID, with no intermediate table.
                    if (AddJoinItem(joinTables, "_JOBITEM_", "JobItem", true))
                    {
                        AddOnClauses(joinOnClauses,
                            "[_JOBITEM_JobItem].[JobID]=[Job].[ID]"
                            );
                    }
                }
                else if (IsFieldInClass(typeof(TJobField.ServiceLevelAgreement), tempItem.Field))
                {
                    // Besides matching ForeignID to the job, this join keeps only instances whose
                    // IsActive is 1.
                    if (AddJoinItem(joinTables, "_SERVICELEVELAGREEMENT_", "ServiceLevelAgreementInstance", true))
                    {
                        AddOnClauses(joinOnClauses,
                            "[_SERVICELEVELAGREEMENT_ServiceLevelAgreementInstance].[ForeignID]=[Job].[ID]",
                            "[_SERVICELEVELAGREEMENT_ServiceLevelAgreementInstance].[IsActive]=1"
                            );
                    }
                }
                else if (IsFieldInClass(typeof(TJobField.Company), tempItem.Field))
                {
                    // The job's company is joined on Job.CompanyID under the plain _COMPANY_
                    // prefix.
                    if (AddJoinItem(joinTables, "_COMPANY_", "Company", true))
                    {
                        AddOnClauses(joinOnClauses,
                            "[_COMPANY_Company].[ID]=[Job].[CompanyID]"
                            );
                    }
                }
                else if (IsFieldInClass(typeof(TJobField.LocationAddress), tempItem.Field))
                {
                    // The location address is joined on Job.LocationAddressID.
                    if (AddJoinItem(joinTables, "_LOCATIONADDRESS_", "Address", true))
                    {
                        AddOnClauses(joinOnClauses,
                            "[_LOCATIONADDRESS_Address].[ID]=[Job].[LocationAddressID]"
                            );
                    }
                }
                else if (IsFieldInClass(typeof(TJobField.JobEquipment), tempItem.Field))
                {
                    // Only the EquipmentLink rows for the job are joined here. The Equipment
                    // branch below uses its own _EQUIPMENT_ aliases and also joins Equipment.
                    if (AddJoinItem(joinTables, "_JOBEQUIPMENT_", "EquipmentLink", true))
                    {
                        AddOnClauses(joinOnClauses,
                            "[_JOBEQUIPMENT_EquipmentLink].[ForeignID]=[Job].[ID] AND [_JOBEQUIPMENT_EquipmentLink].[ForeignTable]='[Job]'"
                            );
                    }
                }
                else if (IsFieldInClass(typeof(TJobField.JobEngineer), tempItem.Field))
                {
                    // Planning rows are matched here by ForeignID and ForeignTable under the
                    // _ENGINEERPLANNING_ prefix, which keeps them apart from the _STAFF_ chain
                    // that matches on JobID.
                    if (AddJoinItem(joinTables, "_ENGINEERPLANNING_", "EngineerPlanning", true))
                    {
                        AddOnClauses(joinOnClauses,
                            "[_ENGINEERPLANNING_EngineerPlanning].[ForeignID]=[Job].[ID] AND [_ENGINEERPLANNING_EngineerPlanning].[ForeignTable]='[Job]'"
                            );
                    }
                }
                else if (IsFieldInClass(typeof(TJobField.Notes), tempItem.Field))
                {
                    // Notes attached to the job are joined by ForeignID and ForeignTable.
                    if (AddJoinItem(joinTables, "_NOTE_", "Note", true))
                    {
                        AddOnClauses(joinOnClauses,
                            "[_NOTE_Note].[ForeignID]=[Job].[ID]",
                            "[_NOTE_Note].[ForeignTable]='[Job]'"
                            );
                    }
                }
                else if (IsFieldInClass(typeof(TJobField.StatusClassification), tempItem.Field))
                {
                    // The status is a Classification row joined on Job.StatusClassificationID. The
                    // _STATUS_ prefix keeps it apart from the classification-link joins above.
                    if (AddJoinItem(joinTables, "_STATUS_", "Classification", true))
                    {
                        AddOnClauses(joinOnClauses,
                            "[_STATUS_Classification].[ID]=[Job].[StatusClassificationID]"
                            );
                    }
                }
                else if (IsFieldInClass(typeof(TJobField.Equipment), tempItem.Field))
                {
                    if (AddJoinItem(joinTables, "_EQUIPMENT_", "EquipmentLink", true))
                    {
                        AddOnClauses(joinOnClauses,
                            "[_EQUIPMENT_EquipmentLink].[ForeignID]=[Job].[ID]" + " AND [_EQUIPMENT_EquipmentLink].[ForeignTable]='[Job]'"
                            );

                        // Equipment is joined on the EquipmentID of the link alias added just
                        // before it.
                        AddJoinItem(joinTables, "_EQUIPMENT_", "Equipment");
                        AddOnClauses(joinOnClauses,
                            "[_EQUIPMENT_Equipment].[ID]=[_EQUIPMENT_EquipmentLink].[EquipmentID]"
                            );
                    }
                }
            }
        }
    }
}
