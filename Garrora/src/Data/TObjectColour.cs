/*
 * Stores one per-user colour rule for a grid as a database row. The row holds a back and fore
 * colour as packed ARGB integers, plus a grid name, a grid identifier, a property/value pair and
 * an index. Each setter passes the new value through propertyChangeChecks before storing it. The
 * saved columns are listed twice, in UpdateSpecific for writing and in LoadDataSpecific for
 * reading, so a new column must be added to both. The public GetList overloads only build SQL
 * text, and the private GetList(string) runs it and fills one object per row through LoadData.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Collections;


namespace Garrora.Data
{
    public class TObjectColour : TBase
    {
        /// <summary>
        /// Resolved once from TConst.ObjectMetadata keyed by this type, and handed to the base
        /// class through the two overrides below so that reads and writes use this table.
        /// </summary>
        public static String DatabaseTableName = TConst.ObjectMetadata[typeof(TObjectColour)].DatabaseTable;
        public static String FriendlyName = TConst.ObjectMetadata[typeof(TObjectColour)].FriendlyName;


        //***************  Properties ***************
        //    Add in the sql fields:
        //       PRIMARY KEY  DB_SPECIFIC_IDENTITY_TYPE
        //       [Archived] NOT NULL  DEFAULT(0),
        //       [Deleted] NOT NULL  DEFAULT(0),
        //       [DateAdded] NOT NULL,
        //       [DateModified] ,
        //       [AddedUserID] NOT NULL  DEFAULT(0),
        //       [ModifiedUserID] NOT NULL  DEFAULT(0)   
        private string _GridName;
        /// <summary>
        /// The two colour fields hold values packed by Color.ToArgb, and BackgroundColour and
        /// ForegroundColor unpack them with Color.FromArgb.
        /// </summary>
        private int _BackColour;
        private int _ForeColour;
        private int _UserID;
        private string _GridIdentifier;
        private string _Property;
        private string _PropertyValue;
        /// <summary>
        /// Exposed as oIndex and stored in the Idx column.
        /// </summary>
        private int _Index;


        protected override String GetObjectFriendlyName { get { return FriendlyName; } }
        protected override String GetDatabaseTableName { get { return DatabaseTableName; } }
        [DatabaseFieldName("GridName")]
        public String GridName
        {
            get { return _GridName; }
            set
            {
                // The field changes only when propertyChangeChecks returns true, but
                // afterPropertyChanged runs either way. Inside a setter, GetCurrentMethod().Name
                // gives the accessor name, such as set_GridName, not GridName; the same holds for
                // every setter below.
                if (propertyChangeChecks(this, _GridName, value, "GridName")) _GridName = value;
                afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }
        }
        public int BackColour
        {
            get { return _BackColour; }
            set
            {
                if (propertyChangeChecks(this, _BackColour, value, "BackColour")) _BackColour = value;
                afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }
        }
        public int ForeColour
        {
            get { return _ForeColour; }
            set
            {
                if (propertyChangeChecks(this, _ForeColour, value, "ForeColour")) _ForeColour = value;
                afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }
        }
        public int UserID
        {
            get { return _UserID; }
            set
            {
                if (propertyChangeChecks(this, _UserID, value, "UserID")) _UserID = value;
                afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }
        }
        [DatabaseFieldName("GridIdentifier")]
        public String GridIdentifier
        {
            get { return _GridIdentifier; }
            set
            {
                if (propertyChangeChecks(this, _GridIdentifier, value, "GridIdentifier")) _GridIdentifier = value;
                afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }
        }
        [DatabaseFieldName("Property")]
        public String Property
        {
            get { return _Property; }
            set
            {
                if (propertyChangeChecks(this, _Property, value, "Property")) _Property = value;
                afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }
        }
        [DatabaseFieldName("PropertyValue")]
        public String PropertyValue
        {
            get { return _PropertyValue; }
            set
            {
                if (propertyChangeChecks(this, _PropertyValue, value, "PropertyValue")) _PropertyValue = value;
                afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }
        }
        public int oIndex
        {
            get { return _Index; }
            set
            {
                // The change check is given the name oIndex, while the database column is Idx.
                if (propertyChangeChecks(this, _Index, value, "oIndex")) _Index = value;
                afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }
        }


        public System.Drawing.Color BackgroundColour
        {
            // FromArgb reads the int as alpha, red, green and blue bytes, so a stored -65536
            // (0xFFFF0000) comes back as opaque red; the result is never a named colour, even if a
            // named colour was assigned.
            get { return System.Drawing.Color.FromArgb(_BackColour); }
            // Writes through BackColour so the change checks and notification still run; opaque
            // red is stored as -65536.
            set { BackColour = value.ToArgb(); }
        }

        public System.Drawing.Color ForegroundColor
        {
            get { return System.Drawing.Color.FromArgb(_ForeColour); }
            // Same packing as BackgroundColour, written through ForeColour.
            set { ForeColour = value.ToArgb(); }
        }
        public String PropertyAndValue
        {
            // C# concatenation treats null as empty, so Property "Status" with a null
            // PropertyValue gives "Status - ".
            get { return Property + " - " + PropertyValue; }
        }

        //***************  Constructors ***************
        public TObjectColour() : this(-1, eReadOptions.none) { }
        /// <summary>
        /// Any ID of zero or below leaves a blank object with no database access; the parameterless
        /// constructor passes -1.
        /// </summary>
        public TObjectColour(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            _keepHistory = false;
            // _keepHistory is set before the read so it is already in place while the row loads.
            if (ItemID > 0) ReadDatabase();
        }

        //***************  Public Static Methods ***************
        public static List<TObjectColour> GetList()
        {
            return GetList(
                Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        /// <summary>
        /// Matches on all three of grid name, grid identifier and user ID. The values are placed
        /// straight into the SQL text by Sql.Format. This query has the same {!dad} clause as
        /// GetList().
        /// </summary>
        public static List<TObjectColour> GetList(TUser user,string GridIdentifier,string GridName)
        {
            List<TObjectColour> ret = new List<TObjectColour>();

            // user must not be null, because user.ID is read while the SQL text is built.
            return  GetList(Sql.Format(
                "select * from {0} where GridName='{1}' and GridIdentifier='{2}' and UserID={3} {!dad}", DatabaseTableName,GridName,GridIdentifier,user.ID));
        }

        private static List<TObjectColour> GetList(String sqlText)
        {
            // Runs the SQL, builds one object per row through LoadData, and returns them in reader
            // order.
            TObjectColour c = new TObjectColour();
            List<TObjectColour> ret = new List<TObjectColour>();
            TSuperBase.DbContainer dbToUse = new TSuperBase.DbContainer();
            // A value of -1 means no limit, because the break needs maxRows >= 0; with maxRows set
            // to 10, the loop would stop after the tenth row.
            int maxRows = -1;
            try
            {
                dbToUse = TObjectColour.GetListStart(sqlText);
                // A null reader gives an empty list, and the finally block still calls GetListEnd
                // after this early return.
                if (dbToUse.dataReader == null) return ret;
                int ReadCount = 0;
                while (dbToUse.dataReader.Read())
                {
                    ReadCount++;

                    // A new object is needed for every row; reusing c would make every list entry
                    // the same instance holding the last row.
                    c = new TObjectColour();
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

        /// <summary>
        /// All eight columns are written only when something changed or a draft is saved; otherwise
        /// the row, ID and VersionNumber stay as they are.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList ValueList = new ArrayList();

            int newVersionNumber = VersionNumber;

            if (SomethingChanged || isDraft)
            {
                ValueList.Add(new columnInfo("BackColour", BackColour));
                ValueList.Add(new columnInfo("ForeColour", ForeColour));
                ValueList.Add(new columnInfo("GridName", GridName));
                ValueList.Add(new columnInfo("UserID", UserID));
                ValueList.Add(new columnInfo("GridIdentifier", GridIdentifier));
                ValueList.Add(new columnInfo("Property", Property));
                ValueList.Add(new columnInfo("PropertyValue", PropertyValue));
                // oIndex is saved under the column name Idx, the same name LoadDataSpecific reads.
                ValueList.Add(new columnInfo("Idx", oIndex));

                // DoUpdate returns the row ID and updates newVersionNumber through ref, and that
                // number is then copied to VersionNumber.
                ID = DoUpdate(ValueList, ref newVersionNumber, isDraft);

                VersionNumber = newVersionNumber;
            }
        }

        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
        {
            // A missing column makes the reader's indexer throw IndexOutOfRangeException. Fields
            // read before it keep their new values, fields after it keep their old ones, and
            // MissingColumnError receives the table name and the message.
            try
            {
                _BackColour = AssignValue(_BackColour, dr["BackColour"]);
                _ForeColour = AssignValue(_ForeColour, dr["ForeColour"]);
                _GridName = AssignValue(_GridName, dr["GridName"]);
                _UserID = AssignValue(_UserID, dr["UserID"]);
                _GridIdentifier = AssignValue(_GridIdentifier, dr["GridIdentifier"]);
                _Property = AssignValue(_Property, dr["Property"]);
                _PropertyValue = AssignValue(_PropertyValue, dr["PropertyValue"]);

                _Index = AssignValue(_Index, dr["Idx"]);
            }
            catch (IndexOutOfRangeException ex)
            {
                MissingColumnError(DatabaseTableName, ex.Message);
            }
        }
    }
}
