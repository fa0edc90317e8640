/*
 * Searches contract-address links and always joins the Contract table, whatever the criteria hold.
 * GetForcedJoins adds that join, while GetJoins is empty, so criteria never cause further joins.
 * The two GetList overloads wrap a single criterion in an AND group and cast each base-query
 * result to TContractAddressLink.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.Data;

namespace Garrora.Search
{
    public class TContractAddressLinkField : TSearchableFieldClass
	{
		public const string contractAddressLinkTable = "ContractAddressLink";
		/// <summary>
		/// Prefix-plus-name form matching the alias that GetForcedJoins gives the Contract table.
		/// </summary>
		public const string contractTable = "_CONTRACT_" + "Contract";

		[GarroraCanFilter(false, true)]
		public const string ContractID = "Contract ID" + "|(int)|" + "ContractAddressLink" + "|" + "ContractID";

		[GarroraCanFilter(false, true)]
		public const string AddressGrouping = "Address Grouping" + "|(int)|" + "ContractAddressLink" + "|" + "AddressGrouping";
	}

	public class TContractaddressLinksearch : TSearch
	{
		public List<TContractAddressLink> GetList(TSearchCriteriaItem searchCriteriaItem)
		{
			TSearchCriteriaGroup searchCriteriaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
			searchCriteriaGroup.Items.Add(searchCriteriaItem);

			return GetList(searchCriteriaGroup);
		}

		public List<TContractAddressLink> GetList(TSearchCriteriaGroup searchCriteriaGroup)
		{
			// Cast throws InvalidCastException on the first row that is not a
			// TContractAddressLink. No preload mode is set here.
			return _GetList(searchCriteriaGroup).Cast<TContractAddressLink>().ToList();
        }

        protected override List<string> TablesShowingArchivedData()
		{
			return new List<string>();
		}

		protected override string GetPrimaryTableName()
		{
			return TContractAddressLink.DatabaseTableName;
		}

		protected override Type GetTBaseType_For_GetList()
		{
			return typeof(TContractAddressLink);
		}

		protected override Type GetVBaseType_For_GetList()
		{
			return null;
		}

		protected override void GetForcedJoins(List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
		{
			// The ON clause, linking Contract.ID to the link's ContractID, is added only when
			// AddINNERJoinItem returns true. The Contract name is stripped of square brackets
			// before being wrapped in the alias.
			if (AddINNERJoinItem(joinTables, "_CONTRACT_", TContract.DatabaseTableName.Trim('[', ']'), TContract.DatabaseTableName.Trim('[', ']'), true))
			{
				AddOnClauses(joinOnClauses, "[_CONTRACT_" + TContract.DatabaseTableName.Trim('[', ']') + "].[" + "ID" + "]=[" + TContractAddressLink.DatabaseTableName.Trim('[', ']') + "].[" + "ContractID" + "]");
			}
		}


		protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
		{
		}
	}
}
