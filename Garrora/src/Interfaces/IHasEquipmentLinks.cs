/*
 * Extends IHasEquipment with TEquipmentLink lists, one named to include deleted links. It adds an
 * ID, an IsLocked flag and a parameterless ClearEquipmentCahcedFlag call.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasEquipmentLinks : IHasEquipment
    {
        #region Properties

        List<TEquipmentLink> EquipmentLinksIncludingdeleted { get; }

        List<TEquipmentLink> EquipmentLinks { get; }

        #endregion Properties

        #region Public Methods

        void ClearEquipmentCahcedFlag();

        int ID { get; }

        bool IsLocked { get; }

        #endregion Public Methods
    }
}
