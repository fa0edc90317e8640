/*
 * Builds a site history list by running four separate searches, for jobs, contract visits,
 * contracts and projects, and concatenating their results in that order. The caller's criteria use
 * virtual fields whose table segment is empty. For each type, MapSearchCriteria copies the
 * criteria tree into a new group, rewrites each field to that type's real table and column, drops
 * filters that do not apply and pads any emptied group with a STAR item. The mapped group goes to
 * that type's own search class, and every result is cast to ISiteHistoryItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.Interfaces;
using Garrora.Data;

namespace Garrora.Search
{
	public class TSiteHistorySearch : TSearch
	{
		/// <summary>
		/// Selects which rewrite rules _MapSearchCriteria applies; GetList runs one pass for each
		/// value.
		/// </summary>
		private enum eSearchCriteriaType
		{
			Job,
			ContractVisit,
			Contract,
			Project
		}
		/*==========  Public Methods  ==========*/
		public List<ISiteHistoryItem> GetList(TSearchCriteriaItem searchCriteriaItem)
		{
			// Wraps the lone criterion in an AND group; with one item the operator does not change
			// the result, it only gives the mapping a group to start from.
			TSearchCriteriaGroup group = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
			group.Items.Add(searchCriteriaItem);
			return GetList(group);
		}


		public List<ISiteHistoryItem> GetList(TSearchCriteriaGroup searchCriteriaGroup)
		{
			/*==========  Job  ==========*/

			TSearchCriteriaGroup mappedSearchCriteriaGroupJob = new TSearchCriteriaGroup();
			// The operator is copied here because the top-level mapping, with firstCall true, adds
			// items straight into this group instead of creating a subgroup.
			mappedSearchCriteriaGroupJob.LogicOperator = searchCriteriaGroup.LogicOperator;
			// An unmapped virtual field throws here, before any query runs: all four rewrite
			// switches share the same case labels and no classification branch throws, so the Job
			// pass meets any unknown field first.
			MapSearchCriteria(searchCriteriaGroup, mappedSearchCriteriaGroupJob, eSearchCriteriaType.Job, true);

			//create search object and run query
			TJobSearch jobSearch = new TJobSearch();
			// Cast throws InvalidCastException if TJobSearch returns an element that is not an
			// ISiteHistoryItem.
			List<ISiteHistoryItem> jobItems = jobSearch.GetList(mappedSearchCriteriaGroupJob).Cast<ISiteHistoryItem>().ToList();

			/*==========  ContractVisit  ==========*/

			TSearchCriteriaGroup mappedSearchCriteriaGroupContractVisit = new TSearchCriteriaGroup();
			mappedSearchCriteriaGroupContractVisit.LogicOperator = searchCriteriaGroup.LogicOperator;
			// Contract visits drop both classification kinds and Job Complete Date; everything
			// else is rewritten to contract visit columns.
			MapSearchCriteria(searchCriteriaGroup, mappedSearchCriteriaGroupContractVisit, eSearchCriteriaType.ContractVisit, true);

			//create search object and run query
			TContractVisitSearch contractVisitSearch = new TContractVisitSearch();
			List<ISiteHistoryItem> contractVisitItems = contractVisitSearch.GetList(mappedSearchCriteriaGroupContractVisit).Cast<ISiteHistoryItem>().ToList();

			/*==========  Contract  ==========*/

			TSearchCriteriaGroup mappedSearchCriteriaGroupContract = new TSearchCriteriaGroup();
			mappedSearchCriteriaGroupContract.LogicOperator = searchCriteriaGroup.LogicOperator;
			// The contract pass keeps contract classification filters but drops job ones, Job
			// Complete Date and Complete.
			MapSearchCriteria(searchCriteriaGroup, mappedSearchCriteriaGroupContract, eSearchCriteriaType.Contract, true);

			//create search object and run query
			TContractSearch contractSearch = new TContractSearch();
			List<ISiteHistoryItem> contractItems = contractSearch.GetList(mappedSearchCriteriaGroupContract).Cast<ISiteHistoryItem>().ToList();

			/*==========  Project  ==========*/

			TSearchCriteriaGroup mappedSearchCriteriaGroupProject = new TSearchCriteriaGroup();
			mappedSearchCriteriaGroupProject.LogicOperator = searchCriteriaGroup.LogicOperator;
			// The project pass drops both classification kinds plus Job Complete Date, Complete
			// and Equipment.
			MapSearchCriteria(searchCriteriaGroup, mappedSearchCriteriaGroupProject, eSearchCriteriaType.Project, true);

			//create search object and run query
			TProjectSearch projectSearch = new TProjectSearch();
			List<ISiteHistoryItem> projectItems = projectSearch.GetList(mappedSearchCriteriaGroupProject).Cast<ISiteHistoryItem>().ToList();



			/*==========  Merge all search results  ==========*/

			List<ISiteHistoryItem> resultList = new List<ISiteHistoryItem>();
			// Order is fixed, with all job items first and then contract visits, contracts and
			// projects; nothing is sorted or de-duplicated across types.
			resultList.AddRange(jobItems.Cast<ISiteHistoryItem>().ToList());
			resultList.AddRange(contractVisitItems.Cast<ISiteHistoryItem>().ToList());
			resultList.AddRange(contractItems.Cast<ISiteHistoryItem>().ToList());
			resultList.AddRange(projectItems.Cast<ISiteHistoryItem>().ToList());

			return resultList;
		}





		/*==========  Private Search Methods  ==========*/

		private void MapSearchCriteria(TSearchItem virtualCriteria, TSearchCriteriaGroup actualGroup, eSearchCriteriaType criteriaType, bool firstCall)
		{
			// Recursion into nested groups happens inside _MapSearchCriteria; this wrapper only
			// makes sure the top group handed to a search is never empty.
			_MapSearchCriteria(virtualCriteria, actualGroup, criteriaType, firstCall);

			//create dummy criteria so all records being returned and then user can select records that are required
			if (actualGroup.Items.Count == 0)
			{
				// Example: a top group holding only Complete, mapped for Contract, loses that item
				// and receives this STAR item with empty field and value.
				actualGroup.Items.Add(new TSearchCriteriaItem("", eSearchOperator.STAR, ""));
			}
		}

		/// <summary>
		/// Copies one virtual criteria node into actualGroup for the given type: items are
		/// rewritten or dropped, and groups recurse. firstCall is true only at the top, so the
		/// caller's group receives the top-level items directly and each deeper group becomes a new
		/// subgroup.
		/// </summary>
		private void _MapSearchCriteria(TSearchItem virtualCriteria, TSearchCriteriaGroup actualGroup, eSearchCriteriaType criteriaType, bool firstCall)
		{
			if (virtualCriteria is TSearchCriteriaItem)
			{
				TSearchCriteriaItem virtualCriteriaItem = (TSearchCriteriaItem)virtualCriteria;

				// MAGIC_ALL passes through for every type with an empty field and a null value,
				// bypassing all field mapping.
				if (virtualCriteriaItem.Operator == eSearchOperator.MAGIC_ALL)
				{
					TSearchCriteriaItem actualJobItemMagicAll = new TSearchCriteriaItem("", eSearchOperator.MAGIC_ALL, null);
					actualGroup.Items.Add(actualJobItemMagicAll);
				}
				else
				{

					//bool flag to ensure there are actual criteria being used in the query 
					bool skipCriteria = false;

					// Ordinary filters reach the new item with classification IDs of 0 and an
					// empty table, since only the classification branches overwrite these.
					string newField = null;
					int classificationID = 0;
					int classificationValueID = 0;
					string classificationTable = "";

					// Every type has the same shape: job classification check, contract
					// classification check, then a switch on the exact virtual field string. The
					// classification checks use Contains, so any label carrying those markers
					// matches, and a null Field would throw there.
					switch (criteriaType) { 
					case eSearchCriteriaType.Job:

						//classification filters are available on all job types so always add for jobs
						if (virtualCriteriaItem.Field.Contains("_JOB_CLASSIFICATIONLINK_ClassificationLink") || virtualCriteriaItem.Field.Contains("_JOB_CLASSIFICATION_Classification"))
						{
							// Job classification fields keep their field string unchanged and
							// carry their classification IDs and table onto the new item.
							newField = virtualCriteriaItem.Field;
							classificationID = virtualCriteriaItem.FreeClassificationID;
							classificationValueID = virtualCriteriaItem.ClassificationValueID;
							classificationTable = virtualCriteriaItem.ClassificationTable;
						}
						else if (virtualCriteriaItem.Field.Contains("_CONTRACT_CLASSIFICATIONLINK_ClassificationLink") || virtualCriteriaItem.Field.Contains("_CONTRACT_CLASSIFICATION_Classification"))
						{
							//not a valid filter for this search type - skip it
							skipCriteria = true;
						}
						else
						{
							// Example: Customer|(int)||CustomerID|CUSTOMER_SELECT_BUTTON becomes
							// Customer|(int)|Job|CompanyID|CUSTOMER_SELECT_BUTTON, filling the
							// empty table segment and renaming the column.
							switch (virtualCriteriaItem.Field)
							//now handle normal filters, excepting those that are redundant for non-contractVisit query i.e. nominal code
							{
								// For jobs, Site and Location Address <use existing> both map to
								// the same Grouping column of _LOCATIONADDRESS_Address.
								case "Site|(int)||SiteGrouping":
									newField = "Location Address <use existing>|(int)|_LOCATIONADDRESS_Address|Grouping|COMPANY_ADDRESS_SELECT_BUTTON";
									break;

								case "Job Complete Date|(datetime)||JobCompleteDate":
									newField = "Complete Date|(datetime)|Job|CompleteDate";
									break;
								
								case "Complete|(bool)||Complete|BOOLEAN_YESNO_DROPDOWN":
									newField = "Complete|(bool)|Job|Complete|BOOLEAN_YESNO_DROPDOWN";
									break;

								case "Location Address <use existing>|(int)||LocationAddressUseExisting|COMPANY_ADDRESS_SELECT_BUTTON":
									newField = "Location Address <use existing>|(int)|_LOCATIONADDRESS_Address|Grouping|COMPANY_ADDRESS_SELECT_BUTTON";
									break;

								case "Customer|(int)||CustomerID|CUSTOMER_SELECT_BUTTON":
									newField = "Customer|(int)|Job|CompanyID|CUSTOMER_SELECT_BUTTON";
									break;

								case "Equipment|(int)||EquipmentID|EQUIPMENT_SELECT_BUTTON":
									newField = "Equipment|(int)|_JOBEQUIPMENT_EquipmentLink|EquipmentID|EQUIPMENT_SELECT_BUTTON";
									break;

								case "Start Date|(datetime)||StartDate":
									newField = "Start Date|(datetime)|Job|StartDate";
									break;

								case "End Date|(datetime)||EndDate":
									newField = "End Date|(datetime)|Job|EndDate";
									break;
							}
						}
				
            
						break;
					case eSearchCriteriaType.ContractVisit:
						// Contract visits accept neither classification kind.
						if (virtualCriteriaItem.Field.Contains("_JOB_CLASSIFICATIONLINK_ClassificationLink") || virtualCriteriaItem.Field.Contains("_JOB_CLASSIFICATION_Classification"))
						{
							//not a valid filter for this search type - skip it
							skipCriteria = true;
						}
						else if (virtualCriteriaItem.Field.Contains("_CONTRACT_CLASSIFICATIONLINK_ClassificationLink") || virtualCriteriaItem.Field.Contains("_CONTRACT_CLASSIFICATION_Classification"))
						{
							//not a valid filter for this search type - skip it
							skipCriteria = true;
						}
						else
						{
							//now handle normal filters, excepting those that are redundant for non-contractVisit query i.e. nominal code
							switch (virtualCriteriaItem.Field)
							{
								case "Site|(int)||SiteGrouping":
									newField = "Grouping|(int)|_LOCATIONADDRESS_Address|Grouping";
									break;

							    //var doesn't apply to contract visits so always skip it
								case "Job Complete Date|(datetime)||JobCompleteDate":
									skipCriteria = true;
									break;

								case "Complete|(bool)||Complete|BOOLEAN_YESNO_DROPDOWN":
									// Complete and both dates come from ContractItem, while the
									// customer comes from the _CONTRACT_Contract alias.
									newField = "Complete|(bool)|ContractItem|Complete|BOOLEAN_YESNO_DROPDOWN";
									break;

								case "Location Address <use existing>|(int)||LocationAddressUseExisting|COMPANY_ADDRESS_SELECT_BUTTON":
									newField = "Grouping|(int)|_LOCATIONADDRESS_Address|Grouping";
									break;

								case "Customer|(int)||CustomerID|CUSTOMER_SELECT_BUTTON":
									newField = "Customer|(int)|_CONTRACT_Contract|CompanyID|CUSTOMER_SELECT_BUTTON";
									break;

								case "Equipment|(int)||EquipmentID|EQUIPMENT_SELECT_BUTTON":
									newField = "Equipment ID|(string)|_EQUIPMENT_EquipmentLink|EquipmentID";
									break;

								case "Start Date|(datetime)||StartDate":
									newField = "Start Date|(datetime)|ContractItem|StartDate";
									break;

								case "End Date|(datetime)||EndDate":
									newField = "End Date|(datetime)|ContractItem|EndDate";
									break;
							}
						}


						break;
					case eSearchCriteriaType.Contract:
						// Contracts reverse the job rule: job classification fields are dropped
						// and contract ones pass through with their classification values.
						if (virtualCriteriaItem.Field.Contains("_JOB_CLASSIFICATIONLINK_ClassificationLink") || virtualCriteriaItem.Field.Contains("_JOB_CLASSIFICATION_Classification"))
						{
							//not a valid filter for this search type - skip it
							skipCriteria = true;
						}
						else if (virtualCriteriaItem.Field.Contains("_CONTRACT_CLASSIFICATIONLINK_ClassificationLink") || virtualCriteriaItem.Field.Contains("_CONTRACT_CLASSIFICATION_Classification"))
						{
							newField = virtualCriteriaItem.Field;
							classificationID = virtualCriteriaItem.FreeClassificationID;
							classificationValueID = virtualCriteriaItem.ClassificationValueID;
							classificationTable = virtualCriteriaItem.ClassificationTable;
						}
						else
						{
							//now handle normal filters, excepting those that are redundant for non-contract query i.e. nominal code
							switch (virtualCriteriaItem.Field)
							{
								// Both site filters map to AddressGrouping on
								// _SITE_ContractAddressLink for contracts.
								case "Site|(int)||SiteGrouping":
									newField = "Site|(int)|_SITE_ContractAddressLink|AddressGrouping|COMPANY_ADDRESS_SELECT_BUTTON";
									break;

								case "Job Complete Date|(datetime)||JobCompleteDate":
									skipCriteria = true;
									break;

								// Dropping Complete means the contract search runs without that
								// condition.
								case "Complete|(bool)||Complete|BOOLEAN_YESNO_DROPDOWN":
									skipCriteria = true;
									break;

								case "Location Address <use existing>|(int)||LocationAddressUseExisting|COMPANY_ADDRESS_SELECT_BUTTON":
									newField = "Site|(int)|_SITE_ContractAddressLink|AddressGrouping|COMPANY_ADDRESS_SELECT_BUTTON";
									break;

								case "Customer|(int)||CustomerID|CUSTOMER_SELECT_BUTTON":
									newField = "Customer|(int)|Contract|CompanyID|CUSTOMER_SELECT_BUTTON";
									break;

								case "Equipment|(int)||EquipmentID|EQUIPMENT_SELECT_BUTTON":
									newField = "Equipment|(int)|_EQUIPMENT_EquipmentLink|EquipmentID|EQUIPMENT_SELECT_BUTTON";
									break;

								case "Start Date|(datetime)||StartDate":
									newField = "Start Date|(datetime)|Contract|StartDate";
									break;

								case "End Date|(datetime)||EndDate":
									newField = "End Date|(datetime)|Contract|EndDate";
									break;
							}
						}
				
            
						break;
					case eSearchCriteriaType.Project:
						// Projects take neither classification kind.
						if (virtualCriteriaItem.Field.Contains("_JOB_CLASSIFICATIONLINK_ClassificationLink") || virtualCriteriaItem.Field.Contains("_JOB_CLASSIFICATION_Classification"))
						{
							//not a valid filter for this search type - skip it
							skipCriteria = true;
						}
						else if (virtualCriteriaItem.Field.Contains("_CONTRACT_CLASSIFICATIONLINK_ClassificationLink") || virtualCriteriaItem.Field.Contains("_CONTRACT_CLASSIFICATION_Classification"))
						{
							//not a valid filter for this search type - skip it
							skipCriteria = true;
						}
						else
						{
							//now handle normal filters, excepting those that are redundant for non-contractVisit query i.e. nominal code
							switch (virtualCriteriaItem.Field)
							{
								case "Site|(int)||SiteGrouping":
									newField = "Location Address <use existing>|(int)|_ADDRESS_Address|Grouping|COMPANY_ADDRESS_SELECT_BUTTON";
									break;

								case "Job Complete Date|(datetime)||JobCompleteDate":
									skipCriteria = true;
									break;

								case "Complete|(bool)||Complete|BOOLEAN_YESNO_DROPDOWN":
									skipCriteria = true;
									break;

								case "Location Address <use existing>|(int)||LocationAddressUseExisting|COMPANY_ADDRESS_SELECT_BUTTON":
									newField = "Location Address <use existing>|(int)|_ADDRESS_Address|Grouping|COMPANY_ADDRESS_SELECT_BUTTON";
									break;

								case "Customer|(int)||CustomerID|CUSTOMER_SELECT_BUTTON":
									// Only the field string differs per type; operator and values
									// are copied the same way for every type below.
									newField = "Customer <use existing>|(int)|Project|CompanyID|CUSTOMER_SELECT_BUTTON";
									break;

								// Equipment is dropped for projects only; the other three passes
								// map it.
								case "Equipment|(int)||EquipmentID|EQUIPMENT_SELECT_BUTTON":
									skipCriteria = true;
									break;

								case "Start Date|(datetime)||StartDate":
									newField = "Start Date|(datetime)|Project|StartDate";
									break;

								case "End Date|(datetime)||EndDate":
									newField = "End Date|(datetime)|Project|EndDate";
									break;
							}
						}


						break;
						
					}


					// A dropped criterion adds nothing. A kept one needs a target field, so a
					// virtual field matching no case, with newField still null, raises
					// GarroraDeveloperException naming the field text.
					if (skipCriteria == false)
					{
						if (newField == null)
						{
							throw new Core.Exceptions.GarroraDeveloperException("Unmapped virtual search field in SiteHistorySearch class " + virtualCriteriaItem.Field);
						}

						// Operator, Value and Value2 carry over unchanged; only the field string
						// and the classification values vary by type.
						TSearchCriteriaItem actualCriteriaItem = new TSearchCriteriaItem(newField, virtualCriteriaItem.Operator, virtualCriteriaItem.Value);
						//assign optional attributes
						actualCriteriaItem.Value2 = virtualCriteriaItem.Value2;
						actualCriteriaItem.FreeClassificationID = classificationID;
						actualCriteriaItem.ClassificationValueID = classificationValueID;
						actualCriteriaItem.ClassificationTable = classificationTable;

						actualGroup.Items.Add(actualCriteriaItem);
					}
				}
			}
			else if (virtualCriteria is TSearchCriteriaGroup)
			{

				// The top level fills the caller's group directly; below it each virtual group
				// gets its own subgroup, so both the nesting and each group's operator are kept.
				TSearchCriteriaGroup groupToUse = actualGroup;

				if (!firstCall)
				{
					TSearchCriteriaGroup newActualGroup = new TSearchCriteriaGroup();
					newActualGroup.LogicOperator = ((TSearchCriteriaGroup)virtualCriteria).LogicOperator;
					//add new group to the new actual search criteria
					actualGroup.Items.Add(newActualGroup);
					groupToUse = newActualGroup;
				}

				foreach (TSearchItem item in ((TSearchCriteriaGroup)virtualCriteria).Items)
				{
					// Children always get firstCall false, so every nested group becomes a
					// subgroup.
					_MapSearchCriteria(item, groupToUse, criteriaType, false);
				}

				//create dummy criteria so all records being returned and then user can select records that are required
				if (groupToUse.Items.Count == 0)
				{
					// Example: a nested group holding only Equipment, mapped for Project, loses
					// its item and receives a STAR item instead of being left empty.
					groupToUse.Items.Add(new TSearchCriteriaItem("", eSearchOperator.STAR, ""));
				}				
			}
		}

		protected override List<string> TablesShowingArchivedData()
		{
			return new List<string>() { "Address", "Contact" };
		}
		protected override string GetPrimaryTableName()
		{
			// GetList in this class never calls the base _GetList; it runs TJobSearch and the
			// other type searches instead.
			return "";
		}
		protected override Type GetTBaseType_For_GetList()
		{
			return typeof(ISiteHistoryItem);
		}
		protected override Type GetVBaseType_For_GetList()
		{
			return null;  // ISiteHistoryItem have no Views
		}
		/// <summary>
		/// Adds no joins; all querying goes through the four type searches on the mapped criteria.
		/// </summary>
		protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
		{

		}
	}
}
