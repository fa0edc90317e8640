/*
 * Defines three drawing nodes: a distribution board, its circuits and free text notes. A board's
 * size comes from a fixed three-row header plus one row per visible circuit. A circuit takes its
 * width from its board and one row of height, so sizes assigned to either are discarded. In the
 * simplified view the board becomes a box of text lines and circuits are neither drawn nor hit,
 * while notes are always drawn and hit at their simplified position. Row heights are in inches and
 * become pixels through the Graphics' vertical DPI.
 */
using ElectricalDesigner.Controls;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace ElectricalDesigner.Core
{
    /// <summary>
    /// A distribution board: a header of three lines (designation, location, fed from) and one
    /// 0.15 inch row per visible circuit below it.
    /// </summary>
    public class DistributionBoard : BaseNode
    {
        /// <summary>
        /// In inches. The header and every circuit row use it, and drawing code multiplies it by
        /// g.DpiY to get pixels.
        /// </summary>
        public const float ROW_HEIGHT = 0.15f;

        public string Designation { get; set; }
        public string Location { get; set; }
        public string NoOfPhases { get; set; } = "1";
        public string FedFrom { get; set; }
        public string Rating { get; set; }
        public string NominalVoltage { get; set; }
        public string Zs { get; set; }
        public string Lpf { get; set; }
        public string OtherTypeOfwiring { get; set; }
        public string AdditionalSimplifiedViewText { get; set; }
        public string UserNotes { get; set; }

        /// <summary>
        /// Default board width in inches. A circuit with no parent falls back to the same 1.2.
        /// </summary>
        public override float Width { get; set; } = 1.2f;

        [XmlIgnore]
        [JsonIgnore]
        public float HeaderHeight { get { return 3 * ROW_HEIGHT; } }

        [XmlIgnore]
        [JsonIgnore]
        public override float Height
        {
            // Hidden circuits take no row, and an empty board still keeps one: three visible
            // circuits give 0.45 + 0.45 = 0.9, none gives 0.45 + 0.15 = 0.6. The setter discards
            // assignments because the value is always derived.
            get { return HeaderHeight + ROW_HEIGHT * Math.Max(1, Children.FindAll(o => o.Visible).Count); }
            set { }
        }

        [XmlIgnore]
        [JsonIgnore]
        public override float FeedOffsetY { get { return HeaderHeight / 2f; } }

        [XmlIgnore]
        [JsonIgnore]
        public override float Width_Simplified { get { return 1.5f; } }

        [XmlIgnore]
        [JsonIgnore]
        public override float Height_Simplified
        {
            // One 0.15 row per non-empty line plus a 0.05 margin; name, feed and a Zs/Lpf line
            // give 3 × 0.15 + 0.05 = 0.5.
            get { return ROW_HEIGHT * SimplifiedLines().Length + 0.05f; }
        }

        [XmlIgnore]
        [JsonIgnore]
        public override string DisplayText { get { return Designation; } }

        public override bool CanAcceptChild(Type type)
        {
            // Only circuits may be added directly to a board.
            return type == typeof(Circuit);
        }

        private string[] SimplifiedLines()
        {
            // The Zs/Lpf line appears when either value is set, so Zs "0.35" with Lpf empty gives
            // "0.35Ω , kA". Null fields format as empty text.
            string text = string.Format("{0} ({1} Phase)\n{2}\n{3}\n{4}\n{5}", Designation, NoOfPhases, FedFrom,
                (string.IsNullOrEmpty(Zs) && string.IsNullOrEmpty(Lpf)) ? "" : string.Format("{0}Ω ,{1} kA", Zs, Lpf),
                AdditionalSimplifiedViewText, UserNotes);
            // Splitting on both \r and \n with empty entries removed drops blank fields and turns
            // multi-line notes into separate rows. The same count drives Height_Simplified, so box
            // and text stay in step.
            return text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public override void Draw(Graphics g, Canvas.eDisplayMode mode)
        {
            RectangleF r = ToPixels(g, GetExtents(mode));
            // Simplified view: a plain box with one text band per line, returning before the
            // coloured header is drawn.
            if (mode == Canvas.eDisplayMode.Simplified)
            {
                g.FillRectangle(Selected ? Brushes.LightYellow : Brushes.White, r);
                g.DrawRectangle(Pens.Black, r.X, r.Y, r.Width, r.Height);
                float y = r.Y;
                foreach (string line in SimplifiedLines())
                {
                    DrawText(g, line, new RectangleF(r.X + 2, y, r.Width - 4, ROW_HEIGHT * g.DpiY), 6, StringAlignment.Near);
                    y += ROW_HEIGHT * g.DpiY;
                }
                return;
            }

            // Full view: the header band covers the first three rows and the white body below
            // holds the circuit rows, which Circuit.Draw paints, not this method.
            RectangleF header = new RectangleF(r.X, r.Y, r.Width, HeaderHeight * g.DpiY);
            using (Brush b = new SolidBrush(Color.FromArgb(198, 28, 75)))
            {
                g.FillRectangle(b, header);
            }
            g.FillRectangle(Brushes.White, r.X, header.Bottom, r.Width, r.Height - header.Height);
            // Selection shows here as a yellow border, not the light yellow fill used in the
            // simplified view.
            g.DrawRectangle(Selected ? Pens.Yellow : Pens.Black, r.X, r.Y, r.Width, r.Height);
            string[] lines = { string.Format("{0} ({1} Phase)", Designation, NoOfPhases), Location, FedFrom };
            using (Font f = new Font(Canvas.RENDER_FONT, 6, FontStyle.Regular))
            {
                for (int i = 0; i < lines.Length; i++)
                {
                    // A null Location or FedFrom prints as empty text; the first line always has
                    // text from the format.
                    g.DrawString(lines[i] ?? "", f, Brushes.White, r.X + 2, r.Y + i * ROW_HEIGHT * g.DpiY);
                }
            }
        }
    }

    public class Circuit : BaseNode
    {
        public string Number { get; set; }
        public string Description { get; set; }
        public int Group { get; set; }
        public string CircuitType { get; set; }
        public string RatedCurrent { get; set; }
        public string TypeOfWiring { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public override float Width
        {
            // Follows the board's width so the row spans it; 1.2 matches the board default when
            // detached.
            get { return Parent != null ? Parent.Width : 1.2f; }
            set { }
        }

        [XmlIgnore]
        [JsonIgnore]
        public override float Height { get { return DistributionBoard.ROW_HEIGHT; } set { } }

        [XmlIgnore]
        [JsonIgnore]
        public override string DisplayText { get { return string.Format("{0} {1}", Number, Description).Trim(); } }

        /// <summary>
        /// A circuit feeds boards (directly or through a fuse); a circuit dropped on it goes beside
        /// it on its board.
        /// </summary>
        public override bool CanAcceptChild(Type type)
        {
            return type == typeof(DistributionBoard) || type == typeof(Fuse) || type == typeof(Circuit);
        }

        public override bool HitTest(float x, float y, Canvas.eDisplayMode mode)
        {
            // Circuits are not drawn in the simplified view, so they are never hit there either.
            return mode != Canvas.eDisplayMode.Simplified && base.HitTest(x, y, mode);
        }

        public override void Draw(Graphics g, Canvas.eDisplayMode mode)
        {
            if (mode == Canvas.eDisplayMode.Simplified || !Visible)
            {
                return;
            }
            RectangleF r = ToPixels(g, GetExtents(mode));
            if (Selected)
            {
                g.FillRectangle(Brushes.LightYellow, r);
            }
            g.DrawRectangle(Pens.Gray, r.X, r.Y, r.Width, r.Height);
            // Text is inset 2 pixels on the left only.
            DrawText(g, DisplayText, new RectangleF(r.X + 2, r.Y, r.Width - 2, r.Height), 5, StringAlignment.Near);
        }
    }

    /// <summary>
    /// A free text note on the board drawing, optionally tied by a line to a node.
    /// </summary>
    public class DrawingComment : BaseNode
    {
        public string Text { get; set; }

        /// <summary>
        /// NodeID of AtttachmentNode, kept for saving.
        /// </summary>
        public string AttachmentNodeID { get; set; }

        private BaseNode _attachment;

        [XmlIgnore]
        [JsonIgnore]
        public BaseNode AtttachmentNode
        {
            get { return _attachment; }
            // Keeps the saved ID in step with the node, and setting null clears the ID too.
            // ProjectModel.RestoreLinks uses this ID to set the node back after loading.
            set { _attachment = value; AttachmentNodeID = value?.NodeID; }
        }

        [XmlIgnore]
        [JsonIgnore]
        public override float Width_Simplified { get { return 1.5f; } }

        [XmlIgnore]
        [JsonIgnore]
        public override float Height_Simplified
        {
            // Counts only \n breaks, so null or one-line text takes one row: three lines give 3 ×
            // 0.15 + 0.05 = 0.5.
            get { return DistributionBoard.ROW_HEIGHT * Math.Max(1, (Text ?? "").Split('\n').Length) + 0.05f; }
        }

        [XmlIgnore]
        [JsonIgnore]
        public override string DisplayText { get { return Text; } }

        public override void Draw(Graphics g, Canvas.eDisplayMode mode)
        {
            // Uses the simplified position and size whatever the mode.
            RectangleF r = ToPixels(g, new RectangleF(X_Simplified, Y_Simplified, Width_Simplified, Height_Simplified));
            g.FillRectangle(Brushes.LightYellow, r);
            g.DrawRectangle(Pens.DarkGray, r.X, r.Y, r.Width, r.Height);
            DrawText(g, Text, r, 6, StringAlignment.Near);
        }

        public override bool HitTest(float x, float y, Canvas.eDisplayMode mode)
        {
            // Hit testing likewise ignores the mode.
            return new RectangleF(X_Simplified, Y_Simplified, Width_Simplified, Height_Simplified).Contains(x, y);
        }
    }
}
