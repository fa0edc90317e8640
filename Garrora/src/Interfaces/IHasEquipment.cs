/*
 * Exposes a read-only list of TEquipment for the implementer.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasEquipment
    {
        #region Properties

        List<TEquipment> Equipment { get; }

        #endregion Properties
    }
}
