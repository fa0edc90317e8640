/*
 * Keeps row, column and cell class names together as one set of table styles to copy.
 */
namespace Garrora.Printing {
    public class TableStylesCopyContainer {        
        public string rowClass;
        public string columnClass;
        public string cellClass;

        /// <summary>
        /// The column class is taken from the selected-column argument.
        /// </summary>
        public TableStylesCopyContainer(string rowclass, string selectedcolumnclass, string cellclass) {
            rowClass = rowclass;
            columnClass = selectedcolumnclass;
            cellClass = cellclass;
        }
    }
}
