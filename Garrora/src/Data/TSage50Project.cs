/*
 * Holds a project record with name, description, reference, status and a numeric ProjectID, stored
 * in the table named for this type in TConst.ObjectMetadata. GetList reads every row through
 * GetListSQl, which loads one object per row and sorts the result by Description. History keeping
 * is off, deletion reports the Archive method, and SomethingChangedDeep looks only at this
 * object's own SomethingChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;
using System.Runtime.Serialization;

namespace Garrora.Data
{
    [DataContract()]
    public class TSage50Project : TBase
    {
        string _Name = "";
        string _Description = "";
        int _ProjectID = 0;
        string _Ref = "";
        string _Status = "";


        #region properties
        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        /// <summary>
        /// Kept apart from the base ID: it has its own ProjectID column, while DoUpdate sets the
        /// row ID.
        /// </summary>
        public int ProjectID
        {
            get { return _ProjectID; }
            set
            {
                if (propertyChangeChecks(this, _ProjectID, value))
                {
                    _ProjectID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public string Description
        {
            get { return _Description; }
            set
            {
                if (propertyChangeChecks(this, _Description, value))
                {
                    _Description = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public string Name
        {
            get { return _Name; }
            set
            {
                if (propertyChangeChecks(this, _Name, value))
                {
                    _Name = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public string Ref
        {
            get { return _Ref; }
            set
            {
                if (propertyChangeChecks(this, _Ref, value))
                {
                    _Ref = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public string Status
        {
            get { return _Status; }
            set
            {
                if (propertyChangeChecks(this, _Status, value))
                {
                    _Status = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        #endregion
        /// <summary>
        /// Default Constructor for new objects
        /// </summary>
        public TSage50Project()
            : this(-1, TBase.eReadOptions.none) { }

        /// <summary>
        /// Constructor for saved objects
        /// </summary>
        /// <param name="ItemID">Required for saved objects.  Use the default constructor for new objects.</param>
        /// <param name="opt">Fetch option.  Specify whether to return data active or archived objects.</param>
        public TSage50Project(int ItemID, TBase.eReadOptions opt)
            : base(ItemID, opt)
        {
            // History keeping is switched off before ReadDatabase, so it covers the load and every
            // later save.
            _keepHistory = false; //turn off history
            if (ItemID > 0) ReadDatabase();
        }

        /// <summary>
        /// Return a list of projects
        /// </summary>
        /// <returns>A list of projects</returns>
        public static List<TSage50Project> GetList()
        {
            // Selects the whole table with no filter. Ordering comes from the sort in GetListSQl,
            // not from the SQL.
            return GetListSQl(Sql.Format("select * from {0} ",
                                     DatabaseTableName));
        }

        /// <summary>
        /// Loads one TSage50Project per row with LoadData(reader, false) and returns an empty list
        /// when GetListStart gives no reader. GetListEnd runs in finally. A maxResults of -1 fails
        /// the maxResults &gt;= 0 test, so the loop reads every row.
        /// </summary>
        private static List<TSage50Project> GetListSQl(string sql)
        {
            TSage50Project o = new TSage50Project(-1, TBase.eReadOptions.Any_USE_WITH_CARE);
            List<TSage50Project> list = new List<TSage50Project>();
            TSuperBase.DbContainer dbCon = null;
            int maxResults = -1; //set to -1 to disable limit

            var sqlTxt = sql;

            try
            {
                dbCon = GetListStart(sqlTxt);
                if (dbCon.dataReader == null) { return list; }

                int readCount = 0;
                while (dbCon.dataReader.Read())
                {
                    readCount++;
                    o = new TSage50Project();
                    o.LoadData(dbCon.dataReader, false);
                    list.Add(o);
                    if (readCount >= maxResults && maxResults >= 0) { break; }
                }
                // List.Sort is not stable, so projects with equal descriptions can come back in
                // any order. String.CompareTo compares using the current culture's rules.
                list.Sort((a, b) => a.Description.CompareTo(b.Description));
            }
            finally
            {
                GetListEnd(dbCon);
            }
            return list;
        }

        protected override TBase.eDeleteMethod DeleteMethod()
        {
            return TBase.eDeleteMethod.Archive;
        }
        /// <summary>
        /// Writes all five columns together only when SomethingChanged or isDraft, then takes the
        /// row ID and new version number from DoUpdate.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList columnParameterPairs = new ArrayList();
            int newVersionNumber = VersionNumber;

            if (SomethingChanged || isDraft)
            {
                columnParameterPairs.Add(new columnInfo("Name", Name));
                columnParameterPairs.Add(new columnInfo("Description", Description));
                columnParameterPairs.Add(new columnInfo("ProjectID", ProjectID));
                columnParameterPairs.Add(new columnInfo("Ref", Ref));
                columnParameterPairs.Add(new columnInfo("Status", Status));
                ID = DoUpdate(columnParameterPairs, ref newVersionNumber, isDraft);
                VersionNumber = newVersionNumber;
            }
        }


        /// <summary>
        /// Reports only this object's own SomethingChanged, so nothing beyond these five fields
        /// counts as a deep change.
        /// </summary>
        public override bool SomethingChangedDeep
        {
            get
            {
                bool somethingChanged = false;
                if (SomethingChanged) somethingChanged = true;
                return somethingChanged;
            }
        }
        /// <summary>
        /// Each field falls back to its current value through AssignValue. A missing column raises
        /// IndexOutOfRangeException, which stops the load there and goes to MissingColumnError with
        /// the table name.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _Name = AssignValue(_Name, dr["Name"]);
                _Ref = AssignValue(_Ref, dr["Ref"]);
                _Description = AssignValue(_Description, dr["Description"]);
                _ProjectID = AssignValue(_ProjectID, dr["ProjectID"]);
                _Status = AssignValue(_Status, dr["Status"]);
            }
            catch (IndexOutOfRangeException ex)
            {
                TBase.MissingColumnError(DatabaseTableName, ex.Message);
            }
        }
        /// <summary>
        /// Looked up in TConst.ObjectMetadata for this type on first use of the class. They back
        /// GetDatabaseTableName and GetObjectFriendlyName.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TSage50Project)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TSage50Project)].FriendlyName;
    }
}
