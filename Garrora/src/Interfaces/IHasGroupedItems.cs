using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    /// <summary>
    /// Groups the body items of a job, quote or invoice. ItemsGroups_IncludingNONE also holds a
    /// NONE group, and ClearGroup empties a given group.
    /// </summary>
    public interface IHasGroupedItems
    {
        #region Properties

        List<TItemGroup> ItemGroups_IncludingDeleted { get; }

        List<TItemGroup> ItemGroups { get; }

        //from implementing class, the TJob or TQuote or TInvoice etc, the main body items
        List<IHasItemGroup> ItemsWithGroup { get; }

        List<TItemGroup> ItemsGroups_IncludingNONE { get; }

        TCurrency Currency { get; }


        #endregion Properties

        #region Public Methods

        TItemGroup AddItemGroup();

        void ClearGroup(TItemGroup g);

        bool GroupedView { get; }

        #endregion Public Methods
    }
}
