/*
 * Models a design-surface window whose size and outline depend on the render device mode (desktop,
 * phone or tablet). Draw resets the window to the top, lets the base control draw, then records
 * the device width and height and draws a dashed outline; phone mode also lays out children and
 * clips to the device area, and desktop mode can add an editing grid. Width and Height report
 * those recorded device sizes, so their values come from the most recent Draw. The
 * BuildControlsForTable overloads generate one Section of labels, text boxes and tick boxes from
 * table columns or selected properties and append it to the window. SnapToGridXY is a static
 * helper that rounds pixel coordinates onto a quarter-cell grid.
 */
using Garrora.CertificateBuilder.Core.Controls;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Serialisation;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Garrora.CertificateBuilder.Core.Renderers;

namespace Garrora.CertificateBuilder.Core.Controls
{
    public class GarroraWindow : BaseControl, ICanContainControls
    {
        /// <summary>
        /// FindTables links Auxillary windows to tables by matching each table's AuxillaryEditView
        /// to this window's ID.
        /// </summary>
        public enum eWindowType
        {
            Certificate,
            Auxillary
        }

        /// <summary>
        /// Written only by Draw and returned by the Width and Height overrides; both stay 0 until
        /// the first Draw.
        /// </summary>
        private float _DeviceWidth;
        private float _DeviceHeight;

        public string Title { get; set; }
        public eWindowType WindowType { get; set; }
        [JsonIgnore]
        [XmlIgnore]
        public int Scrolloffset { get; set; }

        /// <summary>
        /// Builds a new list on each read, so items added to or removed from the returned list are
        /// not kept.
        /// </summary>
        public List<CertificateProperty> WindowProperties
        {
            get
            {
                List<CertificateProperty> retProps = new List<CertificateProperty>();
                Certificate.GetProperty(this, retProps, false);
                return retProps;
            }
        }

        /// <summary>
        /// Return the size of the control. It is used to calculate things like
        /// row heights, scroll offsets etc. This is, of course, not where we measure the text.
        /// It is solely to ensure we can scroll the document to the correct height to be
        /// able to see the bottom lines.
        /// </summary>
        /// <param name="options"></param>
        /// <returns></returns>
        public override System.Drawing.SizeF GetSize(RenderOptions options)
        {
            // Depends only on the device mode, not on the window's contents.
            return GetWindowSize(options.DeviceMode);
        }

        public override float Height
        {
            get { return _DeviceHeight; }
        }

        public override float Width
        {
            get { return _DeviceWidth; }
        }

        [XmlIgnore]
        [JsonIgnore]
        public override bool EditorDraggable
        {
            get { return true; }
        }

        /// <summary>
        /// Desktop size, used by GetWindowSize and copied into the device dimensions when Draw runs
        /// in desktop mode.
        /// </summary>
        public int DESKTOP_WIDTH
        {
            get;
            set;
        } = 992;
        public int DESKTOP_HEIGHT
        {
            get;
            set;
        } = 658;

        public GarroraWindow()
            : base()
        {
            this.Width = 1024;
            this.Height = 720;
        }

        /// <summary>
        /// With the default cell size one cell is 0.25 * 96 = 24 px, and GridDensity 4 snaps to
        /// quarter cells of 6 px. For example, x = 100 gives 100 / 24 = 4.1667, times 4 = 16.67,
        /// which rounds to 17; 17 / 4 = 4.25 cells, and 4.25 * 24 = 102. Ties round to even: x = 9
        /// gives 1.5, which rounds to 2, so the result is 12, while x = 3 gives 0.5, which rounds
        /// to 0, so the result is 0.
        /// </summary>
        public static int[] SnapToGridXY(int absX, int absY, float _cellSize = 0.25f)
        {
            double column, row;

            float GridDensity = 4;  // assumes quarters

            // quantize towards closest cell position
            column = (double)absX / (_cellSize * 96);
            row = (double)absY / (_cellSize * 96);

            // Apply grid density to the cell co-ord
            column = Math.Round(column * GridDensity, MidpointRounding.ToEven) / GridDensity;
            row = Math.Round(row * GridDensity, MidpointRounding.ToEven) / GridDensity;

            // get the nearest point on the grid
            absX = (int)Math.Round(column * (_cellSize * 96));
            absY = (int)Math.Round(row * (_cellSize * 96));

            return new int[] { absX, absY }; 

        }

        public Size GetWindowSize(RenderOptions.eDeviceMode deviceMode)
        {
            // Tablet mode rounds to 587 x 970 because Size holds integers, while Draw uses the
            // unrounded 586.56 x 969.6. Any mode not listed falls back to 1024 x 720.
            switch (deviceMode)
            {
                case RenderOptions.eDeviceMode.Desktop:
                    return new Size(DESKTOP_WIDTH, DESKTOP_HEIGHT);
                case RenderOptions.eDeviceMode.Phone:
                    return new Size(360, 640);
                case RenderOptions.eDeviceMode.Tablet:
                    return new Size((int)Math.Round(586.56), (int)Math.Round(969.6));
                default:
                    return new Size(1024, 720);
            }
        }

        /// <summary>
        /// Resets height to 0, then adds the RenderHeight of each direct child, ignoring positions,
        /// nested controls and the mode argument. A window with no children yields 0.
        /// </summary>
        public void GetMaxHeight(RenderOptions.eDeviceMode mode, ref float height)
        {
            height = 0;

            foreach (BaseControl bc in this.Controls)
            {
                height = height + bc.RenderHeight;
            }
        }

        /// <summary>
        /// Recursive: keeps the largest bottom edge (LocationY + RenderHeight) found across bc and
        /// all its descendants. The incoming height is only raised, never lowered.
        /// </summary>
        private void GetHeight(BaseControl bc, RenderOptions.eDeviceMode mode, ref float height)
        {
            float val = bc.LocationY + bc.RenderHeight;

            if (val > height)
                height = val;

            foreach (BaseControl cont in bc.Controls)
            {
                GetHeight(cont, mode, ref height);
            }
        }


        public override void Draw(WireframeRenderer renderer, Core.Renderers.RenderOptions options)
        {
            // LocationY is forced to 0 before GetLocation, so the offset always places the window
            // at the top.
            LocationY = 0;

            PointF offset = GetLocation();

            base.Draw(renderer, options);

            // The drawing all starts here.
            using (Pen blockPen = new Pen(Color.FromArgb(230, 16, 16, 16)))
            {
                // Set our pen up.
                blockPen.DashStyle = DashStyle.Dash;

                // Which device mode are we in?
                if (options.DeviceMode == RenderOptions.eDeviceMode.Phone)
                {
                    // Phone mode lays out the children first, then fixes the render and device
                    // size at 360 x 640.
                    LocationY = 0;

                    // pre-measure the controls on the page
                    float height = LocationY;
                    float width = LocationX;
                    base.Layout(renderer, options, ref height, ref width);

                    this.RenderWidth = 360;
                    this.RenderHeight = 640;

                    _DeviceWidth = 360;
                    _DeviceHeight = 640;

                    // Only phone mode clips, so children outside the 360 x 640 area are cut off.
                    // The tablet and desktop branches draw no clip.
                    renderer.SetClip(offset.X, offset.Y, _DeviceWidth, _DeviceHeight);

                    renderer.DrawRectangle(blockPen, offset.X, offset.Y, _DeviceWidth, _DeviceHeight);
                }
                else if (options.DeviceMode == RenderOptions.eDeviceMode.Tablet)
                {
                    LocationY = 0;

                    // pre-measure the controls on the page
                    float height = LocationY;
                    float width = LocationX;
                    base.Layout(renderer, options, ref height, ref width);

                    _DeviceWidth = 586.56f;
                    _DeviceHeight = 969.6f;

                    // The tablet outline uses LocationY, which is 0 here, rather than offset.Y.
                    renderer.DrawRectangle(blockPen, offset.X, LocationY, _DeviceWidth, _DeviceHeight);
                }
                else
                {
                    // Desktop / FULL MODE
                    offset = new PointF(LocationX, LocationY);

                    // Desktop mode ignores GetLocation and takes the offset from LocationX and
                    // LocationY directly. The outline below reads Width and Height, which now
                    // return these desktop values.
                    _DeviceWidth = DESKTOP_WIDTH;
                    _DeviceHeight = DESKTOP_HEIGHT;

                    renderer.DrawRectangle(blockPen, offset.X, offset.Y, Width, Height);

                    // Grid for editing
                    if (options.DrawGrid)
                    {
                        // Lines are spaced GridSize * 96 px apart, so a GridSize of 0.25 draws a
                        // line every 24 px. GridSize must be positive, or the loop variable never
                        // moves forward.
                        float gridStartX = offset.X;
                        float gridStartY = offset.Y;
                        using (Pen p = new Pen(Color.FromArgb(16, 0, 0, 0)))
                        {
                            p.DashStyle = DashStyle.Solid;

                            for (float i = gridStartY; i < (offset.Y + Height); i = i + (options.GridSize * 96))
                            {
                                renderer.DrawLine(p, gridStartX, i, (gridStartX + Width), i);
                            }

                            // many columns
                            for (float i = gridStartX; i < (offset.X + Width); i = i + (options.GridSize * 96))
                            {
                                renderer.DrawLine(p, i, offset.Y, i, (offset.Y + Height));
                            }
                        }
                    }
                }
            }
        }

        public override string ToString()
        {
            return "Window [" + this.Title + "]";
        }


        /// <summary>
        /// Attempts to find object directly on a window
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public BaseControl Find(int x, int y)
        {
            return null;
        }

        public List<TableControl> FindTables(Certificate cert)
        {
            // Searches every table in the certificate, not only controls on this window, and keeps
            // those whose AuxillaryEditView equals this window's ID.
            return cert.FindAll<TableControl>().FindAll(delegate (TableControl o)
            {
                return o.AuxillaryEditView == this.ID;
            });
        }

        /// <summary>
        /// Each bound visible column adds an optional label and then its editor, each 2 units below
        /// the previous one. For example, two STRING columns with labels give a label at 0, a text
        /// box at 2, a label at 4 and a text box at 6. Every call appends a new Section, so calling
        /// twice duplicates the controls.
        /// </summary>
        public void BuildControlsForTable(TableControl control, bool createLabels)
        {
            float offsetY = 0;
            float lineSpacing = 2F;
            Section sectionStructure = new Section();
            foreach (TableColumn c in control.VisibleColumns)
            {
                if (c.ColumnBinding != null)
                {
                    // Lable
                    if (createLabels)
                    {
                        LabelControl lWidget = new LabelControl()
                        {
                            Text = c.ColumnHeader,
                            LocationY = offsetY
                        };
                        offsetY += lineSpacing;
                        sectionStructure.Add(lWidget);
                    }

                    // Columns of any other data type get no editor, but a label is still added
                    // when createLabels is true.
                    if (c.ColumnBinding.DataType == "STRING" || c.ColumnBinding.DataType == "INTEGER" || c.ColumnBinding.DataType == "DECIMAL")
                    {

                        // TextBox
                        TextBoxControl textWidget = new TextBoxControl();
                        textWidget.Binding.DataType = c.ColumnBinding.DataType;
                        textWidget.Binding.PropertyName = c.ColumnBinding.PropertyName;
                        textWidget.LocationY = offsetY;
                        offsetY += lineSpacing;
                        sectionStructure.Add(textWidget);
                    }
                    else if (c.ColumnBinding.DataType == "BOOLEAN")
                    {
                        GarroraTickBox tickWidget = new GarroraTickBox();
                        // The tick box binding is given the type "STRING", not the column's
                        // "BOOLEAN".
                        tickWidget.Binding.DataType = "STRING";
                        tickWidget.Binding.PropertyName = c.ColumnBinding.PropertyName;
                        tickWidget.LocationY = offsetY;
                        offsetY += lineSpacing;
                        sectionStructure.Add(tickWidget);
                    }
                }
            }
            // Appended after any controls the window already holds.
            this.Add(sectionStructure);
        }

        /// <summary>
        /// Rows advance by 1 unit here. Boolean properties get a single tick box carrying the
        /// description as its caption and no separate label. For example, selected [int, bool] with
        /// labels give a label at 0, a text box at 1 and a tick box at 2. Unselected items are
        /// skipped without using a row.
        /// </summary>
        public void BuildControlsForTable(List<TypeSelectorWrapper> items, bool createLabels)
        {
            int offsetY = 0;
            Section sectionStructure = new Section();
            foreach (TypeSelectorWrapper c in items)
            {
                if (c.Selected)
                {
                    if (c.Type == typeof(Boolean))
                    {
                        GarroraTickBox tickWidget = new GarroraTickBox();
                        tickWidget.Binding.DataType = GarroraProperty.TypeToStringType(c.Type);
                        tickWidget.Binding.PropertyName = c.PropertyName;
                        tickWidget.LocationY = offsetY;
                        tickWidget.Caption = c.Descirption;
                        sectionStructure.Add(tickWidget);
                    }
                    else
                    {
                        // Lable
                        if (createLabels)
                        {
                            LabelControl lWidget = new LabelControl()
                            {
                                Text = c.Descirption,
                                LocationY = offsetY
                            };
                            offsetY++;
                            sectionStructure.Add(lWidget);
                        }

                        // TextBox
                        TextBoxControl textWidget = new TextBoxControl();
                        textWidget.Binding.DataType = GarroraProperty.TypeToStringType(c.Type);
                        textWidget.Binding.PropertyName = c.PropertyName;
                        textWidget.LocationY = offsetY;
                        sectionStructure.Add(textWidget);
                    }
                    // Adds one more row per selected item, so a label and its text box take two
                    // rows.
                    offsetY++;
                }
            }
            this.Add(sectionStructure);
        }
    }

    /// <summary>
    /// One candidate property for BuildControlsForTable: only Selected items produce controls, Type
    /// chooses between tick box and text box and sets the binding data type, and Descirption
    /// becomes the label text or caption.
    /// </summary>
    public class TypeSelectorWrapper
    {
        public bool Selected { get; set; }
        public string PropertyName { get; set; }
        public string Descirption { get; set; }
        public Type Type { get; set; }
    }
}
