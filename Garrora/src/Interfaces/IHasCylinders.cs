/*
 * Exposes TCylinder lists with a settable ID and a grouping, and a firePropertyChangeEvent method
 * taking a sender and a TPropertyDescriptor.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasCylinders
    {
        #region Properties

        int ID { get; set; }

        int Grouping { get; }

        List<TCylinder> CylinderItems { get; }

        List<TCylinder> CylinderItemsIncludingDeleted { get; set; }
        void firePropertyChangeEvent(object sender, TPropertyDescriptor p);
        #endregion Properties
    }
}
