namespace Garrora.Interfaces
{
    /// <summary>
    /// Marks an object whose property change notifications are hidden from the user.
    /// </summary>
    public interface IIsHiddenPCNObject
    {
    }
}
