/*
 * Maps a user-privilege row to an object holding a user ID, a privilege name and an IsRevoke flag,
 * each assigned from a DbDataReader by matching the field item's name to a column.
 * BuildResultSpecific is empty because the class declares no foreign keys.
 */
using System.Collections.Generic;
using System.Data.Common;

using Garrora.Search;

namespace Garrora.Data.X
{
	public class XUserPriv : XBase
	{
		protected override string GetDatabaseTableName
		{
			get
			{
				return TConst.ObjectMetadata[typeof(TUserPriv)].DatabaseTable;
			}
		}

		public override TSearch GetSearchObject()
		{
			return new TUserPrivSearch();
		}

		[XField("UserID")]
		public int UserID { get; private set; }
		[XField("PrivName")]
		public string PrivName { get; private set; }
		[XField("IsRevoke")]
		public bool IsRevoke { get; private set; }

		internal override void BuildResultSpecific(string path, XStuff stuff)
		{
			
		}

		protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
		{
			foreach (FieldItem s in nonXBaseFieldItems)
			{
				// Names other than the three below are ignored.
				switch (s.FieldName)
				{
					case "UserID":
						UserID = XAssignValue(UserID, dr[s.Ordinal]);
						break;
					case "PrivName":
						PrivName = XAssignValue(PrivName, dr[s.Ordinal]);
						break;
					case "IsRevoke":
						IsRevoke = XAssignValue(IsRevoke, dr[s.Ordinal]);
						break;
				}
			}
		}
	}
}
