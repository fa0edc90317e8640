using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Controls;
using NorvaRo.BuildCertificate;
using NorvaRo.HelperWindow.Lookup;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static NorvaRo.BuildCertificate.Builder;

namespace NorvaRo.Controls
{
    /// <summary>
    /// Table of a certificate LIST property: a header, one CertTableRow per list row and one shared
    /// editor row that the row being edited shows. Rows can be added, reordered by dragging and
    /// given the table's actions from their right-click menu.
    /// </summary>
    public class CertTable : StackPanel, IHasBinding, IDisposable
    {
        public class TempValueStorage
        {
            public object Value { get; set; }
        }

        public enum eTableRowLinkerAction
        {
            Add,
            Remove
        }

        /// <summary>
        /// What a table hands the library item window: the item type (SourceData), the action it
        /// came from and what adds each chosen item to the table.
        /// </summary>
        public class LookupSourceObject
        {
            public object SourceData { get; set; }
            public TableAction TableAction { get; set; }
            public Action<TableAction, object> AddAction { get; set; }
        }

        public delegate void RowAddedHandler(string TableName, CertTable source);
        public delegate void PingRegisteredTablesHandler(string TableName, CertTable IgnoreTable);
        public delegate void RowChangedHandler(CertTable sender, CertTableRow selectedRow);
        public delegate CertLabel GetSummaryControlHandler(string controlname);
        public delegate void ManageLinkerHandler(LookupValue lookup, TempValueStorage original, TableRowObjectLinker linker, eTableRowLinkerAction action);

        public event RowAddedHandler OnRowAdded;
        public event LibraryItemCreator.OnRequestApplicationFormHandler OnActionRequested;
        public event RequestLookupWindowHandler OnRequestLookup;
        public event PingRegisteredTablesHandler OnPingRegisteredTables;
        public event RowChangedHandler OnRowChanged;
        public event GetSummaryControlHandler OnGetSummaryControl;
        public event ManageLinkerHandler OnManageLinker;

        public TableControl table;
        public Certificate parentCertificate;
        public Builder CertBuilder;
        public List<MenuItem> RightClickMenu = new List<MenuItem>();
        public Brush RowBackGroundBrush = Brushes.White;
        public Brush EditBackgroundBrush = Brushes.LightYellow;
        public int SelectedIndex = -1;
        public int SelectedColumnIndex;

        private readonly Panel parentPanel;
        private readonly PropertyMap columnMap;
        private readonly List<CertTableRow> rows = new List<CertTableRow>();
        private readonly StackPanel rowsPanel = new StackPanel();
        private Button addButton;
        private EditorRowDefinition editorRow;
        private CertTableRow editingRow;
        private OnCertRowLockHoverHandler lockHandler;
        private bool isLocked;

        public CertTable(Panel parent, GarroraProperty bindingProperty, PropertyMap columnMap, Certificate cert, TableControl tableDescriptor, Builder builder)
        {
            parentPanel = parent;
            TableValues = bindingProperty;
            this.columnMap = columnMap;
            parentCertificate = cert;
            table = tableDescriptor;
            CertBuilder = builder;
            Orientation = Orientation.Vertical;
            rowsPanel.AllowDrop = true;
            rowsPanel.Drop += RowsPanel_Drop;
        }

        /// <summary>
        /// The LIST property whose rows the table shows.
        /// </summary>
        public GarroraProperty TableValues { get; private set; }

        public string PropertyName
        {
            get { return table?.Binding?.PropertyName ?? TableValues?.PropertyName; }
        }

        public BaseControl ControlDescriptor
        {
            get { return table; }
        }

        public bool IsUnlockable
        {
            get { return table == null || table.IsUnlockable; }
        }

        private List<GarroraListRow> ListValues
        {
            get { return TableValues?.getValue() as List<GarroraListRow>; }
        }

        /// <summary>
        /// Lays out the header, the rows and (unless locked) the add button at the descriptor's
        /// place, and the table's actions as the rows' right-click menu.
        /// </summary>
        public void BuildView(TableControl tableDescriptor, bool locked)
        {
            table = tableDescriptor;
            isLocked = locked;
            Children.Clear();
            Width = table.RenderWidth;
            Canvas.SetLeft(this, table.RenderLocationX);
            Canvas.SetTop(this, table.RenderLocationY);

            var header = new StackPanel { Orientation = Orientation.Horizontal, Background = Brushes.WhiteSmoke };
            foreach (TableColumn column in table.VisibleColumns)
            {
                header.Children.Add(new Border
                {
                    BorderBrush = Brushes.LightGray,
                    BorderThickness = new Thickness(0d, 0d, 1d, 1d),
                    Width = GetColumnWidthFromParent(column.ColumnBinding.PropertyName),
                    Child = new TextBlock { Text = column.ColumnHeader ?? column.ColumnBinding.PropertyName, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap }
                });
            }
            Children.Add(header);
            Children.Add(rowsPanel);

            RightClickMenu.Clear();
            foreach (TableAction action in table.Actions)
            {
                if (action.ActionType == TableAction.eActionType.Seperator)
                {
                    continue;
                }
                var mi = new MenuItem { Header = action.Title, Tag = action };
                mi.Click += ActionMenu_Click;
                RightClickMenu.Add(mi);
            }

            addButton = new Button { Content = "Add Row", HorizontalAlignment = HorizontalAlignment.Left, IsEnabled = !locked };
            addButton.Click += (s, e) => AddRow();
            Children.Add(addButton);

            RefreshData();
        }

        private void ActionMenu_Click(object sender, RoutedEventArgs e)
        {
            var action = (sender as MenuItem)?.Tag as TableAction;
            if (action != null && OnActionRequested != null)
            {
                object result = null;
                if (action.ActionType != TableAction.eActionType.Library)
                {
                    // The row windows (sort, group, circuit wizard) work on the table's rows.
                    action.SourceData = ListValues;
                }
                if (OnActionRequested(action, ref result))
                {
                    RefreshData();
                }
            }
        }

        /// <summary>
        /// The bound list of rows (null while the table is unbound).
        /// </summary>
        public List<GarroraListRow> BackingData
        {
            get { return ListValues; }
        }

        /// <summary>
        /// Appends a row made from the list's type (or from the table's columns) and tells the
        /// tables bound to the same list.
        /// </summary>
        public void AddRow()
        {
            var row = CreateRow();
            if (row != null)
            {
                AddRow(row);
            }
        }

        /// <summary>
        /// A new row made from the list's type (or from the table's columns), not yet added; null
        /// while the table is unbound or locked.
        /// </summary>
        public GarroraListRow CreateRow()
        {
            if (ListValues == null || isLocked)
            {
                return null;
            }
            var row = new GarroraListRow();
            CertificateType type = parentCertificate?.Types.Find(o => o.TypeName == table.Binding.ListType);
            if (type != null)
            {
                row.BuildRowFromParent(type, null);
            }
            else
            {
                foreach (TableColumn column in table.VisibleColumns)
                {
                    row.RowProperties.Add(GarroraProperty.Create(column.ColumnBinding.PropertyName, column.ColumnBinding.DataType, column.ColumnBinding.DBObjectType));
                }
            }
            return row;
        }

        /// <summary>
        /// Appends the row to the bound list and tells the tables bound to the same list.
        /// </summary>
        public void AddRow(GarroraListRow row)
        {
            ListValues.Add(row);
            RefreshData();
            TableValues.RaisePropertyChanged();
            OnRowAdded?.Invoke(PropertyName, this);
        }

        /// <summary>
        /// Rebuilds the rows from the bound list.
        /// </summary>
        public void RefreshData()
        {
            foreach (CertTableRow row in rows)
            {
                row.Dispose();
            }
            rows.Clear();
            rowsPanel.Children.Clear();
            editingRow = null;
            var list = ListValues;
            if (list == null)
            {
                return;
            }
            foreach (GarroraListRow data in list)
            {
                var row = new CertTableRow(data, this, lockHandler, isLocked);
                rows.Add(row);
                rowsPanel.Children.Add(row);
            }
        }

        public void RefreshBinding()
        {
            RefreshData();
        }

        public void SetBinding(GarroraProperty bindingProperty)
        {
            TableValues = bindingProperty;
            RefreshData();
        }

        public GarroraProperty GetBinding()
        {
            return TableValues;
        }

        public void SetLocked(bool locked)
        {
            isLocked = locked;
            if (addButton != null)
            {
                addButton.IsEnabled = !locked;
            }
            if (locked)
            {
                SetAllRowState(CertTableRow.RowState.View);
            }
            foreach (CertTableRow row in rows)
            {
                row.IsLocked = locked;
            }
        }

        public void Lock()
        {
            SetLocked(true);
        }

        public void Unlock()
        {
            SetLocked(false);
        }

        public void setLockedMouseEvent(OnCertRowLockHoverHandler handler)
        {
            lockHandler = handler;
            foreach (CertTableRow row in rows)
            {
                row.SetMouseLockHandler(handler);
            }
        }

        public TableColumn GetColumnFromPropertyName(string propertyName)
        {
            return table.VisibleColumns.Find(o => o.ColumnBinding.PropertyName == propertyName);
        }

        public double GetColumnWidthFromParent(string propertyName)
        {
            TableColumn column = GetColumnFromPropertyName(propertyName);
            return column != null ? column.Width : 80d;
        }

        /// <summary>
        /// The editor of a cell: a tick box for BOOLEAN columns, else a text box.
        /// </summary>
        public FrameworkElement GetEditorFromType(TableColumn column, GarroraProperty property)
        {
            string name = column.ColumnBinding.PropertyName;
            FrameworkElement editor;
            if (column.ColumnBinding.DataType == "BOOLEAN")
            {
                var tick = new GarroraTickBox();
                tick.Binding = column.ColumnBinding;
                editor = CertTickBox.BuildTickBox(tick, property, name);
            }
            else
            {
                editor = new CertTextBoxControl(name, property, new TextBoxControl() { IsEditable = true });
            }
            editor.Width = GetColumnWidthFromParent(name);
            return editor;
        }

        /// <summary>
        /// The one editor row that the edited row shows; made on first use.
        /// </summary>
        public EditorRowDefinition GetEditorRow()
        {
            if (editorRow == null)
            {
                editorRow = new EditorRowDefinition(new StackPanel { Orientation = Orientation.Horizontal, Focusable = true });
                foreach (TableColumn column in table.VisibleColumns)
                {
                    FrameworkElement editor = GetEditorFromType(column, null);
                    var cell = new StackPanel();
                    cell.Children.Add(editor);
                    editorRow.AddVisual(new Border
                    {
                        BorderBrush = Brushes.LightGray,
                        BorderThickness = new Thickness(0d, 0d, 1d, 0d),
                        Width = GetColumnWidthFromParent(column.ColumnBinding.PropertyName),
                        Child = cell
                    });
                    if (editor is IHasBinding bound)
                    {
                        editorRow.Add(bound);
                    }
                }
            }
            return editorRow;
        }

        public void SetLogicalEditorParent(CertTableRow row)
        {
            editingRow = row;
        }

        public void SetAllRowState(CertTableRow.RowState state)
        {
            foreach (CertTableRow row in rows)
            {
                if (row.CurrentRowState != state)
                {
                    row.CurrentRowState = state;
                }
            }
        }

        /// <summary>
        /// Index of the row being edited (or holding the keyboard focus), -1 for none.
        /// </summary>
        public int GetFocusedIndex()
        {
            CertTableRow row = editingRow ?? rows.Find(o => o.IsKeyboardFocusWithin);
            return row == null ? -1 : rows.IndexOf(row);
        }

        public int GetFocusedIndex(CertTableRow row)
        {
            return rows.IndexOf(row);
        }

        public void SetFocusRow(CertTableRow row)
        {
            row.Focus();
        }

        public void RaiseRowChangedEvent(CertTableRow row)
        {
            OnRowChanged?.Invoke(this, row);
        }

        /// <summary>
        /// Selects the row showing the given data (as another table bound to the same list did);
        /// raiseEvent passes the change on.
        /// </summary>
        public void SetRow(GarroraListRow rowData, bool raiseEvent)
        {
            CertTableRow row = rows.Find(o => o.RowData == rowData);
            if (row == null)
            {
                return;
            }
            SelectedIndex = rows.IndexOf(row);
            SetFocusRow(row);
            if (raiseEvent)
            {
                RaiseRowChangedEvent(row);
            }
        }

        /// <summary>
        /// A value of the edited row changed: its view cells show it, the certificate takes it as
        /// a change and the other tables of the list are told.
        /// </summary>
        public void RowPropertyChangedHandler(GarroraProperty property)
        {
            editingRow?.RefrshData();
            TableValues?.RaisePropertyChanged();
            OnPingRegisteredTables?.Invoke(PropertyName, this);
        }

        public void SetupDrag()
        {
            rowsPanel.AllowDrop = !isLocked;
        }

        public void DoDragDrop(CertTableRow row, object source)
        {
            if (!isLocked)
            {
                DragDrop.DoDragDrop(row, row, DragDropEffects.Move);
                row.Background = null;
            }
        }

        /// <summary>
        /// A row dropped on another row moves to that row's place in the list.
        /// </summary>
        private void RowsPanel_Drop(object sender, DragEventArgs e)
        {
            var dragged = e.Data.GetData(typeof(CertTableRow)) as CertTableRow;
            DependencyObject target = e.OriginalSource as DependencyObject;
            while (target != null && !(target is CertTableRow))
            {
                target = VisualTreeHelper.GetParent(target);
            }
            var list = ListValues;
            if (dragged == null || !(target is CertTableRow targetRow) || targetRow == dragged || list == null)
            {
                return;
            }
            list.Remove(dragged.RowData);
            list.Insert(list.IndexOf(targetRow.RowData) + (rows.IndexOf(dragged) < rows.IndexOf(targetRow) ? 1 : 0), dragged.RowData);
            RefreshData();
            TableValues.RaisePropertyChanged();
            OnPingRegisteredTables?.Invoke(PropertyName, this);
        }

        public void Dispose()
        {
            foreach (CertTableRow row in rows)
            {
                row.Dispose();
            }
            rows.Clear();
            OnRowAdded = null;
            OnActionRequested = null;
            OnRequestLookup = null;
            OnPingRegisteredTables = null;
            OnRowChanged = null;
            OnGetSummaryControl = null;
            OnManageLinker = null;
        }
    }
}
