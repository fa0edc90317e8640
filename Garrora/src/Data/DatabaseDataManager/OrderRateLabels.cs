/*
 * Makes sure the three rate classification roots exist, then numbers each root's children 1, 2, 3
 * and so on, in the order their child lists return them. Only children flagged by SomethingChanged
 * are written back, so a re-run over an already ordered list issues no updates.
 */
using System.Collections.Generic;
using static Garrora.Data.DatabaseDataManager.DataVersionChangeRunResult;

namespace Garrora.Data.DatabaseDataManager
{
    public class OrderRateLabels : DataVersionChange
    {
        public override string ChangeHash { get { return "110d38b9-cdfb-4b08-889e-b3c5d6949890"; } }
        public override string FriendlyDescription { get { return "Setting default ordering for rate labels"; } }
        public override bool RunAgainstNewDatabases { get { return true; } }

        private void OrderList(List<TClassification> list)
        {
            // Numbering restarts at 1 for each list, so a list of three children gets 1, 2 and 3.
            int order = 1;
            foreach (TClassification c in list)
            {
                c.UseLockingForThisObject = false;
                c.Order = order++;
                if (c.SomethingChanged) c.Update();
            }
        }

        public override DataVersionChangeRunResult Run()
        {
            // These calls are made only for their side effect, and the returned IDs are discarded.
            // The roots are resolved before the child lists below are read.
            TClassification.GetRootLevelDescriptionID("Work Rate Classification 1e895787-77aa-4009-a388-2b898c57519f");
            TClassification.GetRootLevelDescriptionID("Travel Rate Classification d283c01a-1620-44c4-a43e-7768e7a49c57");
            TClassification.GetRootLevelDescriptionID("Mileage Rate Classification 031f2cea-bfab-4500-b1e9-ae006ccc9410");

            OrderList(TClassification.GetChildList("Work Rate Classification 1e895787-77aa-4009-a388-2b898c57519f"));
            OrderList(TClassification.GetChildList("Travel Rate Classification d283c01a-1620-44c4-a43e-7768e7a49c57"));
            OrderList(TClassification.GetChildList("Mileage Rate Classification 031f2cea-bfab-4500-b1e9-ae006ccc9410"));

            return new DataVersionChangeRunResult() { Result = eResult.OK };
        }
    }
}
