/*
 * Combines a Write and a Read of importer Data, so a single implementer can hold the data between
 * the two calls.
 */
namespace Garrora.Importer.Interfaces
{
    public interface ITempStorage
    {
        void Write(Data data);

        Data Read();
    }
}
