using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace WelviMex.Controls
{
    /// <summary>
    /// Edits the notes of a record: a text box bound both ways to the record's notes property.
    /// </summary>
    public class GarroraWPFNotesControl : UserControl
    {
        private readonly TextBox notesBox = new TextBox
        {
            AcceptsReturn = true,
            AcceptsTab = true,
            TextWrapping = TextWrapping.Wrap,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };

        public GarroraWPFNotesControl()
        {
            Content = notesBox;
        }

        /// <summary>
        /// Binds the notes to the named property of the source; a null source leaves the notes
        /// empty.
        /// </summary>
        public void SetDataBinding(object source, string propertyName)
        {
            BindingOperations.ClearBinding(notesBox, TextBox.TextProperty);
            notesBox.Text = string.Empty;
            if (source != null)
            {
                notesBox.SetBinding(TextBox.TextProperty, new Binding(propertyName)
                {
                    Source = source,
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
                });
            }
        }
    }
}
