using Garrora.Data;

namespace Garrora.Interfaces
{
    /// <summary>
    /// A line item that belongs to an item group. GroupOrder sets its position within the group.
    /// </summary>
    public interface IHasItemGroup
    {
        #region Properties

        TItemGroup ItemGroup { get; }

        int GroupID { get; set; }

        /// <summary>
        /// Used for filtering and grouping in the grids
        /// </summary>
        string GroupedItemType { get; }

        decimal CostTotal { get; }

        decimal Total { get; }

        /// <summary>
        /// Used to display the description to an editor
        /// </summary>
        string Description_PlainText { get; }

        decimal GroupOrder { get; }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Called after change to the tax code.
        /// </summary>
        void RecalcTax();

        /// <summary>
        /// Return null if not a qty item, -1 is the default, if a qty item then qty (visible text
        /// </summary>
        decimal? ItemGroupQty { get; }

        #endregion Public Methods
    }
}
