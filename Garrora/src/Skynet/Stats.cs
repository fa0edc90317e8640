/*
 * Fetches per-database usage figures from the sync server's admin statistics call and adds one
 * TDetails per returned item to Details. The reply is parsed by hand rather than with a JSON
 * reader, and each call appends to Details without clearing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.Data;
using System.Web;

namespace Garrora.Skynet
{
    public class Stats
    {
        public List<TDetails> Details = new List<TDetails>();

        public void getListOfUsers()
        {
            string method = "/adminStats";
            string postData = string.Format("authentication={0}", HttpUtility.UrlEncode(TConst.REST.Admin_Password));

            // Quotes and square brackets are stripped and the rest is split on commas, so a reply
            // of ["5|g1|Co"] gives one item; each item then needs at least three pipe-separated
            // parts.
            List<string> items = Request.doRequest(method, postData, Settings.Skynet.getSkynetGUID(Garrora.Skynet.Sync.eSync.GarroraJobs,Settings.Skynet.ActualSyncVersion)).Replace("\"", "").Replace("[", "").Replace("]", "").Split(',').ToList<string>();

            foreach (string item in items)
            {
                string[] bits = item.Split('|');

                Details.Add(new TDetails(
                                bits[0],
                                bits[1],
                                bits[2]
                            ));
            }
        }

        public class TDetails
        {
            public Int32 Count;
            public string DbGUID;  // includes company name on the back, separated with |
            public string CompanyName;

            /// <summary>
            /// Count must parse as an integer; with the example, Count is 5, DbGUID becomes "g1|Co"
            /// and CompanyName is "Co".
            /// </summary>
            public TDetails(string count, string dbGUID, string company)
            {
                Count = Convert.ToInt32(count);
                DbGUID = dbGUID + "|" + company;
                CompanyName = company;
            }
        }
    }
}
