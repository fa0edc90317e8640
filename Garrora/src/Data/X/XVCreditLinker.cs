/*
 * Exposes Linker rows that reference a Credit at either end as records with a fixed CreditID
 * column, and the other end in ForeignID and ForeignTable. Besides the raw link columns, it passes
 * through the number, date, stored totals, exchange rate and currency of the credit that
 * BuildResultSpecific joins in. Each of those depends on that join having run. CreateView and
 * DropView create and remove the database view, which is split into two views on Access
 * connections.
 */
using Garrora.Data.SchemaManagement.Schemas;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data.X
{
	public class XVCreditLinker : XBase, Interfaces.IVLinker, Interfaces.IXView
	{
		public static string DatabaseTableName
		{
			get
			{
				// Taken from the metadata registered for this type, and used as the view name for
				// non-Access create and drop.
				return TConst.ObjectMetadata[typeof(XVCreditLinker)].DatabaseTable;
			}
		}

		protected override string GetDatabaseTableName
		{
			get
			{
				return DatabaseTableName;
			}
		}
		public SchemaBase GetSchema()
		{
			return new XViewSchema<XVCreditLinker>();
		}

		/// <summary>
		/// Supplies the search object that belongs to this view.
		/// </summary>
		public override Search.TSearch GetSearchObject()
		{
			return new Search.VCreditLinkerSearch();
		}

		[XField("CreditID")]
		public int CreditID { get; private set; }

		[XField("ForeignID")]
		public int ForeignID { get; private set; }

		[XField("ForeignTable")]
		public string ForeignTable { get; private set; }

		[XField("Reason")]
		public string Reason { get; private set; }


		/// <summary>
		/// Filled by BuildResultSpecific under the "Credit" name and joined on CreditID. It is
		/// declared as a left join, so every pass-through property below checks it for null.
		/// </summary>
		[XForeignKey("Credit", "ID", "CreditID", eXReadOption.Active, eXJoinType.LEFT)]
		public XCredit Credit { get; private set; }

		/// <summary>
		/// This and the following nullable properties read one member of the joined credit, named
		/// in their XPropertyDependency, and return null when no credit is attached.
		/// </summary>
		[XPropertyDependency("Credit", "CreditNumber")]
		public int? CreditNumber
		{
			get
			{
				if (Credit != null)
				{
					return Credit.CreditNumber;
				}
				return null;
			}
		}

		[XPropertyDependency("Credit", "CreditDate")]
		public DateTime? CreditDate
		{
			get
			{
				if (Credit != null)
				{
					return Credit.CreditDate;
				}
				return null;

			}
		}

		[XPropertyDependency("Credit", "TotalGrossStoredNativeCurrency")]
		public decimal? TotalGrossStoredNativeCurrency
		{
			get
			{
				if (Credit != null)
				{
					return Credit.TotalGrossStoredNativeCurrency;
				}
				return null;

			}

		}

		[XPropertyDependency("Credit", "TotalNettStoredNativeCurrency")]
		public decimal? TotalNettStoredNativeCurrency
		{
			get
			{
				if (Credit != null)
				{
					return Credit.TotalNettStoredNativeCurrency;
				}
				return null;
			}
		}

		[XPropertyDependency("Credit", "TotalTaxStoredNativeCurrency")]
		public decimal? TotalTaxStoredNativeCurrency
		{
			get
			{
				if (Credit != null)
				{
					return Credit.TotalTaxStoredNativeCurrency;
				}
				return null;
			}
		}

		[XPropertyDependency("Credit", "TotalGrossStored")]
		public decimal? TotalGrossStored
		{
			get
			{
				if (Credit != null)
				{
					return Credit.TotalGrossStored;
				}
				return null;

			}

		}

		[XPropertyDependency("Credit", "TotalNettStored")]
		public decimal? TotalNettStored
		{
			get
			{
				if (Credit != null)
				{
					return Credit.TotalNettStored;
				}
				return null;
			}
		}

		[XPropertyDependency("Credit", "TotalTaxStored")]
		public decimal? TotalTaxStored
		{
			get
			{
				if (Credit != null)
				{
					return Credit.TotalTaxStored;
				}
				return null;
			}
		}

		/// <summary>
		/// Exposed as CreditExchangeRate, but the value read is Credit.ExchangeRate.
		/// </summary>
		[XPropertyDependency("Credit", "ExchangeRate")]
		public decimal? CreditExchangeRate
		{
			get
			{
				if (Credit != null)
				{
					return Credit.ExchangeRate;
				}
				return null;
			}
		}

		[XPropertyDependency("Credit", "CurrencyID")]
		public int CreditCurrencyID
		{
			get
			{
				if (Credit != null)
				{
					return Credit.CurrencyID;
				}
				// Convert.ToInt32(null) gives 0, so a missing credit shows as currency ID 0 rather
				// than null, because this property is a non-nullable int.
				return Convert.ToInt32(null);
			}
		}



		#region MANUALLY ADD ADDITIONAL FIELDS HERE - DO NOT REMOVE THESE LINES:  EOT20110308111107 STATIC CODE

		#endregion

		internal override void BuildResultSpecific(string path, XStuff stuff)
		{
			// The "Credit" name here must match the name given in the XForeignKey attribute on the
			// Credit property.
			ReadSingleton<XVCreditLinker, XCredit>(path, stuff, "Credit", true);
		}

		protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
		{
			foreach (FieldItem fi in nonXBaseFieldItems)
			{
				switch (fi.FieldName)
				{
					case "CreditID":
						// Columns are routed by field name, and any name not listed here is
						// ignored.
						this.CreditID = XAssignValue(this.CreditID, dr[fi.Ordinal]);
						break;
					case "ForeignID":
						this.ForeignID = XAssignValue(this.ForeignID, dr[fi.Ordinal]);
						break;
					case "ForeignTable":
						this.ForeignTable = XAssignValue(this.ForeignTable, dr[fi.Ordinal]);
						break;
					case "Reason":
						this.Reason = XAssignValue(this.Reason, dr[fi.Ordinal]);
						break;
				}
			}
		}

		public void CreateView()
		{
			this.CreateView(TContext.Current.DbConfig.CurrentConnectionSpec, Core.eMajorFlavour.Full);
		}
		public void CreateView1(string connectionSpec, Core.eMajorFlavour majorFlavour)
		{
			// First direction: credit at the second end (table2), so ID2 becomes CreditID.
			// Deleted, archived and draft rows are excluded, and queued has to be 0 or NULL.
			Sql.Execute(
			"create view [VCreditLinker1] as " +
			"SELECT ID, ID2 AS CreditID, ID1 AS ForeignID, Table1 AS ForeignTable, Reason " +
			"FROM Linker " +
			"WHERE table2 = '[Credit]' AND " +
			"[deleted] = 0 AND " +
			"[archived] = 0 AND " +
			"[__draft] = 0 AND " +
			"([queued] = 0 OR [queued] IS NULL) "
			);

		}
		public void CreateView2(string connectionSpec, Core.eMajorFlavour majorFlavour)
		{
			// Second direction: credit at the first end, so ID1 becomes CreditID and ID2 and
			// Table2 become the foreign side.
			Sql.Execute(
			"create view [VCreditLinker2] as " +
			"SELECT ID, ID1 AS CreditID, ID2 AS ForeignID, Table2 AS ForeignTable, Reason " +
			"FROM Linker " +
			"WHERE table1 = '[Credit]' AND " +
			"[deleted] = 0 AND " +
			"[archived] = 0 AND " +
			"[__draft] = 0 AND " +
			"([queued] = 0 OR [queued] IS NULL)"
			);

		}
		public void CreateView(string connectionSpec, Core.eMajorFlavour majorFlavour)
		{
			// Access gets two views with the suffixes 1 and 2. Other databases get a single view
			// under DatabaseTableName.
			if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == Core.eDatabaseType.Access)
			{
				CreateView1(connectionSpec, majorFlavour);
				CreateView2(connectionSpec, majorFlavour);
			}
			else
			{
				// Both halves joined with UNION. A row with ID1=12, Table1='[Credit]', ID2=30 and
				// Table2='[Invoice]' matches only the second half and gives CreditID 12, ForeignID
				// 30, ForeignTable '[Invoice]'.
				Sql.Execute(
				"create view " + DatabaseTableName + " as " +
				"SELECT ID, ID2 AS CreditID, ID1 AS ForeignID, Table1 AS ForeignTable, Reason " +
				"FROM Linker " +
				"WHERE table2 = '[Credit]' AND " +
				"[deleted] = 0 AND " +
				"[archived] = 0 AND " +
				"[__draft] = 0 AND " +
				"([queued] = 0 OR [queued] IS NULL) " +
				"UNION " +
				"SELECT ID, ID1 AS CreditID, ID2 AS ForeignID, Table2 AS ForeignTable, Reason " +
				"FROM Linker " +
				"WHERE table1 = '[Credit]' AND " +
				"[deleted] = 0 AND " +
				"[archived] = 0 AND " +
				"[__draft] = 0 AND " +
				"([queued] = 0 OR [queued] IS NULL)"
				);
			}


		}

		public void DropView()
		{
			DropView(TContext.Current.DbConfig.CurrentConnectionSpec);
		}
		public void DropView(string connectionSpec)
		{
			// Mirrors the branch in CreateView, so the drop names match what was created.
			if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == Core.eDatabaseType.Access)
			{
				Sql.Execute("drop view [VCreditLinker1]", false);

				Sql.Execute("drop view [VCreditLinker2]", false);
			}
			else
			{
				Sql.Execute("drop view " + DatabaseTableName, false);
			}

		}

	}
}
