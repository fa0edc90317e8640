/*
 * Declares the filterable UserPriv columns and a TSearch subclass whose primary table and list
 * type come from TUserPriv. Every field names UserPriv as its table, and GetJoins adds no join, so
 * all filters run on that one table; IsRevoke is the only (bool) field.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;
namespace Garrora.Search {

	public class TUserPrivField : TSearchableFieldClass {
		public const string userPrivTable = "UserPriv";

		/// <summary>
		/// These three fields carry plain GarroraCanFilter and use the column name as their first
		/// segment.
		/// </summary>
		[GarroraCanFilter]
		public const string PrivName = "PrivName|(string)|UserPriv|PrivName";
		[GarroraCanFilter]
		public const string UserID = "UserID|(int)|UserPriv|UserID";
		[GarroraCanFilter]
		public const string IsRevoke = "IsRevoke|(bool)|UserPriv|IsRevoke";


		/// <summary>
		/// These two are marked GarroraCanFilter(false, true), unlike the user-facing fields
		/// above.
		/// </summary>
		[GarroraCanFilter(false, true)]
		public const string _SKYNET_DatabaseGUID = "_SKYNET_DatabaseGUID|(int)|UserPriv|_SKYNET_DatabaseGUID";
		[GarroraCanFilter(false, true)]
		public const string _SKYNET_ClientID = "_SKYNET_ClientID|(int)|UserPriv|_SKYNET_ClientID";
	}

	public class TUserPrivSearch : TSearch {

		#region Protected

		protected override List<string> TablesShowingArchivedData() {
			return new List<string>() { };
		}

		protected override string GetPrimaryTableName() { return TUserPriv.DatabaseTableName; }
		protected override Type GetTBaseType_For_GetList() { return typeof(TUserPriv); }
		protected override Type GetVBaseType_For_GetList() { return null; }

		/// <summary>
		/// Recurses depth-first through nested groups; leaf items leave joinTables and
		/// joinOnClauses unchanged.
		/// </summary>
		protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses) {
			if (item is TSearchCriteriaGroup) {
				var group = ((TSearchCriteriaGroup)item);
				foreach (TSearchItem itemInGroup in group.Items) { GetJoins(itemInGroup, joinTables, joinOnClauses); }
			}
			else if (item is TSearchCriteriaItem) {
				var criteriaItem = (TSearchCriteriaItem)item;
			}
		}


		#endregion
	}
}
