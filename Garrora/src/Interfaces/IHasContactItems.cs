/*
 * Exposes contact items with an ID and a grouping, as a normal list and a list that includes
 * deleted items. It also has three settable TContactItemDisplay slots.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasContactItems
    {
        #region Properties


        int ID { get; }

        int Grouping { get; }

        List<TContactItem> ContactItems { get; }

        List<TContactItem> ContactItemsIncludingDeleted { get; }

        #endregion Properties

        #region Public Methods

        void SetDefaultContactItemLayout();
        /// <summary>
        /// Each of the three display slots is settable, so callers can replace one without touching
        /// the others.
        /// </summary>
        TContactItemDisplay ContactItemDisplayInfoItem1 { get; set; }
        
        TContactItemDisplay ContactItemDisplayInfoItem2 { get; set; }

        TContactItemDisplay ContactItemDisplayInfoItem3 { get; set; }
        #endregion Public Methods
    }
}
