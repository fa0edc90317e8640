/*
 * Acts on an allocation run identified by its guid, the tag the per-link AllocateStock writes on
 * each record it creates: FinalizeStockAllocation passes it to TStockAllocation.Finalize, while
 * ClearStockAllocationGUIDS strips the tag from each matching record.
 */
using System.Data.SqlClient;


namespace Garrora.Stock
{
    public class TopLevelObject
    {
        public static void ClearStockAllocationGUIDS(string guid)
        {
            if (guid != null)
            {
                foreach (Garrora.Data.TStockAllocation sa in Garrora.Data.TStockAllocation.GetListByGUID(guid))
                {
                    if (sa.GUID != null && sa.GUID != "")
                    {
                        sa.GUID = null;
                        sa.Update();
                    }
                }
            }
        }

        /// <summary>
        /// A null guid does nothing; both paths return true.
        /// </summary>
        public static bool FinalizeStockAllocation(string guid)
        {
            if (guid == null)
            {
                return true;
            }

            Garrora.Data.TStockAllocation.Finalize(guid);

            return true;
        }
    }
}
