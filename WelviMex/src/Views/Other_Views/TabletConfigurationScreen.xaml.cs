/*
 * A WPF window that lists engineers allowed to use a tablet and edits which site addresses,
 * certificates and certificate templates sync to the engineer in focus. Focusing a row in the
 * engineer grid sets _SelectedEngineer and rebuilds the three bound collections from that
 * engineer's contact syncs. The add and remove handlers change the engineer's TContactSync
 * entries, adding new ones or setting InMemoryDeleted, and then enable Save and Cancel. Save hands
 * the pending changes to the engineer's SaveContactSyncs. Cancel calls CancelContactSync and
 * reloads the engineer list.
 */
using Garrora;
using Garrora.Containers;
using Garrora.Data;
using DevExpress.Data.Extensions;
using DevExpress.Xpf.Grid;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using WelviMex.Controls;
using Garrora.ControlLibrary.Window;
using WelviMex.Views.Reminders;
using WelviMex.Views.Other_Views.Tablet_Configuration;

namespace WelviMex.Views.Other_Views {
    /// <summary>
    /// Interaction logic for TabletConfigurationScreen.xaml
    /// </summary>
    public partial class TabletConfigurationScreen : GarroraBaseWindow, System.ComponentModel.INotifyPropertyChanged {
        /// <summary>
        /// Each collection property raises PropertyChanged in its setter, so the Load methods
        /// replace the whole collection rather than editing it, and the grids rebind to the new
        /// instance.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<EngineerContainer> _Engineers;
        public System.Collections.ObjectModel.ObservableCollection<EngineerContainer> Engineers { get { return this._Engineers; } set { this._Engineers = value; this.OnPropertyChanged("Engineers"); } }

        private System.Collections.ObjectModel.ObservableCollection<TContactSync> _SiteAddresses;
        public System.Collections.ObjectModel.ObservableCollection<TContactSync> SiteAddresses { get { return this._SiteAddresses; } set { this._SiteAddresses = value; this.OnPropertyChanged("SiteAddresses"); } }

        private System.Collections.ObjectModel.ObservableCollection<TContactSync> _Ceritficates;
        public System.Collections.ObjectModel.ObservableCollection<TContactSync> Ceritficates { get { return this._Ceritficates; } set { this._Ceritficates = value; this.OnPropertyChanged("Ceritficates"); } }

        private ObservableCollection<TContactSync> _CeritficateTemplates;
        public ObservableCollection<TContactSync> CeritficateTemplates { get { return this._CeritficateTemplates; } set { this._CeritficateTemplates = value; this.OnPropertyChanged("CeritficateTemplates"); } }


        /// <summary>
        /// Set only by the focus-change handler and null until a row gets focus, which is why the
        /// add handlers return early on null.
        /// </summary>
        private EngineerContainer _SelectedEngineer;

        public TabletConfigurationScreen() {
            // Set before InitializeComponent so the XAML bindings resolve against this window's
            // collection properties as they are created.
            this.DataContext = this;

            this.InitializeComponent();

            this.FetchEngineers();
        }

        private void FetchEngineers() {
            // Only engineers with a linked user holding the CertCanUseTablet privilege are listed. The
            // null checks drop contacts that have no engineer or user record.
            var unOrderedEngineers = from o in TContact.GetListOfEngineers() where o.Engineer != null && o.Engineer.User != null && o.Engineer.User.HasPrivilege(TConst.ePriv.CertCanUseTablet) == true select o;
            // A new sorted collection replaces the old one, so any earlier row objects are no
            // longer shown.
            this.Engineers = new System.Collections.ObjectModel.ObservableCollection<EngineerContainer>(unOrderedEngineers.OrderBy(o => o.Engineer.Surname).ToList());
        }

        private void LoadSiteAddresses() {
            // The engineer's syncs are copied into a new ObservableCollection, so removing a row
            // here does not remove it from the engineer; the InMemoryDeleted flag carries that
            // change instead.
            this.SiteAddresses = new System.Collections.ObjectModel.ObservableCollection<TContactSync>(_SelectedEngineer.AddressContactSyncs);
        }

        private void LoadCertificatesContactSync() {
            this.Ceritficates = new System.Collections.ObjectModel.ObservableCollection<TContactSync>(_SelectedEngineer.CertificateContactSyncs);
        }

        private void LoadTemplateCertfificateContactSyncs()
        {
            this.CeritficateTemplates = new ObservableCollection<TContactSync>(_SelectedEngineer.CertificateTemplatesContactSyncs);
        }

        private void TableViewEx_FocusedRowHandleChanging(object sender, FocusedRowHandleChangingEventArgs e) {
            // A handle of int.MinValue matches no row, so there is nothing to look up.
            if (e.NewHandle == int.MinValue) return;
            var newFoucssedRow = this.GC_Engineers.GetRow(e.NewHandle);
            var oldFocussedRow = this.GC_Engineers.SelectedItem;
            // Reloading only when the focused row really changes keeps the current collection
            // copies when the same engineer is focused again.
            if (newFoucssedRow != oldFocussedRow) {
                if (newFoucssedRow is EngineerContainer engineerContainer) {
                    this._SelectedEngineer = engineerContainer;
                    this.LoadSiteAddresses();
                    this.LoadCertificatesContactSync();
                    this.LoadTemplateCertfificateContactSyncs();
                }
            }
        }

        public event  System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the name when none is passed, but the property setters here
        /// pass it explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        private void btn_RemoveSelctedSites_Click(object sender, RoutedEventArgs e) {
            this.Cursor = Cursors.Wait;
            try {
                // The selected rows are turned into a list first, because removing items from
                // SiteAddresses changes the grid's rows and their handles during the loop.
                var selectedRows = this.GC_CompaniesAndSites.GetSelectedRowHandles().Select(h => this.GC_CompaniesAndSites.GetRow(h)).ToList();
                foreach (var row in selectedRows) {
                    var tContactSync = (TContactSync)row;
                    // The sync is only flagged, not dropped from the engineer, so Save can persist
                    // the deletion and Cancel can undo it.
                    tContactSync.InMemoryDeleted = true;
                    this.SiteAddresses.Remove(tContactSync);
                }
                this.EnableButtons();
            } finally {
                this.Cursor = Cursors.Arrow;
            }
        }

        private void btn_AddSites_Click(object sender, RoutedEventArgs e) {
            if (this._SelectedEngineer == null) return;
            Window selectCompaniesAndSitesWindow = new SelectCompaniesAndSites();
            selectCompaniesAndSitesWindow.Owner = this;
            var result = selectCompaniesAndSitesWindow.ShowDialog();
            // Only a true dialog result enables Save and Cancel and rebuilds SiteAddresses from
            // the engineer; closing or cancelling the dialog changes nothing.
            if (result == true) {
                this.EnableButtons();
                this.LoadSiteAddresses();
            }
        }

        private void EnableButtons() {
            // Save and Cancel stay enabled only while there are edits that have not yet been saved
            // or cancelled.
            this.btnSave.IsEnabled = true;
            this.btnCancel.IsEnabled = true;
        }

        private void DisableButtons() {
            this.btnSave.IsEnabled = false;
            this.btnCancel.IsEnabled = false;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e) {
            // Persists the added syncs and InMemoryDeleted flags through the selected engineer,
            // then disables both buttons until the next edit.
            this._SelectedEngineer.SaveContactSyncs();
            this.DisableButtons();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            this._SelectedEngineer.CancelContactSync();
            // The selection is cleared and the engineers fetched again, so the grid shows fresh
            // containers after the discarded edits.
            this.GC_Engineers.SelectedItem = null;
            this.FetchEngineers();
            this.DisableButtons();
        }

        /// <summary>
        /// Makes the engineer's certificate syncs match the dialog selection. For example, with
        /// syncs for certificates 5 and 7 and a selection of 7 and 9, a sync for 9 is added, 7 is
        /// kept, and 5 is flagged InMemoryDeleted and removed from the grid.
        /// </summary>
        private void btn_AddCeritfcates_Click(object sender, RoutedEventArgs e) {
            if (this._SelectedEngineer == null) return;
            Window selectCertificatesWindow = new SelectCertificatesWindow();
            selectCertificatesWindow.Owner = this;
            var result = selectCertificatesWindow.ShowDialog();
            if(result == true) {
                SelectCertificatesWindow selectCertificates = (SelectCertificatesWindow)selectCertificatesWindow;
                foreach (var certifcate in selectCertificates.SelectedCerts) {
                    // A sync already exists when its ForeignID and ForeignTable both match the
                    // certificate; the lookup searches ContactSyncs, not
                    // ContactSyncsIncludingDeleted.
                    bool exists = this._SelectedEngineer.ContactSyncs.Exists(c => c.ForeignID == certifcate.ID && c.ForeignTable == TCertificateData.DatabaseTableName);
                    if(exists == false) {
                        TContactSync tContactSync = new TContactSync(this._SelectedEngineer, certifcate.ID, TCertificateData.DatabaseTableName);
                        this._SelectedEngineer.ContactSyncsIncludingDeleted.Add(tContactSync);
                    }
                }
                foreach (TContactSync contactSync in this._SelectedEngineer.CertificateContactSyncs) {
                    // Syncs with a ForeignID of zero or less are left alone; any other certificate
                    // sync whose ID is not in the selection is flagged and taken out of the grid.
                    if(contactSync.ForeignID > 0 && contactSync.ForeignTable == TCertificateData.DatabaseTableName && selectCertificates.SelectedCerts.FindIndex(c => c.ID == contactSync.ForeignID) < 0) {
                        contactSync.InMemoryDeleted = true;
                        this.Ceritficates.Remove(contactSync);
                    }
                }
                this.EnableButtons();
                // Rebuilding from the engineer makes the newly added syncs appear in the grid.
                this.LoadCertificatesContactSync();
            }
        }

        private void btn_RemoveSelctedCertificate_Click(object sender, RoutedEventArgs e) {
            this.Cursor = Cursors.Wait;
            try {
                // Materialised before the loop for the same reason as the site removal.
                var selectedRows = this.GC_Certificates.GetSelectedRowHandles().Select(h => this.GC_Certificates.GetRow(h)).ToList();
                foreach (var row in selectedRows) {
                    var tContactSync = (TContactSync)row;
                    tContactSync.InMemoryDeleted = true;
                    // Certificate syncs are also unlocked when removed, which the site removal
                    // does not do.
                    tContactSync.Unlock();
                    this.Ceritficates.Remove(tContactSync);
                }
                this.EnableButtons();
            } finally {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Works like the certificate handler, but the existence check also requires ContactID to
        /// equal the engineer's EngineerID, the clean-up loop walks the template syncs, and
        /// afterwards the template collection is reloaded.
        /// </summary>
        private void btn_AddCeritfcateTemplate_Click(object sender, RoutedEventArgs e)
        {
            if (this._SelectedEngineer == null) return;
            Window selectCertificatesWindow = new SelectCertificatesWindow();
            selectCertificatesWindow.Owner = this;
            var result = selectCertificatesWindow.ShowDialog();
            if (result == true)
            {
                SelectCertificatesWindow selectCertificates = (SelectCertificatesWindow)selectCertificatesWindow;
                foreach (var certifcate in selectCertificates.SelectedCerts)
                {
                    bool exists = this._SelectedEngineer.ContactSyncs.Exists(c => c.ForeignID == certifcate.ID && c.ForeignTable == TCertificateData.DatabaseTableName && c.ContactID == this._SelectedEngineer.EngineerID);
                    if (exists == false)
                    {
                        TContactSync tContactSync = new TContactSync(this._SelectedEngineer, certifcate.ID, TCertificateData.DatabaseTableName);
                        this._SelectedEngineer.ContactSyncsIncludingDeleted.Add(tContactSync);
                    }
                }
                foreach (TContactSync contactSync in this._SelectedEngineer.CertificateTemplatesContactSyncs)
                {
                    if (contactSync.ForeignID > 0 && contactSync.ForeignTable == TCertificateData.DatabaseTableName && selectCertificates.SelectedCerts.FindIndex(c => c.ID == contactSync.ForeignID) < 0)
                    {
                        contactSync.InMemoryDeleted = true;
                        this.Ceritficates.Remove(contactSync);
                    }
                }
                this.EnableButtons();
                this.LoadTemplateCertfificateContactSyncs();
            }
        }

        private void btn_RemoveSelctedCertificateTemplate_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
