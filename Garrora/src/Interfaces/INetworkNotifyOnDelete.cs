namespace Garrora.Interfaces
{
    /// <summary>
    /// Marks an object whose deletion is announced to the other machines on the network.
    /// </summary>
    public interface INetworkNotifyOnDelete
    {
    }
}
