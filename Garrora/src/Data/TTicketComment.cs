/*
 * Holds one comment on a parent record, which is identified by ForeignID plus ForeignTable, and
 * keeps an HTML body alongside a plain-text copy derived from it. Each setter applies a value only
 * when propertyChangeChecks approves it, then reports the change through afterPropertyChanged.
 * UpdateSpecific hands the four own columns to DoUpdate, and LoadDataSpecific reads them back from
 * a data reader. The public list methods build SQL and pass it to a private reader loop that
 * creates one object per row, and deleting a comment archives it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;
using System.Linq;
using Garrora.Data;
using Garrora.HTMLParser;

namespace Garrora.Data
{
    /// <summary>
    /// Object to hold comments messages added to a ticket
    /// </summary>
    public class TTicketComment : TBase
    {

        /// <summary>
        /// This is for 'Object_GetFriendlyName'
        /// </summary>
        protected override string GetObjectFriendlyName { get { return FriendlyName; } }


        #region GetDatabaseTableName =====================================================
        /// <summary>
        /// Comment class (1 class per table)
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }
        #endregion GetDatabaseTableName ==================================================



        #region HTML ======================================================================
        string _HTML;
        /// <summary>
        /// Body note (html code)
        /// </summary>
        public string HTML
        {
            get { return _HTML; }
            set
            {
                // When propertyChangeChecks returns false, the incoming value is dropped and _HTML
                // and _PlainText both stay as they were.
                if (propertyChangeChecks(this, _HTML, value, "HTML"))
                {
                    _HTML = value;

                    // _PlainText is written straight to the field rather than through the
                    // PlainText setter, so one HTML change raises a single notification and the
                    // text copy follows the HTML. A later PlainText assignment can make the two
                    // differ.
                    _PlainText = TParseFunctions.GetPlainText(_HTML, TParseFunctions.ePlainTextFormatting.PreserveFormatting);

                    // Inside a setter, GetCurrentMethod().Name gives the accessor name, so the
                    // name passed here is "set_HTML", not "HTML".
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion HTML ====================================================================

        #region PlainText ======================================================================
        string _PlainText;
        /// <summary>
        /// Body (plain text)
        /// </summary>
        public string PlainText
        {
            get { return _PlainText; }
            set
            {
                if (propertyChangeChecks(this, _PlainText, value, "PlainText"))
                {
                    _PlainText = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion PlainText ===================================================================

        #region ForeignID ======================================================================
        int _ForeignID;
        /// <summary>
        /// Foreign ID for FK to parent object
        /// </summary>
        public int ForeignID
        {
            get { return _ForeignID; }
            set
            {
                if (propertyChangeChecks(this, _ForeignID, value, "ForeignID"))
                {
                    _ForeignID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion ForeignID ===================================================================

        #region ForeignTable ===================================================================
        string _ForeignTable;
        /// <summary>
        /// Foreign table for FK to parent object
        /// </summary>
        public string ForeignTable
        {
            get { return _ForeignTable; }
            set
            {
                if (propertyChangeChecks(this, _ForeignTable, value, "ForeignTable"))
                {
                    _ForeignTable = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion ForeignTable =====================================================


        /// <summary>
        /// Read-only in effect: the name is looked up from AddedUserID on every get, with "unknown"
        /// passed as the fallback, and the empty setter ignores any assignment.
        /// </summary>
        public string NoteCreatedBy
        {
            get
            {
                return TUser.GetUserName(AddedUserID, "unknown");
            }
            set
            {

            }

        }


        /// <summary>
        /// Passing -1 makes the main constructor skip ReadDatabase, so the result is a blank
        /// comment that has not been saved.
        /// </summary>
        public TTicketComment() : this(-1, eReadOptions.none) { }

        public TTicketComment(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {

            // History is switched off before the record is read.
            _keepHistory = false;

            // Only a positive ID triggers a database read; an ID of 0 or a negative one leaves the
            // object blank.
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }

        /// <summary>
        /// List comments for a specific parent record
        /// </summary>
        /// <param name="foreignID"></param>
        /// <param name="foreignTable"></param>
        /// <returns></returns>
        public static List<TTicketComment> GetList(int foreignID, string foreignTable)
        {
            // Single quotes in foreignTable are doubled so they stay inside the SQL string
            // literal, e.g. O'Neil becomes O''Neil. The ID is inserted as a number.
            return GetList(Sql.Format("select * from {0} where [ForeignID]={1} AND [ForeignTable]='{2}' {!dad}", DatabaseTableName, foreignID, foreignTable?.Replace("'", "''")));
        }

        /// <summary>
        /// The caller's SQL goes through unchanged, so it must return rows that have the columns
        /// LoadDataSpecific reads.
        /// </summary>
        public static List<TTicketComment> GetListSQL(string v)
        {
            return GetList(v);
        }

        private static List<TTicketComment> GetList(string sqlText)
        {
            TTicketComment p = new TTicketComment();
            List<TTicketComment> rt = new List<TTicketComment>();
            TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();

            int limit = -1; // -1, no limit

            try
            {
                // The finally block passes dbc to GetListEnd on every exit path, including the
                // early return for a null reader and any exception thrown by LoadData.
                dbc = TSuperBase.GetListStart(sqlText);

                // A null reader gives an empty list instead of an error.
                if(dbc.dataReader == null) return rt;

                int i = 0;

                while (dbc.dataReader.Read())
                {
                    i++;  // as the data reader does not have row numbers in it we increment it.

                    p = new TTicketComment();

                    p.LoadData(dbc.dataReader, false);

                    rt.Add(p);

                    // With limit at -1 this check never breaks out of the loop. Because i is
                    // incremented before the check, a limit of 10 would stop right after the tenth
                    // row was added.
                    if ((limit >= 0) && (i >= limit)) break;

                }

            }
            finally
            {
                TSuperBase.GetListEnd(dbc);
            }

            return rt;
        }

        #region DeleteMethod ================================================================
        /// <summary>
        /// Callculation omment (as TInvoice)
        /// </summary>
        /// <returns></returns>
        protected override TBase.eDeleteMethod DeleteMethod()
        {
            // Deleting a comment archives it.
            return TBase.eDeleteMethod.Archive;
        }
        #endregion DeleteMethod =============================================================


        #region UpdateSpecific ==============================================================
        /// <summary>
        /// Version of UpdateSpecific (DESIGN DIRECTIONS.txt - 5)
        ///
        /// Overides base class to add specific stuff for this class
        /// Also passes the specific SQL parameters down, and re-calls the base class if neccessary
        /// </summary>
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
            ArrayList vals = new ArrayList();

            // The version is copied so DoUpdate can change it by reference, and it is written back
            // only after a successful update.
            int vNo = VersionNumber;

            // When nothing changed and this is not a draft, no columns are written and ID and
            // VersionNumber stay as they were.
            if (SomethingChanged || isDraft)
			{
                vals.Add(new columnInfo("HTML", HTML));
                vals.Add(new columnInfo("PlainText",PlainText));


                vals.Add(new columnInfo("ForeignID",ForeignID));
                vals.Add(new columnInfo("ForeignTable",ForeignTable));


                // The ID is taken from DoUpdate's result, so a new record receives its database ID
                // here.
                ID = DoUpdate(vals, ref vNo, isDraft);
                VersionNumber = vNo;


            }
			
		}
        #endregion UpdateSpecific ===========================================================



        #region LoadDataSpecific ==================================================================
        /// <summary>
        /// Callculation comment (as TInvoice)
        /// </summary>
        /// <param name="dr"></param>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            // Reading a missing column throws IndexOutOfRangeException partway through. Fields
            // assigned before that column keep their new values, later fields keep their old ones,
            // and the error is passed to MissingColumnError instead of being thrown.
            try
            {
                //Assign variables to read data directly to the class
                _HTML = TBase.AssignValue(_HTML, dr["HTML"]);
                _PlainText = TBase.AssignValue(_PlainText, dr["PlainText"]);

                _ForeignID = TBase.AssignValue(_ForeignID, dr["ForeignID"]);
                _ForeignTable = TBase.AssignValue(_ForeignTable, dr["ForeignTable"]);
                

            }
            catch (IndexOutOfRangeException ex)
            {
                // Database out of date  (temporary fix for now)
                MissingColumnError(DatabaseTableName, ex.Message);
            }

        }
        #endregion LoadDataSpecific ===============================================================


        /// <summary>
        /// GetList and GetDatabaseTableName both use this table name, which is looked up once from
        /// TConst.ObjectMetadata by type.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TTicketComment)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TTicketComment)].FriendlyName;

    }
}
