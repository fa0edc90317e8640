namespace Garrora.Remote
{
    /// <summary>
    /// Base of the definitions sent to and read from the remote portal, which serialises them as
    /// XML or JSON. Version tells the portal which layout of the data it gets.
    /// </summary>
    public abstract class Garrora4RemoteSerialisable
    {
        public float Version { get; set; } = 1.0f;
    }
}
