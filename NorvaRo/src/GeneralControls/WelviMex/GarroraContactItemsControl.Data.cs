using Garrora.Interfaces;

namespace WelviMex.Controls
{
    public partial class GarroraContactItemsControl
    {
        /// <summary>
        /// Shows the contact items of the parent; a null parent shows none.
        /// </summary>
        public void Init(IHasContactItems parent)
        {
            itemsGrid.ItemsSource = parent?.ContactItems;
        }
    }
}
