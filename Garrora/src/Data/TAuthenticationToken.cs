/*
 * Maps one row of the authentication token table to an object and back, through the TBase load and
 * update hooks. The stored Token string holds a GUID and a timestamp joined by '|'. GenerateToken
 * builds such a string, TokenGUID and LastSeenDate split it apart, and UpdateTokenDate rewrites
 * the timestamp half and saves the row. A record can be found by ID, by user through GetIDForUser,
 * or by exact token text through GetToken. Deleting removes the row outright instead of archiving
 * it.
 */
namespace Garrora.Data
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Globalization;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using System.Reflection;

    using Garrora.Components;
    using System.Security.Cryptography;
    using System.Data.Common;

    public class TAuthenticationToken : TBase
    {
        #region Variables

        /// <summary>
        /// Resolved once, when the type is first used, from the shared metadata keyed by this type;
        /// the overrides below and every SQL string in the class read it.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TAuthenticationToken)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TAuthenticationToken)].FriendlyName;

        #endregion Variables

        #region Properties & Fields

        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        protected override string GetObjectFriendlyName { get { return FriendlyName; } }

        private int _UserID = -1;
        [DatabaseFieldName("UserID")]
        public int UserID
        {
            get { return _UserID; }
            set
            {
                // The field only changes when propertyChangeChecks allows it. afterPropertyChanged
                // then gets the setter's method name, set_UserID, not the plain name passed to the
                // check; the other two setters follow the same pattern.
                if (propertyChangeChecks(this, _UserID, value, "UserID"))
                {
                    _UserID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        private string _Token = "";
        [DatabaseFieldName("Token")]
        public string Token
        {
            get { return _Token; }
            set
            {
                if (propertyChangeChecks(this, _Token, value, "Token"))
                {
                    _Token = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        private string _Application = "";
        [DatabaseFieldName("Application")]
        public string Application
        {
            get { return _Application; }
            set
            {
                if (propertyChangeChecks(this, _Application, value, "Application"))
                {
                    _Application = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string TokenGUID
        {
            get
            {
                // Returns the text before the first '|'; a token without '|' comes back whole,
                // because Split then yields a single element.
                return Token.Split('|')[0];
            }
        }

        public DateTime? LastSeenDate
        {
            get
            {
                DateTime seenDT;
                // Index 1 needs a '|' in Token, or Split yields one element and the indexer
                // throws. If the text after it does not match the exact pattern, TryParseExact
                // leaves seenDT at DateTime.MinValue, and that value is returned instead of null.
                DateTime.TryParseExact(Token.Split('|')[1], "dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out seenDT);
                return seenDT;
            }
        }

        #endregion Properties & Fields

        #region Constructors & Destructors

        /// <summary>
        /// Creates a new TAuthenticationToken.
        /// </summary>
        public TAuthenticationToken() : this(-1, eReadOptions.none)
        {
        }

        /// <summary>
        /// Reads the token record by its ID.
        /// </summary>
        /// <param name="ItemID">The ID of the token record.</param>
        /// <param name="opt">The read option to use.</param>
        public TAuthenticationToken(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            // Stores the table name on the instance before any database read.
            _databaseTableName = DatabaseTableName;
            // IDs of zero or below, such as the -1 from the parameterless constructor, leave a
            // blank object with no database read.
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }

        public TAuthenticationToken(int userID)
            : base()
        {
            _databaseTableName = DatabaseTableName;
            if (userID > 0)
            {
                // Looks up this user's row ID. Only a positive result sets ID and reads the row;
                // otherwise the object stays blank.
                int recID = GetIDForUser(userID);
                if (recID > 0)
                {
                    ID = recID;
                    ReadDatabase();
                }
            }
        }

        #endregion Constructors & Destructors

        #region Methods

        public static List<TAuthenticationToken> GetList()
        {
            return GetList<TAuthenticationToken>(Sql.Format("Select * From {0} Where 1=1 {!dad}", DatabaseTableName));
        }

        public static List<TAuthenticationToken> GetList(int UserID)
        {
            return GetList<TAuthenticationToken>(Sql.Format("Select * From {0} Where UserID = {1} {!dad}", DatabaseTableName, UserID));
        }

        public static int GetIDForUser(int userID)
        {
            // Only the first value returned is used, so a user with several token rows maps to one
            // of them. GetValueOrDefault turns a missing result into 0, which fails the > 0 test
            // in the user constructor.
            return Sql.ExecuteGetFirstValue(Sql.Format("Select ID From {0} Where UserID = {1}", DatabaseTableName, userID)).GetValueOrDefault();
        }

        /// <summary>
        /// Retrieves the first token with the matching token string
        /// </summary>
        public static TAuthenticationToken GetToken(string Token)
        {
            // Backslashes and then single quotes are doubled before the value goes between quotes
            // in the SQL text, so a'b becomes a''b. A null token stays null.
            string safeToken = Token == null ? null : Token.Replace("\\", "\\\\").Replace("'", "''");
            List<TAuthenticationToken> list = GetList<TAuthenticationToken>(Sql.Format("Select * From {0} Where Token = '{1}' {!dad}", DatabaseTableName, safeToken));
            // Only the first matching row is returned; null when nothing matches.
            if (list.Count > 0)
                return list[0];
            return null;
        }

        public static string GenerateToken()
        {
            StringBuilder token = new StringBuilder();
            token.Append(System.Guid.NewGuid().ToString());
            token.Append("|");
            // Uses local time in the same dd-MM-yyyy HH:mm:ss pattern that LastSeenDate parses, so
            // the two formats must change together.
            token.Append(DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"));

            return token.ToString();
        }


        public void UpdateTokenDate()
        {
            StringBuilder token = new StringBuilder();
            token.Append(TokenGUID);
            token.Append("|");
            token.Append(DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"));

            // Goes through the Token setter so its change checks run. The GUID half is kept from
            // TokenGUID and only the timestamp is replaced.
            Token = token.ToString();

            // Locking is switched off for this object before saving and stays off afterwards.
            this.UseLockingForThisObject = false;

            this.Update();

        }


        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.DeleteFromDatabase;
        }



        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // Values go straight into the backing fields, bypassing the setters and their
                // checks. A missing column makes the indexer throw IndexOutOfRangeException;
                // fields from that column on keep their earlier values, and MissingColumnError is
                // told.
                _UserID = AssignValue(_UserID, dr["UserID"]);
                _Token = AssignValue(_Token, dr["Token"]);
                _Application = AssignValue(_Application, dr["Application"]);
            }
            catch (IndexOutOfRangeException e)
            {
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList updateColumns = new ArrayList();
            int SR_VersionNumber_toUse = VersionNumber;

            // All three columns are written on every save, with no SomethingChanged check.
            // DoUpdate returns the row ID and passes the new version back through the ref
            // variable, which is then copied to VersionNumber.
            updateColumns.Add(new columnInfo("UserID", UserID));
            updateColumns.Add(new columnInfo("Token", Token));
            updateColumns.Add(new columnInfo("Application", Application));

            ID = DoUpdate(updateColumns, ref SR_VersionNumber_toUse, isDraft);
            VersionNumber = SR_VersionNumber_toUse;
        }

        #endregion Methods
    }

}
