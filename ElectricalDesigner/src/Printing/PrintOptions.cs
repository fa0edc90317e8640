/*
 * Holds print settings: the canvas display mode, plus single-page and project-title flags that
 * both default to true.
 */
using static ElectricalDesigner.Controls.Canvas;

namespace ElectricalDesigner.Printing
{
    public class PrintOptions
    {
        public eDisplayMode DrawMode { get; set; }
        public bool SinglePage { get; set; } = true;
        public bool PrintProjectTitle { get; set; } = true;
    }
}
