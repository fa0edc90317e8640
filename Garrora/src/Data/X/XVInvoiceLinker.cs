/*
 * Maps rows of a database view that presents each Linker row touching an invoice from the
 * invoice's side: InvoiceID holds the invoice end, and ForeignID and ForeignTable hold the other
 * end. LoadDataSpecific fills the four stored columns from a reader, and BuildResultSpecific hands
 * the Invoice relation to ReadSingleton. The many read-only properties pass values through from
 * that Invoice and return null, or 0 for the currency, when it is absent. CreateView and DropView
 * build or remove the view, either as one UNION view or, on Access, as two separate views with one
 * per link direction.
 */
namespace Garrora.Data.X
{
  using System.Data.Common;


  using Garrora.Data;
  using Garrora.Search;

  using Garrora.Data.X.Interfaces;
  using Core;

  public class XVInvoiceLinker : XBase, IVLinker, IXView
  {
    protected override string GetDatabaseTableName { get {return DatabaseTableName;} }

    /// <summary>
    /// The name is looked up in TConst.ObjectMetadata by this type, and the non-Access CreateView
    /// and DropView use it as the view name, so the metadata entry and the created view must agree.
    /// </summary>
    public static string DatabaseTableName { get {return TConst.ObjectMetadata[typeof(XVInvoiceLinker)].DatabaseTable;} }
    
    public Garrora.Data.SchemaManagement.Schemas.SchemaBase GetSchema(){return new Garrora.Data.SchemaManagement.Schemas.XViewSchema<XVInvoiceLinker>();}
    public override TSearch GetSearchObject(){return new VInvoiceLinkerSearch();}

    [XField("InvoiceID")]
    public int InvoiceID {get; private set;}
		
    [XField("ForeignID")]
    public int ForeignID {get; private set;}
		
    [XField("ForeignTable")]
    public string ForeignTable {get; private set;}
		
    [XField("Reason")]
    public string Reason {get; private set;}
		
    /// <summary>
    /// The attribute pairs Invoice.ID with this row's InvoiceID and uses a LEFT join type, so a
    /// linker row can load while Invoice stays null.
    /// </summary>
    [XForeignKey("Invoice", "ID", "InvoiceID", eXReadOption.Active, eXJoinType.LEFT, "")]
    public XInvoice Invoice {get; private set;}
    
    /// <summary>
    /// Each pass-through property below names in its attribute the Invoice field it reads, and each
    /// getter checks Invoice for null before reading it.
    /// </summary>
    [XPropertyDependency("Invoice", new string[] { "ProjectNumber" })]
    public System.String ProjectNumber
    {
        get
        {
            if (Invoice != null)
                return Invoice.ProjectNumber;
            return null;
        }
    }
    
    [XPropertyDependency("Invoice", new string[] { "InvoiceNumber" })]
    public System.Int32? InvoiceNumber
    {
        get
        {
            if (Invoice != null)
                return Invoice.InvoiceNumber;
            return default(System.Int32?);
        }
    }
    
    [XPropertyDependency("Invoice", new string[] { "InvoiceDate" })]
    public System.DateTime? InvoiceDate
    {
        get
        {
            if (Invoice != null)
                return Invoice.InvoiceDate;
            return default(System.DateTime?);
        }
    }
    
    [XPropertyDependency("Invoice", new string[] { "Paid" })]
    public System.Boolean? InvoicePaid
    {
        get
        {
            if (Invoice != null)
                return Invoice.Paid;
            return default(System.Boolean?);
        }
    }
    
    [XPropertyDependency("Invoice", new string[] { "PaidDate" })]
    public System.DateTime? InvoicePaidDate
    {
        get
        {
            if (Invoice != null)
                return Invoice.PaidDate;
            return default(System.DateTime?);
        }
    }
    
    [XPropertyDependency("Invoice", new string[] { "TotalNettStoredNativeCurrency" })]
    public System.Decimal? TotalNettStoredNativeCurrency
    {
        get
        {
            if (Invoice != null)
                return Invoice.TotalNettStoredNativeCurrency;
            return default(System.Decimal?);
        }
    }
    
    [XPropertyDependency("Invoice", new string[] { "TotalGrossStoredNativeCurrency" })]
    public System.Decimal? TotalGrossStoredNativeCurrency
    {
        get
        {
            if (Invoice != null)
                return Invoice.TotalGrossStoredNativeCurrency;
            return default(System.Decimal?);
        }
    }
    
    [XPropertyDependency("Invoice", new string[] { "TotalTaxStoredNativeCurrency" })]
    public System.Decimal? TotalTaxStoredNativeCurrency
    {
        get
        {
            if (Invoice != null)
                return Invoice.TotalTaxStoredNativeCurrency;
            return default(System.Decimal?);
        }
    }
    
    [XPropertyDependency("Invoice", new string[] { "TotalGrossStored" })]
    public System.Decimal? TotalGrossStored
    {
        get
        {
            if (Invoice != null)
                return Invoice.TotalGrossStored;
            return default(System.Decimal?);
        }
    }
    
    [XPropertyDependency("Invoice", new string[] { "TotalNettStored" })]
    public System.Decimal? TotalNettStored
    {
        get
        {
            if (Invoice != null)
                return Invoice.TotalNettStored;
            return default(System.Decimal?);
        }
    }
    
    [XPropertyDependency("Invoice", new string[] { "TotalTaxStored" })]
    public System.Decimal? TotalTaxStored
    {
        get
        {
            if (Invoice != null)
                return Invoice.TotalTaxStored;
            return default(System.Decimal?);
        }
    }
    
    [XPropertyDependency("Invoice", new string[] { "CreditTotalNettNativeCurrency" })]
    public System.Decimal? TotalCreditNettNativeCurrency
    {
        get
        {
            if (Invoice != null)
                return Invoice.CreditTotalNettNativeCurrency;
            return default(System.Decimal?);
        }
    }
    
    [XPropertyDependency("Invoice", new string[] { "CreditTotalGrossNativeCurrency" })]
    public System.Decimal? TotalCreditGrossNativeCurrency
    {
        get
        {
            if (Invoice != null)
                return Invoice.CreditTotalGrossNativeCurrency;
            return default(System.Decimal?);
        }
    }
    
    [XPropertyDependency("Invoice", new string[] { "CreditTotalNett" })]
    public System.Decimal? TotalCreditNett
    {
        get
        {
            if (Invoice != null)
                return Invoice.CreditTotalNett;
            return default(System.Decimal?);
        }
    }
    
    [XPropertyDependency("Invoice", new string[] { "CreditTotalGross" })]
    public System.Decimal? TotalCreditGross
    {
        get
        {
            if (Invoice != null)
                return Invoice.CreditTotalGross;
            return default(System.Decimal?);
        }
    }
    
    [XPropertyDependency("Invoice", new string[] { "CreditMaxDate" })]
    public System.DateTime? CreditMaxDate
    {
        get
        {
            if (Invoice != null)
                return Invoice.CreditMaxDate;
            return default(System.DateTime?);
        }
    }
    
    /// <summary>
    /// Unlike its neighbours this getter is a non-nullable int, so a missing Invoice gives 0 rather
    /// than null, and callers cannot tell an absent invoice from a currency ID of 0.
    /// </summary>
    [XPropertyDependency("Invoice", new string[] { "CurrencyID" })]
    public System.Int32 InvoiceCurrencyID
    {
        get
        {
            if (Invoice != null)
                return Invoice.CurrencyID;
            return 0;
        }
    }
    
    [XPropertyDependency("Invoice", new string[] { "ExchangeRate" })]
    public System.Decimal? InvoiceExchangeRate
    {
        get
        {
            if (Invoice != null)
                return Invoice.ExchangeRate;
            return default(System.Decimal?);
        }
    }
  
    /// <summary>
    /// Only the Invoice relation is handed on here, typed as XInvoice; the pass-through getters
    /// read whatever Invoice holds after loading.
    /// </summary>
    internal override void BuildResultSpecific(string path, XStuff stuff)
    {
        this.ReadSingleton<XVInvoiceLinker, XInvoice>(path, stuff, "Invoice", true);
    }

    /// <summary>
    /// Only reader columns matching a case are copied and any other field names are skipped, so a
    /// new [XField] property here also needs a matching case.
    /// </summary>
    protected override void LoadDataSpecific(DbDataReader dr, System.Collections.Generic.List<FieldItem> nonXBaseFieldItems)
    {
        foreach (var item in nonXBaseFieldItems)
        {
            switch (item.FieldName)
            {
                
                case "InvoiceID":
                    // XAssignValue is given the property's current value together with the reader
                    // cell at the field's ordinal, and its result replaces the property.
                    InvoiceID = XAssignValue(InvoiceID, dr[item.Ordinal]);
                    break;
                
                case "ForeignID":
                    ForeignID = XAssignValue(ForeignID, dr[item.Ordinal]);
                    break;
                
                case "ForeignTable":
                    ForeignTable = XAssignValue(ForeignTable, dr[item.Ordinal]);
                    break;
                
                case "Reason":
                    Reason = XAssignValue(Reason, dr[item.Ordinal]);
                    break;
                

            }
        }
    }

    public void CreateView()
    { CreateView(TContext.Current.DbConfig.CurrentConnectionSpec, Core.eMajorFlavour.Server); }
    /// <summary>
    /// Builds the half of the Access form in which the invoice sits at the ID2/Table2 end of the
    /// Linker row.
    /// </summary>
    public void CreateView1(string connectionSpec, eMajorFlavour majorFlavour)
    {
        // Example: a Linker row with ID1 = 5, Table1 = '[Job]', ID2 = 12 and Table2 = '[Invoice]'
        // comes out as InvoiceID 12, ForeignID 5 and ForeignTable '[Job]'. The row must not be
        // deleted, archived or a draft, queued must be 0 or NULL, and the referenced invoice must
        // pass the same checks.
        Sql.Execute("create view [VInvoiceLinker1] as " 
          + "SELECT ID, ID2 AS InvoiceID, ID1 AS ForeignID, Table1 AS ForeignTable, Reason "
          + "FROM Linker " 
          + "WHERE table2 = '[Invoice]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR [queued] IS NULL) "
          + "AND Linker.ID2 IN (SELECT ID FROM Invoice WHERE [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR [queued] IS NULL))"
          );

    }
    /// <summary>
    /// Builds the mirror half, in which the invoice sits at the ID1/Table1 end, so ID1 becomes
    /// InvoiceID and the ID2/Table2 end becomes the foreign side.
    /// </summary>
    public void CreateView2(string connectionSpec, eMajorFlavour majorFlavour)
    {
        Sql.Execute("create view [VInvoiceLinker2] as "
          + "SELECT ID, ID1 AS InvoiceID, ID2 AS ForeignID, Table2 AS ForeignTable, Reason " 
          + "FROM Linker "
          + "WHERE table1 = '[Invoice]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR [queued] IS NULL)" 
          + "AND Linker.ID1 IN (SELECT ID FROM Invoice WHERE [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR [queued] IS NULL))"
          );
    }
    /// <summary>
    /// The database type is read from the config of the named connection spec. Access gets the two
    /// views VInvoiceLinker1 and VInvoiceLinker2, while every other type gets a single view named
    /// DatabaseTableName.
    /// </summary>
    public void CreateView(string connectionSpec, eMajorFlavour majorFlavour)
    {
      if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == eDatabaseType.Access)
      {
        CreateView1(connectionSpec, majorFlavour);
        CreateView2(connectionSpec, majorFlavour);
      }
      else
        Sql.Execute(
            "create view " 
            + DatabaseTableName + " as "
            + "SELECT ID, ID2 AS InvoiceID, ID1 AS ForeignID, Table1 AS ForeignTable, Reason " 
            + "FROM Linker " 
            + "WHERE table2 = '[Invoice]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR [queued] IS NULL) " 
            + "AND Linker.ID2 IN (SELECT ID FROM Invoice WHERE [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR [queued] IS NULL))"
            + "UNION "
            + "SELECT ID, ID1 AS InvoiceID, ID2 AS ForeignID, Table2 AS ForeignTable, Reason " 
            + "FROM Linker "
            + "WHERE table1 = '[Invoice]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR [queued] IS NULL)" 
            + "AND Linker.ID1 IN (SELECT ID FROM Invoice WHERE [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR [queued] IS NULL))"
            );
    }
    /// <summary>
    /// The parameterless overloads use the current context's connection spec, and CreateView also
    /// passes the Server flavour.
    /// </summary>
    public void DropView()
    { DropView(TContext.Current.DbConfig.CurrentConnectionSpec); }
    /// <summary>
    /// DropView makes the same Access test as CreateView, so it removes the views under the names
    /// they were created with. The second argument to Sql.Execute is false in each call.
    /// </summary>
    public void DropView(string connectionSpec)
    {
        if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == eDatabaseType.Access)
        {
            Sql.Execute("drop view [VInvoiceLinker1]", false);
            Sql.Execute("drop view [VInvoiceLinker2]", false);
        }
        else
            Sql.Execute("drop view " + DatabaseTableName, false);
    }
  }
}
