using Garrora.Data;
using Core;
using Core.Exceptions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Xml.Serialization;

namespace Garrora.Data
{
    /// <summary>
    /// Represents a row in the verified template pack table
    /// </summary>
    public class TVerifiedTemplatePack : TBase
    {
        /// <summary>
        /// Store the DatabaseTableName as a public field for a quick from outside
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TVerifiedTemplatePack)].DatabaseTable;

        /// <summary>
        /// Store the FriendlyName as a public field for a quick from outside
        /// </summary>
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TVerifiedTemplatePack)].FriendlyName;

        /// <summary>
        /// Strings start as null and IsEnabled starts as true, so a new pack is enabled unless set
        /// otherwise.
        /// </summary>
        private string _IconFilename;
        private int _CertificateGroupID;
        private string _BaseColourHex;
        private string _Client_Title;
        private string _PackGuid;
        private Boolean _IsEnabled = true;

        private GalbeZoCustomerCertificateGroup _CertificateGroup;
        /// <summary>
        /// The flag marks whether CertificateGroup has been loaded; clearing it forces the next
        /// access to read the group again.
        /// </summary>
        [GarroraCacheFlag]
        public bool CertificateGroup_CACHED;


        /// <summary>
        /// FriendlyName
        /// </summary>
        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }

        /// <summary>
        /// DatabaseTableName
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        /// <summary>
        /// BaseColourHex
        /// </summary>
        public string BaseColourHex
        {
            get { return _BaseColourHex; }
            set
            {
                if (propertyChangeChecks(this, _BaseColourHex, value, nameof(BaseColourHex)))
                {
                    _BaseColourHex = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }


        /// <summary> 
        /// CertificateGroupID
        /// </summary>
        public int CertificateGroupID
        {
            get { return _CertificateGroupID; }
            set
            {
                if (propertyChangeChecks(this, _CertificateGroupID, value, nameof(CertificateGroupID)))
                {
                    _CertificateGroupID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }


        /// <summary> 
        /// IconFilename
        /// </summary>
        public string IconFilename
        {
            get { return _IconFilename; }
            set
            {
                if (propertyChangeChecks(this, _IconFilename, value, nameof(IconFilename)))
                {
                    _IconFilename = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }


        /// <summary> 
        /// Client_Title
        /// </summary>
        public string Client_Title
        {
            get { return _Client_Title; }
            set
            {
                if (propertyChangeChecks(this, _Client_Title, value, nameof(Client_Title)))
                {
                    _Client_Title = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string PackGuid
        {
            get { return _PackGuid; }
            set
            {
                if (propertyChangeChecks(this, _PackGuid, value, nameof(PackGuid)))
                {
                    _PackGuid = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                if (propertyChangeChecks(this, _IsEnabled, value, nameof(IsEnabled)))
                {
                    _IsEnabled = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public GalbeZoCustomerCertificateGroup CertificateGroup
        {
            get
            {
                // The flag is only set after a successful read, so a group that is not found is
                // looked up again on every access and the getter returns null.
                if (!CertificateGroup_CACHED)
                {
                    try
                    {
                        // The group is read as Active, so an archived group typically ends in
                        // RecordNotFoundException and a null result.
                        _CertificateGroup = new GalbeZoCustomerCertificateGroup(this._CertificateGroupID, eReadOptions.Active);
                        CertificateGroup_CACHED = true;
                    }
                    catch (RecordNotFoundException)
                    {
                        //ignore error
                    }
                }
                return _CertificateGroup;
            }
        }

        public string CertificatGroupTitle
        {
            get
            {
                if (CertificateGroup != null)
                {
                    return CertificateGroup.GroupName;
                }

                // A null group, whether missing or not active, is shown as "[deleted group]"
                // rather than failing.
                return "[deleted group]";
            }
        }

        /// <summary>
        /// Takes the first character of Client_Title; a null or empty title throws here.
        /// </summary>
        public string Client_PackInitial => Client_Title[0].ToString();

        #region Constructors		
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public TVerifiedTemplatePack() : this(-1, eReadOptions.none)
        {
        }

        /// <summary>
        /// Constructor to create a new object of type TVerifiedTemplatePack set in the read mode in options.
        /// </summary>
        /// <param name="ItemID">ID of the object in the TVerifiedTemplatePack table</param>
        /// <param name="opt">the read options of the object</param>
        public TVerifiedTemplatePack(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            // Packs keep no history, and only a positive ID loads from the database.
            _keepHistory = false;
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }

        #endregion

        /// <summary> 
        ///  static method which creates a List including all not archived objects.
        /// </summary>
        public static List<TVerifiedTemplatePack> GetList()
        {
            return GetList(Sql.Format(@"select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        /// <summary> 
        ///  static method which creates a List including all records, wether Deleted (Archived) or not
        /// </summary>
        public static List<TVerifiedTemplatePack> GetList(bool includeDeleted)
        {
            string s = Sql.Format(@"select * from {0} where 1=1 {!dad}", DatabaseTableName);

            if (includeDeleted)
            {
                s = Sql.Format(@"select * from {0}", DatabaseTableName);
            }

            return GetList(s);
        }

        /// <summary> 
        ///  static method which creates a List including all records for the given customer IDs
        /// </summary>
        public static List<TVerifiedTemplatePack> GetList(List<int> customerIDs)
        {
            var idCollection = $"({string.Join(",", customerIDs)})";
            // The {!dad} filter is built separately for each table so archived packs and archived
            // links are both excluded from the join.
            var dad = Sql.Format(TContext.Current, false, "{!dad}", true, DatabaseTableName);
            var dadLink = Sql.Format(TContext.Current, false, "{!dad}", true, TVerifiedTemplatePackLink.DatabaseTableName);

            // A pack linked to several of the given customers appears once per link, so duplicates
            // are possible in the result.
            return GetList(Sql.Format(@"select {0}.* from {0} inner join {1} on ({1}.CertificatePackID = {0}.ID) where {1}.GarroraCustomerID in {2} {3}  {4}", DatabaseTableName, TVerifiedTemplatePackLink.DatabaseTableName, idCollection,  dad, dadLink));            
        }

        public static TVerifiedTemplatePack Get(string guid)
        {
            // Single quotes are doubled so the GUID cannot end the string literal; a null GUID
            // becomes an empty literal and normally matches nothing.
            var results = GetList(Sql.Format(@"select * from {0} where PackGuid='{1}' {!dad}", DatabaseTableName, guid?.Replace("'", "''")));
            if (results.Count > 0)
            {
                // If more than one non-archived pack shares the GUID, only the first row returned
                // is used.
                return results[0];
            }
            return null;
        }
        private static List<TVerifiedTemplatePack> GetList(string sqlText)
        {
            TVerifiedTemplatePack o = new TVerifiedTemplatePack();
            List<TVerifiedTemplatePack> result = new List<TVerifiedTemplatePack>();
            DbContainer cont = new DbContainer();
            int limit = -1;

            try
            {
                cont = GetListStart(sqlText);
                // A null reader means the query produced nothing to read, and an empty list is
                // returned.
                if (cont.dataReader == null) return result;
                var count = 0;
                while (cont.dataReader.Read())
                {
                    count++;
                    o = new TVerifiedTemplatePack();
                    o.LoadData(cont.dataReader);
                    result.Add(o);

                    if ((limit >= 0) && (count >= limit))
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are reported and swallowed, so callers cannot tell a failed query from
                // one with no rows.
                DBGCallback?.Invoke(ex.ToString());
            }
            finally
            {
                GetListEnd(cont);
            }
            return result;
        }

        /// <summary>
        /// Objects of type TVerifiedTemplatePack are archived when deleted.
        /// </summary>
        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        /// <summary> 
        ///  Update method inserts or updates the data. Parameter isDraft indicates, wether the update is a draft update or a valid update.
        ///  When the object has been changed, the function does an update in the database.
        /// </summary>
        /// <param name="isDraft">Indicates, wether the update is a draft update or a valid update.</param>
        /// <param name="previousID">The previous ID of the object.</param>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            var colVals = new ArrayList();

            //Update stores Data into here
            int versionnumber = VersionNumber;

            # region change protection and update

            //Changes made to Allow Multiple DR's Open for the same row with every one after the first recieving being shown as draft
            {
                if ((SomethingChanged) || isDraft)
                {
                    colVals.Add(new columnInfo("BaseColourHex", BaseColourHex));
                    colVals.Add(new columnInfo("CertificateGroupID", CertificateGroupID));
                    colVals.Add(new columnInfo("IconFilename", IconFilename));
                    colVals.Add(new columnInfo("Client_Title", Client_Title));
                    colVals.Add(new columnInfo("PackGuid", PackGuid));
                    // The column name here is "Isenabled" while the load reads "IsEnabled"; SQL
                    // Server matching is usually case-insensitive, so both reach the same column.
                    colVals.Add(new columnInfo("Isenabled", IsEnabled ));
                    //Update the DB using center DBUpDate
                    ID = DoUpdate(colVals, ref versionnumber, isDraft);
                    VersionNumber = versionnumber;
                }
            }
            #endregion
        }

        /// <summary> 
        /// LoadDataSpecific method loads the Data Row from the Database. 
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // AssignValue receives the current field value, which it can use for type or
                // default handling when the column is null.
                _BaseColourHex = AssignValue(_BaseColourHex, dr["BaseColourHex"]);
                _CertificateGroupID = AssignValue(_CertificateGroupID, dr["CertificateGroupID"]);
                _IconFilename = AssignValue(_IconFilename, dr["IconFilename"]);
                _Client_Title = AssignValue(_Client_Title, dr["Client_Title"]);
                _PackGuid = AssignValue(_PackGuid, dr["PackGuid"]);
                _IsEnabled = AssignValue(_IsEnabled, dr["IsEnabled"]);
            }
            catch (IndexOutOfRangeException e)
            {
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }   //End of ReadSpecific

        public static void InsertDefaults()
        {
            //Do nothing!
        }

    }
}
