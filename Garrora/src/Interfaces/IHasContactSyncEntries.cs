/*
 * Exposes a read-only list of TContactSync entries whose name says it includes deleted ones.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasContactSyncEntries
    {
        #region Properties

        List<TContactSync> ContactSyncsIncludingDeleted { get; }

        #endregion Properties
    }
}
