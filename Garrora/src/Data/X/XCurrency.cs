/*
 * Maps a currency row into read-only properties. LoadDataSpecific copies each recognised field
 * item from the reader by its ordinal and skips field items with other names. The table comes from
 * the metadata registered for TCurrency, and searches use TCurrencySearch.
 */
using System;
using System.Collections.Generic;

namespace Garrora.Data.X
{
	public class XCurrency : Garrora.Data.X.XBase
	{
		protected override String GetDatabaseTableName { get { return TConst.ObjectMetadata[typeof(Garrora.Data.TCurrency)].DatabaseTable; } }
		public override Garrora.Search.TSearch GetSearchObject() { return new Search.TCurrencySearch(); }

		/// <summary>
		/// ExchangeRate and RateDate are non-nullable, so when their field items are absent they
		/// stay at 0 and DateTime.MinValue.
		/// </summary>
		[XField("ExchangeRate")] public Decimal ExchangeRate { get; private set; }
		[XField("RateDate")] public DateTime RateDate {get; private set; }
		[XField("DisplayFormat")] public String DisplayFormat { get; private set; }
		[XField("Country")] public String Country { get; private set; }
		[XField("ISOCODEA")] public String ISOCODEA { get; private set; }
		[XField("ISOCODEN")] public String ISOCODEN { get; private set; }
		[XField("ISONAME")] public String ISONAME { get; private set; }
		[XField("Symbol")] public String Symbol { get; private set; }
		/// <summary>
		/// SageID is an Int32 while the neighbouring identifiers are strings, so an absent value
		/// reads as 0 rather than null.
		/// </summary>
		[XField("SageID")] public Int32 SageID { get; private set; }
		[XField("QBListID")] public String QBListID { get; private set; }

		/// <summary>
		/// Adds no currency-specific steps to the build.
		/// </summary>
		internal override void BuildResultSpecific(String path, XStuff stuff)
		{
		}

		protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
		{
			// Each item is matched by name alone, so the order of nonXBaseFieldItems does not
			// matter, and a repeated name overwrites the earlier value.
			foreach (FieldItem item in nonXBaseFieldItems)
			{
				switch (item.FieldName)
				{
					case ("ExchangeRate"):
						this.ExchangeRate = XAssignValue(this.ExchangeRate, dr[item.Ordinal]);
						break;
					case ("RateDate"):
						this.RateDate = XAssignValue(this.RateDate, dr[item.Ordinal]);
						break;
					case ("DisplayFormat"):
						this.DisplayFormat = XAssignValue(this.DisplayFormat, dr[item.Ordinal]);
						break;
					case ("Country"):
						this.Country = XAssignValue(this.Country, dr[item.Ordinal]);
						break;
					case ("ISOCODEA"):
						this.ISOCODEA = XAssignValue(this.ISOCODEA, dr[item.Ordinal]);
						break;
					case ("ISOCODEN"):
						this.ISOCODEN = XAssignValue(this.ISOCODEN, dr[item.Ordinal]);
						break;
					case ("ISONAME"):
						this.ISONAME = XAssignValue(this.ISONAME, dr[item.Ordinal]);
						break;
					case ("Symbol"):
						this.Symbol = XAssignValue(this.Symbol, dr[item.Ordinal]);
						break;
					case ("SageID"):
						this.SageID = XAssignValue(this.SageID, dr[item.Ordinal]);
						break;
					case ("QBListID"):
						this.QBListID = XAssignValue(this.QBListID, dr[item.Ordinal]);
						break;
				}
			}
		}
	}
}
