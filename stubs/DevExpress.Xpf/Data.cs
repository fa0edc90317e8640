// Stand-in for DevExpress's WPF controls: the sort and summary enums that the grid stand-in uses.
namespace DevExpress.Data
{
    public enum ColumnSortOrder
    {
        None,
        Ascending,
        Descending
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
