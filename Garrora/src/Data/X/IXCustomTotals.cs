using System.Collections.Generic;

namespace Garrora.Data.X
{
    /// <summary>
    /// A list of X objects that adds up their custom totals for a grid's summary cells.
    /// </summary>
    public interface IXCustomTotals
    {
        string GetShardCustomTotalCellHint(string propertyName, XBase item, string displayFormat);

        decimal GetCustomTotal(string propertyName, List<object> filteredObjects, string currentFilter);

        bool IsCustomTotalCached(string propertyName, string currentFilter);

        decimal GetCachedTotal(string propertyName);
    }
}
