using System;

namespace Garrora.ControlLibrary.Window
{
    /// <summary>
    /// Enum to show what buttons to use on the title bar of the window
    /// </summary>
    public enum eWindowButtons { All, CloseOnly, HideMin, HideMax, None };
}
