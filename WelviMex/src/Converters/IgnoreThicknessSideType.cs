/*
 * Selects one side to ignore, or None, which is the default.
 */
namespace WelviMex.Converters
{
    public enum IgnoreThicknessSideType { None, Left, Top, Right, Bottom}
}
