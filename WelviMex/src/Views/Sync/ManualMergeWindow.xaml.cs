/*
 * Drives manual resolution of certificate merge conflicts. Init builds a MergeProcessModel, wires
 * its events and runs the check; items merged automatically go straight into the shared sync
 * report, and once the checks finish the window announces through OnWindowReadyToShow whether any
 * conflict needs a user. The merge card shows one process item at a time, navigated with wrapping
 * Prev and Next, and the merge item chosen on it feeds the duplicates grid. The keep and take
 * buttons record a resolution on that item, and Merge runs the remaining merges only after every
 * item has one, then reports each and closes with a true dialog result.
 */
using Garrora.ControlLibrary.Window;
using Garrora.Data;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static Garrora.Skynet.Merge;
using WelviMex.Controls_and_Objects.MergeService;
using Garrora.ControlLibrary.Buttons;
using NorvaRo;

namespace WelviMex.Views.Sync
{
    /// <summary>
    /// Interaction logic for ManualMergeWindow.xaml
    /// </summary>
    public partial class ManualMergeWindow : GarroraBaseWindow
    {
        /// <summary>
        /// Receives true when at least one conflict exists, so the caller can decide whether to
        /// show this window at all.
        /// </summary>
        public delegate void WindowReadyToShowHandler(bool show, ManualMergeWindow window);
        public event WindowReadyToShowHandler OnWindowReadyToShow;
        public MergeProcessModel Model;
        public SyncReport<CertificateMergeData> report;
        /// <summary>
        /// Zero-based index into Model.ProcessItems of the item shown on the merge card; Prev and
        /// Next wrap it around.
        /// </summary>
        private int CurrentItemSelected;
        /// <summary>
        /// Merge item last picked on the card; both resolution buttons do nothing while it is null.
        /// </summary>
        PostProcessMergeItem SelectedmergeItem;

        public ManualMergeWindow(SyncReport<CertificateMergeData> report)
        {
            this.report = report;
            InitializeComponent();
        }

        public void Init(System.Collections.Generic.List<CertificateMergeData> processItems)
        {
            Model = new MergeProcessModel(processItems);
            // Handlers are attached before Check so that events it raises are not missed.
            Model.OnFinshedChecks += this.Model_OnFinshedChecks;
            Model.OnAutoMergeItem += this.Model_OnAutoMergeItem;

            this.DataContext = Model;

            Model.Check();
        }

        private void Model_OnAutoMergeItem(CertificateMergeData item)
        {
            if (item.Result != eUnqueueResult.Rejected)
            {
                this.report.AddSuccess(item);
            }
            else
            {
                this.report.AddError(item);
            }
        }

        private void Model_OnFinshedChecks()
        {
            // Totals Conflicts over all process items, for example items with 0, 2 and 1 conflicts
            // give 3.
            var conflictCount = Model.ProcessItems.Sum(o => o.Conflicts);

            if (conflictCount > 0)
            {
                this.MergeCard.OnManualMergeItemSelected += MergeCard_OnManualMergeItemSelected;
                // The card handler is attached and the current card is shown only when conflicts
                // exist.
                this.setMergeCard(this.CurrentItemSelected);
            }

            if (this.OnWindowReadyToShow != null)
            {
                this.OnWindowReadyToShow(conflictCount > 0, this);
            }
        }

        private void setMergeCard(int index)
        {
            // Out-of-range indexes, including any index when the list is empty, leave the card
            // unchanged.
            if (index >= 0 && index < Model.ProcessItems.Count)
            {
                MergeCard.Init(Model.ProcessItems[index]);
                // One-based position for display, so index 0 shows as 1.
                this.Model.VisualIndex = index + 1;
            }
        }

        private void MergeCard_OnManualMergeItemSelected(PostProcessMergeItem item)
        {
            if (item != null)
            {
                SelectedmergeItem = item;
                gcFoundDuplicates.ItemsSource = item.DuplicateChecker.Duplicates;
            }
            else
            {
                gcFoundDuplicates.ItemsSource = null;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Model.Check();
        }

        #region KeepOriginalButton:

        private void BtnTakeSelected_Click(object sender, RoutedEventArgs e)
        {
            TCompany selected = this.gcFoundDuplicates.SelectedItem as TCompany;
            if (selected != null)
            {
                if (SelectedmergeItem != null)
                {
                    // The chosen existing record's ID becomes the replacement target for the
                    // selected merge item.
                    SelectedmergeItem.OverrideReplaceID = selected.ID;
                    SelectedmergeItem.MergeStatus = PostProcessMergeItem.eMergeStatus.ReplaceWithExisting;
                    SelectedmergeItem.ResolutionChosen = true;
                }
            }
        }
        #endregion

        private void GcManualMerge_MasterRowExpanding(object sender, RowAllowEventArgs e)
        {

        }

        private void BtnKeepOriginal_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedmergeItem != null)
            {
                // Zero clears any replacement ID picked earlier, so switching from take-selected
                // to keep-original leaves no stale target.
                SelectedmergeItem.OverrideReplaceID = 0;
                SelectedmergeItem.MergeStatus = PostProcessMergeItem.eMergeStatus.KeepDevice;
                SelectedmergeItem.ResolutionChosen = true;
            }
        }

        private void BtnMerge_Click(object sender, RoutedEventArgs e)
        {
            bool IsReadyForNextStep = true;

            foreach (CertificateMergeData item in Model.ProcessItems)
            {
                foreach (PostProcessMergeItem ppItem in item.ManualMergeItems)
                {
                    if (!ppItem.ResolutionChosen)
                    {
                        IsReadyForNextStep = false;
                        // Leaves only the inner loop; the flag stays false, so the rest of the
                        // outer scan cannot change the result.
                        break;
                    }
                }
            }

            if (IsReadyForNextStep)
            {
                // The order per item is process merge items, then merge the certificate, then
                // finalise, each step building on the one before. Items with no conflicts were
                // merged and reported by the duplicate check already.
                foreach (CertificateMergeData item in Model.ProcessItems)
                {
                    if (item.Conflicts == 0)
                        continue;
                    item.ProcessMergeItems();
                    item.MergeCertificate();
                    item.FinaliseTopLevelMergeData();

                    // we report the rejected, but it doesnt matter as they are now accepted anyway.
                    if (item.Result != eUnqueueResult.Rejected)
                    {
                        this.report.AddSuccess(item);
                    }
                    else
                    {
                        this.report.AddError(item);
                    }

                }

                // On a window shown with ShowDialog, this closes it and returns true to the
                // caller.
                this.DialogResult = true;
            }
            else
            {
                MessageBox.Show("Please choose a resolution for each of the conflicts first.", "Merge", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void BtnPrev_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentItemSelected - 1 > -1)
            {
                this.CurrentItemSelected--;
            }
            else
            {
                // Wraps to the last item: with 3 items, Prev from index 0 goes to index 2.
                this.CurrentItemSelected = this.Model.ProcessItems.Count - 1;
            }
            this.setMergeCard(this.CurrentItemSelected);
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentItemSelected + 1 < this.Model.ProcessItems.Count)
            {
                this.CurrentItemSelected++;
            }
            else
            {
                // Wraps to the first item: with 3 items, Next from index 2 goes to index 0.
                this.CurrentItemSelected = 0;
            }
            this.setMergeCard(this.CurrentItemSelected);
        }
    }
}
