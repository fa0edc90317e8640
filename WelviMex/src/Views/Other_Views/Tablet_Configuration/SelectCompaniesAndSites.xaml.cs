/*
 * Lists sites for syncing to an engineer's tablet, leaving out those already synced to that
 * engineer. The constructor fills Addresses with no sites excluded, and init then reloads it,
 * dropping each address whose Grouping matches the ForeignGrouping of one of the engineer's
 * existing syncs. Setting Addresses raises PropertyChanged, and the window is its own DataContext,
 * so bound views show each reload. OK and Cancel only set DialogResult.
 */
using Garrora.ControlLibrary.Window;
using Garrora.Data.X;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace WelviMex.Views.Other_Views.Tablet_Configuration
{
    /// <summary>
    /// Picks the companies' sites to sync to an engineer's tablet: every site whose grouping is
    /// not synced to the engineer yet. OK returns true with the picked sites in SelectedAddresses.
    /// </summary>
    public partial class SelectCompaniesAndSites : GarroraBaseWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Replaced whole on each load rather than edited, so only the setter's change notice tells
        /// bindings about new contents.
        /// </summary>
        private ObservableCollection<XAddress> _Addresses;
        private readonly ObservableCollection<XAddress> _SelectedAddresses = new ObservableCollection<XAddress>();

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<XAddress> Addresses
        {
            get { return _Addresses; }
            set { _Addresses = value; OnPropertyChanged(); }
        }

        public ObservableCollection<XAddress> SelectedAddresses
        {
            get { return _SelectedAddresses; }
        }

        public SelectCompaniesAndSites()
        {
            // Set before InitializeComponent so the bindings built there resolve against this
            // window.
            DataContext = this;
            InitializeComponent();

            // With no syncs, the filter excludes nothing, so every site shows until init is
            // called.
            LoadAddresses(new List<XContactSync>());
        }

        /// <summary>
        /// Names the engineer in the title and leaves out the sites already synced to them.
        /// </summary>
        public void init(string engineerName, List<XContactSync> existingSyncs)
        {
            Title = string.Format("Select Companies and Sites for {0}", engineerName);
            // Replaces the list loaded by the constructor, so init must run before the window is
            // shown for the exclusions to apply.
            LoadAddresses(existingSyncs);
        }

        private void LoadAddresses(List<XContactSync> existingSyncs)
        {
            XAddress p = new XAddress();
            List<string> fields = new List<string>
            {
                XBase.GetPropertyName(() => p.CompanyName),
                XBase.GetPropertyName(() => p.Description)
            };

            // The cast to int? lets the set be queried with the address's Grouping; with syncs for
            // groupings 3 and 7, addresses grouped 3 or 7 are dropped.
            HashSet<int?> synced = new HashSet<int?>(existingSyncs.Select(s => (int?)s.ForeignGrouping));

            Addresses = new ObservableCollection<XAddress>(p.GetList<XAddress>(fields, null, "", null).FindAll(a => !synced.Contains(a.Grouping)));
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
