/*
 * Reads purchase order item links from a database view built over the Linker table, where a link
 * stores its two ends as ID1/Table1 and ID2/Table2 in either order. The view always puts the
 * purchase order item side in POItemID and the other side in ForeignID and ForeignTable. It leaves
 * out deleted, archived, draft and queued links. CreateView and DropView build and remove it, as
 * two separate views on Access and as one UNION view otherwise. After loading, BuildResultSpecific
 * attaches the purchase order item, and the accessors expose its figures.
 */
using System.Collections.Generic;
using System.Data.Common;

using Core;
using Garrora.Data.SchemaManagement.Schemas;
using Garrora.Data.X.Interfaces;

namespace Garrora.Data.X
{
    public class XVPOItemLinker : XBase, IXView
    {
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        /// <summary>
        /// The non-Access view is named from this metadata value, while the Access views use fixed
        /// names, so changing it affects only the single-view path.
        /// </summary>
        public static string DatabaseTableName => TConst.ObjectMetadata[typeof(XVPOItemLinker)].DatabaseTable;

        public SchemaBase GetSchema()
        {
            return new XViewSchema<XVPOItemLinker>();
        }

        #region DB fields

        [XField("POItemID")]
        public int POItemID { get; private set; }

        [XField("ForeignID")]
        public int ForeignID { get; private set; }

        [XField("ForeignTable")]
        public string ForeignTable { get; private set; }

        [XField("Reason")]
        public string Reason { get; private set; }

        #endregion

        #region child objects

        [XForeignKey("PurchaseOrderItem", "ID", "POItemID", eXReadOption.Active, eXJoinType.LEFT, "")]
        public XPurchaseOrderItem PurchaseOrderItem { get; private set; }

        #endregion

        #region convenience accessors to child objects

        /// <summary>
        /// Each accessor below returns null when no purchase order item was loaded, except
        /// FullPONumber, which returns an empty string.
        /// </summary>
        [XPropertyDependency("PurchaseOrderItem", nameof(XPurchaseOrderItem.TotalNativeCurrency))]
        public decimal? TotalNativeCurrency { get { if (PurchaseOrderItem != null) { return PurchaseOrderItem.TotalNativeCurrency; } else { return null; } } }

        [XPropertyDependency("PurchaseOrderItem", nameof(XPurchaseOrderItem.POCurrencyID))]
        public int? POCurrencyID { get { if (PurchaseOrderItem != null) { return PurchaseOrderItem.POCurrencyID; } else { return null; } } }

        [XPropertyDependency("PurchaseOrderItem", nameof(XPurchaseOrderItem.PurchaseOrderID))]
        public int? POID { get { if (PurchaseOrderItem != null) { return PurchaseOrderItem.PurchaseOrderID; } else { return null; } } }

        [XPropertyDependency("PurchaseOrderItem", nameof(XPurchaseOrderItem.POExchangeRate))]
        public decimal? POExchangeRate { get { if (PurchaseOrderItem != null) { return PurchaseOrderItem.POExchangeRate; } else { return null; } } }

        [XPropertyDependency("PurchaseOrderItem", nameof(XPurchaseOrderItem.PurchaseOrderNumber))]
        public int? PONumber { get { if (PurchaseOrderItem != null) { return PurchaseOrderItem.PurchaseOrderNumber; } else { return null; } } }

        [XPropertyDependency("PurchaseOrderItem", nameof(XPurchaseOrderItem.FullPurchaseOrderNumber))]
        public string FullPONumber { get { if (PurchaseOrderItem != null) { return PurchaseOrderItem.FullPurchaseOrderNumber; } else { return string.Empty; } } }

        #endregion

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // The string must match the PurchaseOrderItem property so the base class can fill it.
            ReadSingleton<XVPOItemLinker, XPurchaseOrderItem>(path, stuff, "PurchaseOrderItem", true);
        }

        /// <summary>
        /// The column names come from the view's aliases; a field name with no case is skipped.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (FieldItem f in nonXBaseFieldItems)
            {
                switch (f.FieldName)
                {
                    case "POItemID":
                        POItemID = XAssignValue(POItemID, dr[f.Ordinal]);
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
        /// Access half for links whose second end is a purchase order item. For ID1=7,
        /// Table1='[Job]', ID2=42 it yields POItemID 42, ForeignID 7 and ForeignTable '[Job]'. A
        /// NULL queued flag counts as not queued.
        /// </summary>
        public void CreateView1(string connectionSpec, eMajorFlavour majorFlavour)
        {
            Sql.Execute("create view [VPOItemLinker1] as " +
                "SELECT ID, ID2 AS POItemID, ID1 AS ForeignID, Table1 AS ForeignTable, Reason " +
                "FROM Linker " +
                "WHERE table2 = '[PurchaseOrderItem]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR [queued] IS NULL) ");
        }

        /// <summary>
        /// Mirror of CreateView1 with ID1 and ID2 swapped, covering links whose first end is the
        /// purchase order item.
        /// </summary>
        public void CreateView2(string connectionSpec, eMajorFlavour majorFlavour)
        {
            Sql.Execute("create view [VPOItemLinker2] as " +
                "SELECT ID, ID1 AS POItemID, ID2 AS ForeignID, Table2 AS ForeignTable,Reason " +
                "FROM Linker " +
                "WHERE table1 = '[PurchaseOrderItem]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR [queued] IS NULL)");
        }

        /// <summary>
        /// The database type is looked up for the given connection spec. The UNION form combines
        /// both directions in one view. A link between two purchase order items matches both halves
        /// and appears twice with its IDs swapped; if the two IDs are equal, UNION keeps a single
        /// row.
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
                "SELECT ID, ID2 AS POItemID, ID1 AS ForeignID, Table1 AS ForeignTable,Reason " +
                "FROM Linker " +
                "WHERE table2 = '[PurchaseOrderItem]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR [queued] IS NULL) " +
                "UNION " +
                "SELECT ID, ID1 AS POItemID, ID2 AS ForeignID, Table2 AS ForeignTable, Reason " +
                "FROM Linker " +
                "WHERE table1 = '[PurchaseOrderItem]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR [queued] IS NULL)");
            }
        }

        public void DropView()
        {
            DropView(TContext.Current.DbConfig.CurrentConnectionSpec);
        }

        /// <summary>
        /// Drops whichever views CreateView makes for the same database type, so both methods must
        /// choose the branch the same way.
        /// </summary>
        public void DropView(string connectionSpec)
        {
            if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == eDatabaseType.Access)
            {
                Sql.Execute("drop view [VPOItemLinker1]", false);
                Sql.Execute("drop view [VPOItemLinker2]", false);
            }
            else
            {
                Sql.Execute("drop view " + DatabaseTableName, false);
            }
        }

        #endregion
    }
}
