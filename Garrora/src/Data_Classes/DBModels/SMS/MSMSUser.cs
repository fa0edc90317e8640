/*
 * Maps rows of the SMSUsers table and loads the users belonging to one SMS company, selected by
 * its SMSCompaniesID.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Data_Classes.DBModels.SMS
{
    public class MSMSUser : MBase
    {
        public const string DatabaseTableName = "SMSUsers";

        // ── basic properties ------------───────────────────────────────────────────
        public int ID { get; set; }
        public int SMSCompaniesID { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// LastUsed and the audit fields are nullable, so rows without these values can be
        /// represented.
        /// </summary>
        public DateTime? LastUsed { get; set; }
        public string IncomingNumber { get; set; }
        public int TotalOut { get; set; }
        public DateTime? DateAdded { get; set; }
        public DateTime? DateModified { get; set; }
        public int? AddedUserID { get; set; }
        public int? ModifiedUserID { get; set; }

        public static List<MSMSUser> GetList(int smsCompanyID)
        {
            // The column is written as smsCompaniesID here while the property is SMSCompaniesID.
            // Matching the column name therefore relies on the database comparing identifiers
            // without regard to case.
            string q = string.Format("Select * From {0} where smsCompaniesID = {1}", DatabaseTableName, smsCompanyID);
            MDBGetter<MSMSUser> g = new MDBGetter<MSMSUser>();
            return g.GetList(q);
        }
    }
}
