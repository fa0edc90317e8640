/*
 * Maps one user row to an object and links it by integer ID to a TContact, a TContactItem and a
 * TUser. Each link has a private field, a public _CACHED flag and a getter that loads the record
 * once with Archived read options. The getter keeps null when the ID is not positive or the record
 * is not found. Setting a link ID clears its flag, so the next get loads again.
 * EffectiveContactName and EffectiveEmail use the linked contact data before the stored Name and
 * Email. Loading and saving follow the same reader loop and column-pair pattern as
 * TZendeskComment.
 */
using System;
using System.Linq;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Reflection;
using System.Collections.Specialized;	// For StringDictionary and collections
using Core.Exceptions;

namespace Garrora.Data
{
    public class TZendeskUser : TBase
    {
        protected override String GetObjectFriendlyName { get { return FriendlyName; } }
        protected override String GetDatabaseTableName { get { return DatabaseTableName; } }

        public static String DatabaseTableName = TConst.ObjectMetadata[typeof(TZendeskUser)].DatabaseTable;
        public static String FriendlyName = TConst.ObjectMetadata[typeof(TZendeskUser)].FriendlyName;

        /// <summary>
        /// GetByZendeskId filters on this column, and TZendeskComment.AuthorId is matched against
        /// it. Nothing here keeps it unique.
        /// </summary>
        private long _ZId;
        public long ZId
        {
            get { return _ZId; }
            set
            {
                if (propertyChangeChecks(this, _ZId, value, "ZId"))
                {
                    _ZId = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        private string _Email;
        public string Email
        {
            get { return _Email; }
            set
            {
                if (propertyChangeChecks(this, _Email, value, "Email"))
                {
                    _Email = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        private string _Name;
        public string Name
        {
            get { return _Name; }
            set
            {
                if (propertyChangeChecks(this, _Name, value, "Name"))
                {
                    _Name = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        private string _Role;
        public string Role
        {
            get { return _Role; }
            set
            {
                if (propertyChangeChecks(this, _Role, value, "Role"))
                {
                    _Role = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        private DateTime _ZCreatedDate;
        public DateTime ZCreatedDate
        {
            get { return _ZCreatedDate; }
            set
            {
                if (propertyChangeChecks(this, _ZCreatedDate, value, "ZCreatedDate"))
                {
                    _ZCreatedDate = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        private DateTime _ZUpdatedDate;
        public DateTime ZUpdatedDate
        {
            get { return _ZUpdatedDate; }
            set
            {
                if (propertyChangeChecks(this, _ZUpdatedDate, value, "ZUpdatedDate"))
                {
                    _ZUpdatedDate = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }


        private int _UserID;
        public int UserID
        {
            get
            {
                return _UserID;
            }
            set
            {
                if (propertyChangeChecks(this, _UserID, value, "UserID"))
                {
                    _UserID = value;
                    // The flag is cleared only after a real change, so the next User read loads
                    // the TUser for the new ID instead of returning the one loaded for the old ID.
                    User_CACHED = false;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Falls back to Name when ContactID is not positive or no TContact with that ID exists;
        /// for example, ContactID 0 returns Name without a query. Reading this property can load
        /// and cache Contact.
        /// </summary>
        public String EffectiveContactName
        {
            get
            {
                if (Contact != null)
                    return Contact.DisplayName;

                return this.Name;
            }
        }

        /// <summary>
        /// The same fallback for email: ContactItem.Value when ContactItemID resolves, otherwise
        /// the stored Email, which may be null.
        /// </summary>
        public String EffectiveEmail
        {
            get
            {
                if (ContactItem != null)
                    return ContactItem.Value;

                return this.Email;
            }
        }

        private int _ContactID;
        public int ContactID
        {
            get
            {
                return _ContactID;
            }
            set
            {
                if (propertyChangeChecks(this, _ContactID, value, "ContactID"))
                {
                    _ContactID = value;
                    // Gives Contact the same reload-on-change behaviour as User_CACHED gives User.
                    Contact_CACHED = false;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        private int _ContactItemID;
        public int ContactItemID
        {
            get { return _ContactItemID; }
            set
            {
                if (propertyChangeChecks(this, _ContactItemID, value, "ContactItemID"))
                {
                    _ContactItemID = value;
                    // Makes the next ContactItem read, and so EffectiveEmail, use the new ID.
                    ContactItem_CACHED = false;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        private TContact _Contact;
        /// <summary>
        /// While this is true, the getter returns _Contact unchanged. It is cleared by the
        /// ContactID setter or by any code that sets this public field to false.
        /// </summary>
        [GarroraCacheFlag]
        public bool Contact_CACHED = false;
        public TContact Contact
        {
            get
            {
                if (Contact_CACHED == false)
                {
                    _Contact = null;
                    // An ID of zero or below gives null without reading the database. The empty
                    // catch turns RecordNotFoundException into null, and because the flag is set
                    // either way, that null is kept and not retried.
                    if (ContactID > 0)
                    {
                        try
                        {
                            _Contact = new TContact(ContactID, TBase.eReadOptions.Archived);
                        }
                        catch (RecordNotFoundException) { }
                    }
                    Contact_CACHED = true;
                }
                return (_Contact);
            }
        }

        /// <summary>
        /// Loaded lazily for UserID under the same null, not-found and caching rules as Contact.
        /// Neither Effective property uses it.
        /// </summary>
        private TUser _User;
        [GarroraCacheFlag]
        public bool User_CACHED = false;
        public TUser User
        {
            get
            {
                if (User_CACHED == false)
                {
                    _User = null;
                    if (UserID > 0)
                    {
                        try
                        {
                            _User = new TUser(UserID, TBase.eReadOptions.Archived);
                        }
                        catch (RecordNotFoundException) { }
                    }
                    User_CACHED = true;
                }
                return (_User);
            }
        }

        private TContactItem _ContactItem;
        [GarroraCacheFlag]
        public bool ContactItem_CACHED = false;
        /// <summary>
        /// Its Value supplies EffectiveEmail. It follows the same null and caching rules as
        /// Contact, based on ContactItemID.
        /// </summary>
        public TContactItem ContactItem
        {
            get
            {
                if (ContactItem_CACHED == false)
                {
                    _ContactItem = null;
                    if (ContactItemID > 0)
                    {
                        try
                        {
                            _ContactItem = new TContactItem(ContactItemID, TBase.eReadOptions.Archived);
                        }
                        catch (RecordNotFoundException) { }
                    }
                    ContactItem_CACHED = true;
                }
                return (_ContactItem);
            }
        }

        /// <summary>
        /// These are exact, case-sensitive comparisons, so a null Role or other text such as
        /// "Admin" makes all three false.
        /// </summary>
        public Boolean IsEndUser { get { return (Role == "end-user"); } }
        public Boolean IsAgent { get { return (Role == "agent"); } }
        public Boolean IsAdmin { get { return (Role == "admin"); } }

        #region Constructor(s)

        public TZendeskUser()
            : this(-1, TBase.eReadOptions.none)
        {
        }

        public TZendeskUser(int ItemID, TBase.eReadOptions opt)
            : base(ItemID, opt)
        {
            _keepHistory = false;
            // Besides history, this type also switches off locking, while TZendeskComment sets
            // only _keepHistory.
            UseLockingForThisObject = false;
            if (ItemID > 0)
                ReadDatabase();
        }

        #endregion

        #region List Functions

        public static List<TZendeskUser> GetList()
        {
            // The condition 1=1 filters nothing by itself.
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        /// <summary>
        /// Can return several users with the same ZId; TZendeskComment.ZendeskUser takes the last
        /// of them. An empty list means no match.
        /// </summary>
        public static List<TZendeskUser> GetByZendeskId(long zId)
        {
            return GetList(Sql.Format("select * from {0} where [ZId]={1} {!dad}", DatabaseTableName, zId));
        }

        public static List<TZendeskUser> GetListSQL(string v)
        {
            return GetList(v);
        }

        /// <summary>
        /// The same loop as TZendeskComment's GetList: one new object per row, loaded with
        /// LoadData(reader, false). GetListEnd runs in finally, even when no reader is returned or
        /// a row fails to load.
        /// </summary>
        static private List<TZendeskUser> GetList(string sqlText)
        {
            TZendeskUser klass = new TZendeskUser();
            List<TZendeskUser> List = new List<TZendeskUser>();

            var res = new TSuperBase.DbContainer();
            int MaxItems = -1;

            try
            {
                res = TSuperBase.GetListStart(sqlText);
                if (res.dataReader == null)
                    return List;

                int Counter = 0;
                while (res.dataReader.Read())
                {
                    Counter++;

                    klass = new TZendeskUser();
                    klass.LoadData(res.dataReader, false);

                    List.Add(klass);

                    if ((MaxItems >= 0) && (Counter >= MaxItems))
                        break;
                }
            }
            finally
            { TSuperBase.GetListEnd(res); }

            return (List);
        }

        #endregion

        #region Create, Update, Delete functions

        /// <summary>
        /// Deleting a user uses eDeleteMethod.Archive.
        /// </summary>
        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        protected override void UpdateSpecific(bool isDraft,
                        int previousID)
        {
            ArrayList pairs = new ArrayList();
            int srvVersionNo = this.VersionNumber;

            // Writes all nine columns when anything changed or when saving a draft. Only the three
            // link IDs are saved, not the cached linked objects.
            if (SomethingChanged || isDraft)
            {
                pairs.Add(new columnInfo("ZId", this.ZId));
                pairs.Add(new columnInfo("Email", this.Email));
                pairs.Add(new columnInfo("Name", this.Name));
                pairs.Add(new columnInfo("Role", this.Role));
                pairs.Add(new columnInfo("ZCreatedDate", this.ZCreatedDate));
                pairs.Add(new columnInfo("ZUpdatedDate", this.ZUpdatedDate));
                pairs.Add(new columnInfo("ContactID", this.ContactID));
                pairs.Add(new columnInfo("ContactItemID", this.ContactItemID));
                pairs.Add(new columnInfo("UserID", this.UserID));
                ID = DoUpdate(pairs, ref srvVersionNo, isDraft);
                VersionNumber = srvVersionNo;
            }
        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // This method sets the link IDs directly and does not clear the _CACHED flags
                // itself, so it leaves any Contact, ContactItem or User loaded earlier in place.
                _ZId = AssignValue(_ZId, dr["ZId"]);
                _Email = AssignValue(_Email, dr["Email"]);
                _Name = AssignValue(_Name, dr["Name"]);
                _Role = AssignValue(_Role, dr["Role"]);
                _ZCreatedDate = AssignValue(_ZCreatedDate, dr["ZCreatedDate"]);
                _ZUpdatedDate = AssignValue(_ZUpdatedDate, dr["ZUpdatedDate"]);
                _ContactID = AssignValue(_ContactID, dr["ContactID"]);
                _ContactItemID = AssignValue(_ContactItemID, dr["ContactItemID"]);
                _UserID = AssignValue(_UserID, dr["UserID"]);
            }
            catch (IndexOutOfRangeException Ex)
            {
                MissingColumnError(DatabaseTableName, Ex.Message);
            }
        }

        #endregion
    }
}
