using ElectricalDesigner.Controls;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;

namespace ElectricalDesigner.Core
{
    /// <summary>
    /// One item of an installation drawing: a supply, fuse, board, circuit or comment. Positions
    /// and sizes are in inches; X/Y are the flow layout, X_Simplified/Y_Simplified the board
    /// drawing, which keeps its own positions once it has them.
    /// </summary>
    [XmlInclude(typeof(MainSupply))]
    [XmlInclude(typeof(Fuse))]
    [XmlInclude(typeof(DistributionBoard))]
    [XmlInclude(typeof(Circuit))]
    [XmlInclude(typeof(DrawingComment))]
    public class BaseNode
    {
        /// <summary>
        /// Counts every change to any node tree; a project is dirty while it differs from the count
        /// it was saved at.
        /// </summary>
        internal static int ChangeCount;

        private float _xSimplified;
        private float _ySimplified;
        private bool _simplifiedSet;

        public string NodeID { get; set; } = Guid.NewGuid().ToString();
        public int ID { get; set; }

        public List<BaseNode> Children { get; set; } = new List<BaseNode>();

        [XmlIgnore]
        [JsonIgnore]
        public BaseNode Parent { get; set; }

        public float X { get; set; }
        public float Y { get; set; }
        public virtual float Width { get; set; } = 0.6f;
        public virtual float Height { get; set; } = 0.3f;

        public float X_Simplified
        {
            get { return _xSimplified; }
            set { _xSimplified = value; _simplifiedSet = true; }
        }

        public float Y_Simplified
        {
            get { return _ySimplified; }
            set { _ySimplified = value; _simplifiedSet = true; }
        }

        [XmlIgnore]
        [JsonIgnore]
        public virtual float Width_Simplified { get { return Width; } }
        [XmlIgnore]
        [JsonIgnore]
        public virtual float Height_Simplified { get { return Height; } }

        [XmlIgnore]
        [JsonIgnore]
        public bool Visible { get; set; } = true;
        [XmlIgnore]
        [JsonIgnore]
        public bool Selected { get; set; }
        [XmlIgnore]
        [JsonIgnore]
        public int LevelX { get; set; }

        /// <summary>
        /// Pixels a cable leaving this node runs out before it turns.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public virtual float OutputXOffset { get { return 40f; } }

        /// <summary>
        /// Inches below the top where a feed enters this node.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public virtual float FeedOffsetY { get { return Height / 2f; } }

        [XmlIgnore]
        [JsonIgnore]
        public virtual string DisplayText { get { return GetType().Name; } }

        public bool SimplifiedViewLayedOut()
        {
            return _simplifiedSet;
        }

        public virtual bool CanAcceptChild(Type type)
        {
            return false;
        }

        public virtual void AddChild(BaseNode child)
        {
            child.Parent = this;
            Children.Add(child);
            ChangeCount++;
        }

        public void AddChildren(List<BaseNode> children)
        {
            foreach (var item in children)
            {
                AddChild(item);
            }
        }

        public void RemoveChild(BaseNode child)
        {
            if (Children.Remove(child))
            {
                child.Parent = null;
                ChangeCount++;
            }
        }

        public RectangleF GetExtents(Canvas.eDisplayMode mode)
        {
            if (mode == Canvas.eDisplayMode.Simplified)
            {
                return new RectangleF(X_Simplified, Y_Simplified, Width_Simplified, Height_Simplified);
            }
            return new RectangleF(X, Y, Width, Height);
        }

        public virtual bool HitTest(float x, float y, Canvas.eDisplayMode mode)
        {
            return Visible && GetExtents(mode).Contains(x, y);
        }

        /// <summary>
        /// Draws the node as a captioned box at its position for the mode, at the device's DPI.
        /// </summary>
        public virtual void Draw(Graphics g, Canvas.eDisplayMode mode)
        {
            if (!Visible)
            {
                return;
            }
            RectangleF r = ToPixels(g, GetExtents(mode));
            g.FillRectangle(Selected ? Brushes.LightYellow : Brushes.White, r);
            g.DrawRectangle(Pens.Black, r.X, r.Y, r.Width, r.Height);
            DrawText(g, DisplayText, r, 7);
        }

        /// <summary>
        /// Calls back this node and every node below it.
        /// </summary>
        public void Traverse(Action<BaseNode> action)
        {
            action(this);
            foreach (var item in Children)
            {
                item.Traverse(action);
            }
        }

        /// <summary>
        /// Sets Parent on every node below this one, after loading.
        /// </summary>
        internal void RestoreParents()
        {
            foreach (var item in Children)
            {
                item.Parent = this;
                item.RestoreParents();
            }
        }

        protected static RectangleF ToPixels(Graphics g, RectangleF inches)
        {
            return new RectangleF(inches.X * g.DpiX, inches.Y * g.DpiY, inches.Width * g.DpiX, inches.Height * g.DpiY);
        }

        protected static void DrawText(Graphics g, string text, RectangleF r, float size, StringAlignment align = StringAlignment.Center)
        {
            using (Font f = new Font(Canvas.RENDER_FONT, size, FontStyle.Regular))
            using (StringFormat sf = new StringFormat() { Alignment = align, LineAlignment = StringAlignment.Center })
            {
                g.DrawString(text ?? "", f, Brushes.Black, r, sf);
            }
        }
    }

    public class MainSupply : BaseNode
    {
        public string Description { get; set; } = "Main Supply";

        public override string DisplayText { get { return Description; } }

        public override bool CanAcceptChild(Type type)
        {
            return type == typeof(DistributionBoard) || type == typeof(Fuse);
        }
    }

    public class Fuse : BaseNode
    {
        public string Rating { get; set; }

        public override float Width { get; set; } = 0.3f;
        public override float Height { get; set; } = 0.15f;

        public override string DisplayText { get { return string.IsNullOrEmpty(Rating) ? "Fuse" : Rating + "A"; } }

        public override bool CanAcceptChild(Type type)
        {
            return type == typeof(DistributionBoard);
        }
    }

    /// <summary>
    /// A named area of the board drawing: the bounds of the boards that share one Location.
    /// </summary>
    public class Zone
    {
        public string Title { get; set; }
        public RectangleF Area { get; set; }
    }
}
