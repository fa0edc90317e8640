/*
 * Reconciles the system's currency records with a set of rebased ECB rates. Each rate either
 * refreshes the matching record's rate and date or, when no record matches, creates a record from
 * the CurrencyDefault table. The record list passed in is shared with the caller and grows as
 * records are created.
 */
using System;
using System.Collections.Generic;

namespace Garrora.ECBExchangeRates
{
    public class CurrenyUpdater
    {

        /// <summary>
        /// This is the same list instance the caller supplied, and NewCurrency appends to it, so
        /// the caller sees the created records.
        /// </summary>
        private List<Garrora.Data.TCurrency> SystemCurrency;
        private List<ECBCurrencyItem> ECBCurrency;
        private ECBExchangeRate RateData;

        public CurrenyUpdater(List<Garrora.Data.TCurrency> SystemCurrenyList, ECBExchangeRate RateData)
        {
            SystemCurrency = SystemCurrenyList;
            // Captured at construction, so DownloadLatestCurrencies must already have run;
            // otherwise this is null and Process throws when it enumerates it. Setting
            // NativeCurrencyISOCode afterwards builds a new list that this field does not see.
            ECBCurrency = RateData.ConvertedRates;
            this.RateData = RateData;
        }

        public void Process()
        {
            foreach (var item in ECBCurrency)
            {
                // Matching is by exact, case-sensitive ISOCODEA; if several records share a code,
                // the first in list order is updated.
                Garrora.Data.TCurrency systemCurrency = SystemCurrency.Find(o => o.ISOCODEA == item.Currency);

                if (systemCurrency == null)
                {
                    NewCurrency(item, CurrencyDefault.DefaultCurrencyData.Find(o => o.ICA == item.Currency));
                }
                else
                {
                    UpdateCurrency(item, systemCurrency);
                }
            }
        }

        private void UpdateCurrency(ECBCurrencyItem newItem, Garrora.Data.TCurrency systemCurrency)
        {
            if (systemCurrency != null)
            {
                try
                {
                    // Locking is switched off for this object before the write. If a
                    // GarroraLockException is raised anyway it is swallowed, so that currency
                    // keeps its old rate and Process moves on to the next rate.
                    systemCurrency.UseLockingForThisObject = false;
                    systemCurrency.ExchangeRate = newItem.Rate;
                    // Uses the date from the feed, whereas newly created records take the local
                    // current time.
                    systemCurrency.RateDate = RateData.ECBRateDate;
                    systemCurrency.Update();
                }
                catch (Core.Exceptions.GarroraLockException)
                {
                    
                }
            }

        }

        private void NewCurrency(ECBCurrencyItem item, CurrencyDefault DefaultData)
        {
            if (DefaultData != null)
            {
                // Add is called before the fields are filled, and the Update call afterwards
                // persists them.
                Garrora.Data.TCurrency currency = new Data.TCurrency();                 
                currency.Add();     
                currency.ExchangeRate = item.Rate;
                currency.RateDate = DateTime.Now;
                currency.DisplayFormat=DefaultData.Format;
                currency.Country=DefaultData.Country;
                currency.ISOCODEA=item.Currency;
                currency.ISOCODEN=DefaultData.INC.ToString();
                currency.ISONAME=DefaultData.Description;
                currency.Symbol=DefaultData.Symbol;
                currency.Update();

                SystemCurrency.Add(currency);
            }
        }
    }
}
