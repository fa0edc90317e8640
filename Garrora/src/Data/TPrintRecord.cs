/*
 * Records that another database object was printed, exported or sent. Each row points at that
 * object by its table name and ID and holds a record type and optional contact and company IDs.
 * SetRecord creates and saves one row in a single call, and GetList(TBase) finds every row for one
 * object. The private GetList(string) turns a query into objects through LoadData. Read-only
 * properties turn the stored data into display text, loading the referenced object or the adding
 * user on each read. CreateIndexes builds an index over the columns that GetList(TBase) filters
 * on.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Collections;
using System.Linq;
using System.Data.Common;
using Garrora.Utilities;
using Core.Exceptions;
using static Garrora.Printing.PrintEngine;


namespace Garrora.Data
{
    public class TPrintRecord : TBase
    {
        public static String DatabaseTableName = TConst.ObjectMetadata[typeof(TPrintRecord)].DatabaseTable;
        public static String FriendlyName = TConst.ObjectMetadata[typeof(TPrintRecord)].FriendlyName;

        /// <summary>
        /// Saved through UpdateSpecific to the PrintRecordType column and read back as an integer
        /// cast to the enum.
        /// </summary>
        private TPrintRecordType _RecordType;
        private int _ForeignID;
        private String _ForeignTable;
        private int _OptionalContactID;
        private int _OptionalCompanyID;

        //***************  Properties ***************
        //    Add in the sql fields:
        //       PRIMARY KEY  DB_SPECIFIC_IDENTITY_TYPE
        //       [Archived] NOT NULL  DEFAULT(0),
        //       [Deleted] NOT NULL  DEFAULT(0),
        //       [DateAdded] NOT NULL,
        //       [DateModified] ,
        //       [AddedUserID] NOT NULL  DEFAULT(0),
        //       [ModifiedUserID] NOT NULL  DEFAULT(0)   
		protected override String GetObjectFriendlyName { get { return FriendlyName; } }
        protected override String GetDatabaseTableName { get { return DatabaseTableName; } }
        public TPrintRecordType RecordType
        {
            get { return _RecordType; }
            set
            {
                // Here afterPropertyChanged runs only when the check passes and the field has
                // actually been assigned; the other setters in this class follow the same pattern.
                if (propertyChangeChecks(this, _RecordType, value, "RecordType"))
                {
                    _RecordType = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// The property is spelled ForignTable but maps to the ForeignTable column; the change
        /// check uses the property's spelling.
        /// </summary>
        [DatabaseFieldName("ForeignTable")]
        public String ForignTable
        {
            get { return _ForeignTable; }
            set
            {
                if (propertyChangeChecks(this, _ForeignTable, value, "ForignTable"))
                {
                    _ForeignTable = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public int ForignID
        {
            get { return _ForeignID; }
            set
            {
                if (propertyChangeChecks(this, _ForeignID, value, "ForignID"))
                {
                    _ForeignID = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public int OptionalContactID
        {
            get { return _OptionalContactID; }
            set
            {
                if (propertyChangeChecks(this, _OptionalContactID, value, "OptionalContactID"))
                {
                    _OptionalContactID = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public int OptionalCompanyID
        {
            get { return _OptionalCompanyID; }
            set
            {
                if (propertyChangeChecks(this, _OptionalCompanyID, value, "OptionalCompanyID"))
                {
                    _OptionalCompanyID = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }


        //***************  Read Only Properties ***************     

        public string PrintObjectDisplayName
        {
            get 
            {
                // Every read of this property loads the referenced object again with
                // Any_USE_WITH_CARE; a null result is shown as "Item Not Found".
                TBase pObj = Utils.ObjectFromTable(_ForeignTable, _ForeignID, eReadOptions.Any_USE_WITH_CARE);
                if (pObj != null) return pObj.ToString();
                else return "Item Not Found";
            }
        }
        public string RecordTypeString
        {
            get
            {
                // A value with no case here, such as an integer cast to the enum, gives an empty
                // string.
                switch (_RecordType)
                {
                    case TPrintRecordType.Other:
                        return "Other";
                    case TPrintRecordType.Pdf:
                        return "PDF";
                    case TPrintRecordType.Printed:
                        return "Printed";
                    case TPrintRecordType.PdfAndEmailed:
                        return "PDF (and Emailed)";
                    case TPrintRecordType.PdfFromRemote:
                        return "PDF (from remote)";
                    case TPrintRecordType.TextMessage:
                        return "Sent Via Text Message";
                    case TPrintRecordType.Zip:
                        return "ZIP";
                    default:
                        return "";
                }
            }
        }

        public string PrintedBy
        {
            get
            {
                try
                {
                    // _AddedUserID comes from the base class; zero or below means no adding user
                    // is known.
                    if (_AddedUserID > 0)
                    {
                        // A user row that cannot be read surfaces as RecordNotFoundException,
                        // which the catch below turns into the same "User not found" text.
                        TUser u =  new TUser(_AddedUserID, eReadOptions.Archived);
                        if (u != null) return u.UserName;
                        return "User not found";
                    }
                    return "User not found";
                }
                catch (RecordNotFoundException)
                {
                    return "User not found";
                }
            }
        }

        //***************  Constructors ***************
        public TPrintRecord() : this(-1, eReadOptions.none) { }
        public TPrintRecord(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            // Set before the read; a non-positive ID, such as the -1 from the parameterless
            // constructor, skips the database.
            _keepHistory = false;
            if (ItemID > 0) ReadDatabase();
        }

        //***************  Public Static Methods ***************
        
        public static void SetRecord(TBase baseObject, TPrintRecordType recordType, int ContactID = -1, int CompanyID = -1)
        {
            //If the BaseObject is null then we don't need to do anything
           if (baseObject != null)
           {
                //We need to add a new record for this object
                TPrintRecord newRecord = new TPrintRecord();
                // Add is called before any field is filled, and the Update below writes the filled
                // values; a null baseObject creates nothing.
                newRecord.Add();

                //Setup the base info for the record
                newRecord.ForignID = baseObject.ID;
                // The object's own table name and ID are stored so that GetList(TBase) can later
                // match this row on the same pair.
                newRecord.ForignTable = baseObject._databaseTableName;
                newRecord.RecordType = recordType;
                // The two optional IDs are written straight to the fields and skip
                // propertyChangeChecks; their default of -1 means no contact or company was given.
                newRecord._OptionalCompanyID = CompanyID;
                newRecord._OptionalContactID = ContactID;

                // UpdateSpecific reads these values back through the properties when it builds the
                // column list.
                newRecord.Update();
            }
        }

        public static List<TPrintRecord> GetList()
        {
            return GetList(
                Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        public static List<TPrintRecord> GetList(TBase baseObject)
        {
            List<TPrintRecord> ret = new List<TPrintRecord>();

            // baseObject must not be null; its table name is placed inside quotes directly in the
            // SQL text.
            return  GetList(Sql.Format(
                "select * from {0} where ForeignID={1} and ForeignTable='{2}' {!dad}", DatabaseTableName, baseObject.ID, baseObject._databaseTableName));
        }


        private static List<TPrintRecord> GetList(String sqlText)
        {
            TPrintRecord c = new TPrintRecord();
            List<TPrintRecord> ret = new List<TPrintRecord>();
            // This container is only a placeholder: GetListStart replaces it, and GetListEnd in
            // the finally block also runs after the early return on a null reader.
            TSuperBase.DbContainer dbToUse = new TPrintRecord.DbContainer();
            // A value of -1 means no row limit, because the break below needs maxRows >= 0.
            int maxRows = -1;
            try
            {
                dbToUse = TPrintRecord.GetListStart(sqlText);
                if (dbToUse.dataReader == null) return ret;
                int ReadCount = 0;
                while (dbToUse.dataReader.Read())
                {
                    ReadCount++;

                    // A new object per row keeps each list entry distinct.
                    c = new TPrintRecord();
                    c.LoadData(dbToUse.dataReader);
                    ret.Add(c);
                    if ((maxRows >= 0) && (ReadCount >= maxRows)) break;
                }
            }
            finally { GetListEnd(dbToUse); }
            return ret;
        }

        //***************  Base Overridden Methods ***************
        override protected eDeleteMethod DeleteMethod() { return eDeleteMethod.Archive; }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList ValueList = new ArrayList();

            int newVersionNumber = VersionNumber;

            // Nothing is written unless a property changed or a draft is saved.
            if (SomethingChanged || isDraft)
            {
                ValueList.Add(new columnInfo("PrintRecordType", RecordType));
                ValueList.Add(new columnInfo("ForeignID", ForignID));
                ValueList.Add(new columnInfo("ForeignTable", ForignTable));
                ValueList.Add(new columnInfo("OptionalContactID",OptionalContactID));
                ValueList.Add(new columnInfo("OptionalCompanyID",OptionalCompanyID));

                // The returned ID and the by-ref version number are copied back onto this object.
                ID = DoUpdate(ValueList, ref newVersionNumber, isDraft);

                VersionNumber = newVersionNumber;
            }
        }

        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
        {
            try
            {
                // The enum goes to AssignValue as an int and is cast back, so an undefined integer
                // in the column gives an enum value with no name, which RecordTypeString shows as
                // empty text.
                _RecordType =(TPrintRecordType) AssignValue((int)_RecordType, dr["PrintRecordType"]);
                _ForeignID = AssignValue(_ForeignID, dr["ForeignID"]);
                _ForeignTable = AssignValue(_ForeignTable, dr["ForeignTable"]);
                _OptionalContactID = AssignValue(_OptionalContactID, dr["OptionalContactID"]);
                _OptionalCompanyID = AssignValue(_OptionalCompanyID, dr["OptionalCompanyID"]);
            }
            catch (IndexOutOfRangeException ex)
            {
                // A missing column leaves the fields after it unchanged and is reported with the
                // table name.
                MissingColumnError(DatabaseTableName, ex.Message);
            }
        }
        //***************  Static Methods for Generic Class Usage ***************
        public static void CreateIndexes()
        {
            // The where columns match GetList(TBase)'s ForeignID and ForeignTable filter plus the
            // row state flags; the include list carries the other columns of the table.
            String[] colsForWhere = { "[ForeignID]", "[ForeignTable]", "[Archived]", "[Deleted]", "[__Draft]", "[Queued]" };
            String[] colsForInclude = { "[ID]", "[PrintRecordType]", "[OptionalContactID]", "[OptionalCompanyID]", "[DateAdded]", "[DateModified]", "[AddedUserID]", "[ModifiedUserID]", "[Demo]", "[VersionNumber]", "[Grouping]", "[CurrentVersion]", "[v3ID]", "[v3Table]", "[__KeyGUID]", "[__DraftDate]" };
            Sql.Execute(TSQLBuild.BuildIndexSQL(DatabaseTableName, "PrintRecordForeignIndex", colsForWhere, true, colsForInclude), false);
        }
    }
}
