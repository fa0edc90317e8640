// Stand-in for DevExpress's WPF grid: SelectedItems as a bindable list that the grid keeps equal
// to the rows selected in it.
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Grid
{
    public partial class GridControl
    {
        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register("SelectedItems", typeof(IList), typeof(GridControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemsChanged));

        /// <summary>
        /// The selected rows; a bound list is kept equal to them.
        /// </summary>
        public new IList SelectedItems
        {
            get { return (IList)GetValue(SelectedItemsProperty) ?? base.SelectedItems; }
            set { SetValue(SelectedItemsProperty, value); }
        }

        private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (GridControl)d;
            grid.SelectionChanged -= grid.CopySelectedItems;
            if (e.NewValue != null)
            {
                grid.SelectionChanged += grid.CopySelectedItems;
            }
        }

        private void CopySelectedItems(object sender, SelectionChangedEventArgs e)
        {
            IList bound = (IList)GetValue(SelectedItemsProperty);
            if (bound == null || bound == base.SelectedItems)
            {
                return;
            }
            bound.Clear();
            foreach (object item in base.SelectedItems)
            {
                bound.Add(item);
            }
        }
    }
}
