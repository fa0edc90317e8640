using System.Windows.Controls;
using WelviMex.Controls_and_Objects.Services.Sync;
using WelviMex.Models;
using WelviMex.Views.StaffArea;

namespace WelviMex.Views.Staff
{
    /// <summary>
    /// The main window's staff tab (and the shell's staff window): the staff list on the left,
    /// the chosen member's details on the right; changes are saved, and synced to the devices,
    /// through the staff list model.
    /// </summary>
    public class StaffWrapper : UserControl
    {
        public CStaffListModel Model { get; private set; }

        private readonly ListBox lbStaff;
        private readonly StaffDetailControl staffDetail;

        public StaffWrapper()
        {
            Model = new CStaffListModel();

            lbStaff = new ListBox { DisplayMemberPath = "FullName", Width = 250 };
            lbStaff.SelectionChanged += LbStaff_SelectionChanged;
            staffDetail = new StaffDetailControl();
            staffDetail.EnabledDisableDetails(false);

            var root = new DockPanel();
            DockPanel.SetDock(lbStaff, Dock.Left);
            root.Children.Add(lbStaff);
            root.Children.Add(staffDetail);
            Content = root;

            if (Garrora.TConst.GARRORA4_INIT_RUN)
            {
                Model.InternalLoad();
                lbStaff.ItemsSource = Model.Staff;
            }
        }

        /// <summary>
        /// The shell opens the staff area in its own window: the staff who no longer work here are
        /// listed too.
        /// </summary>
        public void SetupForShell()
        {
            Model.IncludeNoLongerEmployed = true;
            lbStaff.ItemsSource = Model.Staff;
        }

        private void LbStaff_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selected = lbStaff.SelectedItem as CStaffModel;
            if (selected != null)
            {
                staffDetail.BindContact(selected);
                staffDetail.EnabledDisableDetails(true);
            }
            else
            {
                staffDetail.EnabledDisableDetails(false);
            }
        }

        public bool HasSavechanges()
        {
            return Model.CheckForSaveNeeded();
        }

        public void SaveChanges()
        {
            Model.Save();
        }

        public bool HasSyncChanges()
        {
            return Model.CheckForSyncNeeded();
        }

        /// <summary>
        /// Runs the sync with the sync server, which sends the staff changes to the devices; the
        /// staff are marked as synced when it finishes.
        /// </summary>
        public void RunSync()
        {
            new SkynetSync(Dispatcher, null, () => Dispatcher.Invoke(() => Model.ClearSyncStatus()), null).SyncCertificates();
        }
    }
}
