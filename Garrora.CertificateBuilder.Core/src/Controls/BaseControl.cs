using Garrora.CertificateBuilder.Core.Renderers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;

namespace Garrora.CertificateBuilder.Core.Controls
{
    /// <summary>
    /// A control that holds other controls.
    /// </summary>
    public interface ICanContainControls
    {
    }

    /// <summary>
    /// Size and place of a control in the tablet and phone layouts, in pixels.
    /// </summary>
    public class TabletDimensions
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
    }

    /// <summary>
    /// Layout settings of a control for one device.
    /// </summary>
    public class BaseControlSetting
    {
        public enum eOrientation
        {
            Vertical,
            Horizontal
        }

        public eOrientation Orientation { get; set; }
        public float WidthPercent { get; set; } = 100;
    }

    /// <summary>
    /// One element of a certificate window: bound to a certificate property, placed on the
    /// desktop grid (LocationX/Y in grid units) and stacked in the tablet and phone layouts.
    /// </summary>
    [XmlInclude(typeof(GarroraWindow))]
    [XmlInclude(typeof(Section))]
    [XmlInclude(typeof(GarroraTabControl))]
    [XmlInclude(typeof(GarroraTabPage))]
    [XmlInclude(typeof(SignatureControl))]
    [XmlInclude(typeof(TableControl))]
    [XmlInclude(typeof(LabelControl))]
    [XmlInclude(typeof(TextBoxControl))]
    [XmlInclude(typeof(GarroraTickBox))]
    [XmlInclude(typeof(MultiStateButton))]
    [XmlInclude(typeof(PredefiedDropdownControl))]
    [XmlInclude(typeof(TypedDropdownControl))]
    [XmlInclude(typeof(DBLookupControl))]
    [XmlInclude(typeof(ImageViewControl))]
    [XmlInclude(typeof(GarroraRadioButton))]
    [XmlInclude(typeof(GarroraButton))]
    [JsonConverter(typeof(Serialisation.BaseControlCOnverter))]
    public abstract class BaseControl
    {
        /// <summary>
        /// The concrete class, stored in the JSON form so the control is read back as what it is.
        /// </summary>
        [XmlIgnore]
        public string ControlType
        {
            get { return GetType().AssemblyQualifiedName; }
        }

        private BaseControl _parent;

        public string ID { get; set; } = Guid.NewGuid().ToString();

        public List<BaseControl> Controls { get; set; } = new List<BaseControl>();

        [XmlIgnore]
        [JsonIgnore]
        public virtual BaseControl Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        public CertificateProperty Binding { get; set; } = new CertificateProperty();

        public float LocationX { get; set; }
        public float LocationY { get; set; }
        public virtual float Width { get; set; } = 4;
        public virtual float Height { get; set; } = 1;
        public float RenderWidth { get; set; } = 100;
        public float RenderHeight { get; set; } = 24;

        [XmlIgnore]
        [JsonIgnore]
        public float PhoneLocationY { get; set; }

        public virtual bool Visible { get; set; } = true;

        /// <summary>
        /// Editable while the certificate is locked (completed).
        /// </summary>
        public bool IsUnlockable { get; set; }

        /// <summary>
        /// Pixel position in the parent's canvas (the window builders nest a canvas per section).
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public float RenderLocationX { get { return LocationX * RenderOptions.Application_GridSize * RenderOptions.DPI; } }

        [XmlIgnore]
        [JsonIgnore]
        public float RenderLocationY { get { return LocationY * RenderOptions.Application_GridSize * RenderOptions.DPI; } }

        /// <summary>
        /// This control's descendants of type T, depth first.
        /// </summary>
        public List<T> FindAll<T>() where T : BaseControl
        {
            List<T> result = new List<T>();
            foreach (var c in Controls)
            {
                if (c is T)
                {
                    result.Add((T)c);
                }
                result.AddRange(c.FindAll<T>());
            }
            return result;
        }

        public TabletDimensions TabletDimensions { get; set; } = new TabletDimensions();
        public BaseControlSetting SettingsTablet { get; set; } = new BaseControlSetting();

        [XmlIgnore]
        [JsonIgnore]
        public virtual float CalculatedWidth { get { return RenderWidth; } }

        [XmlIgnore]
        [JsonIgnore]
        public virtual float CalculatedHeight { get { return RenderHeight; } }

        [XmlIgnore]
        [JsonIgnore]
        public virtual bool EditorDraggable { get { return false; } }

        [XmlIgnore]
        [JsonIgnore]
        public int GetChildCount
        {
            get
            {
                int count = Controls.Count;
                foreach (var c in Controls)
                {
                    count += c.GetChildCount;
                }
                return count;
            }
        }

        public void SetParent(BaseControl parent)
        {
            Parent = parent;
            foreach (var c in Controls)
            {
                c.SetParent(this);
            }
        }

        public void Add(BaseControl control)
        {
            control.Parent = this;
            Controls.Add(control);
            control.OnAdded();
        }

        /// <summary>
        /// Called once the control is in its parent.
        /// </summary>
        public virtual void OnAdded()
        {
        }

        /// <summary>
        /// Pixel position: on the desktop the parent's position plus the grid location, on a
        /// tablet or phone the parent's X and the stacked Y.
        /// </summary>
        public PointF GetLocation(RenderOptions options = null)
        {
            float cell = RenderOptions.Application_GridSize * RenderOptions.DPI;
            PointF parent = Parent != null ? Parent.GetLocation(options) : PointF.Empty;
            if (options == null || options.DeviceMode == RenderOptions.eDeviceMode.Desktop || options.DeviceMode == RenderOptions.eDeviceMode.NONE)
            {
                return new PointF(parent.X + LocationX * cell, parent.Y + LocationY * cell);
            }
            return new PointF(parent.X + TabletDimensions.X, PhoneLocationY);
        }

        public virtual SizeF GetSize(RenderOptions options)
        {
            if (options != null && (options.DeviceMode == RenderOptions.eDeviceMode.Tablet || options.DeviceMode == RenderOptions.eDeviceMode.Phone))
            {
                float w = TabletDimensions.Width > 0 ? TabletDimensions.Width : RenderWidth;
                float h = TabletDimensions.Height > 0 ? TabletDimensions.Height : RenderHeight;
                return new SizeF(w, h);
            }
            return new SizeF(RenderWidth, RenderHeight);
        }

        /// <summary>
        /// Stacks the control (or its children) down from currentY for the tablet and phone
        /// layouts; returns the lowest point reached.
        /// </summary>
        public virtual float Layout(WireframeRenderer renderer, RenderOptions options, ref float currentY, ref float currentX)
        {
            if (Controls.Count == 0)
            {
                TabletDimensions.Y = currentY;
                PhoneLocationY = currentY;
                currentY += GetSize(options).Height;
                return currentY;
            }
            float result = currentY;
            foreach (var c in Controls)
            {
                float r = c.Layout(renderer, options, ref currentY, ref currentX);
                if (r > result)
                {
                    result = r;
                }
            }
            return result;
        }

        /// <summary>
        /// Draws the visible children; controls draw themselves before calling this.
        /// </summary>
        public virtual void Draw(WireframeRenderer renderer, RenderOptions options)
        {
            foreach (var c in Controls)
            {
                if (c.Visible)
                {
                    c.Draw(renderer, options);
                }
            }
        }

        public virtual bool HitTest(float x, float y, RenderOptions options)
        {
            PointF loc = GetLocation(options);
            SizeF sz = GetSize(options);
            return new RectangleF(loc, sz).Contains(x, y);
        }

        /// <summary>
        /// Draws the control as a captioned box (the plain controls' look).
        /// </summary>
        protected void DrawBox(WireframeRenderer renderer, RenderOptions options, Color colour, string caption)
        {
            PointF loc = GetLocation(options);
            SizeF sz = GetSize(options);
            renderer.DrawRectangle(colour, loc.X, loc.Y, sz.Width, sz.Height);
            if (!string.IsNullOrEmpty(caption))
            {
                renderer.DrawString(colour, caption, loc.X + 2, loc.Y + 2);
            }
        }

        public override string ToString()
        {
            return GetType().Name + " [" + Binding?.PropertyName + "]";
        }
    }

    public class LabelControl : BaseControl
    {
        public string Text { get; set; }
        public string ForeColourRef { get; set; }
        public bool AutoSize { get; set; } = true;
        public string FontName { get; set; } = "Arial";
        public float FontSize { get; set; } = 8;
        public FontStyle FontStyle { get; set; } = FontStyle.Regular;

        public override void Draw(WireframeRenderer renderer, RenderOptions options)
        {
            PointF loc = GetLocation(options);
            renderer.DrawString(Color.Black, Text ?? "", loc.X, loc.Y);
            base.Draw(renderer, options);
        }
    }

    public class TextBoxControl : BaseControl
    {
        public bool IsEditable { get; set; } = true;
        public bool MultiLine { get; set; }
        public bool ForceUppercase { get; set; }
        public string ToolTip { get; set; }
        /// <summary>
        /// A date box that takes several dates.
        /// </summary>
        public bool DateEditAllowMulti { get; set; }

        public override void Draw(WireframeRenderer renderer, RenderOptions options)
        {
            DrawBox(renderer, options, Color.DimGray, Binding?.PropertyName);
            base.Draw(renderer, options);
        }
    }

    public class GarroraTickBox : BaseControl
    {
        public string Caption { get; set; }
        /// <summary>
        /// Tick boxes of one group act as options: ticking one clears the others.
        /// </summary>
        public string Group { get; set; }
        public bool LeftToRight { get; set; } = true;

        public override void Draw(WireframeRenderer renderer, RenderOptions options)
        {
            DrawBox(renderer, options, Color.DimGray, "[ ] " + Caption);
            base.Draw(renderer, options);
        }
    }

    /// <summary>
    /// A button that steps through a list of values of its property.
    /// </summary>
    public class MultiStateButton : BaseControl
    {
        public List<PredefiedDropdownControlValue> States { get; set; } = new List<PredefiedDropdownControlValue>();
        public string LookupDataSource { get; set; }
        public int InitialStateIndex { get; set; }
        public bool AllowRightClickMenu { get; set; } = true;
        /// <summary>
        /// A master button sets its value on every property named in GroupProperties.
        /// </summary>
        public bool IsMasterButton { get; set; }
        public List<string> GroupProperties { get; set; } = new List<string>();
        public List<TypeAdder> TypeAdderActions { get; set; } = new List<TypeAdder>();

        public override void Draw(WireframeRenderer renderer, RenderOptions options)
        {
            DrawBox(renderer, options, Color.DimGray, string.Join("/", States.ConvertAll(o => o.Display)));
            base.Draw(renderer, options);
        }
    }

    /// <summary>
    /// A drop-down of fixed values for its property.
    /// </summary>
    public class PredefiedDropdownControl : BaseControl
    {
        public List<string> Items { get; set; } = new List<string>();
        public List<PredefiedDropdownControlValue> Values { get; set; } = new List<PredefiedDropdownControlValue>();
        /// <summary>
        /// Name of the lookup list the values come from, when they are not in Values.
        /// </summary>
        public string LookupDataSource { get; set; }
        public bool AllowFreeInput { get; set; }

        public override void Draw(WireframeRenderer renderer, RenderOptions options)
        {
            DrawBox(renderer, options, Color.DimGray, (Binding?.PropertyName ?? "") + " v");
            base.Draw(renderer, options);
        }
    }

    /// <summary>
    /// One column of a table: the row property it shows and its header.
    /// </summary>
    public class TableColumn
    {
        public CertificateProperty ColumnBinding { get; set; } = new CertificateProperty();
        public string ColumnHeader { get; set; }
        public bool Visible { get; set; } = true;
        public float Width { get; set; } = 80;
        /// <summary>
        /// The cell editor: empty for the data type's own, "MSB" for a multi-state button over the
        /// lookup list LookupListValueName.
        /// </summary>
        public string EditorType { get; set; }
        public string LookupListValueName { get; set; }
    }

    /// <summary>
    /// A command of a table's menu.
    /// </summary>
    public class TableAction
    {
        public enum eActionType
        {
            Seperator,
            Library,
            CopyCurrentRow,
            AddAllVisibleTableItems,
            UseSelected,
            UseAllVisible,
            CertificateLookup,
            RunReport
        }

        public string Caption { get; set; }
        public eActionType ActionType { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Names the helper window that carries the action out.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Not offered once the certificate is complete (locked).
        /// </summary>
        public bool LockOnComplete { get; set; }

        /// <summary>
        /// What the action works on (rows, library type, property map), set when it runs.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public object SourceData { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public object CallingControl { get; set; }
    }

    /// <summary>
    /// A grid bound to a LIST property: one row per list row, one column per TableColumn.
    /// </summary>
    public class TableControl : BaseControl
    {
        public List<TableColumn> Columns { get; set; } = new List<TableColumn>();
        public List<TableAction> Actions { get; set; } = new List<TableAction>();
        public string AuxillaryEditView { get; set; }
        public List<TypeAdder> TypeAdderActions { get; set; } = new List<TypeAdder>();

        [XmlIgnore]
        [JsonIgnore]
        public List<TableColumn> VisibleColumns
        {
            get { return Columns.FindAll(o => o.Visible); }
        }

        public override void Draw(WireframeRenderer renderer, RenderOptions options)
        {
            PointF loc = GetLocation(options);
            SizeF sz = GetSize(options);
            renderer.DrawRectangle(Color.DimGray, loc.X, loc.Y, sz.Width, sz.Height);
            float x = loc.X;
            foreach (var c in VisibleColumns)
            {
                renderer.DrawString(Color.Black, c.ColumnHeader ?? c.ColumnBinding?.PropertyName ?? "", x + 2, loc.Y + 2);
                x += c.Width;
            }
            base.Draw(renderer, options);
        }
    }

    /// <summary>
    /// How a new row of a list type is offered to the user.
    /// </summary>
    public class TypeAdderDefinition
    {
        public string TypeAdderID { get; set; } = Guid.NewGuid().ToString();
        public string Name { get; set; }
        public string TypeName { get; set; }
        public string TargetProperty { get; set; }
        /// <summary>
        /// The list type (CertificateType.TypeName) whose row it adds.
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// The certificate property (a list) the new row goes to.
        /// </summary>
        public string CertificateProperty { get; set; }
        /// <summary>
        /// The certificate window (GarroraWindow name) the row is edited in.
        /// </summary>
        public string AuxView { get; set; }
        public string WindowTitle { get; set; }
    }

    /// <summary>
    /// Draws the wireframe of certificate windows onto a Graphics; colour references are looked
    /// up in the colours given, else read as HTML colours.
    /// </summary>
    public class WireframeRenderer
    {
        public Graphics Graphics { get; private set; }
        public List<ColourValues> Colours { get; set; } = new List<ColourValues>();
        public Font Font { get; set; } = new Font("Arial", 8, FontStyle.Regular);

        public WireframeRenderer(Graphics g)
        {
            Graphics = g;
        }

        public Color RequestColour(string colourRef)
        {
            ColourValues found = Colours.Find(o => o.Name == colourRef);
            if (found != null)
            {
                return found.Colour;
            }
            try
            {
                return ColorTranslator.FromHtml(colourRef);
            }
            catch (Exception)
            {
                return Color.Transparent;
            }
        }

        public void DrawRectangle(Color c, float x, float y, float w, float h)
        {
            using (Pen p = new Pen(c))
            {
                DrawRectangle(p, x, y, w, h);
            }
        }

        public void DrawRectangle(Pen p, float x, float y, float w, float h)
        {
            Graphics.DrawRectangle(p, x, y, w, h);
        }

        public void FillRectangle(Color c, float x, float y, float w, float h)
        {
            using (Brush b = new SolidBrush(c))
            {
                Graphics.FillRectangle(b, x, y, w, h);
            }
        }

        public void DrawLine(Pen p, float x1, float y1, float x2, float y2)
        {
            Graphics.DrawLine(p, x1, y1, x2, y2);
        }

        public void DrawString(Color c, string text, float x, float y, FontStyle style = FontStyle.Regular)
        {
            using (Font f = new Font(Font, style))
            using (Brush b = new SolidBrush(c))
            {
                Graphics.DrawString(text, f, b, x, y);
            }
        }

        public SizeF MeasureString(string text, Font f)
        {
            return Graphics.MeasureString(text, f);
        }

        public void SetClip(float x, float y, float w, float h)
        {
            Graphics.SetClip(new RectangleF(x, y, w, h));
        }

        public void ResetClip()
        {
            Graphics.ResetClip();
        }
    }
}
