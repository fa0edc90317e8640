/*
 * Groups jobs under one engineer contact: the constructor fixes the engineer and starts an empty
 * job list, and both membership checks compare by ID, not by object reference.
 */
using System.Collections.Generic;
using System.Linq;
using Garrora.Data;

namespace Garrora.Skynet
{
    public class SkynetNotification
    {
        public TContact Engineer { get; private set; }
        public List<TJob> Jobs { get; private set; }

        public SkynetNotification(TContact engineer)
        {
            Engineer = engineer;
            Jobs = new List<TJob>();
        }

        public bool ContainsEngineer(TContact engineer)
        {
            return Engineer.ID == engineer.ID;
        }

        public bool ContainsJob(TJob job)
        {
            return Jobs.Any(o => o.ID == job.ID);
        }
    }
}
