using System.Windows;
using System.Windows.Controls;

namespace WelviMex.Views.Staff.Windows {
	using Garrora.Data;
	using Garrora.ControlLibrary.Window;
	using System.ComponentModel;
	using System;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// Interaction logic for StaffHolidayWindow.xaml
	/// </summary>
	public partial class StaffHolidayWindow:GarroraBaseWindow, INotifyPropertyChanged {
		private TContact _Contact;
		/*<summary>This is the holiday that is worked on</summary>*/
		private TStaffVacation _Holiday;
		public TStaffVacation Holiday {
			get { return this._Holiday; }
			set {
				this._Holiday = value;OnPropertyChanged("Holiday");
			}
		}
		private DateTime _StartDate;
		/*<summary>Start date of holiday</summary>*/
		public DateTime StartDate {
			get { return this._StartDate; }
			set {
				this._StartDate = value;OnPropertyChanged("StartDate");
			}
		}
		private DateTime _EndDate;
		/*<summary>End date of the holiday</summary>*/
		public DateTime EndDate {
			get { return this._EndDate; }
			set {
				this._EndDate = value;OnPropertyChanged("EndDate");
			}
		}
		/*<summary>Create new window for viewing single holiday.</summary>*/
		/*<param name="holiday">Holiday to view</param>*/
		/*<param name="contact">Staff member taking the holiday</param>*/
		public StaffHolidayWindow(TStaffVacation holiday,TContact contact) {
			this.Holiday = holiday;
			// A draft has no saved times yet, so it starts on today's date.
			if(holiday.IsDraft) {
				this.Holiday.StartTime = DateTime.Now;
				this.Holiday.EndTime = DateTime.Now;
			}
			// Only the date part is kept for the pickers. ApplyDates later adds the times from the
			// contact's working hours.
			this.StartDate = new DateTime(this.Holiday.StartTime.Year,this.Holiday.StartTime.Month,this.Holiday.StartTime.Day);
			this.EndDate = new DateTime(this.Holiday.EndTime.Year,this.Holiday.EndTime.Month,this.Holiday.EndTime.Day);
			this._Contact = contact;
			// The DataContext is set before InitializeComponent so the bindings find this window
			// as soon as they are created.
			this.DataContext = this;
			this.InitializeComponent();
		}
		public event PropertyChangedEventHandler PropertyChanged;
		/*<summary>Raise property changed on key name</summary>*/
		protected void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this,new PropertyChangedEventArgs(propertyName));
		#region Window Events
		/*<summary>Save any changes and close window</summary>*/
		private void btn_OK_Click(object sender,RoutedEventArgs e) {
			this.DialogResult = true;
			// ApplyDates runs before Update so the stored times carry the working-hour times for
			// the chosen duration. A date changed in the pickers counts as a change too, as it
			// lives only in this window until ApplyDates.
			if(this.Holiday.SomethingChanged || this.StartDate != this.Holiday.StartTime.Date || this.EndDate != this.Holiday.EndTime.Date) {
				this.ApplyDates();
				this.Holiday.Update();
			}
			this.Close();
		}
		/*<summary>Close window and revert any changes</summary>*/
		private void btn_Cancel_Click(object sender,RoutedEventArgs e) {
			this.DialogResult = false;
			if(this.Holiday.SomethingChanged) {
				// A draft that was added is cancelled outright. Any other changed holiday is
				// reloaded to drop the edits.
				if(this.Holiday.AddCalled && this.Holiday.IsDraft) this.Holiday.Cancel();
				else this.Holiday.Reload();
			}
			this.Close();
		}
		#endregion
		private void ComboBox_SelectionChanged(object sender,SelectionChangedEventArgs e) {
			var box = (ComboBox)sender;
			// SelectionChanged also fires while the initial binding fills the box. Skipping it
			// until the box is loaded keeps opening the window from rewriting the saved times.
			if(box.IsLoaded)
				this.ApplyDates();
		}
		/// <summary>
		/// The start date is joined to the start of the period and the end date to its end, with
		/// seconds set to zero. With work 08:30–17:00 and lunch 12:00–13:00, MORNING from the 3rd
		/// to the 5th gives the 3rd 08:30 to the 5th 12:00.
		/// </summary>
		public void ApplyDates() {
			switch(this.Holiday.VacationDuration) {
				case TStaffVacation.eVacationDuration.AllDay:
					this.Holiday.StartTime = new DateTime(this.StartDate.Year,this.StartDate.Month,this.StartDate.Day,this._Contact.WorkStartTime.Hour,this._Contact.WorkStartTime.Minute,0);
					this.Holiday.EndTime = new DateTime(this.EndDate.Year,this.EndDate.Month,this.EndDate.Day,this._Contact.WorkEndTime.Hour,this._Contact.WorkEndTime.Minute,0);
					break;
				case TStaffVacation.eVacationDuration.AM:
					this.Holiday.StartTime = new DateTime(this.StartDate.Year,this.StartDate.Month,this.StartDate.Day,this._Contact.WorkStartTime.Hour,this._Contact.WorkStartTime.Minute,0);
					this.Holiday.EndTime = new DateTime(this.EndDate.Year,this.EndDate.Month,this.EndDate.Day,this._Contact.LunchStartTime.Hour,this._Contact.LunchStartTime.Minute,0);
					break;
				case TStaffVacation.eVacationDuration.PM:
					this.Holiday.StartTime = new DateTime(this.StartDate.Year,this.StartDate.Month,this.StartDate.Day,this._Contact.LunchEndTime.Hour,this._Contact.LunchEndTime.Minute,0);
					this.Holiday.EndTime = new DateTime(this.EndDate.Year,this.EndDate.Month,this.EndDate.Day,this._Contact.WorkEndTime.Hour,this._Contact.WorkEndTime.Minute,0);
					break;
				default:
					this.Holiday.StartTime = new DateTime(this.StartDate.Year,this.StartDate.Month,this.StartDate.Day,this._Contact.WorkStartTime.Hour,this._Contact.WorkStartTime.Minute,0);
					this.Holiday.EndTime = new DateTime(this.EndDate.Year,this.EndDate.Month,this.EndDate.Day,this._Contact.WorkEndTime.Hour,this._Contact.WorkEndTime.Minute,0);
					break;
			}
		}
	}
}
