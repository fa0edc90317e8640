/*
 * Holds a fixed, process-wide table of per-currency defaults that is consulted when a downloaded
 * rate names a currency the system does not yet hold. CurrenyUpdater.NewCurrency finds the entry
 * whose ICA equals the downloaded code and copies its Format, Country, INC, Description and Symbol
 * onto the new currency record. Entries that no download ever matches are simply unused.
 */
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.ECBExchangeRates
{
    /// <summary>
    /// A plain data holder: every property is settable and nothing is validated, so an entry may
    /// carry an empty Symbol or a zero INC, as several entries here do.
    /// </summary>
    public class CurrencyDefault
    {
        /// <summary>
        /// Static and mutable, so every caller shares this one list, and editing or adding an entry
        /// at run time changes what every later new currency receives. Lookups use List.Find on
        /// ICA, which returns the first match, so ICA values must stay unique. A code with no entry
        /// returns null, and that currency is then not created at all.
        /// </summary>
        public static List<CurrencyDefault> DefaultCurrencyData = new List<CurrencyDefault>()
        {
            new CurrencyDefault(){Format="\\£#,###0.00",Country="United Kindom",ICA="GBP",INC=826,Description="Pound Stirling",Symbol="£"},			
            new CurrencyDefault(){Format="\\€ #,###0.00",Country="European Union",ICA="EUR",INC=0,Description="Euro",Symbol="€"},	
            new CurrencyDefault(){Format="\\$#,###0.00",Country="United States",ICA="USD",INC=840,Description="US Dollar",Symbol="$"},
            new CurrencyDefault(){Format="\\$#,###0.00",Country="Australia",ICA="AUD",INC=36,Description="Australian Dollar",Symbol="$"},
            new CurrencyDefault(){Format="\\¥#,###0.00",Country="Japan",ICA="JPY",INC=0,Description="Japanese Yen",Symbol="¥"},
            new CurrencyDefault(){Format="\\Lt#,###0.00",Country="Lithuania",ICA="LTL",INC=0,Description="Lithuanian Litas",Symbol="Lt"},
            new CurrencyDefault(){Format="\\#,###0.00 Leva",Country="Bulgaria",ICA="BGN",INC=0,Description="Bulgarian lev",Symbol="Leva"},
            new CurrencyDefault(){Format="\\#,###0.00 Kč",Country="Czech Republic",ICA="CZK",INC=0,Description="Czech koruna",Symbol="Kč"},
            new CurrencyDefault(){Format="\\#,###0.00kr",Country="Denmark",ICA="DKK",INC=0,Description="Danish krone",Symbol="kr"},
            new CurrencyDefault(){Format="\\Ls#,###0.00Ft",Country="Latvia",ICA="LVL",INC=0,Description="Latvian Lats",Symbol="Ls"},
            new CurrencyDefault(){Format="\\#,###0.00zł",Country="Poland",ICA="PLN",INC=0,Description="Polish złoty",Symbol="zł"},
            new CurrencyDefault(){Format="\\#,###0.00lei",Country="Romania",ICA="ROM",INC=0,Description="Romanian leu",Symbol=""},
            new CurrencyDefault(){Format="\\#,###0.00kr",Country="Romania",ICA="SEK",INC=0,Description="Swedish krona",Symbol="kr"},
            new CurrencyDefault(){Format="\\#,###0.00Fr",Country="Switzerland & Liechtenstein",ICA="CHF",INC=0,Description="Swiss franc",Symbol="Fr"},
            new CurrencyDefault(){Format="\\#,###0.00kr",Country="Norway",ICA="NOK",INC=0,Description="Norwegian krone",Symbol="kr"},
            new CurrencyDefault(){Format="\\#,###0.00kn",Country="Croatia",ICA="HRK",INC=0,Description="Croatian kuna",Symbol="kn"},
            new CurrencyDefault(){Format="\\#,###0.00",Country="Russia",ICA="RUB",INC=0,Description="Russian ruble",Symbol="руб"},
            new CurrencyDefault(){Format="\\#,###0.00TL",Country="Turkey",ICA="TRY",INC=0,Description="Turkish lira",Symbol="TL"},
            new CurrencyDefault(){Format="\\R$#,###0.00",Country="Brazil",ICA="BRL",INC=0,Description="Brazilian real",Symbol="R$"},
            new CurrencyDefault(){Format="\\C$#,###0.00",Country="Canada",ICA="CAD",INC=0,Description="Canadian dollar",Symbol="C$"},
            new CurrencyDefault(){Format="\\¥#,###0.00",Country="People's Republic of China",ICA="CNY",INC=0,Description="Renminbi",Symbol="¥"},
            new CurrencyDefault(){Format="\\Rp #,###0.00",Country="Indonesia",ICA="IDR",INC=0,Description="Indonesian rupiah",Symbol="Rp"},
            new CurrencyDefault(){Format="\\₪#,###0.00",Country="Israel",ICA="ILS",INC=0,Description="Israeli new shekel",Symbol="₪"},
            new CurrencyDefault(){Format="\\#,###0.00",Country="Republic of India",ICA="INR",INC=0,Description="Indian rupee",Symbol=""},
            new CurrencyDefault(){Format="\\₩#,###0.00",Country="South Korea",ICA="KRW",INC=0,Description="South Korean won",Symbol="₩"},
            new CurrencyDefault(){Format="\\Mex$#,###0.00",Country="Mexico",ICA="MXN",INC=0,Description="Mexican peso",Symbol="Mex$"},
            new CurrencyDefault(){Format="\\RM#,###0.00",Country="Malaysia",ICA="MYR",INC=0,Description="Malaysian ringgit",Symbol="RM"},
            new CurrencyDefault(){Format="\\$#,###0.00",Country="New Zealand",ICA="NZD",INC=0,Description="New Zealand dollar",Symbol="$"},
            new CurrencyDefault(){Format="\\#,###0.00 ₱",Country="Philippines",ICA="PHP",INC=0,Description="Philippine peso",Symbol="₱"},
            new CurrencyDefault(){Format="\\S$#,###0.00",Country="Singapore",ICA="SGD",INC=0,Description="Singapore dollar",Symbol="S$"},
            new CurrencyDefault(){Format="\\฿#,###0.00",Country="Thailand",ICA="THB",INC=0,Description="Thai baht",Symbol="฿"},
            new CurrencyDefault(){Format="\\R #,###0.00",Country="South Africa",ICA="ZAR",INC=0,Description="South African rand",Symbol="R"},            

        };



        public string Description { get; set; }
        /// <summary>
        /// Compared exactly and case-sensitively with the downloaded currency code, so a downloaded
        /// "USD" finds the entry whose ICA is "USD".
        /// </summary>
        public string ICA { get; set; }
        /// <summary>
        /// Copied as its decimal text into ISOCODEN, so 840 becomes "840" and 0 becomes "0".
        /// </summary>
        public int INC { get; set; }
        /// <summary>
        /// Copied verbatim into the new record's DisplayFormat; nothing here parses or checks it.
        /// </summary>
        public string Format { get; set; }
        /// <summary>
        /// May be empty, in which case the new record gets an empty Symbol.
        /// </summary>
        public string Symbol { get; set; }
        public string Country { get; set; }
    }
}
