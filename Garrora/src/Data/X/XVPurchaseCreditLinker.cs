/*
 * Presents Linker rows that reference a PurchaseCredit at either end as records with
 * PurchaseCreditID fixed to that credit, and the other end in ForeignID and ForeignTable. After
 * BuildResultSpecific attaches the purchase credit, a set of pass-through properties exposes its
 * reference, totals, currency and exchange rate, each returning null when none is attached.
 * CreateView and DropView manage the database view, using one UNION view or two separate views on
 * Access.
 */
using Garrora.Data.SchemaManagement.Schemas;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data.X
{
	public class XVPurchaseCreditLinker : XBase, Interfaces.IXView
	{
		public static string DatabaseTableName
		{
			get
			{
				// Looked up from this type's metadata, and used as the view name in the non-Access
				// create and drop.
				return TConst.ObjectMetadata[typeof(XVPurchaseCreditLinker)].DatabaseTable;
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
			return new XViewSchema<XVPurchaseCreditLinker>();
		}

		[XField("PurchaseCreditID")]
		public int PurchaseCreditID { get; private set; }

		[XField("ForeignID")]
		public int ForeignID { get; private set; }

		[XField("ForeignTable")]
		public string ForeignTable { get; private set; }

		[XField("Reason")]
		public string Reason { get; private set; }


		/// <summary>
		/// Filled by BuildResultSpecific under the "PurchaseCredit" name and joined on
		/// PurchaseCreditID. It is declared as a left join, so the properties below guard against
		/// null.
		/// </summary>
		[XForeignKey("PurchaseCredit", "ID", "PurchaseCreditID", eXReadOption.Active, eXJoinType.LEFT)]
		public XPurchaseCredit PurchaseCredit { get; private set; }

		/// <summary>
		/// The property name says Stored, but the value read is
		/// PurchaseCredit.TotalGrossNativeCurrency, as the dependency attribute also states. The
		/// Nett and Tax properties below follow the same pattern.
		/// </summary>
		[XPropertyDependency("PurchaseCredit", "TotalGrossNativeCurrency")]
		public decimal? TotalGrossStoredNativeCurrency
		{
			get
			{
				if (PurchaseCredit != null)
				{
					return PurchaseCredit.TotalGrossNativeCurrency;
				}
				return null;

			}

		}


		[XPropertyDependency("PurchaseCredit", "CreditRef")]
		public string CreditRef
		{
			get
			{
				if (PurchaseCredit != null)
				{
					return PurchaseCredit.CreditRef;
				}
				return null;
			}
		}


		[XPropertyDependency("PurchaseCredit", "TotalNettNativeCurrency")]
		public decimal? TotalNettStoredNativeCurrency
		{
			get
			{
				if (PurchaseCredit != null)
				{
					return PurchaseCredit.TotalNettNativeCurrency;
				}
				return null;
			}
		}

		[XPropertyDependency("PurchaseCredit", "TotalTaxNativeCurrency")]
		public decimal? TotalTaxStoredNativeCurrency
		{
			get
			{
				if (PurchaseCredit != null)
				{
					return PurchaseCredit.TotalTaxNativeCurrency;
				}
				return null;
			}
		}
		/// <summary>
		/// Gives the credit's Total under the name PCTotal, or null when no purchase credit is
		/// attached.
		/// </summary>
		[XPropertyDependency("PurchaseCredit", "Total")]
		public decimal? PCTotal
		{
			get
			{
				if (PurchaseCredit != null)
				{
					return PurchaseCredit.Total;
				}
				return null;
			}
		}

		/// <summary>
		/// Nullable here, so a missing purchase credit gives null rather than 0.
		/// </summary>
		[XPropertyDependency("PurchaseCredit", "CurrencyID")]
		public int? PCCurrencyID
		{
			get
			{
				if (PurchaseCredit != null)
				{
					return PurchaseCredit.CurrencyID;
				}
				return null;
			}
		}

		[XPropertyDependency("PurchaseCredit", "ExchangeRate")]
		public decimal? PCExchangeRate
		{
			get
			{
				if (PurchaseCredit != null)
				{
					return PurchaseCredit.ExchangeRate;
				}
				return null;
			}
		}



		#region MANUALLY ADD ADDITIONAL FIELDS HERE - DO NOT REMOVE THESE LINES:  EOT20110308111107 STATIC CODE

		#endregion

		internal override void BuildResultSpecific(string path, XStuff stuff)
		{
			ReadSingleton<XVPurchaseCreditLinker, XPurchaseCredit>(path, stuff, "PurchaseCredit", true);
		}

		protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
		{
			foreach (FieldItem fi in nonXBaseFieldItems)
			{
				switch (fi.FieldName)
				{
					case "PurchaseCreditID":
						// Each column is routed by field name, and names not listed here are
						// ignored.
						this.PurchaseCreditID = XAssignValue(this.PurchaseCreditID, dr[fi.Ordinal]);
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
			// Purchase credit at the second end: ID2 becomes PurchaseCreditID, and ID1 and Table1
			// become the foreign side. Deleted, archived and draft rows are excluded, and queued
			// must be 0 or NULL.
			Sql.Execute(
			"create view [VPurchaseCreditLinker1] as " +
			"SELECT ID, ID2 AS PurchaseCreditID, ID1 AS ForeignID, Table1 AS ForeignTable, Reason " +
			"FROM Linker " +
			"WHERE table2 = '[PurchaseCredit]' AND " +
			"[deleted] = 0 AND " +
			"[archived] = 0 AND " +
			"[__draft] = 0 AND " +
			"([queued] = 0 OR [queued] IS NULL) "

			);

		}
		public void CreateView2(string connectionSpec, Core.eMajorFlavour majorFlavour)
		{
			// Purchase credit at the first end: ID1 becomes PurchaseCreditID, and ID2 and Table2
			// become the foreign side.
			Sql.Execute(
			"create view [VPurchaseCreditLinker2] as " +
			"SELECT ID, ID1 AS PurchaseCreditID, ID2 AS ForeignID, Table2 AS ForeignTable, Reason " +
			"FROM Linker " +
			"WHERE table1 = '[PurchaseCredit]' AND " +
			"[deleted] = 0 AND " +
			"[archived] = 0 AND " +
			"[__draft] = 0 AND " +
			"([queued] = 0 OR [queued] IS NULL)"
			);
		}
		public void CreateView(string connectionSpec, Core.eMajorFlavour majorFlavour)
		{
			// On Access the two directions become separate views suffixed 1 and 2. On other
			// databases they are one view under DatabaseTableName.
			if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == Core.eDatabaseType.Access)
			{
				CreateView1(connectionSpec, majorFlavour);
				CreateView2(connectionSpec, majorFlavour);
			}
			else
			{
				// Both directions joined with UNION. A row with ID1=8, Table1='[PurchaseCredit]',
				// ID2=15 and Table2='[Supplier]' matches only the second half and gives
				// PurchaseCreditID 8, ForeignID 15, ForeignTable '[Supplier]'.
				Sql.Execute(
				"create view " + DatabaseTableName + " as " +
				"SELECT ID, ID2 AS PurchaseCreditID, ID1 AS ForeignID, Table1 AS ForeignTable, Reason " +
				"FROM Linker " +
				"WHERE table2 = '[PurchaseCredit]' AND " +
				"[deleted] = 0 AND " +
				"[archived] = 0 AND " +
				"[__draft] = 0 AND " +
				"([queued] = 0 OR [queued] IS NULL) " +
				"UNION " +
				"SELECT ID, ID1 AS PurchaseCreditID, ID2 AS ForeignID, Table2 AS ForeignTable, Reason " +
				"FROM Linker " +
				"WHERE table1 = '[PurchaseCredit]' AND " +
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
			// Uses the same branch as CreateView, so the names dropped are the ones that were
			// created.
			if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == Core.eDatabaseType.Access)
			{
				Sql.Execute("drop view [VPurchaseCreditLinker1]", false);

				Sql.Execute("drop view [VPurchaseCreditLinker2]", false);
			}
			else
			{
				Sql.Execute("drop view " + DatabaseTableName, false);
			}

		}

	}
}
