/*
 * Exposes a database view over the generic Linker table that lists every live link to a Quote,
 * whichever side of the link the quote is on. Each view row gives the quote's ID as QuoteID and
 * the other side's ID and table as ForeignID and ForeignTable. LoadDataSpecific fills those
 * columns, and BuildResultSpecific attaches the left-joined Quote. The many Quote-prefixed
 * properties forward values from that Quote, or give null when it is absent. CreateView and
 * DropView build or remove the view, using a single UNION view on most databases and two separate
 * views on Access.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Garrora.Search;
using Garrora.Data.SchemaManagement.Schemas;
using Garrora.Data.X.Interfaces;

namespace Garrora.Data.X
{
    public class XVQuoteLinker : XBase, IVLinker, IXView
    {
        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        /// <summary>
        /// The view name comes from the metadata registered for this class itself; the instance
        /// GetDatabaseTableName and the non-Access create and drop statements all use it.
        /// </summary>
        public static string DatabaseTableName
        {
            get { return TConst.ObjectMetadata[typeof(XVQuoteLinker)].DatabaseTable; }
        }

        public SchemaManagement.Schemas.SchemaBase GetSchema()
        {
            return new XViewSchema<XVQuoteLinker>();
        }

        public override TSearch GetSearchObject()
        {
            return new VQuoteLinkerSearch();
        }

        [XField("QuoteID")]
        public int QuoteID { get; private set; }

        [XField("ForeignID")]
        public int ForeignID { get; private set; }

        [XField("ForeignTable")]
        public string ForeignTable { get; private set; }

        [XField("Reason")]
        public string Reason { get; private set; }

        [XForeignKey("Quote", "ID", "QuoteID", eXReadOption.Active, eXJoinType.LEFT, "")]
        public XQuote Quote { get; private set; }

        /// <summary>
        /// Each Quote-derived property returns null when the Quote was not loaded, for example when
        /// the join found no active quote, so callers must handle null instead of zero.
        /// </summary>
        [XPropertyDependency("Quote", "QuoteNumber")]
        public int? QuoteNumber
        {
            get
            {
                if (Quote != null)
                    return Quote.QuoteNumber;
                return null;
            }
        }

        [XPropertyDependency("Quote", "Total")]
        public decimal? QuoteTotal
        {
            get
            {
                if (Quote != null)
                    return Quote.Total;
                return null;
            }
        }

        [XPropertyDependency("Quote", "TotalCost")]
        public decimal? QuoteTotalCost
        {
            get
            {
                if (Quote != null)
                    return Quote.TotalCost;
                return null;
            }
        }

        [XPropertyDependency("Quote", "CurrencyID")]
        public int? QuoteCurrencyID
        {
            get
            {
                if (Quote != null)
                    return Quote.CurrencyID;
                return null;
            }
        }

        [XPropertyDependency("Quote", "Currency")]
        public XCurrency QuoteCurrency
        {
            get
            {
                if (Quote != null)
                    return Quote.Currency;
                return null;
            }
        }

        [XPropertyDependency("Quote", "ExchangeRate")]
        public decimal? QuoteExchangeRate
        {
            get
            {
                if (Quote != null)
                    return Quote.ExchangeRate;
                return null;
            }
        }

        [XPropertyDependency("Quote", "TotalHours")]
        public decimal? QuoteTotalHours
        {
            get
            {
                if (Quote != null)
                    return Quote.TotalHours;
                return null;
            }
        }

        [XPropertyDependency("Quote", "TotalMaterials")]
        public decimal? QuoteTotalMaterials
        {
            get
            {
                if (Quote != null)
                    return Quote.TotalMaterials;
                return null;
            }
        }

        [XPropertyDependency("Quote", "TotalLabour")]
        public decimal? QuoteTotalLabour
        {
            get
            {
                if (Quote != null)
                    return Quote.TotalLabour;
                return null;
            }
        }

        [XPropertyDependency("Quote", "TotalMisc")]
        public decimal? QuoteTotalMisc
        {
            get
            {
                if (Quote != null)
                    return Quote.TotalMisc;
                return null;
            }
        }

        [XPropertyDependency("Quote", "TotalMaterialsCost")]
        public decimal? QuoteTotalMaterialsCost
        {
            get
            {
                if (Quote != null)
                    return Quote.TotalMaterialsCost;
                return null;
            }
        }

        [XPropertyDependency("Quote", "TotalLabourCost")]
        public decimal? QuoteTotalLabourCost
        {
            get
            {
                if (Quote != null)
                    return Quote.TotalLabourCost;
                return null;
            }
        }

        [XPropertyDependency("Quote", "TotalMiscCost")]
        public decimal? QuoteTotalMiscCost
        {
            get
            {
                if (Quote != null)
                    return Quote.TotalMiscCost;
                return null;
            }
        }

        [XPropertyDependency("Quote", "QuoteDate")]
        public DateTime? QuoteDate
        {
            get
            {
                if (Quote != null)
                    return Quote.QuoteDate;
                return null;
            }
        }

        [XPropertyDependency("Quote", "Callout")]
        public decimal? QuoteCalloutCharge
        {
            get
            {
                if (Quote != null)
                    return Quote.Callout;
                return null;
            }
        }

        /// <summary>
        /// Attaches the related Quote under the current path; the name must match the Quote
        /// property.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            this.ReadSingleton<XVQuoteLinker, XQuote>(path, stuff, "Quote", true);
        }

        /// <summary>
        /// Only the four view columns are assigned here; the quote figures come from the Quote
        /// object, not from this reader.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (FieldItem fieldItem in nonXBaseFieldItems)
            {
                switch (fieldItem.FieldName)
                {
                    case "QuoteID":
                        QuoteID = XAssignValue<int>(QuoteID, dr[fieldItem.Ordinal]);
                        break;
                    case "ForeignID":
                        ForeignID = XAssignValue<int>(ForeignID, dr[fieldItem.Ordinal]);
                        break;
                    case "ForeignTable":
                        ForeignTable = XAssignValue<string>(ForeignTable, dr[fieldItem.Ordinal]);
                        break;
                    case "Reason":
                        Reason = XAssignValue<string>(Reason, dr[fieldItem.Ordinal]);
                        break;
                }
            }
        }

        /// <summary>
        /// Uses the current context's connection spec and the Site flavour.
        /// </summary>
        public void CreateView()
        {
            CreateView(TContext.Current.DbConfig.CurrentConnectionSpec, Core.eMajorFlavour.Site);
        }

        public void CreateView1(string connectionSpec, Core.eMajorFlavour majorFlavour)
        {
            // Covers links where the quote is the second side: for a Linker row with ID1 7, Table1
            // '[Contact]', ID2 42 and Table2 '[Quote]', this gives QuoteID 42, ForeignID 7 and
            // ForeignTable '[Contact]'.
            string sql = "create view [VQuoteLinker1] as " +
                "SELECT ID, ID2 AS QuoteID, ID1 AS ForeignID, Table1 AS ForeignTable,Reason " +
                "FROM Linker " +
                "WHERE table2 = '[Quote]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
                "[queued] IS NULL) ";
            Sql.Execute(sql);
        }

        public void CreateView2(string connectionSpec, Core.eMajorFlavour majorFlavour)
        {
            // Mirror of VQuoteLinker1 for links where the quote is the first side, so ID1 becomes
            // QuoteID and ID2 and Table2 describe the other end.
            string sql = "create view [VQuoteLinker2] as " +
               "SELECT ID, ID1 AS QuoteID, ID2 AS ForeignID, Table2 AS ForeignTable,Reason " +
               "FROM Linker " +
               "WHERE table1 = '[Quote]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
               "[queued] IS NULL)";
            Sql.Execute(sql);
        }

        public void CreateView(string connectionSpec, Core.eMajorFlavour majorFlavour)
        {
            // MS Access does not support both sides of a UNION in a view, so two views are created instead.
            var typeOfDatabase = TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType;
            // The database type is read from the named connection spec, not from the current
            // context, so the caller's spec decides which layout is created.
            if (typeOfDatabase == Core.eDatabaseType.Access)
            {
                CreateView1(connectionSpec, majorFlavour);
                CreateView2(connectionSpec, majorFlavour);
            }
            else
            {
                // Combines both link directions. UNION, rather than UNION ALL, removes duplicate
                // rows. Both halves use the same filters, so deleted, archived, draft and queued
                // links are excluded from either direction.
                string sql = "create view " + XVQuoteLinker.DatabaseTableName + " as " +
                    "SELECT ID, ID2 AS QuoteID, ID1 AS ForeignID, Table1 AS ForeignTable ,Reason " +
                    "FROM Linker " +
                    "WHERE table2 = '[Quote]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
                    "[queued] IS NULL) " +
                    "UNION " +
                    "SELECT ID, ID1 AS QuoteID, ID2 AS ForeignID, Table2 AS ForeignTable,Reason " +
                    "FROM Linker " +
                    "WHERE table1 = '[Quote]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
                    "[queued] IS NULL)";
                Sql.Execute(sql);
            }
        }

        public void DropView()
        {
            DropView(TContext.Current.DbConfig.CurrentConnectionSpec);
        }

        /// <summary>
        /// This must follow the same Access test as CreateView so that it drops exactly the views
        /// that CreateView created for that connection.
        /// </summary>
        public void DropView(string connectionSpec)
        {
            // MS Access uses two separate views instead of a UNION view.
            var typeOfDatabase = TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType;
            if (typeOfDatabase == Core.eDatabaseType.Access)
            {
                // Ignore exception before attempting to drop in case the view isn't there.
                Sql.Execute("drop view [VQuoteLinker1]", false);
                Sql.Execute("drop view [VQuoteLinker2]", false);
            }
            else
            {
                // Ignore exception before attempting to drop in case the view isn't there.
                Sql.Execute("drop view " + XVQuoteLinker.DatabaseTableName, false);
            }
        }
    }
}
