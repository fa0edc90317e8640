/*
 * Exposes purchase invoice links as read-only rows of a database view built over the Linker table,
 * where an invoice may sit on either side of a link. LoadDataSpecific copies the four plain
 * columns from a reader, BuildResultSpecific then reads the left-joined PurchaseInvoice, and the
 * PI-prefixed properties pass its values through, falling back to null or an empty string when the
 * join found nothing. CreateView and DropView share one branch on the connection's database type.
 * Access gets two half views with fixed names, and any other database gets one UNION view named by
 * DatabaseTableName. Dropping with the same connection spec used for creation makes the same
 * branch run, so the same view names are removed.
 */
using Garrora.Data.SchemaManagement.Schemas;
using Garrora.Data.X.Interfaces;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data.X
{
    /// <summary>
    /// Database view record linking purchase invoices to other records. It is built from Linker
    /// rows where the invoice is on either side of the link.
    /// </summary>
    public class XVPILinker : XBase, IXView
    {
        /// <summary>
        /// Both the table name and the view name come from the metadata for this class, not from a
        /// T-type.
        /// </summary>
        protected override string GetDatabaseTableName => DatabaseTableName;

        /// <summary>
        /// Static, so the view can be named without a loaded record. The name is looked up in
        /// TConst.ObjectMetadata on every read.
        /// </summary>
        public static string DatabaseTableName => TConst.ObjectMetadata[typeof(XVPILinker)].DatabaseTable;

        public SchemaBase GetSchema()
        {
            // The schema is typed on this view class itself, matching the metadata lookup above.
            return new XViewSchema<XVPILinker>();
        }

        public override Search.TSearch GetSearchObject()
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Holds the invoice ID whichever Linker side the invoice came from. It is also the local
        /// key of the PurchaseInvoice join.
        /// </summary>
        [XField("PIID")]
        public int PIID { get; private set; }

        /// <summary>
        /// The ID of the record at the other end of the link, taken from ID1 or ID2, whichever is
        /// not the invoice.
        /// </summary>
        [XField("ForeignID")]
        public int ForeignID { get; private set; }

        /// <summary>
        /// Holds the raw Table1 or Table2 value of the other side, with whatever brackets the
        /// Linker row stores.
        /// </summary>
        [XField("ForeignTable")]
        public string ForeignTable { get; private set; }

        [XField("Reason")]
        public string Reason { get; private set; }

        /// <summary>
        /// A left join with the Active option, so a missing or inactive invoice leaves this
        /// property null instead of dropping the view row.
        /// </summary>
        [XForeignKey("PurchaseInvoice", "ID", "PIID", eXReadOption.Active, eXJoinType.LEFT, "")]
        public XPurchaseInvoice PurchaseInvoice { get; private set; }

        [XPropertyDependency("PurchaseInvoice", "ProjectNumber")]
        public string PIProjectNumber
        {
            get
            {
                if (PurchaseInvoice != null)
                {
                    return PurchaseInvoice.ProjectNumber;
                }
                else
                {
                    // String properties fall back to an empty string, while value properties below
                    // fall back to null.
                    return string.Empty;
                }
            }
        }

        [XPropertyDependency("PurchaseInvoice", "ExchangeRate")]
        public decimal? PIExchangeRate
        {
            get
            {
                if (PurchaseInvoice != null)
                {
                    return PurchaseInvoice.ExchangeRate;
                }
                else
                {
                    // Null here means no invoice was joined.
                    return null;
                }
            }
        }

        [XPropertyDependency("PurchaseInvoice", "CurrencyID")]
        public int? PICurrencyID
        {
            get
            {
                if (PurchaseInvoice != null)
                {
                    return PurchaseInvoice.CurrencyID;
                }
                else
                {
                    return null;
                }
            }
        }

        [XPropertyDependency("PurchaseInvoice", "Currency")]
        public XCurrency PICurrency
        {
            get
            {
                if (PurchaseInvoice != null)
                {
                    return PurchaseInvoice.Currency;
                }
                else
                {
                    return null;
                }
            }
        }

        [XPropertyDependency("PurchaseInvoice", "Total")]
        public decimal? PITotal
        {
            get
            {
                if (PurchaseInvoice != null)
                {
                    // The net total as the invoice reports it. PITotalGross adds tax on top of it.
                    return PurchaseInvoice.Total;
                }
                else
                {
                    return null;
                }
            }
        }

        [XPropertyDependency("PurchaseInvoice", "TotalTax")]
        public decimal? PITotalTax
        {
            get
            {
                if (PurchaseInvoice != null)
                {
                    return PurchaseInvoice.TotalTax;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Net plus tax. If either value is null, the sum is null.
        /// </summary>
        [XPropertyDependency("PurchaseInvoice", "Total", "TotalTax")]
        public decimal? PITotalGross
        {
            get
            {
                // Total 100 plus TotalTax 20 gives 120.
                if (PurchaseInvoice != null)
                {
                    return PurchaseInvoice.Total + PurchaseInvoice.TotalTax;
                }
                else
                {
                    // With no invoice the result is null, the same as when either component is
                    // null, so callers can't tell the two cases apart.
                    return null;
                }
            }
        }

        [XPropertyDependency("PurchaseInvoice", "InvoiceRef")]
        public string PIInvoiceRef
        {
            get
            {
                if (PurchaseInvoice != null)
                {
                    return PurchaseInvoice.InvoiceRef;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        [XPropertyDependency("PurchaseInvoice", "PurchaseCreditRefs")]
        public string PurchaseCreditRefs
        {
            get
            {
                if (PurchaseInvoice != null)
                {
                    return PurchaseInvoice.PurchaseCreditRefs;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        [XPropertyDependency("PurchaseInvoice", "InvoiceDate")]
        public System.DateTime? PIInvoiceDate
        {
            get
            {
                if (PurchaseInvoice != null)
                {
                    return PurchaseInvoice.InvoiceDate;
                }
                else
                {
                    return null;
                }
            }
        }

        [XPropertyDependency("PurchaseInvoice", "PostedAccounts")]
        public bool? PIPostedAccounts
        {
            get
            {
                if (PurchaseInvoice != null)
                {
                    return PurchaseInvoice.PostedAccounts;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The dependency names the invoice's own property, PurchaseCreditTotalNettNativeCurrency,
        /// not this renamed one. The same holds for the two credit totals below.
        /// </summary>
        [XPropertyDependency("PurchaseInvoice", "PurchaseCreditTotalNettNativeCurrency")]
        public decimal? PITotalCreditNettNativeCurrency
        {
            get
            {
                if (PurchaseInvoice != null)
                {
                    return PurchaseInvoice.PurchaseCreditTotalNettNativeCurrency;
                }
                else
                {
                    return null;
                }
            }
        }

        [XPropertyDependency("PurchaseInvoice", "PurchaseCreditTotalGrossNativeCurrency")]
        public decimal? PITotalCreditGrossNativeCurrency
        {
            get
            {
                if (PurchaseInvoice != null)
                {
                    return PurchaseInvoice.PurchaseCreditTotalGrossNativeCurrency;
                }
                else
                {
                    return null;
                }
            }
        }

        [XPropertyDependency("PurchaseInvoice", "PurchaseCreditTotalTaxNativeCurrency")]
        public decimal? PITotalCreditTaxNativeCurrency
        {
            get
            {
                if (PurchaseInvoice != null)
                {
                    return PurchaseInvoice.PurchaseCreditTotalTaxNativeCurrency;
                }
                else
                {
                    return null;
                }
            }
        }

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // The only join this record reads. Without this call PurchaseInvoice stays null and
            // every PI property returns its fallback.
            this.ReadSingleton<XVPILinker, XPurchaseInvoice>(path, stuff, "PurchaseInvoice", true);
        }

        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            // Only field names with a case below are assigned. Any other item is skipped, and a
            // column missing from the list leaves its property at its default of 0 or null.
            foreach (var fi in nonXBaseFieldItems)
            {
                switch (fi.FieldName)
                {
                    // Each case label has to match the XField name on its property exactly.
                    case "PIID":
                        PIID = XAssignValue(PIID, dr[fi.Ordinal]);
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

        /// <summary>
        /// Runs against the current connection using the default flavour value.
        /// </summary>
        public void CreateView()
        {
            // The current context's connection spec also decides which branch CreateView takes.
            CreateView(TContext.Current.DbConfig.CurrentConnectionSpec, default(Core.eMajorFlavour));
        }

        /// <summary>
        /// First half of the view: rows where the purchase invoice is on the "2" side. ID2 becomes
        /// PIID and ID1 becomes the other record.
        /// </summary>
        public void CreateView1(string connectionSpec, Core.eMajorFlavour majorFlavour)
        {
            // Only links that are not deleted, not archived and not draft are included. A null
            // queued flag counts the same as 0.
            string StatementView = "" +
                "create view " + "[VPILinker1] as " +
                "SELECT ID, ID2 AS PIID, ID1 AS ForeignID, Table1 AS ForeignTable , Reason " +
                "FROM Linker " +
                "WHERE table2 = '[PurchaseInvoice]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR [queued] IS NULL) ";
            // The name VPILinker1 is fixed here and not read from metadata. DropView removes it by
            // the same literal name.
            Sql.Execute(StatementView);
        }

        /// <summary>
        /// Second half of the view: rows where the invoice is on the "1" side. The ID columns are
        /// swapped so that PIID always holds the invoice.
        /// </summary>
        public void CreateView2(string connectionSpec, Core.eMajorFlavour majorFlavour)
        {
            // The second half swaps the table columns as well as the IDs. A row with ID1 5, Table1
            // '[PurchaseInvoice]', ID2 9 and Table2 T gives PIID 5, ForeignID 9 and ForeignTable
            // T.
            string StatementView = "" +
                "create view " + "[VPILinker2] as " +
                "SELECT ID, ID1 AS PIID, ID2 AS ForeignID, Table2 AS ForeignTable, Reason " +
                "FROM Linker " +
                "WHERE table1 = '[PurchaseInvoice]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR [queued] IS NULL)";
            Sql.Execute(StatementView);
        }

        public void CreateView(string connectionSpec, Core.eMajorFlavour majorFlavour)
        {
            // On Oracle this creates two separate views instead of one union view. DropView has to
            // mirror this branch.
            if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == Core.eDatabaseType.Access)
            {
                // On Access no view named DatabaseTableName is created. Only VPILinker1 and
                // VPILinker2 exist, and they are created in this order.
                CreateView1(connectionSpec, majorFlavour);
                CreateView2(connectionSpec, majorFlavour);
            }
            else
            {
                // UNION keeps the two sides together in a single view. It also removes duplicate
                // rows, and because ID is selected, only rows that are identical in every column
                // are merged.
                string StatementView = "" +
                    "create view " + DatabaseTableName + " as " +
                    "SELECT ID, ID2 AS PIID, ID1 AS ForeignID, Table1 AS ForeignTable, Reason " +
                    "FROM Linker " +
                    "WHERE table2 = '[PurchaseInvoice]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR [queued] IS NULL) " +
                    "UNION " +
                    "SELECT ID, ID1 AS PIID, ID2 AS ForeignID, Table2 AS ForeignTable ,Reason " +
                    "FROM Linker " +
                    "WHERE table1 = '[PurchaseInvoice]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR [queued] IS NULL)";
                // A Linker row with the invoice on both sides matches both selects. Its two rows
                // differ in PIID and ForeignID unless ID1 equals ID2, so it appears twice.
                Sql.Execute(StatementView);
            }
        }

        public void DropView()
        {
            // Uses the current context's connection spec, so the Access check reads that context's
            // database type.
            DropView(TContext.Current.DbConfig.CurrentConnectionSpec);
        }

        /// <summary>
        /// Drop errors are ignored, so dropping a view that doesn't exist does nothing.
        /// </summary>
        public void DropView(string connectionSpec)
        {
            // Repeats CreateView's database type test. Dropping under a connection spec of another
            // type would target the other set of view names.
            if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == Core.eDatabaseType.Access)
            {
                // Both Oracle views are dropped separately. The second drop still runs if the
                // first one fails.
                Sql.Execute("drop view [VPILinker1]", exceptionOnError: false);
                Sql.Execute("drop view [VPILinker2]", exceptionOnError: false);
            }
            else
            {
                // Outside Access only the single metadata-named view is dropped.
                Sql.Execute("drop view " + DatabaseTableName, exceptionOnError: false);
            }
        }
    }
}
