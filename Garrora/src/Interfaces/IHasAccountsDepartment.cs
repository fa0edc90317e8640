/*
 * Requires a settable integer AccountsDepartment on the implementer.
 */
namespace Garrora.Interfaces
{
    public interface IHasAccountsDepartment
    {
        int AccountsDepartment { get; set; }
    }
}
