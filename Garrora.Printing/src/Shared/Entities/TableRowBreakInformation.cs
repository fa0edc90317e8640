/*
 * Plain data records for a table row that is split across output: the row index, its page and
 * print IDs, and per-column entries with start, length, completion and multi-line flags.
 */
using System.Collections.Generic;

namespace Garrora.Printing.Shared.Entities
{
    public class TableRowBreakInformation
    {
        public int RowIndex { get; set; }

        public List<TableColumnBreakinfo> IndexOfIncompleteCompleteColumns { get; set; } = new List<TableColumnBreakinfo>();

        public string TablePrintID { get; set; }

        public string PageId { get; set; }
    }

    public class TableColumnBreakinfo
    {
        public int ColumnIndex { get; set; }
        /// <summary>
        /// Complete is a plain wrapper over its field, with no extra logic on get or set.
        /// </summary>
        public bool Complete
        {
            get { return _cokmplete; }
            set
            {
                _cokmplete = value;
            }
        }
        bool _cokmplete;
        public int InternalPointerIndex { get; set; }
        public int Start { get; set; }
        public int Length { get; set; }
        public bool IsMultiLine { get; set; }
    }
}
