/*
 * Holds one equipment together with every action list linked to it, starting with the list passed
 * to the constructor.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Print.Binders
{
    public class EquipmentActionListModel
    {
        /// <summary>
        /// Returns -1 when Equipment is null.
        /// </summary>
        public int EquipmentID
        {
            get
            {
                return Equipment?.ID ?? -1;
            }
        }
        public TEquipment Equipment { get; set; }
        public List<TActionList> ActionLists { get; set; } = new();

        public EquipmentActionListModel(TEquipment eq, TActionList al)
        {
            Equipment = eq;
            ActionLists.Add(al);
        }
    }
}
