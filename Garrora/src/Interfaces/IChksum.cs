namespace Garrora.Interfaces
{
    /// <summary>
    /// Marks an object whose table carries a checksum of its rows.
    /// </summary>
    public interface IChksum
    {
    }
}
