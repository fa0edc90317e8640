using Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Garrora.Data
{
    /// <summary>
    /// One row per stored mail-service sign-in token for a user; the token is held only in its
    /// packed, encrypted form and unpacked on each read.
    /// </summary>
    public class TMSGraphToken : TBase
    {

        protected override string GetObjectFriendlyName => FriendlyName;
        protected override string GetDatabaseTableName => DatabaseTableName;
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TMSGraphToken)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TMSGraphToken)].FriendlyName;

        int _UserID;
        public int UserID
        {
            get
            {
                return  _UserID;
            }
            set
            {
                if (propertyChangeChecks(this, _UserID, value))
                {
                    _UserID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Starts empty rather than null so the field always holds a byte array, even before
        /// anything is assigned or loaded.
        /// </summary>
        byte[] _TokenData=new byte[0];
        public byte[] TokenData
        {
            get
            {
                // The stored bytes are the ASCII text of the packed value, so they are turned back
                // into a string before unpacking; the unpacked text is Base64 and decodes to the
                // caller's original bytes.
                String tokenDataString = System.Text.Encoding.ASCII.GetString(_TokenData);
                return Convert.FromBase64String(Core.GarroraAES.UnpackAESData("MSGraphTokenData", tokenDataString));
            }
            set
            {
                // Set unconditionally, without the equality check the other setters use, because
                // the packed bytes cannot be compared with the plain value being assigned.
                SomethingChanged = true;
                // Order matters: Base64 first so arbitrary bytes become text, then pack with the
                // same key name the getter uses, then store the ASCII bytes. Changing the key name
                // makes existing rows unreadable.
                String tokenDataString = Convert.ToBase64String(value);
                tokenDataString = Core.GarroraAES.PackAESData("MSGraphTokenData", tokenDataString);
                _TokenData = System.Text.Encoding.ASCII.GetBytes(tokenDataString);
                afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Neither argument is used; on a fresh instance _ID is not positive, so this normally
        /// yields an empty object with no database read.
        /// </summary>
        public TMSGraphToken(String outlookEntryID, int userID) : this(-1, eReadOptions.Archived)
        {
            if (_ID > 0) // Read from database
            {
                ReadDatabase();
            }
        }

        public TMSGraphToken() : this(-1, eReadOptions.none)
        {
        }

        /// <summary>
        /// Constructor that reads data from the database - reads whole object
        /// </summary>
        /// <param name="ItemID">The ID of the instance to be read from the database</param>
        /// <param name="opt">Specifies what level of read is required: one of its columns, the entire data record, or open and lock for editing</param>
        public TMSGraphToken(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            UseLockingForThisObject = false;
            _keepHistory = false;
            if (ItemID > 0) // Read from database
            {
                ReadDatabase();
            }
        }



        /// <summary>
        /// Returns every token row for one user, so a caller may get more than one.
        /// </summary>
        public static List<TMSGraphToken> GetList(int userID)
        {
            string sql = Sql.Format("select * from {0} where [UserID]={1} {!dad}", DatabaseTableName, userID);
            return GetList(sql);
        }

        /// <summary>
        /// Returns a list of all instances of this class in the database
        /// </summary>
        public static List<TMSGraphToken> GetList()
        {
            string sql = Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName);
            return GetList(sql);
        }

        private static List<TMSGraphToken> GetList(string sqlText)
        {
            TMSGraphToken dataItem = new TMSGraphToken();

            // Use the base methods to gather a common format list
            List<TMSGraphToken> dataList = new List<TMSGraphToken>();
            TSuperBase.DbContainer container = new TSuperBase.DbContainer();
            // -1 means no limit, so the loop below never stops early.
            int numberOfItemsToReturn = -1;
            int index = 0;
            try
            {
                container = TSuperBase.GetListStart(sqlText, null, null, false);
                // A null reader means the query gave nothing to read, and the empty list is
                // returned; the finally block still releases the container.
                if (container.dataReader == null)
                {
                    return dataList;
                }

                while (container.dataReader.Read())
                {
                    index++;
                    // Create a new dataItem
                    dataItem = new TMSGraphToken();
                    // Load its data
                    dataItem.LoadData(container.dataReader);
                    // And add it to our list
                    dataList.Add(dataItem);
                    // Bail out if there are more than we were asked to return
                    if (numberOfItemsToReturn >= 0 && index >= numberOfItemsToReturn) { break; }
                }
            }
            finally
            {
                TSuperBase.GetListEnd(container, null);
            }
            return dataList;
        }

        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList columns = new ArrayList();
            int versionNumber = VersionNumber;
            if (SomethingChanged || isDraft)
            {
                columns.Add(new columnInfo("UserID", UserID));
                // The packed field is written, not the property, so the database only ever holds
                // the encrypted form.
                columns.Add(new columnInfo("TokenData", _TokenData));
                this.ID = DoUpdate(columns, ref versionNumber, isDraft);
                this.VersionNumber = versionNumber;
            }
        }

        /// <summary>
        /// Loads this object's member data from the provided DataReader.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _UserID = AssignValue(_UserID, dr["UserID"]);
                // Loaded straight into the field, so the raw packed bytes are kept and decryption
                // waits until TokenData is read.
                _TokenData = AssignValue(_TokenData, dr["TokenData"]);

            }
            catch (IndexOutOfRangeException e)
            {
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }
    }
}
