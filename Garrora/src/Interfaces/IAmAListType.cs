/*
 * Requires only a read-only integer ID from implementing list types.
 */
namespace Garrora.Interfaces
{
    public interface IAmAListType
    {
        int ID { get; }
    }
}
