/*
 * Maps rows of a SQL Server view that lists each service-level agreement alongside its contract's
 * company and each address grouping linked to that contract. The schema names the standard
 * application database kind and SQL Server, and CreateView and DropView act only when the named
 * connection is SQL Server. LoadDataSpecific copies the columns from a reader, and ResponseTime
 * parses the stored SLAValue text into a TimeSpan. BuildResultSpecific is empty.
 */
namespace Garrora.Data.X
{
  using System;
  using System.Data.Common;

  using System.Collections.Generic;

  using Garrora.Data;

  using Garrora.Data.X.Interfaces;
  using Core;
  using Garrora.Data.SchemaManagement.Schemas;

  public class XVSLAByCompanyAddressGrouping : XBase, IXView
  {
    protected override string GetDatabaseTableName { get {return DatabaseTableName;} }

    public static string DatabaseTableName { get {return TConst.ObjectMetadata[typeof(XVSLAByCompanyAddressGrouping)].DatabaseTable;} }
    
    public SchemaBase GetSchema(){return new XViewSchema<XVSLAByCompanyAddressGrouping>(new List<eDatabaseTypeRequired>() {eDatabaseTypeRequired.StandardApplication}, new List<eDatabaseType>() { eDatabaseType.SQLServer});}

    [XField("ContractID")]
    public int ContractID {get; private set;}
		
    [XField("Title")]
    public string Title {get; private set;}
		
    /// <summary>
    /// The column names ForignTable and ForignProperty keep the spelling of the SLA table's
    /// columns, while the properties do not, so the attribute text and the case labels in
    /// LoadDataSpecific must use the column spelling.
    /// </summary>
    [XField("ForignTable")]
    public string ForeignTable {get; private set;}
		
    [XField("ForignProperty")]
    public string ForeignProperty {get; private set;}
		
    [XField("ForeignPropertyValue")]
    public string ForeignPropertyValue {get; private set;}
		
    [XField("SLAType")]
    public int SLAType {get; private set;}
		
    [XField("SLAValue")]
    public string SLAValue {get; private set;}
		
    [XField("TriggerValue")]
    public string TriggerValue {get; private set;}
		

    /// <summary>
    /// CompanyID and AddressGrouping are set in LoadDataSpecific from the contract and address-link
    /// columns of the view.
    /// </summary>
    [XField("CompanyID")]
    public int CompanyID {get; private set;}
		
    [XField("AddressGrouping")]
    public int AddressGrouping {get; private set;}
		
    /// <summary>
    /// SLAValue is read as up to three '|'-separated integers. Missing or unparsable parts stay 0,
    /// and a null or empty SLAValue gives a zero TimeSpan.
    /// </summary>
    [XPropertyDependency("this", new string[] { "SLAValue"})]
    public TimeSpan ResponseTime
    {
        get
        {
            int h = 0;
            int m = 0;
            int s = 0;
            if (!String.IsNullOrEmpty(SLAValue))
            {
                // Example: "4|30" splits into ["4", "30"], giving h = 4 and m = 30 while s stays
                // 0. With "x|15", TryParse fails on "x" and sets h to 0. Chunks after the third
                // are ignored.
                var chunks = SLAValue.Split(new char[1] { '|' });
                for (int o = 0; o < chunks.Length; ++o)
                {
                    if (o == 0)
                        int.TryParse(chunks[0], out h);
                    if (o == 1)
                        int.TryParse(chunks[1], out m);
                    if (o == 2)
                        int.TryParse(chunks[2], out s);
                }
            }
            return new TimeSpan(h, m, s, 0);
        }
    }
  
    /// <summary>
    /// No related objects are read for this view.
    /// </summary>
    internal override void BuildResultSpecific(string path, XStuff stuff)
    {
    }

    protected override void LoadDataSpecific(DbDataReader dr, System.Collections.Generic.List<FieldItem> nonXBaseFieldItems)
    {
        foreach (var item in nonXBaseFieldItems)
        {
            switch (item.FieldName)
            {
                
                case "ContractID":
                    ContractID = XAssignValue(ContractID, dr[item.Ordinal]);
                    break;
                
                case "Title":
                    Title = XAssignValue(Title, dr[item.Ordinal]);
                    break;
                
                // Case labels match reader field names, hence the column spelling rather than the
                // property name.
                case "ForignTable":
                    ForeignTable = XAssignValue(ForeignTable, dr[item.Ordinal]);
                    break;
                
                case "ForignProperty":
                    ForeignProperty = XAssignValue(ForeignProperty, dr[item.Ordinal]);
                    break;
                
                case "ForeignPropertyValue":
                    ForeignPropertyValue = XAssignValue(ForeignPropertyValue, dr[item.Ordinal]);
                    break;
                
                case "SLAType":
                    SLAType = XAssignValue(SLAType, dr[item.Ordinal]);
                    break;
                
                case "SLAValue":
                    SLAValue = XAssignValue(SLAValue, dr[item.Ordinal]);
                    break;
                
                case "TriggerValue":
                    TriggerValue = XAssignValue(TriggerValue, dr[item.Ordinal]);
                    break;
                
                case "CompanyID":
                    CompanyID = XAssignValue(CompanyID, dr[item.Ordinal]);
                    break;
                
                case "AddressGrouping":
                    AddressGrouping = XAssignValue(AddressGrouping, dr[item.Ordinal]);
                    break;
                

            }
        }
    }

    public void CreateView()
    { CreateView(TContext.Current.DbConfig.CurrentConnectionSpec, Core.eMajorFlavour.Server); }
    /// <summary>
    /// Both split-view hooks are empty, because this view is only ever created as one view.
    /// </summary>
    public void CreateView1(string connectionSpec, eMajorFlavour majorFlavour) { }
    public void CreateView2(string connectionSpec, eMajorFlavour majorFlavour) { }
    public void CreateView(string connectionSpec, eMajorFlavour majorFlavour)
    {
      // On any other database type nothing is created and no error is raised.
      if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == eDatabaseType.SQLServer)
      {


          // Because the joins are INNER, an SLA whose contract has no ContractAddressLink rows is
          // left out, and one whose contract has several links appears once per link with the same
          // SLA.ID, so ID is not unique across the view's rows. Suspended and template contracts
          // are excluded.
          Sql.Execute("create view " + DatabaseTableName + " as "
                + "SELECT     SLA.ID, SLA.ContractID, SLA.Title, SLA.ForignTable, SLA.ForignProperty, SLA.ForeignPropertyValue, SLA.SLAType, SLA.SLAValue, SLA.TriggerValue, "
            + "                      SLA.DateAdded, SLA.DateModified, SLA.AddedUserID, SLA.ModifiedUserID, SLA.Archived, SLA.Deleted, SLA.Demo, SLA.VersionNumber, SLA.Grouping, "
            + "                      SLA.CurrentVersion, SLA.v3ID, SLA.v3Table, SLA.__KeyGUID, SLA.__Draft, SLA.__DraftDate, SLA.CreatedBySystem, SLA.SyncGUID, SLA.SyncVersionGUID, "
            + "                      SLA.SyncPreviousVersionGUID, SLA.SyncStatus, SLA.Queued, SLA.PreviouslyAllocatedID, SLA.OriginatorDBGUID, ContractAddressLink.AddressGrouping, "
            + "                      Contract.CompanyID "
            + "FROM         SLA INNER JOIN "
            + "                      Contract ON SLA.ContractID = Contract.ID INNER JOIN "
            + "                      ContractAddressLink ON ContractAddressLink.ContractID = Contract.ID "
            + "WHERE     (Contract.SuspendContract = 0) AND (Contract.IsTemplate = 0)");
      }
    }
    public void DropView()
    { DropView(TContext.Current.DbConfig.CurrentConnectionSpec); }
    public void DropView(string connectionSpec)
    {
        // The drop is guarded by the same SQL Server test as the create, so other database types
        // neither create nor drop the view.
        if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == eDatabaseType.SQLServer)
            Sql.Execute("drop view " + DatabaseTableName, false);
    }
  }
}
