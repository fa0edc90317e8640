using System.Windows.Controls;
using System.Windows.Data;

namespace WelviMex.Controls
{
    /// <summary>
    /// A notes editor for the reminder, address and staff windows: a multi-line text box that
    /// SetDataBinding ties two-way to one text property of a record (usually its Notes).
    /// </summary>
    public class GarroraWPFNotesControl : UserControl
    {
        private readonly TextBox notesBox = new TextBox()
        {
            AcceptsReturn = true,
            AcceptsTab = true,
            TextWrapping = System.Windows.TextWrapping.Wrap,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };

        public GarroraWPFNotesControl()
        {
            Content = notesBox;
        }

        public void SetDataBinding(object source, string propertyName)
        {
            if (source == null)
            {
                BindingOperations.ClearBinding(notesBox, TextBox.TextProperty);
                notesBox.Text = string.Empty;
                return;
            }
            notesBox.SetBinding(TextBox.TextProperty, new Binding(propertyName)
            {
                Source = source,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
        }
    }
}
