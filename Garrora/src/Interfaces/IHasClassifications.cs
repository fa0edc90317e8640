namespace Garrora.Interfaces
{
    /// <summary>
    /// An object that holds classifications in a container.
    /// </summary>
    public interface IHasClassifications
    {
        Garrora.Data.TClassificationContainer ClassificationContainer { get; }
    }
}
