/*
 * Maps one financial-limit row to an object holding a decimal amount, a title, a warning message
 * and a period type of Total, Daily, Weekly or Monthly. Objects are filled either by the ID
 * constructor, which reads one row, or by the static GetList overloads, which build a query and
 * load each reader row into a new instance. Property setters store a new value only when
 * propertyChangeChecks allows it. UpdateSpecific writes the four columns back only when something
 * changed or a draft is being saved. Deletion is by archiving, and Root is looked up with TJob as
 * the type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
namespace Garrora.Data
{
	public class TFinancialLimit : TBase
	{
        #region Enums
        /// <summary>
        /// Stored by member name, not by number, so renaming a member changes what UpdateSpecific
        /// writes, and stored rows holding the old name load back as Total.
        /// </summary>
        public enum eLimitType { Total, Daily, Weekly, Monthly };
        #endregion
		#region Statics ---------------------------------------------------------------
		/// <summary>
		/// Looked up once from TConst.ObjectMetadata when the type is first used, and shared by
		/// every query built in this class.
		/// </summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TFinancialLimit)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TFinancialLimit)].FriendlyName;		
		#endregion
		#region Overrides -------------------------------------------------------------
		protected override string GetObjectFriendlyName
		{
			get { return FriendlyName; }
		}
		protected override string GetDatabaseTableName
		{
			get { return DatabaseTableName; }
		}
		#endregion
		#region Properties ------------------------------------------------------------
		private Decimal _Limit;
		public Decimal Limit
        {
			get { return _Limit; }
			set
            {
				// The field and afterPropertyChanged are touched only when propertyChangeChecks
				// returns true for the old and new value.
				if (propertyChangeChecks(this, _Limit, value, "Limit"))
				{
					_Limit = value;
					// GetCurrentMethod runs inside the setter, so the name passed here is the
					// accessor name set_Limit rather than Limit.
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		private string _LimitTitle;
		public string LimitTitle
		{
			get { return _LimitTitle; }
			set
			{
				if (propertyChangeChecks(this, _LimitTitle, value, "LimitTitle"))
				{
					_LimitTitle = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        
		private string _LimitWarningMessage;
		public string LimitWarningMessage
		{
			get { return _LimitWarningMessage; }
			set
			{
				if (propertyChangeChecks(this, _LimitWarningMessage, value, "LimitWarningMessage"))
				{
					_LimitWarningMessage = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

        private eLimitType _LimitType;
        public eLimitType  LimitType
		{
			get { return _LimitType; }
			set
			{
				if (propertyChangeChecks(this, _LimitType, value, "LimitType"))
				{
					_LimitType = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region Constructors ---------------------------------------------------------
		/// <summary>
		/// Passing -1 skips the database read, which gives GetList blank instances to load rows
		/// into.
		/// </summary>
		public TFinancialLimit() : this(-1, eReadOptions.none) { }
        
		public TFinancialLimit(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
			this._keepHistory = false;

			// Only a positive ID loads a row; zero and negative IDs leave the object at its
			// defaults.
			if (ItemID > 0)
				this.ReadDatabase();
		}
        #endregion
        #region Relationships
        public override TBase Root
        {
            get
            {
                return FindRoot(typeof(TJob));
            }
        }
        #endregion
        #region Methods ---------------------------------------------------------------

        public static List<TFinancialLimit> GetList()
        {
            // The 1=1 gives a WHERE clause with no filter, so this query has the same shape as the
            // FGasID overload.
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        public static List<TFinancialLimit> GetList(int fgasID)
        {
            return GetList(Sql.Format("select * from {0} where FGasID = {1} {!dad}", DatabaseTableName, fgasID));
        }

		/// <summary>
		/// Runs the query, builds one new TFinancialLimit per reader row and returns them in reader
		/// order; an empty list comes back when GetListStart gives no reader.
		/// </summary>
		private static List<TFinancialLimit> GetList(string sqlText)
        {
            TFinancialLimit dbo = new TFinancialLimit();
            List<TFinancialLimit> returnObject = new List<TFinancialLimit>();
            TSuperBase.DbContainer rc = new TSuperBase.DbContainer();
            // A negative limit means no cap, so with -1 the loop stops only when the reader runs
            // out of rows.
            int limit = -1;

            try
            {
                rc = GetListStart(sqlText, null, null, false);
                // Returning here still runs the finally block, so GetListEnd is called on rc
                // either way.
                if (rc.dataReader == null) return returnObject;

                int count = 0;
                while (rc.dataReader.Read())
                {
                	count++;
                	
                	// A fresh instance is made for each row; reusing dbo would make every list
                	// entry the same object.
                	dbo = new TFinancialLimit();
                    dbo.LoadData(rc.dataReader, false);

                    returnObject.Add(dbo);

					if (limit >= 0 && count >= limit)
						break;
                }
            }
            finally
            {
                GetListEnd(rc, null);
            }

            return returnObject;
        }
  
        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList colList = new ArrayList();

			int verNo = this.VersionNumber;      

			// Unchanged, non-draft objects skip the write entirely and keep their ID and version.
			if (this.SomethingChanged || isDraft)
            {
				colList.Add(new columnInfo("Limit", this.Limit));
				colList.Add(new columnInfo("LimitTitle", this.LimitTitle));
                colList.Add(new columnInfo("LimitWarningMessage", this.LimitWarningMessage));
                // Stored as the member name, e.g. Weekly, which LoadDataSpecific parses back.
                colList.Add(new columnInfo("LimitType", this.LimitType.ToString()));

                // DoUpdate returns the row ID and passes the version back through verNo, which is
                // then copied to VersionNumber.
                this.ID = DoUpdate(colList, ref verNo, isDraft);
				this.VersionNumber = verNo;
            }
        }
        
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            // A column missing from the reader makes its indexer throw IndexOutOfRangeException,
            // which is reported through MissingColumnError with the table name.
            try
            {    
				this.Limit = AssignValue(this.Limit, dr["Limit"]);
				this.LimitTitle = AssignValue(this.LimitTitle, dr["LimitTitle"]);
                this.LimitWarningMessage = AssignValue(this.LimitWarningMessage, dr["LimitWarningMessage"]);                
                // LimitType is set on the field directly, unlike the three values above, which go
                // through the setters; Total stays if parsing fails.
                _LimitType = eLimitType.Total;
                string sLimitType = "";
                sLimitType = AssignValue(sLimitType, dr["LimitType"]);
                // Parsing ignores case, so monthly gives Monthly, and a numeric string such as 2
                // gives Weekly; an empty or unknown name throws ArgumentException and Total is
                // kept.
                try { _LimitType = (eLimitType)Enum.Parse(typeof(eLimitType), sLimitType, true); }
                catch (System.ArgumentException) { }
            }
            catch (IndexOutOfRangeException ex) { MissingColumnError(DatabaseTableName, ex.Message); }
        }
        #endregion
	}
}
