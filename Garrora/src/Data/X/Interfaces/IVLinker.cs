/*
 * Identifies a linked record by a foreign table name and an integer ID.
 */
namespace Garrora.Data.X.Interfaces
{
    public interface IVLinker
    {
         string ForeignTable { get; }

         int ForeignID { get; }
    }
}
