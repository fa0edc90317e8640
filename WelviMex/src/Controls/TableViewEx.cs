using DevExpress.Xpf.Grid;
using System;

namespace WelviMex.Controls
{
    /// <summary>
    /// Tells of a change of the focused row before the screen takes it up; with Cancel set the
    /// old row stays focused.
    /// </summary>
    public class FocusedRowHandleChangingEventArgs : EventArgs
    {
        public int OldHandle { get; private set; }
        public int NewHandle { get; private set; }
        public bool Cancel { get; set; }
        public bool Handled { get; set; }

        public FocusedRowHandleChangingEventArgs(int oldHandle, int newHandle)
        {
            OldHandle = oldHandle;
            NewHandle = newHandle;
        }
    }

    /// <summary>
    /// A table view that asks FocusedRowHandleChanging before the focused row changes.
    /// </summary>
    public class TableViewEx : TableView
    {
        private bool restoring;

        public event FocusedRowHandleChangingEventHandler FocusedRowHandleChanging;

        public TableViewEx()
        {
            FocusedRowChanged += TableViewEx_FocusedRowChanged;
        }

        private void TableViewEx_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
        {
            if (restoring || Grid == null)
            {
                return;
            }
            var args = new FocusedRowHandleChangingEventArgs(Grid.FindRow(e.OldRow), Grid.FindRow(e.NewRow));
            FocusedRowHandleChanging?.Invoke(this, args);
            if (args.Cancel)
            {
                restoring = true;
                Grid.SelectedItem = e.OldRow;
                restoring = false;
            }
        }
    }
}
