using System.Windows.Controls;
using System.Windows.Data;

namespace WelviMex.Controls
{
    /// <summary>
    /// The contact items (telephone, email, web...) of an address, company or contact: one row
    /// per item, its type or description and its value. Init (GarroraContactItemsControl.Data.cs)
    /// names the record.
    /// </summary>
    public partial class GarroraContactItemsControl : UserControl
    {
        private readonly DataGrid dgItems = new DataGrid();

        public GarroraContactItemsControl()
        {
            dgItems.AutoGenerateColumns = false;
            dgItems.IsReadOnly = true;
            dgItems.CanUserAddRows = false;
            dgItems.HeadersVisibility = DataGridHeadersVisibility.Column;
            // The type column shows the item's description, or its contact method's name.
            dgItems.Columns.Add(new DataGridTextColumn { Header = "Type", Binding = new Binding(".") });
            dgItems.Columns.Add(new DataGridTextColumn { Header = "Value", Binding = new Binding("Value"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            Content = dgItems;
        }
    }
}
