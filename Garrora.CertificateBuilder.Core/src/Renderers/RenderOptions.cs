/*
 * Holds rendering settings: a device mode, debug, grid and centre-marker switches, and a vertical
 * offset.
 */
namespace Garrora.CertificateBuilder.Core.Renderers
{
    public class RenderOptions
    {
        public eDeviceMode DeviceMode { get; set; }
        public static float DPI = 96f;
        public static float Application_GridSize = 0.1f;
        /// <summary>
        /// Reads and writes the static Application_GridSize, so setting it on one instance changes
        /// the grid size for every instance.
        /// </summary>
        public float GridSize
        {
            get
            {
                return Application_GridSize;
            }
            set
            {
                Application_GridSize = value;
            }
        }

        /// <summary>
        /// Copied from Application_GridSize when the instance is built, 0.1 by default; later
        /// GridSize changes do not update it.
        /// </summary>
        public float ObjectMoveAmount{ get; set; } = Application_GridSize;
        public enum eDeviceMode
        {
            NONE,
            Desktop,
            Phone,
            Tablet,
            Preview
        }

        
        public bool DrawDebug { get; set; }
        public float Y { get; set; }
        public bool DrawGrid { get; set; }
        public bool CenterMarker { get; set; }
    }
}
