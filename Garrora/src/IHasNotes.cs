/*
 * Gives an object a notes string that can be read and written.
 */
namespace Garrora
{
    public interface IHasNotes
    {
        string Notes { get; set; }
    }
}
