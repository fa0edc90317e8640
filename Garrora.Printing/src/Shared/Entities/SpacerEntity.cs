/*
 * A blank flow spacer with a position and size; by default it is a quarter unit tall and its width
 * usage is set to UseParent.
 */
using Garrora.Printing.Core;
using Garrora.Printing.Interfaces;
using Garrora.Printing.Shared.Components;
using System.Drawing;
using System.Xml.Serialization;

namespace Garrora.Printing.Shared.Entities
{
    public class SpacerEntity : Entity, IHasTransform, IHasSize
    {
        [XmlIgnore]
        public override string HelpContext { get => "https://help.example/50"; }

        private TransformComponent _Transfrom;
        private SizeComponent _Size;

        public TransformComponent Transform { get => _Transfrom; set => _Transfrom = value; }
        public SizeComponent Size { get => _Size; set => _Size = value; }

        public SpacerEntity()
        {
            _Transfrom = new TransformComponent();
            _Size = new SizeComponent() { Height = 0.25f, WidthUseage = eTransformUseage.UseParent };
        }

        public override int Render(IRenderer renderer)
        {
            // The renderer is still told about the spacer, but the result is NoOutput rather than
            // Success.
            renderer.DrawSpacer(this);
            return (int)RenderState.NoOutput;
        }

        public override object Clone()
        {
            return ObjctCopy.Copy<SpacerEntity>(this);
        }

        public override string ToString()
        {
            return "Flow Spacer";
        }

        /// <summary>
        /// Converts the stored size through the renderer's DPI; the parameterless overload returns
        /// the raw width and height.
        /// </summary>
        public SizeF GetSize(IRenderer renderer)
        {
            return new SizeF(Size.GetWidth(renderer.DPIX), Size.GetHeight(renderer.DPIY));
        }

        public SizeF GetSize()
        {
            return new SizeF(Size.Width, Size.Height);
        }
    }
}
