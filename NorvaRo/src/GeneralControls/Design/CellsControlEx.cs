/*
 * Grid cells control that builds each cell with LightweightCellEditorEx instead of the base
 * editor. That editor re-implements the conditional-formatting client interface, so formatting
 * rules that ask whether a cell is selected always get false.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Core.ConditionalFormatting.Native;

namespace NorvaRo.GeneralControls.Design
{
    public class CellsControlEx : CellsControl
    {
        public CellsControlEx( RowControl rowControl, Func<RowData, IList<GridColumnData>> getCellDataFunc, Func<BandsLayoutBase, IList<BandBase>> getBandsFunc) : base(rowControl, getCellDataFunc, getBandsFunc)
        {
        }

        protected override FrameworkElement CreateChildCore( GridCellData cellData)
        {
            // Passing this control to the editor ties the editor to the cells control that created
            // it.
            LightweightCellEditor lightweightCellEditor = new LightweightCellEditorEx( this);
            lightweightCellEditor.RowData = cellData.RowData;
            return lightweightCellEditor;
        }

    }

    public class LightweightCellEditorEx : LightweightCellEditor, IConditionalFormattingClient<LightweightCellEditor>
    {
        public LightweightCellEditorEx( CellsControl cellsControl)
            : base(cellsControl)
        {
        }
        /// <summary>
        /// The class lists the interface again, so this explicit member replaces the base class's
        /// mapping for IsSelected, but only for calls made through the interface.
        /// </summary>
        bool IConditionalFormattingClient<LightweightCellEditor>.IsSelected
        {
            get
            {
                return false;
            }
        }
    }


}
