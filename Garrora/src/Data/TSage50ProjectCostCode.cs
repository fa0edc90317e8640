/*
 * Holds a cost code record with description, reference and a numeric CostCodeID, stored in the
 * table named for this type in TConst.ObjectMetadata. GetList selects the whole table through
 * GetListSQl, which loads one object per row and sorts by Description. History keeping is off,
 * deletion reports the Archive method, and SomethingChangedDeep looks at SomethingChanged alone.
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
    public class TSage50ProjectCostCode : TBase
    {
        string _Description = "";
        int _CostCodeID = 0;
        string _Ref = "";


        #region properties
        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        /// <summary>
        /// Kept apart from the base ID: it has its own CostCodeID column, while DoUpdate sets the
        /// row ID.
        /// </summary>
        public int CostCodeID
        {
            get { return _CostCodeID; }
            set
            {
                if (propertyChangeChecks(this, _CostCodeID, value))
                {
                    _CostCodeID = value;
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

        #endregion
        /// <summary>
        /// Default Constructor for new objects
        /// </summary>
        public TSage50ProjectCostCode()
            : this(-1, TBase.eReadOptions.none) { }

        /// <summary>
        /// Constructor for saved objects
        /// </summary>
        /// <param name="ItemID">Required for saved objects.  Use the default constructor for new objects.</param>
        /// <param name="opt">Fetch option.  Specify whether to return data active or archived objects.</param>
        public TSage50ProjectCostCode(int ItemID, TBase.eReadOptions opt)
            : base(ItemID, opt)
        {
            // History keeping is turned off before ReadDatabase, so it applies to the load and
            // every later save.
            _keepHistory = false; //turn off history
            if (ItemID > 0) ReadDatabase();
        }

        /// <summary>
        /// Return a list of cost codes
        /// </summary>
        /// <returns>A list of cost codes</returns>
        public static List<TSage50ProjectCostCode> GetList()
        {
            // No where clause, so every row in the table is returned. The order comes from the
            // sort in GetListSQl.
            return GetListSQl(Sql.Format("select * from {0} ",
                                     DatabaseTableName));
        }

        /// <summary>
        /// Creates one TSage50ProjectCostCode per row through LoadData(reader, false) and returns
        /// an empty list if GetListStart gives no reader. GetListEnd is called in finally. With
        /// maxResults at -1 the break condition is never met, so every row is read.
        /// </summary>
        private static List<TSage50ProjectCostCode> GetListSQl(string sql)
        {
            TSage50ProjectCostCode o = new TSage50ProjectCostCode(-1, TBase.eReadOptions.Any_USE_WITH_CARE);
            List<TSage50ProjectCostCode> list = new List<TSage50ProjectCostCode>();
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
                    o = new TSage50ProjectCostCode();
                    o.LoadData(dbCon.dataReader, false);
                    list.Add(o);
                    if (readCount >= maxResults && maxResults >= 0) { break; }
                }
                // Cost codes with equal descriptions may come back in any order, since List.Sort
                // is not stable. The comparison follows the current culture.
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
        /// The three columns are written together only when SomethingChanged or isDraft. DoUpdate
        /// supplies the row ID and the new version number.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList columnParameterPairs = new ArrayList();
            int newVersionNumber = VersionNumber;

            if (SomethingChanged || isDraft)
            {
                columnParameterPairs.Add(new columnInfo("Description", Description));
                columnParameterPairs.Add(new columnInfo("CostCodeID", CostCodeID));
                columnParameterPairs.Add(new columnInfo("Ref", Ref));
                ID = DoUpdate(columnParameterPairs, ref newVersionNumber, isDraft);
                VersionNumber = newVersionNumber;
            }
        }


        /// <summary>
        /// The deep check reduces to SomethingChanged, so only these three fields count as changes.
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
        /// AssignValue keeps the current value as its fallback. A missing column throws
        /// IndexOutOfRangeException, which ends the load at that column and is reported through
        /// MissingColumnError.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _Ref = AssignValue(_Ref, dr["Ref"]);
                _Description = AssignValue(_Description, dr["Description"]);
                _CostCodeID = AssignValue(_CostCodeID, dr["CostCodeID"]);
            }
            catch (IndexOutOfRangeException ex)
            {
                TBase.MissingColumnError(DatabaseTableName, ex.Message);
            }
        }
        /// <summary>
        /// Both values come from TConst.ObjectMetadata for this type and are returned by the
        /// GetDatabaseTableName and GetObjectFriendlyName overrides.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TSage50ProjectCostCode)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TSage50ProjectCostCode)].FriendlyName;
    }
}
