/*
 * Maps a country row's Code and Description from the reader into read-only properties, using the
 * table registered for TCountry and TCountrySearch for searches. Field items with other names are
 * ignored and leave the properties untouched.
 */
using System;
using System.Collections.Generic;

namespace Garrora.Data.X
{
	public class XCountry : Garrora.Data.X.XBase
	{
		protected override String GetDatabaseTableName { get { return TConst.ObjectMetadata[typeof(Garrora.Data.TCountry)].DatabaseTable; } }
		public override Garrora.Search.TSearch GetSearchObject() { return new Search.TCountrySearch(); }

		[XField("Code")] public String Code { get; private set; }
		[XField("Description")] public String Description { get; private set; }

		/// <summary>
		/// Adds no country-specific steps to the build.
		/// </summary>
		internal override void BuildResultSpecific(String path, XStuff stuff)
		{
		}

		protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
		{
			foreach (FieldItem item in nonXBaseFieldItems)
			{
				switch (item.FieldName)
				{
					case ("Code"):
						this.Code = XAssignValue(this.Code, dr[item.Ordinal]);
						break;

					case ("Description"):
						this.Description = XAssignValue(this.Description, dr[item.Ordinal]);
						break;
				}
			}
		}
    }
}
