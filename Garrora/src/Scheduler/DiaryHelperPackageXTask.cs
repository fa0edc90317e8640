/*
 * Holds XTask records alongside the inherited DisplayFields names.
 */
using Garrora.Data.X;
using System.Collections.Generic;

namespace Garrora.Scheduler
{
    public class DiaryHelperPackageXTask : DiaryHelperPackageBase
    {
        public List<XTask> Tasks { get; set; }
    }
}
