/*
 * Seeds the currency table with a fixed set of currencies and stored rates, and reads a daily euro
 * reference-rate XML feed to derive rates. InsertDefaults picks one of three sets by region and
 * culture. It stores that set's base currency at a rate of one and records the base currency's ID
 * as the default currency setting. Every record goes through the same TCurrency order: Add, then
 * field assignment, then Update. The update and creation helpers take a rate from a feed element's
 * second attribute and call EuroRate, which downloads and scans the whole feed again on each
 * access.
 */
namespace Garrora
{
    using Garrora.Printing;
    using Garrora.Data;
    using Core.Exceptions;
    using System;
    using System.Drawing;
    using System.Globalization;
    using System.Windows.Forms;
    using System.Xml;

    public class LatestCurrencyRates
    {
        /// <summary>
        /// EuroRate hands this straight to XmlTextReader, so every read of that property opens a
        /// new request to it.
        /// </summary>
        private const string URL = "http://www.ecb.europa.eu/stats/eurofxref/eurofxref-daily.xml";

        /// <summary>
        /// Runs exactly one branch. The Australian region setting is tested first, then a current
        /// culture whose currency symbol is the euro sign, and any other case gets the pound set.
        /// </summary>
        public void InsertDefaults()
        {
            // Captured up front but consulted only in the second branch test, after the region
            // check has failed.
            CultureInfo currentCulture = Application.CurrentCulture;
            // Australian set: the Australian dollar is the base at rate one, and the euro, pound
            // and US dollar carry fixed rates beside it.
            if (Settings.Region.IsAustralian)
            {
                TCurrency currency = new TCurrency();
                // Add comes before any field is set and Update after all of them; every record
                // created in this class, including those made by the helpers, follows that order.
                currency.Add();
                currency.ISOCODEN = "036";
                currency.ISOCODEA = "AUD";
                currency.ISONAME = "Australian Dollar";
                currency.Country = "Australia";
                currency.ExchangeRate = decimal.One;
                currency.RateDate = new DateTime(2009, 12, 17);
                currency.DisplayFormat = @"\$#,##0.00";
                currency.Symbol = "$";
                currency.Update();
				// Stores this record's ID under CURRENCY / DEFAULT_CURRENCY_ID. In each of the
				// three branches this write is made once, and only for the record stored at rate
				// one.
				TGlobalSetting.Write("CURRENCY", "DEFAULT_CURRENCY_ID", currency.ID, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);

                TCurrency currency2 = new TCurrency();
                currency2.Add();
                currency2.ISOCODEN = "978";
                currency2.ISOCODEA = "EUR";
                currency2.ISONAME = "euro";
                currency2.Country = "European Union";
                // The five-argument decimal constructor takes the low, middle and high 32-bit
                // words, a sign flag and a scale, so (7924, 0, 0, false, 4) is 7924 divided by ten
                // to the fourth, which is 0.7924.
                currency2.ExchangeRate = new decimal(7924, 0, 0, false, 4);
                currency2.RateDate = new DateTime(2009, 12, 17);
                currency2.DisplayFormat = @"\€#,##0.00";
                currency2.Symbol = "€";
                currency2.Update();
                TCurrency currency3 = new TCurrency();
                currency3.Add();
                currency3.ISOCODEN = "826";
                currency3.ISOCODEA = "GBP";
                currency3.ISONAME = "Sterling";
                currency3.Country = "United Kingdom";
                currency3.ExchangeRate = new decimal(6382, 0, 0, false, 4);
                currency3.RateDate = new DateTime(2009, 12, 17);
                currency3.DisplayFormat = @"\£#,##0.00";
                currency3.Symbol = "£";
                currency3.Update();
                TCurrency currency4 = new TCurrency();
                currency4.Add();
                currency4.ISOCODEN = "840";
                currency4.ISOCODEA = "USD";
                currency4.ISONAME = "US Dollar";
                currency4.Country = "United States";
                currency4.ExchangeRate = new decimal(10250, 0, 0, false, 4);
                currency4.RateDate = new DateTime(2009, 12, 17);
                currency4.DisplayFormat = @"\$#,##0.00";
                currency4.Symbol = "$";
                currency4.Update();
            }
            else if (currentCulture.NumberFormat.CurrencySymbol == "€")
            {
                TCurrency currency5 = new TCurrency();
                currency5.Add();
                currency5.ISOCODEN = "978";
                currency5.ISOCODEA = "EUR";
                currency5.ISONAME = "euro";
                currency5.Country = "European Union";
                currency5.ExchangeRate = decimal.One;
                currency5.RateDate = new DateTime(2009, 12, 17);
                currency5.DisplayFormat = @"\€#,##0.00";
                currency5.Symbol = "€";
                currency5.Update();
				TGlobalSetting.Write("CURRENCY", "DEFAULT_CURRENCY_ID", currency5.ID, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				
                TCurrency currency6 = new TCurrency();
                currency6.Add();
                currency6.ISOCODEN = "036";
                currency6.ISOCODEA = "AUD";
                currency6.ISONAME = "Australian Dollar";
                currency6.Country = "Australia";
                currency6.ExchangeRate = new decimal(12650, 0, 0, false, 4);
                currency6.RateDate = new DateTime(2009, 12, 17);
                currency6.DisplayFormat = @"\$#,##0.00";
                currency6.Symbol = "$";
                currency6.Update();
                TCurrency currency7 = new TCurrency();
                currency7.Add();
                currency7.ISOCODEN = "826";
                currency7.ISOCODEA = "GBP";
                currency7.ISONAME = "Sterling";
                currency7.Country = "United Kingdom";
                // Scale five here, so 88945 over one hundred thousand gives 0.88945; the US dollar
                // below uses scale three, so 1456 gives 1.456.
                currency7.ExchangeRate = new decimal(88945, 0, 0, false, 5);
                currency7.RateDate = new DateTime(2009, 12, 17);
                currency7.DisplayFormat = @"\£#,##0.00";
                currency7.Symbol = "£";
                currency7.Update();
                TCurrency currency8 = new TCurrency();
                currency8.Add();
                currency8.ISOCODEN = "840";
                currency8.ISOCODEA = "USD";
                currency8.ISONAME = "US Dollar";
                currency8.Country = "United States";
                currency8.ExchangeRate = new decimal(1456, 0, 0, false, 3);
                currency8.RateDate = new DateTime(2009, 12, 17);
                currency8.DisplayFormat = @"\$#,##0.00";
                currency8.Symbol = "$";
                currency8.Update();
            }
            else
            {
                // Shared rate date passed to each insertDefault call below; the pound base record
                // sets its own date.
                DateTime date = new DateTime(2015, 3, 9);
                // Pound set: sterling is the base at rate one, followed by a longer list of
                // currencies added through insertDefault with scale-six rates.
                TCurrency currency9 = new TCurrency();
                currency9.Add();
                currency9.ISOCODEN = "826";
                currency9.ISOCODEA = "GBP";
                currency9.ISONAME = "Sterling";
                currency9.Country = "United Kingdom";
                currency9.ExchangeRate = decimal.One;
                currency9.RateDate = new DateTime(2009, 12, 17);
                currency9.DisplayFormat = @"\£#,##0.00";
                currency9.Symbol = "£";
                currency9.Update();
                TGlobalSetting.Write("CURRENCY", "DEFAULT_CURRENCY_ID", currency9.ID, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                // With scale six, 1511272 reads as 1.511272. The numeric ISO code is filled in for
                // the US dollar, Australian dollar and euro, and "0" is passed for every entry
                // after them.
                this.insertDefault("840", "USD", "US Dollar", "United States", new decimal(1511272, 0, 0, false, 6), date, @"\$#,##0.00", "$");
                this.insertDefault("036", "AUD", "Australian Dollar", "Australia", new decimal(1954217, 0, 0, false, 6), date, @"\$#,##0.00", "$");
                this.insertDefault("978", "EUR", "euro", "European Union", new decimal(1391600, 0, 0, false, 6), date, @"\€#,##0.00", "€");
                this.insertDefault("0", "JPY", "Japanese Yen", "Japan", new decimal(182730309, 0, 0, false, 6), date, @"\¥#,###0.00", "¥");
                this.insertDefault("0", "BGN", "Bulgarian lev", "Bulgaria", new decimal(2721681, 0, 0, false, 6), date, @"\#,###0.00 Leva", "Leva");
                this.insertDefault("0", "CZK", "Czech koruna", "Czech Republic", new decimal(37922349, 0, 0, false, 6), date, @"\#,###0.00 Kč", "Kč");
                this.insertDefault("0", "DKK", "Danish krone", "Denmark", new decimal(10367938, 0, 0, false, 6), date, @"\#,###0.00kr", "kr");
                this.insertDefault("0", "PLN", "Polish złoty", "Poland", new decimal(5730726, 0, 0, false, 6), date, @"\#,###0.00zł", "zł");
                this.insertDefault("0", "SEK", "Swedish krona", "Romania", new decimal(12783885, 0, 0, false, 6), date, @"\#,###0.00kr", "kr");
                this.insertDefault("0", "CHF", "Swiss franc", "Switzerland & Liechtenstein", new decimal(1487754, 0, 0, false, 6), date, @"\#,###0.00Fr", "Fr");
                this.insertDefault("0", "NOK", "Norwegian krone", "Norway", new decimal(11937796, 0, 0, false, 6), date, @"\#,###0.00kr", "kr");
                this.insertDefault("0", "HRK", "Croatian kuna", "Croatia", new decimal(10621347, 0, 0, false, 6), date, @"\#,###0.00kn", "kn");
                this.insertDefault("0", "RUB", "Russian ruble", "Russia", new decimal(91928750, 0, 0, false, 6), date, @"\#,###0.00", "руб");
                this.insertDefault("0", "TRY", "Turkish lira", "Turkey", new decimal(3942945, 0, 0, false, 6), date, @"\#,###0.00TL", "TL");
                this.insertDefault("0", "BRL", "Brazilian real", "Brazil", new decimal(4678542, 0, 0, false, 6), date, @"\R$#,###0.00", "R$");
                this.insertDefault("0", "CAD", "Canadian dollar", "Canada", new decimal(1902867, 0, 0, false, 6), date, @"\C$#,###0.00", "C$");
                this.insertDefault("0", "CNY", "Renminbi", "People's Republic of China", new decimal(9467576, 0, 0, false, 6), date, @"\¥#,###0.00", "¥");
                // The constructor treats the low word as unsigned, and the middle word adds
                // multiples of two to the 32nd. Here 4 × 4294967296 + 2570339555 = 19750208739,
                // which scale six turns into 19750.208739.
                this.insertDefault("0", "IDR", "Indonesian rupiah", "Indonesia", new decimal(-1724627741, 4, 0, false, 6), date, @"\Rp #,###0.00", "Rp");
                this.insertDefault("0", "ILS", "Israeli new shekel", "Israel", new decimal(6063596, 0, 0, false, 6), date, @"\₪#,###0.00", "₪");
                this.insertDefault("0", "INR", "Indian rupee", "Republic of India", new decimal(94727247, 0, 0, false, 6), date, @"\#,###0.00", "");
                this.insertDefault("0", "KRW", "South Korean won", "South Korea", new decimal(1682730309, 0, 0, false, 6), date, @"\₩#,###0.00", "₩");
                this.insertDefault("0", "MXN", "Mexican peso", "Mexico", new decimal(23391456, 0, 0, false, 6), date, @"\Mex$#,###0.00", "Mex$");
                this.insertDefault("0", "MYR", "Malaysian ringgit", "Malaysia", new decimal(5558447, 0, 0, false, 6), date, @"\RM#,###0.00", "RM");
                this.insertDefault("0", "NZD", "New Zealand dollar", "New Zealand", new decimal(2049819, 0, 0, false, 6), date, @"\$#,###0.00", "$");
                this.insertDefault("0", "PHP", "Philippine peso", "Philippines", new decimal(66821598, 0, 0, false, 6), date, @"\#,###0.00 ₱", "₱");
                this.insertDefault("0", "SGD", "Singapore dollar", "Singapore", new decimal(2084470, 0, 0, false, 6), date, @"\S$#,###0.00", "S$");
                this.insertDefault("0", "THB", "Thai baht", "Thailand", new decimal(49222099, 0, 0, false, 6), date, @"\฿#,###0.00", "฿");
                this.insertDefault("0", "ZAR", "South African rand", "South Africa", new decimal(18268995, 0, 0, false, 6), date, @"\R #,###0.00", "R");
            }
        }

        /// <summary>
        /// Creates one record from its arguments in the same Add, assign, Update order used inline
        /// above; it writes no default-currency setting.
        /// </summary>
        private void insertDefault(string ISOCODEN, string ISOCODEA, string ISONAME, string country, decimal rate, DateTime rateDate, string displayFormat, string symbol)
        {
            TCurrency currency = new TCurrency();
            currency.Add();
            currency.ISOCODEN = ISOCODEN;
            currency.ISOCODEA = ISOCODEA;
            currency.ISONAME = ISONAME;
            currency.Country = country;
            currency.ExchangeRate = rate;
            currency.RateDate = rateDate;
            currency.DisplayFormat = displayFormat;
            currency.Symbol = symbol;
            currency.Update();
        }

        /// <summary>
        /// Returns 1 divided by the GBP rate in the feed, giving pounds-to-euro; it returns zero if
        /// no GBP entry is found or the feed cannot be reached or parsed.
        /// </summary>
        public decimal EuroRate
        {
            // Scans the feed node by node and keeps the value from the last matching element, so
            // if several elements carry the GBP code, the final one in document order wins.
            get
            {
                decimal exchangeRate = decimal.Zero;
                // On an XML parse error the defaults are inserted and whatever rate was already
                // read is returned, which is zero if the GBP element had not been reached. Other
                // exception types, such as a failed decimal conversion, are not caught here and
                // leave the getter.
                try
                {
                    //attempt to get exchange rate from the daily reference rate feed
                    XmlTextReader reader = new XmlTextReader(URL);
                    // Ignore skips any document type declaration instead of processing it, and
                    // reading goes on to the elements.
                    reader.DtdProcessing = DtdProcessing.Ignore;
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            // Contains matches any element name that holds Cube, including
                            // prefixed names; the attribute-count test then drops matches with
                            // zero or one attribute.
                            if (reader.Name.Contains("Cube"))
                            {
                                if (reader.AttributeCount > 1)
                                {
                                    // Attributes are read by position, not by name: the first must
                                    // be the code and the second the rate. The invariant culture
                                    // is used for parsing, so "0.8" gives 1 / 0.8 = 1.25 whatever
                                    // the machine's locale.
                                    if (reader.GetAttribute(0) == "GBP")
                                    {
                                        //convert currency to GBP equivalent
                                        exchangeRate = decimal.One / Convert.ToDecimal(reader.GetAttribute(1), CultureInfo.InvariantCulture);
                                    }
                                }
                            }
                        }
                    }
				}
                catch (XmlException)
                {
                    //use default rates;
                    InsertDefaults();
                }
                catch (System.Net.WebException)
                {
                    //feed not reached (offline): the rate stays zero
                }
                return exchangeRate;
            }
        }

        /// <summary>
        /// Returns true only when the ISO code maps to an ID above zero and an active record with
        /// that ID loads. An ID of zero or less, or a RecordNotFoundException while loading, gives
        /// false. The lookup by code runs once for the test and again for the load.
        /// </summary>
        private bool ExistingCurrency(string ISOCODEA)
        {
            //check to see if currency exists
            TCurrency tmpCurrency = null;
            if (TCurrency.GetSingleCurrencyID(ISOCODEA) > 0)
            {
                try
                {
                    tmpCurrency = new TCurrency(TCurrency.GetSingleCurrencyID(ISOCODEA), TBase.eReadOptions.Active);
                }
                catch (RecordNotFoundException)
                {
                    //suppress error when key cannot be found
                    return false;
                }

            }
            if (tmpCurrency != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Takes the rate from the element's second attribute. When EU is false it multiplies by
        /// EuroRate, so a EuroRate of 1.25 and an attribute of "1.1" give 1.375; when EU is true it
        /// uses the attribute unchanged. Each call that reads EuroRate downloads the feed again.
        /// </summary>
        private void UpdateCurrency(decimal currency, string ISOCODEA, bool EU, XmlTextReader rdr)
        {
            if (!EU)
            {
                currency = EuroRate * Convert.ToDecimal(rdr.GetAttribute(1));
            }
            else
            {
                currency = decimal.One * Convert.ToDecimal(rdr.GetAttribute(1));
            }

            //try to update record
            try
            {
                // Loads the active record by ISO code, then sets the rate and today's date in an
                // object initializer before Update writes them back.
                new TCurrency(TCurrency.GetSingleCurrencyID(ISOCODEA),
                              TBase.eReadOptions.Active) {
                          ExchangeRate = currency,
                          RateDate = DateTime.Today
                }.Update();
            }
            catch (RecordNotFoundException)
            {
                //suppress error when key cannot be found
            }

        }
        /// <summary>
        /// Derives the rate the same way as UpdateCurrency, but adds a new record dated today. ICA
        /// fills ISOCODEA and ICN fills ISOCODEN; the other arguments go to the matching fields.
        /// </summary>
        private void NewCurrency(decimal currency, bool EU, XmlReader rdr, string DisplayFormat, string Country, string ICA, string ICN, string INAME, string sym)
        {
            if (!EU)
            {
                currency = EuroRate * Convert.ToDecimal(rdr.GetAttribute(1));
            }
            else
            {
                currency = decimal.One * Convert.ToDecimal(rdr.GetAttribute(1));
            }
            TCurrency newCurrency = new TCurrency();
            newCurrency.Add();
            newCurrency.ExchangeRate = currency;
            newCurrency.RateDate = DateTime.Today;

            newCurrency.DisplayFormat = DisplayFormat;
            newCurrency.Country = Country;
            newCurrency.ISOCODEA = ICA;
            newCurrency.ISOCODEN = ICN;
            newCurrency.ISONAME = INAME;
            newCurrency.Symbol = sym;
            newCurrency.Update();

        }
        /// <summary>
        /// Creates a record without reading the feed or EuroRate: the rate is stored as zero, the
        /// date as today, and the other fields come from the arguments.
        /// </summary>
        private void NewCurrency(string DisplayFormat, string Country, string ICA, string ICN, string INAME, string sym)
        {
            TCurrency newCurrency = new TCurrency();
            newCurrency.Add();
            newCurrency.ExchangeRate = decimal.Zero;
            newCurrency.RateDate = DateTime.Today;

            newCurrency.DisplayFormat = DisplayFormat;
            newCurrency.Country = Country;
            newCurrency.ISOCODEA = ICA;
            newCurrency.ISOCODEN = ICN;
            newCurrency.ISONAME = INAME;
            newCurrency.Symbol = sym;
            newCurrency.Update();
        }
    }
}
