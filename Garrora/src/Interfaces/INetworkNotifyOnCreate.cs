namespace Garrora.Interfaces
{
    /// <summary>
    /// Marks an object whose creation is announced to the other machines on the network.
    /// </summary>
    public interface INetworkNotifyOnCreate
    {
    }
}
