/*
 * Exposes engineers as a settable TContact list and a read-only TLinker list that includes deleted
 * entries.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasEngineers
    {
        #region Properties

        List<TContact> EngineerContacts { get; set; }

        List<TLinker> EngineerLinkersIncludingDeleted { get; }

        #endregion Properties
    }
}
