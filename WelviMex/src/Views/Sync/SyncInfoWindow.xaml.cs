/*
 * Opens a window showing the sync details of a single certificate. Either constructor wraps the
 * certificate in a SyncInfoModel, and the copy button puts its identifiers on the clipboard as
 * tab-separated text.
 */
using Garrora.Data;
using WelviMex.Controls_and_Objects.Models;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace WelviMex.Views.Sync
{
    /// <summary>
    /// Interaction logic for SyncInfoWindow.xaml
    /// </summary>
    public partial class SyncInfoWindow : Garrora.ControlLibrary.Window.GarroraBaseWindow, INotifyPropertyChanged
    {
        private SyncInfoModel _Model;
        public SyncInfoModel Model
        {
            get { return _Model; }
            set
            {
                _Model = value;
                OnPropertyChanged();
            }
        }

        public SyncInfoWindow(Garrora.Data_Classes.X.Interfaces.IXCertificateData cert)
        {
            // The model becomes the DataContext before InitializeComponent, so the XAML bindings
            // find it as soon as they are created.
            Model = new SyncInfoModel(cert);
            DataContext = Model;
            InitializeComponent();
        }

        public SyncInfoWindow(Garrora.Data.TCertificateData cert)
        {
            Model = new SyncInfoModel(cert);
            DataContext = Model;
            InitializeComponent();
        }

        /// <summary>
        /// Declared with new, which hides any PropertyChanged the base window has, so only handlers
        /// attached through this type receive OnPropertyChanged.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the Model setter reports
        /// "Model".
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void btn_CopyInfo_Click(object sender, RoutedEventArgs e)
        {
            // Produces four lines, each a label, a tab and a value; the last line has no trailing
            // newline.
            string copyInfo = "";
            copyInfo += $"ID :- \t {Model.Certificate.ID} \n";
            copyInfo += $"Reference :- \t {Model.Certificate.CertificateReference} \n";
            copyInfo += $"SyncGUID :- \t {Model.Certificate.SyncGUID} \n";
            copyInfo += $"Database GUID :- \t {Model.DatabaseGUID}";

            Clipboard.SetText(copyInfo);
        }
    }
}
