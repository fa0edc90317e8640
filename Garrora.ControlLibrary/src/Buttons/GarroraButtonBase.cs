using System.Windows.Controls;

namespace Garrora.ControlLibrary.Buttons
{
    /// <summary>
    /// A plain button in the suite's look; the theme's GarroraButtonBase style draws it.
    /// </summary>
    public class GarroraButtonBase : Button
    {
    }
}
