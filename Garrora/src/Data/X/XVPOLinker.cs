/*
 * Reads purchase order links from a database view over the Linker table, which holds a link's two
 * ends as ID1/Table1 and ID2/Table2 in either order. The view normalises each link so POID is the
 * purchase order side and ForeignID and ForeignTable the other side. It leaves out deleted,
 * archived, draft and queued rows. CreateView and DropView build and remove it, as two views on
 * Access and as one UNION view elsewhere. After loading, BuildResultSpecific reads the linked
 * purchase order, and the accessors expose its numbers, references and totals.
 */
using System.Collections.Generic;
using System.Data.Common;

using Core;
using Garrora.Data.SchemaManagement.Schemas;
using Garrora.Data.X.Interfaces;
using Garrora.Search;

namespace Garrora.Data.X
{
    public class XVPOLinker : XBase, IVLinker, IXView
    {
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        /// <summary>
        /// Name of the single non-Access view; the Access views are named by literals in
        /// CreateView1 and CreateView2 and do not follow this value.
        /// </summary>
        public static string DatabaseTableName => TConst.ObjectMetadata[typeof(XVPOLinker)].DatabaseTable;

        public SchemaBase GetSchema()
        {
            return new XViewSchema<XVPOLinker>();
        }

        public override TSearch GetSearchObject()
        {
            return new VPOLinkerSearch();
        }

        #region DB fields

        [XField("POID")]
        public int POID { get; private set; }

        [XField("ForeignID")]
        public int ForeignID { get; private set; }

        [XField("ForeignTable")]
        public string ForeignTable { get; private set; }

        [XField("Reason")]
        public string Reason { get; private set; }


        #endregion

        #region child objects

        [XForeignKey("PurchaseOrder", "ID", "POID", eXReadOption.Active, eXJoinType.LEFT, "")]
        public XPurchaseOrder PurchaseOrder { get; private set; }

        #endregion

        #region convenience accessors to child objects
        /// <summary>
        /// Every accessor below yields null when PurchaseOrder was not loaded, including the two
        /// reference strings, which do not fall back to an empty string.
        /// </summary>
        [XPropertyDependency("PurchaseOrder", nameof(XPurchaseOrder.PONumber))]
        public int? PONumber { get { if (PurchaseOrder != null) { return PurchaseOrder.PONumber; } else { return null; } } }

        [XPropertyDependency("PurchaseOrder", nameof(XPurchaseOrder.PurchaseInvoiceNumber))]
        public string PIInvoiceRefs { get { if (PurchaseOrder != null) { return PurchaseOrder.PurchaseInvoiceNumber; } else { return null; } } }

        [XPropertyDependency("PurchaseOrder", nameof(XPurchaseOrder.PurchaseCreditRef))]
        public string PurchaseCreditRefs { get { if (PurchaseOrder != null) { return PurchaseOrder.PurchaseCreditRef; } else { return null; } } }

        [XPropertyDependency("PurchaseOrder", nameof(XPurchaseOrder.PITotalNativeCurrency))]
        public decimal? PITotalNativeCurrency { get { if (PurchaseOrder != null) { return PurchaseOrder.PITotalNativeCurrency; } else { return null; } } }

        [XPropertyDependency("PurchaseOrder", nameof(XPurchaseOrder.PITotalGrossNativeCurrency))]
        public decimal? PITotalGrossNativeCurrency { get { if (PurchaseOrder != null) { return PurchaseOrder.PITotalGrossNativeCurrency; } else { return null; } } }

        [XPropertyDependency("PurchaseOrder", nameof(XPurchaseOrder.Total))]
        public decimal? POTotal { get { if (PurchaseOrder != null) { return PurchaseOrder.Total; } else { return null; } } }

        /// <summary>
        /// Gross is the order's Total plus TotalTax, so 100 plus 20 gives 120. The attribute lists
        /// both members because the getter reads both.
        /// </summary>
        [XPropertyDependency("PurchaseOrder", nameof(XPurchaseOrder.Total), nameof(XPurchaseOrder.TotalTax))]
        public decimal? POTotalGross { get { if (PurchaseOrder != null) { return PurchaseOrder.Total + PurchaseOrder.TotalTax; } else { return null; } } }

        [XPropertyDependency("PurchaseOrder", nameof(XPurchaseOrder.ExchangeRate))]
        public decimal? POExchangeRate { get { if (PurchaseOrder != null) { return PurchaseOrder.ExchangeRate; } else { return null; } } }

        [XPropertyDependency("PurchaseOrder", nameof(XPurchaseOrder.Currency))]
        public XCurrency POCurrency { get { if (PurchaseOrder != null) { return PurchaseOrder.Currency; } else { return null; } } }

        [XPropertyDependency("PurchaseOrder", nameof(XPurchaseOrder.CurrencyID))]
        public int? POCurrencyID { get { if (PurchaseOrder != null) { return PurchaseOrder.CurrencyID; } else { return null; } } }
        #endregion

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // The name must match the PurchaseOrder property so the base class can attach the
            // order.
            ReadSingleton<XVPOLinker, XPurchaseOrder>(path, stuff, "PurchaseOrder", true);
        }

        /// <summary>
        /// The column names come from the view's aliases; a name without a case is passed over.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (FieldItem f in nonXBaseFieldItems)
            {
                switch (f.FieldName)
                {
                    case "POID":
                        POID = XAssignValue(POID, dr[f.Ordinal]);
                        break;
                    case "ForeignID":
                        ForeignID = XAssignValue(ForeignID, dr[f.Ordinal]);
                        break;
                    case "ForeignTable":
                        ForeignTable = XAssignValue(ForeignTable, dr[f.Ordinal]);
                        break;
                    case "Reason":
                        Reason = XAssignValue(Reason, dr[f.Ordinal]);
                        break;
                }
            }
        }

        #region View Management

        /// <summary>
        /// Uses the current context's connection spec and eMajorFlavour.UNKNOWN.
        /// </summary>
        public void CreateView()
        {
            CreateView(TContext.Current.DbConfig.CurrentConnectionSpec, eMajorFlavour.UNKNOWN);
        }

        /// <summary>
        /// Access half for links whose second end is a purchase order. ID1=5, Table1='[Job]',
        /// ID2=30 becomes POID 30, ForeignID 5 and ForeignTable '[Job]'.
        /// </summary>
        public void CreateView1(string connectionSpec, eMajorFlavour majorFlavour)
        {
            Sql.Execute("create view [VPOLinker1] as " +
                "SELECT ID, ID2 AS POID, ID1 AS ForeignID, Table1 AS ForeignTable,Reason " +
                "FROM Linker " +
                "WHERE table2 = '[PurchaseOrder]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR [queued] IS NULL) ");
        }

        /// <summary>
        /// Mirror of CreateView1 with ID1 and ID2 swapped, for links whose first end is the
        /// purchase order.
        /// </summary>
        public void CreateView2(string connectionSpec, eMajorFlavour majorFlavour)
        {
            Sql.Execute("create view [VPOLinker2] as " +
                "SELECT ID, ID1 AS POID, ID2 AS ForeignID, Table2 AS ForeignTable,Reason " +
                "FROM Linker " +
                "WHERE table1 = '[PurchaseOrder]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR [queued] IS NULL)");
        }

        /// <summary>
        /// Chooses the layout from the database type of the given connection spec. In the UNION
        /// view a link between two purchase orders satisfies both halves and appears once from each
        /// side. If both IDs are equal, UNION merges the identical rows into one.
        /// </summary>
        public void CreateView(string connectionSpec, eMajorFlavour majorFlavour)
        {
            if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == eDatabaseType.Access)
            {
                CreateView1(connectionSpec, majorFlavour);
                CreateView2(connectionSpec, majorFlavour);
            }
            else
            {
                Sql.Execute("create view " + DatabaseTableName + " as " +
                "SELECT ID, ID2 AS POID, ID1 AS ForeignID, Table1 AS ForeignTable, Reason " +
                "FROM Linker " +
                "WHERE table2 = '[PurchaseOrder]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR [queued] IS NULL) " +
                "UNION " +
                "SELECT ID, ID1 AS POID, ID2 AS ForeignID, Table2 AS ForeignTable, Reason " +
                "FROM Linker " +
                "WHERE table1 = '[PurchaseOrder]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR [queued] IS NULL)");
            }
        }

        /// <summary>
        /// Drops the views for the current context's connection spec.
        /// </summary>
        public void DropView()
        {
            DropView(TContext.Current.DbConfig.CurrentConnectionSpec);
        }

        /// <summary>
        /// Must choose the same branch as CreateView, so that the Access pair or the single view is
        /// the one removed.
        /// </summary>
        public void DropView(string connectionSpec)
        {
            if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == eDatabaseType.Access)
            {
                Sql.Execute("drop view [VPOLinker1]", false);
                Sql.Execute("drop view [VPOLinker2]", false);
            }
            else
            {
                Sql.Execute("drop view " + DatabaseTableName, false);
            }
        }
        #endregion
    }
}
