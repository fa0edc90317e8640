namespace Garrora.Interfaces
{
    /// <summary>
    /// Marks an object whose printed documents may carry a background image (a job).
    /// </summary>
    public interface IHasBackgroundImage
    {
    }
}
