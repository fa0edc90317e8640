/*
 * Runs quote searches by the same pattern as the job search: GetList forwards criteria to the
 * inherited _GetList and casts the results to TQuote, the overrides name the Quote table and type,
 * and GetJoins walks the criteria tree adding joins and ON clauses for each field class it meets.
 * Aliases are a prefix plus a table name, so Address can be joined as both _ADDRESS_ and
 * _LOCATIONADDRESS_.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Search
{
	public class TQuoteSearch : TSearch
	{
		/// <summary>
		/// Wraps a single criterion in a one-item AND group, so both overloads go through _GetList.
		/// </summary>
		public List<TQuote> GetList(TSearchCriteriaItem searchCriteriaItem)
		{
			TSearchCriteriaGroup GroupCriteria = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
			GroupCriteria.Items.Add(searchCriteriaItem);
			return GetList(GroupCriteria);
		}

		public List<TQuote> GetList(TSearchCriteriaGroup searchCriteriaGroup)
		{
			List<TBase> SearchResults = _GetList(searchCriteriaGroup);
			List<TQuote> Results = new List<TQuote>();
			// Each result is cast to TQuote; an item of any other type from _GetList throws
			// InvalidCastException.
			foreach (TSuperBase item in SearchResults)
				Results.Add((TQuote)item);

			return Results;
		}

		protected override List<string> TablesShowingArchivedData()
		{
			return new List<string> { //items which show archived data so need the opposite
				"Address",
				"Contact"
			};
		}

		protected override string GetPrimaryTableName()
		{
			return TQuote.DatabaseTableName;
		}

		protected override Type GetTBaseType_For_GetList()
		{
			return typeof(TQuote);
		}

		protected override Type GetVBaseType_For_GetList()
		{
			return null;
		}

		/// <summary>
		/// Recursing through groups lets nested criteria add joins. The two lists are shared
		/// accumulators filled in place, and a branch adds ON clauses only when its first
		/// AddJoinItem returns true.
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
				// TQuoteField.ClassificationLinkValueText, with alias
				// _QUOTE_CLASSIFICATIONLINK_ClassificationLink, lands here and joins only link
				// rows whose ForeignTable is 'Quote'. TQuoteField.ClassificationID goes to the
				// next branch.
				if (criteria.Field.Contains("_QUOTE_") && criteria.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink"))
				{
					if (AddJoinItem(joinTables, "_QUOTE_CLASSIFICATIONLINK_", "ClassificationLink", true))
						AddOnClauses(joinOnClauses, new string[]{"[_QUOTE_CLASSIFICATIONLINK_ClassificationLink].[ForeignTable]='Quote'",
							"[_QUOTE_CLASSIFICATIONLINK_ClassificationLink].[ForeignID]=[Quote].[ID]" });
				}
				else if (criteria.Field.Contains("_QUOTE_") && criteria.Field.Contains("_CLASSIFICATION_Classification"))
				{
					// Joins the link rows first, then Classification on ClassificationID, both
					// under the _QUOTE_CLASSIFICATION_ prefix.
					if (AddJoinItem(joinTables, "_QUOTE_CLASSIFICATION_", "ClassificationLink", true))
					{
						AddOnClauses(joinOnClauses, new string[] { "[_QUOTE_CLASSIFICATION_ClassificationLink].[ForeignTable]='Quote'",
							"[_Quote_CLASSIFICATION_ClassificationLink].[ForeignID]=[Quote].[ID]" });

						AddJoinItem(joinTables, "_QUOTE_CLASSIFICATION_", "Classification");
						AddOnClauses(joinOnClauses, new string[] { "[_QUOTE_CLASSIFICATION_Classification].[ID]=[_QUOTE_CLASSIFICATION_ClassificationLink].[ClassificationID]" });
					}
				}
				else if (IsFieldInClass(typeof(TQuoteField.Address), criteria.Field))
				{
					// Site address fields join Address on QuoteAddressID, while the next branch
					// joins the same table on LocationAddressID under another prefix.
					if (AddJoinItem(joinTables, "_ADDRESS_", "Address", true))
						AddOnClauses(joinOnClauses, new string[] { "[_ADDRESS_Address].[ID]=[Quote].[QuoteAddressID]" });
				}
				else if (IsFieldInClass(typeof(TQuoteField.LocationAddress), criteria.Field))
				{
					if (AddJoinItem(joinTables, "_LOCATIONADDRESS_", "Address", true))
						AddOnClauses(joinOnClauses, new string[] { "[_LOCATIONADDRESS_Address].[ID]=[Quote].[LocationAddressID]" });
				}
				else if (IsFieldInClass(typeof(TQuoteField.Notes), criteria.Field))
				{
					if (AddJoinItem(joinTables, "_NOTE_", "Note", true))
						AddOnClauses(joinOnClauses, new string[] {"[_NOTE_Note].[ForeignID]=[Quote].[ID]",
                            "[_NOTE_Note].[ForeignTable]='[Quote]'" });
				}
				else if (IsFieldInClass(typeof(TQuoteField.Company), criteria.Field))
				{
					if (AddJoinItem(joinTables, "_COMPANY_", "Company", true))
						AddOnClauses(joinOnClauses, new string[] { "[_COMPANY_Company].[ID]=[Quote].[CompanyID]" });
				}
				else if (IsFieldInClass(typeof(TQuoteField.QuoteEquipment), criteria.Field))
				{
					// Joining only the link row is enough for
					// TQuoteField.QuoteEquipment.EquipmentID, because that column is on
					// EquipmentLink.
					if (AddJoinItem(joinTables, "_QUOTEEQUIPMENT_", "EquipmentLink", true))
						AddOnClauses(joinOnClauses, new string[] { "[_QUOTEEQUIPMENT_EquipmentLink].[ForeignID]=[Quote].[ID] AND [_QUOTEEQUIPMENT_EquipmentLink].[ForeignTable]='[Quote]'" });
				}
				else if (IsFieldInClass(typeof(TJobField.Equipment), criteria.Field))
				{
					if (AddJoinItem(joinTables, "_EQUIPMENT_", "EquipmentLink", true))
					{
						AddOnClauses(joinOnClauses, new string[] { "[_EQUIPMENT_EquipmentLink].[ForeignID]=[Quote].[ID] AND [_EQUIPMENT_EquipmentLink].[ForeignTable]='[Quote]'" });
						AddJoinItem(joinTables, "_EQUIPMENT_", "Equipment");
						AddOnClauses(joinOnClauses, new string[] { "[_EQUIPMENT_Equipment].[ID]=[_EQUIPMENT_EquipmentLink].[EquipmentID]" });
					}
				}
				else if (IsFieldInClass(typeof(TQuoteField.StatusClassification), criteria.Field))
				{
					// Joins Classification on Quote.StatusClassificationID under the _STATUS_
					// prefix, which the TQuoteField.StatusClassification fields name.
					if (AddJoinItem(joinTables, "_STATUS_", "Classification", true))
						AddOnClauses(joinOnClauses, new string[] { "[_STATUS_Classification].[ID]=[Quote].[StatusClassificationID]" });
				}
			}
		}
	}
}
