/*
 * Shows one contact's staff absences in a grid with a year filter, and lets the user create, edit
 * and delete them. Init copies the contact's absences into AllStaffAbsenteeisms, the master list.
 * FilteredStaffAbsenteeisms is either that same instance, for "Show All", or a separate copy
 * holding one year's entries. FilterSelection rebuilds it when the year selection changes or the
 * list is edited. Create and delete keep the stored record, the master list and the contact's own
 * StaffAbsenteeism collection in step. Init must run before any handler, since they all use the
 * contact it stores.
 */
using Garrora;
using Garrora.Data;
using WelviMex.Views.Staff.Windows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelviMex.Views.Staff
{
    /// <summary>
    /// Interaction logic for AbsenteeismsView.xaml
    /// </summary>
    public partial class AbsenteeismsView : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        private TContact _Contact = null;
        /// <summary>
        /// Master list of the contact's absences. While "Show All" is selected,
        /// FilteredStaffAbsenteeisms points at this same instance.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<TStaffAbsent> _AllStaffAbsenteeisms;
        private ObservableCollection<TStaffAbsent> _FilteredStaffAbsenteeisms = null;
        private TStaffAbsent _SelectedAbsent = null;
        private ObservableCollection<string> _YearFilter = null;



        public ObservableCollection<TStaffAbsent> AllStaffAbsenteeisms
        {
            get
            {
                return _AllStaffAbsenteeisms;
            }
            set
            {
                _AllStaffAbsenteeisms = value;
                OnPropertyChanged("AllStaffAbsenteeisms");
            }
        }

        public ObservableCollection<TStaffAbsent> FilteredStaffAbsenteeisms
        {
            get
            {
                return _FilteredStaffAbsenteeisms;
            }
            set
            {
                _FilteredStaffAbsenteeisms = value;
                OnPropertyChanged("FilteredStaffAbsenteeisms");
            }
        }


        public TStaffAbsent SelectedAbsent
        {
            get
            {
                return _SelectedAbsent;
            }
            set
            {
                _SelectedAbsent = value;
                // Only toggles the delete button; no change notification is raised for the new
                // selection.
                btn_Delete.IsEnabled = value != null;
            }
        }

        public ObservableCollection<string> YearFilters
        {
            get { return _YearFilter; }
            set
            {
                _YearFilter = value;
                OnPropertyChanged("YearFilters");
            }
        }

        public AbsenteeismsView()
        {
            // The control is its own DataContext, so bindings in the view resolve against these
            // properties.
            this.DataContext = this;
            InitializeComponent();
        }

        public void Init(TContact contact)
        {
            _Contact = contact;
            // This is a copy of the contact's collection, so later adds and removes here do not
            // reach the contact; create and delete therefore update both.
            AllStaffAbsenteeisms = new ObservableCollection<TStaffAbsent>(_Contact.StaffAbsenteeism);
            FilteredStaffAbsenteeisms = AllStaffAbsenteeisms;
            populateYearFilters();
            // Set after populateYearFilters has reattached the handler, so this selection runs
            // FilterSelection.
            cb_yearFilter.SelectedItem = "Show All";
        }


        /// <summary>
        /// Populates the Dropdowns For the year filtering
        /// </summary>
        private void populateYearFilters()
        {
            // The handler is detached while the list is replaced, so a selection change raised by
            // the rebuild does not reach FilterSelection, which needs a selected item.
            cb_yearFilter.SelectionChanged -= Cb_yearFilter_SelectionChanged;
            // Takes the distinct StartTime years as text, sorted as strings, which matches numeric
            // order for four-digit years. Absences in 2023, 2021 and 2023 give "2021", "2023", and
            // then "Show All" is appended last.
            YearFilters = new ObservableCollection<string>((AllStaffAbsenteeisms.Select(a => a.StartTime.Year.ToString()).Distinct()).OrderBy(o => o).ToList());
            YearFilters.Add("Show All");
            cb_yearFilter.SelectionChanged += Cb_yearFilter_SelectionChanged;
        }

        /// <summary>
        /// A Filtering Event 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cb_yearFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FilterSelection();
        }

        /// <summary>
        /// Filters The Absences Based On The Selected Year
        /// </summary>
        private void FilterSelection(string year = "")
        {
            //Selecting the Item from the UI and then filtering the data
            if (cb_yearFilter.SelectedItem.ToString() == "Show All")
            {
                // Shares the master instance, so items added to it appear without refiltering.
                FilteredStaffAbsenteeisms = AllStaffAbsenteeisms;
            }
            else
            {
                // Builds a separate copy that matches the selected text; with "2022" selected,
                // only entries whose StartTime.Year is 2022 remain. Later removals from the master
                // list need another call here.
                FilteredStaffAbsenteeisms = new ObservableCollection<TStaffAbsent>(AllStaffAbsenteeisms.ToList().FindAll(a => a.StartTime.Year.ToString() == cb_yearFilter.SelectedItem.ToString()));
            }
        }


        private void GC_StaffAbsenteeism_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var item = GC_StaffAbsenteeism.SelectedItem as TStaffAbsent;
            if(item != null)
            {
                // Set before the edit window receives the record.
                item.UseINotifyPropertyChanged = true;
                var win = new StaffAbsentWindow(item, _Contact);
                win.Owner = App.Current.MainWindow;
                // ShowDialog returns a nullable bool; only an explicit false redraws the grid, and
                // null takes no action.
                if(win.ShowDialog() == false)
                {
                    GC_StaffAbsenteeism.RefreshData();
                }
            }    
        }

        private void btn_CreateNew_Click(object sender, RoutedEventArgs e)
        {
            var newItem = new TStaffAbsent();
            newItem.UseINotifyPropertyChanged = true;

            newItem.ContactID = _Contact.ID;
            newItem.AbsentDate = DateTime.Now;
            newItem.AbsentDuration = TStaffAbsent.eAbsentDuration.AllDay;

            // The record is added before the dialog opens, so a false result deletes it again
            // below.
            newItem.Add();
            AllStaffAbsenteeisms.Add(newItem);

            var win = new StaffAbsentWindow(newItem, _Contact);
            win.Owner = App.Current.MainWindow;

            if (win.ShowDialog() == false)
            {
                newItem.Delete();
                AllStaffAbsenteeisms.Remove(newItem);
            }
            else
            {
                // When the record is already in the contact's collection, the refresh is skipped,
                // which avoids a duplicate entry.
                if (!_Contact.StaffAbsenteeism.Contains(newItem))
                {
                    _Contact.StaffAbsenteeism.Add(newItem);
                    populateYearFilters();
                    // Selecting the new item's year and refiltering shows the grid for that year
                    // with the new absence, even when that year was already selected.
                    cb_yearFilter.SelectedItem = newItem.StartTime.Year.ToString();
                    FilterSelection();
                }
            }
        }

        /// <summary>
        /// INotifyPropertyChanged declarations
        /// </summary>
        #region INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion

        private void btn_Delete_Click(object sender, RoutedEventArgs e)
        {
            var item = GC_StaffAbsenteeism.SelectedItem as TStaffAbsent;
            if (item != null)
            {
                // Deletes the record and removes it from both lists; FilterSelection then rebuilds
                // the year copy, which does not see removals from the master list.
                item.Delete();
                AllStaffAbsenteeisms.Remove(item);
                _Contact.StaffAbsenteeism.Remove(item);
                FilterSelection();
            }
        }

      
    }
}
