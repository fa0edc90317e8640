/*
 * Exposes a single read-only integer ItemNumber.
 */
namespace Garrora.Interfaces
{
    public interface IHasItemNumber
    {
        #region Properties

        int ItemNumber { get; }

        #endregion Properties
    }
}
