/*
 * Combines IHasActionLists and IBase with a flag for completing compulsory lists in order.
 */
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface IHasCompulsoryActionLists : IHasActionLists, IBase
    {
        #region Properties

        bool CompulsoryActionListsMustBeCompletedInOrderInRemote { get; }

        #endregion Properties
    }
}
