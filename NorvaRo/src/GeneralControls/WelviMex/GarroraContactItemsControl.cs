using System.Windows.Controls;
using System.Windows.Data;

namespace WelviMex.Controls
{
    /// <summary>
    /// Lists the contact items (telephone, email...) of a company, address or contact, with
    /// their values editable. Init (GarroraContactItemsControl.Data.cs) names the parent.
    /// </summary>
    public partial class GarroraContactItemsControl : UserControl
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
    }
}
