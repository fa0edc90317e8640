namespace Garrora.Data.X.Interfaces
{
    /// <summary>
    /// Marks an X object whose properties not asked for are cleared down after a read, to keep
    /// large lists small.
    /// </summary>
    public interface IXProactiveCleardown
    {
    }
}
