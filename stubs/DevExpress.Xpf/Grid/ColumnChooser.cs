// Stand-in for DevExpress's WPF controls: the column chooser, a list of the view's columns with a
// tick box for each column's Visible.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DevExpress.Xpf.Grid
{
    public interface IColumnChooserState
    {
    }

    public interface IColumnChooser
    {
        void Show();
        void Hide();
        void ApplyState(IColumnChooserState state);
        void SaveState(IColumnChooserState state);
        void Destroy();
        UIElement TopContainer { get; }
    }

    public interface IColumnChooserFactory
    {
        IColumnChooser Create(Control owner);
    }

    public partial class ColumnChooserControl : ItemsControl
    {
        public static readonly DependencyProperty OwnerProperty =
            DependencyProperty.Register("Owner", typeof(DataViewBase), typeof(ColumnChooserControl), new PropertyMetadata(null, OnOwnerChanged));

        public ColumnChooserControl()
        {
            var tick = new FrameworkElementFactory(typeof(CheckBox));
            tick.SetBinding(ContentControl.ContentProperty, new Binding("Header"));
            tick.SetBinding(ToggleButtonIsChecked, new Binding("Visible") { Mode = BindingMode.TwoWay });
            ItemTemplate = new DataTemplate { VisualTree = tick };
        }

        private static DependencyProperty ToggleButtonIsChecked
        {
            get { return System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty; }
        }

        /// <summary>
        /// The view whose grid's columns are listed.
        /// </summary>
        public DataViewBase Owner
        {
            get { return (DataViewBase)GetValue(OwnerProperty); }
            set { SetValue(OwnerProperty, value); }
        }

        private static void OnOwnerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColumnChooserControl)d).ItemsSource = ((DataViewBase)e.NewValue)?.Grid?.Columns;
        }
    }
}
