namespace Garrora.Interfaces
{
    /// <summary>
    /// Marks an object that other objects can be linked to (checked with 'is').
    /// </summary>
    public interface IIsLinkable
    {
    }
}
