using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Principal;
using System.Windows.Controls;
using NorvaRo.Helpers;
using Setup.Models;

namespace Setup
{
    /// <summary>
    /// The program data folder and who may change its files: the domain users, the local users,
    /// or one local or domain user or group picked from the list.
    /// </summary>
    public partial class ProgramData2 : Page
    {
        private readonly SetupWizardModel _model;

        public ProgramData2(SetupWizardModel model)
        {
            _model = model;
            InitializeComponent();

            try
            {
                model.GetUsersAndGroups();
            }
            catch (Exception)
            {
                // Off a domain the domain search fails; the local users and groups found stay.
            }

            List<WindowsUsersHelper.UserGroupSecurity> found = model.UsersAndGroups ?? new List<WindowsUsersHelper.UserGroupSecurity>();
            model.usersAndGroups = new ObservableCollection<UserGroupComboItem>(
                new[] { new UserGroupComboItem(null) }.Concat(found.Select(o => new UserGroupComboItem(o))));

            model.localUsersSID = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null).Value;
            // Domain Users is the domain group with the relative ID 513.
            WindowsUsersHelper.UserGroupSecurity domainUsers = found.Find(o => o.IsDomainAccount && o.ID.EndsWith("-513"));
            model.domainUsersSID = domainUsers != null ? domainUsers.ID : "";
            DomainUserOption.IsEnabled = domainUsers != null;

            if (!model.DomainUser && !model.SelectedUser)
            {
                model.LocalUser = true;
            }

            DataContext = model;
            UserOrGroup.SelectedIndex = 0;
        }

        private void UserOrGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UserGroupComboItem item = UserOrGroup.SelectedItem as UserGroupComboItem;

            if (item != null && item.UserGroupSecurity != null)
            {
                _model.selectedSID = item.UserGroupSecurity.ID;
                _model.CheckedUserOrGroupItem = item.Description;
                SelectedUserOption.IsChecked = true;
            }
            else
            {
                _model.selectedSID = "";
                _model.CheckedUserOrGroupItem = null;
            }
        }
    }
}
