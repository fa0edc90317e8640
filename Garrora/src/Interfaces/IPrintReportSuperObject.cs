/*
 * Read-only aggregate over a list of TBase objects for printed reports: a count plus total,
 * average and maximum totals.
 */
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface IPrintReportSuperObject
    {
        #region Properties (5)

        List<TBase> BaseObjects { get; }
        int Count { get; }
        decimal Total { get; }
        decimal AverageTotal { get; }
        decimal MaximumTotal { get; }

        #endregion Properties
    }
}
