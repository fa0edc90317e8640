/*
 * Holds XCall records alongside the inherited DisplayFields names.
 */
using Garrora.Data.X;
using System.Collections.Generic;

namespace Garrora.Scheduler
{
    public class DiaryHelperPackageXCall : DiaryHelperPackageBase
    {
        public List<XCall> Calls { get; set; }
    }
}
