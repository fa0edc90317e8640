/*
 * Maps one link between a contact and an address grouping, with main-contact and invoice-contact
 * flags. The (contactID, addressGrouping, create) constructor goes through GetID, which finds a
 * live link or inserts one, then loads it with ReadDatabase. The Address and Contact getters load
 * their objects lazily and remember them through the _CACHED flags; the address resolves to
 * whatever version is current for the grouping. The static list methods build SQL with different
 * archive and deletion filters, and each of them goes through GetListSQL, which turns every reader
 * row into an object via LoadData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Web;
using Core.Exceptions;
using Garrora.Interfaces;

namespace Garrora.Data
{
    [DataContract]
    public class TContactLink : TBase, IIsSyncable
    {
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TContactLink)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TContactLink)].FriendlyName;
        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }
        /// <summary>
        /// False here, unlike TClassificationTable, whose default is true.
        /// </summary>
        public bool IsSendToAll { get; set; } = false;
        #region private variables
        private int _ContactID;
        /// <summary>
        /// Holds a grouping value rather than an address row ID; Address resolves it to the current
        /// version whenever the cache is empty.
        /// </summary>
        private int _AddressGrouping;
        private bool _MainContact;
        private bool _InvoiceContact;
        private TAddress _Address;
        /// <summary>
        /// Set after the first Address lookup whether or not an address was found; clearing it
        /// makes the next read resolve the grouping again.
        /// </summary>
        [GarroraCacheFlag]
        public bool Address_CACHED;
        private TContact _Contact;
        /// <summary>
        /// Set after the first Contact load, so later reads return the same TContact instance.
        /// </summary>
        [GarroraCacheFlag]
        public bool Contact_CACHED;

        #endregion
        #region public properties
        [DataMember]
        public int ContactID
        {
            set
            {
                // Every setter here gates the change through propertyChangeChecks and reports the
                // accessor name, such as set_ContactID, to afterPropertyChanged.
                if (propertyChangeChecks(this, _ContactID, value, "ContactID"))
                { _ContactID = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); }
            }
            get { return _ContactID; }
        }
        [DataMember]
        public int AddressGrouping
        {
            set
            {
                if (propertyChangeChecks(this, _AddressGrouping, value, "AddressGrouping"))
                { _AddressGrouping = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); }
            }
            get { return _AddressGrouping; }
        }
        [DataMember]
        public bool MainContact
        {
            set
            {
                if (propertyChangeChecks(this, _MainContact, value, "MainContact"))
                { _MainContact = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); }
            }
            get { return _MainContact; }
        }
        [DataMember]
        public bool InvoiceContact
        {
            set
            {
                if (propertyChangeChecks(this, _InvoiceContact, value, "InvoiceContact"))
                { _InvoiceContact = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); }
            }
            get { return _InvoiceContact; }
        }
        public TAddress Address
        {
            get
            {
                if (!Address_CACHED)
                {
                    // Resolves the grouping to the ID of its current version in the address table;
                    // a value of 0 or less means there is no address.
                    int adrID = GetCurrentVersionIDFromGrouping(TAddress.DatabaseTableName, AddressGrouping);
                    // Reset first so that a failed lookup cannot leave an earlier address in
                    // place.
                    _Address = null;

                    if (adrID > 0)
                        try
                        {
                            // A missing record is swallowed, which leaves Address null and still
                            // cached.
                            _Address = new TAddress(adrID, eReadOptions.AnyButDraft);
                        }
                        catch (RecordNotFoundException)
                        {
                        }

                    Address_CACHED = true;
                }
                return _Address;
            }
        }
        public TContact Contact
        {
            get
            {
                if (!Contact_CACHED)
                {
                    // No exception is caught here, so an exception from the TContact constructor
                    // propagates and Contact_CACHED stays false.
                    _Contact = new TContact(ContactID, eReadOptions.AnyButDraft);
                    // The contact is parented to this link before it is cached.
                    _Contact.ParentObject = this;
                    Contact_CACHED = true;
                }
                return _Contact;
            }
        }
        #endregion
        #region constructors
        public TContactLink()
            : this(-1, eReadOptions.none)
        { }
        public TContactLink(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            _keepHistory = false; // this table does not have CV
            if (ItemID > 0)
                ReadDatabase();
        }

        public TContactLink(int contactID, int addressGrouping, bool create)
    : this(-1, eReadOptions.Archived)
        {
            // If GetID returns 0, the object stays unread with its default fields.
            ID = GetID(contactID, addressGrouping, create);
            if (_ID > 0)
                ReadDatabase();
        }

        /// <summary>
        /// returs the ID of the contact link (specified by the contactID and address) A contact can have many addresses but not the right way round
        /// </summary>
        /// <param name="contactID"></param>
        /// <param name="addressGrouping"></param>
        /// <returns></returns>
        private int GetID(int contactID, int addressGrouping, bool create)
        {
            // Both keys are integers, so they are formatted straight into the query without
            // quoting.
            string sqlText = "";
            sqlText = "select id from ContactLink where contactID = {0} and addressGrouping = {1} {!deleted} {!draft}";
            sqlText = Sql.Format(sqlText, contactID, addressGrouping);
            int? id = Sql.ExecuteGetFirstValue(sqlText);
            // When no live link exists, create decides between inserting one and returning 0.
            if (!id.HasValue)
            {
                if (create)
                {
                    try
                    {
                        // Calling Add, setting both keys and then calling Update inserts this
                        // instance itself, so on success it already holds the new row and its ID.
                        this.Add(false);
                        this.ContactID = contactID;
                        this.AddressGrouping = addressGrouping;
                        this.Update();
                        return this.ID;
                    }
                    catch (GarroraKeyViolation k)
                    {
                        // once again some other nodes beat us to it. So we have to get that
                        // row. If the bxact found the right contact and address combination
                        // but hasn't committed, we will still get -1;
                        id = Sql.ExecuteGetFirstValue(sqlText);
                        return id.HasValue ? id.Value : 0;
                    }
                }
                else
                    return 0;
            }
            else
                return id.Value;
        }

        public override TBase Root
        {
            get
            {
                // The root is found by walking up to a TCompany through FindRoot.
                return FindRoot(typeof(TCompany));
            }
        }

        public static List<TContactLink> GetListForAddress(int addressGrouping)
        {
            return GetListForAddress(addressGrouping, false);
        }
        public static List<TContactLink> GetListForAddress(int addressGrouping, bool includeArchivedDeleted)
        {
            String sqlText;
            // With includeArchivedDeleted the {!dad} token is left out, so the query filters on
            // the grouping alone.
            if (includeArchivedDeleted)
                sqlText = Sql.Format("select * from {0} where {0}.[AddressGrouping]={1}", DatabaseTableName, addressGrouping);
            else
                sqlText = Sql.Format("select * from {0} where {0}.[AddressGrouping]={1} {!dad}", DatabaseTableName, addressGrouping);
            return GetListSQL(sqlText);
        }

        /// <summary>
        /// Unlike GetList(), this query carries no filter token, so every row in the table is read.
        /// </summary>
        public static List<TContactLink> GetALL() => GetListSQL(Sql.Format("select * from {0} WHERE 1=1", DatabaseTableName));

        public static List<TContactLink> GetArchivedDeleted(int contactID)
        {
            // The opposite of the {!dad} queries: only rows for this contact that are flagged
            // archived or deleted.
            String sqlText = Sql.Format("select * from {0} where {0}.[ContactID]={1} AND ([archived]={true} OR [deleted]={true})", DatabaseTableName, contactID);
            return GetListSQL(sqlText);
        }
        public static List<TContactLink> GetList(int contactID, bool includeHistoricAddresses)
        {
            string sqlText;
            // When history is wanted, every link for the contact that passes {!dad} is returned.
            // Otherwise the query joins the address table on Grouping and keeps only links whose
            // grouping has a row marked CurrentVersion.
            if (includeHistoricAddresses)
                sqlText = Sql.Format("select * from {0} where {0}.[ContactID]={1} {!dad}", DatabaseTableName, contactID);
            else
            {
                sqlText = "select {0}.* from {0} INNER JOIN {2} ON {2}.[Grouping]={0}.[AddressGrouping] ";
                sqlText += "where {2}.[CurrentVersion]={true} AND {0}.[ContactID]={1} {!dad} ";
                sqlText = Sql.Format(sqlText, true, DatabaseTableName, DatabaseTableName, contactID, TAddress.DatabaseTableName);
            }
            return GetListSQL(sqlText);
        }

        public static List<TContactLink> GetList()
        {
            return GetListSQL(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        public static List<TContactLink> GetListSQL(string sqlText)
        {
            TContactLink o = new TContactLink();
            var o2s = new List<TContactLink>();

            // Starting from an empty container rather than null means GetListEnd still gets an
            // object if GetListStart throws.
            DbContainer dbOb = new DbContainer();
            int limit = -1;

            try
            {
                dbOb = GetListStart(sqlText);
                // A null reader gives an empty list.
                if (dbOb.dataReader == null)
                    return o2s;
                var count = 0;
                while (dbOb.dataReader.Read())
                {
                    count += 1;
                    o = new TContactLink();
                    o.LoadData(dbOb.dataReader, false);
                    o2s.Add(o);
                    if (limit >= 0 && count >= limit)
                        break;
                }
            }
            finally
            {
                // Called on every exit path, including the early return.
                GetListEnd(dbOb);
            }

            return o2s;
        }

        #endregion

        protected override eDeleteMethod DeleteMethod()
        {
            // Link rows use the base class's Archive delete method.
            return eDeleteMethod.Archive;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            var columnInfos = new ArrayList();
            int versionNumber = VersionNumber;
            // Writes only when a property changed or a draft is saved; DoUpdate returns the row ID
            // and updates versionNumber by reference.
            if (SomethingChanged || isDraft)
            {
                columnInfos.Add(new columnInfo("ContactID", ContactID));
                columnInfos.Add(new columnInfo("AddressGrouping", AddressGrouping));
                columnInfos.Add(new columnInfo("MainContact", MainContact));
                columnInfos.Add(new columnInfo("InvoiceContact", InvoiceContact));
                ID = DoUpdate(columnInfos, ref versionNumber, isDraft);
                VersionNumber = versionNumber;
            }
        }
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _ContactID = AssignValue(_ContactID, dr["ContactID"]);
                _AddressGrouping = AssignValue(_AddressGrouping, dr["AddressGrouping"]);
                _MainContact = AssignValue(_MainContact, dr["MainContact"]);
                _InvoiceContact = AssignValue(_InvoiceContact, dr["InvoiceContact"]);
            }
            catch (IndexOutOfRangeException e)
            {
                // A missing column surfaces as IndexOutOfRangeException from the reader and is
                // reported against this table.
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }
    }
}
