/*
 * Exposes an object's action lists and a nullable completion percentage.
 */
using System.Collections.Generic;

namespace Garrora
{
    public interface IHasActionLists : Interfaces.IBase
    {
        List<Data.TActionList> ActionLists { get; }
        int? ActionListsCompletePercent { get; }
    }
}
