/*
 * Holds a Bezier curve as four separate point components and hands itself to the renderer's
 * DrawBezier. Each constructor gives every point its own TransformComponent. The point-taking
 * constructor copies only X and Y from each PointF. Transform is another name for the first point,
 * so code that moves an entity through Transform moves only that point and leaves the other three
 * in place.
 */
using Garrora.Printing.Interfaces;
using Garrora.Printing.Shared.Components;
using System.Collections.Generic;
using System.Drawing;

namespace Garrora.Printing.Shared.Entities
{
    public class BezierEntity : Entity, IBezier
    {
		public TransformComponent Point1 { get; set; }
		public TransformComponent Point2 { get; set; }
		public TransformComponent Point3 { get; set; }
		public TransformComponent Point4 { get; set; }
		private StyleComponent _Style;

		/// <summary>
		/// Reading or setting Transform reads or replaces Point1 itself, so after Transform = t,
		/// Point1 and t are the same object.
		/// </summary>
		public TransformComponent Transform {  get { return Point1; } set { Point1 = value; } } 

		public BezierEntity()
		{
			Point1 = new TransformComponent();
			Point2 = new TransformComponent();
			Point3 = new TransformComponent();
			Point4 = new TransformComponent();
			_Style = StyleComponent.DEFAULT_STYLE;
		}

		public BezierEntity(PointF p1, PointF p2, PointF p3, PointF p4)
		{
			Point1 = new TransformComponent() { X = p1.X, Y = p1.Y };
			Point2 = new TransformComponent() { X = p2.X, Y = p2.Y };
			Point3 = new TransformComponent() { X = p3.X, Y = p3.Y };
			Point4 = new TransformComponent() { X = p4.X, Y = p4.Y };
			_Style = StyleComponent.DEFAULT_STYLE;
		}

		public SizeF GetSize(IRenderer renderer)
        {
            return new SizeF(0,0);
        }

        public SizeF GetSize()
        {
            return new SizeF(0,0);
        }

        /// <summary>
        /// Drawing is left entirely to the renderer, and Success is reported without checking what
        /// was drawn.
        /// </summary>
        public override int Render(IRenderer renderer)
        {
            renderer.DrawBezier(this);
            return (int)RenderState.Success;
        }

        public override string ToString()
        {
            List<string> points = new List<string>();

            points.Add($"{Point1.X},{Point1.Y}");
            points.Add($"{Point2.X},{Point2.Y}");
            points.Add($"{Point3.X},{Point3.Y}");
            points.Add($"{Point4.X},{Point4.Y}");

            return "Bezier";
        }

        public override object Clone()
        {
            return Core.ObjctCopy.Copy<BezierEntity>(this);
        }
    }
}
