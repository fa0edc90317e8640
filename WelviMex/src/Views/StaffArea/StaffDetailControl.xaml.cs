/*
 * Shows one staff member's details and builds the content of the extra tabs (notes, documents,
 * privileges, tablet configuration) only when each tab is first selected. BindContact stores the
 * CStaffModel, feeds it to the address, items and feature controls, and refreshes whichever tab is
 * open. Each tab's control is created once and reused, then re-initialised with the current model
 * every time the tab is shown. The tablet configuration control can ask the host to lock the
 * contact list through OnRequestLockContactList.
 */
using System.Windows;
using System.Windows.Controls;
using WelviMex.Controls;
using WelviMex.Models;
using WelviMex.Views.Documents;
using WelviMex.Views.Other_Views.Tablet_Configuration;
using WelviMex.Views.UserAndGroup;

namespace WelviMex.Views.StaffArea
{
    /// <summary>
    /// Interaction logic for StaffDetailControl.xaml
    /// </summary>
    public partial class StaffDetailControl : UserControl
    {
        /// <summary>
        /// Set only by BindContact; every tab builder reads it, so BindContact must run before any
        /// tagged tab is selected.
        /// </summary>
        CStaffModel StaffModel;
        GarroraWPFNotesControl staffNotes;
        DocumentListControl documentsView;

        TabletConfiguration tabletConfig;
        PrivsControl privControl;

        /// <summary>
        /// Set by SetupForShell and applied only when the tablet configuration control is first
        /// created.
        /// </summary>
        bool isShell;

        #region events

        public delegate void RequestLockContactListHandler(bool isLocked);

        public event RequestLockContactListHandler OnRequestLockContactList;

        /// <summary>
        /// Passed to TabletConfiguration as a callback, so that control can raise the lock event
        /// without holding a reference to this control.
        /// </summary>
        public void RaiseLockRequest(bool locked)
        {
            OnRequestLockContactList?.Invoke(locked);
        }
        #endregion

        public StaffDetailControl()
        {
            InitializeComponent();

            pnlGasSafe.Visibility = Visibility.Collapsed;
        }

        public void EnabledDisableDetails(bool enable)
        {
            // Guards against the call arriving before the XAML-named grid exists.
            if(gridPanelDetails != null)
            {
                gridPanelDetails.IsEnabled = enable;
            }
        }

		public void BindContact(CStaffModel model)
		{
			StaffModel = model;

			DataContext = model;

			ContactAddressControl.Init(true, model.Contact.Address);

			ContactItemsControl.Init(model.Contact);

			pnlStraffFeatures.Init(model);

			// Selecting a tab triggers the build, but rebinding to a new contact does not change
			// the selection. Without this step the open tab would keep showing the previous
			// contact's data.
			if (StaffTabControl.SelectedItem is TabItem item)
				CreateOrRefreshTab(item);
		}

        public void SetFirstNameFocus()
        {
            tbFirstName.Focus();
        }

        private void TabItem_Selected(object sender, RoutedEventArgs e)
        {
            CreateOrRefreshTab(sender);
        }

        public void CreateOrRefreshTab(object sender)
        {
            if(sender is TabItem selectedTab)
            {
                // Tabs are told apart by their Tag text; a tab with no tag or an unmatched tag has
                // its content left untouched.
                string selTabTag = selectedTab.Tag?.ToString();

                if (selTabTag == "NOTES")
                {
                    if (staffNotes == null)
                    {
                        staffNotes = new GarroraWPFNotesControl();
                    }

                    // Notes can be edited only in Office application mode; in every other mode
                    // they are read-only.
                    staffNotes.IsEnabled = App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Office;

                    // Rebinding on every visit points the reused notes control at the current
                    // contact's Notes.
                    staffNotes.SetDataBinding(StaffModel.Contact, "Notes");

                    selectedTab.Content = staffNotes;
                }
                else if (selTabTag == "DOCUMENTS")
                {
                    if (documentsView == null)
                    {
                        documentsView = new DocumentListControl();
                    }

                    documentsView.Init(StaffModel.Contact);

                    selectedTab.Content = documentsView;
                }
                else if (selTabTag == "PRIVS")
                {
                    if (privControl == null)
                    {
                        privControl = new PrivsControl();
                    }

                    privControl.Init(StaffModel);

                    selectedTab.Content = privControl;
                }
                else if (selTabTag == "TABLET_CONFIG")
                {
                    // A tablet tab that is hidden but still selected sends the selection back to
                    // DetailsTab. The code below still builds and assigns the tablet content.
                    if (selectedTab.Visibility == Visibility.Collapsed)
                    {
                        StaffTabControl.SelectedItem = DetailsTab;
                    }

                    if (tabletConfig == null)
                    {
                        tabletConfig = new TabletConfiguration(RaiseLockRequest);

                        if (isShell)
                        {
                            // Shell setup is applied only at creation, so SetupForShell must be
                            // called before the tablet tab is first shown to take effect.
                            tabletConfig.SetupForShell();
                        }

                    }

                    tabletConfig.Init(StaffModel);

                    selectedTab.Content = tabletConfig;
                }
            }
        }

        /// <summary>
        /// Only records the flag; it does not touch a tablet configuration control that already
        /// exists.
        /// </summary>
        internal void SetupForShell()
        {
            isShell = true;
            
        }
    }
}
