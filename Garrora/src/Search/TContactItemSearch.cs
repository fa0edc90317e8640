/*
 * Declares three filterable ContactItem columns as pipe-delimited field strings, and a search over
 * the ContactItem table that returns TContactItem rows through the base class. Its GetJoins walks
 * nested groups but adds nothing for a leaf criterion, so searches never join other tables.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Search
{
	public class TContactItemField : TSearchableFieldClass
	{
		public const string contactItemTable = "ContactItem";

		[GarroraCanFilter(false, true)]
		public const string ForeignTable = "Foreign Table" + "|(string)|" + "ContactItem" + "|" + "ForeignTable";

		[GarroraCanFilter(false, true)]
		public const string Value = "Value" + "|(string)|" + "ContactItem" + "|" + "Value";

		[GarroraCanFilter(false, true)]
		public const string ContactType = "Contact Type" + "|(string)|" + "ContactItem" + "|" + "ContactType";
	}

	public class TContactItemSearch : TSearch
	{
		protected override List<string> TablesShowingArchivedData()
		{
			return new List<string>();
		}

		protected override string GetPrimaryTableName()
		{
			return TContactItem.DatabaseTableName;
		}

		protected override Type GetTBaseType_For_GetList()
		{
			return typeof(TContactItem);
		}

		protected override Type GetVBaseType_For_GetList()
		{
			return null;
		}

		/// <summary>
		/// Recurses depth-first over groups only; leaf items fall through with no effect.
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
		}
	}
}
