namespace Garrora.ControlLibrary.Buttons
{
    /// <summary>
    /// Any other action of a window (Cancel, Close, Add), outlined in the theme's accent colour.
    /// </summary>
    public class SecondaryButton : GarroraButtonBase
    {
    }
}
