/*
 * Plain record of one file within a server backup job, linked by job ID, with checksum, status,
 * copy and database flags.
 */
using System;

namespace Garrora.Containers
{
    public class ServerBackupJobItemContainer
    {
        public int ID;
        public int ServerBackupJobID;
        public int SupersededByID;
        public string Filename;
        public string CheckSum;
        public string Status;
        public bool IsCopy;
        public bool IsDatabase;
        public DateTime? FileDate;
    }
}
