/*
 * Presents sales-order links as rows of a database view and builds or drops that view. Reading
 * follows the pattern of the other X classes: LoadDataSpecific copies the four view columns,
 * BuildResultSpecific loads SalesOrder through the SOID foreign key, and the SO* properties read
 * from that order. CreateView and DropView choose by the database type of the given connection.
 * Access gets two views, VSOLinker1 and VSOLinker2, while any other type gets one UNION view named
 * by DatabaseTableName.
 */
using Garrora.Data.SchemaManagement.Schemas;
using Garrora.Data.X.Interfaces;
using Garrora.Search;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data.X
{
    /// <summary>
    /// Read-only view over Linker rows where either side is a SalesOrder. It normalises them so
    /// that SOID is always the sales-order end and ForeignID/ForeignTable is the other end.
    /// </summary>
    public class XVSOLinker : XBase, IVLinker, IXView
    {
        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        /// <summary>
        /// Static, so the name the reader queries and the name CreateView and DropView use in SQL
        /// come from one metadata entry.
        /// </summary>
        public static string DatabaseTableName
        {
            get { return TConst.ObjectMetadata[typeof(XVSOLinker)].DatabaseTable; }
        }

        public SchemaBase GetSchema()
        {
            return new XViewSchema<XVSOLinker>();
        }

        public override TSearch GetSearchObject()
        {
            return new VSOLinkerSearch();
        }

        [XField("SOID")]
        public int SOID { get; private set; }

        [XField("ForeignID")]
        public int ForeignID { get; private set; }

        [XField("ForeignTable")]
        public string ForeignTable { get; private set; }

        [XField("Reason")]
        public string Reason { get; private set; }

        /// <summary>
        /// The join reads only active sales orders. With the default LEFT join, a link to an
        /// inactive or missing order still loads, with SalesOrder left null.
        /// </summary>
        [XForeignKey("SalesOrder", "ID", "SOID", eXReadOption.Active)]
        public XSalesOrder SalesOrder { get; private set; }

        /// <summary>
        /// All the SO* properties return null when the sales order was not loaded, for example when
        /// it is inactive under eXReadOption.Active.
        /// </summary>
        [XPropertyDependency(nameof(SalesOrder), "SONumber")]
        public int? SONumber
        {
            get
            {
                if (SalesOrder != null)
                {
                    return SalesOrder.SONumber;
                }
                else
                {
                    return null;
                }
            }
        }

        [XPropertyDependency(nameof(SalesOrder), "Total")]
        public decimal? SOTotal
        {
            get
            {
                if (SalesOrder != null)
                {
                    return SalesOrder.Total;
                }
                else
                {
                    return null;
                }

            }
        }

        [XPropertyDependency(nameof(SalesOrder), "Total", "TotalTax")]
        public decimal? SOTotalGross
        {
            get
            {
                if (SalesOrder != null)
                {
                    // Gross is net plus tax. For example, Total 100 with TotalTax 20 gives 120.
                    return SalesOrder.Total + SalesOrder.TotalTax;
                }
                else
                {
                    return null;
                }

            }
        }

        [XPropertyDependency(nameof(SalesOrder), "Currency")]
        public XCurrency SOCurrency
        {
            get
            {
                if (SalesOrder != null)
                {
                    return SalesOrder.Currency;
                }
                else
                {
                    return null;
                }

            }
        }

        [XPropertyDependency(nameof(SalesOrder), "ExchangeRate")]
        public decimal? SOExchangeRate
        {
            get
            {
                if (SalesOrder != null)
                {
                    return SalesOrder.ExchangeRate;
                }
                else
                {
                    return null;
                }
            }
        }

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // Loads the order named by SOID into SalesOrder. The SO* getters return null until it
            // is set.
            ReadSingleton<XVSOLinker, XSalesOrder>(path, stuff, nameof(SalesOrder), true);
        }

        /// <summary>
        /// The cases are plain strings matching the XField names above, so renaming a column means
        /// changing both the attribute and the case.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (FieldItem field in nonXBaseFieldItems)
            {
                switch (field.FieldName)
                {
                    case "SOID":
                        SOID = XBase.XAssignValue(SOID, dr[field.Ordinal]);
                        break;
                    case "ForeignID":
                        ForeignID = XBase.XAssignValue(ForeignID, dr[field.Ordinal]);
                        break;
                    case "ForeignTable":
                        ForeignTable = XBase.XAssignValue(ForeignTable, dr[field.Ordinal]);
                        break;
                    case "Reason":
                        Reason = XBase.XAssignValue(Reason, dr[field.Ordinal]);
                        break;
                }
            }
        }

        public void CreateView()
        {
            // Uses the current context's connection together with eMajorFlavour.Single.
            CreateView(TContext.Current.DbConfig.CurrentConnectionSpec, Core.eMajorFlavour.Single);
        }

        /// <summary>
        /// Covers links where the sales order sits in the second Linker column: ID2 becomes SOID,
        /// and ID1 with Table1 becomes the foreign end. Rows that are deleted, archived, drafts or
        /// queued are left out, and a NULL queued value counts as not queued.
        /// </summary>
        public void CreateView1(string connectionSpec, Core.eMajorFlavour majorFlavour)
        {
            // The Excel database type gets two separate views, one per link direction, in place of
            // the single UNION view. CreateView and DropView must keep these view names in step.
            Sql.Execute("create view [VSOLinker1] as " +
                           "SELECT ID, ID2 AS SOID, ID1 AS ForeignID, Table1 AS ForeignTable,Reason " +
                           "FROM Linker " +
                           "WHERE table2 = '[SalesOrder]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
                           "[queued] IS NULL) ");
        }


        /// <summary>
        /// Mirrors CreateView1 for links whose sales order sits in the first column: ID1 becomes
        /// SOID, and ID2 with Table2 becomes the foreign end, under the same filters.
        /// </summary>
        public void CreateView2(string connectionSpec, Core.eMajorFlavour majorFlavour)
        {
            Sql.Execute("create view [VSOLinker2] as " +
                           "SELECT ID, ID1 AS SOID, ID2 AS ForeignID, Table2 AS ForeignTable,Reason " +
                           "FROM Linker " +
                           "WHERE table1 = '[SalesOrder]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
                           "[queued] IS NULL)");
        }

        /// <summary>
        /// Table names are compared with their square brackets, as in '[SalesOrder]'. A Linker row
        /// whose Table1 and Table2 are both '[SalesOrder]' matches both halves. With ID1 10 and ID2
        /// 20 it yields one row with SOID 20 and ForeignID 10 and another with SOID 10 and
        /// ForeignID 20. Because UNION drops only rows that are equal in every column, both rows
        /// stay.
        /// </summary>
        public void CreateView(string connectionSpec, Core.eMajorFlavour majorFlavour)
        {
            // The database type comes from the context found for connectionSpec, not the current
            // one, so the views suit the connection being built.
            if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == Core.eDatabaseType.Access)
            {
                // On Access each half goes into its own view, with the same columns and filters as
                // the matching half of the UNION below.
                CreateView1(connectionSpec, majorFlavour);
                CreateView2(connectionSpec, majorFlavour);
            }
            else
            {
                // The UNION merges both link directions and removes identical rows. A link is kept
                // whichever column the SalesOrder was stored in.
                Sql.Execute("create view " + DatabaseTableName + " as " +
                               "SELECT ID, ID2 AS SOID, ID1 AS ForeignID, Table1 AS ForeignTable ,Reason " +
                               "FROM Linker " +
                               "WHERE table2 = '[SalesOrder]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
                               "[queued] IS NULL) " +
                               "UNION " +
                               "SELECT ID, ID1 AS SOID, ID2 AS ForeignID, Table2 AS ForeignTable,Reason " +
                               "FROM Linker " +
                               "WHERE table1 = '[SalesOrder]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
                               "[queued] IS NULL)");
            }
        }

        /// <summary>
        /// Drops the view using the current context's connection spec, as the counterpart of the
        /// parameterless CreateView.
        /// </summary>
        public void DropView()
        {
            DropView(TContext.Current.DbConfig.CurrentConnectionSpec);
        }

        public void DropView(string connectionSpec)
        {
            // Tests the database type of the named connection in the same way CreateView does.
            if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == Core.eDatabaseType.Access)
            {
                // The false argument is passed on every drop call; the views dropped must match
                // the ones CreateView made for the same database type.
                Sql.Execute("drop view [VSOLinker1]", false);
                Sql.Execute("drop view [VSOLinker2]", false);
            }
            else
            {
                // Other database types have the single view under the metadata name, so only that
                // view is dropped.
                Sql.Execute("drop view " + DatabaseTableName, false);
            }
        }
    }
}
