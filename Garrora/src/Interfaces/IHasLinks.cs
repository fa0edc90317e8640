/*
 * Exposes a read-only list of TBase objects named Links.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasLinks
    {
        #region Properties

        List<TBase> Links { get; }

        #endregion Properties
    }
}
