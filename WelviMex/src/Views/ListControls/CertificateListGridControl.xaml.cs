/*
 * A DevExpress grid that lists certificate data. Callers load rows through either SetDataContext
 * overload: each copies the given list into a new ObservableCollection, raises PropertyChanged for
 * Certificates and binds that collection as the grid's ItemsSource. SetupForEquipment hides the ID
 * and InternalRef columns, and VisibleFieldNames reports the field names of visible columns that
 * have a Binding. A double-click raises OnRowDoubleClicked with the selected certificate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using Garrora.Data.X;
using Garrora.Data_Classes.X.Interfaces;
using DevExpress.Xpf.Grid;

namespace WelviMex.Views.ListControls
{
    /// <summary>
    /// Interaction logic for CertificateListGridControl.xaml
    /// </summary>
    public partial class CertificateListGridControl : GridControl, INotifyPropertyChanged
    {
        private System.Collections.ObjectModel.ObservableCollection<IXCertificateData> _Certificates;
        public System.Collections.ObjectModel.ObservableCollection<IXCertificateData> Certificates
        {
            get
            {
                return _Certificates;
            }
            set
            {
                _Certificates = value;
                // Raised on every assignment, even when the same instance is assigned again.
                RaisePropertyChanged("Certificates");
            }
        }

        public CertificateListGridControl()
        {
            InitializeComponent();
        }

        public void SetDataContext(List<IXCertificateData> Certificates)
        {
            // The list is copied, so later changes to the caller's list do not reach the grid; a
            // null list makes the ObservableCollection constructor throw.
            this.Certificates = new System.Collections.ObjectModel.ObservableCollection<IXCertificateData>(Certificates);
            this.ItemsSource = this.Certificates;
        }

        public List<string> VisibleFieldNames()
        {
            var fieldNames = new List<string>();
            foreach (GridColumn col in gvCertList.VisibleColumns)
            {
                // Visible columns without a Binding are left out, so the result can hold fewer
                // names than there are visible columns.
                if (col.Binding != null)
                {
                    fieldNames.Add(col.FieldName);
                }
            }
            return fieldNames;
        }

        public void SetupForEquipment()
        {
            var HideableColumns = new List<string>()
            {
                "ID"
                ,"InternalRef"
            };
            // Only columns that are visible now are checked, and names must match exactly,
            // including case; for example, a column named "id" stays visible.
            foreach (GridColumn col in gvCertList.VisibleColumns)
            {
                if (HideableColumns.Contains(col.FieldName))
                {
                    col.Visible = false;
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Grid Events
        public delegate void OnRowDoubleClickedHandler(IXCertificateData selectedCert);
        public event OnRowDoubleClickedHandler OnRowDoubleClicked;
        #endregion
        /// <summary>
        /// Takes the concrete certificate type; the list converts to IXCertificateData through
        /// IEnumerable covariance, and otherwise this works just like the public overload.
        /// </summary>
        internal void SetDataContext(List<XCertificateData> certificates)
        {
            Certificates = new System.Collections.ObjectModel.ObservableCollection<IXCertificateData>(certificates);
            this.ItemsSource = Certificates;
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            // Uses the grid's current selection rather than the point that was clicked; when
            // nothing is selected or the item is not IXCertificateData, no event is raised.
            var cert = base.SelectedItem as IXCertificateData;
            if (cert != null)
            {
                if (OnRowDoubleClicked != null)
                {
                    OnRowDoubleClicked(cert);
                }
            }
            // The base handler runs in every case, whether or not the event fired.
            base.OnMouseDoubleClick(e);
        }
    }
}
