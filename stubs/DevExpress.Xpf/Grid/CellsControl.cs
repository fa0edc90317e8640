// Stand-in for DevExpress's WPF controls: the row's cell panel and its light cell editor. A row's
// cells are made by CreateChildCore, one for each cell of the row.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Core.ConditionalFormatting.Native
{
    public interface IConditionalFormattingClient<T>
    {
        bool IsSelected { get; }
    }
}

namespace DevExpress.Xpf.Grid
{
    public partial class RowData
    {
        public object Row { get; set; }
    }

    public partial class GridColumnData
    {
        public ColumnBase Column { get; set; }
    }

    public partial class GridCellData : GridColumnData
    {
        public RowData RowData { get; set; }

        public object Value
        {
            get { return GridControl.GetCellValue(RowData?.Row, Column?.FieldName); }
        }
    }

    public partial class BandBase
    {
    }

    public partial class BandsLayoutBase
    {
    }

    public partial class RowControl : ContentControl
    {
        public RowData RowData { get; set; }
    }

    public partial class CellsControl : StackPanel
    {
        private readonly RowControl rowControl;
        private readonly Func<RowData, IList<GridColumnData>> getCellDataFunc;

        public CellsControl(RowControl rowControl, Func<RowData, IList<GridColumnData>> getCellDataFunc, Func<BandsLayoutBase, IList<BandBase>> getBandsFunc)
        {
            this.rowControl = rowControl;
            this.getCellDataFunc = getCellDataFunc;
            Orientation = Orientation.Horizontal;
        }

        /// <summary>
        /// Makes one child for each cell of the row.
        /// </summary>
        public void UpdateCells()
        {
            Children.Clear();
            foreach (GridColumnData data in getCellDataFunc(rowControl.RowData))
            {
                var cellData = data as GridCellData ?? new GridCellData { Column = data.Column, RowData = rowControl.RowData };
                Children.Add(CreateChildCore(cellData));
            }
        }

        protected virtual FrameworkElement CreateChildCore(GridCellData cellData)
        {
            var editor = new LightweightCellEditor(this);
            editor.RowData = cellData.RowData;
            // This stub shows the raw value's ToString(). DevExpress's cell editor formats the
            // value through the column's edit settings.
            editor.Text = cellData.Value?.ToString();
            return editor;
        }
    }

    public partial class LightweightCellEditor : TextBlock
    {
        public LightweightCellEditor(CellsControl cellsControl)
        {
            CellsControl = cellsControl;
        }

        public CellsControl CellsControl { get; }

        public RowData RowData { get; set; }
    }
}
