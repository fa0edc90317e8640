/*
 * Holds a settable Sage 50 project integer ID and a reference string.
 */
namespace Garrora.Interfaces
{
    public interface IHasSage50Project
    {
        int Sage50ProjectId { get; set; }

        string Sage50ProjectRef { get; set; }
    }
}
