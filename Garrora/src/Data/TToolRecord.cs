/*
 * Stores one record for a tool: the tool it belongs to, an action-type classification ID, a record
 * date and an action date. Tool first uses a parent object that is a TTool, then loads by ToolID.
 * ActionTypeClassification is loaded once and cached. ActionType loads the classification again on
 * every read. Lists can cover all records or one tool's records. Saving writes the four stored
 * columns, and deletes archive the record.
 */
using System;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using Core.Exceptions;

namespace Garrora.Data
{
	/// <summary>
	/// Summary for TToolRecord
    /// This class represents the table called [ToolRecord] in the database.
    /// </summary>
	public class TToolRecord : TBase, IHasNotes
	{
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TToolRecord)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TToolRecord)].FriendlyName;

		// *** FIELD DECLARATIONS ***
		
		private int				_ToolID;
		private int				_ActionTypeClassificationID;
		private DateTime				_RecordDate;
		private DateTime				_ActionDate;
		private TTool			_Tool;
		[GarroraCacheFlag]
		public bool				Tool_CACHED;
		private TClassification			_ActionTypeClassification;
		[GarroraCacheFlag]
		public bool				ActionTypeClassification_CACHED;
		
		// *** BASE OVERRIDES ***
		
		protected override string GetObjectFriendlyName  { get { return FriendlyName; } }
		protected override string GetDatabaseTableName  { get { return DatabaseTableName; } }
		
		// *** EXTERNAL FIELDS ***		
		public int ToolID
		{
			get { return _ToolID; }
			set { if(propertyChangeChecks(this, _ToolID, value, "ToolID"))	{ _ToolID = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
		}
		
		public int ActionTypeClassificationID
		{
			get { return _ActionTypeClassificationID; }
			set { if(propertyChangeChecks(this, _ActionTypeClassificationID, value, "ActionTypeClassificationID"))	{ _ActionTypeClassificationID = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
		}

		public DateTime RecordDate
		{
			get { return _RecordDate; }
			set { if(propertyChangeChecks(this, _RecordDate, value, "RecordDate"))	{ _RecordDate = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
		}
		
		public DateTime ActionDate
		{
			get { return _ActionDate; }
			set { if(propertyChangeChecks(this, _ActionDate, value, "ActionDate"))	{ _ActionDate = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
		}

		/// <summary>
		/// Builds a new TClassification on every call, with no caching. It returns null when the ID
		/// is 0 or less, or when the record is not found.
		/// </summary>
		public string ActionType
		{
			get
			{
				string retval = null;
				if (_ActionTypeClassificationID > 0)
				{
					try
					{
						if (_ActionTypeClassificationID > 0)
						{
							TClassification classifications = new TClassification(_ActionTypeClassificationID, eReadOptions.Archived);
							if (classifications != null) retval = classifications.Description;
						}
					}
					catch (RecordNotFoundException)
					{
					}
				}
				return retval;
			}
		}
		
		public TTool Tool
		{
			get 
			{ 
				// A parent TTool takes precedence over ToolID and over any cached _Tool.
				if(ParentObject != null && ParentObject is TTool)
					return (TTool)ParentObject;
				if(!Tool_CACHED)
				{
					// ToolID is not checked and no exception is caught here, unlike the
					// classification lookups in this class. The read uses eReadOptions.Active, not
					// Archived.
					_Tool = new TTool(ToolID, eReadOptions.Active);
					Tool_CACHED = true;
				}
				return _Tool;
			}
			set
			{
				_Tool = value;
				Tool_CACHED = true;
			}
		}
		
		[GarroraReportOptions(true, false, "ActionType")]
		public TClassification ActionTypeClassification
		{ 
			get 
			{ 
				// The first read loads the classification, or null when the ID is 0 or less or the
				// record is missing. Later reads reuse it until the flag is cleared.
				if(!ActionTypeClassification_CACHED)
				{
					_ActionTypeClassification = null;
					try 
					{ 
						if(_ActionTypeClassificationID > 0)
						{
							_ActionTypeClassification = new TClassification(_ActionTypeClassificationID, eReadOptions.Archived);
						}
					}       
					catch(RecordNotFoundException) {}
					ActionTypeClassification_CACHED = true;
				}
				return _ActionTypeClassification; 
			}
			set 
			{ 
				// Setting this does not change ActionTypeClassificationID, which is what gets
				// saved.
				_ActionTypeClassification = value;
				ActionTypeClassification_CACHED = true;
			}
		}
		
		// *** CONSTRUCTORS ****
		
		/// <summary>
		/// Base constructor
		/// </summary>
		public TToolRecord() : this(-1, eReadOptions.none) {}

		/// <summary>
		/// An ID of 0 or less, such as the -1 from the default constructor, creates an unsaved
		/// record. History is off for this type.
		/// </summary>
		public TToolRecord(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
			_keepHistory = false;
			if(ItemID > 0)
				ReadDatabase();
		}
		
		public TToolRecord CloneShallow()
		{
			// MemberwiseClone copies the fields one for one, so the clone shares the cached _Tool
			// and classification objects and their flags.
			return (TToolRecord)this.MemberwiseClone();
		} 
		
		public override bool SomethingChangedDeep
		{
			get
			{
				// Only this record's own changes count, because it holds no child objects to
				// check.
				bool retval = false;
				if(SomethingChanged)
				{
					retval = true;
				}
				return retval;
			}
		}

		public override TBase Root
		{
			// Looks for the TTool above this record through FindRoot.
			get { return FindRoot(typeof(TTool)); }
		}
		
		// *** GENERIC LIST SELECTOR ***

        public static List<TToolRecord> GetList()
        {
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", new object[] { DatabaseTableName }));
        }

        public static List<TToolRecord> GetList(int ToolID)
        {
            // ToolID is passed to Sql.Format as a parameter object, not joined into the string.
            return GetList(Sql.Format(
                "select * " +
                "from {0} " +
                "where [ToolID] = {1} {!dad}",
                new object[] { DatabaseTableName, ToolID }));
        }

        private static List<TToolRecord> GetList(string sqlText)
		{
			TToolRecord workObject = new TToolRecord();
			List<TToolRecord> itemsList = new List<TToolRecord>();
			DbContainer db = new DbContainer();
			// -1 means no row limit, so every row is read.
			int iMaxObjectsToRead = -1;
			try
			{
				db = GetListStart(sqlText);
				if(db.dataReader == null)
				return itemsList;
				int recordsAffected = 0;
				while(db.dataReader.Read())
				{
					recordsAffected++;
					workObject = new TToolRecord();
					workObject.LoadData(db.dataReader);
					itemsList.Add(workObject);
					if(iMaxObjectsToRead >= 0 && recordsAffected >= iMaxObjectsToRead)
					break;
				}
			}
			finally
			{
				GetListEnd(db);
			}
			return itemsList;
		}
		
		// *** DELETE ***
		
		protected override eDeleteMethod DeleteMethod()
		{
			return eDeleteMethod.Archive;		
		}
		
		// *** UPDATE ***
		
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{		
			ArrayList cols = new ArrayList();
			int versionNumberHolder = VersionNumber;

			// Nothing is written unless a property changed or the save is a draft. DoUpdate
			// returns the ID and passes the new version number back through the ref argument.
			if((SomethingChanged) || 
			   (isDraft))
			{
				cols.Add(new columnInfo("ToolID", ToolID));
				cols.Add(new columnInfo("ActionTypeClassificationID", ActionTypeClassificationID));
                cols.Add(new columnInfo("RecordDate", RecordDate));
                cols.Add(new columnInfo("ActionDate", ActionDate));
                ID = DoUpdate(cols, ref versionNumberHolder, isDraft);
				VersionNumber = versionNumberHolder;
			}
		}

		// *** LOAD ***
		
		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
				// Fields are set directly, so loading raises no change notifications and leaves
				// the Tool and classification caches as they are.
				_ToolID = AssignValue(_ToolID, dr["ToolID"]);
				_ActionTypeClassificationID = AssignValue(_ActionTypeClassificationID, dr["ActionTypeClassificationID"]);
				_RecordDate = AssignValue(_RecordDate, dr["RecordDate"]);
				_ActionDate = AssignValue(_ActionDate, dr["ActionDate"]);
			}
			catch(IndexOutOfRangeException exc)
			{
				// A missing column is reported through MissingColumnError.
				MissingColumnError(DatabaseTableName, exc.Message);
			}	
		}
	}
}
