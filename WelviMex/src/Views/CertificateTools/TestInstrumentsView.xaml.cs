/*
 * A user control that binds to itself and lists the test instruments (TTool) in a grid, with load,
 * save and cancel through IDefaultSettings. LoadSettings must fill TestInstruments before the
 * other members run, since they all iterate or change it. Create and double-click both open a
 * TestInstumentWindow dialog on one instrument, and delete asks for confirmation. Each of these
 * paths can set IsChanged, and only LoadSettings clears it.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garrora;
using Garrora.Data;
using WelviMex.Controls_and_Objects.Interfaces;
using DevExpress.Xpf.WindowsUI;

namespace WelviMex.Views.CertificateTools
{
    /// <summary>
    ///     Interaction logic for TestInstrumentsView.xaml
    /// </summary>
    public partial class TestInstrumentsView : UserControl, INotifyPropertyChanged, IDefaultSettings
    {
        private ObservableCollection<TTool> _TestInstruments;

        public Window parentWindow;

        public TestInstrumentsView()
        {
            // DataContext is set before InitializeComponent, so bindings in the XAML resolve
            // against this control's own properties.
            this.DataContext = this;
            InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ObservableCollection<TTool> TestInstruments
        {
            get { return this._TestInstruments; }
            set
            {
                this._TestInstruments = value;
                OnPropertyChanged(nameof(TestInstruments));
            }
        }

        public bool IsChanged { get; set; }

        public void CancelSettings()
        {
            // Every changed instrument is cancelled, including newly added ones.
            foreach (var item in this.TestInstruments)
            {
                if (item.SomethingChanged)
                {
                    item.Cancel();
                }
            }
        }

        public void LoadSettings()
        {
            // Only loads when TConst.GARRORA4_INIT_RUN is set; otherwise the previous collection,
            // possibly null, stays.
            if (TConst.GARRORA4_INIT_RUN)
            {
                this.TestInstruments = new ObservableCollection<TTool>(TTool.GetList());
                this.IsChanged = false;
            }
        }

        public bool SaveSettings()
        {
            // Returns true whenever the loop finishes; an exception from Update propagates to the
            // caller instead of turning into false.
            foreach (var item in this.TestInstruments)
            {
                if (item.SomethingChanged)
                    item.Update();
            }
            return true;
        }

        private void btn_CreateNew_Click(object sender, RoutedEventArgs e)
        {
            // The new tool is added and listed before the dialog opens, so IsChanged is already
            // true even if the user cancels. On a false DialogResult only the list entry is
            // removed.
            var new_item = new TTool();
            new_item.Add();
            this.TestInstruments.Add(new_item);
            var window = new Windows.TestInstumentWindow(new_item);
            this.IsChanged = true;
            window.ShowDialog();
            if (window.DialogResult == false)
                this.TestInstruments.Remove(new_item);
        }

        private void GC_TestEquipment_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Runs only when the sender is a GridControl whose selection is a TTool. The dialog is
            // owned by parentWindow when one is set, and RefreshData afterwards makes the grid
            // show edits made in the dialog.
            if (sender is DevExpress.Xpf.Grid.GridControl grid)
            {
                if (grid.SelectedItem is TTool selected_item)
                {
                    var window = new Windows.TestInstumentWindow(selected_item);
                    if (parentWindow != null)
                        window.Owner = parentWindow;

                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    window.ShowDialog();

                    if (window.IsChanged)
                        this.IsChanged = true;

                    grid.RefreshData();
                }
            }
        }

        private void btn_Delete_Click(object sender, RoutedEventArgs e)
        {
            var item = this.GC_TestEquipment.SelectedItem as TTool;
            // A null selection short-circuits before the prompt. On Yes, IsDraft is cleared before
            // Delete, and the tool is removed and flagged as a change.
            if (item != null && WinUIMessageBox.Show("Are you sure you wish to delete " + item.Description + "?", "Delete Warning", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                if (item.IsDraft)
                    item.IsDraft = false;
                
                item.Delete();
                this.TestInstruments.Remove(item);
                this.IsChanged = true;
            }
        }
    }
}
