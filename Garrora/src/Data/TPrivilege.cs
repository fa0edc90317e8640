/*
 * Keeps one shared catalogue of privilege definitions and answers questions about who holds each
 * one. The first call to GetList loads the catalogue once from TConst.GetDefaults into a list and
 * a dictionary keyed by ePriv, under a lock. BuildPriv is the factory those defaults use to create
 * entries. Each entry's Name is what group and user privilege rows are matched on. Groups, Users
 * and EffectiveUsers query those rows again on every read and cache nothing.
 */
using Core;
using Core.Exceptions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;

namespace Garrora.Data
{
    [DataContract]
    public class TPrivilege
    {
        /// <summary>
        /// Created on first read of MinorFlavours, so that getter never returns null; with no
        /// setter, callers add to the returned list itself.
        /// </summary>
        private List<eMinorFlavour> _MinorFlavours;
        public List<eMinorFlavour> MinorFlavours
        {
            get
            {
                if (_MinorFlavours == null)
                {
                    _MinorFlavours = new List<eMinorFlavour>();
                }
                return _MinorFlavours;
            }
        }

        #region PRIVATE DATA
        /// <summary>
        /// Keyed by Enum and also used as the lock object for loading; only _loadPrivs fills it.
        /// </summary>
        private static Dictionary<TConst.ePriv, TPrivilege> _privsdict = new Dictionary<TConst.ePriv, TPrivilege>();
        /// <summary>
        /// Keeps the order given by TConst.GetDefaults; GetList hands out copies of it, never this
        /// list.
        /// </summary>
        private static List<TPrivilege> _privslist = new List<TPrivilege>();
        /// <summary>
        /// Read and written only inside the lock in _checkPrivsLoaded.
        /// </summary>
        private static bool _privsloaded = false;

        /// <summary>
        /// The flag is set only after _loadPrivs returns, so a load that throws on a duplicate is
        /// attempted again on the next call.
        /// </summary>
        internal static void _checkPrivsLoaded()
        {
            lock (_privsdict)
            {
                if (!_privsloaded)
                {
                    _loadPrivs();
                    _privsloaded = true;
                }
            }
        }
        #endregion

        #region LOADALL
        private static void _loadPrivs()
        {
            // The list is replaced first and the dictionary is then rebuilt from it; a second
            // entry with the same Enum stops the load with a developer exception.
            _privslist = TConst.GetDefaults();
            _privsdict.Clear();
            foreach (TPrivilege p in _privslist)
            {
                if (_privsdict.ContainsKey(p.Enum))
                {
                    throw new GarroraDeveloperException("Duplicate ePriv in TConst List<Garrora.Data.TPrivilege> GetDefaults()");
                }
                else
                {
                    _privsdict.Add(p.Enum, p);
                }
            }
        }
        #endregion
        #region PROPERTIES
        #region Virtual DataTable Properties
        public string HelpText { get; set; }

        #endregion

        #region ENUM
        /// <summary>
        /// Used as the dictionary key, as the privilege tested by HasPrivilege in Users, and,
        /// through BuildPriv, as the source of Name.
        /// </summary>
        public TConst.ePriv Enum 
        { 
            get { return _Enum; }
            set { _Enum = value; }
        }
        #endregion
        private TConst.ePriv _Enum;

        #region NAME
        string _Name;
        [DatabaseFieldName("Name")]
        [DataMember]
        public string Name 
        {
            get { return _Name; }
            set { _Name = value; }
        }
        #endregion

        #region CLASS
        string _Class;
        [DatabaseFieldName("Class")]
        [DataMember]
        public string Class
        {
            get { return _Class; }
            set { _Class = value; }
        }

        /// <summary>
        /// Class must be non-null here. Only the first matching marker is removed; for
        /// "***CERTIFICATION*** Audit" the result is "Audit".
        /// </summary>
        public string Class_ForDisplay
        {
            get
            {

                if (this.Class.Contains("***REMOTE2016***"))
                {
                    return this.Class.Replace("***REMOTE2016***", "").Trim();
                }

                if (this.Class.Contains("***CERTIFICATION***"))
                {
                    return this.Class.Replace("***CERTIFICATION***", "").Trim();
                }

                return this.Class;
            }
        }

        /// <summary>
        /// Swaps the marker for a readable label instead of dropping it: "***REMOTE2016*** Sync"
        /// gives "Garrora Remote v6 Sync". Only the certification branch trims its result.
        /// </summary>
        public string Class_ForDisplay_PrivList
        {
            get
            {
                if (this.Class.Contains("***REMOTE2016***"))
                {
                    return this.Class.Replace("***REMOTE2016***", "Garrora Remote v6");
                }


                if (this.Class.Contains("***CERTIFICATION***"))
                {
                    return this.Class.Replace("***CERTIFICATION***", "Certification").Trim();
                }

                return this.Class;
            }
        }


        #endregion

        #region SUBCLASS
        string _SubClass;
        [DatabaseFieldName("SubClass")]
        [DataMember]
        public string SubClass
        {
            get { return _SubClass; }
            set { _SubClass = value; }
        }
        #endregion

        #region DESCRIPTION
        string _Description;
        [DatabaseFieldName("Description")]
        [DataMember]
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }
        #endregion

        #region GROUPS
        /// <summary>
        /// Each read queries the group privilege rows for this Name. Each group is loaded with the
        /// Active read option, and any group whose load throws is left out.
        /// </summary>
        public List<TGroup> Groups
        {
            get
            {
                List<TGroupPriv> list = TGroupPriv.GetListForPriv(this.Name);
                List<TGroup> groups = new List<TGroup>();
                foreach (TGroupPriv gp in list)
                {
                    try
                    {
                        groups.Add(new TGroup(gp.GroupID, TBase.eReadOptions.Active));
                    }
                    catch { }
                }
                return groups;
            }
        }
        #endregion


        #region EFFECTIVE USERS
        /// <summary>
        /// Starts from the fresh list built by Users and appends every member of every group whose
        /// ID is not yet present. This adds them without the HasPrivilege and archived checks that
        /// Users applies.
        /// </summary>
        public List<TUser> EffectiveUsers
        {
            get
            {
                List<TUser> users = this.Users;
                foreach (TGroup g in this.Groups)
                {
                    foreach (TUser gu in g.Users)
                    {
                        if (users.FindIndex(
                            delegate(TUser o) { return o.ID == gu.ID; }) < 0)
                        {
                            users.Add(gu);
                        }
                    }
                }
                return users;
            }
        }
        #endregion


        #region USERS
        /// <summary>
        /// Built in two passes. The first takes group members who are not archived or deleted and
        /// whose evaluated record holds this privilege. The second adds users with a direct grant
        /// row who are not yet in the list.
        /// </summary>
        public List<TUser> Users
        {
            get
            {
                // Privileges are evaluated on every user first. The check below uses the matching
                // evaluated record found by ID, not the group's own user object, although the
                // group's object is the one added.
                List<TUser> allusers = TUser.GetList();
                foreach (TUser allu in allusers)
                {
                    allu.EvaluatePrivs();
                }

                List<TUser> users = new List<TUser>();
                foreach (TGroup g in this.Groups)
                {
                    foreach (TUser gu in g.Users.FindAll(o => !o.ArchivedOrDeleted))
                    {
                        TUser fu = allusers.Find(o => o.ID == gu.ID);
                        if (fu != null && fu.HasPrivilege(this.Enum))
                        {
                            users.Add(gu);
                        }
                    }
                }
                // Rows marked IsRevoke add nobody, and a user already present by ID is not added
                // twice.
                foreach (TUserPriv up in TUserPriv.GetListForPriv(this.Name))
                {
                    try
                    {
                        if (!up.IsRevoke && users.Find(o => o.ID == up.UserID) == null)
                        {
                            users.Add(new TUser(up.UserID, TBase.eReadOptions.Active));
                        }
                    }
                    catch { } //If the user has been deleted, silently ignore the operation and continue                            
                }
                return users;
            }
        }
        #endregion

        #endregion

        #region METHODS
        /// <summary>
        /// Searches a fresh copy of the catalogue with an exact, case-sensitive match and returns
        /// null when no entry has that name.
        /// </summary>
        public static TPrivilege NameToPriv(string name)
        {
            return GetList().Find(o => o.Name == name);
        }

        #region BUILDPRIV

        /// <summary>
        /// Rebuilt on every call. It maps sixteen access privileges to the names of their user
        /// visibility settings.
        /// </summary>
        private static Dictionary<TConst.ePriv, string> BuildVisibilityDictionary()
        {
            Dictionary<TConst.ePriv, string> dict = new Dictionary<TConst.ePriv, string> { 
                {TConst.ePriv.AccessProjects,Settings.UserVisibility.ShowProjects_NAME}, 
                {TConst.ePriv.AccessJobSheets,Settings.UserVisibility.ShowJobsheets_NAME},     
                {TConst.ePriv.AccessSales,Settings.UserVisibility.ShowSales_NAME}, 
                {TConst.ePriv.AccessInvoices,Settings.UserVisibility.ShowInvoices_NAME}, 
                {TConst.ePriv.AccessContracts,Settings.UserVisibility.ShowContracts_NAME}, 
                {TConst.ePriv.AccessProducts,Settings.UserVisibility.ShowProducts_NAME}, 
                {TConst.ePriv.AccessNews,Settings.UserVisibility.ShowNews_NAME}, 
                {TConst.ePriv.AccessPurchasing,Settings.UserVisibility.ShowPurchasing_NAME}, 
                {TConst.ePriv.AccessQuotes,Settings.UserVisibility.ShowQuotes_NAME}, 
                {TConst.ePriv.AccessTechIncidents,Settings.UserVisibility.ShowTechIncidents_NAME}, 
                {TConst.ePriv.AccessTasks,Settings.UserVisibility.ShowTasks_NAME}, 
                {TConst.ePriv.AccessSitesAndEquipment,Settings.UserVisibility.ShowSitesAndEquipment_NAME}, 
                {TConst.ePriv.AccessTools,Settings.UserVisibility.ShowTools_NAME}, 
                {TConst.ePriv.AccessVehicles,Settings.UserVisibility.ShowVehicles_NAME}, 
                {TConst.ePriv.AccessCylinders,Settings.UserVisibility.ShowCylinders_NAME}, 
                {TConst.ePriv.AccessFGAS,Settings.UserVisibility.ShowFGas_NAME} };
            return dict;
        }
        /// <summary>
        /// For a mapped privilege this returns the stored USERVISIBILITY setting, with true as the
        /// default; any privilege missing from the map falls into the catch and returns false. A
        /// KeyNotFoundException raised inside TUserSetting.Read would also end as false.
        /// </summary>
        public static bool HasVisibilitySetting(TConst.ePriv priv)
        {
            bool retVal = false;
            Dictionary<TConst.ePriv, string> dict = BuildVisibilityDictionary();

            try
            {
                retVal = TUserSetting.Read(
                    "USERVISIBILITY",
                    dict[priv], true, 0);
            }
            catch (KeyNotFoundException)// The priv wasnt found, means it dosent need to be checked for visibility
            {
                retVal = false;
            }
            return retVal;
        }


        
        /// <summary>
        /// Buils a privilege using minimum settings
        /// </summary>
        public static TPrivilege BuildPriv(TConst.ePriv privilege, string _class, string subClass, string description)
        {
            // Fills in an empty help text and no minor flavours.
            return BuildPriv(privilege, _class, subClass, description, "");
        }

        public static TPrivilege BuildPriv(TConst.ePriv privilege, string _class, string subClass, string description,   string helpText)
        {
            return  BuildPriv(privilege, _class, subClass, description,null,helpText);
        }

        /// <summary>
        /// A null minorFlavours list leaves the privilege with an empty flavour list.
        /// </summary>
        public static TPrivilege BuildPriv(TConst.ePriv privilege, string _class, string subClass, string description, List<eMinorFlavour> minorFlavours = null)
        {
            return BuildPriv(privilege, _class, subClass, description, minorFlavours,string.Empty);
        }
        /// <summary>
        /// Builds a full privilege using full settings 
        /// </summary>
        public static TPrivilege BuildPriv(TConst.ePriv privilege, string _class, string subClass, string description, List<eMinorFlavour> minorFlavours, string helpText)
        {
            // AddRange copies the given flavours into the privilege's own list, so later changes
            // to the caller's list do not reach it.
            TPrivilege p = new TPrivilege();
            if (minorFlavours != null)
            {
                p.MinorFlavours.AddRange(minorFlavours);
            }


            p.Enum = privilege;
            // Name is the enum identifier, and this is the string that group and user privilege
            // rows and NameToPriv match on.
            p.Name = privilege.ToString();
            p.Class = _class;
            p.SubClass = subClass;
            p.Description = description;
            p.HelpText = helpText;
            return p;
        }
        #endregion

        /// <summary>
        /// Creates one group privilege row for every pair of privilege and current group; the group
        /// list is fetched again for each privilege.
        /// </summary>
        public static void AddPrivilegesToAllGroups(List<TPrivilege> privs)
        {
            foreach (TPrivilege p in privs)
            {
                foreach (TGroup g in TGroup.GetList())
                {
                    new TGroupPriv(g.ID, p.Name, true, true, true, true);
                }
            }
        }

        /// <summary>
        /// True when any user privilege row or group privilege row refers to this Name.
        /// </summary>
        private bool InUse()
        {
            return TUserPriv.IsPrivUsed(_Name) || TGroupPriv.IsPrivUsed(_Name);
        }

        /// <summary>
        /// Returns a shallow copy: callers may add, remove or reorder entries without touching the
        /// cache, but the TPrivilege objects are shared.
        /// </summary>
        public static List<TPrivilege> GetList()
        {
            _checkPrivsLoaded();
            return new List<TPrivilege>(_privslist);
        }
        /// <summary>
        /// Rows whose name matches no catalogue entry are dropped; each lookup copies and searches
        /// the whole catalogue.
        /// </summary>
        public static List<TPrivilege> GetListForGroup(int groupID)
        {
            List<TPrivilege> ret = new List<TPrivilege>();
            foreach (TGroupPriv gp in TGroupPriv.GetListForGroup(groupID))
            {
                TPrivilege p = NameToPriv(gp.PrivName);
                if (p != null)
                {
                    ret.Add(p);
                }
            }
            return ret;
        }

        public override string ToString()
        {
            return _Name;
        }
        #endregion

        /// <summary>
        /// Checks that every ePriv value except UNDEFINED has an entry in the defaults. A missing
        /// one throws only when a database type is configured; otherwise it passes. The method
        /// returns true whenever it returns at all.
        /// </summary>
        private static bool CheckPrivilegesExist()
        {
            bool retVal = true;
            List<TConst.ePriv> allPrivs = cUtils.EnumToList<TConst.ePriv>();
            List<TPrivilege> dbPrivs = TConst.GetDefaults();


            foreach (TConst.ePriv priv in allPrivs)
            {

                bool exists = false;
                for (int i = 0; i < dbPrivs.Count; i++)
                {
                    if (priv == dbPrivs[i].Enum)
                    {
                        exists = true;
                    }
                }

                // ePriv.UNDEFINED is an exception.. if its not found, thats cool.
                if (!exists && priv != TConst.ePriv.UNDEFINED)
                {
                    if (TContext.Current.DbConfig.DatabaseType != eDatabaseType.None)
                    {
                        throw new GarroraDeveloperException(string.Format("DEVELOPMENT ERROR\n\r\n\rMissing default setting for TPrivilege.ePriv.{0}." +
                            "\n\rPlease add to TConst.GetDefaults() ", priv.ToString()));
                    }
                }
            }

            return retVal;
        }
    }    
}
