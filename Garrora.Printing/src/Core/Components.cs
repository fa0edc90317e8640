/*
 * Holds the parts an entity is built from (transform, size, wrap, padding, border and style) and
 * resolves position and size through the parent chain. ResolveTranform sums an entity's transform
 * stack into one page position and finds the ancestor that anchors it, while ResolveSize climbs
 * parents for sides set to UseParent or for entities with no size. Positions and sizes are in
 * inches and become pixels by multiplying by a dpi, while border widths are in hundredths of an
 * inch. StyleComponent keeps colours as hex text, and its Equals and GetHashCode both rest on the
 * text ToStyle builds, so styles compare by content.
 */
using Garrora.Printing.Core;
using Garrora.Printing.Core.Containers;
using Garrora.Printing.Interfaces;
using Garrora.Printing.Serialisation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace Garrora.Printing.Shared.Components
{
    /// <summary>
    /// How a position or a size is taken: its own value, added to (or taken from) its parent, or
    /// given explicitly.
    /// </summary>
    public enum eTransformUseage
    {
        UseSelf,
        /// <summary>
        /// In ResolveSize a UseParent side takes the parent's resolved side; in ResolveTranform a
        /// UseParent translation makes the anchor search climb to ancestors.
        /// </summary>
        UseParent,
        /// <summary>
        /// Neither ResolveTranform nor ResolveSize tests for Explicit, so there it is handled as
        /// UseSelf is.
        /// </summary>
        Explicit
    }

    public class ScaleComponent
    {
        public enum eScale
        {
            Normal,
            UseParent
        }
    }

    /// <summary>
    /// Position (inches), rotation (degrees) and scale of an entity.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class TransformComponent
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Rotation { get; set; }
        /// <summary>
        /// Defaults to 1 so a new transform draws at its natural size.
        /// </summary>
        public float Scale { get; set; } = 1f;
        public eTransformUseage TranslationUseage { get; set; } = eTransformUseage.UseSelf;
        public ScaleComponent.eScale ScaleUseage { get; set; } = ScaleComponent.eScale.Normal;

        /// <summary>
        /// Inches to pixels: X 1.5 at 96 dpi gives 144.
        /// </summary>
        public float GetX(float dpi) { return X * dpi; }
        public float GetY(float dpi) { return Y * dpi; }
        public void AddX(float x) { X += x; }
        public void AddY(float y) { Y += y; }

        /// <summary>
        /// ToInch and ToPixel undo each other: 144 pixels at 96 dpi is 1.5 inches, and 1.5 inches
        /// back is 144.
        /// </summary>
        public static float ToInch(float pixels, float dpi) { return pixels / dpi; }
        public static float ToPixel(float inches, float dpi) { return inches * dpi; }

        /// <summary>
        /// The point an entity of the given size (inches) turns about: its scaled centre, in
        /// inches, or in pixels at the given dpi when inches is false.
        /// </summary>
        public PointF GetRoationPoint(SizeF size, float scale, float renderer, bool inches = true)
        {
            // Halves the scaled size: a 2 x 1 inch entity at scale 1 turns about (1, 0.5); with
            // inches false and 300 passed as renderer it is (300, 150) pixels, so renderer acts as
            // the dpi.
            float x = size.Width * scale / 2f;
            float y = size.Height * scale / 2f;
            if (!inches)
            {
                x *= renderer;
                y *= renderer;
            }
            return new PointF(x, y);
        }

        /// <summary>
        /// Sums the transform chain of an entity into one page position. TransformFrom is the
        /// entity whose own transform anchors the chain.
        /// </summary>
        public static TransformContainer ResolveTranform(IHasTransform entity)
        {
            var container = new TransformContainer();
            Entity e = entity as Entity;
            if (e == null)
            {
                // A non-Entity gets a fresh component holding its X, Y, Rotation and Scale, so
                // edits to the result leave its own transform alone; the useage settings stay at
                // their defaults and TransformFrom stays null.
                container.Transform = new TransformComponent { X = entity.Transform.X, Y = entity.Transform.Y, Rotation = entity.Transform.Rotation, Scale = entity.Transform.Scale };
                container.RotationStack = new List<TransformComponent> { entity.Transform };
                return container;
            }
            // X, Y and Rotation are summed over the whole stack, so transforms with X 1 and X 0.5
            // give X 1.5; Scale is not summed but taken from the entity's own transform.
            Stack<TransformComponent> stack = e.ResolveTransform();
            container.RotationStack = stack.ToList();
            container.Transform = new TransformComponent
            {
                X = stack.Sum(o => o.X),
                Y = stack.Sum(o => o.Y),
                Rotation = stack.Sum(o => o.Rotation),
                Scale = entity.Transform.Scale
            };
            Entity from = e;
            // With UseParent the anchor climbs ancestors, stopping at the first one whose own
            // translation is UseSelf; if none is, it ends at the topmost ancestor that has a
            // transform.
            if (entity.Transform.TranslationUseage == eTransformUseage.UseParent)
            {
                Entity pointer = e.Parent;
                // A null parent or one without a transform fails the type test and ends the climb,
                // so from keeps the last ancestor that had one.
                while (pointer is IHasTransform)
                {
                    from = pointer;
                    if (((IHasTransform)pointer).Transform.TranslationUseage == eTransformUseage.UseSelf) break;
                    pointer = pointer.Parent;
                }
            }
            container.TransformFrom = from;
            return container;
        }
    }

    /// <summary>
    /// Width and height of an entity in inches.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class SizeComponent
    {
        public float Width { get; set; }
        public float Height { get; set; }
        public eTransformUseage WidthUseage { get; set; } = eTransformUseage.UseSelf;
        public eTransformUseage HeightUseage { get; set; } = eTransformUseage.UseSelf;

        public SizeComponent()
        {
        }

        /// <summary>
        /// Copies all four values into an independent instance, so changing the copy leaves the
        /// source unchanged.
        /// </summary>
        public SizeComponent(SizeComponent other)
        {
            Width = other.Width;
            Height = other.Height;
            WidthUseage = other.WidthUseage;
            HeightUseage = other.HeightUseage;
        }

        public float GetWidth(float dpi) { return Width * dpi; }
        public float GetHeight(float dpi) { return Height * dpi; }
        public void AddWidth(float w) { Width += w; }
        public void AddHeight(float h) { Height += h; }

        /// <summary>
        /// The size an entity is drawn at: a side set to UseParent takes its parent's resolved
        /// side; an entity without a size takes its parent's.
        /// </summary>
        public static SizeContainer ResolveSize(IEntity entity)
        {
            IHasSize sized = entity as IHasSize;
            Entity parent = entity?.Parent;
            // An entity without a size borrows its nearest sized ancestor's resolved size; a root
            // without one gets a zero size.
            if (sized == null || sized.Size == null)
            {
                if (parent != null)
                    return ResolveSize(parent);
                return new SizeContainer { Size = new SizeComponent() };
            }
            float width = sized.Size.Width;
            float height = sized.Size.Height;
            // UseParent only takes effect when the parent has a size: width 2 set to UseParent
            // under a parent 8.5 wide resolves to 8.5, while under an unsized parent it stays 2.
            if (parent is IHasSize)
            {
                if (sized.Size.WidthUseage == eTransformUseage.UseParent)
                    width = ResolveSize(parent).Size.Width;
                if (sized.Size.HeightUseage == eTransformUseage.UseParent)
                    height = ResolveSize(parent).Size.Height;
            }
            // A new SizeComponent is returned each time, so a caller can change it without
            // touching the entity's Size.
            return new SizeContainer { Size = new SizeComponent { Width = width, Height = height, WidthUseage = sized.Size.WidthUseage, HeightUseage = sized.Size.HeightUseage } };
        }
    }

    /// <summary>
    /// How an entity continues on the next page when it does not fit.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class WrapComponent
    {
        /// <summary>
        /// WrapIndex and WrapItemIndex are the place reached while drawing; being XmlIgnore they
        /// are not saved and start at 0 after loading.
        /// </summary>
        [XmlIgnore]
        public int WrapIndex { get; set; }
        [XmlIgnore]
        public int WrapItemIndex { get; set; }
        public string AuxPageName { get; set; }
        public string LookupEntityID { get; set; }
        public bool AutoFlow { get; set; }
    }

    /// <summary>
    /// A named group of entities that a table repeats for each row.
    /// </summary>
    public class ComponentTemplate
    {
        public string Name { get; set; }
        public List<Entity> Entities { get; set; } = new List<Entity>();

        public void PostContructor()
        {
            // Clears the parent of each top-level entity so the template's entities stand as
            // roots.
            foreach (Entity e in Entities)
                e.SetParent(null);
        }

        /// <summary>
        /// Reads a template from its XML; null when it does not parse.
        /// </summary>
        public static ComponentTemplate Load(string xml)
        {
            // Blank XML returns null without calling the serialiser; the as cast also gives null
            // when the result is not a ComponentTemplate.
            if (string.IsNullOrWhiteSpace(xml))
                return null;
            return ComponentSerialiser.DeserialiseXML(xml, 1) as ComponentTemplate;
        }
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class Padding
    {
        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }

        [XmlIgnore]
        public float Horizontal => Left + Right;
        [XmlIgnore]
        public float Vertical => Top + Bottom;

        public Padding()
        {
        }

        public Padding(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public Padding Combine(Padding other)
        {
            // A null other gives a copy, so the caller always gets a new Padding; otherwise sides
            // add pairwise, so (1,2,3,4) with (1,1,1,1) gives (2,3,4,5).
            if (other == null)
                return new Padding(Left, Top, Right, Bottom);
            return new Padding(Left + other.Left, Top + other.Top, Right + other.Right, Bottom + other.Bottom);
        }
    }

    /// <summary>
    /// One side of a style's border. Width is in hundredths of an inch, like LineWidth.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class Border
    {
        public enum eBorderLocation
        {
            Top,
            Right,
            Bottom,
            Left
        }

        public eBorderLocation Location { get; set; }
        public bool Enabled { get; set; }
        /// <summary>
        /// Width 1 is one hundredth of an inch, 3 pixels at 300 dpi in
        /// GetCombinedPaddingBorderOffsets.
        /// </summary>
        public float Width { get; set; } = 1f;
        public DashStyle DashStyle { get; set; } = DashStyle.Solid;
        public float[] CustomDashPattern { get; set; }
        public string ColourHex { get; set; } = "#FF000000";

        [XmlIgnore]
        public Color Colour
        {
            get => StyleComponent.FromHex(ColourHex);
            // Setting Color.Empty stores null, which reads back as Color.Empty.
            set => ColourHex = StyleComponent.ToHex(value);
        }
    }

    /// <summary>
    /// A named style (class) for text, lines and fills. Colours are kept as #AARRGGBB text so
    /// that a blank value means "not set".
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class StyleComponent : ICloneable
    {
        /// <summary>
        /// One shared instance with class "default" and a black foreground, all other values at
        /// their defaults.
        /// </summary>
        public static readonly StyleComponent DEFAULT_STYLE = CreateDefaultInstance("default");

        public string Class { get; set; }
        public string FontName { get; set; } = "Arial";
        public float FontSize { get; set; } = 10f;
        public FontStyle FontStyleEnum { get; set; } = FontStyle.Regular;
        /// <summary>
        /// Both colours are null by default, meaning not set; ToStyle leaves unset colours out.
        /// </summary>
        public string ForeColourHex { get; set; }
        public string BackColourHex { get; set; }
        public float LineWidth { get; set; } = 1f;
        public string Prefix { get; set; }
        public string Suffix { get; set; }
        public Padding Padding { get; set; } = new Padding();
        public List<Border> Border { get; set; } = new List<Border>();

        public StyleComponent()
        {
            // Adds one disabled border per location, four in all, so each side is present for the
            // offset sum and ToStyle.
            foreach (Border.eBorderLocation location in Enum.GetValues(typeof(Border.eBorderLocation)))
                Border.Add(new Border { Location = location });
        }

        [XmlIgnore]
        public Color ForeColor
        {
            get => FromHex(ForeColourHex);
            set => ForeColourHex = ToHex(value);
        }

        [XmlIgnore]
        public Color BackColour
        {
            get => FromHex(BackColourHex);
            set => BackColourHex = ToHex(value);
        }

        [XmlIgnore]
        public bool ValidFontNameAndSize => !string.IsNullOrWhiteSpace(FontName) && FontSize > 0;

        public static StyleComponent CreateDefaultInstance(string className)
        {
            return new StyleComponent { Class = className, ForeColourHex = ToHex(Color.Black) };
        }

        /// <summary>
        /// Padding plus the widths of the enabled borders, in pixels at the given dpi.
        /// </summary>
        public Padding GetCombinedPaddingBorderOffsets(float dpi)
        {
            // Sums the enabled borders at one side and turns hundredths of an inch into pixels: at
            // 300 dpi a left padding of 0.1 inch and a left border of 1 give 30 + 3 = 33.
            float b(Border.eBorderLocation l) => Border.Where(o => o.Enabled && o.Location == l).Sum(o => o.Width) * (dpi / 100f);
            // A null Padding counts as zero on every side.
            Padding p = Padding ?? new Padding();
            return new Padding(p.Left * dpi + b(Components.Border.eBorderLocation.Left), p.Top * dpi + b(Components.Border.eBorderLocation.Top),
                p.Right * dpi + b(Components.Border.eBorderLocation.Right), p.Bottom * dpi + b(Components.Border.eBorderLocation.Bottom));
        }

        public object Clone()
        {
            return ObjctCopy.Copy(this);
        }

        public override bool Equals(object obj)
        {
            StyleComponent o = obj as StyleComponent;
            if (o == null) return false;
            if (ReferenceEquals(this, o)) return true;
            // Equality compares the ToStyle text, which has no Prefix, Suffix, Padding or dash
            // settings, so styles that differ only in those compare equal.
            return ToStyle() == o.ToStyle();
        }

        public override int GetHashCode()
        {
            // Hashes the same text Equals compares, so equal styles share a hash code.
            return ToStyle().GetHashCode();
        }

        /// <summary>
        /// The style as a style-sheet block, e.g. ".title{font:Arial;font-size:12;...}".
        /// </summary>
        public string ToStyle()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append('.').Append(Class).Append('{');
            sb.Append("font:").Append(FontName).Append(';');
            // Invariant culture keeps '.' as the decimal mark, so 10.5 is always written "10.5".
            sb.Append("font-size:").Append(FontSize.ToString(CultureInfo.InvariantCulture)).Append(';');
            sb.Append("font-style:").Append(FontStyleEnum).Append(';');
            if (!string.IsNullOrWhiteSpace(ForeColourHex)) sb.Append("colour:").Append(ForeColourHex).Append(';');
            if (!string.IsNullOrWhiteSpace(BackColourHex)) sb.Append("back-colour:").Append(BackColourHex).Append(';');
            sb.Append("line-width:").Append(LineWidth.ToString(CultureInfo.InvariantCulture)).Append(';');
            // Only enabled borders are written, each as its lower-case side, width and colour
            // text, e.g. "border-top:2 " followed by the colour.
            foreach (Border b in Border.Where(o => o.Enabled))
                sb.Append("border-").Append(b.Location.ToString().ToLowerInvariant()).Append(':').Append(b.Width.ToString(CultureInfo.InvariantCulture)).Append(' ').Append(b.ColourHex).Append(';');
            sb.Append('}');
            return sb.ToString();
        }

        public override string ToString()
        {
            return Class;
        }

        internal static Color FromHex(string hex)
        {
            // Blank text gives Color.Empty, which ToHex turns back into null, so an unset colour
            // stays unset.
            if (string.IsNullOrWhiteSpace(hex))
                return Color.Empty;
            string h = hex.Trim().TrimStart('#');
            // Six digits get an opaque FF alpha in front: "#336699" becomes "FF336699".
            if (h.Length == 6) h = "FF" + h;
            // Parsed as uint because an opaque alpha is above the int range; the cast keeps the
            // bits for FromArgb.
            if (uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint argb))
                return Color.FromArgb((int)argb);
            // Text that is not hex is tried as a known colour name, such as "Red".
            return Color.FromName(hex.Trim());
        }

        internal static string ToHex(Color c)
        {
            if (c.IsEmpty)
                return null;
            // X8 gives eight upper-case hex digits, alpha first.
            return "#" + c.ToArgb().ToString("X8");
        }
    }
}

namespace Garrora.Printing.Core.Containers
{
    using Garrora.Printing.Shared;
    using Garrora.Printing.Shared.Components;

    public class TransformContainer
    {
        /// <summary>
        /// Transform is the summed position, TransformFrom the anchoring entity, and RotationStack
        /// the transforms that went into the sum.
        /// </summary>
        public TransformComponent Transform { get; set; }
        public Entity TransformFrom { get; set; }
        public List<TransformComponent> RotationStack { get; set; } = new List<TransformComponent>();
    }

    public class SizeContainer
    {
        public SizeComponent Size { get; set; }
    }
}
