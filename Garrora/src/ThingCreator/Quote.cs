/*
 * Builds quotes from a sales incident or a job and keeps their money values in one currency.
 * Creating from an incident sets up a new locked quote with defaults and copied header fields. If
 * asked, it then switches the quote to the products' single shared currency before cloning each
 * interested-in item and converting its price and cost into the quote currency. Carriage and
 * callout tax codes come from settings unless the quote's company overrides them.
 */
using Garrora.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Garrora.Interfaces;
using Garrora.HTMLParser;

namespace Garrora.ThingCreator {
    public class Quote : CreatorBase {

        /// <summary>
        /// Collects the distinct currencies of the incident's items, using the default currency for
        /// items without a product or product currency. The quote is switched and its callout
        /// converted only when exactly one currency results and it differs from the quote's. For
        /// example, items in A and A switch the quote to A, while A and B, or no items, leave it
        /// unchanged.
        /// </summary>
        public static void SetQuoteCurrencyFromProductsInterestedIn(TQuote newQuote, TIncidentItem incidentItem) {
            // If quote items use currencies other than the Quote Currency, Prompt to change the quote's currency
            List<TCurrency> currenciesList = new List<TCurrency>();

            if (incidentItem.QuoteItems != null) {
                foreach (TQuoteItem qItem2 in incidentItem.QuoteItems) {
                    
                    TCurrency effectiveCurrency = TCurrency.DefaultCurrency;
                    if (qItem2.Product != null) {
                        if (qItem2.Product.Currency != null) {
                            effectiveCurrency = qItem2.Product.Currency;
                        }
                    }
                    if (!currenciesList.Exists(o => o.ID == effectiveCurrency.ID)) {
                        currenciesList.Add(effectiveCurrency);
                    }
                }
            }

            if (currenciesList.Count == 1) {
                if (newQuote.Currency.ID != currenciesList[0].ID) {

                    //NB Doing this because all the quoteItem conversion calcs are done assuming that the item currency is the global one. 

                    TCurrency prevCurr = newQuote.Currency;
                    newQuote.Currency = currenciesList[0];
                    newQuote.Callout = Utils.ConvertBetweenCurrencies(newQuote.Callout, prevCurr, newQuote.Currency);
                }
            }
        }

        /// <summary>
        /// Converts the item's price and cost each from its product's currency, or the default,
        /// into the quote currency when the IDs differ; the item is changed in place.
        /// </summary>
        public static void ApplyQuoteItemToNewQuote( TQuoteItem qItem, TQuote quote) {
            TCurrency effectiveCurrency = TCurrency.DefaultCurrency;
            if (qItem.Product != null) {
                if (qItem.Product.Currency != null) {
                    effectiveCurrency = qItem.Product.Currency;
                }
            }
            if (effectiveCurrency.ID != quote.CurrencyID) {

                //NB Doing this because all the quoteItem conversion calcs are done assuming that the item currency is the global one. 

                qItem.Price = Utils.ConvertBetweenCurrencies(qItem.Price, effectiveCurrency, quote.Currency);
                qItem.CostEach = Utils.ConvertBetweenCurrencies(qItem.CostEach, effectiveCurrency, quote.Currency);
            }
        }

        public static TQuote CreateQuoteFromSalesIncident(TIncidentItem _incidentItem, bool includeProductsInterestedIn) {
            
            TQuote retVal = new TQuote();

            retVal.Add();
            retVal.Lock(false);
            retVal.SomethingChanged = true;

            retVal.Currency = TCurrency.DefaultCurrency;

            if (_incidentItem != null) {
                retVal.IncidentItemID = _incidentItem.ID;
                retVal.CompanyID = _incidentItem.CompanyIDFromHeader;
                retVal.LocationAddressID = _incidentItem.LocationAddressID;
                retVal.QuoteAddressID = _incidentItem.AddressLink;
                retVal.Prospect = _incidentItem.Probability;

                if (_incidentItem.ResponsibleContact != null) {
                    retVal.ResponsibleUserID = _incidentItem.ResponsibleContact.ID;
                }

                retVal.Title = _incidentItem.Title;
                if (_incidentItem.QuoteItems != null) {
                    if (_incidentItem.QuoteItems.Count > 0) {
                        if (includeProductsInterestedIn) {
                            // The quote currency must be settled before the loop, because
                            // ApplyQuoteItemToNewQuote converts each item into whatever currency
                            // the quote has at that moment.
                            SetQuoteCurrencyFromProductsInterestedIn(retVal, _incidentItem);

                            foreach (TQuoteItem item in _incidentItem.QuoteItems) {
                                TQuoteItem qi = new TQuoteItem();
                                // The conversion below is applied to the clone, not the incident's
                                // item, and the quantity is assigned explicitly after cloning.
                                qi = item.CloneShallow();
                                qi.Quantity = item.Quantity;
                                Quote.ApplyQuoteItemToNewQuote( qi, retVal);
                                retVal.AddItem(qi, eItemType.Material);
                            }
                        }
                    }
                }
                new TLinker(_incidentItem, retVal, TLinker.eLinkReason.CreateQuoteFromIncident);
            }
            
            if (retVal.Company != null) {
                retVal.Commissioned = retVal.Company.Commissioned;
            }
            
            retVal.QuoteDate = DateTime.Today;
            if (TBase.GetUserInfo().User != null) {
                int responsibleID = TBase.GetUserInfo().User.ContactID;
                // The signed-in user's contact becomes responsible only when no responsible
                // contact was copied from the incident (ID below 1).
                if (retVal.ResponsibleUserID < 1) {
                    retVal.ResponsibleUserID = responsibleID;
                }
            }

            int carriageTaxCodeToUse = Settings.Tax.CarriageTaxCode;
            int calloutTaxCodeToUse = Settings.Tax.CalloutTaxCode;

            // Company carriage and callout tax codes replace the settings defaults. The codes are
            // then matched by Code to get record IDs, and an unmatched code leaves that tax code
            // ID on the quote as it is.
            if (retVal.Company != null) {
                carriageTaxCodeToUse = retVal.Company.CarriageVATCode;
                calloutTaxCodeToUse = retVal.Company.CalloutVATCode;
            }
            

            List<TTaxCode> allTaxes = TTaxCode.GetList();
            TTaxCode carriageTaxCode = allTaxes.Find(delegate(TTaxCode o) { return o.Code == carriageTaxCodeToUse; });
            TTaxCode calloutTaxCode = allTaxes.Find(delegate(TTaxCode o) { return o.Code == calloutTaxCodeToUse; });
            if (carriageTaxCode != null) {
                retVal.CarriageTaxCodeID = carriageTaxCode.ID;
            }
            if (calloutTaxCode != null) {
                retVal.CalloutTaxCodeID = calloutTaxCode.ID;
            }
            
            return retVal;
        }

        /// <summary>
        /// With selectedEquipment, the given list, which may be null, is passed; otherwise all of
        /// the job's equipment links are used. The job's cached quote list is cleared afterwards.
        /// </summary>
        public static TQuote AddJobToNewQuote(TJob job, bool selectedEquipment, IEnumerable<TEquipmentLink> selectedEquipmentList = null ) {
            if (selectedEquipment) {
                TQuote retVal = job.CreateQuote(selectedEquipmentList, selectedEquipment);

                job.Quotes_CACHED = false;
                return retVal;
            } else {
                TQuote retVal = job.CreateQuote(job.EquipmentLinks, false);
                job.Quotes_CACHED = false;
                return retVal;
            }
        }

    }
    
}
