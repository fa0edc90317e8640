using Garrora.Printing.Core;
using Garrora.Printing.Renderers;
using Garrora.Printing.Shared;
using Garrora.Printing.Shared.Components;
using Garrora.Printing.Shared.Entities;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace Garrora.Printing.Interfaces
{
    /// <summary>
    /// What an entity's Render reports.
    /// </summary>
    public enum RenderState
    {
        NoOutput = 0,
        Success = 1
    }

    /// <summary>
    /// What an entity draws itself through: device resolution, style and font lookup, and one
    /// draw call per kind of entity.
    /// </summary>
    public interface IRenderer
    {
        float DPIX { get; }
        float DPIY { get; }
        float RenderScale { get; set; }
        StyleComponent ResolveStyle(string className);
        FontFamily ResolveFont(StyleComponent style);
        SizeD MeasureString(string text, Font f);
        void BeginEntity(IEntity entity);
        void EndEntity(IEntity entity);
        void DrawString(IText TextItem);
        void DrawRectangle(IRectangle RectangleItem);
        void DrawLine(ILine Line);
        void DrawBezier(IBezier LineItem);
        void DrawImage(IImage ImageItem);
        void DrawFormattedString(FormattedTextEntity FormattedTextItem);
        void DrawFlowContainer(FlowContainerEntity FlowContainer);
        void DrawTable(TableEntity table);
        void DrawSpacer(SpacerEntity spacer);
        void DrawGrid(GridEntity Grid);
    }

    public interface IEntity
    {
        string ID { get; set; }
        string ClassName { get; set; }
        Entity Parent { get; set; }
        List<Entity> Children { get; set; }
        SizeComponent RenderedSize { get; set; }
        Stack<TransformComponent> ResolveTransform();
        IRenderable ResolveRotator();
        int Render(IRenderer renderer);
    }

    public interface IRenderable
    {
        SizeF GetSize(IRenderer renderer);
        SizeF GetSize();
    }

    public interface IHasTransform
    {
        TransformComponent Transform { get; set; }
    }

    public interface IHasSize
    {
        SizeComponent Size { get; set; }
    }

    public interface IHasFormatMasks
    {
        BindingList<TagFormatMask> FormatMasks { get; set; }
    }

    public interface IText : IEntity, IRenderable, IHasTransform, IHasSize
    {
        string Text { get; set; }
        bool AutoSize { get; set; }
        bool IsMultiLine { get; set; }
        Entity.eAlignment HorizontalAlignment { get; set; }
        Entity.eVAlignment VerticalAlignment { get; set; }
        PrintEngine.eFormatType FormatType { get; set; }
    }

    public interface IRectangle : IEntity, IRenderable, IHasTransform, IHasSize
    {
        float CornerRadius { get; set; }
    }

    public interface ILine : IEntity, IRenderable, IHasTransform, IHasSize
    {
        bool ExplicitEnd { get; set; }
    }

    public interface IImage : IEntity, IRenderable, IHasTransform, IHasSize
    {
        byte[] ImageData { get; set; }
        string ImageRef { get; set; }
        string PropertyName { get; set; }
        bool FitToBounds { get; set; }
        Entity.eAlignment HorizontalAlignment { get; set; }
        Entity.eVAlignment VerticalAlignment { get; set; }
    }

    public interface IBezier : IEntity, IRenderable, IHasTransform
    {
        TransformComponent Point1 { get; set; }
        TransformComponent Point2 { get; set; }
        TransformComponent Point3 { get; set; }
        TransformComponent Point4 { get; set; }
    }
}

namespace Garrora.Printing
{
    using Garrora.Printing.Interfaces;

    /// <summary>
    /// Selection frame of an entity in the designer, with its sizing handles.
    /// </summary>
    public class EntityAdorner
    {
        public Shared.Entity Entity { get; set; }
        public List<HitSquare> HitSquares { get; set; } = new List<HitSquare>();
        public EntityAdornerOptions Options { get; set; }
    }

    /// <summary>
    /// One sizing handle of an adorner, in screen pixels.
    /// </summary>
    public class HitSquare
    {
        public enum eLocation
        {
            Top,
            Right,
            Bottom,
            Left,
            TopLeft,
            TopRight,
            BottomRight,
            BottomLeft
        }

        public eLocation Location { get; set; }
        public RectangleF Bounds { get; set; }
        public bool Active { get; set; }
    }

    /// <summary>
    /// A .NET format string offered for table columns, e.g. "N2" or "dd/MM/yyyy".
    /// </summary>
    public class TextFormatMask
    {
        public string Description { get; set; }
        public string Mask { get; set; }

        public string GetFormattedValue(System.IFormattable obj)
        {
            return obj.ToString(Mask, null);
        }

        public override string ToString()
        {
            return Description;
        }
    }
}
