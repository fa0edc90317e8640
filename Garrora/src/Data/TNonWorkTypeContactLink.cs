//Description: Object of a non working type and contact link.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;

using Core;
using System.Windows.Forms;

namespace Garrora.Data
{
	/// <summary>
	/// Links a contact to a non-working type, with a Paid flag for that contact.
	/// </summary>
	public class TNonWorkTypeContactLink : TBase
    {
        private int _NonWorkTypeID = default(int);
		
        private int _ContactID = default(int);
		
        private bool _Paid = default(bool);
		
        /// <summary>
        /// Holds the type resolved from _NonWorkTypeID. It is meaningful only while
        /// NonWorkType_CACHED is true.
        /// </summary>
        private TNonWorkType _NonWorkType = default(TNonWorkType);
		
		/// <summary>
		/// Public flag marked with the cache attribute, paired with _NonWorkType. While false, the
		/// next read of NonWorkType performs the lookup again; once true, the stored object
		/// (possibly null) is returned as is.
		/// </summary>
		[Garrora.GarroraCacheFlag()]
		public bool NonWorkType_CACHED = false;
		

        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TNonWorkTypeContactLink)].DatabaseTable;

        public static string FriendlyName=TConst.ObjectMetadata[typeof(TNonWorkTypeContactLink)].FriendlyName;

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
        public int NonWorkTypeID
        {
            get
            {
                return _NonWorkTypeID;
            }
            set
            {
                if (propertyChangeChecks(this, _NonWorkTypeID, value, "NonWorkTypeID"))
                {
                    _NonWorkTypeID = value;
					// Changing the type ID drops the cached type, so the next read of NonWorkType
					// reloads it.
					_NonWorkType = null;
NonWorkType_CACHED=false;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public int ContactID
        {
            get
            {
                return _ContactID;
            }
            set
            {
                // Unlike NonWorkTypeID, a ContactID change leaves the cached NonWorkType in place,
                // because the type does not depend on the contact.
                if (propertyChangeChecks(this, _ContactID, value, "ContactID"))
                {

                    _ContactID = value;
					afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public bool Paid
        {
            get
            {
                return _Paid;
            }
            set
            {
                if (propertyChangeChecks(this,_Paid, value, "Paid"))
                {

                    _Paid = value;
					afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
            	/// <summary>
		/// Properties in the world that cannot be sent back to database
        /// </summary>
        public string NonWorkTypeString
        {
            get
            {
                // Returns an empty string whenever the type cannot be resolved, so display code
                // never has to handle null. For example, NonWorkTypeID 0 or an ID whose row is
                // missing both give "".
                if ((NonWorkType == null))
                    return "";
                else
                    return NonWorkType.Description;
            }
        }
        public TNonWorkType NonWorkType
        {
            get
            {
				// The lookup runs once and its result is cached, even when the result is null. A
				// missing record or an ID of 0 or less yields null until NonWorkTypeID changes.
				if (!NonWorkType_CACHED)
				{
					// Cleared before the lookup so a failed or skipped lookup leaves null rather
					// than the object for an earlier ID.
					_NonWorkType = null;

					try
					{
						if (NonWorkTypeID > 0)
						{
							// The Archived read option is used so that a link can still resolve
							// its type.
							_NonWorkType = new TNonWorkType(NonWorkTypeID, eReadOptions.Archived);
						}
					}
					catch (Core.Exceptions.RecordNotFoundException)
					{
					}
					// This is reached after a successful lookup, when the ID is 0 or less, or
					// after the swallowed RecordNotFoundException, so a missing type is cached as
					// null. Any other exception escapes before this line, which leaves the flag
					// false so the next read tries again.
					NonWorkType_CACHED = true;
				}
				return _NonWorkType;
            }
        }

		#region New
        public TNonWorkTypeContactLink() 
			: this(-1, eReadOptions.none)
        {
		}

		/// <summary>
		/// Only an ItemID above 0 is read from the database. The parameterless constructor passes
		/// -1, which gives a blank, unsaved link that history keeping skips.
		/// </summary>
		public TNonWorkTypeContactLink(int ItemID, eReadOptions opt)
			: base(ItemID, opt)
		{
			this._keepHistory = false;
			if (ItemID > 0)
				ReadDatabase();
		}
		#endregion
		#region Root
		public override TBase Root
		{
		    get
		    {
		        // Links belong under a contact record.
		        return FindRoot(typeof(TContact));
		    }
		}
		#endregion
		#region GetList

		public static List<TNonWorkTypeContactLink> GetList()
        {
            return GetList(Sql.Format("select * from {0} WHERE 1=1 {!dad}", DatabaseTableName));
        }

        public static List<TNonWorkTypeContactLink> GetList(int contactID)
        {
            return GetList(Sql.Format("select * from {0} WHERE [ContactID]={1} {!dad}", DatabaseTableName, contactID));
        }
		
        /// <summary>
        /// Reads every returned row in database order with no sorting and no parent object.
        /// GetListEnd in the finally block runs on the early return and on exceptions as well.
        /// </summary>
        private static List<TNonWorkTypeContactLink> GetList(string sqlText)
		{
			List<TNonWorkTypeContactLink> result = new List<TNonWorkTypeContactLink>();
			TNonWorkTypeContactLink o = new TNonWorkTypeContactLink();
			DbContainer dbContainer = new DbContainer();
			int MaxRows = -1;

			try
			{
				dbContainer = TBase.GetListStart(sqlText, null, null, false);
				// A null reader gives an empty list rather than an error.
				if (dbContainer.dataReader == null) 
					return result;

				int rows = 0;
				while (dbContainer.dataReader.Read())
				{
					rows += 1;
					o = new TNonWorkTypeContactLink();
					o.LoadData(dbContainer.dataReader, false);
					result.Add(o);
					if ((MaxRows >= 0))
						if (rows >= MaxRows)
							break; 
				}
			}
			finally
			{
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
           // When nothing changed and this is not a draft, no columns are written and ID and
           // VersionNumber stay as they are.
           if((this.SomethingChanged|isDraft))
            {
				columnsInfo.Add(new columnInfo("NonWorkTypeID", NonWorkTypeID));
				columnsInfo.Add(new columnInfo("ContactID", ContactID));
				columnsInfo.Add(new columnInfo("Paid", Paid));
				// DoUpdate returns the row's ID and updates the version through the ref argument,
				// and both are stored back on the object.
				ID = DoUpdate(columnsInfo, ref DraftAndVersionToUse, isDraft);
                VersionNumber = DraftAndVersionToUse;
            }
		}

		/// <summary>
		/// The fields are written directly, bypassing the setters, so loading neither raises change
		/// notifications nor clears the NonWorkType cache. If a column is missing, the reader
		/// throws and MissingColumnError reports it, while fields assigned before that column keep
		/// their loaded values.
		/// </summary>
		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
				_NonWorkTypeID = AssignValue(_NonWorkTypeID, dr["NonWorkTypeID"]);
				_ContactID = AssignValue(_ContactID, dr["ContactID"]);
				_Paid = AssignValue(_Paid, dr["Paid"]);
			}
			catch (IndexOutOfRangeException ex)
			{
				MissingColumnError(DatabaseTableName, ex.Message);
			}
		
		}
	}
}
