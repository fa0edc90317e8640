using Garrora.Data;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace Garrora.Data_Classes.DBModels
{
    public class MLocalAuthLookup : MBase
    {
        // ── basic details
        // ─────────────────────────────────────────────────────────────
        public string Postcode1 { get; set; }
        public string Postcode2 { get; set; }
        public string Postcode3 { get; set; }
        public string CountryCode { get; set; }
        public string CountyName { get; set; }
        /// <summary>
        /// records the ONS code (aka the GSS code)
        /// </summary>
        public string LocalAuthorityCode { get; set; }
        /// <summary>
        /// records the full name.  Notice that some names include an extra '/' character - do not use to identify county name.
        /// </summary>
        public string LocalAuthorityName { get; set; }
        public static List<MLocalAuthLookup> GetList(List<string> postcodes)
        {
            MDBGetter<MLocalAuthLookup> g = new MDBGetter<MLocalAuthLookup>();
            List<string> postcodesToSearch = new List<string>();
            foreach (string postcode in postcodes)
            {
                postcodesToSearch.Add(string.Format("'{0}'", postcode.Replace(" ", "").Replace("'", "''").ToUpper()));
            }
            string postCodesString = string.Join(",", postcodesToSearch);
            string q = string.Format("select * from PostCodeData where Postcode1 in ({0})", postCodesString);
            return g.GetList(q);
        }
    }
}
