/*
 * Builds and runs one row of a certificate table, showing each visible column as a read-only view
 * cell (a label, a tick/cross cell or a multi-state button) bound to the row's property of the
 * same name. Clicks, right presses and keyboard focus all go through SetRowEdit. SetRowEdit
 * returns every row to view, then sets this row to Edit. Edit borrows the parent table's single
 * shared editor row, rebinds its components to this row's properties and hooks their change events
 * to the parent. A right-button release builds a context menu of spelling fixes, clipboard
 * commands, the table's shared items and its type-adder actions. Dragging a text cell starts a
 * drag through the parent.
 */
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Controls;
using NorvaRo.BuildCertificate;
using static NorvaRo.BuildCertificate.Builder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace NorvaRo.Controls
{
    /// <summary>
    /// Plain data holder for one table column: its header text, the certificate property it binds
    /// to, its computed width and a text rotation value.
    /// </summary>
    public class CertTableColumn
    {
        public string ColumnHeader;
        public CertificateProperty ColumnBinding;
        public double CalculatedWidth;
        public int TextRotation;
    }

    /// <summary>
    /// One editor row: the horizontal panel that shows the editor cells and the list of bound
    /// editor components. The components are looked up by position (GetEditingCell) or by property
    /// name (SetRowBinding in CertTableRow).
    /// </summary>
    public class EditorRowDefinition
    {
        public StackPanel VisualRow { get; private set; }
        public GarroraListRow EditingRowData { get; set; }

        /// <summary>
        /// Filled through Add. GetEditingCell indexes this list directly, so an index outside it
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public List<IHasBinding> EditComponents { get; set; } =
            new List<IHasBinding>();

        public EditorRowDefinition(StackPanel editRow)
        {
            VisualRow = editRow;
        }

        public void Add(IHasBinding c)
        {
            EditComponents.Add(c);
        }

        public void AddVisual(UIElement c)
        {
            VisualRow.Children.Add(c);
        }

        public IHasBinding GetEditingCell(int index)
        {
            return EditComponents[index];
        }

        /// <summary>
        /// Records which row the editor is editing. CertTableRow calls it after the editor has been
        /// rebound and attached.
        /// </summary>
        internal void SetEditingRowData(GarroraListRow rowData)
        {
            EditingRowData = rowData;
        }

        /// <summary>
        /// Only combo boxes are reset, each to its first item. Other component types keep their
        /// current values.
        /// </summary>
        internal void Reset()
        {
            foreach (var item in EditComponents)
            {
                var cb = item as CertComboBox;
                if (cb != null)
                {
                    cb.SelectedIndex = 0;
                }
            }
        }
    }

    /// <summary>
    /// A table row, laid out as a StackPanel. It holds a bordered view row that is always built,
    /// and it gains the shared editor panel as a second child while it is in Edit state. It unhooks
    /// its own and its cells' mouse handlers on Dispose.
    /// </summary>
    public class CertTableRow : StackPanel, IDisposable
    {
        public enum RowState
        {
            View,
            Edit
        }

        private RowState _rowState;

        public bool IsLocked { get; set; }

        /// <summary>
        /// Every assignment, even of the same value, runs ToggleRowState and so rebinds the editor.
        /// Setting Edit on a locked row takes ToggleRowState's else branch and leaves the row in
        /// view.
        /// </summary>
        public RowState CurrentRowState
        {
            get { return _rowState; }
            set
            {
                _rowState = value;
                ToggleRowState();
            }
        }

        public GarroraListRow RowData { get; set; }
        /// <summary>
        /// Collects the row properties that got a view cell in Build. SetRowBinding looks editor
        /// bindings up here by name. Columns whose property is missing add nothing.
        /// </summary>
        private PropertyMap rowMap = new PropertyMap();


        public Border RowBorder
        {
            get { return _RowBorder; }
        }

        /// <summary>
        /// View cells in column order. Columns with no matching property get a placeholder label
        /// that is not added here. Positions in this list therefore line up with the view row's
        /// children only when every column found its property.
        /// </summary>
        private List<UIElement> RowViews = new List<UIElement>();
        private Border _RowBorder;
        private StackPanel ViewRow;
        private EditorRowDefinition EditRow;
        private CertTable parent;
        /// <summary>
        /// Pointer position at the last left press, measured with GetPosition(null). Tb_MouseMove
        /// measures drag distance from it.
        /// </summary>
        private Point mouseDownpoint = new Point(0, 0);


        public void SetRowBackColour(Brush b)
        {
        }

        /// <summary>
        /// Stores the callback and subscribes MouseEnter on each view cell only when the callback
        /// is non-null. The -= before += keeps repeated calls from adding duplicate subscriptions.
        /// Passing null unsubscribes nothing, but Element_MouseEnter then has no callback to call.
        /// </summary>
        public void SetMouseLockHandler(OnCertRowLockHoverHandler mouseEventHandler)
        {
            MouseOverEventCallback = mouseEventHandler;

            if (mouseEventHandler != null)
            {
                foreach (var control in this.RowViews)
                {
                    control.MouseEnter -= Element_MouseEnter;
                    control.MouseEnter += Element_MouseEnter;
                }
            }
        }

        /// <summary>
        /// Builds the lock package passed to the hover callback. When the sender is bound, the
        /// package gets the column found by the sender's property name, the current binding and the
        /// parent's editor factory. Otherwise only IsTable is set, and the callback still receives
        /// it.
        /// </summary>
        private void Element_MouseEnter(object sender, MouseEventArgs e)
        {
            var lp = new LockPackage()
            {
                IsTable = true
            };

            var o = sender as IHasBinding;

            if (o != null)
            {
                var column = parent.GetColumnFromPropertyName(o.PropertyName);
                lp.Binding = column.ColumnBinding;
                lp.Control = sender as System.Windows.Controls.Control;
                lp.Description = column.ColumnHeader;
                lp.TableColumn = column;
                lp.OriginalProperty = o.GetBinding();
                lp.CreateControlFunc = parent.GetEditorFromType;
            }

            if (MouseOverEventCallback != null)
            {
                MouseOverEventCallback(sender, lp);
            }
        }

        private OnCertRowLockHoverHandler MouseOverEventCallback { get; set; }

        /// <summary>
        /// Fields are set before Build runs because Build reads parent, IsLocked and RowData. The
        /// 1-pixel bottom border on _RowBorder draws the line between rows. SetMouseLockHandler
        /// comes after Build so that RowViews already holds the cells to subscribe.
        /// </summary>
        public CertTableRow(GarroraListRow row, CertTable parentTable, OnCertRowLockHoverHandler mouseEvents, bool IsLocked)
        {
            this.IsLocked = IsLocked;
            this.Focusable = true;
            RowData = row;
            parent = parentTable;
            this.MouseLeftButtonDown += CertTableRow_MouseLeftButtonDown;
            this.MouseLeftButtonUp += CertTableRow_MouseLeftButtonUp;
            this.MouseRightButtonDown += CertTableRow_MouseRightButtonDown;
            this.MouseRightButtonUp += CertTableRow_MouseRightButtonUp1;
            this.ContextMenuOpening += CertTableRow_ContextMenuOpening;
            this.GotFocus += CertTableRow_GotFocus;

            _RowBorder = new Border()
            {
                BorderThickness = new Thickness(0d, 0d, 0d, 1d),
                BorderBrush = Brushes.LightGray,
                MinHeight = 22d
            };

            ViewRow = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                MinHeight = 22d,
                Background = parent.RowBackGroundBrush
            };

            _RowBorder.Child = ViewRow;
            Children.Add(_RowBorder);

            Build();
            SetMouseLockHandler(mouseEvents);
        }

        /// <summary>
        /// Builds and opens a fresh context menu on each right-button release. It returns early
        /// when the table has no shared menu items, so no menu appears at all, even over a misspelt
        /// word.
        /// </summary>
        private void CertTableRow_MouseRightButtonUp1(object sender, MouseButtonEventArgs e)
        {
            if (parent.RightClickMenu == null || parent.RightClickMenu.Count <= 0) return;

            // Sets each shared item's header to match this row's data and detaches it from the
            // last menu, before it is added to the new one below.
            SetupContexTMenuBeforeShow(parent.RightClickMenu);

            var cm = new System.Windows.Controls.ContextMenu();
            cm.Tag = this;

            var tb = e.Source as CertTextBoxControl;
            // Spelling items are placed first only when the release came from a text cell and the
            // caret sits inside a spelling error. The counter inserts them in order at the top of
            // the new menu, ahead of the clipboard items added after.
            if (tb != null)
            {
                int characterPosition = tb.CaretIndex;
                int counter = 0;
                SpellingError spellingError = tb.GetSpellingError(characterPosition);
                if (spellingError != null)
                {
                    foreach (string suggestion in spellingError.Suggestions)
                    {
                        MenuItem item = new MenuItem();
                        item.Header = suggestion;
                        item.Command = EditingCommands.CorrectSpellingError;
                        item.CommandParameter = suggestion;
                        item.CommandTarget = tb;
                        cm.Items.Insert(counter, item);
                        counter++;
                    }
                    var ignoreSeparator = new Separator();
                    cm.Items.Insert(counter, ignoreSeparator);
                    counter++;

                    MenuItem ignoreAll = new MenuItem();
                    ignoreAll.Header = "Ignore All";
                    ignoreAll.Command = EditingCommands.IgnoreSpellingError;
                    ignoreAll.CommandTarget = tb;
                    cm.Items.Insert(counter, ignoreAll);
                    counter++;
                    // The misspelt word is cut from the text by the error's start and length. For
                    // example, with text "a qick fox" and the caret in "qick", the start is 2 and
                    // the length is 4, which gives "qick". That word is passed to the Add to
                    // dictionary item.
                    var textCorrect = tb.Text.Substring(tb.GetSpellingErrorStart(characterPosition),
                                                        tb.GetSpellingErrorLength(characterPosition));
                    MenuItem addToDictionary = new MenuItem();
                    addToDictionary.Header = "Add to dictionary";
                    addToDictionary.Command = EditingCommands.IgnoreSpellingError;
                    addToDictionary.Click += Builder.AddDict_Click;
                    addToDictionary.CommandParameter = textCorrect;
                    addToDictionary.CommandTarget = tb;
                    cm.Items.Insert(counter, addToDictionary);
                    counter++;
                    var sep = new Separator();
                    cm.Items.Insert(counter, sep);
                }

                cm.Items.Add(new MenuItem() { Command = ApplicationCommands.Cut, Header = "Cut", CommandTarget = tb });
                cm.Items.Add(new MenuItem() { Command = ApplicationCommands.Copy, Header = "Copy", CommandTarget = tb });
                cm.Items.Add(new MenuItem() { Command = ApplicationCommands.Paste, Header = "Paste", CommandTarget = tb });
                var sep2 = new Separator();
                cm.Items.Add(sep2);
            }

            // The shared items are measured and redrawn again because SetupContexTMenuBeforeShow
            // may have just changed their headers.
            foreach (var mi in parent.RightClickMenu)
            {

                {
                    mi.InvalidateMeasure();
                    mi.InvalidateVisual();
                    cm.Items.Add(mi);
                }
            }

            // Each type-adder action becomes a menu item tagged with its definition, which
            // ButtonAction_Click reads back.
            foreach (var actionDeffinition in parent.table.TypeAdderActions)
            {
                var i = new MenuItem()
                {
                    Header = actionDeffinition.MenuTitle,
                    Tag = actionDeffinition
                };

                i.Click += ButtonAction_Click;
                cm.Items.Add(i);
            }

            cm.IsOpen = true;
            e.Handled = true;
        }


        /// <summary>
        /// Finds the certificate's adder definition whose TypeAdderID matches the clicked action's
        /// AdderDefinitionID. It then asks the builder to open the adder window with the action's
        /// field mapping. The matching step is skipped silently when the tag, definition or builder
        /// is missing.
        /// </summary>
        private void ButtonAction_Click(object sender, RoutedEventArgs e)
        {
            var mi = sender as System.Windows.Controls.MenuItem;
            if (mi != null)
            {
                var cd = mi.Tag as TypeAdder;
                if (cd != null)
                {
                    var ct = parent.parentCertificate.TypeAdderDefinitions.Find(o => o.TypeAdderID == cd.AdderDefinitionID);
                    if (ct != null)
                    {
                        if (parent.CertBuilder != null)
                        {
                            // Takes the editor cell at the table's selected column as the starting
                            // property. When this row is not in edit, EditRow is null and a null
                            // binding is passed on.
                            IHasBinding OriginalProp = EditRow?.GetEditingCell(parent.SelectedColumnIndex);

                            // selected property of table row
                            parent.CertBuilder.RaiseReqestAdderWindow(ct, OriginalProp?.GetBinding(), cd.FieldMapping);
                        }
                    }
                }
            }
        }

        private void CertTableRow_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        /// <summary>
        /// Each tagged item compares the row's property text to the item's target value, ignoring
        /// case through ToLower. A mismatch, or a missing property, shows SetText and marks
        /// IsSetState true. A match shows UnSetText and marks it false. For example, with target
        /// "Yes" and row value "yes", the item shows UnSetText.
        /// </summary>
        private void SetupContexTMenuBeforeShow(List<System.Windows.Controls.MenuItem> menu)
        {
            foreach (var mi in menu)
            {
                var td = mi.Tag as TableContextMenuItem;
                if (td != null)
                {
                    var prop = RowData.GetPropertyValue(td.PropertyName);
                    if (prop != null)
                    {
                        if (prop.ToString().ToLower() != td.PropertyValue.ToLower())
                        {
                            mi.Header = td.SetText;
                            td.IsSetState = true;
                        }
                        else
                        {
                            mi.Header = td.UnSetText;
                            td.IsSetState = false;
                        }
                    }
                    else
                    {
                        mi.Header = td.SetText;
                        td.IsSetState = true;
                    }
                }

                // Detach the item from any context menu it is still attached to
                if (mi.Parent != null)
                {
                    var r = mi.Parent as System.Windows.Controls.ContextMenu;
                    if (r != null)
                    {
                        r.Items.Remove(mi);
                    }
                }
            }
        }

        private void CertTableRow_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (parent.RightClickMenu == null)
                return;

            SetupContexTMenuBeforeShow(parent.RightClickMenu);
        }

        /// <summary>
        /// Acts only when this row saw the left press (mousedown). It enters edit on the released
        /// element. Marking the event handled lets the label's handler run first and stops it
        /// bubbling to the row's own handler as well.
        /// </summary>
        private void CertTableRow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (mousedown)
            {
                mousedown = false;
                SetRowEdit(e.Source as UIElement);
                e.Handled = true;
            }
        }

        private bool mousedown;

        /// <summary>
        /// Records the press point and prepares the parent for a possible drag. Edit is entered on
        /// the release, so a press that turns into a drag is told apart by Tb_MouseMove's distance
        /// test.
        /// </summary>
        private void CertTableRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                mouseDownpoint = e.GetPosition(null);
                parent.SetupDrag();
                mousedown = true;
            }
        }

        /// <summary>
        /// Starts a drag once the pointer has moved more than 3 pixels from the press point with
        /// the left button still down. For example, a press at (10,10) and a move to (13,14) gives
        /// a distance of 5, which starts a drag. Only text cells subscribe to this handler, so
        /// drags start only from labels.
        /// </summary>
        private void Tb_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var position = e.GetPosition(null);
            var distance = Math.Sqrt((mouseDownpoint.X - position.X) * (mouseDownpoint.X - position.X)
               + (mouseDownpoint.Y - position.Y) * (mouseDownpoint.Y - position.Y));

            if (Mouse.LeftButton == MouseButtonState.Pressed && distance > 3 && mousedown)
            {
                this.Background = Brushes.LightGray;
                parent.DoDragDrop(this, e.Source);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Re-reads every bound view cell's value from its binding. Placeholder labels are not in
        /// RowViews and are skipped.
        /// </summary>
        public void RefrshData()
        {
            foreach (var item in RowViews)
            {
                if (item is IHasBinding)
                {
                    ((IHasBinding)item).RefreshBinding();
                }
            }
        }

        /// <summary>
        /// GotFocus bubbles up from child controls. The early return keeps focus moving inside the
        /// editor row from re-entering edit.
        /// </summary>
        private void CertTableRow_GotFocus(object sender, RoutedEventArgs e)
        {
            if (EditRow != null) return;

            parent.GetFocusedIndex();

            // On keyboard focus the second column is picked when the row has at least two
            // columns; otherwise no cell is picked.
            SetRowEdit(ViewRow.Children.Count > 1 ? ViewRow.Children[1] : null);
            e.Handled = true;
        }

        /// <summary>
        /// A right press puts the row into edit before the menu opens on release. That way EditRow
        /// is set when a type-adder action reads the selected cell.
        /// </summary>
        private void CertTableRow_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetRowEdit(e.Source as UIElement);
        }

        /// <summary>
        /// For each bound view cell, rebinds the editor component with the same property name to
        /// this row's property from rowMap, then refreshes it. Editor components with no matching
        /// view cell in this row keep their previous binding.
        /// </summary>
        private void SetRowBinding()
        {
            if (EditRow != null)
            {
                foreach (var c in RowViews)
                {
                    if (c is IHasBinding)
                    {
                        var t = ((IHasBinding)c);
                        var name = t.PropertyName;
                        var garroraProp = rowMap.PropertiesValues.Find(o => o.PropertyName == name);
                        var edit = EditRow.EditComponents.Find(o => o.PropertyName == name);
                        if (edit != null)
                        {
                            edit.SetBinding(garroraProp);
                            // Force refresh after binding
                            edit.RefreshBinding();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The shared editor panel may still be a child of the row edited before. A WPF element can
        /// have only one panel parent, so it must be removed before Children.Add.
        /// </summary>
        private void EnsureFreeFromParent(UIElement child)
        {
            var p = VisualTreeHelper.GetParent(child) as Panel;
            if (p != null)
            {
                p.Children.Remove(child);
            }
        }

        /// <summary>
        /// Subscribes the parent's change handler to each editor component's current binding.
        /// Removing it first prevents a double subscription if the row is re-entered.
        /// </summary>
        private void ConnectEventHandlers(EditorRowDefinition editRowDef)
        {
            if (editRowDef != null)
            {
                foreach (var edit in editRowDef.EditComponents)
                {
                    var binding = edit.GetBinding();
                    if (binding != null)
                    {
                        binding.OnPropertyChanged -= parent.RowPropertyChangedHandler;
                        binding.OnPropertyChanged += parent.RowPropertyChangedHandler;
                    }
                }
            }
        }

        private void DisconnectEventHandlers(EditorRowDefinition editRowDef)
        {
            if (editRowDef != null)
            {
                foreach (var edit in editRowDef.EditComponents)
                {
                    var binding = edit.GetBinding();
                    if (binding != null)
                    {
                        binding.OnPropertyChanged -= parent.RowPropertyChangedHandler;
                    }
                }
            }
        }

        /// <summary>
        /// Order matters in the edit branch. The old bindings are unhooked before the editor is
        /// rebound to this row, then the new bindings are hooked, and only then is the panel moved
        /// here and the view row hidden. The else branch shows the view row and unhooks the
        /// bindings, but does not remove the editor panel. The next row to enter edit detaches it
        /// through EnsureFreeFromParent.
        /// </summary>
        private void ToggleRowState()
        {
            if (CurrentRowState == RowState.Edit && !IsLocked)
            {
                DisconnectEventHandlers(EditRow);
                EditRow = parent.GetEditorRow();
                SetRowBinding();
                ConnectEventHandlers(EditRow);

                EnsureFreeFromParent(EditRow.VisualRow);
                Children.Add(EditRow.VisualRow);

                parent.SetLogicalEditorParent(this);
                EditRow.SetEditingRowData(RowData);

                ViewRow.Visibility = Visibility.Collapsed;
            }
            else
            {
                ViewRow.Visibility = Visibility.Visible;
                DisconnectEventHandlers(EditRow);
                EditRow = null;
            }
        }

        /// <summary>
        /// Has no effect for an unlocked row already in edit. For an unlocked row, it first returns
        /// all rows to view, which unhooks their editor bindings, then sets Edit.
        /// </summary>
        internal void SetRowEdit(UIElement viewElementSelected)
        {
            if (CurrentRowState != RowState.Edit && !IsLocked)
            {
                parent.SetAllRowState(RowState.View);
                CurrentRowState = RowState.Edit;

                EditRow.VisualRow.Background = (parent.EditBackgroundBrush);

                // The clicked element's position in RowViews picks the matching editor cell. If
                // the element is not a view cell, the index is -1 and no cell is focused.
                if (viewElementSelected != null)
                {
                    var index = RowViews.IndexOf(viewElementSelected);
                    if (index >= 0 && index < EditRow.VisualRow.Children.Count)
                    {
                        if (EditRow != null)
                        {
                            EditRow.VisualRow.Focus();

                            var cb = EditRow.VisualRow.Children[index] as Border;
                            if (cb != null)
                            {
                                cb.Focusable = true;

                                var sp = cb.Child as StackPanel;
                                if (sp != null && sp.Children.Count > 0)
                                {
                                    sp.Children[0].Focus();
                                    // Text boxes get the caret at the end of their text. Tick
                                    // boxes are flipped, so one click both enters edit and toggles
                                    // the value: unchecked becomes checked. A null (indeterminate)
                                    // state is left as is.
                                    if (sp.Children[0] is TextBox)
                                    {
                                        ((TextBox)sp.Children[0]).CaretIndex = ((TextBox)sp.Children[0]).Text.Length;
                                    }
                                    else if (sp.Children[0] is CertTickBox)
                                    {
                                        var v = ((CertTickBox)sp.Children[0]).IsChecked;
                                        if (v != null)
                                        {
                                            ((CertTickBox)sp.Children[0]).IsChecked = !(v.Value);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Selection and the row-changed event are raised after the editor is in place, so
                // listeners see this row as the one being edited.
                parent.SelectedIndex = parent.GetFocusedIndex();
                parent.RaiseRowChangedEvent(this);
            }
            else if (IsLocked)
            {
                // is locked, just broadcast events
                parent.SelectedIndex = parent.GetFocusedIndex(this);
                parent.SetFocusRow(this);
                parent.RaiseRowChangedEvent(this);
            }
        }

        private void RefreshRow()
        {
            foreach (var c in RowViews)
            {
                ((CertLabel)c).RefreshBinding();
            }
        }

        /// <summary>
        /// Linear search by exact, case-sensitive name. Returns the first match, or null when the
        /// row has no such property.
        /// </summary>
        private GarroraProperty GetProperty(string PropertyName)
        {
            for (int i = 0; i < RowData.RowProperties.Count(); i++)
            {
                var p = RowData.RowProperties[i];

                if (p.PropertyName == PropertyName)
                {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds one bordered cell per visible column, each sized by the parent's width for that
        /// property. A column whose property the row lacks gets a red placeholder. Editor type
        /// "MSB" gets a multi-state button. BOOLEAN columns get a tick/cross cell, locked when the
        /// row is locked. All others get a wrapping, clipped label with click and drag handlers.
        /// </summary>
        private void Build()
        {
            Orientation = Orientation.Horizontal;

            foreach (var column in parent.table.VisibleColumns)
            {
                double colWidth = parent.GetColumnWidthFromParent(column.ColumnBinding.PropertyName);

                Border innerBorder = new Border()
                {
                    BorderBrush = Brushes.LightGray,
                    BorderThickness = new Thickness(0d, 0d, 1d, 0d),
                    Width = colWidth
                };

                var cp = GetProperty(column.ColumnBinding.PropertyName);
                if (cp == null)
                {
                    System.Windows.Controls.Label l = new System.Windows.Controls.Label()
                    {
                        Width = parent.GetColumnWidthFromParent(column.ColumnBinding.PropertyName),
                        MinHeight = 22,
                        Background = Brushes.Red
                    };

                    innerBorder.Child = l;
                    ViewRow.Children.Add(innerBorder);
                    continue;
                }

                if (!string.IsNullOrWhiteSpace(column.EditorType) && column.EditorType == "MSB")
                {
                    rowMap.PropertiesValues.Add(cp);

                    var name = column.ColumnBinding.PropertyName;
                    var p = cp;

                    var controlClone = new MultiStateButton()
                    {
                        LookupDataSource = column.LookupListValueName
                    };
                    controlClone.Binding = column.ColumnBinding;
                    controlClone.RenderHeight = 22f;

                    CertMultiStateButton t = new CertMultiStateButton(name, p, controlClone, parent.parentCertificate,
                                                                        parent.CertBuilder, Brushes.Gray);

                    t.Width = parent.GetColumnWidthFromParent(cp.PropertyName);
                    t.Padding = new Thickness(1, 0, 1, 0);
                    t.BorderThickness = new Thickness(0, 0, 1, 0);
                    t.BorderBrush = Brushes.LightGray;

                    innerBorder.Child = t;
                    ViewRow.Children.Add(innerBorder);

                    RowViews.Add(t);
                }
                else if (column.ColumnBinding.DataType == "BOOLEAN")
                {
                    if (cp != null)
                    {
                        rowMap.PropertiesValues.Add(cp);
                        var name = cp.PropertyName;
                        var clone = new GarroraTickBox();
                        clone.Binding = column.ColumnBinding;

                        CellTickCross t = new CellTickCross(name, clone, this);
                        t.SetLocked(IsLocked);
                        t.SetBinding(cp);
                        t.Width = parent.GetColumnWidthFromParent(cp.PropertyName);
                        t.Padding = new Thickness(1d, 0d, 1d, 0d);
                        t.BorderThickness = new Thickness(0d, 0d, 1d, 0d);
                        t.BorderBrush = Brushes.LightGray;

                        innerBorder.Child = t;
                        ViewRow.Children.Add(innerBorder);

                        RowViews.Add(t);

                        t.Align();
                    }
                }
                else
                {
                    if (cp != null)
                    {
                        CertLabel t = new CertLabel(column.ColumnBinding.PropertyName, cp);
                        rowMap.PropertiesValues.Add(cp);
                        t.Width = parent.GetColumnWidthFromParent(cp.PropertyName);
                        t.MinHeight = 22d;
                        t.TextWrapping = TextWrapping.Wrap;
                        t.VerticalAlignment = VerticalAlignment.Top;
                        t.ClipToBounds = true;
                        t.MouseLeftButtonUp += CertTableRow_MouseLeftButtonUp;
                        t.MouseRightButtonUp += CertTableRow_MouseLeftButtonUp; //right button for context menu handling
                        t.MouseMove += Tb_MouseMove;
                        t.Padding = new Thickness(0d, 0d, 0d, 0d);
                        innerBorder.Child = t;
                        ViewRow.Children.Add(innerBorder);

                        RowViews.Add(t);
                    }
                }
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            RefreshRow();
        }

        /// <summary>
        /// Unsubscribes the row's mouse and focus handlers, unsubscribes and disposes label cells,
        /// and disposes tick/cross cells. Multi-state buttons are only dropped from the list.
        /// Clearing parent ends the row's link to its table.
        /// </summary>
        public void Dispose()
        {
            MouseLeftButtonDown -= CertTableRow_MouseLeftButtonDown;
            MouseRightButtonDown -= CertTableRow_MouseRightButtonDown;
            GotFocus -= CertTableRow_GotFocus;
            MouseLeftButtonUp -= CertTableRow_MouseLeftButtonUp;
            MouseRightButtonUp -= CertTableRow_MouseRightButtonUp1;

            for (int i = 0; i < RowViews.Count; i++)
            {
                var cl = RowViews[i] as CertLabel;
                if (cl != null)
                {
                    cl.MouseLeftButtonUp -= CertTableRow_MouseLeftButtonUp;
                    cl.MouseRightButtonUp -= CertTableRow_MouseLeftButtonUp;
                    cl.MouseMove -= Tb_MouseMove;
                    cl.Dispose();
                }
                else
                {
                    var cc = RowViews[i] as CellTickCross;
                    if (cc != null)
                    {
                        cc.Dispose();
                    }
                }
            }
            RowViews.Clear();
            parent = null;
        }
    }
}
