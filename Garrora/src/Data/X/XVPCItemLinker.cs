/*
 * Maps Linker rows that reference a PurchaseCreditItem at either end to records whose PCItemID
 * column holds that item's ID, with the other end in ForeignID and ForeignTable. CreateView builds
 * the view as one UNION, or as two separate views on Access, and DropView removes it using the
 * same rule. Loading fills the columns through LoadDataSpecific, and BuildResultSpecific attaches
 * the joined purchase credit item.
 */
using System.Collections.Generic;
using System.Data.Common;
using Garrora.Data.SchemaManagement.Schemas;

namespace Garrora.Data.X
{
	public class XVPCItemLinker : XBase, Interfaces.IXView
	{
		public static string DatabaseTableName
		{
			get
			{
				// The view name comes from this type's registered metadata and is shared by the
				// non-Access create and drop.
				return TConst.ObjectMetadata[typeof(XVPCItemLinker)].DatabaseTable;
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
			return new XViewSchema<XVPCItemLinker>();
		}


		[XField("PCItemID")]
		public int PCItemID { get; private set; }

		[XField("ForeignID")]
		public int ForeignID { get; private set; }

		[XField("ForeignTable")]
		public string ForeignTable { get; private set; }

		[XField("Reason")]
		public string Reason { get; private set; }


		/// <summary>
		/// Joined on PCItemID under the "PurchaseCreditItem" name that BuildResultSpecific uses. It
		/// is declared as a left join, so it may be null.
		/// </summary>
		[XForeignKey("PurchaseCreditItem", "ID", "PCItemID", eXReadOption.Active, eXJoinType.LEFT)]
		public XPurchaseCreditItem PurchaseCreditItem { get; private set; }


		internal override void BuildResultSpecific(string path, XStuff stuff)
		{
			ReadSingleton<XVPCItemLinker, XPurchaseCreditItem>(path, stuff, "PurchaseCreditItem", true);
		}

		protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
		{
			foreach (FieldItem fi in nonXBaseFieldItems)
			{
				switch (fi.FieldName)
				{
					case "PCItemID":
						// Columns are matched by field name. Unlisted names are skipped and their
						// properties keep their current values.
						this.PCItemID = XAssignValue(this.PCItemID, dr[fi.Ordinal]);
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
			// The SQL filter uses the full table name '[PurchaseCreditItem]', while the column is
			// named PCItemID. Here the item is at the second end, so ID2 becomes PCItemID, and
			// deleted, archived, draft and queued rows are excluded.
			Sql.Execute(
			"create view [VPCItemLinker1] as " +
			"SELECT ID, ID2 AS PCItemID, ID1 AS ForeignID, Table1 AS ForeignTable, Reason " +
			"FROM Linker " +
			"WHERE table2 = '[PurchaseCreditItem]' AND " +
			"[deleted] = 0 AND " +
			"[archived] = 0 AND " +
			"[__draft] = 0 AND " +
			"([queued] = 0 OR [queued] IS NULL) "
			);

		}
		public void CreateView2(string connectionSpec, Core.eMajorFlavour majorFlavour)
		{
			Sql.Execute(
			"create view [VPCItemLinker2] as " +
			"SELECT ID, ID1 AS PCItemID, ID2 AS ForeignID, Table2 AS ForeignTable , Reason " +
			"FROM Linker " +
			"WHERE table1 = '[PurchaseCreditItem]' AND " +
			"[deleted] = 0 AND " +
			"[archived] = 0 AND " +
			"[__draft] = 0 AND " +
			"([queued] = 0 OR [queued] IS NULL)"
			);

		}
		public void CreateView(string connectionSpec, Core.eMajorFlavour majorFlavour)
		{
			// Access is given two views with the suffixes 1 and 2. Other databases get one view
			// named DatabaseTableName.
			if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == Core.eDatabaseType.Access)
			{
				CreateView1(connectionSpec, majorFlavour);
				CreateView2(connectionSpec, majorFlavour);
			}
			else
			{
				// UNION of both directions. A row with ID1=5, Table1='[PurchaseCredit]', ID2=21
				// and Table2='[PurchaseCreditItem]' matches the first half and comes out as
				// PCItemID 21, ForeignID 5, ForeignTable '[PurchaseCredit]'.
				Sql.Execute(
				"create view " + DatabaseTableName + " as " +
				"SELECT ID, ID2 AS PCItemID, ID1 AS ForeignID, Table1 AS ForeignTable , Reason " +
				"FROM Linker " +
				"WHERE table2 = '[PurchaseCreditItem]' AND " +
				"[deleted] = 0 AND " +
				"[archived] = 0 AND " +
				"[__draft] = 0 AND " +
				"([queued] = 0 OR [queued] IS NULL) " +
				"UNION " +
				"SELECT ID, ID1 AS PCItemID, ID2 AS ForeignID, Table2 AS ForeignTable ,Reason " +
				"FROM Linker " +
				"WHERE table1 = '[PurchaseCreditItem]' AND " +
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
			// Uses the same database-type check as CreateView, so the right set of view names is
			// dropped.
			if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == Core.eDatabaseType.Access)
			{
				Sql.Execute("drop view [VPCItemLinker1]", false);

				Sql.Execute("drop view [VPCItemLinker2]", false);
			}
			else
			{
				Sql.Execute("drop view " + DatabaseTableName, false);
			}

		}

	}
}
