using ElectricalDesigner.Core;
using ElectricalDesigner.Core.Project;
using Garrora.Printing.Shared.Entities;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Garrora.CertificateBuilder.Core.DBD
{
    /// <summary>
    /// Routes cables between boxes of the board drawing: each cable leaves the side of its source
    /// that faces the target and enters the facing side of the target. Cables leaving one side are
    /// counted so that each gets its own lane.
    /// </summary>
    public class CableRenderer
    {
        public class ExitCount
        {
            public int TopCount { get; set; }
            public int RightCount { get; set; }
            public int BottomCount { get; set; }
            public int LeftCount { get; set; }
        }

        private const float LANE = 0.05f;

        public bool ShowDebugInfo { get; set; }

        /// <summary>
        /// Cables are drawn as curves through the route's bends instead of straight runs.
        /// </summary>
        public bool UseBezier { get; set; }

        public Dictionary<BaseNode, ExitCount> ExitLocations { get; } = new Dictionary<BaseNode, ExitCount>();

        public void Reset(Project project)
        {
            ExitLocations.Clear();
        }

        /// <summary>
        /// The box a node is drawn as in the board drawing; a circuit is drawn as its board.
        /// </summary>
        private static RectangleF Box(BaseNode node)
        {
            if (node is Circuit && node.Parent != null)
            {
                node = node.Parent;
            }
            return new RectangleF(node.X_Simplified, node.Y_Simplified, node.Width_Simplified, node.Height_Simplified);
        }

        private static BaseNode Owner(BaseNode node)
        {
            return (node is Circuit && node.Parent != null) ? node.Parent : node;
        }

        /// <summary>
        /// The start, the two bends and the end of the route from a to b, in inches.
        /// </summary>
        private PointF[] Route(BaseNode a, BaseNode b)
        {
            RectangleF ra = Box(a);
            RectangleF rb = Box(b);
            BaseNode owner = Owner(a);
            if (!ExitLocations.TryGetValue(owner, out ExitCount exits))
            {
                exits = new ExitCount();
                ExitLocations.Add(owner, exits);
            }

            float dx = (rb.X + rb.Width / 2) - (ra.X + ra.Width / 2);
            float dy = (rb.Y + rb.Height / 2) - (ra.Y + ra.Height / 2);
            PointF start, end;
            if (System.Math.Abs(dx) >= System.Math.Abs(dy))
            {
                bool right = dx >= 0;
                int lane = right ? exits.RightCount++ : exits.LeftCount++;
                start = new PointF(right ? ra.Right : ra.Left, ra.Y + ra.Height / 2 + lane * LANE);
                end = new PointF(right ? rb.Left : rb.Right, rb.Y + rb.Height / 2);
                float midX = (start.X + end.X) / 2 + lane * LANE;
                return new[] { start, new PointF(midX, start.Y), new PointF(midX, end.Y), end };
            }
            else
            {
                bool down = dy >= 0;
                int lane = down ? exits.BottomCount++ : exits.TopCount++;
                start = new PointF(ra.X + ra.Width / 2 + lane * LANE, down ? ra.Bottom : ra.Top);
                end = new PointF(rb.X + rb.Width / 2, down ? rb.Top : rb.Bottom);
                float midY = (start.Y + end.Y) / 2 + lane * LANE;
                return new[] { start, new PointF(start.X, midY), new PointF(end.X, midY), end };
            }
        }

        public void DrawCableFromAToB(Graphics g, BaseNode a, BaseNode b)
        {
            PointF[] route = Route(a, b);
            for (int i = 0; i < route.Length; i++)
            {
                route[i] = new PointF(route[i].X * g.DpiX, route[i].Y * g.DpiY);
            }
            using (Pen p = new Pen(a is DrawingComment ? Color.DimGray : Color.Black, 1))
            {
                if (a is DrawingComment)
                {
                    p.DashStyle = DashStyle.Dot;
                }
                if (UseBezier)
                {
                    g.DrawBezier(p, route[0], route[1], route[2], route[3]);
                }
                else
                {
                    g.DrawLines(p, route);
                }
            }
        }

        /// <summary>
        /// The cable from a to b as a print entity, shifted by offset (inches).
        /// </summary>
        public BezierEntity CreateCableFromAToB(BaseNode a, BaseNode b, PointF offset)
        {
            PointF[] r = Route(a, b);
            for (int i = 0; i < r.Length; i++)
            {
                r[i] = new PointF(r[i].X + offset.X, r[i].Y + offset.Y);
            }
            return new BezierEntity(r[0], r[1], r[2], r[3]);
        }
    }
}
