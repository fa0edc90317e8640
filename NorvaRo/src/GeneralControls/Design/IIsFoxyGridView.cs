/*
 * Gives access to a view's FoxyWPFGrid and its visible DevExpress columns. LayoutChangedType names
 * which part of a grid layout changed, with None for none.
 */
using System.Collections.Generic;
using DevExpress.Xpf.Grid;

namespace NorvaRo.GeneralControls.Design
{
    public interface IIsFoxyGridView
    {
        FoxyWPFGrid GridControl { get; set; }
        IList<ColumnBase> FoxyVisibleColumns { get; }
    }

    public enum LayoutChangedType
    {
        ColumnsCollection,
        FilerChanged,
        SortingChanged,
        ColumnGroupIndex,
        ColumnVisibleIndex,
        ColumnWidth,
        ColumnVisible,
        None

    }
}
