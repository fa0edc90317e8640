/*
 * Archives every live TIME job item that belongs to a template job and gives each archived row a
 * fresh __KeyGUID. On SQL Server a single set-based update does this, with NewID() evaluated per
 * row. Other databases first fetch the matching IDs and then update each row with a GUID generated
 * in C#. Both branches use the same filter: a template job, item type TIME, and not already
 * archived, deleted or draft.
 */
using System;
using System.Collections.Generic;
using static Garrora.Data.DatabaseDataManager.DataVersionChangeRunResult;

namespace Garrora.Data.DatabaseDataManager
{
    public class CleanJobTemplateTimeItems : DataVersionChange
    {
        public override string ChangeHash { get { return "fa07ecff-2762-493d-95b8-5adb98b46482"; } }
        public override string FriendlyDescription { get { return "Job Template Data Clean"; } }
        public override bool RunAgainstNewDatabases { get { return false; } }

        public override DataVersionChangeRunResult Run()
        {
            if (TContext.Current.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
            {
                Sql.Execute(Sql.Format("update {0} set Archived = {true}, __KeyGUID = NewID() where Id In (select JobItem.ID from JobItem inner join Job on Job.ID = JobItem.JobID Where Job.IsTemplate = {true} and JobItem.ItemType = 'TIME' and JobItem.Archived = {false} and JobItem.Deleted = {false} and JobITem.[__Draft] = {false})"
                       , TJobItem.DatabaseTableName));
            }
            else
            {
                // This is the same filter as the SQL Server branch. An empty list leaves the table
                // untouched.
                List<int> jobItemIds = Sql.ExecuteSQLGetIntList(Sql.Format("select JobItem.ID from JobItem inner join Job on Job.ID = JobItem.JobID Where Job.IsTemplate = {true} and JobItem.ItemType = 'TIME' and JobItem.Archived = {false} and JobItem.Deleted = {false} and JobITem.[__Draft] = {false}"));

                if (jobItemIds.Count > 0)
                {
                    foreach (int id in jobItemIds)
                    {
                        // A new GUID is made per row, so the archived items never share a key
                        // value.
                        Guid guid = Guid.NewGuid();
                        Sql.Execute(Sql.Format("Update {0} Set Archived = {true}, __KeyGUID = '{1}' where ID = {2}",
                            TJobItem.DatabaseTableName, guid.ToString(), id));
                    }
                }
            }

            return new DataVersionChangeRunResult() { Result = eResult.OK };
        }
    }
}
