/*
 * Turns the selection of group rows in a DevExpress GridControl into a bubbling routed event.
 * Setting the attached IsGroupSelectionEnabled property on a grid subscribes a static handler to
 * the grid's SelectionChanged. Each time the selection changes, the handler walks the selected row
 * handles and raises OnGroupSelection from the grid for each one that is a group row. Listeners
 * attach through AddOnGroupSelectionHandler on the grid or on any of its ancestors, and they
 * receive the grid and the group handle in GroupSelectionEventArgs.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Windows;
using System.Windows.Input;

namespace WelviMex.GridExtentions
{
    public class GridGroupSelector : DependencyObject
    {
        private static readonly DependencyProperty IsGroupSelectionEnabledProperty = DependencyProperty.RegisterAttached("IsGroupSelectionEnabled", typeof(Boolean), typeof(GridGroupSelector),
new PropertyMetadata(false, new PropertyChangedCallback(OnGroupSelectionChanged)));

        public static Boolean GetIsGroupSelectionEnabled(DependencyObject obj)
        {
            return (Boolean)obj.GetValue(IsGroupSelectionEnabledProperty);
        }

        public static void SetIsGroupSelectionEnabled(DependencyObject obj, Boolean value)
        {
            obj.SetValue(IsGroupSelectionEnabledProperty, value);
        }        
        public event GroupSelectionEventHandler OnGroupSelection
        {
            add { AddOnGroupSelectionHandler(this, value); }
            remove { RemoveOnGroupSelectionHandler(this, value); }
        }
        public delegate void GroupSelectionEventHandler(Object sender, GroupSelectionEventArgs e);
        public static readonly RoutedEvent OnGroupSelectionEvent = EventManager.RegisterRoutedEvent("OnGroupSelection", RoutingStrategy.Bubble, typeof(GroupSelectionEventHandler), typeof(GridGroupSelector));
        public static void AddOnGroupSelectionHandler(DependencyObject d, GroupSelectionEventHandler handler)
        {
            // Only a UIElement can hold routed event handlers, so any other object is skipped
            // without error.
            UIElement uie = d as UIElement;
            if (uie != null)
            {
                uie.AddHandler(OnGroupSelectionEvent, handler);
            }
        }
        public static void RemoveOnGroupSelectionHandler(DependencyObject d, GroupSelectionEventHandler handler)
        {
            UIElement uie = d as UIElement;
            if (uie != null)
            {
                uie.RemoveHandler(OnGroupSelectionEvent, handler);
            }
        }
        private static void OnGroupSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Targets that are not grids are ignored, so setting the property on another element
            // has no effect.
            if (!(d is GridControl))
                return;
            ((GridControl)d).SelectionChanged += Tv_SelectionChanged;
        }
        private static void Tv_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            GridControl grid = sender as GridControl;

            // The flag is read again here, so a grid whose property has since been set to false
            // raises no events.
            if (grid != null && GetIsGroupSelectionEnabled(grid))
            {
                // The wait cursor is restored in the finally block, so it returns to an arrow even
                // if a listener throws.
                Mouse.SetCursor(Cursors.Wait);
                try
                {
                    foreach (var selectedRow in grid.GetSelectedRowHandles())
                    {
                        if (grid.IsGroupRowHandle(selectedRow))
                        {
                            // The event is raised once per selected group row: with two groups
                            // selected, listeners run twice, each time with its own handle.
                            grid.RaiseEvent(new GroupSelectionEventArgs(OnGroupSelectionEvent, grid, selectedRow));
                        }
                        else
                        {
                            Console.WriteLine("not a group");
                        }
                    }

                }
                finally
                {
                    Mouse.SetCursor(Cursors.Arrow);
                }

            }
        }
        private static void SelectChild(GridControl grid, int groupRowHandle)
        {
            int rowCount = grid.GetChildRowCount(groupRowHandle);
            // BeginSelection and EndSelection bracket the loop so the grid applies all the child
            // selections as one update.
            grid.BeginSelection();
            for (int i = 0; i < rowCount; i++)
            {
                int rowHandle = grid.GetChildRowHandle(groupRowHandle, i);
                grid.SelectItem(rowHandle);
            }
            grid.EndSelection();
        }
    }
}
