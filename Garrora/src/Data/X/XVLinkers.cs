/*
 * Maps read-only database views over the shared Linker table into data objects, with one class per
 * item kind (contract item, invoice item, job item, incident item, service incident), plus an
 * audit record class. A Linker row joins two records through ID1/Table1 and ID2/Table2. Each view
 * turns that pair into a one-sided row keyed by the item's ID, with the other end exposed as
 * ForeignID and ForeignTable, whichever side the item was stored on. CreateView and DropView build
 * and remove the views: two per-direction views on Access, one UNION view otherwise. When rows are
 * read, LoadDataSpecific copies view columns into properties, and BuildResultSpecific loads a
 * related item that several derived properties read through, falling back to null or an empty
 * string.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;
using Garrora.Data.X.Interfaces;
using Garrora.Data.SchemaManagement.Schemas;
using Core;

namespace Garrora.Data.X
{
    /// <summary>
    /// Read-only mapping of the contract-item linker view. Each row is one live Linker entry that
    /// touches a ContractItem, seen from the ContractItem's side.
    /// </summary>
    [XClassMapping(TypeName = "Contract View", DatabaseTable = "v_Contract")]
    public class XVContractVisitLinker : XBase, IVLinker, IXView
    {
        /// <summary>
        /// Forwards to the static DatabaseTableName, so instance reads and the static create/drop
        /// SQL name the same view.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        /// <summary>
        /// Static so CreateView and DropView can build SQL without a loaded row. The value is
        /// looked up in the metadata registry by this class's type and becomes the view name in the
        /// non-Access create and drop statements.
        /// </summary>
        public static string DatabaseTableName
        {
            get
            {
                return TConst.ObjectMetadata[typeof(XVContractVisitLinker)].DatabaseTable;
            }
        }

        public SchemaBase GetSchema()
        {
            // A new XViewSchema bound to this type is built on every call; nothing is cached.
            return new XViewSchema<XVContractVisitLinker>();
        }

        public override Garrora.Search.TSearch GetSearchObject()
        {
            // Searches over this view use their own search type, created fresh per call.
            return new Garrora.Search.VContractVisitLinkerSearch();
        }

        /// <summary>
        /// The view fills this from ID2 or ID1, whichever slot held the ContractItem. ContractVisit
        /// is resolved through this value.
        /// </summary>
        [XField("ContractItemID")]
        public int ContractItemID { get; private set; }

        /// <summary>
        /// The other end of the link. ForeignTable names the table it lives in, copied verbatim
        /// from Table1 or Table2 of the Linker row.
        /// </summary>
        [XField("ForeignID")]
        public int ForeignID { get; private set; }

        [XField("ForeignTable")]
        public string ForeignTable { get; private set; }

        [XField("Reason")]
        public string Reason { get; private set; }

        /// <summary>
        /// Set by BuildResultSpecific under the name "ContractVisit" and null until then. The
        /// derived properties below test it for null and return their fallbacks.
        /// </summary>
        [XForeignKey("ContractItem", "ID", "ContractItemID", eXReadOption.Active)]
        public XContractVisit ContractVisit { get; private set; }

        /// <summary>
        /// The dependency attribute names ContractVisit and its ContractNumber member as strings,
        /// so renaming either property means editing this text too.
        /// </summary>
        [XPropertyDependency("ContractVisit", new string[] { "ContractNumber" })]
        public int? ContractNumber
        {
            get
            {
                if (ContractVisit != null)
                    return ContractVisit.ContractNumber;
                else
                    return null;
            }
        }

        [XPropertyDependency("ContractVisit", new string[] { "ContractCustomerReference" })]
        public string ContractCustomerReference
        {
            get
            {
                // Text properties here fall back to an empty string rather than null when the
                // visit is absent, so a caller never sees null from a missing visit.
                if (ContractVisit != null)
                    return ContractVisit.ContractCustomerReference;
                else
                    return string.Empty;
            }
        }

        [XPropertyDependency("ContractVisit", new string[] { "StartDate" })]
        public DateTime? ContractVisitStartDate
        {
            get
            {
                // A null here does not by itself show that the visit has no start date, because an
                // unloaded ContractVisit also yields null.
                if (ContractVisit != null)
                    return ContractVisit.StartDate;
                else
                    return null;
            }
        }

        [XPropertyDependency("ContractVisit", new string[] { "EndDate" })]
        public DateTime? ContractVisitEndDate
        {
            get
            {
                if (ContractVisit != null)
                    return ContractVisit.EndDate;
                else
                    return null;
            }
        }

        [XPropertyDependency("ContractVisit", new string[] { "ContractSuspended" })]
        public bool? ContractSuspended
        {
            get
            {
                // Three states: true or false from the loaded visit, or null when ContractVisit is
                // absent, so a missing visit is never read as "not suspended".
                if (ContractVisit != null)
                    return ContractVisit.ContractSuspended;
                else
                    return null;
            }
        }

        [XPropertyDependency("ContractVisit", new string[] { "ContractLevelClassificationDescription" })]
        public string ContractLevelClassificationDescription
        {
            get
            {
                if (ContractVisit != null)
                    return ContractVisit.ContractLevelClassificationDescription;
                else
                    return string.Empty;
            }
        }

        [XPropertyDependency("ContractVisit", new string[] { "ContractTypeClassificationDescription" })]
        public string ContractTypeClassificationDescription
        {
            get
            {
                if (ContractVisit != null)
                    return ContractVisit.ContractTypeClassificationDescription;
                else
                    return string.Empty;
            }
        }

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // Loads the related visit into ContractVisit. The property name travels as a string,
            // so it must match ContractVisit exactly.
            this.ReadSingleton<XVContractVisitLinker, XContractVisit>(path, stuff, "ContractVisit", true);
        }
        /// <summary>
        /// Copies view columns into properties by field name, and a FieldItem whose name has no
        /// case is skipped. Ordinals index the reader's current row, so dr must already be
        /// positioned on a row.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (var value in nonXBaseFieldItems)
            {
                switch (value.FieldName)
                {
                    case "ContractItemID":
                        // Each case passes the current property value together with the raw reader
                        // value and stores what XAssignValue returns. Case labels must match both
                        // the XField names and the column aliases in the view SQL.
                        ContractItemID = XAssignValue(this.ContractItemID, dr[value.Ordinal]);
                        break;

                    case "ForeignID":
                        ForeignID = XAssignValue(this.ForeignID, dr[value.Ordinal]);
                        break;

                    case "ForeignTable":
                        ForeignTable = XAssignValue(this.ForeignTable, dr[value.Ordinal]);
                        break;

                    case "Reason":
                        Reason = XAssignValue(this.Reason, dr[value.Ordinal]);
                        break;

                }
            }
        }

        public void CreateView()
        {
            // Uses the ambient context's connection spec and AllFlavours. The overload chooses the
            // SQL by database type.
            CreateView(TContext.Current.DbConfig.CurrentConnectionSpec, eMajorFlavour.AllFlavours);
        }

        /// <summary>
        /// Access-only half for rows whose ContractItem sits in slot 2. Example: ID1=7,
        /// Table1='[JobItem]', ID2=42, Table2='[ContractItem]' gives ContractItemID 42, ForeignID
        /// 7, ForeignTable '[JobItem]'.
        /// </summary>
        public void CreateView1(string connectionSpec, eMajorFlavour majorFlavour)
        {
            // The table2 test compares against the literal '[ContractItem]', brackets included, so
            // only rows that store the name in that form match. NULL queued is accepted explicitly
            // because queued = 0 alone is not true for NULL in SQL.
            String strSQl = "create view [VContractVisitLinker1] as " +
            "SELECT ID, ID2 AS ContractItemID, ID1 AS ForeignID, Table1 AS ForeignTable,Reason " +
            "FROM Linker " +
            "WHERE table2 = '[ContractItem]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
            "[queued] IS NULL) ";
            Sql.Execute(strSQl);
        }

        /// <summary>
        /// Mirror half for slot 1. The example row stored the other way round (ID1=42,
        /// Table1='[ContractItem]', ID2=7, Table2='[JobItem]') yields the same ContractItemID 42,
        /// ForeignID 7 and ForeignTable '[JobItem]'.
        /// </summary>
        public void CreateView2(string connectionSpec, eMajorFlavour majorFlavour)
        {
            String strSQl = "create view [VContractVisitLinker2] as " +
            "SELECT ID, ID1 AS ContractItemID, ID2 AS ForeignID, Table2 AS ForeignTable,Reason " +
            "FROM Linker " +
            "WHERE table1 = '[ContractItem]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
            "[queued] IS NULL)";
            Sql.Execute(strSQl);
        }

        public void CreateView(string connectionSpec, eMajorFlavour majorFlavour)
        {
            // Access (no UNION in its CREATE VIEW) gets two separate one-sided views, one per link direction, instead of the
            // single UNION view built below for SQL Server. Callers reading this
            // linker there must combine both views themselves.
            if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == Core.eDatabaseType.Access)
            {
                // The Access view names are fixed literals, not DatabaseTableName, and DropView
                // repeats them. Renaming one means renaming it in both places.
                CreateView1(connectionSpec, majorFlavour);
                CreateView2(connectionSpec, majorFlavour);
                return;
            }
            String strSQl;
            // The two SELECTs match CreateView2's and CreateView1's, and they must keep the same
            // column order for UNION; keep them in step so every database exposes the same
            // columns. UNION drops identical rows: a Linker row with both sides '[ContractItem]'
            // and ID1 = ID2 appears once, while ID1 ≠ ID2 gives two rows, one per side.
            strSQl = "create view " + DatabaseTableName + " as " +
            "SELECT ID, ID2 AS ContractItemID, ID1 AS ForeignID, Table1 AS ForeignTable ,Reason " +
            "FROM Linker " +
            "WHERE table2 = '[ContractItem]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
            "[queued] IS NULL) " +
            "UNION " +
            "SELECT ID, ID1 AS ContractItemID, ID2 AS ForeignID, Table2 AS ForeignTable,Reason " +
            "FROM Linker " +
            "WHERE table1 = '[ContractItem]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
            "[queued] IS NULL)";
            Sql.Execute(strSQl);
        }

        public void DropView()
        {
            // Parameterless form, using the ambient context's connection spec like CreateView().
            DropView(TContext.Current.DbConfig.CurrentConnectionSpec);
        }

        /// <summary>
        /// connectionSpec is used only to look up the database type that picks the branch. The
        /// statements themselves go to Sql.Execute with no connection argument.
        /// </summary>
        public void DropView(string connectionSpec)
        {
            if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == Core.eDatabaseType.Access)
            {
                // Drops use the same literal names as CreateView1 and CreateView2, and each drop
                // passes a second argument of false, which none of the create calls do.
                String strSQl1 = "drop view [VContractVisitLinker1]";
                Sql.Execute(strSQl1, false);
                String strSQl2 = "drop view [VContractVisitLinker2]";
                Sql.Execute(strSQl2, false);
                return;
            }
            String strSQl;
            // Non-Access path: one view, named by DatabaseTableName, matching what CreateView
            // built.
            strSQl = "drop view " + DatabaseTableName;
            Sql.Execute(strSQl, false);
        }
    }

    /// <summary>
    /// Same linker-view pattern for invoice items. Besides the link columns, it exposes the invoice
    /// number and invoice ID through the loaded InvoiceItem.
    /// </summary>
    [XClassMapping(TypeName = "Invoice Item View", DatabaseTable = "v_invoiceItemlinker")]
    public class XVInvoiceItemLinker : XBase, IVLinker, IXView
    {
        /// <summary>
        /// Forwards to DatabaseTableName so instance and static paths agree.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }
        /// <summary>
        /// Looked up from the metadata registry by this type. It names the single UNION view on
        /// non-Access databases.
        /// </summary>
        public static string DatabaseTableName
        {
            get
            {
                return TConst.ObjectMetadata[typeof(XVInvoiceItemLinker)].DatabaseTable;
            }
        }

        public SchemaBase GetSchema()
        {
            return new XViewSchema<XVInvoiceItemLinker>();
        }

        /// <summary>
        /// Taken from ID2 or ID1, whichever slot held '[InvoiceItem]'. InvoiceItem is resolved
        /// through it.
        /// </summary>
        [XField("InvoiceItemID")]
        public int InvoiceItemID { get; private set; }

        [XField("ForeignID")]
        public int ForeignID { get; private set; }

        [XField("ForeignTable")]
        public string ForeignTable { get; private set; }

        [XField("Reason")]
        public string Reason { get; private set; }

        /// <summary>
        /// Set by BuildResultSpecific and null until then. InvoiceNumber and InvoiceID read through
        /// it.
        /// </summary>
        [XForeignKey("InvoiceItem", "ID", "InvoiceItemID", eXReadOption.Active)]
        public XInvoiceItem InvoiceItem { get; private set; }

        [XPropertyDependency("InvoiceItem", new string[] { "InvoiceNumber" })]
        public int? InvoiceNumber
        {
            get
            {
                if (InvoiceItem != null)
                    return InvoiceItem.InvoiceNumber;
                else
                    return null;
            }
        }

        /// <summary>
        /// InvoiceID comes from the loaded item, not from the view, which carries only the invoice
        /// item's own ID.
        /// </summary>
        [XPropertyDependency("InvoiceItem", new string[] { "InvoiceID" })]
        public int? InvoiceID
        {
            get
            {
                if (InvoiceItem != null)
                    return InvoiceItem.InvoiceID;
                else
                    return null;
            }
        }

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // The string "InvoiceItem" must match the property name above.
            this.ReadSingleton<XVInvoiceItemLinker, XInvoiceItem>(path, stuff, "InvoiceItem", true);
        }
        /// <summary>
        /// Same by-name copy as the other linkers. Unlisted field names are ignored, and dr must be
        /// on a row.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (var value in nonXBaseFieldItems)
            {
                switch (value.FieldName)
                {
                    case "InvoiceItemID":
                        InvoiceItemID = XAssignValue(this.InvoiceItemID, dr[value.Ordinal]);
                        break;

                    case "ForeignID":
                        ForeignID = XAssignValue(this.ForeignID, dr[value.Ordinal]);
                        break;

                    case "ForeignTable":
                        ForeignTable = XAssignValue(this.ForeignTable, dr[value.Ordinal]);
                        break;

                    case "Reason":
                        Reason = XAssignValue(this.Reason, dr[value.Ordinal]);
                        break;
                }
            }
        }

        public void CreateView()
        {
            // Ambient connection spec and AllFlavours, as in the other linkers.
            CreateView(TContext.Current.DbConfig.CurrentConnectionSpec, eMajorFlavour.AllFlavours);
        }

        /// <summary>
        /// Slot-2 half: ID2 becomes InvoiceItemID and ID1/Table1 the foreign end. The view name
        /// VInvoiceItemLinker1 is repeated in DropView.
        /// </summary>
        public void CreateView1(string connectionSpec, eMajorFlavour majorFlavour)
        {
            String strSQl = "create view [VInvoiceItemLinker1] as " +
            "SELECT ID, ID2 AS InvoiceItemID, ID1 AS ForeignID, Table1 AS ForeignTable, Reason " +
            "FROM Linker " +
            "WHERE table2 = '[InvoiceItem]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
            "[queued] IS NULL) ";
            Sql.Execute(strSQl);
        }

        /// <summary>
        /// Slot-1 half: ID1 becomes InvoiceItemID and ID2/Table2 the foreign end. Its literal name
        /// VInvoiceItemLinker2 also appears in DropView.
        /// </summary>
        public void CreateView2(string connectionSpec, eMajorFlavour majorFlavour)
        {
            String strSQl = "create view [VInvoiceItemLinker2] as " +
            "SELECT ID, ID1 AS InvoiceItemID, ID2 AS ForeignID, Table2 AS ForeignTable, Reason " +
            "FROM Linker " +
            "WHERE table1 = '[InvoiceItem]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
            "[queued] IS NULL)";
            Sql.Execute(strSQl);
        }

        public void CreateView(string connectionSpec, eMajorFlavour majorFlavour)
        {
            // As with the other linkers, Access uses two one-sided views. SQL Server
            // uses one UNION view under the mapped table name.
            if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == Core.eDatabaseType.Access)
            {
                CreateView1(connectionSpec, majorFlavour);
                CreateView2(connectionSpec, majorFlavour);
                return;
            }
            String strSQl;
            // Both branches must list the same columns in the same order. UNION collapses a
            // self-link with ID1 = ID2 to a single row.
            strSQl = "create view " + DatabaseTableName + " as " +
            "SELECT ID, ID2 AS InvoiceItemID, ID1 AS ForeignID, Table1 AS ForeignTable, Reason " +
            "FROM Linker " +
            "WHERE table2 = '[InvoiceItem]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
            "[queued] IS NULL) " +
            "UNION " +
            "SELECT ID, ID1 AS InvoiceItemID, ID2 AS ForeignID, Table2 AS ForeignTable , Reason " +
            "FROM Linker " +
            "WHERE table1 = '[InvoiceItem]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
            "[queued] IS NULL)";
            Sql.Execute(strSQl);
        }

        public void DropView()
        {
            DropView(TContext.Current.DbConfig.CurrentConnectionSpec);
        }

        /// <summary>
        /// The Access branch drops both literal-named views, and other databases drop the one named
        /// by DatabaseTableName.
        /// </summary>
        public void DropView(string connectionSpec)
        {
            if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == Core.eDatabaseType.Access)
            {
                String strSQl1 = "drop view [VInvoiceItemLinker1]";
                Sql.Execute(strSQl1, false);
                String strSQl2 = "drop view [VInvoiceItemLinker2]";
                Sql.Execute(strSQl2, false);
                return;
            }
            String strSQl;
            strSQl = "drop view " + DatabaseTableName;
            Sql.Execute(strSQl, false);
        }
    }

    /// <summary>
    /// Job-item linker view with the same columns and create/drop paths as the others. JobItem is
    /// its only related object, and it has no derived properties.
    /// </summary>
    [XClassMapping(TypeName = "JobItem View", DatabaseTable = "v_jobitemlinker")]
    public class XVJobItemLinker : XBase, IVLinker, IXView
    {
        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }
        /// <summary>
        /// Looked up from the metadata registry by this type and used as the non-Access view name.
        /// </summary>
        public static string DatabaseTableName
        {
            get
            {
                return TConst.ObjectMetadata[typeof(XVJobItemLinker)].DatabaseTable;
            }
        }

        public SchemaBase GetSchema()
        {
            return new XViewSchema<XVJobItemLinker>();
        }

        /// <summary>
        /// Taken from ID2 or ID1, whichever slot held '[JobItem]'.
        /// </summary>
        [XField("JobItemID")]
        public int JobItemID { get; private set; }

        [XField("ForeignID")]
        public int ForeignID { get; private set; }

        [XField("ForeignTable")]
        public string ForeignTable { get; private set; }

        [XField("Reason")]
        public string Reason { get; private set; }

        /// <summary>
        /// Set by BuildResultSpecific under the name "JobItem" and null until then.
        /// </summary>
        [XForeignKey("JobItem", "ID", "JobItemID", eXReadOption.Active)]
        public XJobItem JobItem { get; private set; }

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            this.ReadSingleton<XVJobItemLinker, XJobItem>(path, stuff, "JobItem", true);
        }
        /// <summary>
        /// By-name copy of the four view columns. Other names are skipped.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (var value in nonXBaseFieldItems)
            {
                switch (value.FieldName)
                {
                    case "JobItemID":
                        JobItemID = XAssignValue(this.JobItemID, dr[value.Ordinal]);
                        break;

                    case "ForeignID":
                        ForeignID = XAssignValue(this.ForeignID, dr[value.Ordinal]);
                        break;

                    case "ForeignTable":
                        ForeignTable = XAssignValue(this.ForeignTable, dr[value.Ordinal]);
                        break;

                    case "Reason":
                        Reason = XAssignValue(this.Reason, dr[value.Ordinal]);
                        break;
                }
            }
        }

        public void CreateView()
        {
            CreateView(TContext.Current.DbConfig.CurrentConnectionSpec, eMajorFlavour.AllFlavours);
        }

        /// <summary>
        /// Slot-2 half; its literal name VJobItemLinker1 must match the drop in DropView.
        /// </summary>
        public void CreateView1(string connectionSpec, eMajorFlavour majorFlavour)
        {
            String strSQl = "create view [VJobItemLinker1] as " +
            "SELECT ID, ID2 AS JobItemID, ID1 AS ForeignID, Table1 AS ForeignTable, Reason " +
            "FROM Linker " +
            "WHERE table2 = '[JobItem]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
            "[queued] IS NULL) ";
            Sql.Execute(strSQl);
        }

        /// <summary>
        /// Slot-1 half; VJobItemLinker2 is likewise repeated in DropView.
        /// </summary>
        public void CreateView2(string connectionSpec, eMajorFlavour majorFlavour)
        {
            String strSQl = "create view [VJobItemLinker2] as " +
            "SELECT ID, ID1 AS JobItemID, ID2 AS ForeignID, Table2 AS ForeignTable, Reason " +
            "FROM Linker " +
            "WHERE table1 = '[JobItem]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
            "[queued] IS NULL)";
            Sql.Execute(strSQl);
        }

        public void CreateView(string connectionSpec, eMajorFlavour majorFlavour)
        {
            // Access receives one view per link direction. SQL Server receives
            // a single UNION view named by DatabaseTableName.
            if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == Core.eDatabaseType.Access)
            {
                CreateView1(connectionSpec, majorFlavour);
                CreateView2(connectionSpec, majorFlavour);
                return;
            }
            String strSQl;
            // Both SELECTs must keep identical column order for UNION. A row linking '[JobItem]'
            // to itself with ID1 = ID2 comes out once.
            strSQl = "create view " + DatabaseTableName + " as " +
            "SELECT ID, ID2 AS JobItemID, ID1 AS ForeignID, Table1 AS ForeignTable, Reason " +
            "FROM Linker " +
            "WHERE table2 = '[JobItem]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
            "[queued] IS NULL) " +
            "UNION " +
            "SELECT ID, ID1 AS JobItemID, ID2 AS ForeignID, Table2 AS ForeignTable , Reason " +
            "FROM Linker " +
            "WHERE table1 = '[JobItem]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
            "[queued] IS NULL)";
            Sql.Execute(strSQl);
        }

        public void DropView()
        {
            DropView(TContext.Current.DbConfig.CurrentConnectionSpec);
        }

        /// <summary>
        /// Mirrors CreateView: two literal-named drops on Access, one drop by DatabaseTableName
        /// otherwise.
        /// </summary>
        public void DropView(string connectionSpec)
        {
            if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == Core.eDatabaseType.Access)
            {
                String strSQl1 = "drop view [VJobItemLinker1]";
                Sql.Execute(strSQl1, false);
                String strSQl2 = "drop view [VJobItemLinker2]";
                Sql.Execute(strSQl2, false);
                return;
            }
            String strSQl;
            strSQl = "drop view " + DatabaseTableName;
            Sql.Execute(strSQl, false);
        }
    }

    /// <summary>
    /// Incident-item linker view. Unlike the other linkers, the view SQL joins IncidentItem to
    /// carry IncidentType, and no related object is loaded.
    /// </summary>
    [XClassMapping(TypeName = "Incident Item View", DatabaseTable = "v_incidentitemlinker")]
    public class XVIncidentItemLinker : XBase, IVLinker, IXView
    {
        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        /// <summary>
        /// Looked up from the metadata registry by this type and used as the non-Access view name.
        /// </summary>
        public static string DatabaseTableName
        {
            get
            {
                return TConst.ObjectMetadata[typeof(XVIncidentItemLinker)].DatabaseTable;
            }
        }

        public SchemaBase GetSchema()
        {
            return new XViewSchema<XVIncidentItemLinker>();
        }

        public override Garrora.Search.TSearch GetSearchObject()
        {
            // Searches use their own search type, created fresh per call.
            return new Garrora.Search.VIncidentItemLinkerSearch();
        }

        [XField("IncidentItemID")]
        public int IncidentItemID { get; private set; }

        [XField("ForeignID")]
        public int ForeignID { get; private set; }

        [XField("ForeignTable")]
        public string ForeignTable { get; private set; }

        [XField("Reason")]
        public string Reason { get; private set; }

        /// <summary>
        /// Comes straight from the IncidentItem row joined in the view, not from a loaded object.
        /// It always describes the incident item's side, never the foreign end.
        /// </summary>
        [XField("IncidentType")]
        public string IncidentType { get; private set; }

        /// <summary>
        /// Left empty: this class declares no foreign key, and the one extra value it needs is
        /// already a view column.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
        }
        /// <summary>
        /// Copies five columns, including IncidentType, which the other linkers lack. Unlisted
        /// names are skipped.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (var value in nonXBaseFieldItems)
            {
                switch (value.FieldName)
                {
                    case "IncidentItemID":
                        IncidentItemID = XAssignValue(this.IncidentItemID, dr[value.Ordinal]);
                        break;

                    case "ForeignID":
                        ForeignID = XAssignValue(this.ForeignID, dr[value.Ordinal]);
                        break;

                    case "ForeignTable":
                        ForeignTable = XAssignValue(this.ForeignTable, dr[value.Ordinal]);
                        break;

                    case "Reason":
                        Reason = XAssignValue(this.Reason, dr[value.Ordinal]);
                        break;

                    case "IncidentType":
                        IncidentType = XAssignValue(this.IncidentType, dr[value.Ordinal]);
                        break;
                }
            }
        }

        public void CreateView()
        {
            CreateView(TContext.Current.DbConfig.CurrentConnectionSpec, eMajorFlavour.AllFlavours);
        }

        /// <summary>
        /// Columns carry the Linker. prefix because IncidentItem also has an ID column, which the
        /// join uses. The INNER JOIN drops any link whose ID2 has no IncidentItem row, so this view
        /// can hold fewer rows than the filter alone would give.
        /// </summary>
        public void CreateView1(string connectionSpec, eMajorFlavour majorFlavour)
        {
            String strSQl = "create view [VIncidentItemLinker1] as " +
            "SELECT IncidentItem.IncidentType, Linker.ID, Linker.ID2 AS IncidentItemID, Linker.ID1 AS ForeignID, Linker.Table1 AS ForeignTable, Linker.Reason " +
            "FROM (Linker INNER JOIN IncidentItem ON IncidentItem.ID = Linker.ID2) " +
            "WHERE Linker.table2 = '[IncidentItem]' AND Linker.[deleted] = 0 AND Linker.[archived] = 0 AND Linker.[__draft] = 0 AND (Linker.[queued] = 0 OR " +
            "Linker.[queued] IS NULL) ";
            Sql.Execute(strSQl);
        }

        /// <summary>
        /// Mirror half that joins on ID1 instead of ID2, so IncidentType comes from the item in
        /// slot 1.
        /// </summary>
        public void CreateView2(string connectionSpec, eMajorFlavour majorFlavour)
        {
            String strSQl = "create view [VIncidentItemLinker2] as " +
            "SELECT IncidentItem.IncidentType, Linker.ID, Linker.ID1 AS IncidentItemID, Linker.ID2 AS ForeignID, Linker.Table2 AS ForeignTable, Linker.Reason " +
            "FROM (Linker INNER JOIN IncidentItem ON IncidentItem.ID = Linker.ID1) " +
            "WHERE Linker.table1 = '[IncidentItem]' AND Linker.[deleted] = 0 AND Linker.[archived] = 0 AND Linker.[__draft] = 0 AND (Linker.[queued] = 0 OR " +
            "Linker.[queued] IS NULL)";
            Sql.Execute(strSQl);
        }

        public void CreateView(string connectionSpec, eMajorFlavour majorFlavour)
        {
            if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == Core.eDatabaseType.Access)
            {
                CreateView1(connectionSpec, majorFlavour);
                CreateView2(connectionSpec, majorFlavour);
                return;
            }
            String strSQl;
            // Both branches list IncidentType first and must keep the same column order for UNION.
            // Each branch joins IncidentItem on the slot it filters on, so IncidentType always
            // belongs to IncidentItemID.
            strSQl = "create view " + DatabaseTableName + " as " +
            "SELECT IncidentItem.IncidentType, Linker.ID, Linker.ID2 AS IncidentItemID, Linker.ID1 AS ForeignID, Linker.Table1 AS ForeignTable, Linker.Reason " +
            "FROM (Linker INNER JOIN IncidentItem ON IncidentItem.ID = Linker.ID2) " +
            "WHERE Linker.table2 = '[IncidentItem]' AND Linker.[deleted] = 0 AND Linker.[archived] = 0 AND Linker.[__draft] = 0 AND (Linker.[queued] = 0 OR " +
            "Linker.[queued] IS NULL) " +
            "UNION " +
            "SELECT IncidentItem.IncidentType, Linker.ID, Linker.ID1 AS IncidentItemID, Linker.ID2 AS ForeignID, Linker.Table2 AS ForeignTable, Linker.Reason " +
            "FROM (Linker INNER JOIN IncidentItem ON IncidentItem.ID = Linker.ID1) " +
            "WHERE Linker.table1 = '[IncidentItem]' AND Linker.[deleted] = 0 AND Linker.[archived] = 0 AND Linker.[__draft] = 0 AND (Linker.[queued] = 0 OR " +
            "Linker.[queued] IS NULL)";
            Sql.Execute(strSQl);
        }

        public void DropView()
        {
            DropView(TContext.Current.DbConfig.CurrentConnectionSpec);
        }

        /// <summary>
        /// Drops the two literal-named views on Access, or the single view otherwise, matching
        /// CreateView.
        /// </summary>
        public void DropView(string connectionSpec)
        {
            if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == Core.eDatabaseType.Access)
            {
                String strSQl1 = "drop view [VIncidentItemLinker1]";
                Sql.Execute(strSQl1, false);
                String strSQl2 = "drop view [VIncidentItemLinker2]";
                Sql.Execute(strSQl2, false);
                return;
            }
            String strSQl;
            strSQl = "drop view " + DatabaseTableName;
            Sql.Execute(strSQl, false);
        }
    }

    /// <summary>
    /// Service-incident linker view. Its item column is named SIID, and the table literal it
    /// filters on is '[ServiceIncident]'.
    /// </summary>
    [XClassMapping(TypeName = "Service Incident Linker View", DatabaseTable = "v_SILinker")]
    public class XVSILinker : XBase, IVLinker, IXView
    {
        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }
        /// <summary>
        /// Looked up from the metadata registry by this type and used as the non-Access view name.
        /// </summary>
        public static string DatabaseTableName
        {
            get
            {
                return TConst.ObjectMetadata[typeof(XVSILinker)].DatabaseTable;
            }
        }

        public SchemaBase GetSchema()
        {
            return new XViewSchema<XVSILinker>();
        }

        public override Garrora.Search.TSearch GetSearchObject()
        {
            return new Garrora.Search.VServiceIncidentLinkerSearch();
        }

        /// <summary>
        /// Taken from ID2 or ID1, whichever slot held '[ServiceIncident]'. ServiceIncident is
        /// resolved through it.
        /// </summary>
        [XField("SIID")]
        public int SIID { get; private set; }

        [XField("ForeignID")]
        public int ForeignID { get; private set; }

        [XField("ForeignTable")]
        public string ForeignTable { get; private set; }

        [XField("Reason")]
        public string Reason { get; private set; }

        /// <summary>
        /// Set by BuildResultSpecific and null until then.
        /// </summary>
        [XForeignKey("ServiceIncident", "ID", "SIID", eXReadOption.Active)]
        public XServiceIncident ServiceIncident { get; private set; }

        /// <summary>
        /// Exposes the incident's IncidentNumber under a different name. The dependency attribute
        /// must keep naming the source member IncidentNumber, not this property.
        /// </summary>
        [XPropertyDependency("ServiceIncident", new string[] { "IncidentNumber" })]
        public int? ServiceIncidentNumber
        {
            get
            {
                if (ServiceIncident != null)
                    return ServiceIncident.IncidentNumber;
                else
                    return null;
            }
        }

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // The string "ServiceIncident" must match the property name above.
            this.ReadSingleton<XVSILinker, XServiceIncident>(path, stuff, "ServiceIncident", true);
        }
        /// <summary>
        /// By-name copy of the four view columns. Unlisted names are skipped.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (var value in nonXBaseFieldItems)
            {
                switch (value.FieldName)
                {
                    case "SIID":
                        SIID = XAssignValue(this.SIID, dr[value.Ordinal]);
                        break;

                    case "ForeignID":
                        ForeignID = XAssignValue(this.ForeignID, dr[value.Ordinal]);
                        break;

                    case "ForeignTable":
                        ForeignTable = XAssignValue(this.ForeignTable, dr[value.Ordinal]);
                        break;

                    case "Reason":
                        Reason = XAssignValue(this.Reason, dr[value.Ordinal]);
                        break;

                }
            }
        }

        public void CreateView()
        {
            CreateView(TContext.Current.DbConfig.CurrentConnectionSpec, eMajorFlavour.AllFlavours);
        }

        /// <summary>
        /// Slot-2 half; the literal VSILinker1 is repeated in DropView.
        /// </summary>
        public void CreateView1(string connectionSpec, eMajorFlavour majorFlavour)
        {
            String strSQl = "create view [VSILinker1] as " +
            "SELECT ID, ID2 AS SIID, ID1 AS ForeignID, Table1 AS ForeignTable,Reason " +
            "FROM Linker " +
            "WHERE table2 = '[ServiceIncident]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
            "[queued] IS NULL) ";
            Sql.Execute(strSQl);
        }

        /// <summary>
        /// Slot-1 half; the literal VSILinker2 is repeated in DropView.
        /// </summary>
        public void CreateView2(string connectionSpec, eMajorFlavour majorFlavour)
        {
            String strSQl = "create view [VSILinker2] as " +
            "SELECT ID, ID1 AS SIID, ID2 AS ForeignID, Table2 AS ForeignTable,Reason " +
            "FROM Linker " +
            "WHERE table1 = '[ServiceIncident]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
            "[queued] IS NULL)";
            Sql.Execute(strSQl);
        }

        public void CreateView(string connectionSpec, eMajorFlavour majorFlavour)
        {
            // Access receives two one-sided views. SQL Server gets one UNION view
            // named by DatabaseTableName.
            if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == Core.eDatabaseType.Access)
            {
                CreateView1(connectionSpec, majorFlavour);
                CreateView2(connectionSpec, majorFlavour);
                return;
            }
            String strSQl;
            // The two SELECTs match the Access halves and must keep the same column order for
            // UNION.
            strSQl = "create view " + DatabaseTableName + " as " +
            "SELECT ID, ID2 AS SIID, ID1 AS ForeignID, Table1 AS ForeignTable ,Reason " +
            "FROM Linker " +
            "WHERE table2 = '[ServiceIncident]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
            "[queued] IS NULL) " +
            "UNION " +
            "SELECT ID, ID1 AS SIID, ID2 AS ForeignID, Table2 AS ForeignTable,Reason " +
            "FROM Linker " +
            "WHERE table1 = '[ServiceIncident]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
            "[queued] IS NULL)";
            Sql.Execute(strSQl);
        }

        public void DropView()
        {
            DropView(TContext.Current.DbConfig.CurrentConnectionSpec);
        }

        /// <summary>
        /// Two literal-named drops on Access, or one drop by DatabaseTableName otherwise.
        /// </summary>
        public void DropView(string connectionSpec)
        {
            if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == Core.eDatabaseType.Access)
            {
                String strSQl1 = "drop view [VSILinker1]";
                Sql.Execute(strSQl1, false);
                String strSQl2 = "drop view [VSILinker2]";
                Sql.Execute(strSQl2, false);
                return;
            }
            String strSQl;
            strSQl = "drop view " + DatabaseTableName;
            Sql.Execute(strSQl, false);
        }
    }

    /// <summary>
    /// Maps audit records: a message, a description, a Table name with a TableID, and the user who
    /// added the entry. Unlike the linkers, it is not a view and has no create/drop SQL.
    /// </summary>
    [XClassMapping(TypeName = "Audit", DatabaseTable = "Audit")]
    public class XAudit : XBase
    {
        protected override string GetDatabaseTableName
        {
            // The table name is read from the metadata entry for TAudit, not for XAudit, so this
            // class reads whatever table TAudit is mapped to.
            get { return TConst.ObjectMetadata[typeof(TAudit)].DatabaseTable; }
        }

        public override Garrora.Search.TSearch GetSearchObject()
        {
            return new Garrora.Search.TAuditSearch();
        }

        [XField("Message")]
        public string Message { get; private set; }

        [XField("Description")]
        public string Description { get; private set; }

        /// <summary>
        /// Returns an empty string when AddedUser was not loaded; otherwise returns that user's
        /// DisplayName.
        /// </summary>
        [XPropertyDependency("AddedUser", new string[] { "DisplayName" })]
        public string AddedUserName
        {
            get
            {
                if (AddedUser != null)
                    return AddedUser.DisplayName;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Set by BuildResultSpecific under the name "AddedUser". It is null until then, and
        /// AddedUserName tests for that.
        /// </summary>
        [XForeignKey("User", "ID", "AddedUserID", eXReadOption.NONE_UseWithCare)]
        public XUser AddedUser { get; private set; }

        [XField("TableID")]
        public int TableID { get; private set; }

        [XField("Table")]
        public string Table { get; private set; }

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // Loads the adding user into AddedUser; the string must match that property's name.
            this.ReadSingleton<XAudit, XUser>(path, stuff, "AddedUser", true);
        }
        /// <summary>
        /// Copies Message, Description, TableID and Table by field name. Other names are skipped,
        /// and dr must be positioned on a row.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (var value in nonXBaseFieldItems)
            {
                switch (value.FieldName)
                {
                    case "Message":
                        Message = XAssignValue(this.Message, dr[value.Ordinal]);
                        break;

                    case "Description":
                        Description = XAssignValue(this.Description, dr[value.Ordinal]);
                        break;

                    case "TableID":
                        TableID = XAssignValue(this.TableID, dr[value.Ordinal]);
                        break;

                    case "Table":
                        Table = XAssignValue(this.Table, dr[value.Ordinal]);
                        break;
                }
            }
        }
    }
}
