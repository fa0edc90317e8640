/*
 * Shows a grid of certificate records that the user picks from, and can attach the picked ones to
 * a reminder. The constructor loads the list at once, and Init reloads it after setting the IDs to
 * leave out and whether to show templates. Both paths go through GetAndRemoveExsistingCerts, which
 * builds the search, fetches the records and drops the excluded IDs before replacing
 * CertificateList. On OK, each selected row is reloaded in full and added to the reminder's linked
 * certificates, if a reminder was given.
 */
using Garrora.ControlLibrary.Window;
using Garrora.Data;
using Garrora.Data.X;
using Garrora.Search;
using DevExpress.Xpf.Grid;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace WelviMex.Views.Reminders
{
	public partial class SelectCertificatesWindow : GarroraBaseWindow, INotifyPropertyChanged
	{
		/// <summary>
		/// IDs removed from the fetched list; null means nothing is removed.
		/// </summary>
		private int[] _ExisitingCertIDs;
		private TCertificateReminder _Reminder;
		/// <summary>
		/// Stays false until Init sets it, so the constructor's load always lists non-templates.
		/// </summary>
		private bool _Templates;

		private ObservableCollection<XCertificateData> _CertificateList;

		public ObservableCollection<XCertificateData> CertificateList
		{
			get { return _CertificateList; }
			set
			{
				_CertificateList = value;
				OnPropertyChanged();
			}
		}

		public ObservableCollection<XCertificateData> SelectedCerts
		{
			get { return _SelectedCerts; }
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private ObservableCollection<XCertificateData> _SelectedCerts = new ObservableCollection<XCertificateData>();

		/// <summary>
		/// Picks from all certificates, for a caller that reads SelectedCerts once the dialog
		/// returns true.
		/// </summary>
		public SelectCertificatesWindow() : this(null, null)
		{
		}

		public SelectCertificatesWindow(int[] exisitingCertIDs, TCertificateReminder reminder)
		{
			_ExisitingCertIDs = exisitingCertIDs;
			_Reminder = reminder;

			DataContext = this;
			InitializeComponent();

			GetAndRemoveExsistingCerts();
		}

		private void GetAndRemoveExsistingCerts()
		{
			XCertificateData xCert = new XCertificateData();

			// Only the fields of the grid's visible columns are fetched, plus the colour field, so
			// a column made visible later in the XAML is fetched automatically.
			List<string> fields = GC_CertificateList.Columns.ToList().FindAll(col => col.Visible).Select(col => col.FieldName).ToList();
			fields.Add("BaseColourHex");

			TSearchCriteriaGroup searchGroup = new TSearchCriteriaGroup(eSearchLogicOperator.OR);
			TSearchCriteriaGroup sub_SerachGroup = new TSearchCriteriaGroup(eSearchLogicOperator.OR);

			if (_Templates)
			{
				searchGroup.Items.Add(new TSearchCriteriaItem("Is Template|(bool)|CertificateData|IsTemplate", eSearchOperator.EQUALS, true));
			}
			else
			{
				// Non-templates match IsTemplate false or null, ORed together in a subgroup, so
				// records that never set the flag are included.
				sub_SerachGroup.Items.Add(new TSearchCriteriaItem("Is Template|(bool)|CertificateData|IsTemplate", eSearchOperator.EQUALS, false));
				sub_SerachGroup.Items.Add(new TSearchCriteriaItem("Is Template|(bool)|CertificateData|IsTemplate", eSearchOperator.EQUALS, null));
				searchGroup.Items.Add(sub_SerachGroup);
			}

			// The result is keyed by certificate ID, which lets the exclusion loop remove entries
			// by key; removing an ID that is not present does nothing.
			Dictionary<int, XCertificateData> certs = xCert.GetDictionary<XCertificateData>(fields, searchGroup);

			if (_ExisitingCertIDs != null)
				foreach (int certId in _ExisitingCertIDs)
				{
					certs.Remove(certId);
				}

			CertificateList = new ObservableCollection<XCertificateData>(certs.Values.ToList());
		}

		/// <summary>
		/// Lists the certificates, or with templates true the templates, that none of the sync
		/// rows already names.
		/// </summary>
		public void Init(List<XContactSync> existingSyncs, bool templates)
		{
			// ForeignID of each sync row is taken as a certificate ID; a null list throws here.
			_ExisitingCertIDs = existingSyncs.Select(c => c.ForeignID).ToArray();
			_Templates = templates;

			GetAndRemoveExsistingCerts();
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			// When no reminder was given, this loop adds nothing.
			foreach (XCertificateData cert in GC_CertificateList.SelectedItems)
			{
				if (_Reminder != null)
				{
					// The grid row holds only the fetched fields, so the full certificate is read
					// by ID before linking.
					TCertificateData certData = new TCertificateData(cert.ID, TBase.DefaultReadOption);

					_Reminder.LinkedCertificates.Add(certData);
				}
			}

			// In WPF, setting DialogResult closes the dialog and makes ShowDialog return true.
			DialogResult = true;
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			// Closing without setting DialogResult makes ShowDialog return false.
			Close();
		}
	}
}
