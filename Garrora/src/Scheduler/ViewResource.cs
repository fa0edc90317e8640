using System.Drawing;
using System.Drawing.Drawing2D;

namespace Garrora.Scheduler
{
    /// <summary>
    /// Images the diary views draw on appointments.
    /// </summary>
    internal static class ViewResource
    {
        private static Image _tick;

        /// <summary>
        /// A green tick, 16 by 16, marking completed calls.
        /// </summary>
        public static Image tick_button
        {
            get
            {
                // Built once on first read and then cached. Every caller receives the same Image
                // object, so no caller may dispose it or draw on it.
                if (_tick == null)
                {
                    var bitmap = new Bitmap(16, 16);
                    using (Graphics g = Graphics.FromImage(bitmap))
                    using (var pen = new Pen(Color.FromArgb(0, 140, 60), 2.5f))
                    {
                        g.SmoothingMode = SmoothingMode.AntiAlias;
                        pen.StartCap = LineCap.Round;
                        pen.EndCap = LineCap.Round;
                        g.DrawLines(pen, new[] { new PointF(3, 8.5f), new PointF(6.5f, 12), new PointF(13, 4) });
                    }
                    _tick = bitmap;
                }
                return _tick;
            }
        }
    }
}
