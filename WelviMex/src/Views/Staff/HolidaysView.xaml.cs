/*
 * Lists one contact's holidays in a grid filtered by year, with create, edit and delete.
 * AllStaffHolidays is a copy of the contact's StaffVacations taken in Init. FilteredStaffHolidays
 * either shares that instance, for "Show All", or holds a new list of one year's entries built by
 * FilterSelection. Changes go to the stored record, the master list and the contact's collection
 * separately, so each action updates whichever of these it needs. The grid's double-click opens
 * the same window used for new holidays. Init must be called before any handler, because they all
 * read the stored contact.
 */
using Garrora;
using Garrora.Data;
using WelviMex.Views.Staff.Windows;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.WindowsUI;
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
    /// Interaction logic for HolidaysView.xaml
    /// </summary>
    public partial class HolidaysView : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        private TContact _Contact = null;

        /// <summary>
        /// Master list behind the grid; it is replaced only in Init, so handlers edit it in place.
        /// </summary>
        private ObservableCollection<TStaffVacation> _StaffHolidays;
        private TStaffVacation _SelectedHoliday = null;

        private ObservableCollection<TStaffVacation> _FilteredStaffHolidays = null;
        private ObservableCollection<string> _YearFilter = null;

        public ObservableCollection<TStaffVacation> AllStaffHolidays
        {
            get
            {
                return _StaffHolidays;
            }
            set
            {
                _StaffHolidays = value;
                OnPropertyChanged("AllStaffHolidays");
            }
        }

        public TStaffVacation SelectedHoliday
        {
            get
            {
                return _SelectedHoliday;
            }
            set
            {
                _SelectedHoliday = value;
                // Only enables or disables the delete button; the setter raises no change
                // notification.
                btn_Delete.IsEnabled = value != null;
            }
        }

        public ObservableCollection<TStaffVacation> FilteredStaffHolidays
        {
            get
            {
                return _FilteredStaffHolidays;
            }
            set
            {
                _FilteredStaffHolidays = value;
                OnPropertyChanged("FilteredStaffHolidays");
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

        public HolidaysView()
        {
            // Setting DataContext to the control itself lets bindings in the view find these
            // properties.
            this.DataContext = this;
            InitializeComponent();
        }

        public void Init(TContact contact)
        {
            _Contact = contact;
            // Copying means adds and removes on this list leave the contact's StaffVacations
            // unchanged.
            AllStaffHolidays = new ObservableCollection<TStaffVacation>(_Contact.StaffVacations);
            FilteredStaffHolidays = AllStaffHolidays;
            populateYearFilters();
            // By this point the handler is attached again, so selecting "Show All" triggers
            // FilterSelection.
            cb_yearFilter.SelectedItem = "Show All";
            
        }


        /// <summary>
        /// Populates the Dropdowns For the year filtering
        /// </summary>
        private void populateYearFilters()
        {
            // Detaching around the rebuild keeps FilterSelection, which needs a selected item,
            // from running on selection changes caused by the replacement.
            cb_yearFilter.SelectionChanged -= Cb_yearFilter_SelectionChanged;
            // Years are compared as strings, which sorts four-digit years in numeric order;
            // holidays starting in 2024 and 2022 give "2022", "2024", followed by "Show All".
            YearFilters = new ObservableCollection<string>((AllStaffHolidays.Select(a=> a.StartTime.Year.ToString()).Distinct()).OrderBy(o=>o).ToList());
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
        /// Filters The Holidays Based On The Selected Year
        /// </summary>
        private void FilterSelection(string year = "")
        {
            //Selecting the Item from the UI and then filtering the data
            if (cb_yearFilter.SelectedItem.ToString() == "Show All")
            {
                // With "Show All", the grid shows the master instance directly, so additions
                // appear at once.
                FilteredStaffHolidays = AllStaffHolidays;
            }
            else
            {
                // A selected "2024" keeps only holidays whose StartTime.Year is 2024, in a new
                // list separate from the master.
                FilteredStaffHolidays = new ObservableCollection<TStaffVacation>(AllStaffHolidays.ToList().FindAll(a => a.StartTime.Year.ToString() == cb_yearFilter.SelectedItem.ToString()));
            }
        }



        /// <summary>
        /// Performs the same delete steps as btn_Delete_Click, for a bar item rather than a button.
        /// </summary>
        private void bbi_DeleteItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            var item = GC_StaffHolidays.SelectedItem as TStaffVacation;

            if(item != null)
            {
                item.Delete();
                AllStaffHolidays.Remove(item);
                _Contact.StaffVacations.Remove(item);
                // Refiltering rebuilds a year-specific copy, which would otherwise still hold the
                // removed record.
                FilterSelection();
            }
        }

        private void btn_CreateNew_Click(object sender, RoutedEventArgs e)
        {
            var newItem = new TStaffVacation();
            newItem.UseINotifyPropertyChanged = true;

            newItem.ContactID = _Contact.ID;
            newItem.VacationDate = DateTime.Now;
            newItem.VacationDuration = TStaffVacation.eVacationDuration.AllDay;

            // Added before the window opens, so the window works on a record that already exists.
            newItem.Add();
            AllStaffHolidays.Add(newItem);

            var win = new StaffHolidayWindow(newItem, _Contact);
            win.Owner = App.Current.MainWindow;

            // A false result removes the new record from AllStaffHolidays; the contact's
            // StaffVacations is left as it was.
            if (win.ShowDialog() == false)
            {
                AllStaffHolidays.Remove(newItem);
            }
            else
            {
                // When the contact already holds the record, nothing is added again and the
                // filters are not rebuilt.
                if (!_Contact.StaffVacations.Contains(newItem))
                {
                    _Contact.StaffVacations.Add(newItem);
                    populateYearFilters();
                    // Choosing the new holiday's year and refiltering shows the grid for that year,
                    // even when that year was already selected.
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

        private void GC_StaffHolidays_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var item = GC_StaffHolidays.SelectedItem as TStaffVacation;
            if (item != null)
            {
                // Turned on before the record is handed to the edit window.
                item.UseINotifyPropertyChanged = true;
                var win = new StaffHolidayWindow(item, _Contact);
                win.Owner = App.Current.MainWindow;
                // Only an explicit false from the nullable result refreshes the grid; true or null
                // does nothing.
                if (win.ShowDialog() == false)
                {
                    GC_StaffHolidays.RefreshData();
                }
            }
        }

        private void btn_Delete_Click(object sender, RoutedEventArgs e)
        {
            var item = GC_StaffHolidays.SelectedItem as TStaffVacation;

            if (item != null)
            {
                // The record, the master list and the contact's collection are each updated, since
                // Init's copy links none of them.
                item.Delete();
                AllStaffHolidays.Remove(item);
                _Contact.StaffVacations.Remove(item);
                FilterSelection();
            }
        }
    }
}
