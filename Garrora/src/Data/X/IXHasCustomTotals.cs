/*
 * Exposes an integer ID beside custom totals grouped by string key.
 */
using System.Collections.Generic;

namespace Garrora.Data.X
{
    public interface IXHasCustomTotals
    {
        int ID { get; }

        Dictionary<string, List<XBase.CustomTotalValue>> CustomTotals { get; }
    }
}
