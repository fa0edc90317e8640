/*
 * Exposes a read-only list of TUser.PrivContainer objects, a type nested inside TUser.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasPrivContainers
    {
        #region Properties

        List<TUser.PrivContainer> PrivContainers { get; }

        #endregion Properties
    }
}
