/*
 * Exposes a read-only TProject list, with a parameterless ClearProjectsCachedFlag call declared
 * alongside it.
 */
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface IHasProjects
    {
        #region Public Methods

        void ClearProjectsCachedFlag();

        #endregion Public Methods

        #region Properties

        List<TProject> Projects { get; }

        #endregion Properties
    }
}
