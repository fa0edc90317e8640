/*
 * Holds the font family name, base point size and bullet indent that the renderer reads for layout
 * and drawing.
 */
#region Using Directives

using System.Drawing.Text;

#endregion

namespace Garrora.Printing.Renderers
{
    public class FlipperRendererOptions
    {
        #region Properties

        public string BaseFont { get; set; } = "Calibri";
        public float BaseFontSize { get; set; } = 16;
        public float LineIndent { get; set; } = 40;

        #endregion Properties
    }
}
