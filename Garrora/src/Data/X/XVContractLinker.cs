/*
 * Gives a single record type for Linker rows that have a Contract at either end, putting the
 * contract's ID in ContractID and the other end in ForeignID and ForeignTable. CreateView defines
 * the view for the connection's database type, either one UNION view or two separate views on
 * Access, and DropView follows the same rule to remove them. Loading fills the plain columns
 * through LoadDataSpecific, and BuildResultSpecific attaches the joined contract, which is the
 * source for ContractNumber.
 */
using System.Collections.Generic;
using System.Data.Common;
using Garrora.Data.SchemaManagement.Schemas;
using Garrora.Search;

namespace Garrora.Data.X
{
	public class XVContractLinker : XBase, Interfaces.IVLinker, Interfaces.IXView
	{
		public static string DatabaseTableName
		{
			get
			{
				// The view name is looked up in the type's registered metadata, and the non-Access
				// create and drop SQL both use it.
				return TConst.ObjectMetadata[typeof(XVContractLinker)].DatabaseTable;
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
			return new XViewSchema<XVContractLinker>();
		}

		/// <summary>
		/// Returns the search object that is specific to this view.
		/// </summary>
		public override TSearch GetSearchObject()
		{
			return new VContractLinkerSearch();
		}

		[XField("ContractID")]
		public int ContractID { get; private set; }

		[XField("ForeignID")]
		public int ForeignID { get; private set; }

		[XField("ForeignTable")]
		public string ForeignTable { get; private set; }

		[XField("Reason")]
		public string Reason { get; private set; }

		/// <summary>
		/// Joined on ContractID under the "Contract" name that BuildResultSpecific passes in. It is
		/// declared as a left join, so it may be null.
		/// </summary>
		[XForeignKey("Contract", "ID", "ContractID", eXReadOption.Active, eXJoinType.LEFT)]
		public XContract Contract { get; private set; }

		[XPropertyDependency("Contract", "ContractNumber")]
		public int? ContractNumber
		{
			get
			{
				// Gives null when no contract is attached, so callers must handle a missing
				// number.
				if (Contract != null)
				{
					return Contract.ContractNumber;
				}
				return null;
			}
		}

		internal override void BuildResultSpecific(string path, XStuff stuff)
		{
			ReadSingleton<XVContractLinker, XContract>(path, stuff, "Contract", true);
		}

		protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
		{
			foreach (FieldItem fi in nonXBaseFieldItems)
			{
				switch (fi.FieldName)
				{
					case "ContractID":
						// Each column is routed by field name. Names not listed in the switch
						// leave their properties unchanged.
						this.ContractID = XAssignValue(this.ContractID, dr[fi.Ordinal]);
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
			// Covers links whose second end is a contract, taking ContractID from ID2 and the
			// foreign side from ID1 and Table1. Deleted, archived and draft rows are excluded, and
			// queued must be 0 or NULL.
			Sql.Execute(
			"create view [VContractLinker1] as " +
			"SELECT ID, ID2 AS ContractID, ID1 AS ForeignID, Table1 AS ForeignTable,Reason " +
			"FROM Linker " +
			"WHERE table2 = '[Contract]' AND " +
			"[deleted] = 0 AND " +
			"[archived] = 0 AND " +
			"[__draft] = 0 AND " +
			"([queued] = 0 OR " +
			"[queued] IS NULL) "

			);

		}
		public void CreateView2(string connectionSpec, Core.eMajorFlavour majorFlavour)
		{
			Sql.Execute(
			"create view [VContractLinker2] as " +
			"SELECT ID, ID1 AS ContractID, ID2 AS ForeignID, Table2 AS ForeignTable,Reason " +
			"FROM Linker " +
			"WHERE table1 = '[Contract]' AND " +
			"[deleted] = 0 AND " +
			"[archived] = 0 AND " +
			"[__draft] = 0 AND " +
			"([queued] = 0 OR " +
			"[queued] IS NULL)"
			);

		}
		public void CreateView(string connectionSpec, Core.eMajorFlavour majorFlavour)
		{
			// On Access each direction becomes its own view, suffixed 1 and 2. Everywhere else one
			// view under DatabaseTableName holds both directions.
			if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == Core.eDatabaseType.Access)
			{
				CreateView1(connectionSpec, majorFlavour);
				CreateView2(connectionSpec, majorFlavour);
			}
			else
			{
				// UNION of both directions. For a row with ID1=4, Table1='[Contract]', ID2=9 and
				// Table2='[Invoice]', only the second half matches, giving ContractID 4, ForeignID
				// 9, ForeignTable '[Invoice]'.
				Sql.Execute(
				"create view " + DatabaseTableName + " as " +
				"SELECT ID, ID2 AS ContractID, ID1 AS ForeignID, Table1 AS ForeignTable ,Reason " +
				"FROM Linker " +
				"WHERE table2 = '[Contract]' AND " +
				"[deleted] = 0 AND " +
				"[archived] = 0 AND " +
				"[__draft] = 0 AND " +
				"([queued] = 0 OR " +
				"[queued] IS NULL) " +
				"UNION " +
				"SELECT ID, ID1 AS ContractID, ID2 AS ForeignID, Table2 AS ForeignTable,Reason " +
				"FROM Linker " +
				"WHERE table1 = '[Contract]' AND " +
				"[deleted] = 0 AND " +
				"[archived] = 0 AND " +
				"[__draft] = 0 AND " +
				"([queued] = 0 OR " +
				"[queued] IS NULL)"
				);
			}


		}

		public void DropView()
		{
			DropView(TContext.Current.DbConfig.CurrentConnectionSpec);
		}
		public void DropView(string connectionSpec)
		{
			// Uses the same database-type test as CreateView, so the drop targets exactly the
			// views that were created.
			if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == Core.eDatabaseType.Access)
			{
				Sql.Execute("drop view [VContractLinker1]", false);

				Sql.Execute("drop view [VContractLinker2]", false);
			}
			else
			{
				Sql.Execute("drop view " + DatabaseTableName, false);
			}

		}

	}
}
