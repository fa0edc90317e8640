using Garrora;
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
    /// Represents a row in the verified template pack link table
    /// </summary>
    public class TVerifiedTemplatePackLink : TBase
    {
        /// <summary>
        /// Store the DatabaseTableName as a public field for a quick from outside
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TVerifiedTemplatePackLink)].DatabaseTable;

        /// <summary>
        /// Store the FriendlyName as a public field for a quick from outside
        /// </summary>
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TVerifiedTemplatePackLink)].FriendlyName;

        /// <summary>
        /// Both IDs default to 0 until set or loaded; a record built with the default constructor
        /// has no customer or pack until they are assigned.
        /// </summary>
        private int _GarroraCustomerID;
        private int _CertificatePackID;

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
        /// GarroraCustomerID
        /// </summary>
        public int GarroraCustomerID
        {
            get { return _GarroraCustomerID; }
            set
            {
                // The backing field is only written and the change only reported when
                // propertyChangeChecks accepts the new value, so a rejected or equal value leaves
                // the object unchanged.
                if (propertyChangeChecks(this, _GarroraCustomerID, value, nameof(GarroraCustomerID)))
                {
                    _GarroraCustomerID = value;
                    // GetCurrentMethod inside a setter yields "set_GarroraCustomerID", not the
                    // property name, so afterPropertyChanged receives the accessor name.
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }


        /// <summary> 
        /// CertificatePackID
        /// </summary>
        public int CertificatePackID
        {
            get { return _CertificatePackID; }
            set
            {
                if (propertyChangeChecks(this, _CertificatePackID, value, nameof(CertificatePackID)))
                {
                    _CertificatePackID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        #region Constructors		
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public TVerifiedTemplatePackLink() : this(-1, eReadOptions.none)
        {
        }

        /// <summary>
        /// Constructor to create a new object of type TVerifiedTemplatePackLink set in the read mode in options.
        /// </summary>
        /// <param name="ItemID">ID of the object in the TVerifiedTemplatePackLink table</param>
        /// <param name="opt">the read options of the object</param>
        public TVerifiedTemplatePackLink(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            // Link rows keep no history, and only a positive ID triggers a database read; the
            // default constructor passes -1 and yields an empty, unsaved object.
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
        public static List<TVerifiedTemplatePackLink> GetList()
        {
            // The "where 1=1" lets the {!dad} token append its own condition without
            // special-casing the first clause.
            return GetList(Sql.Format(@"select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        /// <summary> 
        ///  static method which creates a List including all records for the given customer IDs
        /// </summary>
        public static List<TVerifiedTemplatePackLink> GetList(List<int> customerIDs)
        {
            // The IDs are joined straight into the SQL text; an empty list yields "()", which SQL
            // Server rejects, and GetList then returns an empty list because the error is caught.
            var idCollection = $"({string.Join(",", customerIDs)})";
            return GetList(Sql.Format(@"select * from {0} where GarroraCustomerID in {1} {!dad}", DatabaseTableName, idCollection));
        }

        /// <summary> 
        ///  static method which creates a List including all records, wether Deleted (Archived) or not
        /// </summary>
        public static List<TVerifiedTemplatePackLink> GetList(bool includeDeleted)
        {
            string s = Sql.Format(@"select * from {0} where 1=1 {!dad}", DatabaseTableName);

            if (includeDeleted)
            {
                s = Sql.Format(@"select * from {0}", DatabaseTableName);
            }

            return GetList(s);
        }

        /// <summary>
        /// Any exception while reading is passed to DBGCallback and swallowed, so a failed query
        /// returns whatever rows were read so far rather than throwing.
        /// </summary>
        private static List<TVerifiedTemplatePackLink> GetList(string sqlText)
        {
            TVerifiedTemplatePackLink o = new TVerifiedTemplatePackLink();
            List<TVerifiedTemplatePackLink> result = new List<TVerifiedTemplatePackLink>();
            DbContainer cont = new DbContainer();
            // A limit of -1 means no limit; the break below only applies when limit is zero or
            // more.
            int limit = -1;

            try
            {
                cont = GetListStart(sqlText);
                if (cont.dataReader == null) return result;
                var count = 0;
                while (cont.dataReader.Read())
                {
                    count++;
                    o = new TVerifiedTemplatePackLink();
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
                DBGCallback?.Invoke(ex.ToString());
            }
            finally
            {
                // GetListEnd runs even on the early return or after an error, so the reader and
                // connection from GetListStart are always released.
                GetListEnd(cont);
            }
            return result;
        }

        /// <summary>
        /// Objects of type TVerifiedTemplatePackLink are archived when deleted.
        /// </summary>
        protected override eDeleteMethod DeleteMethod()
        {
            // Deleting archives the link instead of removing the row, which is why the default
            // lists filter archived rows through {!dad}.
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
                // A draft update writes the columns even when nothing changed; otherwise an
                // unchanged object causes no database write.
                if ((SomethingChanged) || isDraft)
                {
                    colVals.Add(new columnInfo("CertificatePackID", CertificatePackID));
                    colVals.Add(new columnInfo("GarroraCustomerID", GarroraCustomerID));

                    //Update the DB using center DBUpDate
                    ID = DoUpdate(colVals, ref versionnumber, isDraft);                    
                    // DoUpdate may bump the version number through the ref argument, so it is
                    // copied back to keep the object in step with the stored row.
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
                _CertificatePackID = AssignValue(_CertificatePackID, dr["CertificatePackID"]);
                _GarroraCustomerID = AssignValue(_GarroraCustomerID, dr["GarroraCustomerID"]);
            }
            catch (IndexOutOfRangeException e)
            {
                // A missing column is reported through MissingColumnError instead of throwing,
                // leaving fields read before it already assigned.
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }   //End of ReadSpecific
    }
}
