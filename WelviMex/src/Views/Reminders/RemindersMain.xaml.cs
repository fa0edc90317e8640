/*
 * A WPF user control that shows certificate reminders in a grid and lets the user filter them,
 * clear the filter, create a reminder and export the grid to an xlsx file. RefreshReminders is the
 * central path: it fetches reminders for a criteria group, replaces the bound Reminders collection
 * and updates the filter description panel. It can also restore the previous focus and selection.
 * ActiveFilterCriteria holds the current filter, shared by the buttons and RefreshRequest.
 */
using Garrora.Data.X;
using WelviMex.Models;
using WelviMex.Views.Filter;
using System;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using Garrora.Data;
using System.Linq;
using System.Windows.Input;
using Garrora.Search;
using Microsoft.Win32;
using System.IO;
using Core;

namespace WelviMex.Views.Reminders
{
    /// <summary>
    /// Interaction logic for RemindersMain.xaml
    /// </summary>
    public partial class RemindersMain : UserControl, INotifyPropertyChanged, IHasRefreshRequest
    {
        private ObservableCollection<XCertificateReminder> _Reminders;
        /// <summary>
        /// The setter swaps the whole collection and raises PropertyChanged, so bindings pick up
        /// each newly loaded list.
        /// </summary>
        public ObservableCollection<XCertificateReminder> Reminders
        {
            get { return _Reminders; }
            set
            {
                _Reminders = value;
                OnPropertyChanged(nameof(Reminders));
            }

        }

        /// <summary>
        /// Replaced by the filter dialog's result, set to null by the clear-search button, and
        /// reused by RefreshRequest.
        /// </summary>
        public TSearchCriteriaGroup ActiveFilterCriteria;
        private TSearchCriteriaGroup LastActiveFilterBeforeSearch;

        public RemindersMain()
        {
            InitializeComponent();
            // ReminderFilters.SearchCriteria is read only at run time, never in the designer.
            if (!App.IsDesignMode)
            {
                ActiveFilterCriteria = ReminderFilters.SearchCriteria;
            }
            // Bindings in the XAML resolve against the control itself, so they can reach
            // Reminders.
            this.DataContext = this;
        }

        //Load the list of reminders
        public void RefreshReminders(TSearchCriteriaGroup search, bool reselectCurrentItem = false)
        {
            int? focusedRow = null;
            XCertificateReminder currentlySelectedReminderModel = null;
            // Focus and selection are captured here because assigning Reminders below rebinds the
            // grid.
            if (reselectCurrentItem && ReminderListControl.GC_ReminderList.SelectedItem != null)
            {
                focusedRow = ReminderListControl.GC_ReminderList.View.FocusedRowHandle;
                currentlySelectedReminderModel = ReminderListControl.GC_ReminderList.SelectedItem as XCertificateReminder;
            }
            XCertificateReminder reminder = new XCertificateReminder();
            // Only the field names of visible grid columns are requested. For example, if only two
            // columns are visible, GetList is asked for just those two fields.
            List<string> requiredFields =
                ReminderListControl.GC_ReminderList.Columns.ToList().FindAll(col => col.Visible == true).Select(col => col.FieldName).ToList();

            List<XCertificateReminder> retReminders = null;

            retReminders = reminder.GetList<XCertificateReminder>(
                requiredFields
                , search
                , ""
                , null
                );
            Reminders = new ObservableCollection<XCertificateReminder>(retReminders);
            var description = ReminderFilters.FilterDescription;
            lbFilterDescription.Content = ReminderFilters.FilterDescription;
            // The panel is collapsed when the description is null or empty.
            filterPanel.Visibility = string.IsNullOrEmpty(description) ? Visibility.Collapsed : Visibility.Visible;

            // The saved row handle is restored first, then the saved item is selected.
            if (focusedRow.HasValue && currentlySelectedReminderModel != null)
            {
                ReminderListControl.GC_ReminderList.View.FocusedRowHandle = focusedRow.Value;
                ReminderListControl.GC_ReminderList.SelectedItem = currentlySelectedReminderModel;
            }
        }

        private void btnClearSearch_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ActiveFilterCriteria = null;
            RefreshReminders(ActiveFilterCriteria, true);
            // This runs after the refresh, so the panel stays hidden even though RefreshReminders
            // set its visibility from ReminderFilters.FilterDescription.
            filterPanel.Visibility = Visibility.Collapsed;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        //Open the filter window by passing in the static reminder filter model
        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            // The dialog edits the shared ReminderFilters model. Its criteria are applied only
            // when the dialog returns true.
            FilterWindow filter = new FilterWindow(ReminderFilters);
            if (filter.ShowDialog() == true)
            {
                LastActiveFilterBeforeSearch = ActiveFilterCriteria;
                ActiveFilterCriteria = filter.SearchCriteria;
                RefreshReminders(ActiveFilterCriteria, true);
            }
        }

        //Opens a new reminder window and passes a new reminder model to begin editing
        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            // Without the privilege, PrivilegeBox is shown instead and nothing is created.
            if (App.ApplicationContainer.HasPriv(Garrora.TConst.ePriv.CanCreateRemindersCertificate))
            {
                // A new record starts enabled, due one year from now. Add() is called before the
                // edit window opens.
                var _Reminder = new Garrora.Data.TCertificateReminder();
                _Reminder.ReminderDueDate = DateTime.Now.AddYears(1);
                _Reminder.ReminderEnabled = true;
                _Reminder.UseINotifyPropertyChanged = true;
                _Reminder.Add();
                ReminderWindow w = new ReminderWindow(new CertificateReminderModel(_Reminder));
                if (w.ShowDialog() == true)
                {
                    // The reload uses ReminderFilters.SearchCriteria rather than
                    // ActiveFilterCriteria and skips reselection. The new record is then located
                    // by its ID and selected.
                    RefreshReminders(ReminderFilters.SearchCriteria, false);
                    if (_Reminder != null && _Reminder.ID > 0)
                    {
                        var reminder = this.Reminders.FirstOrDefault(c => c.ID == _Reminder.ID);
                        SelectInGrid(reminder);
                    }
                }
                // Called whether or not the edit dialog was accepted.
                App.ApplicationContainer.PromptReminderWindow();
            }
            else
            {
                App.ApplicationContainer.PrivilegeBox(Garrora.TConst.ePriv.CanCreateRemindersCertificate, "https://redirect.vendor.example/37/");
            }
        }

        //Select the newly added reminder in the grid
        private void SelectInGrid(XCertificateReminder reminder)
        {
            // FindRow gives the grid's handle for the item. That handle becomes the focused row,
            // and the item is then selected.
            var rowHandle = ReminderListControl.GC_ReminderList.FindRow(reminder);
            ReminderListControl.GC_ReminderList.View.FocusedRowHandle = rowHandle;
            ReminderListControl.GC_ReminderList.SelectedItem = reminder;
        }

        public void RefreshRequest()
        {
            // The reload keeps the current filter and tries to keep the current selection.
            RefreshReminders(ActiveFilterCriteria, true);
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            var saveFileDialog = new SaveFileDialog();
            // The save dialog lists only .xlsx files.
            saveFileDialog.Filter = "Excel Files (*.xlsx)|*.xlsx";
            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    ReminderListControl.GC_ReminderList.View.ExportToXlsx(saveFileDialog.FileName);
                    // The exported file is opened only if it exists on disk after the export.
                    if (File.Exists(saveFileDialog.FileName))
                    { cUtils.ShellFile(saveFileDialog.FileName); }
                }
                catch
                { }
            }
        }
    }
}
