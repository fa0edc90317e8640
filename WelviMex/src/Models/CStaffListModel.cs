/*
 * Keeps the in-memory list of staff contacts that an editing screen binds to, and coordinates
 * loading, saving, cancelling and adding staff. InternalLoad fills Staff from TStaff sorted by
 * display name, but leaves the list alone while any model has unsaved edits. Changing the
 * include-former-employees flag triggers a reload. BindingList item events are forwarded as
 * OnStaffListChanged, except while a load is running. Save writes every dirty or resync-flagged
 * model and raises OnResyncRequired once if any of them needed a resync. FieldLicenceInfo
 * summarises tablet licence use and stays empty until the first load has finished.
 */
using Garrora.CertificateBuilder.Core;
using Garrora.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Garrora.CertificateBuilder.Core.Network;
using WelviMex.Views.StaffArea;
using System.Threading;
using WelviMex.Views;
using static Garrora.Settings.Certification;
using System.Windows.Threading;
using static WelviMex.Models.CStaffListModel;

namespace WelviMex.Models
{
    public class CStaffListModel: INotifyPropertyChanged
    {
        /// <summary>
        /// Raised with the model that was added or changed, once per BindingList item event that
        /// arrives outside a load.
        /// </summary>
        public delegate void OnStaffListChangedHandler(CStaffModel changedModel);
        public event OnStaffListChangedHandler OnStaffListChanged;
        /// <summary>
        /// Raised by Save after it has written at least one model flagged ResyncRequired, at most
        /// once per Save call.
        /// </summary>
        public delegate void OnRequestResyncRequiredHandler();
        public event OnRequestResyncRequiredHandler OnResyncRequired;

        /// <summary>
        /// Chooses how AddContact creates a contact: SimpleContact puts it straight into the list,
        /// while the other two go through the add-staff dialog and set the matching user mode flag.
        /// </summary>
        public enum eContactAddType
        {
            EngineerField,
            OfficeUser,
            SimpleContact,
        }

        public BindingList<CStaffModel> Staff { get; set; }
        public TOwnerCompany OwnerCompany { get; private set; }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set for the length of InternalLoad so Staff_ListChanged ignores the adds it makes; it is
        /// volatile because the adds are marshalled to the UI dispatcher while InternalLoad sets
        /// the flag from its caller's thread.
        /// </summary>
        private volatile bool DisableListchangedEvents=false;
        /// <summary>
        /// False until the first InternalLoad finishes, even a skipped or failed one; until then
        /// FieldLicenceInfo is an empty string.
        /// </summary>
        private bool StaffLoaded = false;

        /// <summary>
        /// Recomputed on every read; bindings only re-read it when PropertyChanged names it,
        /// through RefreshLicenceInfo or at the end of InternalLoad.
        /// </summary>
        public string FieldLicenceInfo
        {
            get { return $"{GetTabletLicenceInfo()}"; }
        }

        private bool _IncludeNoLongerEmployed = false;
        public bool IncludeNoLongerEmployed
        {
            get { return _IncludeNoLongerEmployed; }
            set
            {
                // Only a real change reloads, and the notification goes out before the reload so
                // bindings see the new flag first.
                if (_IncludeNoLongerEmployed != value)
                {
                    _IncludeNoLongerEmployed = value;

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IncludeNoLongerEmployed"));

                    // If unsaved edits exist, InternalLoad keeps the current list, so the list may
                    // not yet match the new flag.
                    InternalLoad();
                }
            }
        }

        public void RefreshLicenceInfo()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FieldLicenceInfo"));
        }

        private string GetTabletLicenceInfo()
        {
            if (!StaffLoaded)
                return "";

            return GetTabletLicenceInfo(GetAllStaffUsers());
        }

        /// <summary>
        /// Collects the user attached to each staff contact in list order and skips contacts
        /// without one; an empty Staff gives an empty list.
        /// </summary>
        public List<TUser> GetAllStaffUsers()
        {
            List<TUser> users = new List<TUser>();

            foreach (CStaffModel model in Staff)
            {
                if (null != model.Contact.User)
                    users.Add(model.Contact.User);
            }

            return users;
        }

        /// <summary>
        /// Returns None when there is no tablet licence and Unknown when the stored tablet licence
        /// or the activation code is empty. Otherwise it returns a used-of-total text; for example,
        /// 3 users holding the tablet privilege against a decoded total of 5 gives "3 of 5 field
        /// licences used".
        /// </summary>
        private string GetTabletLicenceInfo(List<TUser> users)
        {
            if (!TLicence.HasELLATRATablet)
                return "None";


            if ((!string.IsNullOrEmpty(Garrora.Settings.Certification.ELLATRA.TabletLicense)) && (!string.IsNullOrEmpty(Garrora.TContext.Current.ActivationInfo.ActivationCode)))
            {
                Core.Licensing.Activation.ActivationInfo info = new Core.Licensing.Activation().DecodeProductCode(Garrora.Settings.Certification.ELLATRA.TabletLicense);
                int inUse = 0;


                foreach (TUser user in users)
                {
                    // A user counts once however many containers match; a container matches when
                    // it grants or is a group and its privilege is CertCanUseTablet. Both branches
                    // below add one, so employment status does not change the count.
                    if (user.PrivContainers.Exists(o => (o.Grant || o.Group) && o.Privilege.Enum == Garrora.TConst.ePriv.CertCanUseTablet))
                    {
                        if (user.Contact != null && !user.Contact.NoLongerEmployed)
                            inUse++;
                        else
                        {
                            //Assume the admin is using one.
                            inUse++;
                        }
                    }
                }

                return $"{inUse} of {info.Licences} field licences used";

            }
            else
                return $"Unknown";
        }

        /// <summary>
        /// The list handler is attached to the list created here.
        /// </summary>
        public CStaffListModel()
        {
            Staff = new BindingList<CStaffModel>();
            OwnerCompany = new TOwnerCompany();
            Staff.ListChanged += Staff_ListChanged;
        }

        /// <summary>
        /// Clears the flag on every model, so CheckForSyncNeeded returns false until a model sets
        /// it again.
        /// </summary>
        internal void ClearSyncStatus()
        {
            foreach (CStaffModel model in Staff)
                model.ResyncRequired = false;
        }

        private void Staff_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (DisableListchangedEvents)
                return;

            // Only item changes and additions are forwarded; resets, deletions and moves are
            // ignored, and NewIndex is read as the index of the affected item.
            if (e.ListChangedType == ListChangedType.ItemChanged || e.ListChangedType == ListChangedType.ItemAdded)
            {
                OnStaffListChanged?.Invoke(Staff[e.NewIndex]);

                // PropertyDescriptor is only set for item changes that name a property.
                if (e.PropertyDescriptor != null && e.PropertyDescriptor.Name == "IsFieldModeUser")
                {
                    RefreshLicenceInfo();
                }
            }
        }
        /// <summary>
        /// Rebuilds Staff from storage, sorted by DisplayName. If any model is dirty, the fetched
        /// contacts are discarded and the current list, with its edits, is kept.
        /// </summary>
        public void InternalLoad()
        {
            try
            {
                DisableListchangedEvents = true;

                // Fetched and sorted even when the dirty check below then discards the result.
                List<TContact> ostaff = TStaff.GetStaffAsContacts(IncludeNoLongerEmployed);
                
                ostaff.Sort((a, b) => { return a.DisplayName.CompareTo(b.DisplayName); });

                if (!CheckForSaveNeeded())
                {
                    // Clear still raises a reset event, which the handler ignores; list
                    // notifications are then turned off for the adds and turned back on once the
                    // list is full.
                    Staff.Clear();
                    Staff.RaiseListChangedEvents = false;

                    foreach (TContact contact in ostaff)
                    {
                        var modelCstaff = new CStaffModel(contact);

                        // Each add runs synchronously on the UI dispatcher, the thread that owns
                        // the bound list.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            Staff.Add(modelCstaff);
                        }));
                    }
                    Staff.RaiseListChangedEvents = true;
                }
            }
            finally
            {
                // Runs even when nothing was reloaded or a read threw, so the licence text is
                // recomputed and event forwarding resumes in every case.
                StaffLoaded = true;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FieldLicenceInfo"));
                DisableListchangedEvents = false;
            }
        }
        /// <summary>
        /// True as soon as one model has unsaved edits; false for an empty list.
        /// </summary>
        public bool CheckForSaveNeeded()
        {
            foreach (CStaffModel model in Staff)
            {
                if (model.IsDirty == true)
                    return true;
            }
            return false;
        }

        public bool CheckForSyncNeeded()
        {
            foreach (CStaffModel model in Staff)
            {
                if (model.ResyncRequired)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Writes each model that is dirty or needs a resync and leaves clean models untouched.
        /// </summary>
        public void Save()
        {
            bool ResyncRequired = false;

            foreach (CStaffModel model in Staff)
            {
                if (model.IsDirty == true || model.ResyncRequired == true)
                {
                    model.Save();

                    if (null != model.Contact.User) //Need to clear the contexts user from the cache else priv's dont update for consultant unless we re-log
                        model.Contact.User.ClearCache();
                    
                    if (model.ResyncRequired)
                        ResyncRequired = true;
                }
            }

            // The event fires at most once, however many models needed a resync.
            if (ResyncRequired)
            {
                if (OnResyncRequired != null)
                    OnResyncRequired();
            }
        }

        /// <summary>
        /// Reverts only dirty models and re-raises IsDirty for each, so bound indicators update.
        /// </summary>
        public void Cancel()
        {
            foreach (CStaffModel model in Staff)
            {
                if (model.IsDirty == true)
                {
                    model.Cancel();
                    model.RaisePropertyChanged("IsDirty");
                }
            }
        }

        /// <summary>
        /// Counts dirty models only; models that need only a resync are not included.
        /// </summary>
        public int GetActionRecordEffected()
        {
            int i = 0;

            foreach (CStaffModel model in Staff)
            {
                if (model.IsDirty == true)
                    i++;
            }

            return i;
        }

        /// <summary>
        /// Creates a contact and its link under the owner company's main address while the owner
        /// company is locked. Returns the new model, or null when the lock is refused or the dialog
        /// is cancelled.
        /// </summary>
        public CStaffModel AddContact(eContactAddType type)
        {
            TContact contactRecord; TContactLink linkrecord; CStaffModel modelRecord = null;

            // If the lock is refused, the company is reloaded, the user is warned and nothing is
            // created.
            if (OwnerCompany.Lock(false))
            {
                App.ApplicationContainer.MainWindowRefGetter().Cursor = System.Windows.Input.Cursors.Wait;

                try
                {
                    //Owner Company is not locked so we can go addin an employee.
                    contactRecord = new TContact();
                    contactRecord.Add(); //We really need to add as we actully want that record but index 0 record is free license record
                    contactRecord.ParentObject = OwnerCompany.MainAddress;

                    linkrecord = new TContactLink();
                    linkrecord.AddressGrouping = OwnerCompany.MainAddress.Grouping;
                    // The contact is added before the link so that its ID exists to be stored on
                    // the link.
                    linkrecord.ContactID = contactRecord.ID;
                    linkrecord.ParentObject = OwnerCompany.MainAddress;
                    linkrecord.Add();


                    // A simple contact skips the dialog and goes into the list at once, with no
                    // further save here.
                    if (type == eContactAddType.SimpleContact)
                    {
                        CStaffModel modelStaff = new CStaffModel(contactRecord);
                        Staff.Add(modelStaff);
                        modelRecord = modelStaff;
                    }
                    else
                    {

                        AddStaffMemberWindow staffAdd = new AddStaffMemberWindow(contactRecord, type);
                        if (staffAdd.ShowDialog() == true)
                        {
                            CStaffModel AddedModel = new CStaffModel(contactRecord);

                            // Adding to Staff here raises OnStaffListChanged, since load
                            // suppression is off at this point.
                            Staff.Add(AddedModel);

                            switch (type)
                            {
                                // Field engineers are flagged for resync, which makes the next
                                // Save raise OnResyncRequired; office users are not. Both types
                                // take the password typed in the dialog.
                                case eContactAddType.EngineerField:
                                    AddedModel.IsFieldModeUser = true;
                                    AddedModel.Engineer = true;
                                    contactRecord.User.Password = staffAdd.ContactWrapper.Password;
                                    AddedModel.ResyncRequired = true;
                                    break;
                                case eContactAddType.OfficeUser:
                                    AddedModel.IsOfficeModeUser = true;
                                    contactRecord.User.Password = staffAdd.ContactWrapper.Password;
                                    break;
                            }
                            // Default privileges are applied before Save so they are written with
                            // the record; the link and the owner company are updated after that.
                            AddedModel.ApplyDefaultPrivs(type);
                            
                            AddedModel.Save();
                            linkrecord.Update();
                            OwnerCompany.Update();


                            modelRecord = AddedModel;
                        }
                        else
                        {
                            // A cancelled dialog reverts the owner company and the contact record.
                            OwnerCompany.Cancel(); 
                            contactRecord.Cancel();
                        }
                    }
                }
                finally
                {
                    // The wait cursor is restored even when creation throws.
                    App.ApplicationContainer.MainWindowRefGetter().Cursor = System.Windows.Input.Cursors.Arrow;
                }
            }
            else
            {
                OwnerCompany.Reload();
                System.Windows.MessageBox.Show("The Owner company is locked, we cannot add a contact at this time.", "Locked", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            return modelRecord;
        }
    }
}
