/*
 * Plain record of one server backup job: customer, machine address and name, job names, folder,
 * status, date, folder-deletion flag.
 */
using System;

namespace Garrora.Containers
{
    public class ServerBackupJobContainer
    {
        public int ID;
        public int GarroraCustomerID;
        public string IP;
        public string MachineName;
        public string Jobname;
        public string ClientJobname;
        public string Folder;
        public string Status;
        public DateTime JobDate;
        public bool FolderDeleted;
    }
}
