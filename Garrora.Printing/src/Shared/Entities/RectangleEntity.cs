/*
 * Describes a rectangle with a position, size and corner radius, draws it through the renderer's
 * DrawRectangle, and picks its style by class name when one is given. GetSize converts the stored
 * size through the renderer's horizontal and vertical DPI, while the parameterless overload
 * returns the raw values.
 */
using Garrora.Printing.Core;
using Garrora.Printing.Interfaces;
using Garrora.Printing.Shared.Components;
using System.Drawing;
using System.Xml.Serialization;

namespace Garrora.Printing.Shared.Entities
{
    public class RectangleEntity : Entity, IRectangle
    {
        [XmlIgnore]
        public override string HelpContext { get => "https://help.example/45"; }

        private TransformComponent _Transfrom;
        private SizeComponent _Size;
        private float _CornerRadius;


        public TransformComponent Transform { get => _Transfrom; set => _Transfrom = value; }
        public SizeComponent Size { get => _Size; set => _Size = value; }
        public float CornerRadius { get => _CornerRadius; set => _CornerRadius = value; }

        public RectangleEntity()
        {
            _Transfrom = new TransformComponent();
            _Size = new SizeComponent() { Height = 1, Width = 1 };
        }

        public override int Render(IRenderer renderer)
        {
            // A zero or negative width or height skips drawing entirely and reports NoOutput
            // instead of Success.
            if (_Size.Width > 0 && _Size.Height > 0)
            {
                renderer.DrawRectangle(this);
                return (int)RenderState.Success;
            }
            return (int)RenderState.NoOutput;
        }

        public SizeF GetSize(IRenderer renderer)
        {
            return new SizeF(Size.GetWidth(renderer.DPIX), Size.GetHeight(renderer.DPIY));
        }

        public SizeF GetSize()
        {
            return new SizeF(Size.Width, Size.Height);
        }

        public override string ToString()
        {
            return "Rectangle";
        }

        public override object Clone()
        {
            return ObjctCopy.Copy<RectangleEntity>(this);
        }

        public override StyleComponent ResolveStyle()
        {
            // Any non-null class name, even an empty one, is resolved by name; the base resolution
            // is used only when ClassName is null.
            if (ClassName != null)
            {
                return RequestStyle(ClassName);
            }

            return base.ResolveStyle();
        }
    }
}
