/*
 * Exposes two read-only TEquipmentActionListLink lists, EquipmentActionLists and one named to
 * include deleted entries.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasEquipmentActionLists
    {
        #region Properties

        List<TEquipmentActionListLink> EquipmentActionListsIncludingDeleted { get; }

        List<TEquipmentActionListLink> EquipmentActionLists { get; }

        #endregion Properties
    }
}
