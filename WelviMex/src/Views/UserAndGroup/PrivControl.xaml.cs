/*
 * Shows and edits the privileges of one staff member's user account in a grouped grid. Init binds
 * the control to a CStaffModel and resets its DataContext so that PrivList is rebuilt. PrivList
 * wraps each of the user's privilege containers for the current application minor flavour in a
 * PrivWrapper. Changing Grant or Revoke on a wrapper writes to the container, raises change
 * notices for the grid, and updates the staff model's mode flags and resync state. A cancel on the
 * staff model re-runs Init, so the grid reloads from the model.
 */
#region

using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using Garrora;
using Garrora.Data;
using static Garrora.TConst;
using WelviMex.Models;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;

#endregion

// ReSharper disable StringLiteralTypo

namespace WelviMex.Views.UserAndGroup
{
    
    public partial class PrivsControl
    {
        #region Properties

        public CStaffModel Contact { get; private set; }

        private static bool  CheckAddPriv(ePriv priv)
        {
            //We don't want to see the Player or the office priv. They are controlled by the triggers.
            if (priv == ePriv.CertCanUseTablet || priv == ePriv.CertCanUseOffice)
                return false;

            return true;
        }

        private BindingList<PrivWrapper> _Privs;
        /// <summary>
        /// Rebuilds the wrappers on every read, dropping those made earlier. When there is no
        /// contact, or the contact has no user, it returns a new empty list and leaves _Privs
        /// unchanged.
        /// </summary>
        public BindingList<PrivWrapper> PrivList {
            get {
                if (Contact != null && Contact.Contact.HasUser)
                {
                    var ls =
                        Contact.Contact.User.PrivContainers.FindAll(o =>
                            o.Privilege.MinorFlavours.Contains(TContext.Current.ApplicationFlavour.Minor));

                    _Privs = new BindingList<PrivWrapper>();

                    foreach (var container in ls)
                    {
                        if (CheckAddPriv(container.Privilege.Enum))
                            _Privs.Add(new PrivWrapper(container, Contact));
                    }

                    return _Privs;
                }
                else
                    return new BindingList<PrivWrapper>();
            }
        }

        #endregion

        #region Constructors

        public PrivsControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Event Handlers

        public class PrivWrapper : INotifyPropertyChanged
        {
            /// <summary>
            /// A container whose class is in this list is grouped under that class; any other class
            /// is grouped as "Staff".
            /// </summary>
            internal static List<string> GroupTitles = new List<string> {"Certificates", "Reminders", "Login", "General", "Address book", "Admin"};

            private TUser.PrivContainer Container {get; set;}

            public event PropertyChangedEventHandler PropertyChanged;

            private void RaisePropertychange(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }


            private CStaffModel StaffModel { get; set; }

            public PrivWrapper(TUser.PrivContainer container, CStaffModel StaffModel)
            {
                Container      = container;
                this.StaffModel = StaffModel;
            }

            public string Class_ForDisplay {
                get
                {
                    if(GroupTitles.Contains(Container.Class_ForDisplay))
                        return Container.Class_ForDisplay;
                    else
                        return "Staff";
                }
            }

            public string Description => Container.Privilege.Description;

            /// <summary>
            /// Both setters write through to the container, so a change lands on the user object at
            /// once and is not held in the wrapper.
            /// </summary>
            public bool Grant {
                get
                {
                    return Container.Grant;
                }
                set {
                    Container.Grant = value;
                    RaiseGrantRevoke();
                }
            }

            public bool Revoke {
                get
                {
                    return Container.Revoke;
                }
                set {
                    Container.Revoke = value;
                    RaiseGrantRevoke();
                }
            }

            /// <summary>
            /// Changing any of these five privileges marks the staff model as needing a resync.
            /// </summary>
            private static List<ePriv> SyncedPrivs = new List<ePriv> {ePriv.CertCanUseTablet,
                                                                      ePriv.CertCanConfigureTablet,
                                                                      ePriv.CertCanUseOffice,
                                                                      ePriv.CanCreateCertificates,
                                                                      ePriv.CanEditCompleteCertificates
                                                                     };

            public bool IsSyncronisedAndUsed => SyncedPrivs.Contains(Container.Privilege.Enum);

            /// <summary>
            /// The checks run in this order, so Revoke wins over group membership and Grant. A
            /// container with both Revoke and Grant set shows "Denied", and one with only Group set
            /// shows the inherited text even when Grant is false.
            /// </summary>
            public string Status
            {
                get
                {
                    if (Container.Revoke)
                        return "Denied";
                    if (Container.Group)
                        return "Allow (Inherited from group)";
                    if (Container.Grant)
                        return "Allow";

                    return "";
                }
            }

            /// <summary>
            /// Status is raised together with Grant and Revoke because its text is derived from
            /// both.
            /// </summary>
            private void RaiseGrantRevoke()
            {
                RaisePropertychange("Grant");
                RaisePropertychange("Revoke");
                RaisePropertychange("Status");
                if (StaffModel != null)
                {
                    // Keeps the staff model's office and field mode flags equal to the grant on
                    // the matching privilege before RefreshQSMode runs.
                    if (Container.Privilege.Enum == ePriv.CertCanUseOffice)
                        StaffModel.IsOfficeModeUser = Container.Grant;
                    if (Container.Privilege.Enum == ePriv.CertCanUseTablet)
                        StaffModel.IsFieldModeUser = Container.Grant;
                    if(SyncedPrivs.Contains(Container.Privilege.Enum))
                        StaffModel.ResyncRequired = true;

					StaffModel.RefreshQSMode();
				}
				
            }
        }

        #endregion
        /// <summary>
        /// A different previous contact is unhooked from OnCancel first, so cancelling it no longer
        /// reloads this control.
        /// </summary>
        public void Init(CStaffModel SelectedContact)
        {
            if (Contact != null && Contact != SelectedContact)
                Contact.OnCancel -= SelectedContact_OnCancel;

            Contact = SelectedContact;

            if(Contact != null)
            {
                // Removing before adding keeps a single subscription when Init is called again
                // with the same contact, as SelectedContact_OnCancel does.
                Contact.OnCancel -= SelectedContact_OnCancel;
                SelectedContact.OnCancel += SelectedContact_OnCancel;

                // Clearing DataContext before setting it back to this makes the bindings read
                // PrivList again, even though the object is the same.
                DataContext = null;
                DataContext = this;
            }

            GC_Privs.ExpandAllGroups();

            // Without ManagePrivileges the grid still shows the privileges but cannot be edited.
            if (!App.ApplicationContainer.HasPriv(ePriv.ManagePrivileges))
                GC_Privs.IsEnabled = false;
        }

        /// <summary>
        /// Going back through Init rebuilds the wrappers from the model's state after the cancel.
        /// </summary>
        private void SelectedContact_OnCancel(CStaffModel model)
        {
            Init(model);
        }
    }
}
