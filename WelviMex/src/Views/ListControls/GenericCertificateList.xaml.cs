/*
 * A grid host that gets its rows from a subscriber. RefreshData raises RequestData with the
 * control's own collection, so the handler fills it in place, and then binds that collection to
 * BaseGridControl.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Garrora.Data.X;
using DevExpress.Xpf.Grid;

namespace WelviMex.Views.ListControls
{
    /// <summary>
    /// Interaction logic for GenericCertificateList.xaml
    /// </summary>
    public partial class GenericCertificateList : UserControl
    {
        public System.Collections.ObjectModel.ObservableCollection<Garrora.Data.X.XBase> DataListSource { get; set; }
        public GenericCertificateList()
        {
            InitializeComponent();
            // Created once here; handlers should add to this instance, because the grid follows
            // its change notifications.
            this.DataListSource = new System.Collections.ObjectModel.ObservableCollection<Garrora.Data.X.XBase>();
        }

        public delegate void PopulateDataListHandler(System.Collections.ObjectModel.ObservableCollection<Garrora.Data.X.XBase> ListToFill);
        public event PopulateDataListHandler RequestData;

        private List<GridColumn> Columns { get; set; }

        public void RefreshData()
        {
            if (this.RequestData != null)
            {
                // With no subscriber, nothing is filled, but the grid is still bound to the
                // current, possibly empty, collection.
                this.RequestData(DataListSource);
            }
            // Rebinds only when the source differs, such as on the first call or after
            // DataListSource is replaced, so repeat refreshes do not reset the grid.
            if (BaseGridControl.ItemsSource == null || BaseGridControl.ItemsSource != this.DataListSource)
            {
                BaseGridControl.ItemsSource = DataListSource;
            }
        }
    }
}
