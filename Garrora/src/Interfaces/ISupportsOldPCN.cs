namespace Garrora.Interfaces
{
    /// <summary>
    /// Marks an object that still records the original property change notifications.
    /// </summary>
    public interface ISupportsOldPCN
    {
    }
}
