/*
 * Downloads the ECB daily reference rates, rebases them onto a chosen native currency and, on a
 * daily schedule, hands the result to CurrenyUpdater. DownloadLatestCurrencies parses the XML into
 * _DownloadedRates, then ProcessForNativeCurrency multiplies each rate by BaseRate to fill
 * ConvertedRates. Setting NativeCurrencyISOCode reruns only that second step, without downloading
 * again. AttemptAutoSyncCurrencies ties the steps together, gated on a stored last-run time and a
 * 16:00 CET threshold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Compression;
using System.Xml;
using System.Globalization;
using System.Net;
using System.IO;
using Garrora.Data;

namespace Garrora.ECBExchangeRates
{
    /// <summary>
    /// Pairs one currency code with its rate; used both for rates as downloaded and for rates after
    /// rebasing.
    /// </summary>
    public class ECBCurrencyItem
    {

        public string Currency { get; set; }        
        public decimal Rate{get;set;}

        public override string ToString()
        {
            return string.Format("{0}: {1}",Currency,Rate);
        }
    }

    public class ECBExchangeRate
    {
        private const string ECB_URL = "http://www.ecb.europa.eu/stats/eurofxref/eurofxref-daily.xml";
        /// <summary>
        /// These namespace URIs must match the feed's exactly, because the XPath queries in
        /// DownloadLatestCurrencies resolve the ecb and gesmes prefixes through them.
        /// </summary>
        private const string ECB_NAMESPACE = "http://www.ecb.int/vocabulary/2002-08-01/eurofxref";
        private const string GESMES = "http://www.gesmes.org/xml/2002-08-01"; 

        
        private WebClient DownloadClient = null;


        /// <summary>
        /// Raw rates as parsed; this stays null until the first download, and both
        /// ProcessForNativeCurrency and BaseRate check for that.
        /// </summary>
        private List<ECBCurrencyItem> _DownloadedRates = null;
        /// <summary>
        /// Rebuilt as a new list on each conversion, so a reference taken earlier keeps the older
        /// values.
        /// </summary>
        private List<ECBCurrencyItem> _ConvertedRates = null;
        /// <summary>
        /// Set from the feed's time attribute; it keeps its previous value, initially
        /// DateTime.MinValue, if no date parses.
        /// </summary>
        public DateTime ECBRateDate{ get; set; }
        private string _NativeCurrencyISOCode=string.Empty;
        

        /// <summary>
        /// Assigning this rebases the already downloaded rates at once; before any download the
        /// assignment only stores the code.
        /// </summary>
        public string NativeCurrencyISOCode 
        {
                get 
                { 
                    return _NativeCurrencyISOCode; 
                } 
                set
                {                    
                    _NativeCurrencyISOCode = value;
                    ProcessForNativeCurrency();
                }
        }

        public List<ECBCurrencyItem> ConvertedRates
        {
            get { return _ConvertedRates; }
        }

        /// <summary>
        /// Stores the code directly, so no conversion runs, and ConvertedRates stays null until
        /// DownloadLatestCurrencies is called.
        /// </summary>
        public ECBExchangeRate(string NativeCurrencyCode)
        {
            _NativeCurrencyISOCode=NativeCurrencyCode;

            
        }

        /// <summary>
        /// Network and XML errors propagate to the caller. The raw list is reset before the
        /// request, so a failed download empties it while ConvertedRates keeps its earlier
        /// contents.
        /// </summary>
        public void DownloadLatestCurrencies()
        {
            DownloadClient = new WebClient();
            _DownloadedRates = new List<ECBCurrencyItem>();

            Byte[] rawBytes = DownloadClient.DownloadData(ECB_URL);

            if (rawBytes != null && rawBytes.Length>0)
            {
                using (MemoryStream ms = new MemoryStream(rawBytes))
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver set, loading does not fetch any external DTD or entity that
                    // the document references.
                    doc.XmlResolver = null;
                    doc.Load(ms);
                    XmlNamespaceManager xmlNameSpace=new XmlNamespaceManager(doc.NameTable);
                    xmlNameSpace.AddNamespace("ecb",ECB_NAMESPACE);
                    xmlNameSpace.AddNamespace("gesmes",GESMES);


                    // Selects the dated Cube elements under the envelope, each holding one Cube
                    // per currency. If several are present, every rate is collected but
                    // ECBRateDate ends up with the last one's date.
                    foreach (XmlNode RootNode in doc.SelectNodes("/gesmes:Envelope/ecb:Cube/ecb:Cube", xmlNameSpace))
                    {


                        DateTime Time;
                        if (DateTime.TryParse(RootNode.SelectSingleNode("@time", xmlNameSpace).InnerText, out Time))
                        {
                            ECBRateDate = Time;
                        }

                        foreach (XmlNode node in RootNode.SelectNodes("ecb:Cube", xmlNameSpace))
                        {
                            try
                            {
                                string strCurrency = node.SelectSingleNode("@currency", xmlNameSpace).InnerText;

                                // Invariant culture makes the decimal point parse the same on
                                // every machine. An entry with a missing or unparsable attribute
                                // throws into the empty catch and is skipped.
                                decimal decRate = Convert.ToDecimal(node.SelectSingleNode("@rate", xmlNameSpace).InnerText, CultureInfo.InvariantCulture);

                                ECBCurrencyItem item = new ECBCurrencyItem() { Rate = decRate, Currency = strCurrency };

                                _DownloadedRates.Add(item);
                            }
                            catch
                            { 
                            } 

                        }
                    }

                    // Feed rates are quoted per euro, so the euro is added at rate 1; this lets
                    // EUR be the native currency and be converted like any other. It is added only
                    // when the response was non-empty.
                    _DownloadedRates.Add(new ECBCurrencyItem() { Currency = "EUR", Rate = 1 });

                    
                }
            }

            // Runs even when the response was empty, which leaves ConvertedRates as an empty list.
            ProcessForNativeCurrency();
        }

        private void ProcessForNativeCurrency()
        {
            if (_DownloadedRates == null)
            {
                return;
            }

            // Computed once so every item uses the same factor. Example: with native GBP and feed
            // rates GBP 0.85 and USD 1.10, the factor is 1/0.85 ≈ 1.1765. USD then becomes ≈
            // 1.2941, EUR ≈ 1.1765 and GBP ≈ 1, each meaning units per one native unit.
            Decimal BaseRateDivider = BaseRate;

            _ConvertedRates = new List<ECBCurrencyItem>();
         

            foreach (var item in _DownloadedRates)
            {
                ECBCurrencyItem converted = new ECBCurrencyItem()
                {
                    Rate = item.Rate * BaseRateDivider,
                    Currency = item.Currency
                };

                ConvertedRates.Add(converted);

            }
        }
       
        /// <summary>
        /// Returns the reciprocal of the native currency's downloaded rate. With no download, or
        /// when the native code is absent from it, this returns 1 and the converted rates stay
        /// expressed per euro.
        /// </summary>
        decimal BaseRate
        {
            get
            {                
                if (_DownloadedRates == null || _DownloadedRates.Count==0)
                {
                    return 1;
                }

                ECBCurrencyItem in_base = _DownloadedRates.Find(o => o.Currency == _NativeCurrencyISOCode);

                if (in_base != null)
                {
                    return (1 / in_base.Rate);
                }

                return 1;               
            }
        }

       /// <summary>
       /// Check ECB system last download date time.  If 24hrs have passed then url,download and update configured currecies.
       /// </summary>
        public void AttemptAutoSyncCurrencies()
        {

            // The download and update run only when at least 24 hours have passed since the stored
            // time and the current time is past today's threshold.
            TimeZoneInfo CET = null;
            TimeZoneInfo GMT = null;
            DateTime updateCheckTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 16, 0, 0);
            DateTime UKtimeToCompare = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 16, 0, 0);
           
            //we look for the ECB website to update only after 4:00 PM every day (CET), converted to UK time
            //ECB website is using CET timezone 
            try
            {
                CET = TimeZoneInfo.FindSystemTimeZoneById("Central European Standard Time"); 
                GMT = TimeZoneInfo.FindSystemTimeZoneById("GMT Standard Time");
                // Treats 16:00 today as Central European time and converts it into the GMT
                // Standard Time zone, which normally gives 15:00.
                updateCheckTime = TimeZoneInfo.ConvertTime(UKtimeToCompare, CET, GMT);

            }
            catch (TimeZoneNotFoundException)
            {
                // Where either zone id is unknown, the threshold falls back to 16:00 without any
                // conversion.
                updateCheckTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 16, 0, 0);
            }

            DateTime lastUpdateCheck =  Settings.Currency.LastucrrencyUpdateDatetime;

            // Both conditions must hold. For example, a last run at 16:30 yesterday and a current
            // time of 16:10 today give 23.7 hours, so nothing happens until 16:30.
            if (((DateTime.Now - lastUpdateCheck).TotalHours >= 24) && DateTime.Now >= updateCheckTime)
            {
                try
                {
                    DownloadLatestCurrencies();
                    CurrenyUpdater process = new CurrenyUpdater(TCurrency.GetList(), this);
                    process.Process();
                }
                catch (Exception ex)
                {
                    // Any failure in the download or the update is written to the audit log
                    // instead of propagating.
                    TAudit.Write(TConst.AuditType.CurrencyUpdater, string.Format("ERROR {0} return from currency updater", ex.Message));
                }

                
                // Written after the try block, so a failed attempt also counts as a run and the
                // next attempt waits another 24 hours.
                Settings.Currency.LastucrrencyUpdateDatetime = DateTime.Now;
            }
        }
    }
}
