/*
 * Resolves a job's site address, exposes its address and contact details as strings for reports,
 * lazily loads related lists, and copies job charges onto an existing invoice. Most address reads
 * go through LocationAddress. It loads the stored record once by ID and caches it, and falls back
 * to an address parsed from the free-text v3Address when no record is found. Each list getter
 * loads once behind a cache flag, and its filtered companion drops entries marked InMemoryDeleted.
 * Every invoice method that adds lines marks the invoice changed, adds the lines, saves only when
 * asked, and then links the job to the invoice. The static Calc*Text helpers build description
 * text for work, travel and mileage lines.
 */
using Garrora.Attributes;
using Garrora.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using static Garrora.Data.TBase;
using static Garrora.Data.TJobItem;
using static Garrora.Data.TLinker;
using Core.Exceptions;

namespace Garrora.Data
{
	public partial class TJob :
    TBase,
    IHasNotes,      
    IHasDocuments,
    IHasClassifications,
    IIsLinkable,
    IHasCompulsoryActionLists,
    IHasActionLists,
    IBase,
    IHasItemsWithStockAllocation,
    IHasRates,
    IHasCostRates,
    IHasItems,
    IHasMaterialItems,
    IHasTimeItems,
    IHasMiscItems,
    IHasCurrency,
    IHasEngineerPlanning,
    IHasSignatures,
    IHasProjects,
    IHasCompany,
    IHasInvoices,
    IPrintable,
    IHasEquipmentLinks,
    IHasEquipment,
    IHasSLA,
    IHasLocationAddress,
    IHasUserLocationAddress,
    IObjectLinkDescription,
    IHasHistory,
    IHasSalesOrders,
    IHasPurchaseOrders,
    IHasQuotes,
    INetworkNotifyOnChange,
    INetworkNotifyOnCreate,
    INetworkNotifyOnDelete,
    IHasCalloutCharge,
    IIsGenericSearchable,
    IHasOutlookEntries,
    IHasDefaultDate,
    IHasServiceIncidents,
    IHasJobSheets,
    IHasGroupedItems,
    ISiteHistoryItem,
    ISignatureUseItem,
    IHasPurchaseInvoices,
    IHasCalls,
    IGenericReferenceNumber,
    ILinkedContractVisit,
    IHasRefrigerantSystems,
    IRemoteCustomerIsolation,
    SLA.IObjectWithSLA,
    SLA.IObjectWithSLAInstance,
    IQueuedJobList,
    IChksum,
    IHasItemNumber,
    IIsSyncable,
    IHasEquipmentActionLists,
    IHasEquipmentActionListTemplateLinks,
    MSGraph.IMSGraphExportable,
    ISupportsPropertyChangeNotificationsV2,
    IHasPCNCalculatedFields,
    IAudit,
    IHasTemplates,
    IHasCertificates,
    IHasPrintTemplateFromTemplate,
    ISupportsOldPCN,
    IMergeableParentObject
  {
    // Goes through LocationAddress, so a fallback address parsed from the v3 text also counts;
    // with no address at all it returns an empty string instead of null.
    public string SiteTelephone
    {
      get
      {
        if (LocationAddress != null)
        {
          return LocationAddress.Telephone;
        }
        return "";
      }
    }

    // The result is false only when the address contact is among the company's contacts but not
    // among the site's contacts. In every other case the job-sheet default setting decides. For
    // example, contact 7 found only in the company list gives false whatever the setting is. A
    // contact in neither list, or in both, gives the setting.
    public bool AddressContactIsSiteContact
    {
      get
      {
        bool? retVal = null;
        if (AddressContact != null && LocationAddress != null && !LocationAddress.Contacts.Exists(o => o.ID == AddressContact.ID) && Company != null && Company.Contacts.Exists(o => o.ID == AddressContact.ID))
        {
          retVal = false;
        }
        // The null-coalesce keeps an explicit false from above and fills in the setting only when
        // no decision was made.
        retVal = retVal ?? Settings.JobSheets.Defaults.DefaultToSiteContactList;
        return retVal.Value;
      }
    }

    [DataMember]
    public int AddressContactID
    {
      get
      {
        return _AddressContactID;
      }
      set
      {
        // Clearing AddressContact_CACHED makes the next AddressContact read load the contact for
        // the new ID. This only happens when propertyChangeChecks accepts the change.
        if (propertyChangeChecks(this, _AddressContactID, value, nameof(AddressContactID)))
        {
          _AddressContactID = value;
          AddressContact_CACHED = false;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    [Attributes.PCNCalculatedProperty(typeof(int), GarroraReportOptions.eDisplayFormat.None, "Location Address", "LocationAddressGrouping", DropDownSpec = "COMPANY_ADDRESS_SELECT_BUTTON")]
    [Attributes.PCNLookUpValue(ValueLookUpPropertyType = typeof(TAddress), ValueLookUpPropertyName = "DescriptionAndAddressOneLine")]
    public int LocationAddressGrouping
    {
      get
      {
        // Zero when no location address resolves, including when neither an ID nor v3 text is
        // present.
        return LocationAddress?.Grouping ?? 0;
      }
    }

    [DataMember]
    public int LocationAddressID
    {
      get
      {
        return _LocationAddressID;
      }
      set
      {
        if (propertyChangeChecks(this, _LocationAddressID, value, nameof(LocationAddressID)))
        {
          // The outgoing ID is kept in previousAddressID before it is overwritten.
          previousAddressID = _LocationAddressID;
          _LocationAddressID = value;
          // Clearing the cached object, its flag and the v3 text makes the following
          // LocationAddress read load the new ID. Without this it would return the old object or
          // the parsed fallback.
          _LocationAddress = null;
          LocationAddress_CACHED = false;
          v3Address = "";
          // Reading LocationAddress here triggers that load. If the new address carries an invoice
          // company, the job's InvoiceCompanyID is switched to it. When the new ID is 0 or
          // unknown, this yields null, because v3Address was already cleared.
          if (LocationAddress != null)
          {
            if (LocationAddress.InvoiceCompanyID.HasValue)
            {
              InvoiceCompanyID = LocationAddress.InvoiceCompanyID.Value;
            }
          }
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }



    }

    [DataMember]
    public int NewLocationAddressID
    {
      get
      {
        return _NewLocationAddressID;
      }
      set
      {
        // Unlike LocationAddressID, this only stores the value and touches no cached address.
        if (propertyChangeChecks(this, _NewLocationAddressID, value, nameof(NewLocationAddressID)))
        {
          _NewLocationAddressID = value;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    // Builds a TAddress from the multi-line v3Address text and caches it behind
    // v3AddressObject_CACHED. The object is rebuilt only when that flag is false.
    public TAddress v3AddressObject
    {
      get
      {
        if (!v3AddressObject_CACHED)
        {
          _v3AddressObject = new TAddress();
          // The parsed address is tagged with the company table as its foreign table and takes its
          // description from any loaded address object.
          _v3AddressObject.ForeignTable = TCompany.DatabaseTableName;
          _v3AddressObject.Description = "";
          if (_LocationAddress != null)
          {
            _v3AddressObject.Description = _LocationAddress.Description;
          }
          string[] addressLines = new string[] { };
          if (v3Address != null)
          {
            // Removing carriage returns before splitting on line feeds handles both CRLF and LF
            // text, so each element is one address line.
            addressLines = v3Address.Replace("\r", "").Split(new[] { '\n' });
          }
          // The validator returns the position of the line it accepts as a UK postcode.
          int postCodeIndex = Garrora.Data.AddressValidation.ValidUkPostCodeIndex(addressLines);

          string postcode = "";
          try
          {
            // Only an index above zero is used. Any exception raised while reading the line is
            // swallowed and leaves the postcode empty.
            if (postCodeIndex > 0)
            {
              postcode = addressLines[postCodeIndex];
            }
          }
          catch
          {

          }
          _v3AddressObject.Postcode = postcode;
          int index = 0;
          // Non-postcode lines fill Line1, Line2, Line3, Town and County in order. The index
          // advances only for lines that are used, so the postcode line does not shift the
          // mapping. Any line whose text equals the postcode is skipped wherever it appears.
          // Example: with lines "1 High St", "Smallville", "AB1 2CD" and index 2 returned, Line1
          // is "1 High St", Line2 is "Smallville" and Postcode is "AB1 2CD".
          foreach (string addressLine in addressLines)
          {
            if (postcode == "" || addressLine != postcode)
            {
              if (index == 0)
              {
                _v3AddressObject.Line1 = addressLine;
              }
              else if (index == 1)
              {
                _v3AddressObject.Line2 = addressLine;
              }
              else if (index == 2)
              {
                _v3AddressObject.Line3 = addressLine;
              }
              else if (index == 3)
              {
                _v3AddressObject.Town = addressLine;
              }
              else if (index == 4)
              {
                _v3AddressObject.County = addressLine;
              }
              else if (index == 5)
              {
                // A sixth non-postcode line becomes the postcode only when none was detected;
                // lines after the sixth are dropped.
                if (postcode == null || postcode == "")
                {
                  _v3AddressObject.Postcode = addressLine;
                }
              }
              index++;
            }
          }
          // Once set, later reads return the same object until the flag is cleared.
          v3AddressObject_CACHED = true;
        }
        return _v3AddressObject;
      }
    }

    [GarroraReportOptions(true, false, "Invoice Address")]
    public string InvoiceAddressAsString
    {
      get
      {
        // This and the report properties below return an empty string rather than null when the
        // address is missing.
        if (InvoiceAddress == null)
          return "";
        return InvoiceAddress.ToString();
      }
    }

    [GarroraReportOptions(true, false, "Location Address")]
    public string LocationAddressAsString
    {
      get
      {
        if (LocationAddress == null)
          return "";
        return LocationAddress.ToString();
      }
    }

    [GarroraReportOptions(true, false, "Location Address (With Description)")]
    public string LocationAddressWithDescriptionAsString
    {
      get
      {
        if (LocationAddress == null)
          return "";
        return LocationAddress.ToString(eAddressFormat.SingleLine, true);
      }
    }

    [GarroraReportOptions(true, false, "Location Address Description")]
    public string LocationAddressDescription
    {
      get
      {
        if (LocationAddress == null)
          return "";
        return LocationAddress.Description;
      }
    }

    [GarroraReportOptions(true, false, "Location Address Reference")]
    public string LocationReference
    {
      get
      {
        if (LocationAddress == null)
          return "";
        return LocationAddress.Reference;
      }
    }

    [GarroraReportOptions(true, false, "Company Address Reference")]
    public string CompanyAddressReference
    {
      get
      {
        // Reads the company's main address, not the job's location address, and needs both the
        // company and its main address to be present.
        if (Company != null && Company.MainAddress != null)
          return Company.MainAddress.Reference;
        return "";
      }
    }
    [GarroraReportOptions(true, false, "Location Postcode")]
    public string LocationPostCode
    {
      get
      {
        if (LocationAddress != null)
          return LocationAddress.Postcode;
        return "";
      }
    }

    [GarroraReportOptions(true, false, "Location County")]
    public string LocationCounty
    {
      get
      {
        if (LocationAddress != null)
          return LocationAddress.County;
        return "";
      }
    }

    [ObjectTree("Invoice Date", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateAndTime)]
    [GarroraReportOptions(true, false, "Invoice Date")]
    public DateTime? InvoiceDate
    {
      get
      {
        // A date is reported only for exactly one invoice. With none, or with several, the job has
        // no single invoice date, so null is returned.
        if (Invoices.Count == 1)
        {
          return Invoices[0].InvoiceDate;
        }
        return null;
      }
    }

    public string LocationAddressContactMobile
    {
      get
      {
        // Both the address and its main contact must be present; otherwise an empty string is
        // returned.
        if (LocationAddress == null || LocationAddress.MainContact == null)
          return "";
        return LocationAddress.MainContact.Mobile;
      }
    }

    public string LocationAddressContact
    {
      get
      {
        if (LocationAddress == null || LocationAddress.MainContact == null)
          return "";
        return LocationAddress.MainContact.DisplayName;
      }
    }

    [ActionRecipient("Location Address (Main Contact)")]
    [Attributes.PCNRecipientContactType("Location Address", false)]
    [CallListAccessible("Site Address")]
    [ObjectTree("Location Address", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, Purpose = ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
    public TAddress LocationAddress
    {
      get
      {
        if (!LocationAddress_CACHED)
        {
          // The stored object is discarded before reloading, so a failed load leaves null rather
          // than the previous address.
          _LocationAddress = null;
          //a job doesn't have to have a location address
          if (_LocationAddressID > 0)
          {
            try
            {
              // An ID of zero or below means the job has no site address. A
              // RecordNotFoundException for a missing record is swallowed, leaving null so the v3
              // fallback can apply.
              _LocationAddress = new TAddress(_LocationAddressID, eReadOptions.Any_USE_WITH_CARE);
              // The loaded address gets this job as its parent object.
              _LocationAddress.ParentObject = this;
            }
            catch (RecordNotFoundException)
            {

            }
          }
          LocationAddress_CACHED = true;
        }

        // The order of preference is a loaded record with a positive ID, then the address parsed
        // from non-empty v3 text, then null.
        if (_LocationAddress != null && _LocationAddress.ID > 0)
        {
          return _LocationAddress;
        }
        else if (v3Address != null && v3Address != "")
        {
          return v3AddressObject;
        }
        return null;
      }
      set
      {
        // If the privilege check fails, the assignment is silently ignored.
        if (!CheckPrivilgesOnPropertyChange(this, "LocationAddress", value))
          return;
        // The cache flag is marked as loaded so the getter returns the assigned object without
        // rereading the database. Unlike the ID setter, this path bypasses propertyChangeChecks
        // and leaves previousAddressID unchanged.
        LocationAddress_CACHED = true;

        _LocationAddress = value;
        if (value == null)
        {
          // The ID is kept in step with the object, and a null address stores 0.
          _LocationAddressID = 0;
        }
        else
        {
          _LocationAddressID = value.ID;
        }

        if (value != null)
        {
          // A null InvoiceCompanyID compares as not greater than zero, so only a set, positive
          // value reassigns the job's invoice company.
          if (value.InvoiceCompanyID > 0)
          {
            InvoiceCompanyID = value.InvoiceCompany.ID;
          }
        }
        // Clearing the v3 text stops the parsed fallback from appearing when the assigned address
        // is null or has no positive ID.
        v3Address = "";
        afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
      }
    }

    [GarroraReportOptions(true, true, "Address (location)")]
    public string LocationAddressSingleLine
    {
      get
      {
        if (LocationAddress != null)
        {
          return LocationAddress.ToString(eAddressFormat.SingleLine);
        }
        return "";
      }
    }

    [GarroraReportOptions(true, false, "FGas")]
    public List<TFGas> FGasItems
    {
      get
      {
        // FindAll returns a new list, so adding to or removing from the result does not change the
        // cached list.
        return FGasItemsIncludingDeleted.FindAll(o => !o.InMemoryDeleted);
      }
    }

    public List<TFGas> FGasItemsIncludingDeleted
    {
      get
      {
        Utils.DebugGetter(FGasItems_CACHED, _ID, "TJob.FGasItemsIncludingDeleted");
        if (!FGasItems_CACHED)
        {
          // The items are loaded by job ID once and then served from the cache until
          // FGasItems_CACHED is cleared.
          _FGasItemsIncludingDeleted = TFGas.GetList(_ID, this);
          FGasItems_CACHED = true;
        }
        return _FGasItemsIncludingDeleted;
      }
      set => _FGasItemsIncludingDeleted = value;
    }

    [GarroraReportOptions(true, false, "Documents")]
    public string DocumentsAsString
    {
      get
      {
        // One document gives its file name, and several give "x" followed by the count. For
        // example, three documents give "x3", and none give an empty string.
        if (Documents.Count > 0)
        {
          if (Documents.Count == 1)
          {
            return Documents[0].Filename;
          }
          else //thats the only two posibilites while we're retrieving so lenght must be 2 or more here, but just in case...
          {
            return string.Format("x{0}", Documents.Count);
          }
        }
        return "";
      }
    }

    public List<TDocument> Documents
    {
      get
      {
        // Guards against a null list from the loader by returning a fresh empty list.
        if (DocumentsIncludingDeleted == null)
        {
          return new List<TDocument>();
        }
        return DocumentsIncludingDeleted.FindAll(o => !o.InMemoryDeleted);
      }

    }

    public List<TDocument> DocumentsIncludingDeleted
    {
      get
      {
        Utils.DebugGetter(Documents_CACHED, _ID, "TJob.DocumentsIncludingDeleted");
        if (!Documents_CACHED)
        {
          // Documents are looked up by both the job ID and this object's table name.
          _DocumentsIncludingDeleted = TDocument.GetList(_ID, _databaseTableName, this);
          Documents_CACHED = true;
        }
        return _DocumentsIncludingDeleted;
      }
      set => _DocumentsIncludingDeleted = value;
    }

    public List<TEquipmentActionListLink> EquipmentActionListsIncludingDeleted
    {
      get
      {
        if (!EquipmentActionLists_CACHED)
        {
          // The links are loaded once for this job; the filtered EquipmentActionLists view below
          // has no null guard of its own.
          _EquipmentActionListsIncludingDeleted = TEquipmentActionListLink.GetLinks(this);
          EquipmentActionLists_CACHED = true;
        }
        return _EquipmentActionListsIncludingDeleted;
      }
    }

    public List<TEquipmentActionListLink> EquipmentActionLists
    {
      get
      {
        return EquipmentActionListsIncludingDeleted.FindAll(o => !o.InMemoryDeleted);
      }
    }

    public List<TEquipmentActionListLink> ActionListTemplateLinks_IncludingDeleted
    {
      get
      {
        if (!ActionListTemplateLinks_CACHE)
        {
          // Template links are cached separately from the action list links under their own flag.
          _ActionListTemplateLinks_IncludingDeleted = TEquipmentActionListLink.GetTemplates(this);
          ActionListTemplateLinks_CACHE = true;
        }
        return _ActionListTemplateLinks_IncludingDeleted;
      }
    }

    public List<TEquipmentActionListLink> ActionListTemplateLinks
    {
      get
      {
        // Guards against a null load result by returning an empty list.
        if (ActionListTemplateLinks_IncludingDeleted == null)
        {
          return new List<TEquipmentActionListLink>();
        }
        else
        {
          return ActionListTemplateLinks_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);
        }
      }
    }

    public void AddItemsToExistingInvoice(bool prefixWithJobNo, List<TJobItem> jobItems, TInvoice invoice, bool groupTravel)
    {
      // This overload always reloads and saves the invoice.
      AddItemsToExistingInvoice(prefixWithJobNo, jobItems, invoice, groupTravel, true);
    }

    public void AddItemsToExistingInvoice(bool prefixWithJobNo, List<TJobItem> jobItems, TInvoice invoice, bool groupTravel, bool updateInvoice)
    {
      if (updateInvoice)
      {
        // Reloading first brings the invoice up to date before lines are added, and the later
        // Update saves the result.
        invoice.Reload();
      }
      invoice.Lock(true);
      invoice.SomethingChanged = true;

      // The caller's list is copied before sorting, so its order is left untouched. The invoice
      // lines follow GroupAndItemOrder, so they keep the job's grouping.
      List<TJobItem> sortedJobItems = new List<TJobItem>(jobItems);
      sortedJobItems.Sort((a, b) => a.GroupAndItemOrder.CompareTo(b.GroupAndItemOrder));
      foreach (TJobItem jobItem in sortedJobItems)
      {
        AddJobItemToInvoice(prefixWithJobNo, jobItem, invoice, groupTravel);
      }

      // When updateInvoice is false, nothing is saved here and the caller must save the invoice.
      // The job-to-invoice link below is still created.
      if (updateInvoice)
      {
        invoice.Update();
      }

      // The TLinker instance is not kept; its constructor is called with the job, the invoice and
      // the CreateInvFromJob reason.
      new TLinker(this, invoice, Garrora.Data.TLinker.eLinkReason.CreateInvFromJob);
    }

    public void AddCarriageItemToExistingInvoice(TInvoice invoice)
    {
      AddCarriageItemToExistingInvoice(invoice, true);
    }

    public void AddCarriageItemToExistingInvoice(TInvoice invoice, bool updateInvoice)
    {
      // When Carriage is zero or negative, nothing happens, and no link is made either.
      if (Carriage > decimal.Zero)
      {
        invoice.Lock(false);
        invoice.SomethingChanged = true;
        // The item is added to the invoice first and then filled in as a flat line: quantity 1, no
        // markup, with the carriage amount as price.
        TInvoiceItem invoiceItem = new TInvoiceItem();
        invoice.AddItem(invoiceItem);
        invoiceItem.Markup = decimal.Zero;
        invoiceItem.Quantity = decimal.One;
        invoiceItem.Price = Carriage;
        invoiceItem.Description = "Carriage";
        invoiceItem.Description_Formatted = "Carriage";
        invoiceItem.PartRef = "JOB " + FullJobNumber;

        // The first branch needs accounts integration enabled as well as a provider match. The
        // second checks the provider alone. Every other case uses the last settings group.
        if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == Accounting.AccountsProvider.Sage200)
        {
          invoiceItem.SageNominalCode = Settings.Accounts.Sage200.CarriageSalesNominal;
          invoiceItem.Sage200CostCentre = Settings.Accounts.Sage200.CarriageSalesNominalCC;
          invoiceItem.Sage200Dept = Settings.Accounts.Sage200.CarriageSalesNominalDept;
        }
        else if (Settings.Accounts.Provider == Accounting.AccountsProvider.Xero)
        {
          invoiceItem.SageNominalCode = Settings.Accounts.Xero.CarriageSalesNominal;
        }
        else
        {
          invoiceItem.SageNominalCode = Settings.Accounts.SageL50.CarriageSalesNominal;
        }

        invoiceItem.TaxCodeID = CarriageTaxCodeID;

        if (updateInvoice)
        {
          invoice.Update();
        }

        new TLinker(this, invoice, Garrora.Data.TLinker.eLinkReason.CreateInvFromJob);
      }
    }

    public void AddCalloutItemToExistingInvoice(TInvoice invoice, DateTime? itemDate = null)
    {
      AddCalloutItemToExistingInvoice(invoice, true, itemDate);
    }

    public void AddCalloutItemToExistingInvoice(TInvoice invoice, bool updateInvoice, DateTime? itemDate = null)
    {
      // The same flat-line pattern as carriage. When the callout amount is not positive, no line
      // is added and no link is made.
      if (Callout > decimal.Zero)
      {
        invoice.Lock(false);
        invoice.SomethingChanged = true;
        TInvoiceItem invoiceItem = new TInvoiceItem();
        invoice.AddItem(invoiceItem);
        invoiceItem.Markup = decimal.Zero;
        invoiceItem.Quantity = decimal.One;
        invoiceItem.Price = Callout;
        invoiceItem.Description = "Callout charge";
        invoiceItem.Description_Formatted = "Callout charge";
        invoiceItem.PartRef = "JOB " + FullJobNumber;
        invoiceItem.TaxCodeID = CalloutTaxCodeID;
        // The item date is set only for a supplied value later than DateTime.MinValue; otherwise
        // the item keeps its default date.
        if (itemDate != null && itemDate.Value > DateTime.MinValue) {
            invoiceItem.ItemDate = itemDate.Value;
        }

        if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == Accounting.AccountsProvider.Sage200)
        {
          invoiceItem.SageNominalCode = Settings.Accounts.Sage200.CalloutSalesNominal;
          invoiceItem.Sage200CostCentre = Settings.Accounts.Sage200.CalloutSalesNominalCC;
          invoiceItem.Sage200Dept = Settings.Accounts.Sage200.CalloutSalesNominalDept;
        }
        else if (Settings.Accounts.Provider == Accounting.AccountsProvider.Xero)
        {
          invoiceItem.SageNominalCode = Settings.Accounts.Xero.CalloutSalesNominal;
        }
        else
        {
          invoiceItem.SageNominalCode = Settings.Accounts.SageL50.CalloutSalesNominal;
        }

        if (updateInvoice)
        {
          invoice.Update();
        }

        new TLinker(this, invoice, Garrora.Data.TLinker.eLinkReason.CreateInvFromJob);
      }
    }

    public void AddItemsAsSingleItemToExistingInvoice(List<TJobItem> jobItems, TInvoice invoice, string itemText, bool includeCallout, int? taxCodeID)
    {
      // This overload saves the invoice, leaves carriage out and turns off smart tax selection.
      AddItemsAsSingleItemToExistingInvoice(jobItems, invoice, itemText, includeCallout, true, false, taxCodeID);
    }

    public void AddItemsAsSingleItemToExistingInvoice(List<TJobItem> jobItems, TInvoice invoice, string itemText,
      bool includeCallout, bool updateInvoice, bool includeCarriage, int? taxCodeID, bool smartTaxCodeSelection = false)
    {
      // The #CUSTREF# and #OURREF# tokens are replaced with the order reference and the job
      // reference.
      itemText = itemText.Replace("#CUSTREF#", OrderRef).Replace("#OURREF#", JobRef);

      invoice.Lock(true);
      invoice.SomethingChanged = true;

      decimal total;
      total = decimal.Zero;
      List<int> taxCodeIDs = new List<int>();
      // The total adds every job item's Total. The distinct tax codes of the contributing parts
      // are collected alongside it.
      foreach (TJobItem jobItem in jobItems)
      {
        total += jobItem.Total;
        if (!taxCodeIDs.Contains(jobItem.TaxCodeID))
        {
          taxCodeIDs.Add(jobItem.TaxCodeID);
        }
      }
      if (includeCallout)
      {
        total += Callout;
        // A callout or carriage amount is added to the total whenever included. Its tax code joins
        // the list only when that amount is positive.
        if (Callout > decimal.Zero && !taxCodeIDs.Contains(CalloutTaxCodeID))
        {
          taxCodeIDs.Add(CalloutTaxCodeID);
        }
      }
      if (includeCarriage)
      {
        total += Carriage;
        if (Carriage > decimal.Zero && !taxCodeIDs.Contains(CarriageTaxCodeID))
        {
          taxCodeIDs.Add(CarriageTaxCodeID);
        }
      }

      TInvoiceItem invoiceItem = new TInvoiceItem();
      invoice.AddItem(invoiceItem);
      invoiceItem.Markup = decimal.Zero;
      invoiceItem.Quantity = decimal.One;
      // Example: items of 100 and 50 under tax code 1, plus a callout of 30 under code 2, give a
      // price of 180 and codes {1, 2}.
      invoiceItem.Price = total;
      invoiceItem.ItemDate = invoice.InvoiceDate;
      invoiceItem.Description = itemText;
      invoiceItem.Description_Formatted = itemText;
      invoiceItem.PartRef = "JOB " + FullJobNumber;
      // Smart selection applies only when exactly one distinct code was found, so the example
      // above falls through to taxCodeID. With no codes and a null taxCodeID, the item keeps its
      // default tax code.
      if (smartTaxCodeSelection && taxCodeIDs.Count == 1)
      {
        invoiceItem.TaxCodeID = taxCodeIDs[0];
      }
      else if (taxCodeID != null)
      {
        invoiceItem.TaxCodeID = (int)taxCodeID;
      }
      if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == Accounting.AccountsProvider.Sage200)
      {
        invoiceItem.SageNominalCode = Settings.Accounts.Sage200.GeneralSalesNominal;
        invoiceItem.Sage200CostCentre = Settings.Accounts.Sage200.GeneralSalesNominalCC;
        invoiceItem.Sage200Dept = Settings.Accounts.Sage200.GeneralSalesNominalDept;
      }
      else if (Settings.Accounts.Provider == Accounting.AccountsProvider.Xero)
      {
        invoiceItem.SageNominalCode = Settings.Accounts.Xero.GeneralSalesNominal;
      }
      else
      {
        invoiceItem.SageNominalCode = Settings.Accounts.SageL50.GeneralSalesNominal;
      }

      if (updateInvoice)
      {
        invoice.Update();
      }

      // Every job item is linked to the one combined invoice line, and then the job is linked to
      // the invoice. These links are made after the optional save.
      foreach (TJobItem jobItem in jobItems)
      {
        new TLinker(jobItem, invoiceItem, Garrora.Data.TLinker.eLinkReason.CreateInvFromJob);
      }

      new TLinker(this, invoice, Garrora.Data.TLinker.eLinkReason.CreateInvFromJob);
    }

    public static string CalcWorkText(TJobItem jobItem)
    {
      string workText = "";

      string firstRateWorkText = "";
      if (jobItem.WorkDurationAtFirstRate > decimal.Zero)
      {
        // Durations show only the TimeSpan hour and minute fields, zero-padded. Rates use the job
        // currency's display format, giving text such as "first 01:00 hrs @ 60.00".
        firstRateWorkText = "first " + jobItem.WorkDurationAtFirstRateHrs.Hours.ToString("00") + ":" + jobItem.WorkDurationAtFirstRateHrs.Minutes.ToString("00") + " hrs @ " + jobItem.ChargeOutRate_FirstXRate.ToString(jobItem.Job.Currency.DisplayFormat);
      }
      string normalRateWorkText = "";
      if (jobItem.WorkDurationAtNormalRate > decimal.Zero)
      {
        normalRateWorkText = jobItem.WorkDurationAtNormalRateHrs.Hours.ToString("00") + ":" + jobItem.WorkDurationAtNormalRateHrs.Minutes.ToString("00") + " hrs @ " + jobItem.ChargeOutRate_Rate.ToString(jobItem.Job.Currency.DisplayFormat);
      }

      // The date is fixed as dd/MM/yyyy and the times as HH:mm.
      string workTimeText = "Work time: " + jobItem.ItemDate.ToString("dd/MM/yyyy") + ": " + jobItem.StartTime.ToString("HH:mm") + " to " + jobItem.EndTime.ToString("HH:mm");

      // The setting decides whether the work-time prefix wraps the rate text in brackets. Without
      // it, only the rate text is used.
      if (Settings.JobSheets.InvoiceCreation.AddStartAndEndTimesToInvoiceDescription)
      {
        if (firstRateWorkText != "" || normalRateWorkText != "")
        {
          if (firstRateWorkText == "")
          {
            workText = workTimeText + " (" + normalRateWorkText + ")";
          }
          else
          {
            workText = workTimeText + " (" + firstRateWorkText + " then " + normalRateWorkText + ")";
          }
        }
      }
      else
      {
        if (firstRateWorkText != "" || normalRateWorkText != "")
        {
          if (firstRateWorkText == "")
          {
            workText = normalRateWorkText;
          }
          else
          {
            workText = firstRateWorkText + " then " + normalRateWorkText;
          }
        }
      }

      // The plain-text description is always appended after " - ". With no rate text, the result
      // starts with " - ".
      workText = workText + " - " + jobItem.Description_PlainText;

      return workText;
    }

    public static string CalcTravelText(TJobItem jobItem)
    {
      string travelText = "";
      string firstRateTravelText = "";

      if (jobItem.TravelDurationAtFirstRate > decimal.Zero)
      {
        firstRateTravelText = "first " + jobItem.TravelDurationAtFirstRateHrs.Hours.ToString("00") + ":" + jobItem.TravelDurationAtFirstRateHrs.Minutes.ToString("00") + " hrs @ " + jobItem.TravelChargeOutRate_FirstXRate.ToString(jobItem.Job.Currency.DisplayFormat);
      }

      string normalRateTravelText = "";
      if (jobItem.TravelDurationAtNormalRate > decimal.Zero)
      {
        normalRateTravelText = jobItem.TravelDurationAtNormalRateHrs.Hours.ToString("00") + ":" + jobItem.TravelDurationAtNormalRateHrs.Minutes.ToString("00") + " hrs @ " + jobItem.TravelChargeOutRate_Rate.ToString(jobItem.Job.Currency.DisplayFormat);
      }

      // Travel time is shown from TravelTimeDateTime as HH:mm, not derived from the rate
      // durations.
      string TravelTimeText = "Travel time: " + jobItem.TravelTimeDateTime.ToString("HH:mm") + " hrs ";

      // With neither rate part present, the result is an empty string and no description is added.
      if (firstRateTravelText != "" || normalRateTravelText != "")
      {
        if (firstRateTravelText == "")
        {
          travelText = TravelTimeText + "(" + normalRateTravelText + ")";
        }
        else
        {
          travelText = TravelTimeText + "(" + firstRateTravelText + " then " + normalRateTravelText + ")";
        }
      }

      return travelText;
    }

    public static string CalcMileageText(TJobItem jobItem)
    {
      string mileageText = "";

      string firstRateMileageText = "";
      if (jobItem.MilesAtFirstRate > decimal.Zero)
      {
        // Mile counts use decimal.ToString with the current culture. For example, 30 miles split
        // as 10 first and 20 normal gives "Mileage: 30 miles (first 10 miles @ … then 20 miles @
        // …)".
        firstRateMileageText = "first " + jobItem.MilesAtFirstRate.ToString() + " miles @ " + jobItem.MileageChargeOutRate_FirstXRate.ToString(jobItem.Job.Currency.DisplayFormat);
      }
      string normalRateMileageText = "";
      if (jobItem.MilesAtNormalRate > decimal.Zero)
      {
        normalRateMileageText = jobItem.MilesAtNormalRate.ToString() + " miles @ " + jobItem.MileageChargeOutRate_Rate.ToString(jobItem.Job.Currency.DisplayFormat);
      }
      string mileageText2 = "Mileage: " + jobItem.Mileage.ToString() + " miles ";
      // As with travel, an empty string is returned when neither rate part applies.
      if (firstRateMileageText != "" || normalRateMileageText != "")
      {
        if (firstRateMileageText == "")
        {
          mileageText = mileageText2 + "(" + normalRateMileageText + ")";
        }
        else
        {
          mileageText = mileageText2 + "(" + firstRateMileageText + " then " + normalRateMileageText + ")";
        }
      }

      return mileageText;
    }
  }
}
