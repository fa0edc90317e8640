/*
 * Declares the searchable fields of the StaffFurlough table, each a "|"-separated string of label,
 * value type, table and column. ContactID adds a fifth part naming a staff dropdown. Every column
 * belongs to the primary table, so none of them needs a join.
 */
using Garrora.Data;
using System.Data.SqlClient;
using Core;

namespace Garrora.Search
{
    public class TStaffFurloughField : TSearchableFieldClass
    {
        public const string furloughTable = "StaffFurlough";

        [GarroraCanFilter(false, true)]
        public const string ID = "ID" + "|" + "(int)" + "|" + furloughTable + "|" + "ID";

        [GarroraCanFilter]
        public const string ContactID = "Staff Member" + "|" + "(int)" + "|" + furloughTable + "|" + "ContactID" + "|" + "STAFF_MEMBERS_DROPDOWN";

        [GarroraCanFilter]
        public const string StartDate = "Start Date" + "|" + "(datetime)" + "|" + furloughTable + "|" + "StartDate";

        [GarroraCanFilter]
        public const string EndDate = "End Date" + "|" + "(datetime)" + "|" + furloughTable + "|" + "EndDate";

        [GarroraCanFilter]
        public const string Ref = "Ref" + "|" + "(string)" + "|" + furloughTable + "|" + "Ref";
    }
}
