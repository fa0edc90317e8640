/*
 * Lets users manage user groups and their privileges. GroupModel reads every group once when it is
 * constructed. Selecting a group rebuilds SelectPrivContainer from that group's privilege
 * containers, filtered to the running minor flavour and wrapped in PrivWrapper. Add and remove act
 * on the model's list, and Save or Cancel call Update or Cancel on each group whose
 * SomethingChanged is set. SettingsGroupPrivs uses the model as its DataContext and forwards
 * button clicks and the settings calls to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Garrora.Data;
using DevExpress.Xpf.Grid;
using static WelviMex.Views.UserAndGroup.PrivsControl;

namespace WelviMex.Views.Settings
{
    public class GroupModel : INotifyPropertyChanged
    {
        private TGroup _selectedGroup;
        /// <summary>
        /// The list is filled once in the constructor and is changed afterwards only by AddGroup
        /// and RemoveGroup.
        /// </summary>
        public BindingList<TGroup> Groups { get; set; }

        public TGroup SelectedGroup
        {
            get
            {
                return _selectedGroup;
            }
            set
            {
                _selectedGroup = value;
                this.PC("SelectedGroup");
                // SelectedGroup is notified before the privileges are rebuilt, so the
                // SelectPrivContainer notification follows it.
                LoadPrivs(value);
            }
        }

        private BindingList<PrivWrapper> _privs;

        public BindingList<PrivWrapper> SelectPrivContainer
        {
            get 
            { 
                return _privs; 
            }
            set 
            { 
                _privs = value;
                this.PC("SelectPrivContainer");
            }
        }

        public GroupModel()
        {
            Groups = new BindingList<TGroup>(TGroup.GetList());
        }

        private void PC(string name)
        {
            if (PropertyChanged != null) 
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A null group clears the privilege list. A group with no matching privileges gets an
        /// empty list rather than null.
        /// </summary>
        private void LoadPrivs(TGroup g)
        {
            if (g != null)
            {
                //filter the list to only keep the privs that apply to the current minor flavour
                 List<PrivWrapper> wrappers= new List<PrivWrapper>();
                 // A container is kept only when its privilege lists the current minor flavour.
                 // For example, a privilege whose flavours do not include the running minor is
                 // left out.
                 foreach(var p in g.PrivContainers.FindAll(o => o.Privilege.MinorFlavours.Contains(Garrora.TContext.Current.ApplicationFlavour.Minor)))
                 {
                     wrappers.Add(new PrivWrapper(p, null));
                 }

                SelectPrivContainer = new BindingList<PrivWrapper>(wrappers);
            }
            else
            {
                SelectPrivContainer = null;
            }
        }

        public void AddGroup()
        {
            // Selecting the new group loads its privileges. It reaches the database only through
            // Save, which updates groups whose SomethingChanged is set.
            TGroup g = new TGroup("New Group", "", true, false);
            Groups.Add(g);
            SelectedGroup = g;
        }

        public void RemoveGroup()
        {
            if (SelectedGroup != null)
            {
                // A group that still has users is refused with a warning and left in both the list
                // and the database.
                if (SelectedGroup.Users.Count > 0)
                {
                    MessageBox.Show("You cannot delete this group, Please remove all users from the group before attempting to delete", "Groups", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // Delete runs on the group before it is removed from the bound list.
                SelectedGroup.Delete();
                Groups.Remove(SelectedGroup);
            }
        }

        public void Save()
        {
            foreach (var g in Groups)
            {
                // Groups that have not changed are skipped, so only edited groups are written.
                if (g.SomethingChanged)
                {
                    g.Update();
                }
            }
        }

        public void Cancel()
        {
            foreach (var g in Groups)
            {
                if (g.SomethingChanged)
                {
                    g.Cancel();
                }
            }
        }
    }

    /// <summary>
    /// Interaction logic for SettingsGroupPrivs.xaml
    /// </summary>
    public partial class SettingsGroupPrivs : UserControl, INotifyPropertyChanged, Controls_and_Objects.Interfaces.IDefaultSettings
    {
        public bool IsChanged { get; set; }


        /// <summary>
        /// The model is built when this field is initialised, before InitializeComponent, so groups
        /// are read from the database as the control is constructed.
        /// </summary>
        private GroupModel model = new GroupModel();
        public SettingsGroupPrivs()
        {
            InitializeComponent();
            // Bindings resolve against the model rather than the control, so this control's own
            // PropertyChanged is not used by them.
            this.DataContext = model;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));

        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void btnAddGroup_Click(object sender, RoutedEventArgs e)
        {
            model.AddGroup();
        }

        private void btnRemoveGroup_Click(object sender, RoutedEventArgs e)
        {
            model.RemoveGroup();
        }

        #region "INTERFACE METHODS"

        /// <summary>
        /// Nothing is reloaded here. The group list keeps whatever was read when the model was
        /// created.
        /// </summary>
        public void LoadSettings()
        {

        }

        public bool SaveSettings()
        {
            model.Save();
            // Always returns true after the changed groups are updated.
            return true;
        }

        public void CancelSettings()
        {
            // Only groups with SomethingChanged are cancelled. Groups added or removed through the
            // model stay added to or removed from the list.
            model.Cancel();
        }
        #endregion
    }
}
