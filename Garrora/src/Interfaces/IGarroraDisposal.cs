namespace Garrora.Interfaces
{
    /// <summary>
    /// Free up any file hooks.
    /// </summary>
    public interface IGarroraDisposal
    {
        void GarroraDispose();
    }
}
