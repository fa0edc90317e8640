/*
 * Exposes a database view that presents every live Linker row with a project on either side,
 * turned so that the project always lands in ProjectID. The other side lands in ForeignID and
 * ForeignTable. CreateView builds this view as a UNION of the two orientations. On an Access
 * database it instead builds two separate views, one per orientation, and DropView removes
 * whichever pair or single view matches the database type. Rows are read through the XBase field
 * mapping, and Project is joined on ProjectID to feed the Project-derived properties.
 */
#pragma warning disable CS1591, CS0419
using System.Collections.Generic;
using System.Data.Common;
#nullable enable annotations
namespace Garrora.Data.X
{
    public class XVProjectLinker : XBase, Garrora.Data.X.Interfaces.IVLinker, Garrora.Data.X.Interfaces.IXView
    {
        /// <summary>
        /// Both the instance override and the static property give the same metadata table name.
        /// The static one lets the SQL in CreateView and DropView name the view without an
        /// instance.
        /// </summary>
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }
        public static string DatabaseTableName { get { return TConst.ObjectMetadata[typeof(Garrora.Data.X.XVProjectLinker)].DatabaseTable; } }
        public Garrora.Data.SchemaManagement.Schemas.SchemaBase GetSchema()
        {
            return new Garrora.Data.SchemaManagement.Schemas.XViewSchema<Garrora.Data.X.XVProjectLinker>();
        }
        public override Garrora.Search.TSearch GetSearchObject()
        {
            return new Garrora.Search.VProjectLinkerSearch();
        }
        [XField("ProjectID")]
        public int ProjectID { get; private set; }
        [XField("ForeignID")]
        public int ForeignID { get; private set; }
        [XField("ForeignTable")]
        public string? ForeignTable { get; private set; }
        [XField("Reason")]
        public string? Reason { get; private set; }
        /// <summary>
        /// A left join on ProjectID with the Active read option, so a linker row whose project is
        /// not found still loads, with Project null.
        /// </summary>
        [XForeignKey("Project", "ID", "ProjectID", eXReadOption.Active, eXJoinType.LEFT)]
        public XProject? Project { get; private set; }
        [XPropertyDependency("Project", "ProjectNumber")]
        public int? ProjectNumber
        {
            get
            {
                // Each Project-derived property returns null rather than a default when Project is
                // absent, so callers can tell a missing project from a zero value.
                if (Project != null)
                {
                    return Project.ProjectNumber;
                }
                return null;
            }
        }
        [XPropertyDependency("Project", "TotalEstimatedCharge")]
        public decimal? ProjectTotalEstimatedCharge
        {
            get
            {
                if (Project != null)
                {
                    return Project.TotalEstimatedCharge;
                }
                return null;
            }
        }
        [XPropertyDependency("Project", "Currency")]
        public Garrora.Data.X.XCurrency? ProjectCurrency
        {
            get
            {
                if (Project != null)
                {
                    return Project.Currency;
                }
                return null;
            }
        }
        [XPropertyDependency("Project", "ExchangeRate")]
        public decimal? ProjectExchangeRate
        {
            get
            {
                if (Project != null)
                {
                    return Project.ExchangeRate;
                }
                return null;
            }
        }
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            this.ReadSingleton<Garrora.Data.X.XVProjectLinker, Garrora.Data.X.XProject>(path, stuff, "Project");
        }
        protected override void LoadDataSpecific(DbDataReader dr, List<Garrora.Data.X.XBase.FieldItem> nonXBaseFieldItems)
        {
            foreach (Garrora.Data.X.XBase.FieldItem fieldItem in nonXBaseFieldItems)
            {
                switch (fieldItem.FieldName)
                {
                    case "ProjectID":
                        ProjectID = Garrora.Data.X.XBase.XAssignValue(this.ProjectID, dr[fieldItem.Ordinal]);
                        break;
                    case "ForeignID":
                        ForeignID = Garrora.Data.X.XBase.XAssignValue(this.ForeignID, dr[fieldItem.Ordinal]);
                        break;
                    case "ForeignTable":
                        ForeignTable = Garrora.Data.X.XBase.XAssignValue(this.ForeignTable, dr[fieldItem.Ordinal])!;
                        break;
                    case "Reason":
                        Reason = Garrora.Data.X.XBase.XAssignValue(this.Reason, dr[fieldItem.Ordinal])!;
                        break;
                }
            }
        }
        /// <summary>
        /// Uses the current context's connection spec and the Live flavour.
        /// </summary>
        public void CreateView()
        {
            this.CreateView(TContext.Current.DbConfig.CurrentConnectionSpec, Core.eMajorFlavour.Live);
        }
        /// <summary>
        /// Covers rows whose table2 is '[Project]'. ID2 becomes ProjectID and the first side
        /// becomes the foreign record. CreateView2 is the mirror image for table1.
        /// </summary>
        public void CreateView1(string connectionSpec, Core.eMajorFlavour majorFlavour)
        {
            Sql.Execute(
                "create view [VProjectLinker1] as " + "SELECT ID, ID2 AS ProjectID, ID1 AS ForeignID, Table1 AS ForeignTable, Reason " + "FROM Linker " +
                "WHERE table2 = '[Project]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
                "[queued] IS NULL) "
            );
        }
        public void CreateView2(string connectionSpec, Core.eMajorFlavour majorFlavour)
        {
            Sql.Execute(
                "create view [VProjectLinker2] as " + "SELECT ID, ID1 AS ProjectID, ID2 AS ForeignID, Table2 AS ForeignTable, Reason " + "FROM Linker " +
                "WHERE table1 = '[Project]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
                "[queued] IS NULL) "
            );
        }
        /// <summary>
        /// The database type is taken from the context found for connectionSpec, not from the
        /// current context. On Access, both halves are created as separate views and the method
        /// returns before the UNION statement.
        /// </summary>
        public void CreateView(string connectionSpec, Core.eMajorFlavour majorFlavour)
        {
            if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == Core.eDatabaseType.Access)
            {
                this.CreateView1(connectionSpec, majorFlavour);
                this.CreateView2(connectionSpec, majorFlavour);
                return;
            }
            // Only rows with deleted, archived and __draft all 0 and queued 0 or NULL pass.
            // Example: ID1=5, Table1='[Job]', ID2=12, Table2='[Project]' matches the first half
            // and gives ProjectID 12, ForeignID 5, ForeignTable '[Job]'. A row linking two
            // projects matches both halves, turned each way. Since UNION removes duplicates, such
            // a row collapses to one output row only when both halves come out identical.
            Sql.Execute(
                "create view " + DatabaseTableName + " as " + "SELECT ID, ID2 AS ProjectID, ID1 AS ForeignID, Table1 AS ForeignTable, Reason " + "FROM Linker " +
                "WHERE table2 = '[Project]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
                "[queued] IS NULL) " + "UNION " + "SELECT ID, ID1 AS ProjectID, ID2 AS ForeignID, Table2 AS ForeignTable , Reason " + "FROM Linker " +
                "WHERE table1 = '[Project]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
                "[queued] IS NULL) "
            );
        }
        public void DropView()
        {
            this.DropView(TContext.Current.DbConfig.CurrentConnectionSpec);
        }
        /// <summary>
        /// Mirrors CreateView, choosing by the database type of connectionSpec which view names to
        /// drop. Every drop passes false as the second argument to Sql.Execute.
        /// </summary>
        public void DropView(string connectionSpec)
        {
            if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == Core.eDatabaseType.Access)
            {
                Sql.Execute("drop view [VProjectLinker1]", false);
                Sql.Execute("drop view [VProjectLinker2]", false);
                return;
            }
            Sql.Execute("drop view " + DatabaseTableName, false);
        }
    }
}
