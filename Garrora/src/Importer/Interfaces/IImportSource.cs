/*
 * Produces an importer Data object through a parameterless Read call.
 */
namespace Garrora.Importer.Interfaces
{
    public interface IImportSource
    {
        Data Read();
    }
}
