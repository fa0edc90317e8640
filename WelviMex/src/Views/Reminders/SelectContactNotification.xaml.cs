/*
 * Lets the user pick one item from a contact's items, exposed through SelectedContactItem for the
 * window's bindings. OK closes the dialog with a true result, and Cancel closes it with false.
 */
using Garrora.ControlLibrary.Window;
using Garrora.Data;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace WelviMex.Views.Reminders
{
	/// <summary>
	/// Interaction logic for SelectContactNotification.xaml
	/// </summary>
	public partial class SelectContactNotification : GarroraBaseWindow, INotifyPropertyChanged
	{
		private ObservableCollection<TContactItem> _ContactItems;

		public ObservableCollection<TContactItem> ContactItems
		{
			get { return _ContactItems; }
		}

		private TContactItem _SelectedContactItem;

		public TContactItem SelectedContactItem
		{
			get { return _SelectedContactItem; }
			set { _SelectedContactItem = value; OnPropertyChanged(); }
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public SelectContactNotification(TContact contact)
		{
			// The items are copied into their own collection before InitializeComponent, so the
			// bindings find it. The property has no setter or change notification, so the list
			// must not be replaced later.
			_ContactItems = new ObservableCollection<TContactItem>(contact.ContactItems);
			DataContext = this;
			InitializeComponent();
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult already closes the dialog with a true result.
			base.DialogResult = true;
			Close();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
