// Stand-in for the DevExpress WinForms grid (DevExpress.XtraGrid): the vendor library can't be
// had here. A GridControl shows its DataSource in a plain WinForms DataGridView, one column per
// visible column of its main view, in visible order. Only what the project's code uses.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    public class GridControl : UserControl
    {
        /// <summary>
        /// Rows are drawn by a plain WinForms DataGridView with text columns only, unlike the
        /// XtraGrid, which draws its own views with editors, filtering and summaries.
        /// </summary>
        private readonly DataGridView table = new DataGridView();
        private BaseView mainView;
        private object dataSource;

        public GridControl()
        {
            ViewCollection = new ViewRepositoryCollection();
            table.Dock = DockStyle.Fill;
            table.AutoGenerateColumns = false;
            table.AllowUserToAddRows = false;
            table.RowHeadersVisible = false;
            Controls.Add(table);
        }

        public ViewRepositoryCollection ViewCollection { get; private set; }

        public BaseView MainView
        {
            get { return mainView; }
            set
            {
                mainView = value;
                if (mainView != null)
                {
                    mainView.GridControl = this;
                }
                RefreshDataSource();
            }
        }

        public object DataSource
        {
            get { return dataSource; }
            set
            {
                dataSource = value;
                RefreshDataSource();
            }
        }

        /// <summary>
        /// Lays the table out again from the main view's columns and options.
        /// </summary>
        public void RefreshDataSource()
        {
            // Grouping is ignored here: GroupedColumns and ShowGroupPanel never reach the table,
            // so rows always show ungrouped, whereas the XtraGrid groups rows by each column's
            // GroupIndex.
            table.Columns.Clear();
            var view = mainView as GridView;
            if (view != null)
            {
                foreach (GridColumn column in view.VisibleColumns)
                {
                    table.Columns.Add(new DataGridViewTextBoxColumn
                    {
                        Name = column.Name ?? column.FieldName,
                        HeaderText = column.Caption ?? column.FieldName,
                        DataPropertyName = column.FieldName,
                        Width = column.Width
                    });
                }
                table.ReadOnly = view.OptionsBehavior.ReadOnly || !view.OptionsBehavior.Editable;
            }
            table.DataSource = dataSource;
        }
    }

    public class ViewRepositoryCollection : List<BaseView>
    {
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public abstract class BaseView
    {
        public GridControl GridControl { get; set; }
        public string Name { get; set; }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public class GridView : BaseView
    {
        public GridView()
        {
            Columns = new GridColumnCollection();
            OptionsBehavior = new GridOptionsBehavior();
            OptionsView = new GridOptionsView();
        }

        public GridColumnCollection Columns { get; private set; }
        public GridOptionsBehavior OptionsBehavior { get; private set; }
        public GridOptionsView OptionsView { get; private set; }

        /// <summary>
        /// The columns the rows are grouped by, in grouping order.
        /// </summary>
        public List<GridColumn> GroupedColumns
        {
            get { return Columns.Where(c => c.GroupIndex >= 0).OrderBy(c => c.GroupIndex).ToList(); }
        }

        /// <summary>
        /// The columns shown, in display order.
        /// </summary>
        public List<GridColumn> VisibleColumns
        {
            get { return Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).ToList(); }
        }
    }

    public class GridOptionsBehavior
    {
        public bool Editable { get; set; } = true;
        public bool ReadOnly { get; set; }
    }

    public class GridOptionsView
    {
        public bool ShowGroupPanel { get; set; } = true;
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class GridColumn
    {
        private bool visible;
        private int visibleIndex = -1;

        public string Caption { get; set; }
        public string FieldName { get; set; }
        public string Name { get; set; }
        public int GroupIndex { get; set; } = -1;
        public int Width { get; set; } = 75;

        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                if (!value)
                {
                    visibleIndex = -1;
                }
            }
        }

        public int VisibleIndex
        {
            get { return visibleIndex; }
            set
            {
                visibleIndex = value;
                visible = value >= 0;
            }
        }
    }

    public class GridColumnCollection : List<GridColumn>
    {
    }
}
