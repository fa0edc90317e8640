/*
 * Consumes an importer Data object through a single Write call.
 */
namespace Garrora.Importer.Interfaces
{
    public interface IImportTarget
    {
        void Write(Data data);
    }
}
