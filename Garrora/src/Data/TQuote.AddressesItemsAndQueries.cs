/*
 * Extends the partial TQuote class with its addresses, documents, line items and static list
 * queries. The quote and location addresses each come either from a stored address record found by
 * ID or from free text in v3Address or v3LocationAddress. The text is parsed into an unsaved
 * TAddress, and non-empty text takes precedence over the record. Documents and items load once
 * into backing fields guarded by *_CACHED flags. Every filtered, typed or sorted view is then
 * derived from those cached lists. The static methods build SQL strings with placeholder tokens,
 * have Sql.Format expand them, and pass the result to GetListSQL.
 */
using System;
using System.Linq;
using Garrora.Interfaces;
using Garrora.Data;
using Garrora.Attributes;
using System.Collections.Generic;
using System.Reflection;
using Core.Exceptions;

namespace Garrora.Data
{
	/// <summary>
	/// Summary description for TQuote.
	/// </summary>
	public partial class TQuote : TBase, IHasNotes, IHasDocuments, IHasClassifications, IIsLinkable, IHasActionLists, IBase, IHasSalesProcess, IHasRates, IHasCostRates, IHasItems, IHasMaterialItems, IHasTimeItems, IHasMiscItems, IHasCurrency, IHasCompany, IHasUserLocationAddress
		, IHasSalesOrders, IHasJobSheets, IHasInvoices, IObjectLinkDescription, IHasProjects, IHasCalloutCharge, IHasDefaultDate, IHasPurchaseOrders, IHasGroupedItems, IIsGenericSearchable, IPrintable, IHasSalesEnquiries, IHasCalls, IRemoteCustomerIsolation, IRemoteSiteIsolation
		, IHasItemNumber, IHasEquipmentLinks, IHasEquipment, IHasHistory, ISupportsPropertyChangeNotificationsV2, IHasPCNCalculatedFields, IHasTemplates
	{
        /// <summary>
        /// Builds, and caches in _v3AddressObject, an in-memory TAddress from the free-text
        /// v3Address. Lines fill Line1, Line2, Line3, Town and County in order, and a detected
        /// postcode line is taken out of that sequence. Later edits to v3Address are not seen here
        /// until v3AddressObject_CACHED is cleared.
        /// </summary>
        public TAddress v3AddressObject
        {
            get
            {
                if (!v3AddressObject_CACHED)
                {
                    _v3AddressObject = new TAddress();
                    _v3AddressObject.ForeignTable = TCompany.DatabaseTableName;
                    _v3AddressObject.Description = "";

                    // This reads the backing field, not the QuoteAddress property, so Description
                    // is copied only if the QuoteAddress loader has already run. The QuoteAddress
                    // getter does run it before returning this object.
                    if (_QuoteAddress != null)
                    {
                        _v3AddressObject.Description = _QuoteAddress.Description;
                    }



                    // Carriage returns are removed before splitting on line feeds, so both CRLF
                    // and LF text work. For example, "1 High St\r\nLeeds\r\nLS1 1AA" gives three
                    // lines. Blank lines are kept and still use up a slot.
                    string[] Lines = v3Address.Replace("\r", "").Split('\n');
                    int i = AddressValidation.ValidUkPostCodeIndex(Lines);
                    string PostCode = "";
                    try
                    {
                        // A postcode is taken only for an index above zero, so a postcode on the
                        // first line is never detected. Any exception from the indexing is
                        // swallowed, which leaves PostCode empty.
                        if (i > 0)
                        {
                            PostCode = Lines[i];
                        }
                    }
                    catch
                    {
                    }
                    _v3AddressObject.Postcode = PostCode;
                    int Max = 0;
                    foreach (string Line in Lines)
                    {
                        // Every line whose text equals the detected postcode is skipped and does
                        // not advance Max. With the three lines above and the postcode at index 2,
                        // "1 High St" goes to Line1, "Leeds" to Line2, and Town stays unset.
                        if (PostCode == "" || Line != PostCode)
                        {
                            // Max counts the non-postcode lines placed so far. Lines after the
                            // sixth fall through the switch and are dropped.
                            switch (Max)
                            {

                                case 0:
                                    _v3AddressObject.Line1 = Line;
                                    break;
                                case 1:
                                    _v3AddressObject.Line2 = Line;
                                    break;
                                case 2:
                                    _v3AddressObject.Line3 = Line;
                                    break;
                                case 3:
                                    _v3AddressObject.Town = Line;
                                    break;
                                case 4:
                                    _v3AddressObject.County = Line;
                                    break;
                                case 5:
                                    // The sixth non-postcode line becomes the postcode only when
                                    // no postcode was detected. Otherwise it is discarded.
                                    if (PostCode == null || PostCode == "")
                                    {
                                        _v3AddressObject.Postcode = Line;
                                    }
                                    break;
                            }
                            Max++;
                        }
                    }

                    v3AddressObject_CACHED = true;
                }
                return _v3AddressObject;
            }
        }
        
        /// <summary>
        /// Returns the parsed v3Address object whenever that text is non-empty. Otherwise it
        /// returns the stored address record loaded by QuoteAddressID.
        /// </summary>
        [GarroraReportOptions(true, true, "Address (owner)")]
        [Garrora.Attributes.ObjectTree("Quote Address", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TAddress QuoteAddress
        {
            get
            {
                if (!QuoteAddress_CACHED)
                {
                    // The field is reset before loading, so an ID of zero or less, or an ID with
                    // no matching record, leaves null cached.
                    _QuoteAddress = null;
                    if (QuoteAddressID>0)
                    {
                        try
                        {
                            // AnyButDraft is passed as the read option. A RecordNotFoundException
                            // is swallowed and the null from the line above is kept.
                            _QuoteAddress = new TAddress(QuoteAddressID, TBase.eReadOptions.AnyButDraft);
                        }
                        catch (RecordNotFoundException Ex)
                        {
                            
                        }
                    }
                    QuoteAddress_CACHED = true;
                }

                // Non-empty free text wins over the loaded record, although the record was still
                // loaded above so v3AddressObject can borrow its Description.
                if (!String.IsNullOrEmpty(v3Address))
                {
                    return v3AddressObject;
                }


                return _QuoteAddress;
            }
            set
            {
                // The value must be non-null because its ID is read. Clearing v3Address makes
                // later reads return this record instead of parsed text.
                _QuoteAddress = value;
                QuoteAddress_CACHED = true;
                _QuoteAddressID = value.ID;
                v3Address = "";
            }
        }

        /// <summary>
        /// Parses v3LocationAddress into a cached in-memory TAddress. It uses the same
        /// line-to-field rules as v3AddressObject and takes the Description from an already loaded
        /// _LocationAddress.
        /// </summary>
        public TAddress v3LocationAddressObject
        {
            get
            {
                if (!v3LocationAddressObject_CACHED)
                {
                    _v3LocationAddressObject = new TAddress();
                    _v3LocationAddressObject.ForeignTable = TCompany.DatabaseTableName;
                    _v3LocationAddressObject.Description = "";
                    if (_LocationAddress != null)
                    {
                        _v3LocationAddressObject.Description = _LocationAddress.Description;
                    }

                    // The split, postcode detection and slot filling below match v3AddressObject
                    // exactly. A change to one parser may need the same change in the other.
                    string[] Lines = v3LocationAddress.Replace("\r", "").Split('\n');
                    int i = AddressValidation.ValidUkPostCodeIndex(Lines);
                    string PostCode = "";
                    try
                    {
                        if (i > 0)
                        {
                            PostCode = Lines[i];
                        }
                    }
                    catch
                    {
                    }
                    _v3LocationAddressObject.Postcode = PostCode;
                    int Max = 0;
                    foreach (string Line in Lines)
                    {
                        if (PostCode == "" || Line != PostCode)
                        {
                            switch (Max)
                            {

                                case 0:
                                    _v3LocationAddressObject.Line1 = Line;
                                    break;
                                case 1:
                                    _v3LocationAddressObject.Line2 = Line;
                                    break;
                                case 2:
                                    _v3LocationAddressObject.Line3 = Line;
                                    break;
                                case 3:
                                    _v3LocationAddressObject.Town = Line;
                                    break;
                                case 4:
                                    _v3LocationAddressObject.County = Line;
                                    break;
                                case 5:
                                    if (PostCode == null || PostCode == "")
                                    {
                                        _v3LocationAddressObject.Postcode = Line;
                                    }
                                    break;
                            
                            }
                            Max++;
                        }
                    }

                    v3LocationAddressObject_CACHED = true;
                }
                return _v3LocationAddressObject;
            }
        }


        /// <summary>
        /// Goes through the LocationAddress property, so this may be the parsed free-text address
        /// rather than a stored record.
        /// </summary>
        [GarroraReportOptions(true, false, "Location Address")]
        public string LocationAddressAsString
        {
            get
            {
                //if NULL - return empty string
                if (LocationAddress == null)
                {
                    return "";
                }
                return this.LocationAddress.ToString();
            }
        }

        [GarroraReportOptions(true, false, "Location Address (Description)")]
        public string LocationAddressDescriptionAsString
        {
            get
            {
                //if NULL - return empty string
                if (LocationAddress == null)
                {
                    return "";
                }
                // Passes eAddressFormat.SingleLine with true, which differs from the plain
                // ToString call in LocationAddressAsString.
                return this.LocationAddress.ToString(eAddressFormat.SingleLine, true);
            }
        }

		/// <summary>
		/// Works like QuoteAddress, but it reads _LocationAddressID with the Any_USE_WITH_CARE
		/// option and sets the loaded record's ParentObject to this quote.
		/// </summary>
		[ActionRecipient("Location Address (Main Contact)")]
		[Garrora.Attributes.ObjectTree("Location Address", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public TAddress LocationAddress
        {
            get
            {
                if (!LocationAddress_CACHED)
                {
                    _LocationAddress = null;
                    // An ID of zero or less, such as the -1 written by the setter for null, caches
                    // null without querying.
                    if (_LocationAddressID > 0)
                    {
                        try
                        {
                            _LocationAddress = new TAddress(_LocationAddressID, TBase.eReadOptions.Any_USE_WITH_CARE);
                            _LocationAddress.ParentObject = this;
                        }
                        catch (RecordNotFoundException Ex)
                        {
                            
                        }
					}
                    else
                    {
                        _LocationAddress = null;
                    }
                    LocationAddress_CACHED = true;
                }

                if (!String.IsNullOrEmpty(v3LocationAddress))
                {
                    return v3LocationAddressObject;
                }

                return _LocationAddress;
            }

            set 
            {
                // The cache flag is set first, so the assigned value is returned as-is without a
                // reload. A null value is stored as ID -1.
                LocationAddress_CACHED = true;
                _LocationAddress = value;
                if (value == null)
                {
                    _LocationAddressID = -1;
                }
                else
                {
                    _LocationAddressID = value.ID;
                }
                // Clearing the free text lets the assigned record take precedence on the next
                // read.
                v3LocationAddress = "";
            }

		}

		/// <summary>
		/// Yields a company only when the location address belongs to a company, judged by
		/// ForeignTable. It yields null in every other case, including a parsed free-text address.
		/// </summary>
		[ActionRecipient("Location Company (Main Contact)")]
		public TCompany LocationCompany
		{
			get
			{
				// Parsed free-text addresses have ForeignTable set to the company table, so this
				// branch applies to them as well.
				if (LocationAddress != null && LocationAddress.ForeignTable == TCompany.DatabaseTableName)
				{
					return LocationAddress.Company;
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Reads true only when a location address exists and its ForeignTable is null or empty. A
		/// null location address reads false.
		/// </summary>
		public bool UseUserLocationAddress
		{
			get
			{
				bool result = false;
				if (LocationAddress != null)
				{
					if (string.IsNullOrEmpty(LocationAddress.ForeignTable))
					{
						result = true;
					}
				}
				return result;
			}
			set
			{
				// Nothing happens unless propertyChangeChecks accepts the change from the current
				// value to the new one.
				if (propertyChangeChecks(this, UseUserLocationAddress, value, "UseUserLocationAddress"))
				{
					if (value)
					{
						// Setting true creates and adds a placeholder address record, then points
						// _LocationAddressID at its ID. The ID is assigned only after
						// Add_WithoutSiteRef, so it reflects the added record.
						TAddress Address = new TAddress();
						Address.Add_WithoutSiteRef(true);
						Address.AddressText = "NEW ADDRESS";
						Address.ParentObject = this;

						this._LocationAddressID = Address.ID;
					}
					// The cache is cleared in both branches so the next read reloads by ID.
					// Setting false leaves the existing ID in place. Clearing the free text stops
					// it from masking the reloaded record.
					LocationAddress_CACHED = false;
					v3LocationAddress = "";
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

        /// <summary>
        /// Returns a new filtered list on each call. Adding to it does not change the cached
        /// documents.
        /// </summary>
        public List<TDocument> Documents
        {
            get
            {
                return DocumentsIncludingDeleted.FindAll(o => !o.InMemoryDeleted);
            }
        }

		
		public List<TDocument> DocumentsIncludingDeleted
		{
			get
			{
				Utils.DebugGetter(Documents_CACHED, ID, "TQuote.DocumentsIncludingDeleted");
				if (Documents_CACHED)
					return _DocumentsIncludingDeleted;
				// Loads by this quote's ID and table name once. After that, the cached list is
				// returned until Documents_CACHED is cleared.
				_DocumentsIncludingDeleted = TDocument.GetList(this.ID, _databaseTableName, this);
				Documents_CACHED = true;
				return _DocumentsIncludingDeleted;
			}
            set
            {
                // The setter does not set Documents_CACHED, so an assigned list survives only if
                // the cache flag is already set. Otherwise the next read replaces it.
                _DocumentsIncludingDeleted = value;
            }
		}


        [PCNProperty(typeof(List<int>), "Products", "ProductIDs", DropDownSpec = "PRODUCT_SELECT_BUTTON", IsTriggerProperty = false)]
        public List<int> ProductIDs
        {
            get
            {
                // Null product IDs and IDs of zero or less are dropped. For example, materials
                // with IDs 5, null and 0 give [5].
                return this.Materials.Select(i => i.ProductID).Where(id => id.HasValue && id.Value > 0).Cast<int>().ToList();
            }
        }

		[Garrora.Attributes.ObjectTree("Materials", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public List<TQuoteItem> Materials  
		{ 
			get
            {
                // The item views narrow in two steps: first by ItemType from
                // Items_IncludingDeleted, then by removing in-memory-deleted items.
                return Materials_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);
			}
		} 
		public List<IMaterialItem> Materials_As_IMaterialItem  
		{ 
			get
            {
				// Cast throws InvalidCastException if an item does not implement the target
				// interface.
				return Materials.Cast<IMaterialItem>().ToList();
			}
		}
		public List<IHasProduct> Materials_AS_IHasProduct
		{
			get
            {
				return Materials.Cast<IHasProduct>().ToList();
			}
		}
		[Garrora.Attributes.ObjectTree("Times", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public List<TQuoteItem> Times  
		{ 
			get
            {
                return Times_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);
			}
		}
		public List<ITimeItem> Times_As_ITimeItem
		{
			get
            {
				return Times.Cast<ITimeItem>().ToList();
			}
		}
		[Garrora.Attributes.ObjectTree("Misc", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public List<TQuoteItem> Misc  
		{ 
			get
            {
                return Misc_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);
			}
		} 
		public List<IMiscItem> Misc_As_IMiscItem  
		{ 
			get
            {
				return Misc.Cast<IMiscItem>().ToList();
			}
		}


        public List<TQuoteItem> Materials_IncludingDeleted
        {
            get
            {
                // Rebuilt from the cached item list on every read, so the result reflects items
                // added through AddItem straight away.
                return Items_IncludingDeleted.FindAll(o =>o.ItemType == eItemType.Material);
            }
        }

        public List<TQuoteItem> Times_IncludingDeleted
        {
            get
            {
                return Items_IncludingDeleted.FindAll(o => o.ItemType == eItemType.Time);
            }
        }

        public List<TQuoteItem> Misc_IncludingDeleted
        {
            get
            {
                return Items_IncludingDeleted.FindAll(o => o.ItemType == eItemType.Misc);
            }
        }

		/// <summary>
		/// The IItem overloads cast to TQuoteItem, which throws InvalidCastException for any other
		/// implementation.
		/// </summary>
		public bool AddItem(IItem item, eItemType itemType)
		{
			return AddItem((TQuoteItem)item, itemType);
		}

        public bool AddItemWithoutDefaults(IItem item, eItemType itemType)
        {
            // Passes insertDefaults false, so the item is initialised with AddWithoutDefaults
            // instead of Add.
            return AddItem((TQuoteItem)item, itemType, null, null, false);
        }

		public bool AddItem(TQuoteItem item, eItemType itemType)
        {
            return AddItem(item, itemType, null, null);
        }

        /// <summary>
        /// Adds the item to this quote and gives it an ItemOrder. The order is either a midpoint
        /// just above insertAboveItem, or one past the current highest order. The call returns
        /// false when the privilege check fails or Lock(false) fails.
        /// </summary>
        public bool AddItem(TQuoteItem item, eItemType itemType, TQuoteItem insertAboveItem, List<TQuoteItem> items, bool insertDefaults = true)
        {
            //If you don't have this right then dont allow item to be added!
            if (!CheckPrivilgesOnPropertyChange(this, "AddItem", item))
            {
                return false;
            }

            bool result = false;
            if (Lock(false))
            {
                // ParentObject is set before Add or AddWithoutDefaults runs. ItemType and, for
                // materials, the company markup are set afterwards.
                item.ParentObject = this;
                if (insertDefaults)
                {                    
                    item.Add();
                }
                else
                {
                    item.AddWithoutDefaults();
                }
                item.SomethingChanged = true;
                item.ItemType = itemType;
                if (this.Company != null && itemType == eItemType.Material)
                {
                    item.Markup = this.Company.MarkupDiscount;
                }

                // This goes through the property, which makes sure the items are loaded. That
                // matters because the two order helpers below read the _Items_IncludingDeleted
                // field directly.
                Items_IncludingDeleted.Add(item);
                if (insertAboveItem != null)
                {
                    // The new item is already in the list, so it is passed as the item to ignore
                    // when the helper scans the existing orders.
                    item.ItemOrder = GetNextItemOrderAboveItem(insertAboveItem, item, items);
                }
                else
                {
                    item.ItemOrder = Convert.ToInt32(GetNextItemOrder(item));
                }
                result = true;
                // NormaliseItemOrder runs after every successful add, so fractional midpoint
                // orders may not remain as computed.
                NormaliseItemOrder();
            }
            return result;
        }

        /// <summary>
        /// Returns the midpoint between the target item's order and the highest order below it,
        /// excluding ignoreItem. Deleted items are included in the scan. For example, orders 1, 2
        /// and 3 with a target of 3 give 2 + (3 - 2) / 2 = 2.5. With nothing below a target of 1,
        /// the result is 0.5.
        /// </summary>
        private decimal GetNextItemOrderAboveItem(TQuoteItem item, TQuoteItem ignoreItem, List<TQuoteItem> items)
        {
            decimal next = 0;
            foreach (TQuoteItem gItem in _Items_IncludingDeleted)
            {
                if (gItem.ItemOrder < item.ItemOrder && (ignoreItem == null || gItem != ignoreItem))
                {
                    if (gItem.ItemOrder > next)
                    {
                        next = gItem.ItemOrder;
                    }
                }
            }

            return next = next + (item.ItemOrder - next) / 2;
        }



        /// <summary>
        /// Returns the ceiling of the highest order, excluding ignoreItem, plus one. For example,
        /// orders 1 and 2.5 give 3 + 1 = 4, and an empty list gives 1. Deleted items still count.
        /// </summary>
        private int GetNextItemOrder(TQuoteItem ignoreItem)
        {
            decimal next = 0;
            foreach (TQuoteItem gItem in _Items_IncludingDeleted)
            {
                if (ignoreItem == null || gItem != ignoreItem)
                {
                    if (gItem.ItemOrder > next)
                    {
                        next = gItem.ItemOrder;
                    }
                }
            }
            return Convert.ToInt32(Math.Ceiling(next)) + 1;
        }

        /// <summary>
        /// Each item type is sorted on its own and then concatenated as times, materials and misc.
        /// The list is never sorted as a whole.
        /// </summary>
        public List<TQuoteItem> Items_OrderedByGroup  
		{ 
			get
            {
                List<TQuoteItem> result = new List<TQuoteItem>();
                result.AddRange(Times_OrderedByGroup);
                result.AddRange(Materials_OrderedByGroup);
                result.AddRange(Misc_OrderedByGroup);
                return result;                
			}
		}

        public List<TQuoteItem> Items_OrderedByItemOrder
        {
            get
            {
                List<TQuoteItem> result = new List<TQuoteItem>();
                result.AddRange(Times_OrderedByItemOrder);
                result.AddRange(Materials_OrderedByItemOrder);
                result.AddRange(Misc_OrderedByItemOrder);
                return result;
            }
        }

        public List<TQuoteItem> Materials_OrderedByGroup  
		{ 
			get
            {
                var result = new List<TQuoteItem>(Materials);
                // List.Sort is not stable, so items with equal GroupAndItemOrder can come out in
                // any order.
                result.Sort((a, b) => a.GroupAndItemOrder.CompareTo(b.GroupAndItemOrder));
                return result;
			}
		}

        public List<TQuoteItem> Misc_OrderedByGroup  
		{ 
			get
            {
                List<TQuoteItem> result = new List<TQuoteItem>(Misc);
                result.Sort((a, b) => a.GroupAndItemOrder.CompareTo(b.GroupAndItemOrder));
                return result;
			}
		}

        public List<TQuoteItem> Times_OrderedByGroup  
		{ 
			get
            {
                List<TQuoteItem> result = new List<TQuoteItem>(Times);
                result.Sort((a, b) => a.GroupAndItemOrder.CompareTo(b.GroupAndItemOrder));
                return result;
			}
		} 

        public List<TQuoteItem> Items  
		{ 
			get
            {
                return Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);
			}
		} 

        public List<TQuoteItem> Materials_OrderedByItemOrder
        {
            get
            {
                var result = new List<TQuoteItem>(Materials);
                // Sorts a copy, so the cached item list keeps its load order.
                result.Sort((a, b) => a.ItemOrder.CompareTo(b.ItemOrder));
                return result;
            }
        }

        public List<TQuoteItem> Times_OrderedByItemOrder
        {
            get
            {
                List<TQuoteItem> result = new List<TQuoteItem>(Times);
                result.Sort((a, b) => a.ItemOrder.CompareTo(b.ItemOrder));
                return result;
            }
        }

        public List<TQuoteItem> Misc_OrderedByItemOrder
        {
            get
            {
                List<TQuoteItem> result = new List<TQuoteItem>(Misc);
                result.Sort((a, b) => a.ItemOrder.CompareTo(b.ItemOrder));
                return result;
            }
        }




		public List<TQuoteItem> Items_IncludingDeleted
        {
            get
            {
				// Loads every item for this quote through TQuoteItem.GetList once, including
				// in-memory-deleted ones, and keeps the list in _Items_IncludingDeleted.
				Utils.DebugGetter(Items_IncludingDeleted_CACHED, ID, "TQuote.Items_IncludingDeleted");
				if (Items_IncludingDeleted_CACHED)
					return _Items_IncludingDeleted;

                _Items_IncludingDeleted = TQuoteItem.GetList(this);

                Items_IncludingDeleted_CACHED = true;
                return _Items_IncludingDeleted;
            }
            set
            {
                // The setter runs propertyChangeChecks but does not set
                // Items_IncludingDeleted_CACHED. An assigned list is therefore kept only once the
                // cache flag is set.
                propertyChangeChecks();
                _Items_IncludingDeleted = value;
            }
        }

		/// <summary>
		/// An ID of -1 with no read options gives a new, unsaved quote and skips the database read.
		/// </summary>
		public TQuote() : this(-1, TBase.eReadOptions.none) { }

		private string _responsibleUser = string.Empty;

		public TQuote(int ItemID, eReadOptions opt)
			: base(ItemID, opt)
		{
			// DateAdded defaults to now. For an ID above zero, ReadDatabase runs after these
			// assignments.
			this._DateAdded = System.DateTime.Now;
            _databaseTableName = DatabaseTableName;
			if (ItemID > 0)
			{
				ReadDatabase();
			}
		}
        

        public override string ToString()
        {
            return "Quote " + QuoteNumber.ToString();
        }

        /// <summary>
        /// Returns one more than the highest number among non-template quotes, after the row
        /// filters that Sql.Format adds. A NULL result or a query failure counts as 0. If the
        /// configured starting number is larger, it is returned instead. For example, a max of 41
        /// with a start of 100 gives 100, and a max of 150 gives 151.
        /// </summary>
        public int GetNextQuoteNumber()
        {
            int Max;
            try
            {
                Max = Sql.ExecuteGetFirstValue(Sql.Format("select max(quoteNumber) from quote where ([IsTemplate] IS NULL OR [IsTemplate]={false}) {!deleted} {!archived} ")) ?? 0;
            }
            catch
            {
                Max = 0;
            }
            if (Settings.Quotes.Numbering.StartingNumber > (Max + 1))
            {
                return Settings.Quotes.Numbering.StartingNumber;
            }
            else
            {
                return Max + 1;
            }
        }

        /// <summary>
        /// Upcasts each quote returned by GetListSQL so the result can feed generic search lists.
        /// </summary>
        public static List<TSuperBase> GetSearchListSQL(string SQL)
        {
            List<TSuperBase> result = new List<TSuperBase>();
            foreach (TQuote quote in TQuote.GetListSQL(SQL))
            {
                result.Add(quote);
            }
            return result;
        }

        /// <summary>
        /// A quote matches when the user is the company's account manager, added the quote, or is
        /// its responsible user. Both the date bounds and the table placeholders use {0}, and the
        /// user ID uses {1}.
        /// </summary>
        public static List<TQuote> GetListForResponsibleContact(int userID, DateTime? start, DateTime? end)
		{
			string SQL = "";
			SQL = "select Quote.* from ({0} inner join Company on Company.ID = {0}.[CompanyID]) where ([company].[AccountManagerID] = {1}  ";
			SQL +=" or [Quote].[AddedUserID] = {1} or [Quote].[ResponsibleUserID] = {1})";

			// Dates filter only when both start and end are supplied. Both bounds are inclusive.
			if (start != null && end != null)
			{
				string DateFrom = TContext.Current.DbConfig.CurrDb.FormatDateAndTime((System.DateTime)start);
				string DateTo = TContext.Current.DbConfig.CurrDb.FormatDateAndTime((System.DateTime)end);
                SQL += "and [QuoteDate]>=" + DateFrom + " AND [QuoteDate]<=" + DateTo; ;
			}

            SQL += " and ([Quote].[IsTemplate] IS NULL OR [Quote].[IsTemplate]={false}) ";
            SQL += " {!dad}";

			return TQuote.GetListSQL(Sql.Format(SQL, true, TQuote.DatabaseTableName, TQuote.DatabaseTableName, userID));
		}

        /// <summary>
        /// The company ID is {1}. The {!dad} token is added only when readOptions is Active, while
        /// templates are always excluded.
        /// </summary>
        public static List<TQuote> GetList(int companyID, DateTime start, DateTime end, TBase.eReadOptions readOptions = eReadOptions.Active)
		{
			string SQL = "";
			SQL = "select * from {0} where [CompanyID] = {1} ";
			string DateFrom = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(start);
			string DateTo = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(end);
			SQL += "and [QuoteDate]>=" + DateFrom + " AND [QuoteDate]<=" + DateTo;
			if (readOptions == eReadOptions.Active)
			{
				SQL += " {!dad}";
			}
            SQL += " and ([IsTemplate] IS NULL OR [IsTemplate]={false}) ";
			return TQuote.GetListSQL(Sql.Format(SQL, true, TQuote.DatabaseTableName, TQuote.DatabaseTableName, companyID));
		}

        /// <summary>
        /// Uses inclusive QuoteDate bounds across all companies, with the {!dad} token and the
        /// template exclusion applied.
        /// </summary>
        public static List<TQuote> GetList(DateTime start, DateTime end)
        {
            string DateFrom = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(start);
            string DateTo = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(end);
            return TQuote.GetListSQL(Sql.Format(
                "select Quote.* from {0} WHERE [QuoteDate]>=" + DateFrom + " AND [QuoteDate]<=" + DateTo + " {!dad}" 
                + " and ([Quote].[IsTemplate] IS NULL OR [Quote].[IsTemplate]={false}) "
				, TQuote.DatabaseTableName));
            
        }

        /// <summary>
        /// The incident item ID is concatenated directly as an integer.
        /// </summary>
        public static List<TQuote> GetListForIncidentItem(int incidentItemID)
        {
            return TQuote.GetListSQL(Sql.Format("select Quote.* from {0} WHERE [IncidentItemID]=" + incidentItemID.ToString() + " {!dad}"
                + " and ([Quote].[IsTemplate] IS NULL OR [Quote].[IsTemplate]={false}) "
				, TQuote.DatabaseTableName));
            
        }

        /// <summary>
        /// Both parameterless routes end in GetList(null, null, readOptions), which takes the
        /// branch with no company and no address filter.
        /// </summary>
        public static List<TQuote> GetList()
        {
            return TQuote.GetList(eReadOptions.Active);
        }

        public static List<TQuote> GetList(eReadOptions readOptions)
		{
			return TQuote.GetList(null, null, readOptions);
		}

        /// <summary>
        /// Unlike the other queries, this one has no template exclusion, so archived or deleted
        /// templates are returned too.
        /// </summary>
        public static List<TQuote> GetArchivedAndDeleted()
        {
            return TQuote.GetListSQL(Sql.Format("select {0}.* FROM {0} WHERE [archived]={true} OR [deleted]={true}", TQuote.DatabaseTableName));
        }

        public static List<TQuote> GetListOfTemplates()
        {
            return TQuote.GetListSQL(Sql.Format("select * from {0} where [IsTemplate]={true} {!dad}", TQuote.DatabaseTableName));
        }

		public static List<TQuote> GetList(int? companyID, int? addressID)
		{
			return TQuote.GetList(companyID, addressID, eReadOptions.Active);
		}

        /// <summary>
        /// Matches on the Grouping of the quote's location address, not on its QuoteAddressID.
        /// </summary>
        public static List<TQuote> GetListByLocation(int addressGrouping)
        {
            return TQuote.GetListSQL(Sql.Format(""
              +"select [Quote].* from [Quote] INNER JOIN [Address] ON [Address].ID = Quote.LocationAddressID "
              +"WHERE  [Address].[Grouping] = " + addressGrouping.ToString() + " "
              +"and ([Quote].[IsTemplate] IS NULL OR [Quote].[IsTemplate]={false}) "
              +"{!dad} "
              , true, TQuote.DatabaseTableName));
        }

        public static List<TQuote> GetListByEquipment(int equipmentID)
        {
            string SQL = ""
                       + "select Quote.* from Quote, equipmentlink "
                       + "where Quote.id = equipmentlink.foreignId AND equipmentlink.foreignTable='[Quote]' "
                       + "and equipmentlink.EquipmentID = {0} and  (Quote.IsTemplate = {false} or Quote.IsTemplate is Null) "
                       + "{!dad} ";

            // The {!dad} token is formatted separately for the equipment link table and appended
            // after the main query. The main SQL's own token is expanded for [Quote].
            string aa = Sql.Format("{!dad}", true, TEquipmentLink.DatabaseTableName);

            return TQuote.GetListSQL(Sql.Format(SQL, true, "[Quote]", equipmentID) + aa);
        }


        /// <summary>
        /// A non-null companyID or addressID adds an AND clause for each one. addressID is compared
        /// with QuoteAddressID. Active reads add {!dad}, and every other read option adds {!draft}.
        /// With both IDs null, only those row and template filters apply.
        /// </summary>
        public static List<TQuote> GetList(int? companyID, int? addressID, eReadOptions readOptions)
		{
			string SQL = "";
			if (companyID != null || addressID != null)
			{
				SQL = "select Quote.* from Quote ";
				SQL += "where 1=1 ";

				if (companyID != null)
				{
					SQL += "and Quote.CompanyID = " + companyID.ToString() + " ";
				}

				if (addressID != null)
				{
					SQL += "and Quote.QuoteAddressID = " + addressID.ToString() + " ";
				}

                SQL += "and ([Quote].[IsTemplate] IS NULL OR [Quote].[IsTemplate]={false}) ";

                if (readOptions == eReadOptions.Active)
				{
					SQL += " {!dad} ";
				}
				else
				{
					SQL += " {!draft} ";
				}

				SQL = Sql.Format(SQL, true, "[Quote]");
			}
			else
			{
				SQL = "select * FROM Quote WHERE 1=1 ";

				if (readOptions == eReadOptions.Active)
				{
					SQL += "{!dad} ";
				}
				else
				{
					SQL += " {!draft} ";
				}

                SQL += "and ([IsTemplate] IS NULL OR [IsTemplate]={false}) ";
				

				SQL = Sql.Format(SQL, true, "[Quote]");
			}



            return TQuote.GetListSQL(SQL);
		}



		/// <summary>
		/// Returns the total of the sales quotes linked to incidents
		/// </summary>
		/// <param name="salesDescription"></param>
		/// <param name="userID">Pass an userID if necessary otherwise pass 0 to see all</param>
		/// <returns>total as a decimal</returns>
		public static decimal GetListFromIncidentQuotes(string salesDescription, int userID)
		{
			string SQL = "";

			string includeparent = Sql.Format("{!dad}", true, TQuote.DatabaseTableName);

			SQL += "SELECT SUM(Quote.Total) as QTotal FROM ";
			SQL += "(Incident INNER JOIN IncidentItem on IncidentItem.IncidentID = Incident.ID) ";
			SQL += "INNER JOIN Quote ON Quote.IncidentItemID = IncidentItem.ID ";
			SQL += "WHERE IncidentItem.IncidentType = 'Sales' ";

			if (userID > 0)
			{
				SQL += "and IncidentItem.ResponsibleContactID = {1} ";
			}

			SQL += "and IncidentItem.SalesProcessStatusStored = '{0}' ";
			SQL += "and IncidentItem.SalesArchived = {false} ";
			SQL += "and IncidentItem.OnHold = {false} ";
			SQL += includeparent;
            SQL += " and ([Quote].[IsTemplate] IS NULL OR [Quote].[IsTemplate]={false}) ";
            // Single quotes in salesDescription are doubled because the value is placed inside a
            // quoted SQL literal. A null description is passed through as null.
            SQL = Sql.Format(SQL, salesDescription?.Replace("'", "''"), userID);

			return Sql.ExecuteSQLGetFirstValueD(SQL);

		}




	}
}
