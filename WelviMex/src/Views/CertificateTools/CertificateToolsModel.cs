/*
 * Keeps the certificate lookup entries of one lookup type in a bindable collection, so a grid can
 * edit them and changes can be written back or rolled back. LoadTools fills CertificateTools and
 * must run first, because the save, cancel, create and delete methods all iterate or modify that
 * collection. IsChanged is a plain flag: loading clears it, and creating an entry or a
 * property-change event sets it. SelectedLookUp drives CanDelete, so both raise change
 * notifications together. The create and delete methods also drive the GridControl they are
 * handed, selecting, focusing or confirming through a message box.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Garrora;
using Garrora.Data;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.WindowsUI;

namespace WelviMex.Views.CertificateTools
{
    public class CertificateToolsModel : INotifyPropertyChanged
    {
        private ObservableCollection<TCertificateLookUp> _CertificateTools;

        private TCertificateLookUp _SelectedLookUp;

        public bool IsChanged { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public ObservableCollection<TCertificateLookUp> CertificateTools
        {
            get
            {
                return this._CertificateTools;
            }
            set
            {
                this._CertificateTools = value;
                OnPropertyChanged(nameof(CertificateTools));
            }
        }

        public TCertificateLookUp SelectedLookUp {
            // CanDelete is computed from the selection and has no setter, so it has to be
            // announced here or a bound delete button would keep its old state.
            get => this._SelectedLookUp; set { this._SelectedLookUp = value; OnPropertyChanged(nameof(SelectedLookUp));OnPropertyChanged(nameof(CanDelete)); } 
        }
        /// <summary>
        /// Sets IsChanged for any property change, whichever property the event names.
        /// </summary>
        internal void _SelectedLookUp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.IsChanged = true;
        }

        /// <summary>
        /// False when nothing is selected, as well as when the selected entry is not editable.
        /// </summary>
        public bool CanDelete { get => this.SelectedLookUp?.IsEditable ?? false; }

        internal void LoadTools(eCertificateLookUpType type)
        {
            // Only loads when TConst.GARRORA4_INIT_RUN is set; otherwise CertificateTools keeps
            // whatever it held before, possibly null.
            if (TConst.GARRORA4_INIT_RUN)
            {
                this.CertificateTools = new ObservableCollection<TCertificateLookUp>(TCertificateLookUp.GetList(type));
                foreach (var item in this.CertificateTools)
                {
                    // Each loaded item gets UseINotifyPropertyChanged switched on before IsChanged
                    // is cleared, so the load itself does not count as an edit.
                    item.UseINotifyPropertyChanged = true;
                }
                this.IsChanged = false;
            }
        }

        internal bool SaveTools()
        {
            try
            {
                // Only entries with SomethingChanged are written. The first exception ends the
                // loop and yields false, and entries already updated stay updated. A null
                // collection also lands in the catch.
                foreach (var item in this.CertificateTools)
                {
                    if (item.SomethingChanged)
                        item.Update();
                }
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal void CancelTools()
        {
            // This loop is outside any try, so a null collection throws here. Cancel runs only on
            // entries that are both changed and have AddCalled set; other changed entries are left
            // as they are.
            foreach (var item in this.CertificateTools)
            {
                if (item.SomethingChanged)
                {
                    if (item.AddCalled)
                        item.Cancel();
                }
            }
        }

        internal void CreateNewTool(GridControl grid, eCertificateLookUpType type)
        {
            if (grid is null)
                return;

            TCertificateLookUp new_item = null;
            // Each supported type has its own factory and default text. Any other type leaves
            // new_item null, so nothing is added and IsChanged is untouched.
            switch (type)
            {
                case eCertificateLookUpType.ProtectiveDevice:
                    new_item = TCertificateLookUp.CreateProtectiveDevice("New Protetive Device", "", "", false, true);
                    break;
                case eCertificateLookUpType.TypesOfWiring:
                    new_item = TCertificateLookUp.CreateNewTypeOfWiring("New Type Of Wiring", "O", true);
                    break;
                case eCertificateLookUpType.Observations:
                    new_item = TCertificateLookUp.CreateObservation("", "New Observation", "", true);
                    break;

                case eCertificateLookUpType.ReferenceMethods:
                    new_item = TCertificateLookUp.CreateReferenceMethod("New Protective Device", "", true);
                    break;
                default:
                    break;
            }

            if (new_item != null)
            {
                // The entry is Add()ed, appended to the collection and flagged as a change before
                // the grid is moved onto it for editing.
                new_item.Add();
                this.CertificateTools.Add(new_item);
                this.IsChanged = true;
                this.SelectInGrid(grid, new_item);
            }
        }

        internal void DeleteTool(GridControl grid , RoutedEventArgs e)
        {
            if (grid is null)
                return;

            // Acts only when the grid's selection is a lookup entry and the user answers Yes.
            // IsDraft is cleared before Delete, and the entry is then removed from the collection.
            if (grid.SelectedItem is TCertificateLookUp item)
            {
                if (WinUIMessageBox.Show("Are you sure you wish to delete " + item.Description + "?", "Delete Warning", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    if (item.IsDraft)
                        item.IsDraft = false;

                    item.Delete();
                    this.CertificateTools.Remove(item);
                }
            }
        }

        /// <summary>
        /// Moves to the last row, where the appended entry sits, and opens an editor in the first
        /// column. The grid needs at least one column, because First throws on an empty sequence.
        /// </summary>
        private void SelectInGrid(GridControl grid, object Item)
        {
            grid.SelectedItem = Item;
            grid.View.MoveLastRow();
            grid.CurrentColumn = grid.Columns.First();
            grid.View.Focus();
            grid.View.ShowEditor();
        }

    }
}
