namespace Garrora.Interfaces
{
    /// <summary>
    /// Marks an object whose changes are announced to the other machines on the network.
    /// </summary>
    public interface INetworkNotifyOnChange
    {
    }
}
