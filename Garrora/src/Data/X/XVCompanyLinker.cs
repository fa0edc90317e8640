/*
 * Presents rows of the Linker table that have a Company at either end as one record type, with the
 * company's ID always in CompanyID and the other end in ForeignID and ForeignTable. CreateView
 * builds the database view for the connection's database type, and DropView removes the views made
 * for that same type. When a row is loaded, LoadDataSpecific fills the plain columns and
 * BuildResultSpecific attaches the joined company record, which DisplayName then reads.
 */
using Garrora.Data.SchemaManagement.Schemas;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data.X
{
	public class XVCompanyLinker : XBase, Interfaces.IVLinker, Interfaces.IXView
	{
		public static string DatabaseTableName
		{
			get
			{
				// The name comes from the metadata registered for this type, so the non-Access
				// create statement and the matching drop statement use the same view name.
				return TConst.ObjectMetadata[typeof(XVCompanyLinker)].DatabaseTable;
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
			return new XViewSchema<XVCompanyLinker>();
		}

		[XField("CompanyID")]
		public int CompanyID { get; private set; }

		[XField("ForeignID")]
		public int ForeignID { get; private set; }

		[XField("ForeignTable")]
		public string ForeignTable { get; private set; }

		[XField("Reason")]
		public string Reason { get; private set; }


		/// <summary>
		/// BuildResultSpecific fills this through the "Company" name given here, joining ID to
		/// CompanyID. It is declared as a left join, so it can stay null when no company matches.
		/// </summary>
		[XForeignKey("Company", "ID", "CompanyID", eXReadOption.Active, eXJoinType.LEFT)]
		public XCompany Company { get; private set; }

		#region MANUALLY ADD ADDITIONAL FIELDS HERE - DO NOT REMOVE THESE LINES:  EOT20110308111107 STATIC CODE
		[XPropertyDependency("Company", "DisplayName")]
		public string DisplayName { 
			get { 
				// Returns an empty string rather than null when the company was not loaded or was
				// not found.
				if(Company != null) {
					return Company.DisplayName;
				}
				return string.Empty;

			}

		}
		#endregion

		internal override void BuildResultSpecific(string path, XStuff stuff)
		{
			ReadSingleton<XVCompanyLinker, XCompany>(path, stuff, "Company", true);
		}

		protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
		{
			foreach (FieldItem fi in nonXBaseFieldItems)
			{
				switch (fi.FieldName)
				{
					case "CompanyID":
						// Columns are matched by field name, and any name not listed in this
						// switch is skipped without error.
						this.CompanyID = XAssignValue(this.CompanyID, dr[fi.Ordinal]);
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
			// First direction: links whose second end is a company, so ID2 becomes CompanyID and
			// the first end becomes the foreign side. Deleted, archived and draft rows are left
			// out, and a queued value of 0 or NULL counts as not queued.
			Sql.Execute(
			"create view [VCompanyLinker1] as " +
			"SELECT ID, ID2 AS CompanyID, ID1 AS ForeignID, Table1 AS ForeignTable,Reason " +
			"FROM Linker " +
			"WHERE table2 = '[Company]' AND " +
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
			"create view [VCompanyLinker2] as " +
			"SELECT ID, ID1 AS CompanyID, ID2 AS ForeignID, Table2 AS ForeignTable,Reason " +
			"FROM Linker " +
			"WHERE table1 = '[Company]' AND " +
			"[deleted] = 0 AND " +
			"[archived] = 0 AND " +
			"[__draft] = 0 AND " +
			"([queued] = 0 OR " +
			"[queued] IS NULL)"
			);

		}
		public void CreateView(string connectionSpec, Core.eMajorFlavour majorFlavour)
		{
			// Access connections get the two directions as separate views with the suffixes 1 and
			// 2. Other databases get one view named DatabaseTableName.
			if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == Core.eDatabaseType.Access)
			{
				CreateView1(connectionSpec, majorFlavour);
				CreateView2(connectionSpec, majorFlavour);
			}
			else
			{
				// Both directions joined with UNION. For example, a Linker row with ID1=7,
				// Table1='[Contract]', ID2=3 and Table2='[Company]' matches only the first half
				// and comes out as CompanyID 3, ForeignID 7, ForeignTable '[Contract]'. UNION also
				// removes rows that would appear twice.
				Sql.Execute(
				"create view " + DatabaseTableName + " as " +
				"SELECT ID, ID2 AS CompanyID, ID1 AS ForeignID, Table1 AS ForeignTable ,Reason " +
				"FROM Linker " +
				"WHERE table2 = '[Company]' AND " +
				"[deleted] = 0 AND " +
				"[archived] = 0 AND " +
				"[__draft] = 0 AND " +
				"([queued] = 0 OR " +
				"[queued] IS NULL) " +
				"UNION " +
				"SELECT ID, ID1 AS CompanyID, ID2 AS ForeignID, Table2 AS ForeignTable,Reason " +
				"FROM Linker " +
				"WHERE table1 = '[Company]' AND " +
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
			// This takes the same branch as CreateView, so the names dropped match the views it
			// created.
			if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == Core.eDatabaseType.Access)
			{
				Sql.Execute("drop view [VCompanyLinker1]", false);

				Sql.Execute("drop view [VCompanyLinker2]", false);
			}
			else
			{
				Sql.Execute("drop view " + DatabaseTableName, false);
			}

		}

	}
}
