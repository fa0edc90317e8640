/*
 * Searches tasks, lists TTask rows, and defines their filterable fields plus nested user fields.
 * Criteria on user fields join Task to Contact through ContactID, then Contact to User through the
 * user's ForeignTable and ForeignID, both under the _USER_ prefix. Address, contact and user
 * tables are named as showing archived data.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Search
{
	public class TTaskField : TSearchableFieldClass
	{
		public const string taskTable = "Task";
		/// <summary>
		/// Must match the alias produced in GetJoins: the prefix _USER_ plus the table User.
		/// </summary>
		public const string userTable = "_USER_User";
		[GarroraCanFilter(false, true)] public const string ID = "ID|(int)|Task|ID";
		/// <summary>
		/// Filters the Description_PlainText column, not Description.
		/// </summary>
		[GarroraCanFilter] public const string Description = "Description|(string)|Task|Description_PlainText";
		[GarroraCanFilter] public const string StartDate = "Start Date|(datetime)|Task|StartDate";
		[GarroraCanFilter] public const string DueDate = "Due Date|(datetime)|Task|DueDate";
		[GarroraCanFilter] public const string Complete = "Complete|(bool)|Task|Complete";
		[GarroraCanFilter] public const string Private = "Private|(bool)|Task|Private";
		[GarroraCanFilter(false, true)] public const string ContactID = "ContactID|(int)|Task|ContactID";
		[GarroraCanFilter(false, true)] public const string StatusClassificationID = "StatusClassificationID|(int)|Task|StatusClassificationID";
		[GarroraCanFilter(false, true)] public const string PriorityClassificationID = "PriorityClassificationID|(int)|Task|PriorityClassificationID";

		public class User
		{
			[GarroraCanFilter(false, true)] public const string ID = "ID|(int)|_USER_User|ID";
			[GarroraCanFilter(false, true)] public const string GroupID = "GroupID|(int)|_USER_User|GroupID";
		}
	}

	public class TTaskSearch : TSearch
	{
		public List<TTask> GetList(TSearchCriteriaItem searchCriteriaItem)
		{
			// A lone criterion is wrapped in an AND group and passed to the group overload.
			TSearchCriteriaGroup scg = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
			scg.Items.Add(searchCriteriaItem);
			return GetList(scg);
		}

		public List<TTask> GetList(TSearchCriteriaGroup searchCriteriaGroup)
		{
			// PreloadMode is left as it stands on this instance.
			List<TBase> list = _GetList(searchCriteriaGroup);
			List<TTask> retList = new List<TTask>();
			foreach (TSuperBase item in list) {
				// Each row is cast to TTask, so a row of another type throws InvalidCastException.
				retList.Add((TTask)item);
			}
			return retList;
		}

		protected override List<string> TablesShowingArchivedData()
		{
			return new List<string> { TAddress.DatabaseTableName, TContact.DatabaseTableName, TUser.DatabaseTableName };
		}

		protected override string GetPrimaryTableName()
		{
			return TTask.DatabaseTableName;
		}

		protected override Type GetTBaseType_For_GetList()
		{
			return typeof(TTask);
		}

		protected override Type GetVBaseType_For_GetList()
		{
			return null;
		}

		protected override void GetJoins(TSearchItem item, List<TSearch.TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
		{
			if (item is TSearchCriteriaGroup) {
				foreach (TSearchItem itemChild in ((TSearchCriteriaGroup)item).Items) {
					GetJoins(itemChild, joinTables, joinOnClauses);
				}
			} else if (item is TSearchCriteriaItem) {
				TSearchCriteriaItem i = (TSearchCriteriaItem)item;
				// User fields need two joins. Contact comes first so that the User ON clause can
				// refer to [_USER_Contact].[ID].
				if (IsFieldInClass(typeof(TTaskField.User), i.Field)) {
					if (AddJoinItem(joinTables, "_USER_", TContact.DatabaseTableName.Trim('[', ']'), true)) {
						AddOnClauses(joinOnClauses, "[_USER_Contact].[ID]=[Task].[ContactID]");
						// Added only when the Contact join returned true. The User row must point
						// at a contact through ForeignTable '[Contact]'.
						AddJoinItem(joinTables, "_USER_", TUser.DatabaseTableName.Trim('[', ']'));
						AddOnClauses(joinOnClauses, "[_USER_User].[ForeignTable]='[Contact]' AND [_USER_User].[ForeignID]=[_USER_Contact].[ID]");
					}
				}
			}
		}

	}
}
