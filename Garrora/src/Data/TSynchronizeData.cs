/*
 * Persists one record type through TBase: two integer pairs (NewID/OldID and
 * NewGrouping/OldGrouping), a table name and two flags, stored in the table named by
 * TConst.ObjectMetadata. The constructor loads a row by ID, and GetList reads all rows through
 * GetListStart and GetListEnd. UpdateSpecific writes the values when something changed, and
 * LoadDataSpecific fills the fields from a reader row. Deleting uses the Archive method.
 */
using System;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;

namespace Garrora.Data
{
    public class TSynchronizeData : TBase
    {

        private int _NewID;
        private int _OldID;
        private int _NewGrouping;
        private int _OldGrouping;
        private string _TableName;
        private bool _ConstraintError;
        private bool _Processed;
        /// <summary>
        /// Read once from TConst.ObjectMetadata when the type initializes, and handed to TBase
        /// through the two overrides below.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TSynchronizeData)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TSynchronizeData)].FriendlyName;

        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }

        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        /// <summary>
        /// Each setter assigns only when propertyChangeChecks accepts the value. It then calls
        /// afterPropertyChanged with the accessor's own method name (set_NewID here), not the plain
        /// property name that was passed to the check.
        /// </summary>
        public int NewID
        {
            get{return _NewID;}
            set{if (propertyChangeChecks(this,_NewID,value,"NewID"))
                        {_NewID = value;afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                       }
                       }
           }

    public int OldID
        {
            get{return _OldID;}
            set{if (propertyChangeChecks(this,_OldID,value,"OldID"))
                        {_OldID = value;afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                       }
                       }
           }

    public int NewGrouping
        {
            get{return _NewGrouping;}
            set{if (propertyChangeChecks(this,_NewGrouping,value,"NewGrouping"))
                        {_NewGrouping = value;afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                       }
                       }
           }

    public int OldGrouping
        {
            get{return _OldGrouping;}
            set{if (propertyChangeChecks(this,_OldGrouping,value,"OldGrouping"))
                        {_OldGrouping = value;afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                       }
                       }
           }

    public string TableName
        {
            get{return _TableName;}
            set{if (propertyChangeChecks(this,_TableName,value,"TableName"))
                        {_TableName = value;afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                       }
                       }
           }

    public bool ConstraintError
        {
            get{return _ConstraintError;}
            set{if (propertyChangeChecks(this,_ConstraintError,value,"ConstraintError"))
                        {_ConstraintError = value;afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                       }
                       }
           }

    public bool Processed
        {
            get{return _Processed;}
            set{if (propertyChangeChecks(this,_Processed,value,"Processed"))
                        {_Processed = value;afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                       }
                       }
           }

        /// <summary>
        /// Passing -1 with no read options makes an unsaved object; GetList creates one of these
        /// per row before LoadData fills it.
        /// </summary>
        public TSynchronizeData () : this(-1, eReadOptions.none)
        {
      
        }

        /// <summary>
        /// Only a positive ItemID reads from the database; zero or a negative ID leaves the fields
        /// at their defaults. History is switched off for this type.
        /// </summary>
        public TSynchronizeData (int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            _keepHistory = false;
            if (ItemID > 0)
	        {
                ReadDatabase();
	        }
        }

        public static List<TSynchronizeData> GetList()
        {
            return GetList(Sql.Format("select * from {0} ", DatabaseTableName));
        }

        /// <summary>
        /// A null reader, as for an unsupported database type, yields an empty list. GetListEnd
        /// sits in finally, so the reader and any SQL Server connection are released on the early
        /// return or on an exception. If GetListStart throws, the empty container that is passed is
        /// still handled.
        /// </summary>
        private static List<TSynchronizeData> GetList(string sqlText)
        {
            TSynchronizeData t = new TSynchronizeData();
            List<TSynchronizeData> p = new List<TSynchronizeData>();
            TSuperBase.DbContainer dbContainer = new TSuperBase.DbContainer();
            int count = -1;
            try
            {
                dbContainer = GetListStart(sqlText);
                if (dbContainer.dataReader == null) return p;
                int x = 0;
                while (dbContainer.dataReader.Read())
                {
                    x++;
                    t = new TSynchronizeData();
                    t.LoadData(dbContainer.dataReader, false);
                    p.Add(t);
                    if (count >= 0 && x >= count) break;
                }
            }
            finally
            {
                GetListEnd(dbContainer, null);
            }
            return p;
        }

        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        /// <summary>
        /// Writes only when a property changed or the record is a draft; both operands of | are
        /// evaluated. DoUpdate receives every column, returns the record's ID and hands back the
        /// new version through newVersion.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList colList = new ArrayList();
            int newVersion = VersionNumber;
            if (SomethingChanged | isDraft)
            {
                colList.Add(new columnInfo("NewID", NewID));
                colList.Add(new columnInfo("OldID", OldID));
                colList.Add(new columnInfo("NewGrouping", NewGrouping));
                colList.Add(new columnInfo("OldGrouping", OldGrouping));
                colList.Add(new columnInfo("TableName", TableName));
                colList.Add(new columnInfo("ConstraintError", ConstraintError));
                colList.Add(new columnInfo("Processed", Processed));
                ID = DoUpdate(colList, ref newVersion, isDraft);
                VersionNumber = newVersion;
            }
        }

        /// <summary>
        /// Each field is passed its current value together with the column's value. A column
        /// missing from the result makes the reader's indexer throw IndexOutOfRangeException, which
        /// is reported through MissingColumnError. Fields after the missing one keep their earlier
        /// values.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {

                    {
                        _NewID = AssignValue(_NewID, dr["NewID"]);
                        _OldID = AssignValue(_OldID, dr["OldID"]);
                        _NewGrouping = AssignValue(_NewGrouping, dr["NewGrouping"]);
                        _OldGrouping = AssignValue(_OldGrouping, dr["OldGrouping"]);
                        _TableName = AssignValue(_TableName, dr["TableName"]);
                        _ConstraintError = AssignValue(_ConstraintError, dr["ConstraintError"]);
                        _Processed = AssignValue(_Processed, dr["Processed"]);
                    }
                }
            
            
            catch (IndexOutOfRangeException x)
            {
                MissingColumnError(DatabaseTableName, x.Message);
            }
        }
    }
}
