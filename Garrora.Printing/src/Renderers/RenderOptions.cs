/*
 * Groups rendering switches; grid, page bounds and help-context buttons default to on, while the
 * rest default to off.
 */
namespace Garrora.Printing.Renderers
{
    public class RenderOptions
    {
       
        public bool DrawGrid { get; set; } = true;
        /// <summary>
        /// Static, so this and SnapToGrid are shared by every RenderOptions instance.
        /// </summary>
        public static float ObjectMoveAmount { get; set; } = 0.1f;
        public static bool SnapToGrid { get; set; } = false;
        public bool DebugRectangles { get; set; }
        public bool DrawBackgroundUnderlay { get; set; }

        public bool DrawPageBounds { get; set; } = true;
        public BaseRenderer.ePrintMode PrintMode { get; set; }
        public bool ShowHelpContextButtons { get; set; } = true;

    }
}
