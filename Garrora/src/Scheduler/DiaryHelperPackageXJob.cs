/*
 * Holds XJob records alongside the inherited DisplayFields names.
 */
using Garrora.Data.X;
using System.Collections.Generic;

namespace Garrora.Scheduler
{
    public class DiaryHelperPackageXJob : DiaryHelperPackageBase
    {
        public List<XJob> Jobs { get; set; }
    }
}
