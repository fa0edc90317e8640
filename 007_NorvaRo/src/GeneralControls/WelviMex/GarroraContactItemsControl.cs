using Garrora.Data;
using Garrora.Interfaces;
using System.Windows.Controls;
using System.Windows.Data;

namespace WelviMex.Controls
{
    /// <summary>
    /// Lists the contact items (telephone, email...) of a company, address or contact, with
    /// their values editable.
    /// </summary>
    public class GarroraContactItemsControl : UserControl
    {
        private readonly DataGrid itemsGrid = new DataGrid
        {
            AutoGenerateColumns = false,
            CanUserAddRows = false,
            CanUserDeleteRows = false
        };

        public GarroraContactItemsControl()
        {
            itemsGrid.Columns.Add(new DataGridTextColumn { Header = "Type", Binding = new Binding("ContactType") { Mode = BindingMode.OneWay }, IsReadOnly = true });
            itemsGrid.Columns.Add(new DataGridTextColumn { Header = "Description", Binding = new Binding("Description") });
            itemsGrid.Columns.Add(new DataGridTextColumn { Header = "Value", Binding = new Binding("Value") });
            itemsGrid.Columns.Add(new DataGridCheckBoxColumn { Header = "Default", Binding = new Binding("Default") });
            Content = itemsGrid;
        }

        /// <summary>
        /// Shows the contact items of the parent; a null parent shows none.
        /// </summary>
        public void Init(IHasContactItems parent)
        {
            itemsGrid.ItemsSource = parent?.ContactItems;
        }
    }
}
