/*
 * Makes the designer's icons in code as 16×16 bitmaps, each a coloured, outlined square with short
 * white text. Some names are aliases that return another icon's drawing.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ElectricalDesigner.Properties
{
    /// <summary>
    /// The designer's toolbar and toolbox icons, drawn at first use.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Each call draws a new bitmap, and every property below calls it on every get, so each
        /// access returns a separate Bitmap.
        /// </summary>
        private static Bitmap Icon(Color colour, string text)
        {
            Bitmap b = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(b))
            using (Brush br = new SolidBrush(colour))
            using (Font f = new Font("Segoe UI", 6f, FontStyle.Bold))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // Filling and outlining 14 pixels from (1,1) leaves a one-pixel margin inside the
                // 16-pixel image.
                g.FillRectangle(br, 1, 1, 14, 14);
                g.DrawRectangle(Pens.Black, 1, 1, 14, 14);
                StringFormat sf = new StringFormat() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                // The text is centred on the whole 16×16 area rather than the inner square, so a
                // two-letter label such as "DB" has the most room.
                g.DrawString(text, f, Brushes.White, new RectangleF(0, 0, 16, 16), sf);
            }
            return b;
        }

        internal static Bitmap supply { get { return Icon(Color.DarkGreen, "S"); } }
        internal static Bitmap db { get { return Icon(Color.FromArgb(198, 28, 75), "DB"); } }
        internal static Bitmap circuit { get { return Icon(Color.SteelBlue, "1"); } }
        internal static Bitmap _3circuit { get { return Icon(Color.SteelBlue, "3"); } }
        // The tree's node images (imageList1): none, board, circuit, supply.
        internal static Bitmap empty { get { return new Bitmap(16, 16); } }
        /// <summary>
        /// These three aliases draw the same images as db, circuit and supply, so the tree and the
        /// toolbar look alike.
        /// </summary>
        internal static Bitmap cu { get { return db; } }
        internal static Bitmap circuit_icon { get { return circuit; } }
        internal static Bitmap supply_icon { get { return supply; } }
        internal static Bitmap Refresh_grey_16xMD { get { return Icon(Color.Gray, "R"); } }
        internal static Bitmap ZoomIn_16x { get { return Icon(Color.DimGray, "+"); } }
        internal static Bitmap ZoomOut_16x { get { return Icon(Color.DimGray, "-"); } }
    }
}
