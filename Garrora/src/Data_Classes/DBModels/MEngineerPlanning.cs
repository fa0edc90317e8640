/*
 * Reads engineer planning rows for one contact and one foreign table that start on or after a
 * given date and, optionally, end by another.
 */
using System;
using System.Collections.Generic;

namespace Garrora.Data_Classes.DBModels
{
    public class MEngineerPlanning : MBase
    {
        public int ID { get; set; }
        public string ForeignTable { get; set; }
        public int ForeignID { get; set; }
        public int ContactID { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }

        public static List<MEngineerPlanning> GetList(string foreignTable, int contactID, DateTime startDate, DateTime endDate)
        {
            // Single quotes in foreignTable are doubled so the name stays inside its SQL literal.
            // Dates go through the current database's FormatDateAndTime.
            var sql = Data.Sql.Format(@"Select ID, ForeignID, ForeignTable, ContactID, StartDate, EndDate From {0} Where ForeignTable = '{1}' and ContactID = {2} and StartDate >= {3}", Data.TEngineerPlanning.DatabaseTableName, foreignTable?.Replace("'", "''"), contactID, TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate));
            // Passing DateTime.MinValue as endDate leaves the end open, so only the start bound
            // applies.
            if(endDate > DateTime.MinValue)
            {
                sql += $" and EndDate <= {TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate)}";
            }
            var MDBGetter = new MDBGetter<MEngineerPlanning>();
            return MDBGetter.GetList(sql);
        }
    }
}
