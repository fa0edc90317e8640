/*
 * Describes a grid as a positioned, sized rectangle with an ordered list of row heights and an
 * ordered list of column widths, and passes itself to the renderer's DrawGrid. Rows and columns
 * grow and shrink only at the end: adding appends a new entry with a zero size, and removing drops
 * the last entry. GetSize with a renderer converts the stored size through the renderer's
 * horizontal and vertical DPI. The parameterless overload returns the raw stored width and height.
 */
using Garrora.Printing.Binding;
using Garrora.Printing.Core;
using Garrora.Printing.Interfaces;
using Garrora.Printing.Shared.Components;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;

namespace Garrora.Printing.Shared.Entities
{
    public class GridEntity : Entity, IRenderable, IHasTransform, IHasSize, IRectangle
    {
        [XmlIgnore]
        public override string HelpContext { get => "https://help.example/46"; }

        private TransformComponent _Transfrom;
        private SizeComponent _Size;
        private float _CornerRadius;

        public TransformComponent Transform { get => _Transfrom; set => _Transfrom = value; }
        public SizeComponent Size { get => _Size; set => _Size = value; }
        public float CornerRadius { get => _CornerRadius; set => _CornerRadius = value; }

        public List<GridRow> Rows { get; set; } = new List<GridRow>();

        public List<GridColumn> Columns { get; set; } = new List<GridColumn>();

        public GridEntity()
        {
            _Transfrom = new TransformComponent();
            // A new grid starts with a one-by-one size and no rows or columns.
            _Size = new SizeComponent() { Height = 1, Width = 1 };
        }

        public override int Render(IRenderer renderer)
        {

            renderer.DrawGrid(this);
            return (int)RenderState.Success;
        }

        public SizeF GetSize(IRenderer renderer)
        {
            return new SizeF(Size.GetWidth(renderer.DPIX), Size.GetHeight(renderer.DPIY));
        }

        public SizeF GetSize()
        {
            return new SizeF(Size.Width, Size.Height);
        }

        public override object Clone()
        {
            return ObjctCopy.Copy<GridEntity>(this);
        }

        public void AddRow()
        {
            Rows.Add(new GridRow());
        }

        public void AddColumn()
        {
            Columns.Add(new GridColumn());
        }

        public void RemoveRow()
        {
            // Removing from an empty list does nothing instead of raising an out-of-range error,
            // and RemoveColumn has the same guard.
            if (Rows.Count > 0)
            {
                Rows.RemoveAt(Rows.Count - 1);
            }
        }

        public void RemoveColumn()
        {
            if (Columns.Count > 0)
            {
                Columns.RemoveAt(Columns.Count - 1);
            }
        }
    }

    public class GridRow
    {
        public float Height { get; set; }
    }

    public class GridColumn
    {
        public float Width { get; set; }
    }
}
