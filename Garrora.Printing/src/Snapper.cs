/*
 * Rounds points to the nearest grid point, where the grid step is the move amount scaled by DPI
 * and zoom.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Garrora.Printing.Renderers;
using Garrora.Printing.Shared;

namespace Garrora.Printing {
    internal class Snapper {
        internal enum SnapMode {
            Create,
            Move
        };

        internal static PointF SnapCalculate(PointF p, SizeF s) {
            // Shifts X by the rounding error times the step: for X=13 and step 5, 13/5=2.6 rounds
            // to 3, and 13+(0.4×5) gives 15.
            float x = p.X + (float)((Math.Round((double)p.X / s.Width) - p.X / s.Width) * s.Width);
            float y = p.Y + (float)((Math.Round((double)p.Y / s.Height) - p.Y / s.Height) * s.Height);
            return new PointF(x, y);
        }

        internal static PointF SnapToGrid(PointF p, SnapMode mode, float DPI, float Zoom) {
            var gridsize = new SizeF(RenderOptions.ObjectMoveAmount * DPI * Zoom, RenderOptions.ObjectMoveAmount * DPI * Zoom);
            if (mode == SnapMode.Create)
                return SnapCalculate(p, gridsize);
            else if (mode == SnapMode.Move)
                return SnapCalculate(p, gridsize);
            // Reached only for a mode outside the two named values, and returns the origin.
            return new Point(0, 0);
        }
    }
}
