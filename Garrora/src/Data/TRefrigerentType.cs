/*
 * Stores refrigerant types with a description, display order, colour, GWP and flags for visibility
 * and predefined status. Rows load through LoadDataSpecific, from the constructor or GetList, and
 * UpdateSpecific hands the same columns to DoUpdate, the Order property living in the ItemOrder
 * column. GetList sorts by TypeNumber, a number built from the digits of the description and
 * cached on first use. InsertDefaults seeds one predefined, visible record per FGasRefrigerent
 * entry.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Data.Common;
using System.Collections;
using Garrora;
using Garrora.Interfaces;
using System.Runtime.Serialization;

namespace Garrora.Data
{

    [DataContract]
    public class TRefrigerentType : TBase 
    {

        #region GetObjectFriendlyName

                public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TRefrigerentType)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TRefrigerentType)].FriendlyName;
		
		protected override string GetObjectFriendlyName
		{
			get { return FriendlyName; }
		}

		protected override string GetDatabaseTableName
        {
			get { return DatabaseTableName;}
		}
        #endregion

        #region Properties
        #region Important Properties

        public TRefrigerentType() : this(-1, eReadOptions.none)
        {
        }

        /// <summary>
        /// Holds -1 until TypeNumber is first read. After that it is never negative, because only
        /// digit characters are parsed, so the value is not computed again.
        /// </summary>
        private int typeNumber = -1;

        public TRefrigerentType(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            _keepHistory = false;
            if (ItemID > 0)
            {
                ReadDatabase();

            }
        }


        /// <summary>
        /// Concatenates every digit in Description and parses the result: R-404A gives 404 and R32
        /// gives 32. With no digits, or more digits than an int can hold, TryParse fails and sets
        /// 0, which is then cached. A later change to Description leaves TypeNumber unchanged.
        /// </summary>
        public int TypeNumber
        {
            get
            {
                if (typeNumber == -1)
                {
                    string numberPart = "";
                    foreach (char c in this.Description)
                    {
                        if (Char.IsDigit(c)) numberPart += c;
                    }
                    int.TryParse(numberPart, out typeNumber);
                }
                return typeNumber;
            }
        }

        #endregion 

        #region GetList

        public static List<TRefrigerentType> GetList()
        {
            return GetList(Sql.Format("select * from {0} ", DatabaseTableName));
        }

        /// <summary>
        /// With showAll the filter is the always-true 1=1, so both forms keep a where clause before
        /// the {!dad} suffix; otherwise only rows with Show set are returned.
        /// </summary>
        public static List<TRefrigerentType> GetListActive(bool showAll=false)
        {
            string sqlText;
            if (showAll)
            {
                sqlText = Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName);
            }
            else
            {
                sqlText = Sql.Format("select * from {0} where show={true} {!dad}", DatabaseTableName);
            }

            return GetList(sqlText);
        }

        /// <summary>
        /// Private, so callers go through GetList or GetListActive. GetListEnd in the finally block
        /// releases the reader, including on the early return when no reader was produced.
        /// </summary>
        private static List<TRefrigerentType> GetList(string sqlText)
        {
            TRefrigerentType _obj = new TRefrigerentType();

            List<TRefrigerentType> _list = new List<TRefrigerentType>();
            TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();
            int maxCount = -1;
            try
            {
                dbc = GetListStart(sqlText);
                if (dbc.dataReader == null)
                {
                    return _list;
                }

                int mainCount = 0;
                while (dbc.dataReader.Read())
                {
                    mainCount++;
                    _obj = new TRefrigerentType();
                    _obj.LoadData(dbc.dataReader);
                    _list.Add(_obj);

                    if (maxCount >= 0 && mainCount >= maxCount)
                    {
                        break;
                    }
                }
                // Sorts ascending by TypeNumber, which relies on LoadData having filled
                // Description. List.Sort is not stable, so types with equal numbers have no fixed
                // order.
                _list.Sort(
                    delegate (TRefrigerentType a, TRefrigerentType b) {
                        return a.TypeNumber.CompareTo(b.TypeNumber);
                    }
                    );

            }
            finally
            {
                GetListEnd(dbc);
            }
            return _list;
        }

        #endregion

        #region DeleteMethod

        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        #endregion

        #region UpdateSpecific

        /// <summary>
        /// Order goes to the ItemOrder column, matching LoadDataSpecific. Nothing is written unless
        /// a property changed or the save is a draft. DoUpdate updates vern by reference and
        /// returns the ID, which a newly added record takes on.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList columns = new ArrayList();

            int vern = VersionNumber;
            
            if (SomethingChanged || isDraft)
            {

                columns.Add(new columnInfo("Description", Description));
                columns.Add(new columnInfo("ItemOrder", Order));
                columns.Add(new columnInfo("Colour", Colour));
                columns.Add(new columnInfo("GWP", GWP));
                columns.Add(new columnInfo("IsSystem", IsSystem));
                columns.Add(new columnInfo("Show", Show));

                ID = DoUpdate(columns,ref vern, isDraft);
                VersionNumber = vern;
            }
        }

        /// <summary>
        /// Adds nothing to the base cancel.
        /// </summary>
        public override void Cancel()
        {
            base.Cancel();
        }

        #endregion

        #region LoadDataSpecific

        /// <summary>
        /// Writes the backing fields directly, so loading skips the setters' change checks. A
        /// column missing from the result raises IndexOutOfRangeException, which is reported
        /// through MissingColumnError.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _Description = AssignValue(_Description, dr["Description"]);
                _Order = AssignValue(_Order, dr["ItemOrder"]);
                _Colour = AssignValue(_Colour, dr["Colour"]);
                _GWP = AssignValue(_GWP, dr["GWP"]);
                _Show = AssignValue(_Show, dr["Show"]);
                _IsSystem = AssignValue(_IsSystem, dr["IsSystem"]);
            }
            catch (IndexOutOfRangeException e)
            {
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }

        #endregion 
		
		/// <summary>
		/// Each setter stores its value only when propertyChangeChecks accepts it, then calls
		/// afterPropertyChanged with the setter's method name.
		/// </summary>
		private bool _IsSystem = false;
        [DataMember]
        public bool IsSystem
        {
            get { return _IsSystem; }
            set { if (propertyChangeChecks(this, _IsSystem, value, "IsSystem")) { _IsSystem = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }
		private bool _Show;
        [DataMember]
        public bool Show
        {
            get { return _Show; }
            set { if (propertyChangeChecks(this, _Show, value, "Show")) { _Show = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }
		private int _Order;
        [DataMember]
        public int Order
        {
            get { return _Order; }
            set { if (propertyChangeChecks(this, _Order, value, "Order")) { _Order = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }
		private int _Colour;
        [DataMember]
        public int Colour
        {
            get { return _Colour; }
            set { if (propertyChangeChecks(this, _Colour, value, "Colour")) { _Colour = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }
		private decimal _GWP;
        [DataMember]
        public decimal GWP
        {
            get { return _GWP; }
            set { if (propertyChangeChecks(this, _GWP, value, "GWP")) { _GWP = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }
		private string _Description;
        [DataMember]
        public string Description
        {
            get { return _Description; }
            set { if (propertyChangeChecks(this, _Description, value, "Description")) { _Description = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }

        #endregion


        #region properties
        /// <summary>
        /// Colour holds a packed ARGB integer, e.g. Color.Red packs to -65536 and unpacks back to
        /// red. The setter goes through Colour, so the change checks still apply.
        /// </summary>
        public System.Drawing.Color DisplayColour
        {
            get
            {
                return System.Drawing.Color.FromArgb(_Colour);
            }
            set
            {
                Colour = value.ToArgb();
            }
        }

        /// <summary>
        /// Records created by InsertDefault have IsSystem set and so report Predefined.
        /// </summary>
        public string Type
        {
            get
            {
                if (IsSystem)
                {
                    return "Predefined";
                }
                else
                {
                    return "User Defined";
                }
            }
        }
        #endregion

        #region Inserts

        /// <summary>
        /// Adds one visible, predefined record per entry. No existing record is looked up, so every
        /// call adds another full set.
        /// </summary>
        public static void InsertDefaults()
        {
            foreach(var refrigerent in new Garrora.FGas.FGasRefrigerent())
            {
                InsertDefault(refrigerent.Description, refrigerent.GWP, true, refrigerent.Colour);
            }
        }

        /// <summary>
        /// Add puts the new record into its adding state before any field is set, and Update then
        /// saves it.
        /// </summary>
        static void InsertDefault(string description, decimal GWP, bool show, System.Drawing.Color c)
        {
            TRefrigerentType refrigerentType = new TRefrigerentType();
            refrigerentType.Add();
            refrigerentType.Description = description;
            refrigerentType.GWP = GWP;
            refrigerentType.Show = show;
            refrigerentType.Colour = c.ToArgb();
            refrigerentType.IsSystem = true;
            refrigerentType.Update();
        }
        #endregion
    }
}
