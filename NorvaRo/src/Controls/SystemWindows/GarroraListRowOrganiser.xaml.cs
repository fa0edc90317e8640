/*
 * Lets the user reorder a list of GarroraListRow items by dragging rows within a ListBox. Init
 * binds the list and gives every ListBoxItem a style that wires up the mouse-down, drag-over and
 * drop handlers. Dragging starts from a row. Drag-over scrolls the list when the pointer is near
 * its top or bottom edge. Drop moves the dragged row within ListItems and refreshes the view. The
 * window returns no result object, so a caller sees the new order through the list it passed in
 * and through DialogResult.
 */
using Garrora.CertificateBuilder.Core;
using CertificateCore = Garrora.CertificateBuilder.Core.CertificateCore;
using NorvaRo.Controls.ApplicationWindows;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace NorvaRo.Controls.SystemWindows {
    /// <summary>
    /// Interaction logic for GarroraListRowOrganiser.xaml
    /// </summary>
    public partial class GarroraListRowOrganiser : Garrora.ControlLibrary.Window.GarroraBaseWindow, HelperWindow.Lookup.IResultHelperWindow {

        #region Properties

        #region SourceData

        /// <summary>
        /// This holds the same list reference that was passed to Init, so each reorder changes the
        /// caller's list in place.
        /// </summary>
        List<CertificateCore.GarroraListRow> ListItems = null;
        ApplicationWindows.ExternalCertificateFunctions externalFuncs = null;

        /// <summary>
        /// Initialise the window class
        /// </summary>
        /// <param name="sourceData"></param>
        /// <param name="externalFuncs"></param>
        /// <param name="showWindow"></param>
        public void Init(object sourceData, ApplicationWindows.ExternalCertificateFunctions externalFuncs, ref bool showWindow) {
            // Only a List<GarroraListRow> is bound. Any other input leaves ListItems null and the
            // ListBox without items.
            if (sourceData is IEnumerable && sourceData is List<CertificateCore.GarroraListRow>) {
                ListItems = sourceData as List<CertificateCore.GarroraListRow>;
                this.lstItems.ItemsSource = ListItems;

                // Each row is displayed through its Display property.
                this.lstItems.DisplayMemberPath = "Display";
            }
            this.externalFuncs = externalFuncs;

            // Add the events to deal with drag and drop
            Style itemContainerStyle = new Style(typeof(ListBoxItem));
            // AllowDrop makes every row a drop target. The handlers get the ListBoxItem as sender,
            // which listbox1_Drop casts directly.
            itemContainerStyle.Setters.Add(new Setter(ListBoxItem.AllowDropProperty, true));
            itemContainerStyle.Setters.Add(new EventSetter(ListBoxItem.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(this.s_PreviewMouseLeftButtonDown)));
            itemContainerStyle.Setters.Add(new EventSetter(ListBoxItem.DropEvent, new DragEventHandler(this.listbox1_Drop)));
            itemContainerStyle.Setters.Add(new EventSetter(ListBoxItem.DragOverEvent, new DragEventHandler(this.listbox1_DragOver)));
            lstItems.ItemContainerStyle = itemContainerStyle;
        }
        #endregion

        #endregion

        #region Constructor
        public GarroraListRowOrganiser() {
            InitializeComponent();
        }
        #endregion

        #region Methods

        #region Interface Implementation

        /// <summary>
        /// The result of the window
        /// </summary>
        public object Result {
            // This is always null. The reordered order lives in the list given to Init.
            get { return null; }
        }
        #endregion

        #region Drag and Drop Reorganise

        private void s_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (sender is ListBoxItem) {
                var item = sender as ListBoxItem;
                // The row object itself is the drag payload, so Drop can fetch it by its type.
                // DoDragDrop returns only when the drag ends, and the row is selected after that.
                DragDrop.DoDragDrop(item, item.DataContext, DragDropEffects.Move);
                item.IsSelected = true;
            }
        }


        /// <summary>
        /// Each DragOver event scrolls by 8 units while the pointer is within 25 units of an edge.
        /// For example, with a list height of 300, a pointer at Y=280 is past 275 and scrolls down.
        /// </summary>
        private void listbox1_DragOver(object sender, DragEventArgs e) {
            var srv = FindVisualChild<ScrollViewer>(lstItems);
            double tolerance = 25;
            double up_down_scroll_distance = 8;

            // Get current mouse position.
            System.Windows.Point mouse_pos = e.GetPosition(lstItems);

            if (mouse_pos.Y < tolerance) {
                // Get current scroll position.
                double verticalPos = srv.VerticalOffset;
                srv.ScrollToVerticalOffset(verticalPos - up_down_scroll_distance);
            } else if (mouse_pos.Y > (lstItems.ActualHeight - tolerance)) {
                // Get current scroll position.
                double verticalPos = srv.VerticalOffset;
                srv.ScrollToVerticalOffset(verticalPos + up_down_scroll_distance);
            }
        }

        /// <summary>
        /// This is a depth-first search that checks each child before descending into it. It
        /// returns the first match, or null if no descendant is of type T.
        /// </summary>
        public T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++) {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T)
                    return (T)child;
                else {
                    T childOfChild = FindVisualChild<T>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }



        private void listbox1_Drop(object sender, DragEventArgs e) {
            var droppedData = e.Data.GetData(typeof(CertificateCore.GarroraListRow)) as CertificateCore.GarroraListRow;
            var target = ((ListBoxItem)(sender)).DataContext as CertificateCore.GarroraListRow;

            int removedIdx = lstItems.Items.IndexOf(droppedData);
            int targetIdx = lstItems.Items.IndexOf(target);
            if (droppedData == null || removedIdx < 0)
                return;

            // When moving down, the row is inserted after the target first, so the original index
            // is unaffected. For example, dragging B onto D in A,B,C,D inserts at 4 to give
            // A,B,C,D,B, then removes index 1 to give A,C,D,B.
            if (removedIdx < targetIdx) {
                ListItems.Insert(targetIdx + 1, droppedData);
                ListItems.RemoveAt(removedIdx);
            } else {
                // Inserting at or before the original position shifts it right by one. For
                // example, dragging D (index 3) onto B gives A,D,B,C,D, and removing index 4
                // leaves A,D,B,C.
                int remIdx = removedIdx + 1;
                if (ListItems.Count + 1 > remIdx) {
                    ListItems.Insert(targetIdx, droppedData);
                    ListItems.RemoveAt(remIdx);
                }
            }

            // List<T> raises no change notifications, so the view must be refreshed by hand.
            lstItems.Items.Refresh();
        }
        #endregion

        #region Window Events

        private void GarroraPrimaryButton_Click(object sender, RoutedEventArgs e) {
            // Setting DialogResult closes a window opened with ShowDialog.
            this.DialogResult = true;
        }

        private void GarroraDefaultButton_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = false;
        }

        #endregion

        #endregion
    }
}
