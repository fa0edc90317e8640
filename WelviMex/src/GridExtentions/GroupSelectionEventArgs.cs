/*
 * Event data for the group-selection routed event, carrying the grid that raised it and the handle
 * of the selected group row.
 */
using DevExpress.Xpf.Grid;
using System.Windows;

namespace WelviMex.GridExtentions
{
    public class GroupSelectionEventArgs : RoutedEventArgs
    {
        public GridControl Grid { get; private set; }

        public int GroupHandle { get; private set; }

        public GroupSelectionEventArgs(RoutedEvent rpoutedEvent, GridControl sender, int groupHandle)
            : base(rpoutedEvent)
        {
            Grid = sender;
            GroupHandle = groupHandle;
        }
    }
}
