/*
 * Holds engineer planning rows together with the field names for their subjects.
 */
using Garrora.Data.X;
using System.Collections.Generic;

namespace Garrora.Scheduler
{
    public class DiaryHelperPackageXEngineerPlanning:DiaryHelperPackageBase
    {
        public List<XEngineerPlanning> EngineerPlannings { get; set; }
    }
}
