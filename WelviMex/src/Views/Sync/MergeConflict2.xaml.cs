#region Using

using System.Linq;
using System.Windows;
using WelviMex.Controls_and_Objects.MergeService;
using WelviMex.Controls_and_Objects.Models;
using DevExpress.Xpf.Grid;
using System.Collections.Generic;
using static Garrora.Skynet.Merge;
using NorvaRo;
using Garrora.Data;

#endregion

namespace WelviMex.Views.Sync
{
    /// <summary>
    /// Interaction logic for MergeConflict2.xaml
    /// </summary>
    public partial class MergeConflict2 : Garrora.ControlLibrary.Window.GarroraBaseWindow
    {

        #region Declarations

        public MergeProcessModel Model;
        public SyncReport<CertificateMergeData> report;
        /// <summary>
        /// show is true when at least one process item still has conflicts. The window passes
        /// itself so the caller can decide whether to display it.
        /// </summary>
        public delegate void WindowReadyToShowHandler(bool show, MergeConflict2 window);
        public event WindowReadyToShowHandler OnWindowReadyToShow;

        private int CurrentItemSelected = 0;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MergeConflict2"/> class.
        /// </summary>
        /// 

        public MergeConflict2()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Items that merged automatically and items committed by the user are both added to this
        /// report.
        /// </summary>
        public MergeConflict2(SyncReport<CertificateMergeData> report)
        {
            this.report = report;
            this.InitializeComponent();
        }
        #endregion


        /// <summary>
        /// The handlers are attached before Check() so that every event it raises reaches this
        /// window.
        /// </summary>
        public void Init(List<CertificateMergeData> processItems)
        {
            Model = new MergeProcessModel(processItems);
            Model.OnFinshedChecks += new MergeProcessModel.OnFinishedCheckingDuplicatesHandler(Model_OnFinshedChecks);
            Model.OnAutoMergeItem += new MergeProcessModel.OnAutoMergeItemHandler(Model_OnAutoMergeItem);
            Model.Check();
        }

        private void Model_OnAutoMergeItem(CertificateMergeData item)
        {
            // Any result other than Error counts as a success.
            if (item.Result != eUnqueueResult.Error)
                report.AddSuccess(item);
            else
                report.AddError(item);
        }

        private void Model_OnFinshedChecks()
        {
            // DataContext is set only after the checks finish, so the grids bind to the checked
            // items.
            DataContext = Model;
            gvMergeItems.BestFitColumns();
            // A check that failed part way is reported, as the items it did not reach are
            // neither merged nor offered.
            if (Model.CheckError != null)
                report?.AddOverallError(Model.CheckError.Message);
            
            // For example, items with 0, 2 and 1 conflicts give 3, and the window is offered for
            // display. If every item has 0 conflicts, show is false.
            int conflictsCount = Model.ProcessItems.Sum(o => o.Conflicts);

            OnWindowReadyToShow?.Invoke(conflictsCount > 0, this);
        }

        private void CheckMergeCommit()
        {
            // Commit is enabled only when every item is resolved. Until then, focus moves to the
            // next row so the user keeps working down the list.
            btnCommitMerge.IsEnabled = Model.ResolvedItems == Model.TotalItems;

            if (!btnCommitMerge.IsEnabled)
            {
                gvMergeItems.MoveNextRow();
            };
        }

        private void BtnTakeSelected_Click(object sender, RoutedEventArgs e)
        {
            //Get all the duplicates the user has chosen
            var duplicateList = gcFoundDuplicates.SelectedItem as DuplicateItem<TCompany>;

            //Get the selected item for this thing
            var chosenPostMergeItem = gcMergeItems.SelectedItem as PostProcessMergeItem;
            
            //Only make the switch if everyone's on top of it
            if (duplicateList != null && chosenPostMergeItem != null)
            {
                //first clear previous choices
                chosenPostMergeItem.DuplicateChecker.DuplicateList.ForEach(o => o.Selected = false);

                //Set the chosen one to replace
                duplicateList.Selected = true;

                // Clearing the other rows first leaves exactly one duplicate marked as selected
                // for this item.
                chosenPostMergeItem.OverrideReplaceID = duplicateList.Item.ID;
                chosenPostMergeItem.MergeStatus = PostProcessMergeItem.eMergeStatus.ReplaceWithExisting;
                chosenPostMergeItem.ResolutionChosen = true;

                //Now lets go through all the children of the same contact
                foreach (var mergeItem in Model.AllMergeItems)
                {
                    // The chosen item was already set above.
                    if (mergeItem == chosenPostMergeItem)
                        continue;

                    //If it has a contrary resolution dont touch it
                    if (!mergeItem.ResolutionChosen)
                    {
                        //The Key is that the contact link to company relationship is the same nothing to do with duplicate rules
                        if (chosenPostMergeItem.OriginatorDBGUID == mergeItem.OriginatorDBGUID &&
                            chosenPostMergeItem.OriginalPreviousAllocatedID == mergeItem.OriginalPreviousAllocatedID)
                        {

                            // The items filled in here become resolved, so a later Take Selected
                            // on another item will not overwrite them.
                            mergeItem.OverrideReplaceID = duplicateList.Item.ID;
                            mergeItem.MergeStatus = PostProcessMergeItem.eMergeStatus.ReplaceWithExisting;
                            mergeItem.ResolutionChosen = true;
                        }
                    }
                }

            }
            // This is raised even when no row was selected, so the bound count is always re-read.
            Model.RaisePropertyChanged("ResolvedItems");

      
            //Check that all the messages have been unblocked
            CheckMergeCommit();
        }

        private void ProcessSelctedIcons(PostProcessMergeItem selectedMergeItem, int companyTouse){
        }

        private void TableView_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
        {
            // The duplicates grid follows the focused row. With no row focused, the grid is
            // cleared.
            var item = e.NewRow as PostProcessMergeItem;
            if (item != null)
                gcFoundDuplicates.ItemsSource = item.DuplicateChecker.DuplicateList;
            else
                gcFoundDuplicates.ItemsSource = null;
        }

        private void BtnImport_Click(object sender, RoutedEventArgs e)
        {
            var selectedMergeItem = (gcMergeItems.SelectedItem as PostProcessMergeItem);
            if (selectedMergeItem == null)
                return;
            
            // Resetting the ID to 0 together with KeepDevice undoes an earlier Take Selected. Only
            // the selected item changes here. Related items are not updated, unlike Take Selected.
            selectedMergeItem.OverrideReplaceID = 0;
            selectedMergeItem.MergeStatus = PostProcessMergeItem.eMergeStatus.KeepDevice;
            selectedMergeItem.ResolutionChosen = true;
            

            var foundDuplicates = gcFoundDuplicates.ItemsSource as List<DuplicateItem<TCompany>>;
            if (foundDuplicates != null)
            foreach ( var item in foundDuplicates) {
                item.Selected = false;
            }
            Model.RaisePropertyChanged("ResolvedItems");
            CheckMergeCommit();
        }

        private void BtnCommitMerge_Click(object sender, RoutedEventArgs e)
        {
            bool Complete = true;

            //The first thing to do is check whether there has been a resolution for every merge item
            foreach (var mergeParent in Model.ProcessItems)
            {
                //Now go through the items needing special attention
                foreach (var mergeItem in mergeParent.ManualMergeItems)
                {
                    //Check that the user has actually chosen a resolution
                    if (!mergeItem.ResolutionChosen)
                    {
                        Complete = false;
                        // The break leaves only this parent's loop. Complete stays false, so the
                        // parents that remain cannot change the outcome.
                        break;
                    }
                }
            }

            if (Complete)
            {
                //Ok so first thing to do is make the special choice changes
                foreach (var mergeParent in Model.ProcessItems)
                {
                    // Each parent applies the item choices, then merges the certificate, then
                    // finalises the top-level data before it is reported. An error on one parent
                    // does not stop the rest from being committed. Parents with no conflicts
                    // were merged and reported by the duplicate check already.
                    if (mergeParent.Conflicts == 0)
                        continue;
                    mergeParent.ProcessMergeItems();
                    mergeParent.MergeCertificate();
                    mergeParent.FinaliseTopLevelMergeData();
                    if (mergeParent.Result != Garrora.Skynet.Merge.eUnqueueResult.Error)
                        report.AddSuccess(mergeParent);
                    else
                        report.AddError(mergeParent);
                }

                //Tell the parent things are good
                this.DialogResult = true;
            }
            else
                MessageBox.Show("Please choose a resolution for each of the conflicts first.", "Merge", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
    }
}
