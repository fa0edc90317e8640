// Stand-in for DevExpress's WPF grid: the view's BeforeLayoutRefresh, raised before the grid's
// rows are replaced (a new ItemsSource) or re-sorted; a handler that sets Cancel keeps them.
using DevExpress.Xpf.Core;

namespace DevExpress.Xpf.Core
{
    public delegate void CancelRoutedEventHandler(object sender, CancelRoutedEventArgs e);
}

namespace DevExpress.Xpf.Grid
{
    public partial class DataViewBase
    {
        public event CancelRoutedEventHandler BeforeLayoutRefresh;

        /// <summary>
        /// False when a BeforeLayoutRefresh handler cancelled the refresh.
        /// </summary>
        internal bool RaiseBeforeLayoutRefresh()
        {
            var args = new CancelRoutedEventArgs();
            BeforeLayoutRefresh?.Invoke(this, args);
            return !args.Cancel;
        }
    }
}
