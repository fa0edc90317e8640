/*
 * Exposes a read-only TJob list, with a parameterless ClearJobsheetsFlag call declared alongside
 * it.
 */
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Interfaces
{
    public interface IHasJobSheets
    {
        #region Properties

        List<TJob> Jobs { get; }

        #endregion Properties

        #region Public Methods

        void ClearJobsheetsFlag();
        #endregion Public Methods
    }
}
