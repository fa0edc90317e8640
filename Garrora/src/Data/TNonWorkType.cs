//Description: Object of a non-working type.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing;
using System.Linq;
using System.Reflection;

using Core;
using System.Windows.Forms;

namespace Garrora.Data
{
	/// <summary>
	/// Kind of non-working time with a description and a colour held as a 32-bit ARGB integer; only
	/// Description and Colour are loaded and saved.
	/// </summary>
	public class TNonWorkType : TBase
    {
        private bool _IsPaid = default(bool);
		
        private string _Description = default(string);
		
        private int _Colour = default(int);

        /// <summary>
        /// Table and display names come from TConst.ObjectMetadata once, through the static
        /// initializers.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TNonWorkType)].DatabaseTable;

        public static string FriendlyName=TConst.ObjectMetadata[typeof(TNonWorkType)].FriendlyName;

        protected override string GetObjectFriendlyName
        {
            get
            {
                return FriendlyName;
            }
        }

        protected override string GetDatabaseTableName
        {
            get
            {
                return DatabaseTableName;
            }
        }
        /// <summary>
		/// Range of properties available to the world
        /// </summary>
        [DatabaseFieldName("Description")]
		public string Description
		{
		    get
		    {
		        // Returning an empty string for null also keeps the Description.CompareTo sort in
		        // GetList from hitting a null reference.
		        if (_Description == null)
		            return "";
		        return _Description;
		    }
		    set
		    {
		        if (propertyChangeChecks(this,_Description, value, "Description"))
		        {
		            _Description = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
		    }
		}

        public int Colour
        {
            get
            {
                return _Colour;
            }
            set
            {
                if (propertyChangeChecks(this, _Colour, value, "Colour"))
                {
                    _Colour = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public Color ItemColour
        {
            get
            {
                // Converts between the stored integer and System.Drawing.Color through ARGB; the
                // round trip keeps the colour values but not a known-color name, so Color.Red
                // stored and read back compares unequal to Color.Red with ==.
                return Color.FromArgb(Colour);
            }
            set
            {
                // Writing through Colour rather than _Colour means the change checks and
                // notification run for ItemColour too.
                Colour = value.ToArgb();
            }
        }

        #region New

        public TNonWorkType() : this(-1, eReadOptions.none)
        {
        }

        public TNonWorkType(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            // History and locking are both turned off for this type, and only positive IDs trigger
            // a database read.
            this._keepHistory = false;
            this.UseLockingForThisObject = false;
            if (ItemID > 0)
                ReadDatabase();
        }
        #endregion
        #region GetList

        public static List<TNonWorkType> GetList()
        {
            // Loads every row the formatted query returns, and the private overload sorts them.
            return GetList(Sql.Format("select * from {0} WHERE 1=1 {!dad}", DatabaseTableName));
        }

        private static List<TNonWorkType> GetList(string sqlText)
        {
            List<TNonWorkType> result = new List<TNonWorkType>();
            TNonWorkType o = new TNonWorkType();
            DbContainer dbContainer = new DbContainer();
            // A MaxRows of -1 means the row cap below never applies.
            int MaxRows = -1;

            try
            {
                dbContainer = TBase.GetListStart(sqlText, null, null, false);
                if (dbContainer.dataReader == null)
                    return result;

                int rows = 0;
                while (dbContainer.dataReader.Read())
                {
                    rows += 1;
                    o = new TNonWorkType();
                    o.LoadData(dbContainer.dataReader, false);
                    result.Add(o);
                    if (MaxRows >= 0)
                        if (rows >= MaxRows)
                            break;
                }
                // Rows are sorted by Description after reading, so the order comes from string
                // CompareTo rather than from the database; empty descriptions come first.
                result.Sort(delegate (TNonWorkType a, TNonWorkType b)
                {
                    return a.Description.CompareTo(b.Description);
                });
            }
            finally
            {
                // Runs on the early return and on exceptions alike, so the container is always
                // ended.
                TBase.GetListEnd(dbContainer, null);
            }
            return result;
        }
        #endregion

        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList columnsInfo = new ArrayList();
            int DraftAndVersionToUse = VersionNumber;
           // Writes only when something changed or a draft is saved; Colour is written from the
           // backing field, and DoUpdate returns the ID and the version.
           if((this.SomethingChanged|isDraft))
            {
				columnsInfo.Add(new columnInfo("Description", Description));
				columnsInfo.Add(new columnInfo("Colour", _Colour));
				ID = DoUpdate(columnsInfo, ref DraftAndVersionToUse, isDraft);
                VersionNumber = DraftAndVersionToUse;
            }
		}

		protected override void LoadDataSpecific(DbDataReader dr)
        {

            try
            {
                _Description = AssignValue(_Description, dr["Description"]);
                _Colour = AssignValue(_Colour, dr["Colour"]);
            }
            catch (IndexOutOfRangeException ex)
            {
                // A missing column stops the load at that column and reports it against this
                // table.
                MissingColumnError(DatabaseTableName, ex.Message);
            }

        }

        private static void AddDefaultItem(List<TNonWorkType> currentItems, string description, bool isPaid, int colour)
        {
            // The item is added only when no existing item has exactly this description, compared
            // case-sensitively.
            if (currentItems.Find(o => o.Description==description) == null)
            {
                TNonWorkType newItem = new TNonWorkType();
                // Add is called before the properties are set, and Update then saves the new row.
                newItem.Add();

                newItem.Description = description;
                newItem.Colour = colour;
                newItem.Update();

                // The new item is appended to currentItems, so a later call in the same run with
                // the same description is skipped.
                currentItems.Add(newItem);
            }
        }

        public static void InsertDefaults()
        {
            // The current list is read once and shared by every call, so running InsertDefaults
            // again only creates descriptions that are not already in it.
            List<TNonWorkType> currentItems = GetList();
            AddDefaultItem(currentItems, "Lunch", true, -860965);
            AddDefaultItem(currentItems, "Break", true, -2365967);
            AddDefaultItem(currentItems, "Waiting", true, -2363677);
            AddDefaultItem(currentItems, "Workshop", true, -2238013);
            AddDefaultItem(currentItems, "Administration", true, -3745296);
            AddDefaultItem(currentItems, "Non-chargeable work", true, -1314339);
            AddDefaultItem(currentItems, "Waiting for access", true, -136486);
            AddDefaultItem(currentItems, "Vehicle breakdown", true, -1711892);
        }

    }
}
