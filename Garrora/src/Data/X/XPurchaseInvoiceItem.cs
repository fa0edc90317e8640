/*
 * Maps a purchase invoice item row onto an object whose stored values have private setters.
 * LoadDataSpecific copies reader columns into those properties, and BuildResultSpecific attaches
 * the parent purchase invoice and three lists of linker rows through the base ReadSingleton and
 * ReadList helpers. Computed properties work out the net line total and format amounts with the
 * parent invoice's currency. Other properties pass invoice or tax code values through, with fixed
 * defaults when the related object is not loaded. The three linker lists are merged once into a
 * cached combined list.
 */
using System;
using System.Collections.Generic;
using Garrora.Search;
using System.Data.Common;
using Garrora.Utilities;

namespace Garrora.Data.X
{
    public class XPurchaseInvoiceItem : XBase
    {
        protected override string GetDatabaseTableName
        {
            // The table name is looked up in shared metadata under the TPurchaseInvoiceItem type,
            // not under this class's own type.
            get { return TConst.ObjectMetadata[typeof(TPurchaseInvoiceItem)].DatabaseTable; }
        }

        public override TSearch GetSearchObject()
        {
            return new TPurchaseInvoiceItemSearch();
        }

        [XField("PurchaseInvoiceID")]
        public int PurchaseInvoiceID { get; private set; }
        
        [XField("Quantity")]
        public decimal Quantity { get; private set; }

        [XField("Description_PlainText")]
        public string Description { get; private set; }
        
        [XField("PartReference")]
        public string PartReference { get; private set; }
        
        [XField("Total")]
        public decimal Total { get; private set; }
        
        [XField("Accepted")]
        public bool Accepted { get; private set; }
        
        [XField("TaxCodeID")]
        public int TaxCodeID { get; private set; }
        
        /// <summary>
        /// The column name differs from the property name here, and LoadDataSpecific switches on
        /// the column name, so both places must change together.
        /// </summary>
        [XField("SageNominalCode2")]
        public string SageNominalCode { get; private set; }
        
        [XField("AccountsDepartment")]
        public int AccountsDepartment { get; private set; }
        
        [XField("PriceEach")]        
        public decimal PriceEach { get; private set; }
        
        [XField("UnitOfPurchase")]
        public int UnitOfPurchase { get; private set; }
        
        [XField("Discount")]
        public decimal Discount { get; private set; }

        /// <summary>
        /// Lists the stored properties the net total is computed from, so they are declared as its
        /// inputs.
        /// </summary>
        [XPropertyDependency("this", new string[] { "PriceEach", "Discount", "UnitOfPurchase", "Quantity" })]
        public decimal TotalNett
        {
            get
            {
                // A UnitOfPurchase of 0 is treated as 1, so the division below never divides by
                // zero.
                decimal uop = (decimal)(UnitOfPurchase == 0 ? 1 : UnitOfPurchase);
                // Example: Quantity 10, UnitOfPurchase 5 and PriceEach 3 give (10 / 5) * 3 = 6.
                decimal unitPrice = (Quantity / uop) * PriceEach;
                // Discount is a percentage of the undiscounted amount, so Discount 10 on 6 gives
                // 0.06 * 10 = 0.6.
                decimal discount = (unitPrice / 100m) * Discount;
                // Continuing the example, 6 - 0.6 = 5.4 is rounded to 2 places by the project's
                // Rounding helper, giving 5.40.
                return Rounding.Round(unitPrice - discount, 2);
            }
        }

        [XPropertyDependency("PurchaseInvoice", new string[] {"Currency"})]
        [XPropertyDependency("this", new string[] {"TotalNett"})]
        public string TotalNettFormatted
        {
            get
            {
                // Falls back to default decimal formatting when no invoice or currency is loaded.
                // Otherwise the currency's DisplayFormat is used as the format string.
                string result = TotalNett.ToString();
                
                if (this.PurchaseInvoice !=null && this.PurchaseInvoice.Currency != null)
                {
                    result = TotalNett.ToString(PurchaseInvoice.Currency.DisplayFormat);
                }

                return result;
            }
        }

        [XPropertyDependency("PurchaseInvoice", new string[] { "Currency" })]
        [XPropertyDependency("this", new string[] { "PriceEach" })]
        public string PriceEachFormatted
        {
            get
            {
                // Same currency fallback as TotalNettFormatted, applied to the unit price.
                string result = PriceEach.ToString();

                if (this.PurchaseInvoice != null && this.PurchaseInvoice.Currency != null)
                {
                    result = PriceEach.ToString(PurchaseInvoice.Currency.DisplayFormat);
                }

                return result;
            }
        }

        /// <summary>
        /// Joins PurchaseInvoiceID to the invoice ID. The object is attached by the ReadSingleton
        /// call in BuildResultSpecific.
        /// </summary>
        [XForeignKey("PurchaseInvoice", "ID", "PurchaseInvoiceID", eXReadOption.Active)]
        public XPurchaseInvoice PurchaseInvoice { get; private set; }

        [XPropertyDependency("PurchaseInvoice", new string[] { "InvoiceRef" })]
        public string InvoiceRef
        {
            get
            {
                // Returns an empty string rather than null when the invoice is not loaded.
                if (PurchaseInvoice != null)
                {
                    return PurchaseInvoice.InvoiceRef;
                }
                return "";
            }
        }

        [XPropertyDependency("PurchaseInvoice", new string[] { "InvoiceDate" })]
        [XGroupable()]
        public DateTime? InvoiceDate
        {
            get
            {
                // Nullable, so it yields null when the invoice is not loaded.
                if (PurchaseInvoice != null)
                {
                    return PurchaseInvoice.InvoiceDate;
                }
                return null;
            }
        }

        /// <summary>
        /// Filled from TaxCodeID by the precache attribute rather than by BuildResultSpecific.
        /// </summary>
        [XPrecachedObjectProperty("TaxCodeID")]
        public XTaxCode TaxCode { get; private set; }

        [XPropertyDependency("this", new string[] { "TaxCode" })]
        public int? TaxCode_Code
        {
            get
            {
                // Null when TaxCodeID did not resolve to a tax code.
                if (TaxCode != null)
                {
                    return TaxCode.Code;
                }
                return null;
            }
        }

        [XPropertyDependency("PurchaseInvoice", new string[] { "SupplierName" })]
        public string SupplierName
        { 
            get 
            {
                // Same empty-string default as InvoiceRef.
                if (PurchaseInvoice != null)
                {
                    return PurchaseInvoice.SupplierName;
                }
                return string.Empty;
            }
        }

        public List<XVPCItemLinker> EffectivePCItemLinkers
        {
            get
            {
                // Built only on the first read for each instance, so later changes to the three
                // source lists do not appear in the result.
                if (!EffectivePCItemLinkers_CACHED)
                {
                    // Yields null when all three source lists are null. If any one is present,
                    // even an empty one, the result is a list.
                    _EffectivePCItemLinkers = null;

                    if (this.PCItemLinkers != null || this.PCItemLinkers1 != null || this.PCItemLinkers2 != null)
                    {
                        _EffectivePCItemLinkers = new List<XVPCItemLinker>();

                        // The combined list keeps the order PCItemLinkers, then PCItemLinkers1,
                        // then PCItemLinkers2.
                        if (this.PCItemLinkers != null)
                        {
                            _EffectivePCItemLinkers.AddRange(this.PCItemLinkers);
                        }

                        if (this.PCItemLinkers1 != null)
                        {
                            _EffectivePCItemLinkers.AddRange(this.PCItemLinkers1);
                        }

                        if (this.PCItemLinkers2 != null)
                        {
                            _EffectivePCItemLinkers.AddRange(this.PCItemLinkers2);
                        }                        
                    }

                    EffectivePCItemLinkers_CACHED = true;
                }

                return _EffectivePCItemLinkers;
            }
        }
        /// <summary>
        /// Backing fields for the cached combined list and its flag.
        /// </summary>
        private List<XVPCItemLinker> _EffectivePCItemLinkers = null;
        private bool EffectivePCItemLinkers_CACHED = false;
        
        /// <summary>
        /// Matches a linker's ForeignTable and ForeignID columns against a literal table value and
        /// this item's ID. The pipe pairs each column with its value.
        /// </summary>
        [XForeignKey("VPCItemLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[PurchaseInvoiceItem]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVPCItemLinker> PCItemLinkers { get; private set; }

        [XForeignKey("VPCItemLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[PurchaseInvoiceItem]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVPCItemLinker> PCItemLinkers1 { get; private set; }

        [XForeignKey("VPCItemLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[PurchaseInvoiceItem]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVPCItemLinker> PCItemLinkers2 { get; private set; }

        /// <summary>
        /// Each string names the property to fill, so it must match the property names above. The
        /// invoice is attached first, then the three linker lists.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            this.ReadSingleton<XPurchaseInvoiceItem, XPurchaseInvoice>(path, stuff, "PurchaseInvoice", true);
            this.ReadList<XPurchaseInvoiceItem, XVPCItemLinker>(path, stuff, "PCItemLinkers", true);
            this.ReadList<XPurchaseInvoiceItem, XVPCItemLinker>(path, stuff, "PCItemLinkers1", true);
            this.ReadList<XPurchaseInvoiceItem, XVPCItemLinker>(path, stuff, "PCItemLinkers2", true);
        }

        /// <summary>
        /// Only the columns listed in nonXBaseFieldItems are read, each by its ordinal. Field names
        /// with no case are skipped.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (FieldItem item in nonXBaseFieldItems)
            {
                // Cases match column names from the XField attributes, not property names, as
                // SageNominalCode2 shows.
                switch (item.FieldName)
                {
                    case "PurchaseInvoiceID":
                        {
                            PurchaseInvoiceID = XAssignValue(PurchaseInvoiceID, dr[item.Ordinal]);
                            break;
                        }
                    case "Total":
                        {
                            Total = XAssignValue(Total, dr[item.Ordinal]);
                            break;
                        }
                    case "Accepted":
                        {
                            Accepted = XAssignValue(Accepted, dr[item.Ordinal]);
                            break;
                        }
                    case "TaxCodeID":
                        {
                            TaxCodeID = XAssignValue(TaxCodeID, dr[item.Ordinal]);
                            break;
                        }
                    case "SageNominalCode2":
                        {
                            SageNominalCode = XAssignValue(SageNominalCode, dr[item.Ordinal]);
                            break;
                        }
                    case "AccountsDepartment":
                        {
                            AccountsDepartment = XAssignValue(AccountsDepartment, dr[item.Ordinal]);
                            break;
                        }
                    case "Description_PlainText":
                        {
                            Description = XAssignValue(Description, dr[item.Ordinal]);
                            break;
                        }
                    case "PartReference":
                        {
                            PartReference = XAssignValue(PartReference, dr[item.Ordinal]);
                            break;
                        }
                    // These four are the inputs to TotalNett, so each must be read for that total
                    // to be correct.
                    case "Quantity": { Quantity = XAssignValue(Quantity, dr[item.Ordinal]); break; }
                    case "PriceEach": { PriceEach = XAssignValue(PriceEach, dr[item.Ordinal]); break; }
                    case "UnitOfPurchase": { UnitOfPurchase = XAssignValue(UnitOfPurchase, dr[item.Ordinal]); break; }
                    case "Discount": { Discount = XAssignValue(Discount, dr[item.Ordinal]); break; }
                }
            }
        }
        
    }
}
