/*
 * Keeps a single static list of lock request messages shared across the process. Each message
 * names the requesting user, the user the request is sent to, and the table and ID of the locked
 * record.
 */
using Garrora.Data;
using System.Collections.Generic;
using System.Linq;

namespace Garrora
{
    public static class LockReleaseMessages
    {
        public static List<LockRequestMessage> LockRequest = new List<LockRequestMessage>();
    }

    public class LockRequestMessage
    {
        public int RequestFromUserID { get; set; }
        public int ReqestToUserID { get; set; }
        public string LockForeignTable { get; set; }
        public int LockForeignID { get; set; }

        public LockRequestMessage(int from, int to, string foreigntable, int foreignid)
        {
            this.RequestFromUserID = from;
            this.ReqestToUserID = to;
            this.LockForeignTable = foreigntable;
            this.LockForeignID = foreignid;
        }
    }
}
