/*
 * Hosts a filter dialog. At run time it adds one editing view to pnlFilterControls for each
 * displayed filter in the FilterModel, and each view binds directly to its filter object, so edits
 * change the model in place. Apply stores the model as a TAuxiliaryData record keyed by user and
 * filter name, then closes the owning window with DialogResult true. Cancel closes it with false
 * without saving.
 */
using Garrora;
using Garrora.ControlLibrary.Buttons;
using Garrora.Data;
using WelviMex.Controls_and_Objects;
using WelviMex.Controls_and_Objects.Models;
using WelviMex.Views.DBDesigner;
using System.Windows;
using System.Windows.Controls;

namespace WelviMex.Views.Filter
{
    /// <summary>
    /// Interaction logic for FilterControlBase.xaml
    /// </summary>
    public partial class FilterControlBase : UserControl
    {
        public FilterModel Model { get; set; }
        TAuxiliaryData SavedFilterData;
        public FilterControlBase(FilterModel model)
        {
            InitializeComponent();
            Model = model;
            // The views are built only here, so later changes to Model.Filters do not add or
            // remove views.
            if(!App.IsDesignMode)
                BuildFilters();
        }

        private void ApplySaveData()
        {
            // The lookup key is the Filter data type, the current user's ID and the model's
            // FilterName, so each user has a separate saved state per named filter.
            SavedFilterData = TAuxiliaryData.Get(TAuxiliaryData.eAuxiliaryDataType.Filter, TContext.Current.UserInfo.UserID, Model.FilterName);
            if (SavedFilterData != null)
            {
                // This replaces Model with a new object, and views already built stay bound to the
                // old filter objects.
                Model = FilterModel.Load(SavedFilterData.Data);
            }
        }

        private void SaveData()
        {
            SavedFilterData = TAuxiliaryData.Get(TAuxiliaryData.eAuxiliaryDataType.Filter, TContext.Current.UserInfo.UserID, Model.FilterName);
            if (SavedFilterData == null)
            {
                // With no existing record, a new one is created and Add is called before its
                // fields are filled. Update below then writes the data.
                SavedFilterData = new TAuxiliaryData();
                SavedFilterData.Add();
            }
            SavedFilterData.Data = Model.Save();
            SavedFilterData.DataType = TAuxiliaryData.eAuxiliaryDataType.Filter;
            SavedFilterData.Description = Model.FilterName;
            SavedFilterData.Update();
        }


        void BuildFilters()
        {
            // The order of Model.Filters sets the order of the views in the panel. Items with
            // IsDisplayed false stay in the model but get no view.
            foreach (FilterBaseModel item in Model.Filters)
            {
                if (item.IsDisplayed)
                {
                    // These are separate ifs, not else-if, so an item matching several filter
                    // types gets a view for each, and one matching none gets no view.
                    if (item is DateRangeFilter)
                    {
                        DateRangeFilterControl ctrl = new DateRangeFilterControl(item as DateRangeFilter);
                        pnlFilterControls.Children.Add(ctrl);
                    }
                    if (item is TypeCertificateFilter)
                    {
                        CertificateTypeFilterControl ctrl = new CertificateTypeFilterControl(item as TypeCertificateFilter);
                        pnlFilterControls.Children.Add(ctrl);
                    }
                    if (item is VoidCompleteCertificateFilter)
                    {
                        VoidCompleteFilterControl ctrl = new VoidCompleteFilterControl(item as VoidCompleteCertificateFilter);
                        pnlFilterControls.Children.Add(ctrl);
                    }
                    if (item is UsedCertificateFilter)
                    {
                        CertificateUsedFilterControl ctrl = new CertificateUsedFilterControl(item as UsedCertificateFilter);
                        pnlFilterControls.Children.Add(ctrl);
                    }

                    if (item is TemplateCategoryFilter)
                    {
                        TemplateCategoryFilterControl ctrl = new TemplateCategoryFilterControl(item as TemplateCategoryFilter);
                        pnlFilterControls.Children.Add(ctrl);
                    }
                    if (item is CertificateNumberOrderRefFilter)
                    {
                        CertificateNumberOrderRefFilterControl ctrl = new CertificateNumberOrderRefFilterControl(item as CertificateNumberOrderRefFilter);
                        pnlFilterControls.Children.Add(ctrl);
                    }
                    if (item is CertificateNumberUsedFilter)
                    {
                        CertificateNumberUsedFilterControl ctrl = new CertificateNumberUsedFilterControl(item as CertificateNumberUsedFilter);
                        pnlFilterControls.Children.Add(ctrl);
                    }
                    if (item is CertificateNumberPrefixFilter)
                    {
                        CertificateNumberPrefixFilterControl ctrl = new CertificateNumberPrefixFilterControl(item as CertificateNumberPrefixFilter);
                        pnlFilterControls.Children.Add(ctrl);
                    }
                    if (item is CertificateNumberFilter)
                    {
                        CertificateNumberFilterControl ctrl = new CertificateNumberFilterControl(item as CertificateNumberFilter);
                        pnlFilterControls.Children.Add(ctrl);
                    }
                    if (item is CertificateContractorRefFilter)
                    {
                        CertificateContractorRefFilterControl ctrl = new CertificateContractorRefFilterControl(item as CertificateContractorRefFilter);
                        pnlFilterControls.Children.Add(ctrl);
                    }
                }
            }
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            // The record is written before DialogResult is set, because on a modal window setting
            // DialogResult closes it.
            SaveData();
            Window ownerWindow = DBCanvas.FindParent<Window>(this);
            if (ownerWindow != null)
            {
                ownerWindow.DialogResult = true;
            }

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {

            // If no enclosing Window is found, the click does nothing. Edits already made through
            // the bound views remain in Model.
            Window ownerWindow = DBCanvas.FindParent<Window>(this);
            if (ownerWindow != null)
            {
                ownerWindow.DialogResult = false;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

            // This only resets the model; nothing is stored until Apply is clicked.
            Model.Reset();
        }
    }
}
