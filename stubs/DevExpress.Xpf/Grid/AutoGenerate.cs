// Stand-in for DevExpress's WPF grid: which columns the grid makes from the fields of its rows.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Grid
{
    public enum AutoGenerateColumnsMode
    {
        /// <summary>No columns are made; only the grid's own columns show.</summary>
        None,
        /// <summary>Every field that has no column of the grid gets one.</summary>
        AddNew,
        /// <summary>Columns are made only while the grid has none of its own.</summary>
        KeepOld
    }

    public partial class GridControl
    {
        public static readonly new DependencyProperty AutoGenerateColumnsProperty =
            DependencyProperty.Register("AutoGenerateColumns", typeof(AutoGenerateColumnsMode), typeof(GridControl),
                new PropertyMetadata(AutoGenerateColumnsMode.KeepOld, OnAutoGenerateColumnsChanged));

        public new AutoGenerateColumnsMode AutoGenerateColumns
        {
            get { return (AutoGenerateColumnsMode)GetValue(AutoGenerateColumnsProperty); }
            set { SetValue(AutoGenerateColumnsProperty, value); }
        }

        /// <summary>
        /// Whether the DataGrid should keep the column it made for a field.
        /// </summary>
        private bool KeepsGeneratedColumn(string fieldName)
        {
            switch (AutoGenerateColumns)
            {
                case AutoGenerateColumnsMode.AddNew:
                    return Columns.GetColumnByFieldName(fieldName) == null;
                case AutoGenerateColumnsMode.KeepOld:
                    return Columns.Count == 0;
                default:
                    return false;
            }
        }

        private static void OnAutoGenerateColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DataGrid)d).SetValue(DataGrid.AutoGenerateColumnsProperty, (AutoGenerateColumnsMode)e.NewValue != AutoGenerateColumnsMode.None);
        }
    }
}
