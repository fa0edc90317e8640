/*
 * Defines a database view over the Linker table that shows each link involving a purchase invoice
 * item from that item's side, and maps rows of the view onto read-only objects. A Linker row may
 * hold the item at either end, so the view reads both directions. PIItemID holds the item's ID,
 * and ForeignID with ForeignTable holds the other end. CreateView and DropView build and remove
 * the view: two separate views on Access and one UNION view elsewhere. LoadDataSpecific and
 * BuildResultSpecific then read rows and the joined invoice item.
 */
using Garrora.Data.SchemaManagement.Schemas;
using Garrora.Data.X.Interfaces;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data.X
{
    public class XVPIItemLinker : XBase, IXView
    {
        /// <summary>
        /// Outside Access, CreateView and DropView use this same registered name, so the view they
        /// create or drop is the one that reads go to.
        /// </summary>
        protected override string GetDatabaseTableName =>  DatabaseTableName;
        public static string DatabaseTableName => TConst.ObjectMetadata[typeof(XVPIItemLinker)].DatabaseTable;

        public SchemaBase GetSchema()
        {

            return new XViewSchema<XVPIItemLinker>();
        }

        public override Search.TSearch GetSearchObject()
        {
            throw new System.NotImplementedException();
        }

        [XField("PIItemID")]
        public int PIItemID { get; private set; }

        [XField("ForeignID")]
        public int ForeignID { get; private set; }

        [XField("ForeignTable")]
        public string ForeignTable { get; private set; }

        [XField("Reason")]
        public string Reason { get; private set; }

        [XForeignKey("PurchaseInvoiceItem", "ID", "PIItemID", eXReadOption.Active, eXJoinType.LEFT, "")]
        public XPurchaseInvoiceItem PurchaseInvoiceItem { get; private set; }

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            this.ReadSingleton<XVPIItemLinker, XPurchaseInvoiceItem>(path, stuff, "PurchaseInvoiceItem", true);
        }

        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (FieldItem fi in nonXBaseFieldItems)
            {
                switch (fi.FieldName)
                {
                    case "PIItemID":
                        PIItemID = XAssignValue(PIItemID, dr[fi.Ordinal]);
                        break;

                    case "ForeignID":
                        ForeignID = XAssignValue(ForeignID, dr[fi.Ordinal]);
                        break;

                    case "ForeignTable":
                        ForeignTable = XAssignValue(ForeignTable, dr[fi.Ordinal]);
                        break;

                    case "Reason":
                        Reason = XAssignValue(Reason, dr[fi.Ordinal]);
                        break;
                }
            }
        }

        public void CreateView()
        {
            CreateView(TContext.Current.DbConfig.CurrentConnectionSpec, default(Core.eMajorFlavour));
        }

        /// <summary>
        /// Builds the half where the invoice item is the second end of the link, so ID2 becomes
        /// PIItemID and ID1 with Table1 becomes the foreign end. A row passes only if it is not
        /// deleted, archived or a draft, and its queued value is 0 or NULL.
        /// </summary>
        public void CreateView1(string connectionSpec, Core.eMajorFlavour majorFlavour)
        {
            string StatementView = "" +
                "create view " + "[VPIItemLinker1] as " +
                "SELECT ID, ID2 AS PIItemID, ID1 AS ForeignID, Table1 AS ForeignTable, Reason " +
                "FROM Linker " +
                "WHERE table2 = '[PurchaseInvoiceItem]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR [queued] IS NULL) ";
            Sql.Execute(StatementView);
        }

        /// <summary>
        /// Mirror of CreateView1 for rows where the invoice item is the first end: ID1 becomes
        /// PIItemID, and ID2 with Table2 becomes the foreign end.
        /// </summary>
        public void CreateView2(string connectionSpec, Core.eMajorFlavour majorFlavour)
        {
            string StatementView = "" +
                "create view " + "[VPIItemLinker2] as " +
                "SELECT ID, ID1 AS PIItemID, ID2 AS ForeignID, Table2 AS ForeignTable , Reason " +
                "FROM Linker " +
                "WHERE table1 = '[PurchaseInvoiceItem]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR [queued] IS NULL)";
            Sql.Execute(StatementView);
        }

        public void CreateView(string connectionSpec, Core.eMajorFlavour majorFlavour)
        {
            if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == Core.eDatabaseType.Access)
            {
                CreateView1(connectionSpec, majorFlavour);
                CreateView2(connectionSpec, majorFlavour);
            }
            else
            {
                // UNION removes rows that are exact duplicates across both halves. A Linker row
                // whose two ends are both purchase invoice items can come from both halves, with
                // PIItemID and ForeignID swapped.
                string StatementView = "" +
                    "create view " + DatabaseTableName + " as " +
                    "SELECT ID, ID2 AS PIItemID, ID1 AS ForeignID, Table1 AS ForeignTable , Reason " +
                    "FROM Linker " +
                    "WHERE table2 = '[PurchaseInvoiceItem]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR [queued] IS NULL) " +
                    "UNION " +
                    "SELECT ID, ID1 AS PIItemID, ID2 AS ForeignID, Table2 AS ForeignTable ,Reason " +
                    "FROM Linker " +
                    "WHERE table1 = '[PurchaseInvoiceItem]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR [queued] IS NULL)";
                Sql.Execute(StatementView);
            }
        }

        public void DropView()
        {
            DropView(TContext.Current.DbConfig.CurrentConnectionSpec);
        }

        /// <summary>
        /// Drops whatever CreateView makes for the same database type: the two named views on
        /// Access, or the single registered view elsewhere.
        /// </summary>
        public void DropView(string connectionSpec)
        {
            if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == Core.eDatabaseType.Access)
            {
                Sql.Execute("drop view [VPIItemLinker1]", exceptionOnError: false);
                Sql.Execute("drop view [VPIItemLinker2]", exceptionOnError: false);
            }
            else
            {
                Sql.Execute("drop view " + DatabaseTableName, exceptionOnError: false);
            }
        }
    }
}
