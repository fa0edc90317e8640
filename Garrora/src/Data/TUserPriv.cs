/*
 * Stores one privilege setting per user: a user ID, a privilege name and an IsRevoke flag. Rows
 * are loaded through GetList(string), which sorts them by UserID and then PrivName. Saving goes
 * through UpdateSpecific. It first reads the stored row as a snapshot, writes the new values, then
 * passes the snapshot to PrivCheck.Check with the privilege's enum value. That check runs only
 * when not in device mode and CheckPrivOnUpdate is set. On load, privilege names that match an
 * enum member case-insensitively are rewritten to the member's exact spelling.
 */
using Garrora.Interfaces;
namespace Garrora.Data {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data.Common;
    using System.Linq;
    using System.Runtime.Serialization;
    using Garrora.Printing;
    using Garrora.Data;

    /// <summary>
    /// Class to hold exeption privleges. All privs are granted by default, the lack of a privilege in the list of a user's user privs
    /// indicates that the user _can_ perform the specific action and user privs are therefore used to revoke permission/access for
    /// exceptional users in the current user class
    /// </summary>
    [DataContract]
    public class TUserPriv : TBase, INotifyPropertyChanged, INetworkNotifyOnChange, INetworkNotifyOnCreate, INetworkNotifyOnDelete, IIsSyncable
    {
        public new static string DatabaseTableName = TConst.ObjectMetadata[typeof(TUserPriv)].DatabaseTable;
        public new static string FriendlyName = TConst.ObjectMetadata[typeof(TUserPriv)].FriendlyName;

        private int _UserID;
        private string _PrivName;
        private bool _IsRevoke;

        public bool CheckPrivOnUpdate = true;


        #region Generic init/private tables etc
        /// <summary>
        /// no default user privileges are inserted when a new database is first set up
        /// </summary>
        public static void InsertDefaults()
        {
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Copies the user, name and IsRevoke, but the copy is built through the -1 constructor. It
        /// therefore starts unsaved, with no stored row read.
        /// </summary>
        public TUserPriv(TUserPriv source):this(source._UserID, source._PrivName, source._IsRevoke)
        {            
        }

        //overloaded constructor to make this user priv
        public TUserPriv(int userID, string privName, bool isRevoke):this(-1, eReadOptions.none)
        {
            // Assigning the fields directly skips propertyChangeChecks and the Root lock that the
            // IsRevoke setter applies.
            _UserID = userID;
            _PrivName = privName;
            _IsRevoke = isRevoke;
        }

        public TUserPriv():this(-1, eReadOptions.none)
        {
            // standard constructor
        }

        public TUserPriv(int ItemID, eReadOptions opt) : base(ItemID, opt)
        // main or default constructor
        {
            UseLockingForThisObject = false;

            _databaseTableName = TUserPriv.DatabaseTableName;

            // A positive ID loads the stored row. The -1 passed by the other constructors leaves
            // the object unsaved.
            if (ItemID > 0)
            {
                this.ReadDatabase();
            }
        }
        #endregion


        protected override string GetObjectFriendlyName => TUserPriv.FriendlyName;

        protected override string GetDatabaseTableName => TUserPriv.DatabaseTableName;

        public bool IsSendToAll { get; set; }

        public static int GetID(int userID, string privName)
        {
            var r = Sql.Format("select id from {0} where [PrivName] = '{1}' and [UserID] = {2} {!dad} ", DatabaseTableName, privName, userID);
            // When no row matches, GetValueOrDefault turns the missing value into 0. Callers test
            // for 0, not null.
            return Sql.ExecuteGetFirstValue(r).GetValueOrDefault();
        }

        public static bool IsPrivUsed(string privName)
        {
            var num = Sql.Format("select count(*) from {0} where [PrivName] = '{1}' {!dad}", TUserPriv.DatabaseTableName, privName);
            // True when any row in the table uses this name, for any user and either IsRevoke
            // value.
            return Sql.ExecuteGetFirstValue(num).Value > 0;
        }

        /// <summary>
        /// Sets all three fields directly, skipping propertyChangeChecks and the lock taken in the
        /// IsRevoke setter.
        /// </summary>
        public void SetDefaultValues(int userID, string privName, bool isRevoke)
        {
            _UserID = userID;
            _PrivName = privName;
            _IsRevoke = isRevoke;
        }

        public override bool Equals(object obj)
        {
            bool a = false;
            if (obj != null && this.GetType() == obj.GetType())
            {
                TUserPriv o = (TUserPriv)obj;
                // Equality ignores ID and IsRevoke. Two rows for the same user and name compare
                // equal even when one grants and the other revokes.
                a = this.UserID == o.UserID && this.PrivName == o.PrivName;
            }
            return a;
        }

        public override int GetHashCode()
        {
            // Built from the same two fields as Equals, so equal objects hash alike. For example,
            // user 5 with "AccessQuotes" hashes the string "5|AccessQuotes".
            return (this.UserID.ToString() + "|" + this.PrivName).GetHashCode();
        }

        [DataMember]
        public int UserID
        {
            get { return _UserID; }
            set
            {
                this.propertyChangeChecks();
                _UserID = value;
            }
        }

        [DatabaseFieldName("PrivName")]
        [DataMember]
        public string PrivName
        {
            get { return _PrivName; }
            set
            {
                this.propertyChangeChecks();
                _PrivName = value;
            }
        }

        [DataMember]
        public bool IsRevoke
        {
            get { return _IsRevoke; }
            set
            {
                this.propertyChangeChecks();

                // When the root object is a contact, the new value is applied only if Lock(false)
                // returns true. Otherwise the old value stays. propertyChangeChecks has already
                // run in either case.
                if (this.Root is TContact)
                {
                    if (this.Root.Lock(false))
                    {
                        _IsRevoke = value;
                    }
                }
                else
                {
                    _IsRevoke = value;
                }
            }
        }

        public bool IsGrant
        {
            get
            {
                // An object with ID -1 reports false even when IsRevoke is false. A row must be
                // saved before it counts as a grant.
                if (ID == -1) return false;
                return !IsRevoke;
            }
            set
            {
                // Writes the inverse through IsRevoke, so the same lock rule applies.
                IsRevoke = !value;
            }
        }

        public bool IsGroup
        { 
            get
            {
                // True only while ID is -1. The setter ignores assignments.
                if (ID == -1) return true;
                return false;
            } 
            set { }
        }

        /// <summary>
        /// Resolved from the name on every read. Description falls back to "UNKNOWN (name)" when no
        /// privilege matches.
        /// </summary>
        public TPrivilege Privilege => TPrivilege.NameToPriv(_PrivName);
        

        public string Description
        {
            get
            {
                if (this.Privilege == null)
                {
                    return "UNKNOWN (" + _PrivName + ")";
                }
                return this.Privilege.Description;
            }
        }
        
        public override TBase Root
        {
            get
            {
                // IsRevoke's setter depends on whether the object found here is a TContact.
                return FindRoot(typeof(TContact), typeof(TCompany), typeof(TUser));
            }
        }

        protected override eDeleteMethod DeleteMethod()
        {
            return TBase.eDeleteMethod.Delete;
        }

        public static List<TUserPriv> GetList()
        {
            return TUserPriv.GetList(Sql.Format("select * from {0} where 1=1 {!dad}", TUserPriv.DatabaseTableName));
        }

        public static List<TUserPriv> GetListForUser(int userID)
        {
            return TUserPriv.GetList(Sql.Format("select * from {0} where UserID = {1} {!dad}", TUserPriv.DatabaseTableName, userID));
        }

        public static List<TUserPriv> GetListForPriv(string privName)
        {
            // Joins the User table so that rows are dropped when either the privilege row or its
            // user is deleted, archived or a draft. The {false} tokens are filled in by
            // Sql.Format.
            return GetList(Sql.Format(""
                + "select UserPriv.* from UserPriv, [User] where PrivName = '{0}' "
                + "and UserPriv.UserID = [User].ID "
                + "and UserPriv.[Deleted] = {false} "
                + "and UserPriv.[Archived] = {false} "
                + "and UserPriv.[__Draft] = {false} "
                + "and [User].[Deleted] = {false} "
                + "and [User].[Archived] = {false} "
                + "and [User].[__Draft] = {false} ",
           privName));
        }

        private static List<TUserPriv> GetList(string sqlText)
        {
            TUserPriv x = new TUserPriv();
            List<TUserPriv> list = new List<TUserPriv>();
            TSuperBase.DbContainer container = null;
            int max = -1;    // maximum number of items to return, if available

            try
            {
                container = GetListStart(sqlText);

                if (container.dataReader == null)
                {
                    return list;
                }

                int nr = 0;
                while (container.dataReader.Read())
                {
                    ++nr;

                    x = new TUserPriv();
                    x.LoadData(container.dataReader);
                    list.Add(x);

                    if (max >= 0 && nr >= max) break;
                }

                // Sorting here makes the order independent of the database: by user ID, then by
                // privilege name.
                list = list.OrderBy(a => a.UserID).ThenBy(b => b.PrivName).ToList();
            }
            finally
            {
                TSuperBase.GetListEnd(container);
            }

            return list;
        }

        public override string ToString()
        {
            return string.Format("UserID {0} / PrivName {1} / IsRevoke {2}", this._UserID, this._PrivName, this._IsRevoke);
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList columnValues = new ArrayList();
            int currentVersionNr = this.VersionNumber;

            if (SomethingChanged | isDraft)
            {
                TUserPriv orig = null;

                // The snapshot is read before DoUpdate, so it holds the values stored before this
                // write. In device mode none is read, and the check below is skipped as well.
                if (!IsDeviceMode())
                {
                    orig = new TUserPriv(ID, eReadOptions.Any_USE_WITH_CARE);
                }

                columnValues.Add(new columnInfo("UserID", UserID));
                columnValues.Add(new columnInfo("PrivName", PrivName));
                columnValues.Add(new columnInfo("IsRevoke", IsRevoke));
                // DoUpdate returns the row ID, which is stored back so a new row gets its real ID.
                ID = DoUpdate(columnValues, ref currentVersionNr, isDraft);
                VersionNumber = currentVersionNr;

                // The check runs only when all of these hold: CheckPrivOnUpdate and
                // FailSafeFlagToStopRecursivnessInUpdate are true, the code is not in device mode,
                // the name maps to a known privilege, and the snapshot was loaded.
                if (CheckPrivOnUpdate && FailSafeFlagToStopRecursivnessInUpdate)
                {
                    // we can't do this in device mode, host check will do it
                    if (!IsDeviceMode())
                    {
                        if (Privilege != null)
                        {
                            if (orig != null)
                            {
                                PrivCheck.Check(orig, Privilege.Enum);
                            }
                        }
                    }
                }
            }
        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _UserID = AssignValue(_UserID, dr["UserID"]);
                _PrivName = AssignValue(_PrivName, dr["PrivName"]);
                _IsRevoke = AssignValue(_IsRevoke, dr["IsRevoke"]);

                //fix for backwards compat: it seems that in a previous vesion the priv names where being changed to camel case
                //this is a valid thing to do in c# but c# will not then try to enumerate into that privilege
                //therefore this fix will change the priv name to its real name if it contains an enum value that is exactly the same as it
                TConst.ePriv p;
                // The parse ignores case. For example, a stored "accessquotes" becomes
                // "AccessQuotes", while an exact match is left alone. An all-digit name also
                // parses: it is replaced by the member name if one has that value, and kept as
                // digits otherwise.
                if (Enum.TryParse(_PrivName, true, out p) && p.ToString() != _PrivName)
                {
                    _PrivName = p.ToString();
                }
            }
            catch (IndexOutOfRangeException x)
            {
                // An unknown column raises IndexOutOfRangeException from the reader. It is
                // reported here rather than rethrown.
                MissingColumnError(TUserPriv.DatabaseTableName, x.Message);
            }
        }
    }
}
