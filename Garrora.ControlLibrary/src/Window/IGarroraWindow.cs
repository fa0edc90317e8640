/*
 * Contract giving a window's item ID and its GarroraBaseWindow window type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Garrora.ControlLibrary.Window
{
    public interface IGarroraWindow
    {
        int ItemID { get; }
        GarroraBaseWindow.eWindowType ItemType { get; }
    }
}
