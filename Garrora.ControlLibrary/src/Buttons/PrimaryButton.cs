namespace Garrora.ControlLibrary.Buttons
{
    /// <summary>
    /// The main action of a window (OK, Save, Next), filled with the theme's accent colour.
    /// </summary>
    public class PrimaryButton : GarroraButtonBase
    {
    }
}
