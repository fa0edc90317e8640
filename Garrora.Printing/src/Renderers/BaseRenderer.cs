/*
 * Provides an abstract base for renderers that place document entities on a surface, with shared
 * helpers for fonts, value formatting, transforms, entity bounds and table row heights. Subclasses
 * supply the DPI values, the IRenderer used to measure items, and DoRotation, which applies a
 * rotation on their own drawing surface. Transform chains Scale, Rotate and Translate, so the
 * rotation side effect happens while the entity's offset is being computed. FONT_CACHE is filled
 * from the installed families in the constructor and emptied in Dispose. Processor and Package are
 * passed to wrap handlers as they stand when ProcessWrapRequest runs.
 */
using Garrora.Printing.Core;
using Garrora.Printing.Core.Containers;
using Garrora.Printing.FontUtils;
using Garrora.Printing.Interfaces;
using Garrora.Printing.Shared;
using Garrora.Printing.Shared.Document;
using Garrora.Printing.Shared.Components;
using Garrora.Printing.Shared.Entities;
using Newtonsoft.Json;
using PdfSharp.Drawing;
using PdfSharp.Drawing.BarCodes;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf.AcroForms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;

namespace Garrora.Printing.Renderers
{
    public abstract class BaseRenderer : IDisposable
    {
        public enum ePrintMode
        {
            Print,
            Editor
        }

        public enum eRenderMode
        {
            Pass,
            FinalOutput
        }

        /// <summary>
        /// Signature for wrap handlers, which receive the entity being drawn, a WrapComponent
        /// copied from it with the requested index, and the renderer's current Processor and
        /// Package.
        /// </summary>
        public delegate void ComponentWrapCallback(Shared.Entity currentComponent, WrapComponent wrapInfo, DocumentProcessor currentProcess, PrintEngine.PrintPackage package);

        /// <summary>
        /// When true, both ResolveFont overloads return the generic sans-serif family at once,
        /// without any lookup.
        /// </summary>
        public bool exceptionWhenFindingFont = false;

        /// <summary>
        /// Static, so every renderer instance shares and sees changes to this colour.
        /// </summary>
        public static Color SELECTION_COLOUR = Color.Orange;

        public float RenderScale
        {
            get;
            set;
        } = 1;

        public event ComponentWrapCallback OnWrapRequest;

        /// <summary>
        /// Maps family names to families and is consulted by both ResolveFont overloads after the
        /// loaded font packs.
        /// </summary>
        public Dictionary<string, FontFamily> FONT_CACHE = new Dictionary<string, FontFamily>();

        /// <summary>
        /// True when at least one handler is subscribed to OnWrapRequest, which is when
        /// ProcessWrapRequest has any effect.
        /// </summary>
        public bool CanWrap
        {
            get
            {
                if (OnWrapRequest == null)
                {
                    return false;
                }

                return true;
            }
        }

        public DocumentOutline Document { get; set; }

        GraphicsCanvas Canvas { get; set; }

        public BaseRenderer(DocumentOutline document, GraphicsCanvas Canvas)
        {
            Document = document;
            this.Canvas = Canvas;
            //preload all fonts
            foreach (FontFamily olf in FontFamily.Families)
            {
                if (!FONT_CACHE.ContainsKey(olf.Name))
                {
                    FONT_CACHE.Add(olf.Name, olf);
                }
            }
        }

        public abstract float DPIX
        {
            get;
        }

        public abstract float DPIY
        {
            get;
        }

        public abstract IRenderer GetRenderer();

        protected abstract void DoRotation(PointF Rotation, Stack<TransformComponent> TransformStack);

        /// <summary>
        /// Scales the image uniformly by the smaller of the two ratios so that it fits inside the
        /// box. For example, a 200x100 image in a 100x100 box gives ratios 0.5 and 1, so the result
        /// is 100x50. A zero image dimension leaves its ratio at 0, and the minimum then yields a
        /// zero size.
        /// </summary>
        public static SizeF FitToBounds(SizeF image, SizeF boundingBox)
        {
            double widthRatio = 0;
            double heightRatio = 0;
            if (image.Width != 0)
            {
                widthRatio = (double)boundingBox.Width / (double)image.Width;
            }

            if (image.Height != 0)
            {
                heightRatio = (double)boundingBox.Height / (double)image.Height;
            }
            double ratio = Math.Min(widthRatio, heightRatio);
            return new SizeF((float)(image.Width * ratio), (float)(image.Height * ratio));
        }

        /// <summary>
        /// Returns the same uniform ratio that FitToBounds applies, as a float, without applying
        /// it; a zero image dimension makes the result 0.
        /// </summary>
        public static float FitToBoundsScale(SizeF image, SizeF boundingBox)
        {
            float widthRatio = 0;
            float heightRatio = 0;
            if (image.Width != 0)
            {
                widthRatio = (float)boundingBox.Width / (float)image.Width;
            }

            if (image.Height != 0)
            {
                heightRatio = (float)boundingBox.Height / (float)image.Height;
            }

            return Math.Min(widthRatio, heightRatio);
        }

        /// <summary>
        /// Accepts only a pattern of exactly two entries, both non-zero, such as a dash length and
        /// a gap length.
        /// </summary>
        public static bool DashPatternValid(float[] pattern)
        {
            if (pattern.Length == 2)
            {
                if (pattern[0] == 0 || pattern[1] == 0)
                {
                    return false;
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null when no document is attached, so callers must handle a missing style.
        /// </summary>
        public StyleComponent ResolveStyle(string className)
        {
            if (Document != null)
            {
                return Document.RootEntity_OnRequestStyleFromdocument(className);
            }
            else { return null; }
        }

        /// <summary>
        /// Converts a bound value to display text by parsing its string form with the current
        /// culture. A null value becomes an empty string. When parsing fails for the chosen format,
        /// the method breaks out of the switch and returns the value's plain ToString result.
        /// </summary>
        internal string GetFormattedValue(PrintEngine.eFormatType format, object value)
        {
            if (value == null)
            {
                return "";
            }
            switch (format)
            {
                case PrintEngine.eFormatType.Date:
                    DateTime? dateTime = null;
                    if (DateTime.TryParse(value.ToString(), out DateTime date))
                    {
                        dateTime = date;
                        return dateTime.Value.ToShortDateString();
                    }
                    break;
                case PrintEngine.eFormatType.DateTime:
                    DateTime? dtTime = null;
                    if (DateTime.TryParse(value.ToString(), out DateTime dat))
                    {
                        dtTime = dat;
                        return dtTime.Value.ToString();
                    }
                    break;

                case PrintEngine.eFormatType.Time:
                    DateTime? tmTime = null;
                    if (DateTime.TryParse(value.ToString(), out DateTime dot))
                    {
                        tmTime = dot;
                        return tmTime.Value.ToShortTimeString();
                    }
                    break;

                case PrintEngine.eFormatType.WholeNumber:
                    int whole = -1;
                    if (int.TryParse(value.ToString(), out whole))
                    {
                        return whole.ToString();
                    }
                    break;

                // Formats to one decimal place, so 3.14 prints as "3.1".
                case PrintEngine.eFormatType.DecimalNumber:
                    decimal dec = -1;
                    if (decimal.TryParse(value.ToString(), out dec))
                    {
                        return $"{dec:0.0}";
                    }
                    break;

                case PrintEngine.eFormatType.PlainText:
                    return value.ToString();
            }
            return value.ToString();
        }

        /// <summary>
        /// Lookup order is the flag short-circuit, then the first loaded font pack that lists the
        /// style's font name, then the installed-family cache, then the family of a newly
        /// constructed Font. Any exception during these steps returns the generic sans-serif
        /// family.
        /// </summary>
        public FontFamily ResolveFont(StyleComponent style)
        {
            try
            {
                if (exceptionWhenFindingFont)
                {
                    return FontFamily.GenericSansSerif;
                }
                foreach (KeyValuePair<string, FontPack> pack in PrintEngine.LoadedFontPacks)
                {
                    if (pack.Value.UsableFontFamilyNames.Contains(style.FontName))
                    {
                        // The first pack that lists the name decides the result, even if its
                        // collection holds no family with that exact name, in which case
                        // FirstOrDefault gives null.
                        return pack.Value.pfc.Families.FirstOrDefault(o => o.Name == style.FontName);
                    }
                }
                // The empty-name check comes before the cache lookup, so a null or empty name
                // never reaches ContainsKey and goes straight to Font construction.
                if (!String.IsNullOrEmpty(style.FontName) && FONT_CACHE.ContainsKey(style.FontName))
                {
                    return FONT_CACHE[style.FontName];
                }
                else
                {
                    return (new Font(style.FontName, style.FontSize)).FontFamily;
                }
            }
            catch (Exception ex)
            {
                exceptionWhenFindingFont = false;
                return FontFamily.GenericSansSerif;
            }
        }

        /// <summary>
        /// Follows the same lookup order as the style overload but has no empty-name guard, so a
        /// null name makes the cache lookup throw and ends in the catch with the generic sans-serif
        /// family.
        /// </summary>
        public FontFamily ResolveFont(string name, float size)
        {
            try
            {
                if (exceptionWhenFindingFont)
                {
                    return FontFamily.GenericSansSerif;
                }
                foreach (KeyValuePair<string, FontPack> pack in PrintEngine.LoadedFontPacks)
                {
                    if (pack.Value.UsableFontFamilyNames.Contains(name))
                    {
                        return pack.Value.pfc.Families.FirstOrDefault(o => o.Name == name);
                    }
                }

                if (FONT_CACHE.ContainsKey(name))
                {
                    return FONT_CACHE[name];
                }
                else
                {
                    return (new Font(name, size)).FontFamily;
                }
            }
            catch (Exception ex)
            {
                exceptionWhenFindingFont = false;
                return FontFamily.GenericSansSerif;
            }
        }

        public eRenderMode RenderMode
        {
            get;
            set;
        }

        public PrintEngine.PrintPackage Package
        {
            get;
            set;
        }

        public DocumentProcessor Processor
        {
            get;
            set;
        }

        /// <summary>
        /// Builds a fresh WrapComponent that carries the caller's index along with the entity's own
        /// aux page name, lookup ID and auto-flow flag. It raises the event only when there are
        /// subscribers.
        /// </summary>
        public void ProcessWrapRequest(Shared.Entity e, int index)
        {
            if (OnWrapRequest != null)
            {
                OnWrapRequest(e, new WrapComponent { WrapIndex = index, AuxPageName = e.WrapComponent.AuxPageName, LookupEntityID = e.WrapComponent.LookupEntityID, AutoFlow = e.WrapComponent.AutoFlow }, Processor, Package);
            }
        }

        /// <summary>
        /// The entity must implement IHasTransform, because Scale reads its transform. The first
        /// transform the stack enumerates drives the rotation. The remaining transforms are summed
        /// onto the rotated point to form the translation. An empty stack yields a default
        /// Transform.
        /// </summary>
        public Transform Transform(IEntity Entity)
        {
            Stack<TransformComponent> TransformStack = Entity.ResolveTransform();
            if (TransformStack.Count > 0)
            {
                TransformComponent transform = TransformStack.First();
                IRenderable item = Entity.ResolveRotator();
                float scale = Scale(Entity as IHasTransform, TransformStack);
                // Rotate calls DoRotation on the subclass, so this call alters the drawing surface
                // as a side effect.
                Vector2f RotatedPoint = Rotate(transform, item, TransformStack, Pens.Purple);
                // Rebuilding the stack reverses the order of the remaining transforms, but
                // Translate only sums their offsets, so the result does not change.
                Vector2f translate = Translate(new Stack<TransformComponent>(
                    TransformStack.Skip(1).ToList()), RotatedPoint);
                return new Transform() { Translation = translate, Scale = scale };
            }
            return new Transform();
        }

        /// <summary>
        /// Adds the X and Y of every transform in the stack to the point, with X converted using
        /// DPIX and Y using DPIY.
        /// </summary>
        public Vector2f Translate(Stack<TransformComponent> Transforms, Vector2f Point)
        {
            float x = 0, y = 0;
            foreach (TransformComponent tC in Transforms)
            {
                x += tC.GetX(DPIX);
                y += tC.GetY(DPIY);
            }
            return new Vector2f(Point.X + x, Point.Y + y);
        }

        public Vector2f Translate(TransformComponent Transform, Vector2f Point)
        {
            float x, y;
            x = Transform.GetX(DPIX);
            y = Transform.GetY(DPIY);

            return new Vector2f(Point.X + x, Point.Y + y);
        }

        /// <summary>
        /// In Normal mode the entity's own scale is used; in any other mode the scale of the first
        /// transform in the stack is used.
        /// </summary>
        public float Scale(Garrora.Printing.Interfaces.IHasTransform sTransform, Stack<TransformComponent> TransformStack)
        {
            float scale = 1;

            if (sTransform.Transform.ScaleUseage == ScaleComponent.eScale.Normal)
            {
                scale = sTransform.Transform.Scale;
            }
            else
            {
                scale = TransformStack.First().Scale;
            }

            return scale;
        }

        /// <summary>
        /// Measures the item with this renderer, converts its size using DPIX, and asks the
        /// transform for its rotation point. It passes the transform's position plus that point to
        /// DoRotation as the pivot. The negated point is returned so the caller can draw the item
        /// relative to the pivot.
        /// </summary>
        public Vector2f Rotate(Garrora.Printing.Shared.Components.TransformComponent Transform, IRenderable item, Stack<TransformComponent> TransformStack, Pen roationPointPen)
        {
            SizeF size = item.GetSize(GetRenderer());
            size.Width = size.Width / DPIX;
            size.Height = size.Height / DPIX;
            float scale = Transform.Scale;
            PointF RotationPoint = Transform.GetRoationPoint(size, scale, DPIX, false);
            PointF translate = new PointF(Transform.GetX(DPIX) + RotationPoint.X, Transform.GetY(DPIY) + RotationPoint.Y);
            DoRotation(translate, TransformStack);
            return new Vector2f(-RotationPoint.X, -RotationPoint.Y);
        }

        /// <summary>
        /// Unions the rectangles of entities that have both a transform and a size, in transform
        /// units. For example, (1,1) with size 2x1 and (0,3) with size 1x1 give left 0, top 1,
        /// right 3 and bottom 4, which is the rectangle (0,1,3,3). Entities lacking either
        /// interface are skipped.
        /// </summary>
        public static RectangleF GetBounds(List<Shared.Entity> entity)
        {
            float left = float.MaxValue;
            float top = float.MaxValue;
            float right = float.MinValue;
            float bottom = float.MinValue;
            foreach (Shared.Entity e in entity)
            {
                IHasTransform transform = e as IHasTransform;
                if (transform != null)
                {
                    TransformContainer rTransform = Shared.Components.TransformComponent.ResolveTranform(transform);
                    IHasSize sizeEntity = e as IHasSize;
                    if (sizeEntity != null)
                    {
                        if ((rTransform.Transform.X + sizeEntity.Size.Width) > right)
                        {
                            right = (float)(rTransform.Transform.X + sizeEntity.Size.Width);
                        }

                        if ((rTransform.Transform.Y + sizeEntity.Size.Height) > bottom)
                        {
                            bottom = (float)(rTransform.Transform.Y + sizeEntity.Size.Height);
                        }

                        if ((rTransform.Transform.X) < left)
                        {
                            left = (float)(rTransform.Transform.X);
                        }

                        if ((rTransform.Transform.Y) < top)
                        {
                            top = (float)(rTransform.Transform.Y);
                        }
                    }
                }
            }
            return new RectangleF(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// Works on a copy of the row template, so tag replacement never changes the shared
        /// template; tags are filled only when Index is 0 or more.
        /// </summary>
        internal double CalculateRowTemplateHeight(TableEntity table, ComponentTemplate rowTemplate, Binding.TemplateListBinder Binder, int Index, float DefaultRowHeight, out ComponentTemplate activeRow, out RectangleF bounds, Func<string, Font, SizeD> MeasureString, Func<string, Font, SizeD, SizeD> MeasureStringWithLayout)
        {
            ComponentTemplate cT = ObjctCopy.Copy(rowTemplate);
            if (Index > -1)
            {
                PrintEngine.ReplaceTags(cT.Entities, Binder, Index, RenderMode);
            }
            // An empty row takes the default height and spans the table width; this also keeps
            // GetBounds away from an empty list.
            if (cT.Entities.Count == 0)
            {
                activeRow = cT;
                bounds = new RectangleF(0, 0, table.Size.GetWidth(DPIX), DefaultRowHeight);
                return DefaultRowHeight;
            }
            bounds = BaseRenderer.GetBounds(cT.Entities);
            // DPIX is used for both axes when converting the bounds to pixels.
            RectangleF pixelBounds = new RectangleF(TransformComponent.ToPixel(bounds.X, DPIX), TransformComponent.ToPixel(bounds.Y, DPIX), TransformComponent.ToPixel(bounds.Width, DPIX), TransformComponent.ToPixel(bounds.Height, DPIX));
            activeRow = cT;
            double maxHeight;
            // The starting height is the pixel bottom of the bounds. Without a shown header, the
            // header height is subtracted.
            if (table.ShowHeader)
            {
                maxHeight = pixelBounds.Height + pixelBounds.Y;
            }
            else
            {
                maxHeight = pixelBounds.Height + pixelBounds.Y - TransformComponent.ToPixel(table.HeaderHeight, this.DPIX);
            }
            foreach (var entity in activeRow.Entities)
            {
                IHasTransform transformEntity = entity as IHasTransform;
                if (transformEntity != null)
                {
                    // EntityWidth and EntityHeight hold the entity's pixel X and Y offsets from
                    // the top-left corner of the pixel bounds.
                    double EntityWidth = TransformComponent.ToPixel(transformEntity.Transform.X, this.DPIX) - pixelBounds.X;
                    double EntityHeight = TransformComponent.ToPixel(transformEntity.Transform.Y, this.DPIX) - pixelBounds.Y;
                    TextEntity text = entity as TextEntity;
                    if (text != null)
                    {

                        StyleComponent style = ResolveStyle(text.ClassName);
                        using (SolidBrush TextDrawBrush = new SolidBrush(style.ForeColor))
                        {
                            using (Font ff = new Font(style.FontName, style.FontSize, style.FontStyleEnum))
                            {
                                StringFormat sF = new StringFormat();
                                sF.LineAlignment = StringAlignment.Near;
                                sF.Alignment = StringAlignment.Near;
                                // The text is measured unconstrained first. That size is then used
                                // as the layout area for a second measurement that gives the
                                // height the text actually takes.
                                var PotentialSize = MeasureString(text.Text, ff);
                                RectangleD area = new RectangleD(EntityWidth, EntityHeight, PotentialSize.Width, PotentialSize.Height);
                                var TrueSize = MeasureStringWithLayout(text.Text, ff, new SizeD(area.Width, area.Height));
                                // With pixel bounds Y 10 and Height 50, the height starts at 60. A
                                // text at pixel Y 30 that measures 40 tall reaches 70, so the row
                                // grows to 70 when that exceeds the pixel bounds bottom.
                                if ((area.Y + TrueSize.Height) > TransformComponent.ToPixel(bounds.Bottom, this.DPIX))
                                {
                                    maxHeight = Math.Max(maxHeight, area.Y + TrueSize.Height);
                                }
                            }
                        }
                    }
                }
            }
            return maxHeight;
        }

        /// <summary>
        /// Disposes every cached family, including those taken from the installed set, and then
        /// clears the cache, so font resolution after this falls through to Font construction.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (KeyValuePair<string, FontFamily> ff in FONT_CACHE)
            {
                ff.Value.Dispose();
            }
            FONT_CACHE.Clear();
        }
    }
}
