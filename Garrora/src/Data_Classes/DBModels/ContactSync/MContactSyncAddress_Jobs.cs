/*
 * Finds the job numbers tied to given address groupings through one contact's job ContactSync
 * rows. A job counts when equipment linked to it has the grouping, or when its location address
 * has that grouping. The union merges both paths and drops duplicate pairs, and rows map into this
 * model through MDBGetter.
 */
using System.Collections.Generic;
using System.Linq;
using Garrora.Data;

namespace Garrora.Data_Classes.DBModels.ContactSync
{
    public class MContactSyncAddress_Jobs : MBase
    {
        public int JobNumber { get; set; }
        public int AddressGrouping { get; set; }

        /// <summary>
        /// Wraps the single grouping in a list and calls the list overload.
        /// </summary>
        public static List<MContactSyncAddress_Jobs> GetDataAssignedToAddress(int addressGroupings, int contactID)
        {
            return GetDataAssignedToAddress(new List<int> { addressGroupings }, contactID);
        }

        public static List<MContactSyncAddress_Jobs> GetDataAssignedToAddress(IEnumerable<int> addressGroupings, int contactID)
        {
            var sql = "Select J.JobNumber, E.AddressGrouping from EquipmentLink as EL inner join Equipment as E on E.ID = EL.EquipmentID " +
                        "inner join Job as J on J.ID = EL.ForeignID " +
                        "inner join ContactSync as CS on CS.ForeignID = J.ID and CS.ForeignTable = '[Job]' and CS.ContactID = {1} and CS.Archived = {false}" +
                        "where EL.ForeignTable = '[Job]' and E.AddressGrouping in ({0}) " +
                        "union " +
                        "select J.JobNumber, A.Grouping From Job as J inner join Address as A on A.ID = J.LocationAddressID " +
                        "inner join ContactSync as CS on CS.ForeignID = J.ID and CS.ForeignTable = '[Job]' and CS.ContactID = {1} and CS.Archived = {false}" +
                        "Where A.Grouping in ({0})";
            var Getter = new MDBGetter<MContactSyncAddress_Jobs>();
            // The groupings are joined with commas into the IN list as {0}, e.g. 3 and 7 become
            // "3,7", and the contact ID fills {1}; an empty sequence leaves the IN list empty.
            var formated = Sql.Format(sql, string.Join(",", addressGroupings), contactID);
            return Getter.GetList(formated);
        }
    }
}
