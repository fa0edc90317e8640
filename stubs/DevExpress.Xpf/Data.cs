// Stand-in for DevExpress's WPF controls: the sort, summary and unbound column enums that the grid stand-in uses.
namespace DevExpress.Data
{
    public enum ColumnSortOrder
    {
        None,
        Ascending,
        Descending
    }

    /// <summary>
    /// Bound: a column shows its field; otherwise the host hands in its values.
    /// </summary>
    public enum UnboundColumnType
    {
        Bound,
        Integer,
        Decimal,
        DateTime,
        String,
        Boolean,
        Object
    }

    public enum SummaryItemType
    {
        Sum,
        Min,
        Max,
        Count,
        Average,
        Custom,
        None
    }
}

namespace DevExpress.XtraGrid
{
    /// <summary>
    /// What a column sorts by: its value (Default and Value) or its display text.
    /// </summary>
    public enum ColumnSortMode
    {
        Default,
        Value,
        DisplayText,
        Custom
    }
}
