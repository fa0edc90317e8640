using System.Linq;
using Garrora;
using Garrora.Data;

namespace WelviMex.Controls
{
    public partial class GarroraContactItemsControl
    {
        /// <summary>
        /// Shows the contact items of the address, company or contact.
        /// </summary>
        public void Init(TBase record)
        {
            dgItems.ItemsSource = ContactItemContainer.GetList(record, record).Where(c => c.IsValue).ToList();
        }
    }
}
