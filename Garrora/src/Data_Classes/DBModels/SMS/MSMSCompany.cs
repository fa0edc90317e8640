/*
 * Maps rows of the SMSCompanies table and reads them either all at once or filtered by Garrora4ID.
 * Both queries select every column with *.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Data_Classes.DBModels.SMS
{
    public class MSMSCompany : MBase
    {
        /// <summary>
        /// Used by the filtered query, while GetList() writes the same table name as a literal, so
        /// a rename must change both places.
        /// </summary>
        public const string DatabaseTableName = "SMSCompanies";

        // ── basic properties ------------───────────────────────────────────────────
        public int ID { get; set; }
        public string CompanyName { get; set; }
        /// <summary>
        /// Nullable, so a company with no linked ID loads as null. GetList(int) compares with =,
        /// which never matches such rows.
        /// </summary>
        public int? Garrora4ID { get; set; }
        public int Credits { get; set; }

        public DateTime? DateAdded { get; set; }
        public DateTime? DateModified { get; set; }
        public int? AddedUserID { get; set; }
        public int? ModifiedUserID { get; set; }

        public static List<MSMSCompany> GetList()
        {
            string q = "Select * From SMSCompanies";
            MDBGetter<MSMSCompany> g = new MDBGetter<MSMSCompany>();
            return g.GetList(q);
        }

        public static List<MSMSCompany> GetList(int garrora4ID)
        {
            string q = string.Format("Select * From {0} where Garrora4ID = {1}", DatabaseTableName, garrora4ID);
            MDBGetter<MSMSCompany> g = new MDBGetter<MSMSCompany>();
            return g.GetList(q);
        }
    }
}
