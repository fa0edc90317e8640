namespace Garrora.Interfaces
{
    /// <summary>
    /// Marks an object whose property changes are recorded by the version 2 property change notifications.
    /// </summary>
    public interface ISupportsPropertyChangeNotificationsV2
    {
    }
}
