/*
 * Builds job searches: the GetList overloads pass criteria to the inherited _GetList and cast each
 * result to TJob, while the overrides give the base search its primary table, result type and the
 * extra tables each criterion needs. GetJoins walks the criteria tree and appends join tables and
 * their ON conditions to two lists that are shared across the whole walk. Each branch gives its
 * join a prefix, and the ON clauses name the table as that prefix plus the table name, such as
 * [_STAFF_Contact], so one table can be joined several times under different names.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Search
{
	public class TJobSearch : TSearch
	{
		/// <summary>
		/// Wraps a single criterion in a one-item AND group and hands it to the group overload, so
		/// both entry points run through _GetList.
		/// </summary>
		public List<TJob> GetList(TSearchCriteriaItem searchCriteriaItem)
		{
			TSearchCriteriaGroup GroupCriteria = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
			GroupCriteria.Items.Add(searchCriteriaItem);
			return GetList(GroupCriteria);
		}

		public List<TJob> GetList(TSearchCriteriaGroup searchCriteriaGroup)
		{
			List<TBase> SearchResults = _GetList(searchCriteriaGroup);
			List<TJob> Results = new List<TJob>();
			// The cast throws InvalidCastException if _GetList returns an item that is not a TJob;
			// an empty result gives an empty list.
			foreach (TSuperBase item in SearchResults)
				Results.Add((TJob)item);

			return Results;
		}

		/// <summary>
		/// Job searches list Classification here as well as Address and Contact, which the quote
		/// search does not.
		/// </summary>
		protected override List<string> TablesShowingArchivedData()
		{
			return new List<string> { //items which show archived data so need the opposite
				"Address",
				"Contact",
				"Classification"
			};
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
		/// Recursing into groups lets criteria nested at any depth add their joins, and an item
		/// that is neither a group nor a criteria item adds nothing. Both lists are filled in
		/// place, so joins and clauses are appended in the order the criteria are met.
		/// </summary>
		protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
		{
			if (item is TSearchCriteriaGroup)
			{
				foreach (TSearchItem subItem in ((TSearchCriteriaGroup)item).Items)
					GetJoins(subItem, joinTables, joinOnClauses);
			}
			else if (item is TSearchCriteriaItem)
			{
				TSearchCriteriaItem criteria = (TSearchCriteriaItem)item;
				// The four classification checks match substrings of the field text and come
				// before every IsFieldInClass test, so a field naming one of these aliases is
				// handled here whatever class it belongs to.
				// "_CLASSIFICATIONLINK_ClassificationLink" does not contain
				// "_CLASSIFICATION_Classification", so the link form and the plain form never
				// match the same field.
				if (criteria.Field.Contains("_JOB_") && criteria.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink"))
				{
					// The ON clauses depend on AddJoinItem returning true; when it returns false
					// this branch adds nothing further.
					if (AddJoinItem(joinTables, "_JOB_CLASSIFICATIONLINK_", "ClassificationLink", true))
						AddOnClauses(joinOnClauses, new string[] { "[_JOB_CLASSIFICATIONLINK_ClassificationLink].[ForeignTable]='JobSheet'",
						                                       "[_JOB_CLASSIFICATIONLINK_ClassificationLink].[ForeignID]=[Job].[ID]" });
				}
				else if (criteria.Field.Contains("_JOB_") && criteria.Field.Contains("_CLASSIFICATION_Classification"))
				{
					// The classification sits one hop beyond the link: the link rows are joined
					// first, then Classification on their ClassificationID. The
					// _JOB_CLASSIFICATION_ prefix keeps these aliases apart from the link-only
					// join above.
					if (AddJoinItem(joinTables, "_JOB_CLASSIFICATION_", "ClassificationLink", true))
					{
						AddOnClauses(joinOnClauses, new string[] { "[_JOB_CLASSIFICATION_ClassificationLink].[ForeignTable]='JobSheet'",
						                                       "[_JOB_CLASSIFICATION_ClassificationLink].[ForeignID]=[Job].[ID]" });

						AddJoinItem(joinTables, "_JOB_CLASSIFICATION_", "Classification");
						AddOnClauses(joinOnClauses, new string[] { "[_JOB_CLASSIFICATION_Classification].[ID]=[_JOB_CLASSIFICATION_ClassificationLink].[ClassificationID]" });
					}
				}
				else if (criteria.Field.Contains("_COMPANY_") && criteria.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink"))
				{
					// Starts from the job's customer: Company is joined on Job.CompanyID, then
					// ClassificationLink rows whose ForeignTable is 'Company' and whose ForeignID
					// is that company. The prefix keeps this apart from the plain _COMPANY_ join
					// further down.
					if (AddJoinItem(joinTables, "_COMPANY_CLASSIFICATIONLINK_", "Company", true))
					{
						AddOnClauses(joinOnClauses, new string[] { "[_COMPANY_CLASSIFICATIONLINK_Company].[ID]=[Job].[CompanyID]" });

						AddJoinItem(joinTables, "_COMPANY_CLASSIFICATIONLINK_", "ClassificationLink");
						AddOnClauses(joinOnClauses, new string[] { "[_COMPANY_CLASSIFICATIONLINK_ClassificationLink].[ForeignTable]='Company'",
						                                           "[_COMPANY_CLASSIFICATIONLINK_ClassificationLink].[ForeignID]=[_COMPANY_CLASSIFICATIONLINK_Company].[ID]" });
					}
				}
				else if (criteria.Field.Contains("_COMPANY_") && criteria.Field.Contains("_CLASSIFICATION_Classification"))
				{
					// Follows the same path as the branch above and adds a third hop, so
					// Job.CompanyID leads to the Company row, then to link rows by ForeignID, then
					// to Classification by ClassificationID.
					if (AddJoinItem(joinTables, "_COMPANY_CLASSIFICATION_", "Company", true))
					{
						AddOnClauses(joinOnClauses, new string[] { "[_COMPANY_CLASSIFICATION_Company].[ID]=[Job].[CompanyID]" });

						AddJoinItem(joinTables, "_COMPANY_CLASSIFICATION_", "ClassificationLink");
						AddOnClauses(joinOnClauses, new string[] { "[_COMPANY_CLASSIFICATION_ClassificationLink].[ForeignTable]='Company'",
						                                           "[_COMPANY_CLASSIFICATION_ClassificationLink].[ForeignID]=[_COMPANY_CLASSIFICATION_Company].[ID]" });

						AddJoinItem(joinTables, "_COMPANY_CLASSIFICATION_", "Classification");
						AddOnClauses(joinOnClauses, new string[] { "[_COMPANY_CLASSIFICATION_Classification].[ID]=[_COMPANY_CLASSIFICATION_ClassificationLink].[ClassificationID]" });
					}
				}
				else if (IsFieldInClass(typeof(TJobField.Invoice), criteria.Field))
				{
					// This call uses a longer AddJoinItem overload with two extra arguments, and
					// only its result gates the steps inside. The invoice is reached through
					// VInvoiceLinker rows that point at the job, then Invoice on InvoiceID.
					if(AddJoinItem(joinTables, "_INVOICE_", "VInvoiceLinker", "VInvoiceLinker", true, true)) {
						AddOnClauses(joinOnClauses, new string[] { "[_INVOICE_VinvoiceLinker].[ForeignTable] = '[Job]' AND [_INVOICE_VinvoiceLinker].[ForeignID]=[Job].[ID]" });
						AddJoinItem(joinTables, "_INVOICE_", "Invoice");

						AddOnClauses(joinOnClauses, new string[] { "[_INVOICE_Invoice].[ID]=[_INVOICE_VInvoiceLinker].[InvoiceID]" });
					}
				}
				else if (IsFieldInClass(typeof(TJobField.Staff), criteria.Field))
				{
					// Staff are reached in three hops: EngineerPlanning rows for the job, the
					// ContactLink each names by ContactLinkID, then the Contact by ContactID. Only
					// the first AddJoinItem result is checked; the two later joins are added
					// whenever it is true.
					if (AddJoinItem(joinTables, "_STAFF_", "EngineerPlanning", true))
					{
						AddOnClauses(joinOnClauses, new string[] { "[_STAFF_EngineerPlanning].[JobID]=[Job].[ID]" });

						AddJoinItem(joinTables, "_STAFF_", "ContactLink");
						AddOnClauses(joinOnClauses, new string[] { "[_STAFF_ContactLink].[ID]=[_STAFF_EngineerPlanning].[ContactLinkID]" });

						AddJoinItem(joinTables, "_STAFF_", "Contact");
						AddOnClauses(joinOnClauses, new string[] { "[_STAFF_Contact].[ID]=[_STAFF_ContactLink].[ContactID]" });
					}
				}
				else if(IsFieldInClass(typeof(TJobField.Items), criteria.Field))
				{
					if(AddJoinItem(joinTables, "_JOBITEM_", "JobItem", true))
					{
						AddOnClauses(joinOnClauses, new string[] { "[_JOBITEM_JobItem].[JobID]=[Job].[ID]" });
					}
				}
				else if(IsFieldInClass(typeof(TJobField.ServiceLevelAgreement), criteria.Field))
				{
					// Besides matching ForeignID to the job, the second clause keeps only
					// instances with IsActive=1.
					if(AddJoinItem(joinTables, "_SERVICELEVELAGREEMENT_", "ServiceLevelAgreementInstance", true))
					{
						AddOnClauses(joinOnClauses, new string[] { "[_SERVICELEVELAGREEMENT_ServiceLevelAgreementInstance].[ForeignID]=[Job].[ID]",
							 "[_SERVICELEVELAGREEMENT_ServiceLevelAgreementInstance].[IsActive]=1" });
					}
				}
				else if (IsFieldInClass(typeof(TJobField.Company), criteria.Field))
				{
					// The _COMPANY_ prefix differs from both company-classification prefixes, so
					// one search can hold several Company joins at once.
					if (AddJoinItem(joinTables, "_COMPANY_", "Company", true))
						AddOnClauses(joinOnClauses, new string[] { "[_COMPANY_Company].[ID]=[Job].[CompanyID]" });
				}
				else if (IsFieldInClass(typeof(TJobField.LocationAddress), criteria.Field))
				{
					if (AddJoinItem(joinTables, "_LOCATIONADDRESS_", "Address", true))
						AddOnClauses(joinOnClauses, new string[] { "[_LOCATIONADDRESS_Address].[ID]=[Job].[LocationAddressID]" });
				}
				else if (IsFieldInClass(typeof(TJobField.JobEquipment), criteria.Field))
				{
					if (AddJoinItem(joinTables, "_JOBEQUIPMENT_", "EquipmentLink", true))
						AddOnClauses(joinOnClauses, new string[] { "[_JOBEQUIPMENT_EquipmentLink].[ForeignID]=[Job].[ID] AND [_JOBEQUIPMENT_EquipmentLink].[ForeignTable]='[Job]'" });
				}
				else if (IsFieldInClass(typeof(TJobField.JobEngineer), criteria.Field))
				{
					// EngineerPlanning is joined here under _ENGINEERPLANNING_ on ForeignID and
					// ForeignTable, while the staff branch joins the same table under _STAFF_ on
					// JobID.
					if (AddJoinItem(joinTables, "_ENGINEERPLANNING_", "EngineerPlanning", true))
						AddOnClauses(joinOnClauses, new string[] { "[_ENGINEERPLANNING_EngineerPlanning].[ForeignID]=[Job].[ID] AND [_ENGINEERPLANNING_EngineerPlanning].[ForeignTable]='[Job]'" });
				}
				else if (IsFieldInClass(typeof(TJobField.Notes), criteria.Field))
				{
					if (AddJoinItem(joinTables, "_NOTE_", "Note", true))
						AddOnClauses(joinOnClauses, new string[] { "[_NOTE_Note].[ForeignID]=[Job].[ID]",
                            "[_NOTE_Note].[ForeignTable]='[Job]'" });
				}
				else if (IsFieldInClass(typeof(TJobField.StatusClassification), criteria.Field))
				{
					if (AddJoinItem(joinTables, "_STATUS_", "Classification", true))
						AddOnClauses(joinOnClauses, new string[] { "[_STATUS_Classification].[ID]=[Job].[StatusClassificationID]" });
				}
				else if (IsFieldInClass(typeof(TJobField.Equipment), criteria.Field))
				{
					// Equipment is reached through EquipmentLink rows for the job and then
					// Equipment on EquipmentID; the JobEquipment branch joins only the link, under
					// a different prefix.
					if (AddJoinItem(joinTables, "_EQUIPMENT_", "EquipmentLink", true))
					{
						AddOnClauses(joinOnClauses, new string[] { "[_EQUIPMENT_EquipmentLink].[ForeignID]=[Job].[ID] AND [_EQUIPMENT_EquipmentLink].[ForeignTable]='[Job]'" });
						AddJoinItem(joinTables, "_EQUIPMENT_", "Equipment");
						AddOnClauses(joinOnClauses, new string[] { "[_EQUIPMENT_Equipment].[ID]=[_EQUIPMENT_EquipmentLink].[EquipmentID]" });
					}
				}
			}
		}
	}
}
