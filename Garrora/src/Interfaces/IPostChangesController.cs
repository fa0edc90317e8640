/*
 * Holds a single settable PostChanges flag for implementers to read and change.
 */
namespace Garrora.Interfaces
{
    public interface IPostChangesController
    {
        #region Properties (1)

        bool PostChanges { get; set; }

        #endregion Properties
    }
}
