// Stand-in for DevExpress's WPF editors: the combo box editor (a WPF ComboBox) and its custom
// items, each shown by its DisplayValue and standing for its EditValue.
using System.Windows.Controls;

namespace DevExpress.Xpf.Editors
{
    public partial class ComboBoxEdit : ComboBox
    {
        public ComboBoxEdit()
        {
            DisplayMemberPath = "DisplayValue";
        }
    }

    public class CustomComboBoxItem
    {
        public object DisplayValue { get; set; }

        public object EditValue { get; set; }

        public override string ToString()
        {
            return DisplayValue?.ToString() ?? string.Empty;
        }
    }
}
