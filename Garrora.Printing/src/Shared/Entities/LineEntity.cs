/*
 * Models a straight line as a start position plus an end given as a SizeComponent's width and
 * height, and passes itself to the renderer's DrawLine. Transform and Size are aliases for
 * LineStart and LineEnd. Generic code that moves or resizes an entity through those properties
 * therefore changes the line's start and end components directly. Both GetSize overloads read the
 * end component, and the renderer overload converts it through the renderer's DPI.
 */
using Garrora.Printing.Core;
using Garrora.Printing.Interfaces;
using Garrora.Printing.Shared.Components;
using System.Drawing;
using System.Xml.Serialization;

namespace Garrora.Printing.Shared.Entities
{
    public class LineEntity : Entity, ILine
    {
        [XmlIgnore]
        public override string HelpContext { get => "https://help.example/48"; }

        private TransformComponent _LineStart;
        private SizeComponent _LineEnd;
        private StyleComponent _Style;

        public TransformComponent LineStart { get => _LineStart; set => _LineStart = value; }
        public SizeComponent LineEnd { get => _LineEnd; set => _LineEnd = value; }

        public TransformComponent Transform { get => _LineStart; set => _LineStart = value; }
        public SizeComponent Size { get => _LineEnd; set => _LineEnd = value; }

        public bool ExplicitEnd { get; set; }

        public LineEntity()
        {
            _LineStart = new TransformComponent() { X = 0, Y = 0 };
            _LineEnd = new SizeComponent() { Width = 1.0f, Height = 0.05f };
            _Style = StyleComponent.DEFAULT_STYLE;
        }

        public LineEntity(bool ExplicitEnd)
        {
            this.ExplicitEnd = ExplicitEnd;
            // The parameterless constructor starts the line at 0,0, but this one starts it at 1,1;
            // both give the same end size.
            _LineStart = new TransformComponent() { X = 1, Y = 1 };
            _LineEnd = new SizeComponent() { Width = 1.0f, Height = 0.05f };
            _Style = StyleComponent.DEFAULT_STYLE;
        }

        public SizeF GetSize(IRenderer renderer)
        {
            return new SizeF(LineEnd.GetWidth(renderer.DPIX), LineEnd.GetHeight(renderer.DPIY));
        }

        public SizeF GetSize()
        {
            return new SizeF(LineEnd.Width, LineEnd.Height);
        }

        public override int Render(IRenderer renderer)
        {
            renderer.DrawLine(this);
            return (int)RenderState.Success;
        }

        public override string ToString()
        {
            return "Line";
        }

        public override object Clone()
        {
            return ObjctCopy.Copy<LineEntity>(this);
        }
    }
}
