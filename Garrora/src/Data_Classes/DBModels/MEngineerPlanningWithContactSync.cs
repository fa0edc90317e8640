using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Data_Classes.DBModels
{
    public class MEngineerPlanningWithContactSync : MBase
    {
        // ── IDs and contact data
        // ───────────────────────────────────────────────────────────────────────────
        /// <summary>
        /// matches exactly GarroraData.TEngineerPlanning.ID
        /// </summary>
        public int ID { get; set; }
        public int ContactID { get; set; }
        public int ForeignID { get; set; }
        public bool EPArchived { get; set; }
        public bool CSArchived { get; set; }
        public string EPFirstName { get; set; }
        public string EPSurname { get; set; }
        public static List<MEngineerPlanningWithContactSync> GetList(string jobsheetIdsInList)
        {
            // cannot be defined by a compiled constant, because it has two tables as
            // they would appear in a SELECT query, unless we allowed the dad partial identity to carry it.
            string q = Sql.Format("Select EP.ID, EP.ContactID, EP.ForeignID, EP.Archived as 'EPArchived', C.Archived as 'CSArchived', con.FirstName as 'EPFirstName', con.Surname  as 'EPSurname' From (EngineerPlanning As EP Inner Join(Select ID, ForeignID, Archived From ContactSync Where ForeignTable = '[Job]') As C On(C.ForeignID = EP.ForeignID)) Inner Join Contact As con On(con.ID = EP.ContactID) " + "" + "Where EP.ForeignTable = '{0}' and EP.ForeignID In {1}",
                TJob.DatabaseTableName, jobsheetIdsInList);
            MDBGetter<MEngineerPlanningWithContactSync> g = new MDBGetter<MEngineerPlanningWithContactSync>();
            return g.GetList(q);
        }
        public static List<MEngineerPlanningWithContactSync> GetListFromIDs(string engineerIdsInList)
        {
            // cannot be defined by a compiled constant, because it has two tables as
            // they would appear in a SELECT query, unless we allowed the dad partial identity to carry it.
            string q = Sql.Format("Select EP.ID, EP.ContactID, EP.ForeignID, EP.Archived as 'EPArchived', C.Archived as 'CSArchived', con.FirstName as 'EPFirstName', con.Surname  as 'EPSurname' From EngineerPlanning as EP Inner Join (Select ID, ForeignID, Archived From ContactSync Where ForeignTable = '[Job]') As C On C.ForeignID = EP.ForeignID Inner Join Contact As con On con.ID = EP.ContactID " + "" + "Where EP.ID In {0}",
                engineerIdsInList);
            MDBGetter<MEngineerPlanningWithContactSync> g = new MDBGetter<MEngineerPlanningWithContactSync>();
            return g.GetList(q);
        }
    }
}
