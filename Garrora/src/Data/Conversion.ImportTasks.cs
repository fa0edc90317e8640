
/*
 * Converts v3 TaskList rows into v4 Task rows, mapping owner, customer, status and priority to
 * their v4 IDs. The count and reader use the v3 spec. After switching to v4, the two
 * classification parent IDs and the full classification list are fetched once, so each row's
 * status and priority are matched in memory. Progress is reported on every row rather than every
 * ModCounter rows.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Garrora.Data
{
	public partial class Conversion
	{

		public void ImportTasks()
		{

			Int32 xID = 0;
			// tblName names the v3 source table used by the count, the reader and RunConversion;
			// tblV4Name names the v4 target passed to the Builder.
			String tblName = "TaskList";
            String tblV4Name = "Task";


            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;
            Int32 TicksCounter = 0;

            //Get total number to import
            int TotalNum = Sql.ExecuteGetFirstValue("select count(*) from " + tblName).Value;

            if (_callback != null)
            {
                // The opening report uses the label Staff; per-row reports read Task ID.
                _callback(TicksCounter, TotalNum, "Staff");
            }

            DbConnection conn = null;

            DbDataReader xdbr = Sql.ExecuteSQLGetDR(ref conn, "select * from " + tblName);
            try
            {
                //Revert to V4 DB
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;


                //pre-cache Classifications Ids, to improve speed
                int v4CatPriorityClassificationID = GetV4ClassificationParentID("Task Priority");
                int v4CatStatusClassificationID = GetV4ClassificationParentID("Task Status");

                var xClassifications = TClassification.GetList();
                
               
                //loop through all existing 
                while (xdbr.Read())
                {
                    xID = GetValueI(xdbr, "ID");
                    Int32 xOwnerID = GetValueI(xdbr, "OwnerID");
                    Int32 xCustID = GetValueI(xdbr, "CustID");
                    Int32 xv3StatusID = GetValueI(xdbr, "StatusID");
                    Int32 xv3PriorityID = GetValueI(xdbr, "PriorityID");
                    string Details = GetValue(xdbr, "Details");
                    if (_callback != null)
                    {
                        // TicksCounter is incremented inside the call, so the first row reports 1.
                        _callback(++TicksCounter, TotalNum, "Task ID: " + xID);
                    }


                    int v4UserID = GetV4UserIDFromV3UserID(xOwnerID);
                    int v4ContactID = GetV4CompanyIDFromV3CustID(xCustID);

                    int v4StatusID = 0;
                    int v4PriorityID = 0;


                    TClassification xClass;

                    // A classification matches only when its V3ID, V3Table and ParentID all agree,
                    // so status and priority IDs are looked up only among children of their own
                    // parent. An unmatched ID leaves 0.
                    xClass = xClassifications.Find((TClassification values) => values.V3ID == xv3StatusID && values.V3Table == "TaskStatusTypes" && values.ParentID == v4CatStatusClassificationID);
                    if (xClass != null)
                        v4StatusID = xClass.ID;

                    xClass = xClassifications.Find((TClassification values) => values.V3ID == xv3PriorityID && values.V3Table == "TaskPrioritiesTypes" && values.ParentID == v4CatPriorityClassificationID);
                    if (xClass != null)
                        v4PriorityID = xClass.ID;


                    Builder xBuilder = new Builder(xdbr, tblV4Name);
                    xBuilder.AddValue("ContactID", v4ContactID);
                    xBuilder.AddValue("StatusClassificationID", v4StatusID);
                    xBuilder.AddValue("PriorityClassificationID", v4PriorityID);
                    xBuilder.AddValue("OwnerID", v4UserID);
                    // Details fills both description columns unchanged, null included.
                    xBuilder.AddValue("Description_HTML", Details);
                    xBuilder.AddValue("Description_PlainText", Details);
                    xBuilder.AddColumn("Subject", "Subject");
                    xBuilder.AddColumn("StartDate", "StartDate");
                    xBuilder.AddColumn("DueDate", "DueDate");
                    xBuilder.AddColumn("Complete", "Complete");
                    xBuilder.AddColumn("Private", "Private");
                    xBuilder.AddColumn("DateCompleted", "DateCompleted");
                    // RunConversion receives the v3 table name and row ID, while the Builder
                    // targets the v4 Task table.
                    int id = xBuilder.RunConversion(tblName, xID);
                    
                }
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }

            }
        }
    }
}
