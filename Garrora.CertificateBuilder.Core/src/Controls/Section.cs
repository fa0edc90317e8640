/*
 * Sizes, lays out and draws a container section in desktop, tablet and phone modes. On desktop,
 * the size comes from the bounding box of child controls placed on a grid (LocationX/Y times
 * Application_GridSize × DPI), plus right and bottom padding. For tablet, Layout first assigns
 * TabletDimensions, either as a percentage-wide column beside earlier siblings or as a full-width
 * row stacked at currentY. For phone, child heights are added up. Draw fills the background and
 * draws borders on desktop, then calls the base drawing. CalculateContentSize writes RenderWidth
 * and RenderHeight as a side effect, and Draw calls it before using them.
 */
using Garrora.CertificateBuilder.Core.Renderers;
using Newtonsoft.Json;
using System;
using System.CodeDom.Compiler;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Xml.Serialization;

namespace Garrora.CertificateBuilder.Core.Controls
{
    public class Section : BaseControl, ICanContainControls
    {

        public enum eVerticalAlignment
        {
            Top = 0,
            Middle = 1,
            Bottom = 2
        }

        /// <summary>
        /// This static counter is shared by every section and bumped on each Draw. It is printed as
        /// the phone-mode debug label, so the numbers follow draw order rather than a fixed
        /// identity.
        /// </summary>
        public static int SectionId { get; set; }

        /// <summary>
        /// These are four-entry arrays in left, top, right, bottom order, matching how the
        /// accessors below index them; all start at zero.
        /// </summary>
        private float[] _borderWidths = new float[] { 0, 0, 0, 0 };
        private float[] _deviceBorderWidths = new float[] { 0, 0, 0, 0 };
        private float[] _padding = new float[] { 0, 0, 0, 0 };

        public bool IncludeInDeviceNavigation { get; set; }
        public eVerticalAlignment VerticalAlignment { get; set; } = eVerticalAlignment.Middle;
        public string Title { get; set; }
        public string BackgroundColourRef { get; set; }
        public string BorderColourRef { get; set; }
        [Obsolete]
        public int BorderWidth { get; set; }

        /// <summary>
        /// The setter stores the array as given. The side accessors then need at least four
        /// entries, and DrawBorder ignores an array whose length is not exactly 4.
        /// </summary>
        public float[] BorderWidths
        {
            get
            {
                return _borderWidths;
            }

            set
            {
                _borderWidths = value;
            }
        }

        public float[] DeviceBorderWidths
        {
            get
            {
                return _deviceBorderWidths;
            }

            set
            {
                _deviceBorderWidths = value;
            }
        }

        public float[] Padding
        {
            get
            {
                return _padding;
            }

            set
            {
                _padding = value;
            }
        }
        public bool FitParentWidth { get; set; }

        public bool FixedHeightWidth { get; set; }

        /// <summary>
        /// These accessors are excluded from JSON and XML because they only read and write
        /// BorderWidths, which is serialized itself.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public float BorderWidthLeft { get { return BorderWidths[0]; } set { BorderWidths[0] = value; } }
        [JsonIgnore]
        [XmlIgnore]
        public float BorderWidthTop { get { return BorderWidths[1]; } set { BorderWidths[1] = value; } }
        [JsonIgnore]
        [XmlIgnore]
        public float BorderWidthRight { get { return BorderWidths[2]; } set { BorderWidths[2] = value; } }
        [JsonIgnore]
        [XmlIgnore]
        public float BorderWidthBottom { get { return BorderWidths[3]; } set { BorderWidths[3] = value; } }

        /// <summary>
        /// These use the same left, top, right, bottom mapping onto DeviceBorderWidths.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public float DeviceBorderWidthLeft { get { return DeviceBorderWidths[0]; } set { DeviceBorderWidths[0] = value; } }
        [JsonIgnore]
        [XmlIgnore]
        public float DeviceBorderWidthTop { get { return DeviceBorderWidths[1]; } set { DeviceBorderWidths[1] = value; } }
        [JsonIgnore]
        [XmlIgnore]
        public float DeviceBorderWidthRight { get { return DeviceBorderWidths[2]; } set { DeviceBorderWidths[2] = value; } }
        [JsonIgnore]
        [XmlIgnore]
        public float DeviceBorderWidthBottom { get { return DeviceBorderWidths[3]; } set { DeviceBorderWidths[3] = value; } }

        /// <summary>
        /// Only the right padding counts, converted from grid units to pixels: RenderWidth 200,
        /// Padding[2] 1, grid size 10 and DPI 1 give 210.
        /// </summary>
        public override float CalculatedWidth
        {
            get
            {
                return RenderWidth + (Padding[2] * (RenderOptions.Application_GridSize * RenderOptions.DPI));
            }
        }

        /// <summary>
        /// Likewise, only the bottom padding (Padding[3]) is added to RenderHeight.
        /// </summary>
        public override float CalculatedHeight
        {
            get
            {
                return RenderHeight + (Padding[3] * (RenderOptions.Application_GridSize * RenderOptions.DPI));
            }
        }


        public override void Draw(WireframeRenderer renderer, RenderOptions options)
        {
            SectionId++;
            Color c = Color.Red;

            bool drwaDebug = options.DrawDebug;
            SizeF sz = SizeF.Empty;

            PointF loc = GetLocation(options);

            if (Controls.Count == 0)
            {
                // An empty section gets a fixed 4 by 2 size and a red outline, so it still shows
                // as a box.
                Width = 4;
                Height = 2;

                renderer.DrawRectangle(c, loc.X, loc.Y, RenderWidth, RenderHeight);
            }
            else
            {
                float cy = loc.Y;

                if (options.DeviceMode == RenderOptions.eDeviceMode.Phone)
                {
                    cy = PhoneLocationY;
                    // Phone drawing uses the content height, while the background width comes from
                    // the TabletDimensions that Layout assigned.
                    sz = CalculateContentSize(options);

                    if (!string.IsNullOrEmpty(BackgroundColourRef))
                    {
                        Color bg = renderer.RequestColour(BackgroundColourRef);
                        renderer.FillRectangle(bg, loc.X, loc.Y, TabletDimensions.Width, sz.Height);
                    }
                }
                else if (options.DeviceMode == RenderOptions.eDeviceMode.Tablet)
                {
                    // In tablet mode, position and size come entirely from TabletDimensions, which
                    // Layout sets.
                    if (!string.IsNullOrEmpty(BackgroundColourRef))
                    {
                        Color bg = renderer.RequestColour(BackgroundColourRef);
                        renderer.FillRectangle(bg, loc.X, cy, TabletDimensions.Width, TabletDimensions.Height);
                    }
                }
                else
                {
                    // Passing null takes the desktop path, which also refreshes RenderWidth and
                    // RenderHeight from the children.
                    sz = CalculateContentSize(null);

                    // Fitting the parent replaces the content width with the parent's
                    // CalculatedWidth.
                    if (FitParentWidth)
                        sz.Width = Parent.CalculatedWidth;

                    // A fixed size uses the stored RenderWidth and RenderHeight, which carry no
                    // padding, in place of the measured size. FitParentWidth still decides the
                    // width when it is set.
                    if (FixedHeightWidth)
                    {
                        if (!FitParentWidth)
                            sz.Width = RenderWidth;

                        sz.Height = RenderHeight;
                    }

                    // Sizes are clamped to 10 so a zero or negative result still gets a visible
                    // area.
                    if (sz.Width <= 0)
                    {
                        sz.Width = 10;
                    }
                    if (sz.Height <= 0)
                    {
                        sz.Height = 10;
                    }

                    if (!string.IsNullOrEmpty(BackgroundColourRef))
                    {
                        Color bg = renderer.RequestColour(BackgroundColourRef);
                        renderer.FillRectangle(bg, loc.X, loc.Y, sz.Width, sz.Height);
                    }

                    if (!string.IsNullOrEmpty(BorderColourRef))
                    {
                        // The pen is created and disposed on each draw; DrawBorder changes its
                        // width for each side.
                        using (Pen border = new Pen(renderer.RequestColour(BorderColourRef)))
                        {
                            DrawBorder(BorderWidths, border, renderer, loc, sz);
                        }
                    }
                }
            }

            // Base drawing runs after the background and border, so whatever it paints lands on
            // top of them.
            base.Draw(renderer, options);

            // Debug outlines match the area each mode used: the content size on desktop,
            // TabletDimensions on tablet, and on phone the GetSize width with the content height.
            // Phone mode also draws the SectionId label 25 units to the left.
            if (drwaDebug)
            {
                if (options.DeviceMode == RenderOptions.eDeviceMode.Desktop)
                {
                    renderer.DrawRectangle(c, loc.X, loc.Y, sz.Width, sz.Height);
                }
                else if (options.DeviceMode == RenderOptions.eDeviceMode.Tablet)
                {
                    renderer.DrawRectangle(c, loc.X, loc.Y, TabletDimensions.Width, TabletDimensions.Height);
                }
                else if (options.DeviceMode == RenderOptions.eDeviceMode.Phone)
                {
                    renderer.DrawRectangle(c, loc.X, PhoneLocationY, GetSize(options).Width, sz.Height);
                    renderer.DrawString(Color.Red, SectionId.ToString(), loc.X - 25, PhoneLocationY, FontStyle.Regular);
                }

            }
        }

        /// <summary>
        /// Draws each side as one line along the section's edge, with the pen width set to that
        /// side's value. Sides with a width of zero or less are skipped. A null array, or one whose
        /// length is not 4, draws nothing.
        /// </summary>
        private void DrawBorder(float[] borderWidths, Pen p, WireframeRenderer renderer, PointF location, SizeF size)
        {
            float borderWidthLeft, borderWidthTop, borderWidthRight;
            float borderWidthBottom = 0;

            if ((borderWidths != null) && (borderWidths.Length == 4))
            {
                borderWidthLeft = borderWidths[0];
                borderWidthTop = borderWidths[1];
                borderWidthRight = borderWidths[2];
                borderWidthBottom = borderWidths[3];

                if (borderWidthLeft > 0)
                {
                    p.Width = borderWidthLeft;
                    renderer.DrawLine(p, location.X, location.Y, location.X, location.Y + size.Height);
                }

                if (borderWidthTop > 0)
                {
                    p.Width = borderWidthTop;
                    renderer.DrawLine(p, location.X, location.Y, location.X + size.Width, location.Y);
                }

                if (borderWidthRight > 0)
                {
                    p.Width = borderWidthRight;
                    renderer.DrawLine(p, location.X + size.Width, location.Y, location.X + size.Width, location.Y + size.Height);
                }

                if (borderWidthBottom > 0)
                {
                    p.Width = borderWidthBottom;
                    renderer.DrawLine(p, location.X, location.Y + size.Height, location.X + size.Width, location.Y + size.Height);
                }
            }

        }

        /// <summary>
        /// Returns the section's size for the given mode. With desktop or null options, it measures
        /// the bounding box of the children and, unless FixedHeightWidth is set, stores it in
        /// RenderWidth and RenderHeight. Tablet and phone modes measure only the height.
        /// </summary>
        public SizeF CalculateContentSize(RenderOptions options = null)
        {
            float maxX = 0;
            float maxY = 0;

            if ((options == null) || (options.DeviceMode == RenderOptions.eDeviceMode.Desktop))
            {
                if (!FixedHeightWidth)
                {
                    foreach (BaseControl control in Controls)
                    {
                        // Child grid positions are converted to pixels: LocationX 3 with grid size
                        // 10 and DPI 1 becomes 30, so a child 50 wide reaches 80.
                        PointF invertedLoc = new PointF(control.LocationX * (RenderOptions.Application_GridSize * RenderOptions.DPI),
                                                        control.LocationY * (RenderOptions.Application_GridSize * RenderOptions.DPI));


                        if (invertedLoc.X + control.RenderWidth > maxX)
                            maxX = invertedLoc.X + control.RenderWidth;

                        if (invertedLoc.Y + control.RenderHeight > maxY)
                            maxY = invertedLoc.Y + control.RenderHeight;
                    }

                    // Convert.ToInt32 rounds to the nearest whole number with ties to even, so
                    // 80.5 becomes 80.
                    RenderWidth = Convert.ToInt32(maxX);
                    RenderHeight = Convert.ToInt32(maxY);

                    // With no children both values would be 0, so clamping gives a minimum of 10
                    // by 10.
                    if (RenderWidth <= 0)
                    {
                        RenderWidth = 10;
                    }

                    if (RenderHeight <= 0)
                    {
                        RenderHeight = 10;
                    }
                }
            }
            else
            {
                float largestHeight = 0;
                foreach (BaseControl control in Controls)
                {
                    // This checks this section's own orientation. For horizontal tablet layout,
                    // children sit side by side and the height is that of the tallest child; in
                    // every other case the heights add up.
                    if ((SettingsTablet.Orientation == BaseControlSetting.eOrientation.Horizontal) && (options.DeviceMode == RenderOptions.eDeviceMode.Tablet))
                    {
                        SizeF sz = control.GetSize(options);

                        if (sz.Height > largestHeight)
                        {
                            largestHeight = sz.Height;
                            maxY = largestHeight;
                        }
                    }
                    else
                    {
                        float y = control.RenderHeight;

                        //if this is a section then we need to calculate the height by content
                        if (control is Section)
                        {
                            // Nested sections are measured recursively by their content rather
                            // than by their stored RenderHeight.
                            y = ((Section)control).CalculateContentSize(options).Height;
                        }

                        maxY += y;
                    }
                }
            }


            // The width depends on the mode. Desktop uses RenderWidth (refreshed above unless
            // fixed), tablet uses the width from Layout, and phone uses the stored RenderWidth.
            // Each adds right padding, and every height adds bottom padding.
            if ((options == null) || (options.DeviceMode == RenderOptions.eDeviceMode.Desktop))
            {
                return new SizeF(RenderWidth + (Padding[2] * (RenderOptions.Application_GridSize * RenderOptions.DPI)),
                                      RenderHeight + (Padding[3] * (RenderOptions.Application_GridSize * RenderOptions.DPI)));
            }
            else
            {
                if (options.DeviceMode == RenderOptions.eDeviceMode.Tablet)
                {
                    return new SizeF(TabletDimensions.Width + (Padding[2] * (RenderOptions.Application_GridSize * RenderOptions.DPI)),
                                     maxY + (Padding[3] * (RenderOptions.Application_GridSize * RenderOptions.DPI)));

                }

                else
                {
                    return new SizeF(RenderWidth + (Padding[2] * (RenderOptions.Application_GridSize * RenderOptions.DPI)),
                                      maxY + (Padding[3] * (RenderOptions.Application_GridSize * RenderOptions.DPI)));

                }
            }

        }
        /// <summary>
        /// Produces text such as Section - Header  -[Horizontal]  W:50%. The width percent always
        /// appears, and the orientation tag appears only for horizontal layout.
        /// </summary>
        public override string ToString()
        {

            string dir = SettingsTablet.Orientation == BaseControlSetting.eOrientation.Horizontal ? " -[Horizontal]" : "";
            string p = "";
            p = string.Format(" W:{0}%", SettingsTablet.WidthPercent);

            if (!string.IsNullOrWhiteSpace(Title))
            {
                return string.Format("Section - {0} {1} {2}", Title, dir, p);
            }
            else
            {
                return string.Format("Section {0} {1}", dir, p);
            }
        }

        /// <summary>
        /// Assigns TabletDimensions, lays out the children and returns the largest Y they reported.
        /// The section must be in Parent.Controls, and in a horizontal parent its earlier siblings
        /// need their widths set already, since X is their sum.
        /// </summary>
        public override float Layout(WireframeRenderer renderer, RenderOptions options, ref float currentY, ref float currentX)
        {
            float result = currentY;
            SizeF size = Parent.GetSize(options);

            if (Parent.SettingsTablet.Orientation == BaseControlSetting.eOrientation.Horizontal)
            {
                // Dividing by 100f keeps the fraction: a parent 1000 wide and WidthPercent 25 give
                // 250. With earlier siblings 250 and 500 wide, X becomes 750.
                TabletDimensions.Width = Parent.TabletDimensions.Width * (SettingsTablet.WidthPercent / 100f);
                var prevSiblings = Parent.Controls.GetRange(0, Parent.Controls.IndexOf(this));
                var widthSum = prevSiblings.Sum(o => o.TabletDimensions.Width);
                TabletDimensions.X = widthSum;
                // Columns share the parent's top and leave currentY unchanged, so the children
                // also start from that top.
                TabletDimensions.Y = Parent.TabletDimensions.Y;
                TabletDimensions.Height = CalculateContentSize(options).Height;
                result = TabletDimensions.Y;
            }
            else
            {
                TabletDimensions.X = 0;
                // Rows stack: this section starts at currentY and pushes it down by its content
                // height. The children start from the original currentY kept in result.
                TabletDimensions.Y = currentY;
                TabletDimensions.Height = CalculateContentSize(options).Height;
                TabletDimensions.Width = size.Width;
                currentY += TabletDimensions.Height;
            }

            foreach (BaseControl childControl in Controls)
            {
                // Each child receives result by reference and may move it; the larger of that and
                // the child's return value is kept.
                float childResult = childControl.Layout(renderer, options, ref result, ref currentX);

                if (childResult > result)
                {
                    result = childResult;
                }
            }
            return result;
        }
    }
}
