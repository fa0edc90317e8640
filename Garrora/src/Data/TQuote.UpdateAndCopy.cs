/*
 * Handles saving, cancelling, privilege checks and copying for a quote. UpdateSpecific writes the
 * header columns through DoUpdate. When a draft hits a key violation it takes a fresh quote number
 * and retries. It then walks each owned child collection: it adds new children, updates changed
 * ones and deletes those marked deleted in memory that already have an ID. CreateCopy,
 * ApplyTemplate, CreateTemplateFromQuote and CreateQuoteFromTemplate first call Add or
 * AddAsTemplate on the target, then copy header fields, groups (through a map from old to new
 * group ID) and items via CreateItemFromItem, and finally call Update.
 * AddItemsAsSingleItemToExistingInvoice collapses quote items into one invoice line and links
 * them.
 */
#region 

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Garrora.Accounting;
using Garrora.Interfaces;
using Core.Exceptions;

#endregion

namespace Garrora.Data
{
    public partial class TQuote : TBase, IHasNotes, IHasDocuments,
        IHasClassifications, IIsLinkable, IHasActionLists, IBase, IHasSalesProcess, IHasRates,
        IHasCostRates, IHasItems, IHasMaterialItems, IHasTimeItems, IHasMiscItems,
        IHasCurrency, IHasCompany, IHasUserLocationAddress, IHasSalesOrders, IHasJobSheets,
        IHasInvoices, IObjectLinkDescription, IHasProjects, IHasCalloutCharge, IHasDefaultDate, IHasPurchaseOrders,
        IHasGroupedItems, IIsGenericSearchable, IPrintable, IHasSalesEnquiries, IHasCalls,
        IRemoteCustomerIsolation, IRemoteSiteIsolation, IHasItemNumber, IHasEquipmentLinks, IHasEquipment, IHasHistory,
        ISupportsPropertyChangeNotificationsV2, IHasPCNCalculatedFields, IHasTemplates
    {
       

        /// <summary>
        /// Sums the Total of each given quote item, plus this quote's Carriage when includeCarriage
        /// is set, into one invoice line with quantity 1, zero markup and that sum as its price.
        /// For example, items of 100 and 50 with carriage 10 give a price of 160. An empty list
        /// without carriage gives a price of 0.
        /// </summary>
        public void AddItemsAsSingleItemToExistingInvoice(List<TQuoteItem> quoteItems, TInvoice inv, string itemText,
            bool updateInv, bool includeCarriage)
        {
            // Locks the invoice for editing and flags it as changed before the new line is
            // attached.
            inv.Lock(true);
            inv.SomethingChanged = true;
            var total = 0m;

            foreach (var item in quoteItems)
            {
                total += item.Total;
            }

            if (includeCarriage)
            {
                total += this.Carriage;
            }

            // The item is attached to the invoice first; its fields are set afterwards on the
            // attached instance.
            var inItem = new TInvoiceItem();
            inv.AddItem(inItem);
            inItem.Markup = 0;
            inItem.ItemDate = this.QuoteDate;
            inItem.Quantity = 1;
            inItem.Price = total;
            inItem.Description = itemText;
            // PartRef records the source quote's full number so the line can be traced back to it.
            inItem.PartRef = "Quote " + this.FullQuoteNumber;

            // The nominal code comes from the Xero settings when Xero is the accounts provider,
            // and from the SageL50 settings for every other provider.
            if (Settings.Accounts.Provider == AccountsProvider.Xero)
            {
                inItem.SageNominalCode = Settings.Accounts.Xero.MaterialsSalesNominal;
            }
            else
            {
                inItem.SageNominalCode = Settings.Accounts.SageL50.MaterialsSalesNominal;
            }

            // When updateInv is false the invoice is left locked and unsaved, and the caller must
            // call Update on it.
            if (updateInv)
            {
                inv.Update();
            }

            // Each TLinker is built only for its effect. Every quote item is linked to the one
            // invoice line, then the quote itself is linked to the invoice.
            foreach (var item in quoteItems)
            {
                new TLinker(item, inItem, TLinker.eLinkReason.CreateInvFromQuote);
            }

            new TLinker(this, inv, TLinker.eLinkReason.CreateInvFromQuote);
        }

        /// <summary>
        /// Reverts each item that changed and is not deleted in memory. Items still in draft are
        /// deleted with a reason string. All of this runs before base.Cancel, which runs last.
        /// </summary>
        public override void Cancel()
        {
            if (_Items_IncludingDeleted != null)
            {
                foreach (TQuoteItem item in _Items_IncludingDeleted)
                {
                    if (item.SomethingChanged && !item.InMemoryDeleted)
                    {
                        item.Cancel();
                    }

                    if (item.IsDraft)
                    {
                        item.Delete(true, "Garrora.Data.TQuote.Delete");
                    }
                }
            }

            // Only for a record that already existed is the item-list cache flag cleared, so the
            // list is not treated as cached after the cancel.
            if (!_newRecord)
            {
                Items_IncludingDeleted_CACHED = false;
            }

            base.Cancel();
        }

        /// <summary>
        /// Returns true when the change may go ahead. A draft quote can always be edited; otherwise
        /// the CanEditQuote privilege is needed. A refusal is passed to HandlePrivilgeError and
        /// reported as false rather than thrown to the caller.
        /// </summary>
        public override bool CheckPrivilgesOnPropertyChange(object sender, string propertyName, object newValue)
        {
            try
            {
                if (!IsDraft && !HasPrivs(TConst.ePriv.CanEditQuote))
                {
                    throw new NoRights("Cannot edit this Quote, you do not have the correct privileges");
                }

                return true;
            }
            catch (NoRights ex)
            {
                HandlePrivilgeError(ex);
                return false;
            }
        }

        /// <summary>
        /// Requires the CanDeleteQuote privilege and throws NoRights before the base delete runs if
        /// it is missing.
        /// </summary>
        public override void Delete()
        {
            if (!HasPrivs(TConst.ePriv.CanDeleteQuote))
            {
                throw new NoRights("Cannot delete this Quote, you do not have the correct privileges");
            }

            base.Delete();
        }

        /// <summary>
        /// Quotes use the Archive delete method, which the base delete logic consults.
        /// </summary>
        protected override TBase.eDeleteMethod DeleteMethod()
        {
            return Garrora.Data.TBase.eDeleteMethod.Archive;
        }

        /// <summary>
        /// Renumbers saved groups that are not deleted in memory as 1, 2, 3 and so on, in their
        /// current Order. For example, Orders 5, 2, 9 become 2→1, 5→2, 9→3. Groups with an ID of
        /// zero or below are left out and keep their Order.
        /// </summary>
        private void NormaliseGroupOrder()
        {
            var groups = ItemGroups_IncludingDeleted.FindAll(o => !o.InMemoryDeleted && o.ID > 0);
            // List.Sort is not stable, so groups with equal Order may end up in either sequence.
            groups.Sort((a, b) => a.Order.CompareTo(b.Order));
            var counter = 1;
            foreach (var group in groups)
            {
                group.Order = counter;
                counter++;
            }
        }

        /// <summary>
        /// Saves the location address, then the header (which sets this.ID), then items, rates,
        /// documents, no-data documents, equipment links, action lists, the sales process,
        /// classifications and groups. The header goes before the children because several children
        /// copy this.ID as their owner.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            // Passed by ref to DoUpdate and written back to VersionNumber after a successful
            // write.
            int newVersionNumber = this.VersionNumber;
            ArrayList fields = new ArrayList();
            int newID = 0;

            // if we use a manual user location address then handle Insersion or Update here first if not deleted
            if (_LocationAddress != null)
            {
                // The location address is saved here only when the quote uses a manual user
                // location address. A new address is added without a site reference before its
                // update. A deleted one is removed only if it has an ID.
                if (this.UseUserLocationAddress)
                {
                    if (this._LocationAddress.SomethingChanged || this._LocationAddress.InMemoryDeleted)
                    {
                        // Just do an update as it is a unique site or customer specific address. no Many 2 one
                        if (this._LocationAddress.SomethingChanged && !this._LocationAddress.InMemoryDeleted)
                        {
                            if (this._LocationAddress.ID <= 0)
                            {
                                this._LocationAddress.Add_WithoutSiteRef(false);
                            }
                            this._LocationAddress.Update();
                        }
                        if (this._LocationAddress.ID > 0 && this._LocationAddress.InMemoryDeleted)
                        {
                            this._LocationAddress.Delete();
                        }
                    }
                }
            }

            // The header row is written only when the quote changed or is a draft. A quote number
            // is drawn only when none is set and the quote is not a template, so templates can
            // keep QuoteNumber 0.
            if (this.SomethingChanged || isDraft)
            {
                if (this.QuoteNumber == 0 && this.IsTemplate == false)
                {
                    this.QuoteNumber = this.GetNextQuoteNumber();
                }

                // Repeats until DoUpdate returns a non-zero ID. A draft that hits a key violation
                // gets a new quote number and goes round again.
                do
                {
                    // The column list is rebuilt on each pass so a retry carries the newly drawn
                    // QuoteNumber.
                    fields.Clear();
                    fields.Add(new TBase.columnInfo("CompanyID", this._CompanyID));
                    // QuoteAddressID is written only when v3Address is null or empty.
                    if (string.IsNullOrEmpty(this.v3Address))
                    {
                        fields.Add(new TBase.columnInfo("QuoteAddressID", this._QuoteAddressID));
                    }
                    // LocationAddressID is written only when v3LocationAddress equals the empty
                    // string; a null value does not match. It is written as 0 when no address
                    // object is set.
                    if (this.v3LocationAddress == "")
                    {
                        if (this.LocationAddress == null)
                        {
                            fields.Add(new TBase.columnInfo("LocationAddressID", 0));
                        }
                        else
                        {
                            fields.Add(new TBase.columnInfo("LocationAddressID", this.LocationAddress.ID));
                        }
                    }
                    fields.Add(new TBase.columnInfo("QuoteNumber", this.QuoteNumber));
                    fields.Add(new TBase.columnInfo("Title", this.Title));
                    fields.Add(new TBase.columnInfo("Prefix", this.Prefix));
                    fields.Add(new TBase.columnInfo("CustRef", this.CustRef));
                    fields.Add(new TBase.columnInfo("OurRef", this.OurRef));
                    fields.Add(new TBase.columnInfo("QuoteDate", this.QuoteDate));
                    fields.Add(new TBase.columnInfo("ExchangeRate", this.ExchangeRate));
                    fields.Add(new TBase.columnInfo("ExchangeRateDate", this.ExchangeRateDate));
                    // Reads Currency.ID, so a currency must be set when the header is written.
                    fields.Add(new TBase.columnInfo("CurrencyID", Currency.ID));
                    fields.Add(new TBase.columnInfo("Prospect", this.Prospect));
                    // The Total column holds the calculated nett total, not a stored value.
                    fields.Add(new TBase.columnInfo("Total", this.TotalNettCalculated));
                    fields.Add(new TBase.columnInfo("SalesProcessID", this.SalesProcessID));
                    fields.Add(new TBase.columnInfo("Callout", this.Callout));
                    fields.Add(new TBase.columnInfo("CalloutTaxCodeID", this.CalloutTaxCodeID));
                    fields.Add(new TBase.columnInfo("CalloutTaxRate", this.CalloutTaxRate));
                    fields.Add(new TBase.columnInfo("CalloutTaxAmount", this.CalloutTaxAmount));
                    fields.Add(new TBase.columnInfo("CalloutTaxAmountNotRounded", this.CalloutTaxAmountNotRounded));
                    fields.Add(new TBase.columnInfo("Carriage", this.Carriage));
                    fields.Add(new TBase.columnInfo("CarriageTaxCodeID", this.CarriageTaxCodeID));
                    fields.Add(new TBase.columnInfo("CarriageTaxRate", this.CarriageTaxRate));
                    fields.Add(new TBase.columnInfo("CarriageTaxAmount", this.CarriageTaxAmount));
                    fields.Add(new TBase.columnInfo("CarriageTaxAmountNotRounded", this.CarriageTaxAmountNotRounded));
                    fields.Add(new TBase.columnInfo("TravelAtWorkRates", this.TravelAtWorkRates));
                    fields.Add(new TBase.columnInfo("Commissioned", this.Commissioned));
                    fields.Add(new TBase.columnInfo("ResponsibleUserID", this.ResponsibleUserID));
                    fields.Add(new TBase.columnInfo("QuoteCategoryClassificationID", this.QuoteCategoryClassificationID));
                    fields.Add(new TBase.columnInfo("Active", this.Active));
                    fields.Add(new TBase.columnInfo("RoundItemTax", this.RoundItemTax));
                    fields.Add(new TBase.columnInfo("Revision", this.Revision));
                    fields.Add(new TBase.columnInfo("NettMonthly", this.NettMonthly));
                    fields.Add(new TBase.columnInfo("Terms", this.Terms));
                    fields.Add(new TBase.columnInfo("RequiredDate", this.RequiredDate));
                    fields.Add(new TBase.columnInfo("IncidentItemID", this.IncidentItemID));
                    // The StatusClassificationID column is filled from
                    // QuoteStatusClassificationID.
                    fields.Add(new TBase.columnInfo("StatusClassificationID", this.QuoteStatusClassificationID));
                    fields.Add(new TBase.columnInfo("v3Address", this.v3Address));
                    fields.Add(new TBase.columnInfo("v3LocationAddress", this.v3LocationAddress));
                    fields.Add(new TBase.columnInfo("GroupedView", this.GroupedView));
                    // The ActionListsCompleteStored column receives the current completion
                    // percentage.
                    fields.Add(new TBase.columnInfo("ActionListsCompleteStored", this.ActionListsCompletePercent));
                    fields.Add(new TBase.columnInfo("IsTemplate", this.IsTemplate));

                    // Only templates keep their TemplateGUID; every other quote writes an empty
                    // string to that column.
                    if (this.IsTemplate)
                    {
                        fields.Add(new TBase.columnInfo("TemplateGUID", this.TemplateGUID));
                    } else
                    {
                        fields.Add(new TBase.columnInfo("TemplateGUID", ""));
                    }

                    fields.Add(new TBase.columnInfo("TemplateDescription", this.TemplateDescription));

                    // Remote Accept/Reject
                    fields.Add(new TBase.columnInfo("CustomerRemoteAcceptReject_Accepted", this.CustomerRemoteAcceptReject_Accepted));
                    fields.Add(new TBase.columnInfo("CustomerRemoteAcceptReject_Name", this.CustomerRemoteAcceptReject_Name));
                    fields.Add(new TBase.columnInfo("CustomerRemoteAcceptReject_AcceptRejectTime", this.CustomerRemoteAcceptReject_AcceptRejectTime));
                    fields.Add(new TBase.columnInfo("CustomerRemoteAcceptReject_Status", this.CustomerRemoteAcceptReject_Status));
                    fields.Add(new TBase.columnInfo("CustomerRemoteAcceptReject_CompanyID", this.CustomerRemoteAcceptReject_CompanyID));
                    fields.Add(new TBase.columnInfo("CustomerRemoteAcceptReject_Notes", this.CustomerRemoteAcceptReject_Notes));

                    // Update calculated field
                    this._TotalStored = this._TotalCalculated;

                    try
                    {
                        // DoUpdate returns the record's ID and passes back the new version number,
                        // and both are copied onto the quote.
                        newID = this.DoUpdate(fields, ref newVersionNumber, isDraft);
                        this.VersionNumber = newVersionNumber;
                        this.ID = newID;
                    }
                    catch (Core.Exceptions.GarroraKeyViolation err)
                    {
                        // Only drafts retry. For a non-draft quote the key violation is thrown on
                        // to the caller.
                        if (isDraft == false)
                        {
                            throw err;
                        }

                        // The old and new numbers are logged through TDebug; the assignment inside
                        // the string only captures the new number for the message.
                        int n = this.QuoteNumber;
                        string prevQuoteNumber = n.ToString();
                        this.QuoteNumber = this.GetNextQuoteNumber();
                        TDebug.Write("Non-unique QuoteNumber Exception");
                        TDebug.Write("   QuoteNumber was: [" + prevQuoteNumber +
                                     "], trying [" +
                                     (n = this.QuoteNumber).ToString() + "].");
                    }
                } while (newID == 0);
            }

            // Update all items
            this.NormaliseItemOrder();

            // For each item: one that changed deeply and is not deleted in memory is added if it
            // has no ID, then pointed at this quote and updated. One deleted in memory is deleted
            // only if it has an ID. A deleted item with no ID is dropped without a database call.
            if (_Items_IncludingDeleted != null)
            {
                foreach (TQuoteItem item in _Items_IncludingDeleted)
                {
                    if (item.SomethingChangedDeep && !item.InMemoryDeleted)
                    {
                        if (item.ID <= 0)
                        {
                            item.Add(false);
                        }
                        // Set after the header save, so a quote saved for the first time passes
                        // its new ID to its items.
                        item.QuoteID = this.ID;
                        item.Update();
                    }
                    if (item.ID > 0 && item.InMemoryDeleted)
                    {
                        item.Delete();
                    }
                }
            }

            // Link Rates
            if (this._RateLinks != null)
            {
                // Rates follow the same pattern, but Add is called only if it has not already been
                // called and the rate has no ID. Each saved rate is pointed at this quote's ID and
                // table.
                foreach (TRateLink rate in _RateLinks)
                {
                    if (rate.SomethingChangedDeep && !rate.InMemoryDeleted)
                    {
                        // Ensure AddCalled has been called on deep objects when generated by glue
                        if (!rate.AddCalled)
                        {
                            if (rate.ID <= 0)
                            {
                                rate.Add(false);
                            }
                        }
                        rate.ForeignID = ID;
                        rate.ForeignTable = DatabaseTableName;
                        rate.Update();
                    }
                    if (rate.ID > 0 && rate.InMemoryDeleted)
                    {
                        rate.Delete();
                    }
                }
            }

            // Update Documents
            if (_DocumentsIncludingDeleted != null)
            {
                // Documents are saved like items. ForeignObject is set to this quote instead of an
                // ID field.
                foreach (TDocument doc in _DocumentsIncludingDeleted)
                {
                    if (doc.SomethingChangedDeep && !doc.InMemoryDeleted)
                    {
                        if (doc.ID <= 0)
                        {
                            doc.Add(false);
                        }
                        doc.ForeignObject = this;
                        doc.Update();
                    }
                    if (doc.ID > 0 && doc.InMemoryDeleted)
                    {
                        doc.Delete();
                    }
                }
            }

            // update documents without data just in case
            if (_DocumentsNoDataIncludingDeleted != null)
            {
                // Documents held without their data are kept in a separate collection and are
                // saved by the same rules.
                foreach (TDocument noDataDoc in _DocumentsNoDataIncludingDeleted)
                {
                    if (noDataDoc.SomethingChangedDeep && !noDataDoc.InMemoryDeleted)
                    {
                        if (noDataDoc.ID <= 0)
                        {
                            noDataDoc.Add(false);
                        }

                        noDataDoc.ForeignObject = this;
                        noDataDoc.Update();
                    }

                    if (noDataDoc.ID > 0 && noDataDoc.InMemoryDeleted)
                    {
                        noDataDoc.Delete();
                    }
                }
            }

            //Equipment Links
            if (this._EquipmentLinksIncludingdeleted != null)
            {
                // Equipment links are added, updated or deleted as they stand; no owner fields are
                // set on them here.
                foreach (TEquipmentLink el in this._EquipmentLinksIncludingdeleted)
                {

                    if (el.SomethingChangedDeep && !el.InMemoryDeleted)
                    {
                        if (el.ID <= 0)
                        {
                            el.Add(false);
                        }
                        el.Update();
                    }
                    if (el.ID > 0 && el.InMemoryDeleted)
                    {
                        el.Delete();
                    }
                }
            }

            // Update ActionLists
            foreach (TActionList al in ActionLists)
            {
                if (!al.InMemoryDeleted && al.ForeignTable != DatabaseTableName)
                {
                    al.ForeignTable = DatabaseTableName;
                }
                if (!al.InMemoryDeleted && al.ForeignID != this.ID)
                {
                    al.ForeignID = this.ID;
                }

                if (al.SomethingChangedDeep && !al.InMemoryDeleted)
                {
                    if (al.ID <= 0)
                    {
                        al.Add(false);
                    }

                    al.Update();
                }
                if (al.ID > 0 && al.InMemoryDeleted)
                {
                    al.Delete();
                }
            }

            // Update Sales Process
            if (_SalesProcess != null)
            {
                if (_SalesProcess.SomethingChangedDeep && !_SalesProcess.InMemoryDeleted)
                {
                    if (_SalesProcess.ID <= 0)
                    {
                        _SalesProcess.Add(false);
                    }
                    _SalesProcess.Update();
                }
                if (_SalesProcess.ID > 0 && _SalesProcess.InMemoryDeleted)
                {
                    _SalesProcess.Delete();
                }
            }

            // Update Classifications
            if (this._ClassificationContainer != null)
            {
                TClassificationLink.SaveMethod(this.ClassificationContainer.Classifications);
                TClassificationLink.SaveMethod(this.ClassificationContainer.ClassificationsIncludingDefaults);
            }

            // Saved groups are renumbered first. Each group not deleted in memory is then pointed
            // at this quote before the same add, update and delete rules apply.
            if (_ItemGroups_IncludingDeleted != null)
            {
                NormaliseGroupOrder();

                foreach (TItemGroup group in _ItemGroups_IncludingDeleted)
                {
                    if (!group.InMemoryDeleted && group.ForeignTable != DatabaseTableName)
                    {
                        group.ForeignTable = DatabaseTableName;
                    }

                    if (!group.InMemoryDeleted && group.ForeignID != ID)
                    {
                        group.ForeignID = ID;
                    }

                    if (group.SomethingChangedDeep && !group.InMemoryDeleted)
                    {
                        if (group.ID <= 0)
                        {
                            group.Add(false);
                        }
                        group.Update();
                    }
                    if (group.ID > 0 && group.InMemoryDeleted)
                    {
                        group.Delete();
                    }
                }
            }
        }

        /// <summary>
        /// Called by UpdateSpecific before items are saved; its body is empty, so the call changes
        /// no item order.
        /// </summary>
        private void NormaliseItemOrder()
        {
        }

        /// <summary>
        /// With newItemOrder fixed at 0, the result is half of item.ItemOrder. For example,
        /// ItemOrder 10 gives 5.
        /// </summary>
        private decimal GetNextItemOrderAboveItem(TJobItem item, TJobItem ignoreItem, List<TJobItem> items)
        {
            decimal newItemOrder = 0;

            return newItemOrder + ((item.ItemOrder - newItemOrder) / 2);
        }

        /// <summary>
        /// Math.Ceiling(0.0m) is 0, so this returns 1 whatever ignoreItem is.
        /// </summary>
        private int GetNextItemOrder(TJobItem ignoreItem)
        {
            return Convert.ToInt32(Math.Ceiling(0.0m)) + 1;
        }


        /// <summary>
        /// Passes a null foreign object, so the copy is made with no link.
        /// </summary>
        public TQuote CreateCopy()
        {
            return CreateCopy(null, TLinker.eLinkReason.UNKNOWN);
        }

        /// <summary>
        /// Builds a new quote (added as a template when this one is a template) dated today, and
        /// copies header fields. It then copies groups and the items not deleted in memory, saves
        /// with one Update, and links the copy to foreignObject when one is given.
        /// </summary>
        public TQuote CreateCopy(TBase foreignObject, TLinker.eLinkReason linkReason)
        {
            var newQuote = new TQuote();
            if (this.IsTemplate)
            {
                newQuote.AddAsTemplate();
            } else
            {
                newQuote.Add();
            }

            newQuote.SomethingChanged = true;
            newQuote.QuoteDate = DateTime.Today;
            newQuote.IncidentItemID = this.IncidentItemID;
            newQuote.ResponsibleUserID = this.ResponsibleUserID;
            newQuote.CompanyID = this.CompanyID;
            newQuote.QuoteCategoryClassificationID = this.QuoteCategoryClassificationID;
            newQuote.Commissioned = this.Commissioned;

            // A manual location address is cloned into its own address record and saved at once,
            // so the copy holds a separate address ID. Otherwise the copy refers to the same
            // LocationAddressID.
            if (this.UseUserLocationAddress)
            {
                var newAddress = new TAddress();
                newAddress.Add_WithoutSiteRef(true);
                newAddress.Description = this.LocationAddress.Description;
                newAddress.Line1 = this.LocationAddress.Line1;
                newAddress.Line2 = this.LocationAddress.Line2;
                newAddress.Line3 = this.LocationAddress.Line3;
                newAddress.Town = this.LocationAddress.Town;
                newAddress.Postcode = this.LocationAddress.Postcode;
                newAddress.Notes = this.LocationAddress.Notes;
                newAddress.CountryCode = this.LocationAddress.CountryCode;
                newAddress.County = this.LocationAddress.County;
                newAddress.Update();

                newQuote.LocationAddressID = newAddress.ID;
            }
            else
            {
                newQuote.LocationAddressID = this.LocationAddressID;
            }

            newQuote.QuoteAddressID = this.QuoteAddressID;
            newQuote.Title = this.Title;
            newQuote.Prefix = this.Prefix;
            newQuote.Prospect = this.Prospect;
            newQuote.CustRef = this.CustRef;
            newQuote.Currency = this.Currency;
            // The exchange rate and its date are taken from the currency's current values, not
            // from this quote's stored ExchangeRate.
            newQuote.ExchangeRate = this.Currency.ExchangeRate;
            newQuote.ExchangeRateDate = this.Currency.RateDate;
            newQuote.SalesProcessID = this.SalesProcessID;
            newQuote.Callout = this.Callout;
            newQuote.Carriage = this.Carriage;
            newQuote.Notes = this.Notes;
            newQuote.CarriageTaxCodeID = this.CarriageTaxCodeID;
            newQuote.CalloutTaxCodeID = this.CalloutTaxCodeID;
            newQuote.TravelAtWorkRates = this.TravelAtWorkRates;
            newQuote.CalloutTaxRate = this.CalloutTaxRate;

            newQuote.CarriageTaxRate = this.CarriageTaxRate;

            newQuote.GroupedView = this.GroupedView;

            // Duplicate Groups
            var groupIDMap = new Dictionary<int, int>();
            foreach (TItemGroup group in ItemGroups)
            {
                TItemGroup newGroup = newQuote.AddItemGroup();
                newGroup.Qty = group.Qty;
                newGroup.Description = group.Description;

                groupIDMap.Add(group.ID, newGroup.ID);
            }

            // Items that are deleted in memory are skipped.
            foreach (TQuoteItem item in Items_IncludingDeleted.FindAll(o => o.InMemoryDeleted == false))
            {
                newQuote.CreateItemFromItem(item, groupIDMap);
            }

            // The single Update saves the new quote together with the groups and items it now
            // holds.
            newQuote.Update();

            if (foreignObject != null)
            {
                // Link to the foreign object
                new TLinker(foreignObject, newQuote, linkReason);
            }

            return newQuote;
        }

        /// <summary>
        /// Adds to this quote a new item of the same type as the given one, with its cost, labour,
        /// travel and other details, in the group that groupIDMap maps its group to, dated today.
        /// Returns the new item, or null when it could not be added.
        /// </summary>
        public TQuoteItem CreateItemFromItem(TQuoteItem item, Dictionary<int, int> groupIDMap)
        {
            // Make a new item of the same type in this quote
            var newItem = new TQuoteItem();
            // Fields are copied only when AddItem succeeds.
            var success = AddItem(newItem, item.ItemType);

            // When AddItem fails, nothing is copied and null is returned.
            if (success)
            {
                newItem.ItemOrder = item.ItemOrder;
                // The group is carried over only when the source item has a positive GroupID that
                // appears in the map. Otherwise the new item keeps the GroupID it was given by
                // AddItem.
                if (item.GroupID > 0 && groupIDMap.ContainsKey(item.GroupID))
                {
                    newItem.GroupID = groupIDMap[item.GroupID];
                }

                // Copy across common cost details
                newItem.ItemDate = System.DateTime.Today;
                newItem.TaxCodeID = item.TaxCodeID;
                newItem.ItemType = item.ItemType;
                newItem.ItemDate = System.DateTime.Today.Date;
                newItem.Quantity = item.Quantity;
                newItem.ContactID = item.ContactID;
                newItem.ContactCompanyID = item.ContactCompanyID;
                newItem.Price = item.Price;
                newItem.CostEach = item.CostEach;
                newItem.Markup = item.Markup;
                newItem.PartRef = item.PartRef;
                newItem.SupplierID = item.SupplierID;
                // Tax amounts are copied as stored, not recalculated.
                newItem.TaxAmount = item.TaxAmount;
                newItem.TaxAmountNotRounded = item.TaxAmountNotRounded;

                // Copy across labour details
                newItem.Mileage = item.Mileage;
                newItem.MileageChargeOutRate_Description = item.MileageChargeOutRate_Description;
                newItem.MileageChargeOutRate_FirstX = item.MileageChargeOutRate_FirstX;
                newItem.MileageChargeOutRate_FirstXRate = item.MileageChargeOutRate_FirstXRate;
                newItem.MileageChargeOutRate_Rate = item.MileageChargeOutRate_Rate;
                newItem.MileageCostRate_Description = item.MileageCostRate_Description;
                newItem.MileageCostRate_FirstX = item.MileageCostRate_FirstX;
                newItem.MileageCostRate_FirstXRate = item.MileageCostRate_FirstXRate;
                newItem.MileageCostRate_Rate = item.MileageCostRate_Rate;
                newItem.ChargeOutRate_Description = item.ChargeOutRate_Description;
                newItem.ChargeOutRate_FirstX = item.ChargeOutRate_FirstX;
                newItem.ChargeOutRate_FirstXAsHours = item.ChargeOutRate_FirstXAsHours;
                newItem.ChargeOutRate_FirstXRate = item.ChargeOutRate_FirstXRate;
                newItem.ChargeOutRate_Rate = item.ChargeOutRate_Rate;
                newItem.CostRate = item.CostRate;
                newItem.CostRate_Description = item.CostRate_Description;
                newItem.CostRate_FirstX = item.CostRate_FirstX;
                newItem.CostRate_FirstXAsHours = item.CostRate_FirstXAsHours;
                newItem.CostRate_FirstXRate = item.CostRate_FirstXRate;
                newItem.CostRate_Rate = item.CostRate_Rate;
                newItem.TravelAtWorkRates = item.TravelAtWorkRates;
                newItem.TravelChargeOutRate_Description = item.TravelChargeOutRate_Description;
                newItem.TravelChargeOutRate_FirstX = item.TravelChargeOutRate_FirstX;
                newItem.TravelChargeOutRate_FirstXAsHours = item.TravelChargeOutRate_FirstXAsHours;
                newItem.TravelChargeOutRate_FirstXRate = item.TravelChargeOutRate_FirstXRate;
                newItem.TravelChargeOutRate_Rate = item.TravelChargeOutRate_Rate;
                newItem.TravelCostRate_Description = item.TravelCostRate_Description;
                newItem.TravelCostRate_FirstX = item.TravelCostRate_FirstX;
                newItem.TravelCostRate_FirstXAsHours = item.TravelCostRate_FirstXAsHours;
                newItem.TravelCostRate_FirstXRate = item.TravelCostRate_FirstXRate;
                newItem.TravelCostRate_Rate = item.TravelCostRate_Rate;

                // copy item (clock on) times?
                if (Settings.Quotes.Defaults.CopyLabourItemTimes)
                {
                    newItem.StartTime = item.StartTime;
                    newItem.EndTime = item.EndTime;
                    newItem.HoursDurationDecimal = item.HoursDurationDecimal;
                }
                else
                {
                    newItem.StartTime = DateTime.Now;
                    newItem.EndTime = DateTime.Now;
                }

                // copy travel times?
                if (Settings.Quotes.Defaults.CopyTravelTimes)
                {
                    newItem.OutwardTravelStartTime = item.OutwardTravelStartTime;
                    newItem.OutwardTravelEndTime = item.OutwardTravelEndTime;
                    newItem.ReturnTravelStartTime = item.ReturnTravelStartTime;
                    newItem.ReturnTravelEndTime = item.ReturnTravelEndTime;
                    newItem.TravelTimeDecimal = item.TravelTimeDecimal;
                }

                // Copy other details
                newItem.Description = item.Description;
                newItem.Description_Formatted = item.Description_Formatted;
                newItem.UnitOfSale = item.UnitOfSale;
                newItem.CostFromPOItems = item.CostFromPOItems;
                newItem.ProductID = item.ProductID;
                newItem.CommissionRate = item.CommissionRate;
            }

            return success ? newItem : null;
        }

	    #region Create quote/template methods
        /// <summary>
        /// Adds a new template, copies the source quote onto it with documents and action lists,
        /// and saves it. The finally block cancels the node whenever it is still in Edit state. If
        /// ApplyTemplate or Update throws, the exception still reaches the caller after that
        /// cancel.
        /// </summary>
        public static TQuote CreateTemplateFromQuote(TQuote sourceQuote)
        {
            TQuote newTemplate = null;
            TQuote node = null;
            try
            {
                node = new TQuote();
                node.AddAsTemplate();

                node.ApplyTemplate(sourceQuote, true, true);

                node.Update();
                newTemplate = node;
            }
            finally
            {
                if (node != null && node.State == eState.Edit)
                {
                    node.Cancel();
                }
            }
            return newTemplate;
        }

        /// <summary>
        /// Copies onto this quote the header, groups, items, charges, rates, classifications and
        /// equipment of the given quote or template, with its documents and action lists when asked.
        /// This quote must have been added, so the copied children can take its ID.
        /// </summary>
        public void ApplyTemplate(TQuote template, bool includeDocuments, bool includeActionLists)
        {
            this.Title = template.Title;
            
            // The new quote is dated today rather than taking the template's date.
            this.QuoteDate = DateTime.Today;

            this.CompanyID = template.CompanyID;
            this.LocationAddressID = template.LocationAddressID;
            this.QuoteAddressID = template.QuoteAddressID;
            this.OurRef = template.OurRef;
            this.CustRef = template.CustRef;
            this.Prefix = template.Prefix;
            this.Terms = template.Terms;
            this.NettMonthly = template.NettMonthly;
            this.QuoteCategoryClassificationID = template.QuoteCategoryClassificationID;
            this.QuoteStatusClassificationID = template.QuoteStatusClassificationID;
            this.Notes = template.Notes;
            this.Notes_Formatted = template.Notes_Formatted;
            this.Currency = template.Currency;
            this.RoundItemTax = template.RoundItemTax;
            this.Carriage = template.Carriage;
            this.CarriageTaxCodeID = template.CarriageTaxCodeID;
            this.Commissioned = template.Commissioned;

            // Documents are copied only when includeDocuments is set. Each copy is added, filled
            // and saved at once, then held in DocumentsIncludingDeleted. Its ForeignTable is taken
            // from the source document rather than from this quote.
            var tDocuments = includeDocuments ? template.Documents : new List<TDocument>();
            foreach (TDocument source in tDocuments)
            {
                TDocument document = new TDocument();
                document.Add();
                document.ForeignTable = source.ForeignTable;
                // Copied children take this quote's ID. That ID has to exist already, so the
                // quote is added (AddAsTemplate or Add) before these copies are made.
                document.ForeignID = this.ID;
                document.Filename = source.Filename;
                document.FileLocation = source.FileLocation;
                document.Description = source.Description;
                document.Data = source.Data;
                document.EmbeddedFileSize = source.EmbeddedFileSize;
                document.IsDefault = source.IsDefault;
                document.IsFolder = source.IsFolder;
                document.Update();
                this.DocumentsIncludingDeleted.Add(document);
            }

            this.GroupedView = template.GroupedView;
            
            // Duplicate Groups
            Dictionary<int, int> groupIDMap = new Dictionary<int, int>();
            foreach (var group in template.ItemGroups)
            {
                var newGroup = this.AddItemGroup();
                newGroup.Qty = group.Qty;
                newGroup.Description = group.Description;
                groupIDMap.Add(group.ID, newGroup.ID);
            }

            // Sorts the list returned for the template in place by ItemOrder, so items are created
            // in that order. For example, ItemOrders 3, 1, 2 are created as 1, 2, 3. The list
            // iterated is the including-deleted one, and no filter is applied to it.
            var sourceItems = template.Items_IncludingDeleted;
            sourceItems.Sort((TQuoteItem a, TQuoteItem b) => a.ItemOrder.CompareTo(b.ItemOrder));

            foreach (TQuoteItem source in sourceItems)
            {
                this.CreateItemFromItem(source, groupIDMap);
            }

            // Carriage and callout charges and their tax codes, rates and amounts are copied after
            // the items are created.
            this.CarriageTaxCodeID = template.CarriageTaxCodeID;
            this.Carriage = template.Carriage;
            this.CarriageTaxAmount = template.CarriageTaxAmount;
            this.CarriageTaxAmountNotRounded = template.CarriageTaxAmountNotRounded;
            this.CarriageTaxRate = template.CarriageTaxRate;
            this.CalloutTaxCodeID = template.CalloutTaxCodeID;
            this.Callout = template.Callout;
            this.CalloutTaxAmount = template.CalloutTaxAmount;
            this.CalloutTaxAmountNotRounded = template.CalloutTaxAmountNotRounded;
            this.CalloutTaxRate = template.CalloutTaxRate;
            TRate.ApplyRates(template, this, false);

            // Each classification becomes a new link that is added, owned by this quote's ID (with
            // the source's ForeignTable), saved at once and placed in
            // ClassificationsIncludingDefaults.
            foreach (TClassificationLink classification in template.ClassificationContainer.Classifications)
            {
                TClassificationLink link = new TClassificationLink();
                link.Add();

                link.ClassificationID = classification.ClassificationID;
                link.ForeignTable = classification.ForeignTable;
                link.ForeignID = this.ID;

                // copy types too...
                if (link.ParentClassification.ClassificationType == eClassificationType.Free ||
                    link.ParentClassification.ClassificationType == eClassificationType.FreeMulti)
                {
                    if (link.ParentClassification.FreeType == eClassificationFreeType.DateTime)
                    {
                        link.UserValueDateTime = classification.UserValueDateTime;
                    }
                    else if (link.ParentClassification.FreeType == eClassificationFreeType.MemoText)
                    {
                        link.UserValueMemo = classification.UserValueMemo;
                    }
                    else if (link.ParentClassification.FreeType == eClassificationFreeType.Number)
                    {
                        link.UserValueNumber = classification.UserValueNumber;
                    }
                    else if (link.ParentClassification.FreeType == eClassificationFreeType.Text)
                    {
                        link.UserValueText = classification.UserValueText;
                    }
                    else if (link.ParentClassification.FreeType == eClassificationFreeType.YesNo)
                    {
                        link.UserValueYesNo = classification.UserValueYesNo;
                    }
                }

                link.Update();
                this.ClassificationContainer.ClassificationsIncludingDefaults.Add(link);
            }

            // Action lists are copied only when includeActionLists is set. Each is rebuilt from
            // the record named by its TemplateID, read with the Active option, and a
            // RecordNotFoundException skips that list. The new list is not saved here;
            // UpdateSpecific saves it and sets its owner when this quote is updated.
            foreach (TActionList actionList in includeActionLists ? template.ActionLists : new List<TActionList>())
            {
                try
                {
                    TActionList templateList = new TActionList(actionList.TemplateID, eReadOptions.Active);

                    TActionList newActionList = new TActionList();
                    newActionList.Add();
                    newActionList.ParentObject = this;
                    newActionList.IsTemplate = false;
                    newActionList.Description = templateList.Description;
                    newActionList.ShortCode = templateList.ShortCode;
                    newActionList.Category = templateList.Category;
                    newActionList.Notes = templateList.Notes;
                    newActionList.TemplateID = templateList.ID;
                    this.ActionLists.Add(newActionList);
                }
                catch (RecordNotFoundException)
                {
                }
            }

            // Equipment links are always copied and saved at once under this quote's ID and table;
            // they are not added to any collection on this quote.
            foreach (TEquipmentLink equipmentLink in template.EquipmentLinks)
            {
                TEquipmentLink newEquipmentLink = new TEquipmentLink();
                newEquipmentLink.Add();
                newEquipmentLink.ForeignID = this.ID;
                newEquipmentLink.ForeignTable = this._databaseTableName;
                newEquipmentLink.EquipmentID = equipmentLink.EquipmentID;
                newEquipmentLink.Update();
            }

        }

        /// <summary>
        /// Creates a quote from the template provided
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        public static TQuote CreateQuoteFromTemplate(TQuote template)
        {
            // Same pattern as CreateTemplateFromQuote, but the new record is added with Add rather
            // than AddAsTemplate, so the result is an ordinary quote. It is cancelled if still in
            // Edit state when the finally block runs.
            TQuote node = null;
            TQuote quo = null;
            try
            {
                quo = new TQuote();
                quo.Add();
                quo.ApplyTemplate(template, true, true);
                quo.Update();
                node = quo;
            }
            finally
            {
                if (quo != null && quo.State == eState.Edit)
                {
                    quo.Cancel();
                }
            }
            return node;
        }

        #endregion
    }
}
