using Garrora.Data;

namespace Garrora.Interfaces
{
    /// <summary>
    /// An object with documents, one of which may be marked as its default.
    /// </summary>
    public interface IHasDefaultDocument
    {
        TDocument DefaultDocument { get; }
    }
}
