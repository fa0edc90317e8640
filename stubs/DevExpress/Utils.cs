// Stand-in for the DevExpress component suite's shared types (DevExpress.Utils): the vendor
// library can't be had here. Only what the project's code uses.
namespace DevExpress.Utils
{
    /// <summary>
    /// A three-state option: on, off, or whatever the owner's default is.
    /// </summary>
    public enum DefaultBoolean
    {
        True,
        False,
        Default
    }
}
