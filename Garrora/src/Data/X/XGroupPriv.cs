/*
 * Maps a group-privilege row to an object with a group ID and a privilege name, filled from a
 * DbDataReader by matching each supplied field item's name against the two columns it knows.
 */
using System.Collections.Generic;
using System.Data.Common;

using Garrora.Search;

namespace Garrora.Data.X
{
	public class XGroupPriv : XBase
	{
		protected override string GetDatabaseTableName
		{
			get
			{
				return TConst.ObjectMetadata[typeof(TGroupPriv)].DatabaseTable;
			}
		}

		public override TSearch GetSearchObject()
		{
			return new TGroupPrivSearch();
		}

		[XField("GroupID")]
		public int GroupID { get; private set; }

		[XField("PrivName")]
		public string PrivName { get; private set; }

		internal override void BuildResultSpecific(string path, XStuff stuff)
		{
			
		}

		protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
		{
			// A field item whose name matches neither case is skipped, leaving the property at its
			// prior value.
			foreach (FieldItem s in nonXBaseFieldItems)
			{
				switch (s.FieldName)
				{
					case "GroupID":
						GroupID = XAssignValue(GroupID, dr[s.Ordinal]);
						break;

					case "PrivName":
						PrivName = XAssignValue(PrivName, dr[s.Ordinal]);
						break;
				}
			}
		}
	}
}
