/*
 * Shows one certificate's merge data in a grid card and reports each newly focused grid row to
 * subscribers. Init supplies the data through DataContext, and the table view's focus change
 * raises OnManualMergeItemSelected.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Core;
using WelviMex.Controls_and_Objects.MergeService;

namespace WelviMex.Views.Sync
{
    /// <summary>
    /// Interaction logic for MergeItemCard.xaml
    /// </summary>
    public partial class MergeItemCard : UserControl
    {
        public delegate void OnManualMergeItemSelectedHandler(PostProcessMergeItem item);
        public MergeItemCard()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Call this before the card is shown, because its bindings read from the DataContext set
        /// here.
        /// </summary>
        public void Init(CertificateMergeData mergeItem)
        {
            DataContext = mergeItem;
        }

        private void TableView_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
        {
            // Rows that are not a PostProcessMergeItem, or having no focused row, give a null
            // item, which is still passed to subscribers.
            var item = e.NewRow as PostProcessMergeItem;
            this.OnManualMergeItemSelected?.Invoke(item);
        }

        public event OnManualMergeItemSelectedHandler OnManualMergeItemSelected;
    }
}
