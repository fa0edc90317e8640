/*
 * Holds an application user row: it loads and saves the row, works out the user's name from a
 * linked company or contact, and computes the privileges the user really holds by merging group
 * privileges with per-user grants and revokes. Per-user privilege edits live in PrivContainer
 * objects built by the PrivContainers property. Those objects are marked changed when edited, and
 * UpdateSpecific turns them back into user privilege rows when the user is saved. Linked objects
 * are loaded lazily and remembered through public _CACHED flags, which setters and ClearCache
 * reset; these cover the group, company, contact, link, aliases and site logins. Static helpers
 * list and find users by SQL, check passwords against their encrypted form, remember a default
 * login per connection and Windows account, and map remote flavours to licence flavours so an
 * editor offers only usable remote login types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Garrora.Data;
using Core;
using Core.Exceptions;
using System.Data;
using System.ComponentModel;
using Garrora.Interfaces;
using Garrora.Attributes;

using System.IO;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;
using System.Reflection;

namespace Garrora.Data
{
    /// <summary>
    /// Bindable properties store a new value and call afterPropertyChanged only after
    /// propertyChangeChecks accepts it. The DataMember attributes decide what goes into
    /// data-contract serialization, while UpdateSpecific and LoadDataSpecific decide the database
    /// columns independently of them.
    /// </summary>
    [DataContract]
    public class TUser : TBase, INotifyPropertyChanged, IHasNotes, IHasPrivContainers, IRecipient, IChksum, IIsLinkable, IIsSyncable, IAudit
    {
        private bool _Anonymised;
        private DateTime? _AnonymisedDate;

        private const string DEFAULT_USER_NAME = "User";
        /// <summary>
        /// When set, a contact-linked user's UserName is the contact's FullNameWithoutSalutation
        /// instead of its DisplayName. It only matters while UserName is being looked up, which
        /// means outside the Skynet major flavour and with LookupUserName true.
        /// </summary>
        public bool SkyNetUserNameHACK;
        /// <summary>
        /// Read by the Password setter and passed to TCrypt.EncryptText as its one-way flag when
        /// new plain text is encrypted. PasswordMatches does not use it; it picks the mode from the
        /// stored value's HashTag prefix instead.
        /// </summary>
        public bool UseOneWayPasswordEncryption;
        private string _UserName;
        private string _Password;
        private string _Description;
        private int _GroupID;
        private bool _IsSuspended;
        private bool _ChangePasswordAtNextLogin;
        private string _AccountSuspensionReason;
        private int _ForeignID;
        private string _ForeignTable;
        /// <summary>
        /// Filled only by the Link getter. The Link setter changes ForeignTable and ForeignID and
        /// clears Link_CACHED instead of storing the object, so the next read reloads the object
        /// from those keys.
        /// </summary>
        private TBase _Link;
        private DateTime? _LastLoginDate;
        private DateTime? _DateModifiedManually;
        private string _deviceToken;
        private string _deviceType;
        /// <summary>
        /// These three lists are filled together by EvaluatePrivs. A null list makes its property
        /// call EvaluatePrivs(), which reloads all of them from the database at once.
        /// </summary>
        private List<TUserPriv> _UserPrivs;
        private List<TGroupPriv> _GroupPrivs;
        private List<TPrivilege> _EffectivePrivs;
        private List<TUser> _Aliases;
        private List<TUser> _AliasedBy;
        private string _ActiveRemotesession;
        private eRemoteFlavour _RemoteFlavour;
        private DateTime? _PasswordLastModifiedDate;
        /// <summary>
        /// Remembers the flavour that setting Remotev5LoginEnabled to false replaced, so that
        /// setting it back to true can restore it. Null means there is nothing to restore.
        /// </summary>
        private eRemoteFlavour? bkRemoteFlavour;
        private TCompany _Company;
        /// <summary>
        /// Each _CACHED flag says the matching private field already holds the loaded object, null
        /// included. Setting a flag to false makes the next read of its property load from the
        /// database again.
        /// </summary>
        [GarroraCacheFlag]
        public bool Company_CACHED;
        private TContact _Contact;
        [GarroraCacheFlag]
        public bool Contact_CACHED;
        private TGroup _Group;
        [GarroraCacheFlag]
        public bool Group_CACHED;
        [GarroraCacheFlag]
        public bool Link_CACHED;
        /// <summary>
        /// Bit mask of device login types, one bit per eUserDeviceLoginType value. It is read and
        /// written only through SetLogin and HasLogin.
        /// </summary>
        private int _UserLogins;

        /// <summary>
        /// Both names come from the shared object metadata for TUser when the type is first used.
        /// The table name feeds every SQL helper below and GetDatabaseTableName.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TUser)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TUser)].FriendlyName;

        /// <summary>
        /// One entry in a remote flavour picker: the flavour, the context that decides its wording,
        /// and whether it is only offered because a user already has it without a licence
        /// (Illegal). The optional binding source is used only to find the current user whose group
        /// name goes into the inherited wording.
        /// </summary>
        public class RemoteFlavourContainer
        {
            private TUser.eRemoteFlavourContext _userContext;
            private System.Windows.Forms.BindingSource _userBindingSource;

            public bool Illegal
            {
                get;
                private set;
            }

            public eRemoteFlavour RemoteFlavour
            {
                get;
                private set;
            }

            /// <summary>
            /// Example: for None_or_Inherited in the UserActual context, with the binding source's
            /// current item a user in group 'Office', the text is "Inherited from group 'Office'".
            /// For an Illegal Sales entry the text is "Sales (No licences)".
            /// </summary>
            public string Description
            {
                get
                {
                    // Determine the text based on the users context
                    //
                    if (RemoteFlavour == eRemoteFlavour.None_or_Inherited && _userBindingSource != null && _userBindingSource.Current != null && _userBindingSource.Current is TUser)
                    {
                        TUser user = (TUser)_userBindingSource.Current;
                        return TUser.RemoteFlavourToString(RemoteFlavour, _userContext, user.GroupName);
                    }
                    else
                    {
                        string suffix = "";
                        // The suffix is only for a real flavour flagged Illegal; an unset flavour
                        // never carries it, whatever the flag.
                        if (RemoteFlavour != eRemoteFlavour.None_or_Inherited && Illegal == true)
                        {
                            suffix = " (No licences)";
                        }

                        return TUser.RemoteFlavourToString(RemoteFlavour, _userContext) + suffix;
                    }
                }
            }

            public RemoteFlavourContainer(eRemoteFlavour remoteFlavour, eRemoteFlavourContext userContext, System.Windows.Forms.BindingSource userBindingSource = null, bool illegal = false)
            {
                _userBindingSource = userBindingSource;
                _userContext = userContext;
                RemoteFlavour = remoteFlavour;
                Illegal = illegal;
            }
        }

        /// <summary>
        /// Takes one snapshot of all groups from TGroup.GetList() when created, so a user editor
        /// can resolve groups without a query per lookup. Groups added with AddGroup exist only in
        /// this snapshot, and later database changes are not seen.
        /// </summary>
        public class GroupDetailsProvider
        {
            List<TGroup> groups;

            public GroupDetailsProvider()
            {
                groups = TGroup.GetList();
            }

            public List<TGroup> ActiveGroups()
            {
                // Each call returns a new filtered list, leaving out archived or deleted groups
                // and those marked deleted in memory; changing the returned list does not change
                // the provider.
                return groups.FindAll(o => !o.ArchivedOrDeleted && !o.InMemoryDeleted);
            }

            public List<TGroup> Groups_Incl_InMemoryDeleted()
            {
                return groups.FindAll(o => !o.ArchivedOrDeleted);
            }

            /// <summary>
            /// Returns the group's Name, or an empty string for an id not in the snapshot, such as
            /// 0 for a user with no group.
            /// </summary>
            public string GroupName(int groupid)
            {
                if (!groups.Exists(o => o.ID == groupid))
                {
                    return "";
                }

                return groups.Find(o => o.ID == groupid).Name;
            }

            public void AddGroup(TGroup g)
            {
                groups.Add(g);
            }
        }

        /// <summary>
        /// One row of a user's privilege editor: the privilege, whether the user explicitly grants
        /// or revokes it, and whether the user's group already provides it. Grant and Revoke are
        /// kept mutually exclusive, and both false means the group decides. Every accepted edit
        /// sets SomethingChanged, which UpdateSpecific reads to decide which user privilege rows to
        /// write.
        /// </summary>
        public class PrivContainer
        {
            private TUser.GroupDetailsProvider _groupProvider;
            private TUser _user;
            private bool _Grant;
            private bool _Revoke;
            private bool _Group;

            public PrivContainer(TUser.GroupDetailsProvider groupProvider, TUser user, bool grant, bool revoke, bool group, TPrivilege privilege)
            {
                _user = user;
                _groupProvider = groupProvider;
                _Grant = grant;
                _Revoke = revoke;
                _Group = group;
                Privilege = privilege;
            }

            public string Class_ForDisplay
            {
                get
                {
                    if (Privilege != null)
                    {
                        return Privilege.Class_ForDisplay;
                    }
                    return "";
                }
            }

            /// <summary>
            /// The user that owns the container, set by the PrivContainers builder. When it is
            /// present, every edit first calls its Lock(false). If that returns false the edit is
            /// dropped without notice; if it succeeds, the user is marked changed as well.
            /// </summary>
            public TBase LockObject
            {
                get;
                set;
            }

            public TPrivilege Privilege
            {
                get;
                set;
            }

            public bool SomethingChanged
            {
                get;
                set;
            }

            public bool Grant
            {
                get
                {
                    return _Grant;
                }
                // Setting true clears Revoke. Setting false also clears Revoke when the group
                // provides the privilege, so the row falls back to the group; otherwise Revoke
                // keeps its value. Example: with Group true and Revoke true, setting Grant to
                // false leaves both flags false.
                set
                {
                    if (LockObject == null || LockObject.Lock(false))
                    {
                        SomethingChanged = true;
                        if (LockObject != null)
                        {
                            LockObject.SomethingChanged = true;
                        }
                        _Grant = value;
                        if (value)
                        {
                            _Revoke = false;
                        }
                        else if (Group)
                        {
                            _Revoke = false;
                        }
                    }
                }
            }

            public bool Revoke
            {
                get
                {
                    return _Revoke;
                }
                // Mirror of Grant: true clears Grant, and false clears Grant too only when the
                // group provides the privilege. Example: with Group false and Grant true, setting
                // Revoke to false leaves Grant true.
                set
                {
                    if (LockObject == null || LockObject.Lock(false))
                    {
                        SomethingChanged = true;
                        if (LockObject != null)
                        {
                            LockObject.SomethingChanged = true;
                        }
                        _Revoke = value;
                        if (value)
                        {
                            _Grant = false;
                        }
                        else if (Group)
                        {
                            _Grant = false;
                        }
                    }
                }
            }

            /// <summary>
            /// When both the group provider and the user are known, this is worked out again on
            /// every read. It is true when the user's current GroupID names an active group whose
            /// granted containers include this privilege's Enum. Otherwise, or when that group is
            /// not among the active ones, the stored flag is returned, so the setter only matters
            /// in those cases.
            /// </summary>
            public bool Group
            {
                get
                {
                    if (_groupProvider == null || _user == null)
                    {
                        return _Group;
                    }
                    TGroup group = _groupProvider.ActiveGroups().Find(o => o.ID == _user.GroupID);
                    if (group == null)
                    {
                        return _Group;
                    }
                    return group.PrivContainers.FindAll(o => o.Grant).Exists(o => o.Privilege.Enum == Privilege.Enum);
                }
                set
                {
                    _Group = value;
                }
            }

            /// <summary>
            /// True only when the group provides the privilege and the user neither grants nor
            /// revokes it. Setting it true on a group-provided row clears both explicit flags.
            /// Setting false, or any value on a row the group does not provide, leaves the flags
            /// alone but still marks the container and user changed once the lock succeeds.
            /// </summary>
            public bool GroupDisplay
            {
                get
                {
                    return Group && !Revoke && !Grant;
                }
                set
                {
                    if (LockObject == null || LockObject.Lock(false))
                    {
                        SomethingChanged = true;
                        if (LockObject != null)
                        {
                            LockObject.SomethingChanged = true;
                        }
                        if (Group)
                        {
                            if (value)
                            {
                                _Revoke = false;
                                _Grant = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates and saves an Admin user in the group named Admin through the saving constructor.
        /// The password passes through the Password setter, so whether it is encrypted depends on
        /// EncryptPasswordInSetter at that moment.
        /// </summary>
        public static void InsertDefaults()
        {
            new TUser("Admin", "admin", "Default admin user", TGroup.GetID("Admin"), false, (TBase)null, false);
        }
        //
        //     ▄▄▌ ▐ ▄▌ .▄▄ · ▄▄▄ ▪  ·▄▄▄▄   ▄▄▄▄▄▪  ▄▄▄▄▄▪  ▄▄▌ ▐ ▄▌ ▄▄·
        //     ██· █▌▐█▐█ ▀. ▀▄ █·██ ██▪ ██ •██  ██ ██ •██  ██· █▌▐█▐█ ▌▪
        //     ██▪▐█▐▐▌▄▀▀▀█▄▐▀▀▄ ▐█·▐█· ▐█▌ ▐█.▪▐█· ▐█.▪▐█· ██▪▐█▐▐▌██ ▄▄
        //     ▐█▌██▐█▌▐█▄▪▐█▐█•█▌▐█▌██. ██  ▐█▌·▐█▌ ▐█▌·▐█▌▐█▌██▐█▌▐███▌
        //      ▀▀▀▀ ▀▪ ▀▀▀▀ .▀  ▀▀▀▀▀▀▀•  ▀▀▀ ▀▀▀ ▀▀▀ ▀▀▀▀▀▀▀▀▀ ▀▀▀ ·▀▀▀
        //
        public string AuditDescription
        {
            get
            {
                return DisplayName;
            }
        }

        /// <summary>
        /// Setter pattern used by most properties here: the field changes and afterPropertyChanged
        /// runs only when propertyChangeChecks accepts the value. Inside a setter,
        /// MethodBase.GetCurrentMethod().Name is the accessor name, here set_Anonymised, not the
        /// property name.
        /// </summary>
        public bool Anonymised
        {
            get
            {
                return _Anonymised;
            }
            set
            {
                if (propertyChangeChecks(this, _Anonymised, value, nameof(Anonymised)))
                {
                    _Anonymised = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public DateTime? AnonymisedDate
        {
            get
            {
                return _AnonymisedDate;
            }
            set
            {
                if (propertyChangeChecks(this, _AnonymisedDate, value, nameof(AnonymisedDate)))
                {
                    _AnonymisedDate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        //
        //  ▪         .▄▄ · ▄▄▄ . ▄▄▄·▄▄▄▄▄      ▄▄▄▄·  ▄▄▄· ▄▄▌   ▄▄▄  
        //  ██ ▪     ▐█ ▀. ▀▄.▀·▐█ ▄█•██         ▐█ ▀█▪▐█ ▀█ ██•  ▀▄ █·
        //  ▐█· ▄█▀▄ ▄▀▀▀█▄▐▀▀▪▄ ██▀· ▐█.▪       ▐█▀▀█▄▄█▀▀█ ██▪  ▐▀▀▄ 
        //  ▐█▌▐█▌.▐▌▐█▄▪▐█▐█▄▄▌▐█▪·• ▐█▌·▐█▌▐▌   ██▄▪▐█▐█ ▪▐▌▐█▌▐▌▐█•█▌
        //  ▀▀▀ ▀█▄▀▪ ▀▀▀▀  ▀▀▀ .▀    ▀▀▀  ▀▀▀    ·▀▀▀▀  ▀  ▀ .▀▀▀ .▀  ▀
        //
        public static List<TUser> GetRemote2Logins()
        {
            // Users whose RemoteFlavour column is not null, returned sorted by DisplayName through
            // GetListSQL.
            return GetListSQL(Sql.Format("select * from {0} where [RemoteFlavour] is not null {!dad}", DatabaseTableName));
        }

        /// <summary>
        /// Builds the remote flavour choices for a user. A flavour with at least one licence is
        /// offered normally. A flavour with no licences is still offered, flagged Illegal, if some
        /// user already has it, so that user's value stays selectable. Engineer and Sales are
        /// offered only for linked users, Site only for standalone users, Service Manager and
        /// Dashboard for both, and Customer never.
        /// </summary>
        public static List<RemoteFlavourContainer> GetCurrentValidRemoteFlavours(eRemoteFlavourContext context, bool standaloneUser, System.Windows.Forms.BindingSource userBindingSource = null)
        {
            List<RemoteFlavourContainer> flavours = new List<RemoteFlavourContainer>();

            //
            // Find our all of the actual remote flavour types that are being used
            //
            List<eRemoteFlavour> usedRemoteFlavours = new List<eRemoteFlavour>();
            // Reads every user from GetList() once to collect the distinct flavours in use,
            // skipping None_or_Inherited. The result order is fixed: Engineer, Sales, Service
            // Manager, Dashboard, Site.
            foreach (TUser user in GetList())
            {
                if (user.RemoteFlavour != eRemoteFlavour.None_or_Inherited && usedRemoteFlavours.Contains(user.RemoteFlavour) == false)
                {
                    usedRemoteFlavours.Add(user.RemoteFlavour);
                }
            }
            //
            // Work out what options we need to give them
            //
            if (standaloneUser == false)
            {

                if (TLicence.Remote2016Licences(eMinorFlavour.GarroRaEngRemote) > 0)
                {
                    flavours.Add(new RemoteFlavourContainer(eRemoteFlavour.Engineer, context, null, false));
                }
                else
                {
                    if (usedRemoteFlavours.Contains(eRemoteFlavour.Engineer))
                    {
                        flavours.Add(new RemoteFlavourContainer(eRemoteFlavour.Engineer, context, null, true));
                    }
                }
            }


            if (standaloneUser == false)
            {
                //
                // Sales Remote Flavour
                //
                if (TLicence.Remote2016Licences(eMinorFlavour.GarroRaSalesRemote) > 0)
                {
                    flavours.Add(new RemoteFlavourContainer(eRemoteFlavour.Sales, context, null, false));
                }
                else
                {
                    if (usedRemoteFlavours.Contains(eRemoteFlavour.Sales))
                    {
                        flavours.Add(new RemoteFlavourContainer(eRemoteFlavour.Sales, context, null, true));
                    }
                }
            }
            //
            // Service Manager Remote flavour
            //
            if (TLicence.Remote2016Licences(eMinorFlavour.GarroRaIncidentRemote) > 0)
            {
                flavours.Add(new RemoteFlavourContainer(eRemoteFlavour.ServiceManager, context, null, false));
            }
            else
            {
                if (usedRemoteFlavours.Contains(eRemoteFlavour.ServiceManager))
                {
                    flavours.Add(new RemoteFlavourContainer(eRemoteFlavour.ServiceManager, context, null, true));
                }
            }

            //
            // Dashboard Remote Flavour
            //
            if (TLicence.Remote2016Licences(eMinorFlavour.GarroRaDashboardRemote) > 0)
            {
                flavours.Add(new RemoteFlavourContainer(eRemoteFlavour.Dashboard, context, null, false));
            }
            else
            {
                if (usedRemoteFlavours.Contains(eRemoteFlavour.Dashboard))
                {
                    flavours.Add(new RemoteFlavourContainer(eRemoteFlavour.Dashboard, context, null, true));
                }
            }
            //
            // Site checks
            //
            if (standaloneUser == true)
            {
                if (TLicence.Remote2016Licences(eMinorFlavour.GarroRaSiteUser) > 0)
                {
                    flavours.Add(new RemoteFlavourContainer(eRemoteFlavour.Site, context, null, false));
                }
                else
                {
                    if (usedRemoteFlavours.Contains(eRemoteFlavour.Site))
                    {
                        flavours.Add(new RemoteFlavourContainer(eRemoteFlavour.Site, context, null, true));
                    }
                }
            }
            //
            // Return it
            //
            return flavours;

        }
        //to keep track of any user privs that are known before the actual edit is done.  
        //used in ServicesUsersList to support the selection of the app types in the individual users. 
        //this is only used there. 
        public TUser.GroupDetailsProvider GroupDetails = null;
        /// <summary>
        /// Explicit grants and revokes carried across a GroupID change. When non-null,
        /// PrivContainers builds from this list instead of the stored user privileges and marks
        /// every container changed. The GroupID setter fills it just before the rebuild and clears
        /// it in a finally block.
        /// </summary>
        private List<TUserPriv> __preferredPrivs;

        private List<PrivContainer> _PrivContainers;
        /// <summary>
        /// False means the next read of PrivContainers rebuilds the list. Only the GroupID setter
        /// resets it in this class; ClearCache leaves it alone.
        /// </summary>
        [GarroraCacheFlag]
        public bool PrivContainers_CACHED = false;
        /// <summary>
        /// Builds one container per privilege in three passes. First come the explicit user rows,
        /// then group privileges the user has no row for (marked Group), then every other known
        /// privilege as an empty row. A group privilege that also has a user row keeps the user row
        /// with Group set on it, so a user revoke of a group privilege shows as Revoke plus Group.
        /// </summary>
        public List<PrivContainer> PrivContainers
        {
            get
            {
                if (!PrivContainers_CACHED)
                {
                    bool userPrivsHackedFromUI = false;
                    // Reading UserPrivs may call EvaluatePrivs(), which reloads user and group
                    // privileges from the database. The copy is discarded when __preferredPrivs is
                    // set.
                    List<TUserPriv> ups = new List<TUserPriv>(UserPrivs);
                    if (__preferredPrivs != null)
                    {
                        ups = __preferredPrivs;
                        userPrivsHackedFromUI = true;
                    }

                    _PrivContainers = new List<PrivContainer>();
                    // Add anything that the user must have
                    //
                    foreach (TUserPriv up in ups)
                    {
                        // Grant is the opposite of IsRevoke, so each stored row becomes either an
                        // explicit grant or an explicit revoke. Rows whose Privilege did not
                        // resolve get no container.
                        PrivContainer pc = new PrivContainer(GroupDetails, this, !up.IsRevoke, up.IsRevoke, false, up.Privilege);
                        if (pc.Privilege != null)
                            _PrivContainers.Add(pc);
                    }
                    // Add anything that is a Group Priv (or as a maybe with user revoke)
                    //
                    if (Group != null)
                    {
                        // Group privileges are matched to user rows by privilege name, but the
                        // existing container is found by Enum. A user row that got no container
                        // because its Privilege was null leaves nothing to mark.
                        foreach (TPrivilege gp in Group.Privileges)
                        {
                            if (ups.Find(o => o.PrivName == gp.Name) == null)
                            {
                                // Not already in the user privs
                                //
                                PrivContainer pc = new PrivContainer(GroupDetails, this, false, false, true, gp);
                                if (pc.Privilege != null)
                                    _PrivContainers.Add(pc);
                            }
                            else
                            {
                                // Already in the user privs
                                //
                                // Well might be a revoke so:
                                //
                                PrivContainer existing = _PrivContainers.Find(o => o.Privilege.Enum == gp.Enum);
                                if (existing != null)
                                {
                                    existing.Group = true;
                                }
                            }
                        }
                    }
                    // Any privilege still without a container gets an unset one, so the editor
                    // lists every privilege in TPrivilege.GetList(), compared by Enum.
                    foreach (TPrivilege p in TPrivilege.GetList())
                    {
                        if (_PrivContainers.Find(o => o.Privilege.Enum == p.Enum) == null)
                        {
                            PrivContainer pc = new PrivContainer(GroupDetails, this, false, false, false, p);
                            _PrivContainers.Add(pc);

                        }
                    }
                    // Containers built from __preferredPrivs start changed, so the next save
                    // writes the carried-over grants and revokes against the new group; containers
                    // built from stored rows start unchanged. Each container is given this user as
                    // its lock object.
                    foreach (TUser.PrivContainer pc in _PrivContainers)
                    {
                        if (userPrivsHackedFromUI)
                        {
                            pc.SomethingChanged = true;
                        }
                        else
                        {
                            pc.SomethingChanged = false;
                        }
                        pc.LockObject = this;
                    }

                    // Privileges whose Class contains the ***AGILE*** marker are always dropped.
                    // This happens after the flags are set, so removed rows are neither shown nor
                    // saved.
                    _PrivContainers.RemoveAll(o => o.Privilege.Class.Contains("***AGILE***"));

                    if (!TContext.Current.IsCompanyGarrora()) // Internal-only privileges
                    {
                        _PrivContainers.RemoveAll(o => o.Privilege.Class.Contains("***CLIKSERVICEDESK***"));
                        _PrivContainers.RemoveAll(o => o.Privilege.Class.Contains("***CLIKINTERNALTOOL***"));
                    }

                    PrivContainers_CACHED = true;
                }

                return _PrivContainers;
            }
        }

        //
        //     ▄▄▄▄▄▄▄▄ .•▌ ▐ ▄▌▄▄▄ .      ▄▄▄  ▄▄▄ . ▄▄▄·  ▐ ▄ ▄▄▌  .▄▄▄  
        //     •██  ▀▄.▀·▪█·█▌▀▄.▀·▪     ▐▀•▀█ ▀▄.▀·▐█ ▀█ •█▌▐███▪▐██ ▀
        //      ▐█.▪▐▀▀▪▄▐█▐█•▐▀▀▪▄ ▄█▀▄ █▌·.█▌▐▀▀▪▄▄█▀▀█ ▐█▐▐▌██▪▐█▐█·
        //      ▐█▌·▐█▄▄▌ ███ ▐█▄▄▌▐█▌.▐▌▐█▪▄█·▐█▄▄▌▐█ ▪▐▌██▐█▌▐█▌██. ▄▄
        //      ▀▀▀  ▀▀▀ . ▀   ▀▀▀  ▀█▄▀▪·▀▀█.  ▀▀▀  ▀  ▀ ▀▀ █▪.▀▀ ▀▀▀▀ ▀•
        //
        protected override string GetObjectFriendlyName
        {
            get
            {
                return FriendlyName;
            }
        }
        protected override string GetDatabaseTableName
        {
            get
            {
                return DatabaseTableName;
            }
        }


        public bool IsSendToAll { get; set; }

        /// <summary>
        /// With LookupUserName true and outside the Skynet major flavour, the name comes from the
        /// link rather than the stored column. A company user shows the company's DisplayName and a
        /// contact user the contact's name; only a standalone user shows the stored value. A
        /// missing company or contact, or a null stored value, gives an empty string. The setter
        /// always writes the stored field.
        /// </summary>
        [DatabaseFieldName("UserName")]
        [DataMember]
        [ObjectTree("UserName", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string UserName
        {
            get
            {
                if (Const.CurrentMajorFlavour == eMajorFlavour.Skynet || !LookupUserName)
                {
                    return _UserName;
                }
                else
                {
                    if (UserType == eUserTypes.Company)
                    {
                        if (Company == null)
                        {
                            return "";
                        }
                        return Company.DisplayName;
                    }
                    else if (UserType == eUserTypes.Contact)
                    {
                        if (Contact == null)
                        {
                            return "";
                        }
                        if (SkyNetUserNameHACK)
                        {
                            return Contact.FullNameWithoutSalutation;
                        }
                        else
                        {
                            return Contact.DisplayName;
                        }
                    }
                    else
                    {
                        if (_UserName == null)
                        {
                            return "";
                        }
                        return _UserName;
                    }
                }
            }
            set
            {
                if (propertyChangeChecks(this, _UserName, value, nameof(UserName)))
                {
                    _UserName = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// The getter returns the stored, encrypted form. With EncryptPasswordInSetter false, the
        /// value is stored as given with no change check, notification or date, for example when an
        /// already-encrypted value is copied in. Otherwise the plain text is encrypted with TCrypt,
        /// one-way when UseOneWayPasswordEncryption is set, and PasswordLastModifiedDate is stamped
        /// with local time.
        /// </summary>
        [DatabaseFieldName("Password")]
        [DataMember]
        public string Password
        {
            get
            {
                return _Password;
            }
            set
            {
                if (!EncryptPasswordInSetter)
                {
                    _Password = value;
                }
                else if (propertyChangeChecks(this, _Password, value, nameof(Password)))
                {
                    _Password = TCrypt.EncryptText(value, TCrypt.ePurpose.user, UseOneWayPasswordEncryption);
                    _PasswordLastModifiedDate = DateTime.Now;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// Changed only by the encrypting branch of the Password setter or by loading a row, so it
        /// tracks real password changes made through this class.
        /// </summary>
        public DateTime? PasswordLastModifiedDate
        {
            get
            {
                return _PasswordLastModifiedDate;
            }
        }
        /// <summary>
        /// Serialized under the data member name UserDescription, while the database column stays
        /// Description.
        /// </summary>
        [DatabaseFieldName("Description")]
        [DataMember(Name = "UserDescription")]
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                if (propertyChangeChecks(this, _Description, value, nameof(Description)))
                {
                    _Description = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Saved and loaded under the ActiveRemoteSession column. It has no DataMember attribute,
        /// so it stays out of data-contract serialization.
        /// </summary>
        [DatabaseFieldName("ActiveRemoteSession")]
        public string ActiveRemoteSession
        {
            get
            {
                return _ActiveRemotesession;
            }
            set
            {
                if (propertyChangeChecks(this, _ActiveRemotesession, value, nameof(ActiveRemoteSession)))
                {
                    _ActiveRemotesession = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Random subclass used by RandomPassword by default; it draws from the system
        /// cryptographic generator. It overrides only Next(int), which is the only overload the
        /// password helpers below call.
        /// </summary>
        private class CryptoRandom : Random
        {
            private readonly System.Security.Cryptography.RandomNumberGenerator _rng = System.Security.Cryptography.RandomNumberGenerator.Create();

            public override int Next(int maxValue)
            {
                // A non-positive maximum returns 0 instead of throwing.
                if (maxValue <= 0)
                {
                    return 0;
                }
                byte[] buffer = new byte[4];
                // Rejection sampling keeps remainders even. The limit is the largest multiple of
                // maxValue that fits in a uint, and draws at or above it are thrown away. For
                // maxValue 10, uint.MaxValue % 10 is 5, so the limit is 4294967290. The accepted
                // values 0 to 4294967289 then split evenly over the ten remainders.
                uint limit = uint.MaxValue - (uint.MaxValue % (uint)maxValue);
                uint value;
                do
                {
                    _rng.GetBytes(buffer);
                    value = BitConverter.ToUInt32(buffer, 0);
                } while (value >= limit);
                return (int)(value % (uint)maxValue);
            }
        }

        private static char RandomLetter(Random r)
        {
            // 65 + Next(26) covers 'A' to 'Z', and 97 + Next(26) covers 'a' to 'z'.
            return (char)(r.Next(2) == 0 ? (65 + r.Next(26)) : (97 + r.Next(26)));   // Either a or A, followed by which letter
        }
        private static char RandomDigit(Random r)
        {
            return (char)(48 + r.Next(10));
        }
        /// <summary>
        /// Next(3) &lt; 1 picks a digit one time in three and a letter two times in three; the
        /// letter's case is then a further even choice.
        /// </summary>
        private static char RandomLetterOrDigit(Random r)
        {
            if (r.Next(3) < 1)
            {
                return RandomDigit(r);
            }
            else
            {
                return RandomLetter(r);
            }
        }
        /// <summary>
        /// Builds seven-character passwords and retries until one has an upper-case letter, a
        /// lower-case letter and a digit. Example: 'ab3xyz1' is rejected for lacking upper case,
        /// while 'aB3xyz1' is accepted. A caller may pass its own Random; a seeded one gives a
        /// repeatable sequence.
        /// </summary>
        public static string RandomPassword(Random rand = null)
        {
            if (rand == null)
            {
                rand = new CryptoRandom();
            }

            // Both requirement flags are fixed true, so every returned password passes both checks
            // below.
            bool needAlphaMixedCase = true;
            bool needNumber = true;

            bool goodOne = false;
            string password = "";

            while (!goodOne)
            {
                password = "";
                for (int i = 0; i < 7; i++)
                {
                    password += RandomLetterOrDigit(rand);
                }

                // Each character falls into exactly one class, because only A to Z, a to z and 0
                // to 9 are ever generated.
                bool hasLower = false, hasUpper = false, hasDigit = false;

                foreach (char c in password)
                {
                    if (c >= 'a' && c <= 'z')
                    {
                        hasLower = true;
                    }
                    else if (c >= 'A' && c <= 'Z')
                    {
                        hasUpper = true;
                    }
                    else if (c >= '0' && c <= '9')
                    {
                        hasDigit = true;
                    }
                }
                goodOne = true;
                if (needAlphaMixedCase)
                {
                    if (!hasUpper || !hasLower)
                    {
                        goodOne = false;
                    }
                }
                if (needNumber)
                {
                    if (!hasDigit || !(hasUpper || hasLower))
                    {
                        goodOne = false;
                    }
                }
            }
            return password;
        }

        /// <summary>
        /// In the Skynet major flavour the id is stored with no checks or side effects. Otherwise a
        /// real change drops the cached group and reloads privileges for the new group. It then
        /// rebuilds PrivContainers so the user's explicit grants and revokes survive the switch,
        /// while group-provided rows follow the new group.
        /// </summary>
        [DataMember]
        [UserVisible("GroupID", typeof(int), false)]
        public int GroupID
        {
            get
            {
                return _GroupID;
            }
            set
            {
                if (Core.Const.CurrentMajorFlavour == eMajorFlavour.Skynet)
                {
                    _GroupID = value;
                }
                else
                {
                    if (propertyChangeChecks(this, "GroupID", _GroupID, value, true))
                    {
                        _GroupID = value;
                        _Group = null;
                        Group_CACHED = false;

                        // EvaluatePrivs() reloads group privileges for the new _GroupID and the
                        // user's privilege rows from the database, so EffectivePrivs reflects the
                        // new group at once. Unsaved container edits are not in those rows, which
                        // is why they are captured next.
                        EvaluatePrivs();

                        try
                        {
                            __preferredPrivs = null;
                            // When containers were never built there is nothing to carry over, so
                            // __preferredPrivs stays null and the rebuild uses the stored rows.
                            // Otherwise each explicit grant or revoke becomes an unsaved TUserPriv
                            // holding only its flags and privilege name.
                            if (_PrivContainers != null)
                            {
                                __preferredPrivs = new List<TUserPriv>();

                                foreach (TUser.PrivContainer pc in _PrivContainers)
                                {
                                    if (pc.Grant || pc.Revoke)
                                    {
                                        TUserPriv up = new TUserPriv();
                                        up.IsRevoke = pc.Revoke;
                                        up.IsGrant = pc.Grant;
                                        up.PrivName = pc.Privilege.Name;

                                        __preferredPrivs.Add(up);
                                    }
                                }
                            }

                            // Resetting the flag and reading the property forces the rebuild while
                            // __preferredPrivs is still set. The finally block clears it even if
                            // the rebuild throws, so later rebuilds use the stored rows again.
                            PrivContainers_CACHED = false;
                            List<TUser.PrivContainer> tmp = PrivContainers; // do not delete - this is the trick we use to grab new changed values into the cached version
                        }
                        finally
                        {
                            __preferredPrivs = null;
                        }
                        afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    }
                }
            }
        }

        /// <summary>
        /// Stored in the IsDisabled column. EvaluatePrivs empties EffectivePrivs for a suspended
        /// user, but this setter does not re-evaluate, so the effect shows only after the next
        /// evaluation.
        /// </summary>
        [DataMember]
        public bool IsSuspended
        {
            get
            {
                return _IsSuspended;
            }
            set
            {
                if (propertyChangeChecks(this, _IsSuspended, value, nameof(IsSuspended)))
                {
                    _IsSuspended = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// While true, GetDefaultUser refuses the remembered login for this user.
        /// </summary>
        [DataMember]
        public bool ChangePasswordAtNextLogin
        {
            get
            {
                return _ChangePasswordAtNextLogin;
            }
            set
            {
                if (propertyChangeChecks(this, _ChangePasswordAtNextLogin, value, nameof(ChangePasswordAtNextLogin)))
                {
                    _ChangePasswordAtNextLogin = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string AccountSuspensionReason
        {
            get
            {
                return _AccountSuspensionReason;
            }
            set
            {
                if (propertyChangeChecks(this, _AccountSuspensionReason, value, nameof(AccountSuspensionReason)))
                {
                    _AccountSuspensionReason = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// LogLogin sets this to local time on each recorded login.
        /// </summary>
        [DataMember]
        public DateTime? LastLoginDate
        {
            get
            {
                return _LastLoginDate;
            }
            set
            {
                if (propertyChangeChecks(this, _LastLoginDate, value, nameof(LastLoginDate)))
                {
                    _LastLoginDate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// A save writes DateTime.Now to this column whenever UpdateDateModifiedManually is true,
        /// whatever value is held here.
        /// </summary>
        [DataMember]
        public DateTime? DateModifiedManually
        {
            get
            {
                return _DateModifiedManually;
            }
            set
            {
                if (propertyChangeChecks(this, _DateModifiedManually, value, nameof(DateModifiedManually)))
                {
                    _DateModifiedManually = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public string DeviceToken
        {
            get
            {
                return _deviceToken;
            }
            set
            {
                if (propertyChangeChecks(this, _deviceToken, value, nameof(DeviceToken)))
                {
                    _deviceToken = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [DataMember]
        public string DeviceType
        {
            get
            {
                return _deviceType;
            }
            set
            {
                if (propertyChangeChecks(this, _deviceType, value, nameof(DeviceType)))
                {
                    _deviceType = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        //
        //     ▄▄▄  ▄▄▄ . ▄▄▄· ▄▄▌      ▄▄▄▄▄      ▄▄·  ▄▄▄·▄▄▄▄▄·▄▄▄▄▄▄▄
        //     ▀▄ █·▀▄.▀·▐█ ▀█ ██•      •██  ▪     ▐█ ▌▪▐█ ▄█▐▄▄·█▌▐▄▄· .▀
        //     ▐▀▀▄ ▐▀▀▪▄▄█▀▀█ ██▪       ▐█.▪ ▄█▀▄ ██ ▄▄ ██▀·██▪ ▐▪▄█ · ▄▄
        //     ▐█•█▌▐█▄▄▌▐█ ▪▐▌▐█▌▐▌     ▐█▌·▐█▌.▐▌▐███▌▐█▪·•██. ██ ▀▀█▐█▄▪█▌
        //     .▀  ▀ ▀▀▀  ▀  ▀ .▀▀▀      ▀▀▀  ▀█▄▀▪·▀▀▀ .▀   ▀▀▀▀▀▀  ▀ · ▀ ▀
        //
        public static eMinorFlavour GetMinorFlavourFromRemoteFlavour(eRemoteFlavour remoteFlavour)
        {
            // Maps a user's remote flavour to the licence flavour that counts it;
            // None_or_Inherited and any unmapped value give eMinorFlavour.None. The six mapped
            // pairs are mirrored exactly by GetRemoteFlavourFromMinor, for example Sales and
            // GarroRaSalesRemote.
            eMinorFlavour remoteType = eMinorFlavour.None;

            if (remoteFlavour == eRemoteFlavour.ServiceManager)
            {
                remoteType = eMinorFlavour.GarroRaIncidentRemote;
            }
            else if (remoteFlavour == eRemoteFlavour.Sales)
            {
                remoteType = eMinorFlavour.GarroRaSalesRemote;
            }
            else if (remoteFlavour == eRemoteFlavour.Customer)
            {
                remoteType = eMinorFlavour.GarroRaAssetRemote;
            }
            else if (remoteFlavour == eRemoteFlavour.Engineer)
            {
                remoteType = eMinorFlavour.GarroRaEngRemote;
            }
            else if (remoteFlavour == eRemoteFlavour.Dashboard)
            {
                remoteType = eMinorFlavour.GarroRaDashboardRemote;
            }
            else if (remoteFlavour == eRemoteFlavour.Site)
            {
                remoteType = eMinorFlavour.GarroRaSiteUser;
            }

            return remoteType;
        }
        //
        // This is the only place this is implemented, so we don't have to rule out that it
        // might not return the remote type if the mobile flavour is none. That feature is currently
        // impossible from the existing licences.
        //
        public static eRemoteFlavour GetRemoteFlavourFromMinor(eMinorFlavour minorFlavour)
        {
            // Any minor flavour outside the six remote ones, such as GarroRaLite, maps to
            // None_or_Inherited.
            eRemoteFlavour remoteFlavour = eRemoteFlavour.None_or_Inherited;

            if (minorFlavour == eMinorFlavour.GarroRaIncidentRemote)
            {
                remoteFlavour = eRemoteFlavour.ServiceManager;
            }
            else if (minorFlavour == eMinorFlavour.GarroRaSalesRemote)
            {
                remoteFlavour = eRemoteFlavour.Sales;
            }
            else if (minorFlavour == eMinorFlavour.GarroRaAssetRemote)
            {
                remoteFlavour = eRemoteFlavour.Customer;
            }
            else if (minorFlavour == eMinorFlavour.GarroRaEngRemote)
            {
                remoteFlavour = eRemoteFlavour.Engineer;
            }
            else if (minorFlavour == eMinorFlavour.GarroRaDashboardRemote)
            {
                remoteFlavour = eRemoteFlavour.Dashboard;
            }
            else if (minorFlavour == eMinorFlavour.GarroRaSiteUser)
            {
                remoteFlavour = eRemoteFlavour.Site;
            }

            return remoteFlavour;
        }

        /// <summary>
        /// Uses the per-user-only context, so an unset flavour reads 'Not set' rather than naming a
        /// group.
        /// </summary>
        public string RemoteFlavourAsString
        {
            get
            {
                return TUser.RemoteFlavourToString(this.RemoteFlavour, eRemoteFlavourContext.NewSystem_LoginPerUserOnly);
            }
        }

        /// <summary>
        /// Only None_or_Inherited depends on the context. It reads 'Not set' for UserEffective and
        /// NewSystem_LoginPerUserOnly, gives an inherited text for UserActual (naming the group
        /// when one is given), and 'Not set (or specified per user)' for Group. ServiceManager gets
        /// a spaced name, and every other flavour is its enum name, such as 'Dashboard'.
        /// </summary>
        public static string RemoteFlavourToString(eRemoteFlavour flavour, eRemoteFlavourContext context, string groupname = "")
        {
            if (flavour == eRemoteFlavour.None_or_Inherited)
            {
                if (context == eRemoteFlavourContext.UserEffective || context == eRemoteFlavourContext.NewSystem_LoginPerUserOnly)
                {
                    return "Not set";
                }
                else if (context == eRemoteFlavourContext.UserActual)
                {
                    if (!string.IsNullOrEmpty(groupname))
                    {
                        return $"Inherited from group '{groupname}'";
                    }
                    else
                    {
                        return "Inherited from group";
                    }
                }
                else if (context == eRemoteFlavourContext.Group)
                {
                    return "Not set (or specified per user)";
                }
            }
            else if (flavour == eRemoteFlavour.ServiceManager)
            {
                return "Service Manager";
            }

            return flavour.ToString();
        }

        public eMinorFlavour RemoteMinorFlavour
        {
            // This is the only place this is implemented, so we don't have to rule out that it
            // might not return the remote type if the mobile flavour is none. That feature is currently
            // impossible from the existing licences.
            //
            get
            {
                return GetMinorFlavourFromRemoteFlavour(this.RemoteFlavour);
            }
        }

        /// <summary>
        /// True whenever any flavour is set. For company users the setter maps true to Customer and
        /// false to None_or_Inherited. For other users, false remembers the current flavour in
        /// bkRemoteFlavour and clears it, and true restores the remembered flavour or leaves the
        /// value unchanged when nothing is remembered. Example: Sales, then false, gives None with
        /// Sales remembered; then true gives Sales again.
        /// </summary>
        public bool Remotev5LoginEnabled
        {
            get
            {
                return (RemoteFlavour != eRemoteFlavour.None_or_Inherited);
            }
            set
            {
                if (UserType == eUserTypes.Company)
                {
                    // As we are only supporting new remote for companies, we need to set this to the extra flavour type as a WORKAROUND
                    // when viewed in this piece of legacy REMOTE V5/NEW NOWHERE code.
                    //
                    // Setting this to none maintains the workaround; as this code (the UI) will never set it because companies can only 
                    // login using the full flavour type. There is currently no code that sets companies to login via remote.
                    //
                    if (value == true)
                    {
                        RemoteFlavour = eRemoteFlavour.Customer;
                    }
                    else
                    {
                        RemoteFlavour = eRemoteFlavour.None_or_Inherited;
                    }
                    // As there is no corresponding LOAD, it will just be actually None.
                    //
                }
                else
                {
                    // We are a generic user, so set the flavour to whatever it was before we clicked the supports new remote checkbox
                    // if that exists, otherwise set it to none
                    if (value == true)
                    {
                        // Supposedly set to enabled, but we have no bk then set the flavour to the previous value
                        if (bkRemoteFlavour != null)
                        {
                            RemoteFlavour = bkRemoteFlavour.Value;
                        }
                    }
                    else
                    {
                        // Supposedly being set to disabled, so back of flavour but set it to none
                        if (RemoteFlavour == eRemoteFlavour.None_or_Inherited)
                        {
                            bkRemoteFlavour = null;
                        }
                        else
                        {
                            bkRemoteFlavour = RemoteFlavour;
                        }
                        RemoteFlavour = eRemoteFlavour.None_or_Inherited;
                    }
                }
            }
        }

        /// <summary>
        /// Saved through the RemoteFlavour column. LoadDataSpecific parses it back and falls back
        /// to None_or_Inherited.
        /// </summary>
        public eRemoteFlavour RemoteFlavour
        {
            get
            {
                return _RemoteFlavour;
            }
            set
            {
                if (propertyChangeChecks(this, _RemoteFlavour, value, nameof(RemoteFlavour)))
                {
                    _RemoteFlavour = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public eRemoteFlavour EffectiveRemoteFlavour
        {
            get
            {
                // In old remote, this was evaluating the flavour for the USER and throwing if it was NONE. This is confusing
                // because it was an evaluation, not a get, and because there was a distinction between Evaluating, and Getting,
                // and in the remove, returning the Mobile Flavour didn't include checking if it was set to inherited, which will
                // change the return type.
                //
                // So the two are pretty much obsolete now. I am just renaming GetTrueRemoteFlavour and rendering true.

                return RemoteFlavour;
            }
        }

        /// <summary>
        /// Inverse view of IsSuspended; the setter goes through IsSuspended's change checks and
        /// notification.
        /// </summary>
        public bool AllowLogin
        {
            get
            {
                return !IsSuspended;
            }
            set
            {
                IsSuspended = !value;
            }
        }

        /// <summary>
        /// Changing either half of the link key clears only the Contact cache. ContactID and
        /// CompanyID also reset the Company cache, and the Link setter resets the Link cache.
        /// </summary>
        [DataMember]
        public int ForeignID
        {
            get
            {
                return _ForeignID;
            }
            set
            {
                if (propertyChangeChecks(this, _ForeignID, value, nameof(ForeignID)))
                {
                    _ForeignID = value;
                    Contact_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("ForeignTable")]
        [DataMember]
        public string ForeignTable
        {
            get
            {
                return _ForeignTable;
            }
            set
            {
                if (propertyChangeChecks(this, _ForeignTable, value, nameof(ForeignTable)))
                {
                    _ForeignTable = value;
                    Contact_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Loaded once per cache cycle, and only for a company user with a positive ForeignID whose
        /// ForeignTable names the company table. A missing record is cached as null, so it is not
        /// retried until Company_CACHED is reset.
        /// </summary>
        public TCompany Company
        {
            get
            {
                if (!Company_CACHED)
                {
                    if ((UserType == eUserTypes.Company) && (ForeignID > 0) && (ForeignTable == TCompany.DatabaseTableName))
                    {
                        try
                        {
                            _Company = new TCompany(ForeignID, eReadOptions.AnyButDraft);
                        }
                        catch (RecordNotFoundException)
                        {
                            _Company = null;
                        }
                    }
                    else
                    {
                        _Company = null;
                    }
                    Company_CACHED = true;
                }

                return _Company;
            }
        }

        /// <summary>
        /// Null, not an empty list, when the user has no contact; otherwise includes deleted staff
        /// records.
        /// </summary>
        public List<TStaffRecord> StaffRecords
        {
            get
            {
                if (Contact == null)
                {
                    return null;
                }
                return Contact.StaffRecordsIncludingDeleted;
            }
        }

        /// <summary>
        /// Null when the user has no contact.
        /// </summary>
        public List<TStaffVacation> StaffVacations
        {
            get
            {
                if (Contact == null)
                {
                    return null;
                }
                return Contact.StaffVacations;
            }
        }
        #region Contact/Company change

        /// <summary>
        /// Returns -1 unless the link points at the contact table. The setter writes the table
        /// before the id, which makes UserType Contact, and drops both the company and contact
        /// caches.
        /// </summary>
        public int ContactID
        {
            get
            {
                if (ForeignTable == TContact.DatabaseTableName)
                {
                    return ForeignID;
                }
                return -1;
            }
            set
            {
                ForeignTable = TContact.DatabaseTableName;
                ForeignID = value;
                Company_CACHED = false;
                Contact_CACHED = false;
            }
        }

        /// <summary>
        /// Returns -1 unless the link points at the company table; the setter mirrors ContactID
        /// with the company table.
        /// </summary>
        public int CompanyID
        {
            get
            {
                if (ForeignTable == TCompany.DatabaseTableName)
                {
                    return ForeignID;
                }
                return -1;
            }
            set
            {
                ForeignTable = TCompany.DatabaseTableName;
                ForeignID = value;
                Company_CACHED = false;
                Contact_CACHED = false;
            }
        }

        

        /// <summary>
        /// Read with eReadOptions.Active, whereas Link reads the same id with Any_USE_WITH_CARE. A
        /// RecordNotFoundException or DbException is cached as null, so the read is not retried
        /// until Contact_CACHED is reset.
        /// </summary>
        [ObjectTree("Contact", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TContact Contact
        {
            get
            {
                if (!Contact_CACHED)
                {
                    if ((UserType == eUserTypes.Contact) && (ForeignID > 0) && (ForeignTable == TContact.DatabaseTableName))
                    {
                        try
                        {
                            _Contact = new TContact(ForeignID, eReadOptions.Active);
                        }
                        catch (RecordNotFoundException)
                        {
                            _Contact = null;
                        }
                        catch (DbException)
                        {
                            _Contact = null;
                        }
                    }
                    else
                    {
                        _Contact = null;
                    }
                    Contact_CACHED = true;
                }
                return _Contact;
            }
        }
        #endregion

        /// <summary>
        /// A null list triggers EvaluatePrivs(), which reloads group and user privileges together
        /// and recomputes EffectivePrivs.
        /// </summary>
        private List<TUserPriv> UserPrivs
        {
            get
            {
                if (_UserPrivs == null)
                {
                    EvaluatePrivs();
                }
                return _UserPrivs;
            }
        }


        /// <summary>
        /// Also true when any built privilege container has an unsaved edit, so a user whose only
        /// change is in the privilege editor still counts as changed. Containers never built count
        /// as unchanged.
        /// </summary>
        public override bool SomethingChangedDeep
        {
            get
            {
                bool somethingChanged = false;

                if (this.SomethingChanged)
                {
                    somethingChanged = true;
                }
                else
                {
                    if (_PrivContainers != null && somethingChanged == false)
                    {
                        foreach (TUser.PrivContainer p in _PrivContainers)
                        {
                            if (p.SomethingChanged)
                            {
                                somethingChanged = true;
                                break;
                            }
                        }
                    }
                }

                return somethingChanged;
            }
        }
            /// <summary>
            /// Privilege rows of the user's group, loaded by EvaluatePrivs on first use, with rows
            /// whose privilege did not resolve removed.
            /// </summary>
            public List<TGroupPriv> GroupPrivs
        {
            get
            {
                if (_GroupPrivs == null)
                {
                    EvaluatePrivs();
                }
                return _GroupPrivs;
            }
        }

        /// <summary>
        /// Computed by EvaluatePrivs on first use and kept until ClearCache, a GroupID change or
        /// another EvaluatePrivs call. It is empty if the user was suspended when it was evaluated.
        /// </summary>
        public List<TPrivilege> EffectivePrivs
        {
            get
            {
                if (_EffectivePrivs == null)
                {
                    EvaluatePrivs();
                }
                return _EffectivePrivs;
            }
        }

        #region Group change

        /// <summary>
        /// With a GroupDetails provider set, the group is looked up on every read among the
        /// provider's active groups, so an archived or in-memory deleted group gives null. Without
        /// a provider, the group is read once and cached; a GroupID of 0 or less, or a missing
        /// record, gives null.
        /// </summary>
        public TGroup Group
        {
            get
            {
                if (GroupDetails == null)
                {
                    if (!Group_CACHED)
                    {
                        _Group = null;
                        try
                        {
                            if (_GroupID > 0)
                            {
                                _Group = new TGroup(_GroupID, eReadOptions.Any_USE_WITH_CARE);
                            }
                        }
                        catch (RecordNotFoundException)
                        {
                            // OK
                        }
                        Group_CACHED = true;
                    }
                    return _Group;
                }
                else
                {
                    return GroupDetails.ActiveGroups().Find(o => o.ID == _GroupID);
                }
            }
            // The value must not be null, since its ID is read. This setter only swaps the id and
            // drops the cached group; unlike the GroupID setter, it leaves privilege lists and
            // containers holding the old group's data until they are re-evaluated.
            set
            {
                if (propertyChangeChecks(this, _GroupID, value.ID, nameof(Group)))
                {
                    _GroupID = value.ID;
                    _Group = null;
                    Group_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// The Group's DisplayName, or empty with no group; GroupDetailsProvider.GroupName returns
        /// Name instead.
        /// </summary>
        public string GroupName
        {
            get
            {
                if (Group != null)
                {
                    return Group.DisplayName;
                }
                return "";
            }
        }
        #endregion
        /// <summary>
        /// Never null: an empty or null UserName gives an empty string. For linked users, reading
        /// it may load the company or contact.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                if (string.IsNullOrEmpty(UserName))
                {
                    return "";
                }
                return UserName;
            }
        }
        #region User site logins
        /// <summary>
        /// Leaves out logins marked deleted in memory. Those stay in SiteLogins_IncludingDeleted so
        /// the next save can delete them.
        /// </summary>
        public List<TSiteLogin> SiteLogins
        {
            get
            {
                return SiteLogins_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);
            }
        }

        [GarroraCacheFlag]
        public bool SiteLogins_IncludingDeleted_CACHED = false;
        List<TSiteLogin> _SiteLogins_IncludingDeleted;
        /// <summary>
        /// Loaded once by user ID. This is the same list UpdateSpecific walks on save, so logins
        /// added to it or marked deleted in it are saved with the user.
        /// </summary>
        public List<TSiteLogin> SiteLogins_IncludingDeleted
        {
            get
            {
                if (!SiteLogins_IncludingDeleted_CACHED)
                {
                    _SiteLogins_IncludingDeleted = TSiteLogin.GetListForUser(ID);
                    SiteLogins_IncludingDeleted_CACHED = true;
                }

                return _SiteLogins_IncludingDeleted;
            }
        }

        

        #endregion
        #region Aliases, Aliased by

        /// <summary>
        /// Aliases are the child users of this user's alias rows, loaded once. The setter only
        /// replaces _Aliases, which the getter returns only after Aliases_CACHED is true.
        /// UpdateSpecific passes every listed user to TUserAlias.Create and those marked deleted in
        /// memory to RemoveAlias.
        /// </summary>
        [GarroraCacheFlag]
        public bool Aliases_CACHED = false;
        /// <summary>
        /// aliases to users
        /// </summary>
        public List<TUser> Aliases
        {
            get
            {
                if (Aliases_CACHED)
                    return _Aliases;

                _Aliases = GetListOfAliases(_ID, false);
                Aliases_CACHED = true;
                return _Aliases;
            }
            set
            {
                _Aliases = value;
            }
        }

        /// <summary>
        /// Parent users of alias rows naming this user as child; read-only and loaded once.
        /// </summary>
        [GarroraCacheFlag]
        public bool AliasedBy_CACHED = false;

        /// <summary>
        /// aliases by other users
        /// </summary>
        public List<TUser> AliasedBy
        {
            get
            {
                if (AliasedBy_CACHED)
                    return _AliasedBy;


                _AliasedBy = GetListOfAliasedBy(_ID, false);
                AliasedBy_CACHED = true;
                return _AliasedBy;
            }
        }
        #endregion
        #region Link
               

        /// <summary>
        /// Loads the company or contact named by ForeignID according to UserType. Other types give
        /// null, as does a missing record.
        /// </summary>
        public TBase Link
        {
            get
            {
                if (!Link_CACHED)
                {
                    try
                    {
                        if (UserType == eUserTypes.Company)
                        {
                            _Link = new TCompany(_ForeignID, eReadOptions.Any_USE_WITH_CARE);
                        }
                        else if (UserType == eUserTypes.Contact)
                        {
                            _Link = new TContact(_ForeignID, eReadOptions.Any_USE_WITH_CARE);
                        }
                        else
                        {
                            _Link = null;
                        }
                    }
                    catch (RecordNotFoundException)
                    {
                        _Link = null;
                    }
                    Link_CACHED = true;
                }

                return _Link;
            }
            // Sets the type first, then the id. A TStaff counts as a contact, and any other object
            // type leaves the type None but still copies its ID into ForeignID. Null clears both.
            // The object itself is not kept; Link_CACHED is reset so the next read reloads it.
            set
            {
                UserType = eUserTypes.None;

                if (value != null)
                {
                    if (value.GetType() == typeof(TCompany))
                    {
                        UserType = eUserTypes.Company;
                    }
                    else if (value.GetType() == typeof(TContact))
                    {
                        UserType = eUserTypes.Contact;
                    }
                    else if (value.GetType() == typeof(TStaff))
                    {
                        UserType = eUserTypes.Contact;
                    }

                    ForeignID = value.ID;
                }
                else
                {
                    ForeignID = 0;
                }
                Link_CACHED = false;
            }
        }

        /// <summary>
        /// Only a Link whose exact runtime type is TStaff gives an address. A contact, a company or
        /// no link gives an empty string.
        /// </summary>
        public string EmailAddress
        {
            get
            {
                string emailAddres = "";

                if (Link != null && Link.GetType() == typeof(TStaff))
                {
                    emailAddres = ((TStaff)Link).Address.EmailAddress;
                }

                return emailAddres;
            }
        }

        /// <summary>
        /// Same rule as EmailAddress: only a TStaff link gives a number.
        /// </summary>
        public string Telephone
        {
            get
            {
                string tele = "";

                if (Link != null && Link.GetType() == typeof(TStaff))
                {
                    tele = ((TStaff)Link).Address.Telephone;
                }

                return tele;
            }
        }

        public enum eUserTypes
        {
            None = 0,
            Company = 1,
            Contact = 2,
            // A service account that runs the program's own tasks; log-in lists leave it out.
            Service = 3,
        }

        
        /// <summary>
        /// Derived only from ForeignTable, so the getter returns None, Company or Contact and never
        /// Service. Setting Service, like None, writes an empty ForeignTable, and ForeignID is left
        /// untouched.
        /// </summary>
        public eUserTypes UserType
        {
            get
            {
                eUserTypes type;

                if (_ForeignTable == TCompany.DatabaseTableName)
                {
                    type = eUserTypes.Company;
                }
                else if (_ForeignTable == TContact.DatabaseTableName)
                {
                    type = eUserTypes.Contact;
                }
                else
                {
                    type = eUserTypes.None;
                }
                return type;
            }
            set
            {
                switch (value)
                {
                    case eUserTypes.None:
                        ForeignTable = "";
                        break;
                    case eUserTypes.Company:
                        ForeignTable = TCompany.DatabaseTableName;
                        break;
                    case eUserTypes.Contact:
                        ForeignTable = TContact.DatabaseTableName;
                        break;
                    default:
                        ForeignTable = "";
                        break;
                }
            }
        }

        /// <summary>
        /// A company user gives 'Company', from the enum name.
        /// </summary>
        public string UserTypeText
        {
            get
            {
                if (UserType == eUserTypes.None)
                {
                    return "Standalone User";
                }
                else if (UserType == eUserTypes.Contact)
                {
                    return "Staff Member";
                }
                return UserType.ToString();
            }
        }
        #endregion

        /// <summary>
        /// Example: a contact-linked user gives 'Staff Member: ' followed by the contact's display
        /// name. This reads Link, which may load the record.
        /// </summary>
        public string UserTypeDescription
        {
            get
            {
                if (Link != null)
                {
                    return string.Format("{0}: {1}", UserTypeText, Link.DisplayName);
                }
                else
                {
                    return "This user has no association";
                }
            }
        }

        //
        // ▄· ▄▌ ▄▄ • ▪   ▐ ▄  ▄· ● ▌ ▄ ·. 
        //▐█▪██▌▐█ ▀ ▪██ •█▌▐█▪·•·██ ▐███▪
        //▐█▌▐█▪▄█ ▀█▄▐█·▐█▐▐▌▄█▀▄▐█ ▌▐▌▐█·
        // ▐█▀·.▐█▄▪▐█▐█▌██▐█▌▐█▌.▐███▊▐█▌
        //  ▀ • ·▀▀▀▀ ▀▀▀▀▀ █▪ ▀█▄▀▪•▀▀▀.▀▀
        public void ClearCache()
        {
            // Forces aliases, aliased-by users, the link and all privilege lists to reload on next
            // use. The Company, Contact, Group, site login and PrivContainers caches keep their
            // values.
            Aliases_CACHED = false;
            AliasedBy_CACHED = false;
            Link_CACHED = false;
            _GroupPrivs = null;
            _UserPrivs = null;            
            _EffectivePrivs = null;
        }

        /// <summary>
        /// Creates and saves a new user at once. Fields other than the password are set directly,
        /// skipping change checks; Password goes through its setter, and Link sets ForeignTable and
        /// ForeignID. After Add(false), SomethingChanged is set so that Update writes every column.
        /// </summary>
        public TUser(string userName, string password, string description, int groupID, bool isSuspended, TBase linkObject, bool demo)
            : this(-1, eReadOptions.Active)
        {
            _UserName = userName;
            Password = password;
            _Description = description;
            _GroupID = groupID;
            _IsSuspended = isSuspended;
            this.Link = linkObject;
            this.IsDemo = demo;
            Add(false);

            SomethingChanged = true;
            Update();
        }

        /// <summary>
        /// Blank user with id -1 and no read options; nothing is read.
        /// </summary>
        public TUser()
            : this(-1, eReadOptions.none)
        {
        }

        public TUser(int ItemID, eReadOptions opt)
            : this(ItemID, opt, true)
        {
        }

        /// <summary>
        /// When false, a save leaves DateModifiedManually out of the written columns; LogLogin
        /// turns it off for its own save.
        /// </summary>
        public bool UpdateDateModifiedManually =true ;
        /// <summary>
        /// When false, UserName returns the stored column instead of the linked company or contact
        /// name. GetListSQL sets it on each loaded row.
        /// </summary>
        public bool LookupUserName = true;
        /// <summary>
        /// Reads the row only for an id above 0, or an id below -1 when read options are not none;
        /// -1 and 0 never read. Example: (5, Active) reads row 5, (-3, Active) reads, and (0,
        /// Active) and (-3, none) do not.
        /// </summary>
        public TUser(int ItemID, eReadOptions opt, bool evaluatePrivs) : base(ItemID, opt)
        {
            _databaseTableName = DatabaseTableName;
            if (ItemID > 0 || opt != eReadOptions.none)
            {
                if (ItemID < -1 || ItemID > 0)
                {
                    ReadDatabase();
                }
            }
        }
        public override TBase Root
        {
            get
            {
                return FindRoot((typeof(TContact)), typeof(TCompany));
            }
        }

        /// <summary>
        /// MemberwiseClone copies fields shallowly, so the clone shares cached lists, containers
        /// and linked objects with this user.
        /// </summary>
        public TUser Clone()
        {
            return this.MemberwiseClone() as TUser;
        }

        /// <summary>
        /// Users this user aliases: the children of alias rows with this user as parent, where both
        /// the alias row and the user are neither deleted nor draft. includeSelf inserts this user
        /// at the front after GetListSQL's DisplayName sort.
        /// </summary>
        public static List<TUser> GetListOfAliases(int userID, bool includeSelf)
        {
            List<TUser> aliasedUsers = GetListSQL(Garrora.Data.Sql.Format("select [user].* from [user], [useralias] where [useralias].[childUserID] = [User].[ID] and [useralias].[parentUserID] = {0}" +
                                                                        "and [useralias].[deleted] = {false}and [useralias].[__draft] = {false}" +
                                                                        "and [user].[deleted] = {false}and [user].[__draft] = {false}", userID));
            if (includeSelf == true)
            {
                aliasedUsers.Insert(0, new TUser(userID, eReadOptions.AnyButDraft));
            }

            return aliasedUsers;
        }

        // gets the users that pretend to be your user.
        public static List<TUser> GetListOfAliasedBy(int userID, bool includeSelf)
        {
            // Same join as GetListOfAliases with parent and child swapped.
            List<TUser> usersAliasThis = GetListSQL(Garrora.Data.Sql.Format
                                                    ("select [user].* from [user], [useralias] where [useralias].[parentUserID] = [User].[ID] and [useralias].[childUserID] = {0}" +
                                                        "and [useralias].[deleted] = {false}and [useralias].[__draft] = {false}" +
                                                        "and [user].[deleted] = {false}and [user].[__draft] = {false}", userID));
            if (includeSelf == true)
            {
                usersAliasThis.Insert(0, new TUser(userID, eReadOptions.AnyButDraft));
            }

            return usersAliasThis;
        }
        public static List<TUser> GetListInGroup(int groupID)
        {
            return GetListSQL(Garrora.Data.Sql.Format("select * from {0} where 1=1 and [GroupID]={1} {!dad} ",
                                                            DatabaseTableName, groupID));

        }
        /// <summary>
        /// Every user passing the {!dad} filter, sorted by DisplayName. The three-argument
        /// FindUser, GetDefaultUser without a supplied list, and GetCurrentValidRemoteFlavours all
        /// start from this list.
        /// </summary>
        public static List<TUser> GetList()
        {
            return GetListSQL(Garrora.Data.Sql.Format("select * from {0} where 1=1 {!dad} ",
                                                            DatabaseTableName));

        }
        public static bool UserExists(string username)
        {
            // Single quotes are doubled for the SQL text, and a null count is treated as zero.
            return Garrora.Data.Sql.ExecuteGetFirstValue(Garrora.Data.Sql.Format("select count(ID) from {0} where [UserName]='{1}' {!dad} ", DatabaseTableName, username?.Replace("'", "''"))).GetValueOrDefault() > 0;
        }
        public static List<TUser> GetListIncludingDeleted()
        {
            // No filter at all, so deleted and draft rows are included.
            return GetListSQL(Garrora.Data.Sql.Format("select * from {0} where 1=1 ", DatabaseTableName));
        }

        public static List<TUser> GetListIncludingDeleted(string databaseGUID, bool lookupUserName = true)
        {
            // Limits the rows to one _SKYNET_DatabaseGUID and passes lookupUserName on to every
            // loaded user.
            return GetListSQL(Garrora.Data.Sql.Format("select * from {0} where _SKYNET_DatabaseGUID = '{1}' ", DatabaseTableName, databaseGUID?.Replace("'", "''")), lookupUserName);
        }



        #region pf
        public static List<TUser> GetListForStaff(int contactID)
        {
            return GetListForStaff(contactID, false);
        }
        /// <summary>
        /// Users linked to the contact id. includeArchived swaps the {!dad} filter for {!deleted}
        /// {!draft}.
        /// </summary>
        public static List<TUser> GetListForStaff(int contactID, bool includeArchived)
        {
            string sql = "SELECT {0}.* " +
                        "FROM {0} " +
                        "WHERE [ForeignID]={2} " +
                        "AND [ForeignTable]='{1}' ";
            if (includeArchived)
            {
                sql += "{!deleted} {!draft}";
            }
            else
            {
                sql += "{!dad}";
            }

            return GetListSQL(Garrora.Data.Sql.Format(sql, new object[]
                                                    {DatabaseTableName,
                                                     TContact.DatabaseTableName,contactID
                                                     }));
        }

        public static List<TUser> GetListForCompany(int companyID)
        {
            return GetListForCompany(companyID, false);
        }
        /// <summary>
        /// Same as GetListForStaff with the company table and id.
        /// </summary>
        public static List<TUser> GetListForCompany(int companyID, bool includeArchived)
        {
            string sql = "SELECT {0}.* " +
                                      "FROM {0} " +
                                      "WHERE [ForeignID]={2} " +
                                      "AND [ForeignTable]='{1}' ";
            if (includeArchived)
            {
                sql += "{!deleted} {!draft}";
            }
            else
            {
                sql += "{!dad}";
            }

            return GetListSQL(Garrora.Data.Sql.Format(sql, new object[]{DatabaseTableName,
                                                                     TCompany.DatabaseTableName,
                                                                     companyID
                                                                    }));

        }

        /// <summary>
        /// Same rows as GetListSQL, widened to TSuperBase.
        /// </summary>
        public static List<TSuperBase> GetSearchListSQL(string SQL)
        {
            List<TSuperBase> templist = new List<TSuperBase>();
            foreach (TUser staff in GetListSQL(SQL))
            {
                templist.Add(staff);
            }

            return templist;
        }
        #endregion

        /// <summary>
        /// Users not deleted or archived who hold the GarroraJobs or CertCanUseTablet privilege
        /// name, either through a non-revoked user privilege row or through their group's privilege
        /// rows. UNION drops users found both ways, and the SQL orders by user ID. The group half
        /// does not look at user-level revokes.
        /// </summary>
        public static List<TUser> GetFieldModeUsers()
        {
            string priv = TConst.ePriv.GarroraJobs.ToString();
            string priv2 = TConst.ePriv.CertCanUseTablet.ToString();

            return TBase.GetList<TUser>(Sql.Format("select U.* from UserPriv as UP inner join [User] as U" +
                       " on U.ID = UP.UserID" +
                       " where Up.IsRevoke = {false} and Up.Archived = {false} and up.Deleted = {false} and U.Deleted = {false} and U.Archived = {false} and (PrivName = '{0}' or PrivName = '{1}') " +
                         "union " +
                       "select U.* from ((GroupPriv as GP inner join [Group] as G on G.ID = Gp.GroupID) inner join [User] as U on U.GroupID = G.ID)" +

                       " where GP.Archived = {false} and GP.Deleted = {false} and U.Deleted = {false} and U.Archived = {false} and G.Archived = {false} and G.Deleted = {false} and (PrivName = '{0}' or PrivName = '{1}') order by U.ID", priv, priv2));
        }
        /// <summary>
        /// Same two queries, returning ForeignID, with UNION keeping each id once. The id is taken
        /// whatever ForeignTable the user has.
        /// </summary>
        public static List<int> GetFieldModeContactIDs()
        {
            string priv = TConst.ePriv.GarroraJobs.ToString();
            string priv2 = TConst.ePriv.CertCanUseTablet.ToString();

            return Sql.ExecuteSQLGetIntList(Sql.Format("select U.ForeignID from UserPriv as UP inner join [User] as U" +
                       " on U.ID = UP.UserID" +
                       " where Up.IsRevoke = {false} and Up.Archived = {false} and up.Deleted = {false} and U.Deleted = {false} and U.Archived = {false} and (PrivName = '{0}' or PrivName = '{1}') " +
                         "union " +
                       "select U.ForeignID from GroupPriv as GP inner join [Group] as G on G.ID = Gp.GroupID inner join [User] as U on U.GroupID = G.ID" +
                       " where GP.Archived = {false} and GP.Deleted = {false} and U.Deleted = {false} and U.Archived = {false} and G.Archived = {false} and G.Deleted = {false} and (PrivName = '{0}' or PrivName = '{1}') ", priv, priv2));
        }

        /// <summary>
        /// Runs the query and builds one TUser per row through LoadData, setting LookupUserName
        /// first so the sort sees names in the right mode. The list is then sorted by DisplayName,
        /// which for linked users may read each company or contact; a sort failure leaves the
        /// database order. GetListEnd always runs, even when reading throws.
        /// </summary>
        public static List<TUser> GetListSQL(string sqlText, bool lookupUserName = true)
        {
            TUser tCheck = new TUser();
            List<TUser> templist = new List<TUser>();

            DbContainer dbSettings = new DbContainer();

            // -1 means no row limit; a value of 0 or more would stop after that many rows.
            Int32 RowLimit = -1;
            try
            {
                dbSettings = GetListStart(sqlText);
                if (dbSettings.dataReader != null)
                {
                    Int32 index = 0;
                    while (dbSettings.dataReader.Read())
                    {
                        index++;
                        tCheck = new TUser();
                        tCheck.LookupUserName = lookupUserName;
                        tCheck.LoadData(dbSettings.dataReader);
                        templist.Add(tCheck);
                        if (RowLimit >= 0 && index >= RowLimit)
                        {
                            break;
                        }
                    }

                    try
                    {
                        // if sorting fails, just leave the returned list as is
                        templist.Sort((TUser a, TUser b) =>
                        {
                            return a.DisplayName.CompareTo(b.DisplayName);
                        });
                    }
                    catch
                    {

                    }
                }
            }
            finally
            {
                GetListEnd(dbSettings);
            }
            return templist;
        }

        protected override eDeleteMethod DeleteMethod()
        {
            // Tells TBase that deleting a user is done by archiving.
            return eDeleteMethod.Archive;
        }


        public void Delete()
        {
            Delete(false, "");
        }

        public void Delete(string additionalAuditInfo)
        {
            Delete(false, additionalAuditInfo);
        }
        /// <summary>
        /// Deletes the user's alias rows and site logins first, then the user. The site login cache
        /// is reset so the logins are read fresh from the database, not from a list that may hold
        /// unsaved edits.
        /// </summary>
        public void Delete(bool deleteFromTable, string additionalAuditInfo)
        {
            foreach (TUserAlias alias in TUserAlias.GetList(_ID))
            {
                alias.Delete(deleteFromTable, additionalAuditInfo);
            }
            SiteLogins_IncludingDeleted_CACHED = false;
            foreach (TSiteLogin siteLogin in SiteLogins_IncludingDeleted)
            {
                siteLogin.Delete();
            }

            base.Delete(deleteFromTable, additionalAuditInfo);
        }

        /// <summary>
        /// Writes the user columns when the user changed or is a draft. Then, on every call, it
        /// writes alias changes, changed privilege containers and changed site logins. The previous
        /// row is read first so that a group change can be detected after the write.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, Int32 previousID)
        {
            ArrayList columns = new ArrayList();

            // Passed by reference to DoUpdate, which hands back the new version number.
            int version = VersionNumber;

            if (SomethingChanged | isDraft)
            {
                TUser previousUser = null;

                try
                {
                    // Read before DoUpdate overwrites the row; a new user has no row, so
                    // previousUser stays null.
                    previousUser = new TUser(this.ID, TBase.eReadOptions.Any_USE_WITH_CARE);
                }
                catch (RecordNotFoundException)
                {

                }

                

                if (Const.CurrentMajorFlavour == eMajorFlavour.Skynet)
                {
                    columns.Add(new columnInfo("UserName", _UserName));
                }
                else
                {
                    // KeyViolation The  users that are linked to a standalone user from Skynet are going to go through the archive/unarchive mess that
                    // our existing workaround is - if this is consolidated into a user level archive/unarchive, the mess can be avoided, but this
                    // is just a workaround, so if we try and update the username and it is a standalone one, change the standalone name to one in [ ]
                    // and just append a few chars to the end. 
                    //
                    if (UserType == eUserTypes.None)
                    {
                        columns.Add(new columnInfo("UserName", UserName));
                    }
                    else
                    {
                        // Example: a contact-linked user shown as 'Field Engineer' is written as
                        // '[Field Engineer]' followed by a 36-character GUID, so the stored value
                        // differs on every save.
                        columns.Add(new columnInfo("UserName", "[" + UserName + "]" + Guid.NewGuid().ToString()));
                    }
                }
                columns.Add(new columnInfo("Password", Password));
                columns.Add(new columnInfo("Description", Description));
                columns.Add(new columnInfo("GroupID", GroupID));
                // IsSuspended goes to the IsDisabled column, matching LoadDataSpecific.
                columns.Add(new columnInfo("IsDisabled", IsSuspended));
                columns.Add(new columnInfo("AccountSuspensionReason", AccountSuspensionReason));
                columns.Add(new columnInfo("ForeignID", _ForeignID));
                columns.Add(new columnInfo("ForeignTable", _ForeignTable));
                columns.Add(new columnInfo("LastLoginDate", LastLoginDate));
                // Stamped with the current time, not the held value, unless
                // UpdateDateModifiedManually is off.
                if (UpdateDateModifiedManually)
                {
                    columns.Add(new columnInfo("DateModifiedManually", DateTime.Now));
                }
                columns.Add(new columnInfo("DeviceToken", DeviceToken));
                columns.Add(new columnInfo("DeviceType", DeviceType));
                columns.Add(new columnInfo("RemoteFlavour", RemoteFlavour));
                columns.Add(new columnInfo("ActiveRemoteSession", ActiveRemoteSession));
                columns.Add(new columnInfo("ChangePasswordAtNextLogin", ChangePasswordAtNextLogin));
                columns.Add(new columnInfo("Anonymised", _Anonymised));
                columns.Add(new columnInfo("AnonymisedDate", _AnonymisedDate));
                columns.Add(new columnInfo("PasswordLastModifiedDate", _PasswordLastModifiedDate));

                // When a GroupID change was recorded, sync status is cleared for the new group and
                // its privilege rows. The old group is cleared too when its id is held as an int.
                if (_propertyChangeValues.ContainsKey("GroupID"))
                {
                    var old = _propertyChangeValues["GroupID"].OldValue;
                    if (old != _propertyChangeValues["GroupID"].NewValue)
                    {
                        Garrora.Utilities.ContactSyncHelpers.ClearSyncStatus(TGroup.DatabaseTableName, GroupID);
                        Garrora.Utilities.ContactSyncHelpers.ClearSyncStatus(TGroupPriv.DatabaseTableName, string.Format("Where GroupID = {0}", GroupID));


                        if (old is int)
                        {
                            int oldid = (int)old;
                            Garrora.Utilities.ContactSyncHelpers.ClearSyncStatus(TGroup.DatabaseTableName, oldid);
                            Garrora.Utilities.ContactSyncHelpers.ClearSyncStatus(TGroupPriv.DatabaseTableName, string.Format("Where GroupID = {0}", oldid));
                        }
                    }
                }
                // DoUpdate inserts or updates the row and returns its ID, which a new user needs
                // before alias and privilege rows can point at it.
                ID = DoUpdate(columns, ref version, isDraft);
                

                VersionNumber = version;

                // These steps run only after the row is written. A group change on an existing
                // user triggers a privilege check on the previous user, and
                // TLicence.RemoveExcessLicences runs unless DisableExcessLicenceRemoval is set.
                if (!AvoidDoingAdditionalProcessingInUpdateSpecific)
                {
                    if (FailSafeFlagToStopRecursivnessInUpdate == true)
                    {
                        // Check that our group id is valid
                        //
                        if (previousUser != null && previousUser.GroupID != this.GroupID)
                        {
                            try
                            {
                                PrivCheck.Check(previousUser, TConst.ePriv.UNDEFINED);
                            }
                            catch (GarroraMissingPrivilegeException)
                            {
                                // It has checked to see if the accessor has ePriv.UNDEFINED, and mainly because they haven't caused it to be evaluated.
                                // so we can't. But the whole purpose of this code is just to check that the group id is a valid inside option.
                            }
                        }
                    }

                    if (DisableExcessLicenceRemoval == false)
                    {
                        TLicence.RemoveExcessLicences();
                    }
                }
            }

            // Runs even when no user column changed: every listed alias goes to TUserAlias.Create,
            // and those marked deleted in memory go to RemoveAlias.
            if (_Aliases != null)
            {
                foreach (TUser alias in _Aliases)
                {
                    if (alias.InMemoryDeleted)
                    {
                        TUserAlias.RemoveAlias(_ID, alias._ID);
                    }
                    else
                    {
                        TUserAlias.Create(_ID, alias._ID, IsDemo);
                    }
                }
            }
            // Turns changed containers back into this user's UserPriv rows. Grant makes or updates
            // a grant row, Revoke makes or updates a revoke row, and neither deletes any existing
            // row so the group setting applies. Notify is turned off on each row before it is
            // written, and the third TUserPriv constructor argument is false for a grant and true
            // for a revoke.
            if (_PrivContainers != null)
            {
                List<PrivContainer> containersThatHaveChanged = _PrivContainers.FindAll(o => o.SomethingChanged);
                if (containersThatHaveChanged.Count > 0)
                {
                    List<TUserPriv> up = TUserPriv.GetListForUser(ID);
                    foreach (PrivContainer pc in containersThatHaveChanged)
                    {
                        if (pc.SomethingChanged)
                        {
                            if (pc.Grant == true)
                            {
                                TUserPriv upriv = up.Find(o => o.PrivName == pc.Privilege.Name);
                                if (upriv != null)
                                {
                                    if (upriv.IsGrant == false)
                                    {
                                        upriv.Notify = false;
                                        upriv.IsGrant = true;
                                        upriv.Update();
                                    }
                                    else
                                    {
                                        // An existing grant row is still marked changed and saved,
                                        // even though its flags already match.
                                        if (pc.SomethingChanged)
                                        {
                                            upriv.SetSomethingChanged();
                                            upriv.Update();
                                        }
                                    }

                                }
                                else
                                {
                                    upriv = new TUserPriv(ID, pc.Privilege.Name, false);
                                    upriv.Notify = false;
                                    upriv.Add();
                                    upriv.Update();
                                    up.Add(upriv);
                                }
                            }
                            else if (pc.Revoke == true)
                            {
                                TUserPriv upriv = up.Find(o => o.PrivName == pc.Privilege.Name);
                                if (upriv != null)
                                {
                                    if (upriv.IsRevoke == false)
                                    {
                                        upriv.Notify = false;
                                        upriv.IsRevoke = true;
                                        upriv.Update();
                                    }
                                    else
                                    {
                                        if (pc.SomethingChanged)
                                        {
                                            upriv.SetSomethingChanged();
                                            upriv.Update();
                                        }
                                    }
                                }
                                else
                                {
                                    upriv = new TUserPriv(ID, pc.Privilege.Name, true);
                                    upriv.Notify = false;
                                    upriv.Add();
                                    upriv.Update();
                                    up.Add(upriv);
                                }
                            }
                            else
                            {
                                // Neither grant nor revoke, so it should not be added
                                //
                                TUserPriv upriv = up.Find(o => o.PrivName == pc.Privilege.Name);
                                if (upriv != null)
                                {
                                    upriv.Notify = false;
                                    upriv.Delete();
                                }
                            }

                            // Clearing the flag stops the next save from writing the same
                            // container again.
                            pc.SomethingChanged = false;
                        }
                    }
                }
            }
            // Changed logins are added first when new (ID 0 or less) and then updated. A saved
            // login with an ID above 0 that is marked deleted in memory is deleted. A new login
            // marked deleted in memory is never written.
            if (_SiteLogins_IncludingDeleted != null)
            {
                foreach (TSiteLogin siteLogin in _SiteLogins_IncludingDeleted)
                {
                    if (siteLogin.SomethingChangedDeep)
                    {
                        if (!siteLogin.InMemoryDeleted)
                        {
                            if (siteLogin.ID <= 0)
                            {
                                siteLogin.Add(false);
                            }
                            siteLogin.Update();
                        }
                    }
                    if (siteLogin.ID > 0)
                    {
                        if (siteLogin.InMemoryDeleted)
                        {
                            siteLogin.Delete();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// supply a valid open data reader
        /// </summary>
        /// <param name="dr"></param>
        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
        {
            try
            {
                // Runs first so privilege lists, link and aliases from an earlier row are not
                // reused after loading this one.
                ClearCache();

                _UserName = AssignValue(_UserName, dr["UserName"]);
                _Password = AssignValue(_Password, dr["Password"]);
                _Description = AssignValue(_Description, dr["Description"]);
                _GroupID = AssignValue(_GroupID, dr["GroupID"]);
                _IsSuspended = AssignValue(_IsSuspended, dr["IsDisabled"]);
                _AccountSuspensionReason = AssignValue(_AccountSuspensionReason, dr["AccountSuspensionReason"]);
                _ForeignID = AssignValue(_ForeignID, dr["ForeignID"]);
                _ForeignTable = AssignValue(_ForeignTable, dr["ForeignTable"]);
                _LastLoginDate = AssignValue(_LastLoginDate, dr["LastLoginDate"]);
                _DateModifiedManually = AssignValue(_DateModifiedManually, dr["DateModifiedManually"]);
                _deviceToken = AssignValue(_deviceToken, dr["DeviceToken"]);
                _deviceType = AssignValue(_deviceType, dr["DeviceType"]);
                _ActiveRemotesession = AssignValue(_ActiveRemotesession, dr["ActiveRemoteSession"]);
                _PasswordLastModifiedDate = AssignValue(_PasswordLastModifiedDate, dr["PasswordLastModifiedDate"]);

                // RemoteFlavour is read as text and parsed; Enum.Parse accepts either the name or
                // the number, for example 'Sales' or '3'. Empty text, or text that does not parse,
                // leaves None_or_Inherited.
                _RemoteFlavour = TUser.eRemoteFlavour.None_or_Inherited;
                string tempval = TUser.eRemoteFlavour.None_or_Inherited.ToString();
                tempval = AssignValue(tempval, dr["RemoteFlavour"]);
                _ChangePasswordAtNextLogin = AssignValue(_ChangePasswordAtNextLogin, dr["ChangePasswordAtNextLogin"]);
                try
                {
                    if (!string.IsNullOrEmpty(tempval))
                    {
                        _RemoteFlavour = (TUser.eRemoteFlavour)Enum.Parse(typeof(TUser.eRemoteFlavour), tempval);
                    }
                }
                catch
                {

                }
                _Anonymised = AssignValue(_Anonymised, dr["Anonymised"]);
                _AnonymisedDate = AssignValue(_AnonymisedDate, dr["AnonymisedDate"]);
            }
            catch (IndexOutOfRangeException ex)
            {
                // An IndexOutOfRangeException means the reader lacks a column. Fields after it
                // keep their earlier values, and MissingColumnError receives the table name and
                // message.
                MissingColumnError(DatabaseTableName, ex.Message);
            }
        }


        public override string ToString()
        {
            return UserName;
        }

        public List<TPrivilege> EvaluatePrivs()
        {
            // Always reloads both privilege lists from the database.
            return EvaluatePrivs(true);
        }

        /// <summary>
        /// With reloadPrivileges false, the lists already held are reused, with empty ones created
        /// if null, and only EffectivePrivs is recomputed. Either way, rows whose privilege did not
        /// resolve are dropped. A suspended user ends with an empty EffectivePrivs, which is also
        /// the list returned.
        /// </summary>
        public List<TPrivilege> EvaluatePrivs(bool reloadPrivileges)
        {
            if (reloadPrivileges)
            {
                _GroupPrivs = TGroupPriv.GetListForGroup(_GroupID);
                _UserPrivs = TUserPriv.GetListForUser(_ID);
                foreach (TUserPriv up in _UserPrivs)
                {
                    up.ParentObject = this;
                }
            }
            else
            {
                if (_GroupPrivs == null)
                {
                    _GroupPrivs = new List<TGroupPriv>();
                }
                if (_UserPrivs == null)
                {
                    _UserPrivs = new List<TUserPriv>();
                }
            }

            // Remove any where we didn't manage to get a valid privilege back !
            //
            _GroupPrivs.RemoveAll(o => (o.Privilege == null));
            _UserPrivs.RemoveAll(o => (o.Privilege == null));


            _EffectivePrivs = EvaluatePrivs(_GroupPrivs, _UserPrivs);
            if (IsSuspended)
            {
                _EffectivePrivs.Clear();
            }
            return _EffectivePrivs;
        }

        // ORDER MATTERS  - Promotion and notification translates off the order
        public static List<TPrivilege> EvaluatePrivs(List<TGroupPriv> groupPrivs, List<TUserPriv> userPrivs)
        {
            List<TPrivilege> effectivePrivs = new List<TPrivilege>();
            // Add group privs
            //
            foreach (TGroupPriv groupPriv in groupPrivs)
            {
                TUserPriv upriv = userPrivs.Find(o => o.PrivName == groupPriv.PrivName);
                if (upriv == null || upriv.IsRevoke == false)
                {
                    TPrivilege priv = TPrivilege.NameToPriv(groupPriv.PrivName);
                    if (priv != null)
                        effectivePrivs.Add(priv);
                }
            }
            // Add user privs
            //
            foreach (TUserPriv userPriv in userPrivs)
            {
                if (userPriv.IsRevoke == false)
                {
                    TPrivilege priv = TPrivilege.NameToPriv(userPriv.PrivName);
                    if (priv != null && !effectivePrivs.Contains(priv))
                    {
                        effectivePrivs.Add(priv);
                    }
                }
            }
            return effectivePrivs;
        }

        /// <summary>
        /// True only if every listed privilege passes HasPrivilege. The check stops at the first
        /// failure, and an empty list gives true.
        /// </summary>
        public bool HasPrivileges(params TConst.ePriv[] privilegeList)
        {
            bool hasAll = true;
            foreach (TConst.ePriv p in privilegeList)
            {
                if (HasPrivilege(p) == false)
                {
                    hasAll = false;
                    break;
                }
            }

            return hasAll;
        }

        /// <summary>
        /// Uses the opted-out rules of HasPrivilege.
        /// </summary>
        public bool HasPriviledgeAndNotOptedOut(TConst.ePriv priv)
        {
            return HasPrivilege(priv, true);
        }

        public bool HasPrivilege(TConst.ePriv privilege)
        {
            return HasPrivilege(privilege, false);
        }

        /// <summary>
        /// In the GarroRaLite minor flavour with isOptedOut, the answer is just whether the
        /// privilege is in GARRORA_LITE_PRIVS, ignoring this user's privileges. Otherwise the user
        /// must hold it in EffectivePrivs. In the Garrora major flavour, the privilege must also
        /// list no minor flavours or include the current one. With isOptedOut, a held privilege
        /// also needs TPrivilege.HasVisibilitySetting to return true.
        /// </summary>
        private bool HasPrivilege(TConst.ePriv privilege, bool isOptedOut)
        {
            bool r = false;

            bool isGarroraLite = TContext.Current.ApplicationFlavour.Minor == eMinorFlavour.GarroRaLite;

            if (isOptedOut == true && isGarroraLite == true)
            {
                r = TConst.GARRORA_LITE_PRIVS.Contains(privilege);
            }
            else
            {
                if (EffectivePrivs != null)
                {
                    r = EffectivePrivs.Find(o => o.Enum == privilege) != null;
                    if (r == true)
                    {
                        if (TContext.Current.ApplicationFlavour.Major == eMajorFlavour.Garrora)
                        {
                            // A privilege missing from TPrivilege.GetList() keeps r true here,
                            // since only a found entry can be limited by minor flavour.
                            TPrivilege foundPriv = TPrivilege.GetList().Find(o => o.Enum == privilege);
                            if (foundPriv != null)
                            {
                                r = false;
                                if (foundPriv.MinorFlavours.Count == 0 || foundPriv.MinorFlavours.Contains(TContext.Current.ApplicationFlavour.Minor))
                                {
                                    // It has our minor flavour (or none)
                                    //
                                    r = true;
                                }
                            }
                        }
                    }

                    if (isOptedOut && r == true)
                    {
                        r = TPrivilege.HasVisibilitySetting(privilege);
                    }
                }

            }

            return r;
        }
        //
        ///   ▄▄▄  ▐ ▄ •▌ ▄ ·. ▄▄▄▄·       ▄▄▄▄▄▄▄▄  ▄▄▄  ▪   ▄▄▌  
        ///   ▀▄ █·•█▌▐███▪▪▐███▪ ██•  ▪   •██  ▀▄ █·██ ██ ██•  
        ///   ▐▀▀▄ ▐█▐▐▌██▀·▐█▐█.▪▐█▪ ▄█▀▄  ▐█.▪▐▀▀▄ ▐█·▐█·██▪  
        ///   ▐█•█▌██▐█▌▐█▪▐█▌▐█▌·██▌.▐█▌.▐▌ ▐█▌·▐█•█▌▐█▌▐█▌▐█▌▐▌
        ///   .▀  ▀▀▀ ▀▪ ·▀▀▀ ▀▀▀ ▀▀▀  ▀█▄▀▪ ▀▀▀ .▀  ▀▀▀▀ ▀▀▀.▀▀▀ 


        public void SetEncryptedPassword(string encryptedText)
        {
            // Stores an already-encrypted value directly, with no encryption, change check,
            // notification or PasswordLastModifiedDate update.
            _Password = encryptedText;
        }

        //
        ///   .▄▄▄  ▄▄▄· .▄▄ · .▄▄ ·       ·▄▄▄▄•      ▄▄▄  ·▄▄▄▪   ▐ ▄ ▄▄▄▄▄
        ///   ▐▀•▀█ ▐█ ▀█ ▐█ ▀. ▐█ ▀.       ▪▀·.█▌▪     ▀▄ █·▐▄▄·██ •█▌▐█•██  
        ///   █▌·.█▌▄█▀▀█ ▄▀▀▀█▄▄▀▀▀█▄ ▄█▀▄ ▐█▪▐█· ▄█▀▄ ▐▀▀▪▄██▪▐█▐▐▌ ▐█.▪
        ///   ▐█▪▄█·▐█ ▪▐▌▐█▄▪▐█▐█▄▪▐█▐█▌.▐▌▐█▌██▐█▌.▐▌▐█▄▄▌██▌.██▐█▌ ▐█▌·
        ///   ·▀▀▀  ▀  ▀  ▀▀▀▀  ▀▀▀▀  ▀█▄▀▪▀▀▀▀▀•  ▀█▄▀▪ ▀▀▀ ▀▀▀ ▀█▄▀▪▀▀▀ 

        public bool PasswordIsOneWayEncrypted
        {
            get
            {
                // One-way values are recognised by the TCrypt.HashTag prefix; a null Password
                // throws here.
                return Password.StartsWith(TCrypt.HashTag);
            }
        }

        //
        // Compares the supplied text against the current password - handling the one-way
        // encryption situation
        //
        public bool PasswordMatches(string PlainTextPassword)
        {
            // The plain text is encrypted in the same mode as the stored value and the two strings
            // are compared. A match therefore relies on EncryptText returning the same output for
            // the same input and mode.
            bool r = false;

            // problems arise when encryption is one-way, because it can't decrypt it.
            if (Password.StartsWith(TCrypt.HashTag))
            {
                // The password is one way encrypted, so we should use one way encryption to test against it
                //
                string encryptedPlainTextPassword = TCrypt.EncryptText(PlainTextPassword, TCrypt.ePurpose.user, true);
                r = (encryptedPlainTextPassword == Password);
            }
            else
            {
                // The password is not one way encrypted, but we are using it on a one way software, so we have to do it the old fashioned way...
                //
                string encryptedPlainTextPassword = TCrypt.EncryptText(PlainTextPassword, TCrypt.ePurpose.user, false);
                r = (encryptedPlainTextPassword == Password);
            }

            return r;
        }


        public void SetAsDefaultLogin(string ConnectionName)
        {
            // Remembers this user for the connection under a hash built from the connection name,
            // user name, stored password and current Windows account SID, encrypted with the passw
            // purpose. The hash stops matching in GetDefaultUser if any of these change, for
            // example after a password change or under another Windows account.
            string hash = TCrypt.EncryptText(DefaultUsersList.hashKey(ConnectionName, UserName, Password, System.Security.Principal.WindowsIdentity.GetCurrent().User.ToString()), TCrypt.ePurpose.passw, false);
            DefaultUsersList.SetDefaultUser(new DefaultUserRecord() { DefaultUser = UserName, Connection = ConnectionName, Hash = hash });
        }

        /// <summary>
        /// One-entry cache for GetUserName, holding the time of last use, the user id and the name
        /// found.
        /// </summary>
        private static Tuple<DateTime, int, string> _cahcedPreviousUsername = null;
        public static string GetUserName(int id, string defaultName = "unknown")
        {
            // Returns the display name for an id, or defaultName when no record is found. A repeat
            // call for the same id within one minute of the previous call is answered from the
            // cache, and each hit restarts the minute. Example: id 7 at 10:00:00 reads the
            // database, and id 7 at 10:00:50 and 10:01:40 are both cached; a call for id 8
            // replaces the entry.
            string name = defaultName;
            bool go = true;
            try
            {
                if (_cahcedPreviousUsername != null && 
                    ((DateTime.Now - _cahcedPreviousUsername.Item1) < new TimeSpan(0,1,0)) &&
                    _cahcedPreviousUsername.Item2 == id)
                {
                    // OPTIMISATION - For something that doesn't really NEED to be done any faster, it is recalled enough, so we cache it.
                    name = _cahcedPreviousUsername.Item3;
                    _cahcedPreviousUsername = new Tuple<DateTime, int, string>(DateTime.Now, id, name);
                    go = false;
                }


                if (go)
                {
                    // A different id, an expired entry or no entry leads here, and the cache is
                    // refreshed with the new name.
                    name = new TUser(id, TBase.eReadOptions.AnyButDraft, false).DisplayName;
                    _cahcedPreviousUsername = new Tuple<DateTime, int, string>(DateTime.Now, id, name);
                }
            }
            catch (RecordNotFoundException)
            {

            }

            return name;
        }

        //
        //     ▄▄▄· ▪   ▐ ▄ ·▄▄▄▄       ▐ ▄ ▄ •▄ ▄▄▄ . ▄▄▄·     ▄▄▄·  ▄▄▄· • ▌ ▄ ·. 
        //     ▐█ ▀█ ██ •█▌▐███▪ ██     •█▌▐████▪▐█▀▄.▀·▐█ ▀█     ▐█ ▀█ ▐█ ▀█ ·██ ▐███▪
        //     ▄█▀▀█ ▐█·▐█▐▐▌▐█· ▐█▌    ▐█▐▐▌▐█· ▐█▌▐▀▀▪▄▄█▀▀█     ▄█▀▀█ ▄█▀▀█ ▐█ ▌▐▌▐█·
        //     ▐█ ▪▐▌▐█▌██▐█▌██. ██     ██▐█▌██. ██ ▐█▄▄▌▐█ ▪▐▌    ▐█ ▪▐▌▐█ ▪▐▌██ ██▌▐█▌
        //      ▀  ▀ ▀▀▀▀▀ █▪▀▀▀▀▀•     ▀▀ █▪▀▀▀▀▀•  ▀▀▀  ▀  ▀      ▀  ▀  ▀  ▀ ▀▀  █▪▀▀▀
        //
        public static TUser FindUserSkyNet(string UserName, string Password, string databaseGUID)
        {
            // Looks only at users of the given Skynet database GUID, matches the user name
            // ignoring case, and accepts the password in either reversible or one-way encrypted
            // form. GetListSQL re-sorts rows by DisplayName, so with several matches the last in
            // that order wins. An empty or null name or password returns null.
            TUser user = null;
            if (UserName != null && UserName.Length > 0 && Password != null && Password.Length > 0)
            {
                List<TUser> users = TUser.GetListSQL(Sql.Format("select * from {0} where [_SKYNET_DatabaseGUID]='{1}' {!dad} order by dateadded desc ", DatabaseTableName, databaseGUID?.Replace("'", "''")));
                foreach (TUser tu in users)
                {
                    var s1 = tu.UserName.ToLower();
                    var s2 = UserName.ToLower();
                    // match?
                    if (s1 == s2)
                    {
                        if (tu.Password == Core.TCrypt.EncryptText(Password, TCrypt.ePurpose.user, false))
                        {
                            user = tu;
                        }
                        else if (tu.Password == Core.TCrypt.EncryptText(Password, TCrypt.ePurpose.user, true))
                        {
                            user = tu;
                        }
                    }
                }
            }


            return user;
        }

        /// <summary>
        /// Find User by username and password .
        /// ignores case of username.
        /// </summary>
        /// <param name="UserName"></param>
        /// <param name="Password"></param>
        /// <returns>the matchign user or null</returns>
        public static TUser FindUser(string UserName, string Password)
        {
            return FindUser(UserName, Password, true);
        }

        //
        //     ▄▄▄· ▪   ▐ ▄ ·▄▄▄▄       ▐ ▄ ▄ •▄ ▄▄▄ . ▄▄▄·     
        //     ▐█ ▀█ ██ •█▌▐███▪ ██     •█▌▐████▪▐█▀▄.▀·▐█ ▀█     
        //     ▄█▀▀█ ▐█·▐█▐▐▌▐█· ▐█▌    ▐█▐▐▌▐█· ▐█▌▐▀▀▪▄▄█▀▀█     
        //     ▐█ ▪▐▌▐█▌██▐█▌██. ██     ██▐█▌██. ██ ▐█▄▄▌▐█ ▪▐▌    
        //      ▀  ▀ ▀▀▀▀▀ █▪▀▀▀▀▀•     ▀▀ █▪▀▀▀▀▀•  ▀▀▀  ▀  ▀      
        //
        public static TUser FindUser(string UserName, string Password, bool ignoreUserNameCase)
        {
            // Scans every user from GetList(), comparing names (ignoring case by default) and
            // comparing the stored password only with the reversible encryption of the supplied
            // text, so a one-way stored password never matches here. The last match in DisplayName
            // order is returned, or null for no match or empty input.
            TUser user = null;
            if (UserName != null && UserName.Length > 0 && Password != null && Password.Length > 0)
            {
                List<TUser> users = TUser.GetList();
                foreach (TUser tu in users)
                {
                    var s1 = tu.UserName;
                    var s2 = UserName;
                    if (ignoreUserNameCase)
                    {
                        s1 = tu.UserName.ToLower();
                        s2 = UserName.ToLower();
                    }
                    // match?
                    if (s1 == s2 && tu.Password== Core.TCrypt.EncryptText(Password, TCrypt.ePurpose.user, false))
                    {
                        user = tu;
                    }
                }
            }


            return user;
        }

        /// <summary>
        /// Find User by Staff object - 1:1 relationship between User and contact for staff.
        /// </summary>
        /// <param name="staff"></param>
        /// <returns>the matchign user or null</returns>
        public static TUser FindUser(TStaff staff)
        {
            // Returns the user whose linkid and linkType columns point at this staff record, or
            // null; staff must not be null.
            Int32? found = Sql.ExecuteGetFirstValue(Sql.Format("select id from [user] where linkid={0} and linkType='{1}' {!dad}", staff.ID, "STAFF"));

            if (found != null)
                return new TUser(found.Value, eReadOptions.AnyButDraft);
            else
                return null;
        }

        /// <summary>
        /// Find User by username
        /// </summary>
        /// <param name="UserName"></param>
        /// <returns>the matchign user or null</returns>
        public static TUser FindUser(string UserName)
        {
            // Single quotes are doubled for the SQL text, so UserName must not be null here. A
            // user name match among non-deleted, non-draft users wins. Otherwise a contact-linked
            // user matches when the contact's first name and surname, joined by one space, equal
            // the text: 'A B' matches FirstName 'A' and Surname 'B'.
            UserName = UserName.Replace("'", "''");
            Int32? found = Sql.ExecuteGetFirstValue(Sql.Format("select id from [user] where username = '{0}' {!deleted} {!draft}", UserName));

            if (found != null)
                return new TUser(found.Value, eReadOptions.AnyButDraft);


            // or by contact name???
            found = Sql.ExecuteGetFirstValue(Sql.Format("select [user].id from [user], [Contact] where [user].ForeignTable = '{0}' " +
                                                                        "and [user].ForeignID = [Contact].ID " +
                                                                        "and [contact].FirstName+' '+[Contact].Surname = '{1}' ", TContact.DatabaseTableName, UserName));

            if (found != null)
                return new TUser(found.Value, eReadOptions.AnyButDraft);



            return null;
        }

        public static Int32? FindUserID(string UserName)
        {
            // Same two lookups as FindUser(string), returning only the id; a null name is passed
            // through as null.
            UserName = UserName?.Replace("'", "''");
            // with findUser
            Int32? found = Sql.ExecuteGetFirstValue(Sql.Format("select id from [user] where username = '{0}' {!deleted} {!draft}", UserName));

            // or by contact name???
            if (found == null)
            {
                found = Sql.ExecuteGetFirstValue(Sql.Format("select [user].id from [user], [Contact] where [user].ForeignTable = '{0}' " +
                                                                            "and [user].ForeignID = [Contact].ID " +
                                                                            "and [contact].FirstName+' '+[Contact].Surname = '{1}' ", TContact.DatabaseTableName, UserName));
            }

            return found;
        }


        //
        //    ·▄▄▄▄  ▄▄▄ .·▄▄▄·▄• ▄▌▄ •▄       ▄▄▌   ▄▄▄· ▄▄ • ▪   ▐ ▄ 
        //    ██▪ ██ ▀▄.▀·▐█ ▄███▪██▌█▌▄▌▪     ██•  ▐█ ▀█▐█ ▀ ▪██ •█▌▐█
        //    ▐█· ▐█▌▐▀▀▪▄ ██▀··██·▐█▐▐▌▄█▀▄     ██▪  ▄█▀▀█▄█ ▀█▄▐█·▐█▐▐▌
        //    ██. ██ ▐█▄▄▌▐█▪·•▐█▌██▐█▌▐█▌.▐▌    ▐█▌▐▌▐█ ▪▐▐█▄▪▐█▐█▌██▐█▌
        //    ▀▀▀▀▀•  ▀▀▀ .▀  •▀▀▀▀ ▀▪ ▀█▄▀▪    .▀▀▀  ▀  ▀ ·▀▀▀▀ ▀▀▀▀ ▀▪
        //
        public static TUser GetDefaultUser(string ConnectionName)
        {
            return GetDefaultUser(ConnectionName, null);
        }


        public static TUser GetDefaultUser(string ConnectionName, List<TUser> allUsers)
        {
            // Finds the user remembered for this connection by matching the stored name exactly
            // and rebuilding the hash that SetAsDefaultLogin made. The hash is tried with the
            // stored password as is and, when the password is reversible, with its decrypted form.
            // allUsers lets a caller reuse a list, and null loads GetList(). A user who must
            // change password at next login is never returned.
            TUser user = null;

            DefaultUserRecord d = DefaultUsersList.GetDefaultUser(ConnectionName);
            if (d != null)
            {
                // The SID ties the remembered login to the Windows account running the program.
                string sid = System.Security.Principal.WindowsIdentity.GetCurrent().User.ToString();

                if (allUsers == null)
                {
                    allUsers = GetList();
                }

                // The loop does not stop at a match, so with duplicate names the last matching
                // user in the list wins.
                foreach (TUser tu in allUsers)
                {
                    if (d.DefaultUser == tu.UserName)
                    {
                        string wantedHash1 = "";

                        // Data may be modified from Skynet, so it may not be one-way encrypted for the initial saving, we have to handle this condition worst case & hacky.
                        //
                        if (tu.PasswordIsOneWayEncrypted == false)
                        {
                            wantedHash1 = TCrypt.EncryptText(DefaultUsersList.hashKey(ConnectionName, tu.UserName, TCrypt.DecryptText(tu.Password, TCrypt.ePurpose.user), sid), TCrypt.ePurpose.passw, false);
                        }

                        string wantedHash2 = TCrypt.EncryptText(DefaultUsersList.hashKey(ConnectionName, tu.UserName, tu.Password, sid), TCrypt.ePurpose.passw, false);

                        if (wantedHash1 == d.Hash)
                        {
                            // Password is valid WITHOUT 1-way encryption - found difference
                            user = tu;
                        }
                        else if (wantedHash2 == d.Hash)
                        {
                            user = tu;
                        }

                    }
                }
            }
            //
            // needs to change password at next login - don't allow login
            //
            if (user != null)
            {
                if (user.ChangePasswordAtNextLogin)
                {
                    user = null;
                }
            }
            return user;

        }

        public static void ClearDefaultUser(string ConnectionName)
        {
            DefaultUsersList.ClearDefaultUser(ConnectionName);
        }

        public static void ClearAllDefaultUsers()
        {
            DefaultUsersList.ClearAllDefaultUsers();
        }


        //
        //    ▄·· ▄▌       ▄▄▌   ▄▄▄·  ▄▄ • ▪   ▐ ▄ 
        //    ▐█ ▌▪     ▪     ██•  ▐█ ▀█ ▐█ ▀ ▪██ •█▌▐█
        //    ▄█▀▄     ▄█▀▄ ▄█▀▄ ██▪  ▄█▀▀█ ▄█ ▀█▄▐█·▐█▐▐▌
        //    ▐█▌.▐▌    ▐█▌.▐▌▐█▌.▐▌▐█▌▐▌▐█ ▪▐▌▐█▄▪▐█▐█▌██▐█▌
        //     ▀█▄▀▪.▀   ▀█▄▀▪ ▀█▄▀▪.▀▀▀  ▀  ▀ ·▀▀▀▀ ▀▀▀▀ ▀▪
        //
        public static void LogLogin()
        {
            // Records a login for the current session user. It reloads that user, stamps
            // LastLoginDate without touching DateModifiedManually, saves, then writes a Login
            // audit entry naming Web or Desktop and the machine. A missing user or a lock failure
            // silently skips the rest, including the audit entry.
            TUserInfo userInfo = Garrora.Data.TBase.GetUserInfo();

            Int32 id = userInfo.UserID;
            try
            {
                string UseType;
                TUser user = new TUser(id, eReadOptions.AnyButDraft);
                user.LastLoginDate = DateTime.Now;
                user.UpdateDateModifiedManually = false; // because this isn't REALLY manual, so it shouldn't update modified manually !
                user.Update();

                if (TDbConfig.www)
                    UseType = "Web";
                else
                    UseType = "Desktop";

                TAudit.Write(TConst.AuditType.Login, "User " + user.DisplayName + " logged in on " + UseType + " from " + userInfo.MachineName);

            }
            catch (RecordNotFoundException)
            {

            }
            catch (GarroraLockException)
            {

            }
        }



        /// <summary>
        /// Add alias
        /// </summary>
        /// <param name="childUserID"></param>
        /// <returns></returns>
        public bool AddAlias(Int32 childUserID)
        {
            // Makes childUserID an alias of this user. Aliasing oneself throws. A
            // GarroraKeyViolation from adding or saving the alias row cancels it and returns
            // false; otherwise the result is true.
            bool r = false;

            if (childUserID == _ID)
            {
                throw new GarroraGeneralException("Cannot create a user alias to yourself");
            }

            TUserAlias newAlias = new TUserAlias();
            try
            {
                newAlias.Add();
                newAlias.ParentUserID = _ID;
                newAlias.ChildUserID = childUserID;
                newAlias.Update();
                r = true;
            }
            catch (GarroraKeyViolation)
            {
                newAlias.Cancel();
            }

            return r;
        }

        public void DeleteAlias(Int32 childUserID)
        {
            // Deletes the first live alias row for this parent and child; nothing happens when
            // there is none.
            Int32? result = Sql.ExecuteGetFirstValue(Garrora.Data.Sql.Format(@"select id from useralias where childuserid = {0} and parentuserid = {1} {!deleted} {!draft}",
                                                                                  childUserID, _ID));
            if (result != null)
            {
                TUserAlias ua = new TUserAlias(result.Value, eReadOptions.Active);
                ua.Delete();
            }
        }


        public override void LockDeep()
        {
            // Reads the user's privilege and alias rows before locking the user, then locks each
            // of them in turn. If a Lock call throws, the locks already taken stay in place.
            List<TUserPriv> privs = TUserPriv.GetListForUser(ID);
            List<TUserAlias> aliases = TUserAlias.GetList(ID);

            Lock();

            foreach (var o in privs)
            {
                o.Lock();
            }
            foreach (var o in aliases)
            {
                o.Lock();
            }
        }

        public override void UnlockDeep(bool force)
        {
            // Same order as LockDeep, using Unlock(force) on the user, its privilege rows and its
            // aliases.
            List<TUserPriv> privs = TUserPriv.GetListForUser(ID);
            List<TUserAlias> aliases = TUserAlias.GetList(ID);

            Unlock(force);

            foreach (var o in privs)
            {
                o.Unlock(force);
            }
            foreach (var o in aliases)
            {
                o.Unlock(force);
            }
        }

        public override void DeleteDeep(bool deleteFromTable)
        {
            // Privilege and alias rows are read before Delete, which already deletes aliases and
            // site logins. The privilege rows and the captured aliases are then deleted with the
            // same table flag and audit text.
            List<TUserPriv> privs = TUserPriv.GetListForUser(ID);
            List<TUserAlias> aliases = TUserAlias.GetList(ID);

            Delete(deleteFromTable, "Garrora.Data.TUser.DeleteDeep");

            foreach (var o in privs)
            {
                o.Delete(deleteFromTable, "Garrora.Data.TUser.DeleteDeep");
            }
            foreach (var o in aliases)
            {
                o.Delete(deleteFromTable, "Garrora.Data.TUser.DeleteDeep");
            }
        }

        /// <summary>
        /// Generate a new unique user name based on the 'User 1, User 2' pattern for new users
        /// </summary>
        /// <param name="existingUsers">users whose names are already taken</param>
        /// <returns>the new user name</returns>
        public static string GenerateUniqueName(List<TUser> existingUsers)
        {
            // default
            string Name = null;

            // Tries 'User 1', 'User 2' and so on against the existing UserName values (exact
            // match) and returns the first free one. With 'User 1' and 'User 3' taken, the result
            // is 'User 2'; an empty list gives 'User 1'. A null list gives plain 'User' without
            // checking.
            int attempts = 1;

            if (existingUsers != null)
            {
                // attempt until we find a username that isn't already taken.

                while (Name == null)
                {
                    string candidate = string.Format("{0} {1}", DEFAULT_USER_NAME, attempts++.ToString());

                    if (existingUsers.Find(o => o.UserName == candidate) == null)
                    {
                        Name = candidate;
                    }
                }
            }
            else
            {
                Name = DEFAULT_USER_NAME;
            }

            return Name;
            
        }
        
        //
        //    .▄▄ ·  ▄▄▄·▄▄▄ ·▄▄▄▪      ▄▄▄  ▪        ▐▄• ▄      
        //    ▐█ ▀. ▐█ ▄█▀▄.▀▐▄▄·▀▄ █·    ▀▄ █···█▪      █▌█▌▪▪     
        //    ▄▀▀▀█▄ ██▀·▐▀▀▪▄▐▀▀▪▄▐▀▀▄     ▐▀▀▄  ▐█· ▪  ·██·  ▄█▀▄ 
        //    ▐█▄▪▐█▐█▪·•▐█▄▄▌▐█▄▄▌▐█•█▌    ▐█•█▌ ▐█▌██. █▌█▌▪▐█▌.▐▌
        //     ▀▀▀▀ .▀    ▀▀▀  ▀▀▀ .▀  ▀    .▀  ▀ ▀▀▀▀▀•• •▀▀▀  ▀█▄▀▪
        //
        public string RecipientDisplayName => "User: " + UserName;

        //
        //    ▄            ▄▄▌  ▪   ▐ ▄     ▄▄▄·▄▄▄ .·▄▄▄▄  ▄▄▄ .
        //    •█▌▐█▪     ▪ ██•  ██ •█▌▐█   ▄█▀▄ ▀▄.▀·██▪ ██ ▀▄.▀·
        //    ▐█▐▐▌ ▄█▀▄  ██▪  ▐█·▐█▐▐▌  ▐█▌.▐▌▐▀▀▪▄▐█· ▐█▌▐▀▀▪▄
        //    ██▐█▌▐█▌.▐▌▐█▌▐▌▐█▌██▐█▌  ▐█▌.▐▌▐█▄▄▌██. ██ ▐█▄▄▌
        //    ▀▀ █▪ ▀█▄▀▪.▀▀▀ ▀▀▀▀▀ █▪   ▀█▄▀▪ ▀▀▀ ▀▀▀▀▀•  ▀▀▀ 
        //
        public void SetLogin(eUserDeviceLoginType loginType, bool allow)
        {
            // Sets or clears the bit at the login type's position. GAS is 2, so allowing it ORs in
            // 4 and disallowing it ANDs with ~4; other bits are untouched.
            if (allow)
            {
                _UserLogins |= 1 << (int)loginType;
            }
            else
            {
                _UserLogins &= ~(1 << (int)loginType);
            }
        }

        
        public bool HasLogin(TUser.eUserDeviceLoginType loginType)
        {
            // The << operator binds tighter than &, so this tests the single bit for loginType.
            return (_UserLogins & 1 << (int)loginType) != 0;
        }

        [Flags]
        public enum eUserDeviceLoginType
        {
            // Each value is the bit position of that login type in _UserLogins; a set bit allows the login.
            GarroraJobs = 0,
            ELLATRA = 1,
            GAS = 2,
            GENERIC = 3
        }


        /// <summary>
        /// None_or_Inherited is the only value with no licence flavour mapping. Customer is never
        /// offered by GetCurrentValidRemoteFlavours; company users get it through
        /// Remotev5LoginEnabled.
        /// </summary>
        public enum eRemoteFlavour
        {
            None_or_Inherited = 0,
            Engineer = 1,
            Customer = 2,
            Sales = 3,
            ServiceManager = 4,
            Dashboard = 5,
            Site = 6,
        }

        
        /// <summary>
        /// Chooses the wording RemoteFlavourToString uses for None_or_Inherited; every other
        /// flavour reads the same in all contexts.
        /// </summary>
        public enum eRemoteFlavourContext
        {
            Group = 0,
            UserActual = 1,
            UserEffective = 2,
            NewSystem_LoginPerUserOnly = 3,
        }
    }
}
