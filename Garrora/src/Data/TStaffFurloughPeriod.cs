/*
 * Stores one furlough period: a start date, an end date and the ID of the TStaffFurlough it
 * belongs to, loaded and saved through the TBase read and update hooks.
 * TStaffFurlough.UpdateSpecific creates and deletes these rows so that they match the runs of
 * furloughed days it computes, and its calendar export reads them back with deleted rows included.
 * The static queries list periods by furlough ID or by overlap with a date range, with or without
 * the {!dad} token, all through one private reader loop.
 */
using Core.Exceptions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data {
    public class TStaffFurloughPeriod : TBase {

        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TStaffFurloughPeriod)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TStaffFurloughPeriod)].FriendlyName;

        #region Properties
        private DateTime _StartDate;
        
        private DateTime _EndDate;

        protected override string GetObjectFriendlyName {
            get { return FriendlyName; }
        }

        protected override string GetDatabaseTableName {
            get { return DatabaseTableName; }
        }

        [GarroraReportOptions(true, true, "Start", GarroraReportOptions.eDisplayFormat.DateOnly)]
        public DateTime StartDate {
            get { return _StartDate; }
            set {
                if (propertyChangeChecks(this, _StartDate, value, "StartDate")) {
                    _StartDate = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [GarroraReportOptions(true, true, "End", GarroraReportOptions.eDisplayFormat.DateOnly)]
        public DateTime EndDate {
            get { return _EndDate; }
            set {
                if (propertyChangeChecks(this, _EndDate, value, "EndDate")) {
                    _EndDate = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private int _FurloughID;

        /// <summary>
        /// Links this row to its TStaffFurlough; the Furlough getter loads the parent by this ID.
        /// </summary>
        public int FurloughID {
            get { return _FurloughID; }
            set {
                if (propertyChangeChecks(this, _FurloughID, value, "FurloughID")) {
                    _FurloughID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public bool Furlough_CACHED = false;
        private TStaffFurlough _Furlough;
        /// <summary>
        /// Loaded on first access and then cached, including a null result when FurloughID is zero
        /// or below or no record exists; set Furlough_CACHED to false to reload after FurloughID
        /// changes.
        /// </summary>
        public TStaffFurlough Furlough {
            get {
                if (!Furlough_CACHED) {
                    _Furlough = null;
                    if (FurloughID > 0) {
                        try {
                            _Furlough = new TStaffFurlough(FurloughID, eReadOptions.Archived);
                        } catch (RecordNotFoundException) {
                            //DOESNT MATTER
                        }
                    }
                    Furlough_CACHED = true;
                }

                return _Furlough;
            }
        }

        #endregion

        #region Base Methods
        /// <summary>
        /// Creates a new, unsaved period with ID -1 and reads nothing from the database.
        /// </summary>
        public TStaffFurloughPeriod()
            : this(-1, eReadOptions.none) {
        }
        public TStaffFurloughPeriod(Int32 ItemID, eReadOptions opt)
            : base(ItemID, opt) {
            // Locking and history are turned off, and a positive ItemID reads the row straight
            // away.
            UseLockingForThisObject = false;
            _keepHistory = false;
            if (ItemID > 0) {
                ReadDatabase();
            }
        }
        #endregion

        #region Static Methods

        public static List<TStaffFurloughPeriod> GetList(int furloughID) {
            return GetList(Sql.Format("select * from {0} where [FurloughID]={1} {!dad}", DatabaseTableName, furloughID));
        }
        public static List<TStaffFurloughPeriod> GetList() {
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }
        /// <summary>
        /// Same as GetList(int) but without the {!dad} token; TStaffFurlough.ExportToMSGraph uses
        /// it so the export receives archived periods too.
        /// </summary>
        public static List<TStaffFurloughPeriod> GetListIncludingDeleted(int furloughID) {
            return GetList(Sql.Format("select * from {0} where [FurloughID]={1}", DatabaseTableName, furloughID));
        }
        #endregion

        #region Date Based

        public static List<TStaffFurloughPeriod> GetList(DateTime startDate, DateTime endDate) {
            return _GetList(startDate, endDate, false);
        }
        public static List<TStaffFurloughPeriod> GetListIncludingDeleted(DateTime startDate, DateTime endDate) {
            return _GetList(startDate, endDate, true);
        }

        /// <summary>
        /// A period matches when its start date is in the range, its end date is in the range, or
        /// it starts before the range and ends after it. Example: for a range of 1–30 June, a
        /// period from 28 May to 2 June matches on its end date.
        /// </summary>
        private static List<TStaffFurloughPeriod> _GetList(DateTime startDate, DateTime endDate, bool includeDeleted) {
            string startString = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            string endString = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);

            string sqlText = Sql.Format("SELECT * FROM {0} WHERE ", DatabaseTableName);
            
            sqlText += Sql.Format("(([StaffFurloughPeriod].[StartDate] >= " + startString + " AND [StaffFurloughPeriod].[StartDate] <= " + endString + ") ");
            sqlText += Sql.Format("OR ([StaffFurloughPeriod].[EndDate] >= " + startString  + " AND [StaffFurloughPeriod].[EndDate] <= " + endString + ") ");
            sqlText += Sql.Format("OR ([StaffFurloughPeriod].[StartDate] < " + startString + " AND [StaffFurloughPeriod].[EndDate] > " + endString + ") ");
            
            // The branches differ only in the {!dad} token after the closing parenthesis.
            if (includeDeleted) {
                sqlText += Sql.Format(")", true, DatabaseTableName);
            } else {
                sqlText += Sql.Format(") {!dad}", true, DatabaseTableName);    
            }
            

            return GetList(sqlText);
        }

        #endregion



        /// <summary>
        /// Reads each row into a new object; GetListEnd in the finally block always releases the
        /// reader, including on the early return.
        /// </summary>
        private static List<TStaffFurloughPeriod> GetList(String sqlText) {
            TStaffFurloughPeriod workItem = new TStaffFurloughPeriod();
            List<TStaffFurloughPeriod> returnList = new List<TStaffFurloughPeriod>();
            TSuperBase.DbContainer dbCont = new TSuperBase.DbContainer();
            int maxNum = -1;
            try {
                dbCont = TBase.GetListStart(sqlText);



                // A null reader gives an empty list.
                if (dbCont.dataReader == null) {
                    return returnList;
                }
                int RecordCount = 0;
                while (dbCont.dataReader.Read()) {
                    RecordCount += 1;
                    workItem = new TStaffFurloughPeriod();
                    workItem.LoadData(dbCont.dataReader, false);
                    returnList.Add(workItem);
                    if (maxNum >= 0) {
                        if (RecordCount >= maxNum) {
                            break;
                        }
                    }


                }
            } finally {
                TBase.GetListEnd(dbCont);


            }
            return returnList;
        }
        /// <summary>
        /// Deleting archives the row rather than removing it.
        /// </summary>
        protected override TBase.eDeleteMethod DeleteMethod() {
            return eDeleteMethod.Archive;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID) {
            ArrayList allColumns = new ArrayList();
            int tempVersionNumber = this.VersionNumber;
            // Writes the three columns only when something changed or the save is a draft; unlike
            // the parent furlough, a period save adds no child rows and runs no export.
            if (( (this.SomethingChanged) || (isDraft))) {
                allColumns.Add(new TBase.columnInfo("StartDate", StartDate));
                allColumns.Add(new TBase.columnInfo("EndDate", EndDate));

                allColumns.Add(new TBase.columnInfo("FurloughID", FurloughID));
                this.ID = DoUpdate(allColumns, ref tempVersionNumber,isDraft);
                this.VersionNumber = tempVersionNumber;
            }




        }

        protected override void LoadDataSpecific(DbDataReader dr) {

            // A missing column makes the reader throw IndexOutOfRangeException, which is passed to
            // MissingColumnError along with the table name.
            try {
                _StartDate = TBase.AssignValue<DateTime>(_StartDate, dr["StartDate"]);
                _EndDate = TBase.AssignValue<DateTime>(_EndDate, dr["EndDate"]);

                _FurloughID = TBase.AssignValue<int>(_FurloughID, dr["FurloughID"]);

            } catch (IndexOutOfRangeException e) {
                MissingColumnError(DatabaseTableName, e.Message);
                
            }

        }
    }
}
