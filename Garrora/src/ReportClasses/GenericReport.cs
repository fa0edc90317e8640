/*
 * Wraps an already fetched list of TBase results, with group field names, as a report object.
 * Count comes from that list, while Total, AverageTotal and MaximumTotal always return zero.
 */
using System.Collections.Generic;

using Garrora.Data;
using Garrora.Interfaces;
using Garrora.Search;
using Garrora.ReportClasses;

namespace Garrora.ReportClasses
{
    public class GenericReport : ReportSuperObject, IPrintReportSuperObject
    {
        private List<TBase> results;

        public List<TBase> BaseObjects { get { return results; } }
        public int Count { get { return results.Count; } }
        public decimal Total { get { return 0; } }
        public decimal AverageTotal { get { return 0; } }
        public decimal MaximumTotal { get { return 0; } }

        public GenericReport(List<TBase> baseObjects, List<string> groupFields)
        {
            _GroupFields = groupFields;

            results = baseObjects;
        }
    }
}
