using System;
namespace Garrora.Data
{
	// =================================================================================
	//  Implements
	// =================================================================================
	/// <summary>
	/// Represents a row in the 'PaySchedule' database table.
	/// </summary>
	public class TPaymentType : TBase
	{
		// =================================================================================
		//  Database related
		// =================================================================================
		/// <summary>The name of the database table (for reference only).</summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TPaymentType)].DatabaseTable;
		/// <summary>The friendly name of the database table (for reference only).</summary>
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TPaymentType)].FriendlyName;
		protected override string GetObjectFriendlyName { get { return (FriendlyName); } }
		protected override string GetDatabaseTableName { get { return (DatabaseTableName); } }

		// =================================================================================
		//  Properties
		// =================================================================================
		
		private string _Description;
		[DatabaseFieldName("Description")]
		/// <summary>Gets and sets the 'Description' field.</summary>
		public string Description
		{
			get { return (_Description); }
			set { if (propertyChangeChecks(this, _Description, value, "Description")) { _Description = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		private bool _PaidInAdvance;
		/// <summary>Gets and sets the 'PaidInAdvance' field.</summary>
		public bool PaidInAdvance
		{
			get { return (_PaidInAdvance); }
			set { if (propertyChangeChecks(this, _PaidInAdvance, value, "PaidInAdvance")) { _PaidInAdvance = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		private string _NominalCode;
		/// <summary>
		/// The NominalCode property maps to the "NominalCode2" column, and that same name is used
		/// when saving and loading below.
		/// </summary>
		[DatabaseFieldName("NominalCode2")]
		/// <summary>Gets and sets the 'NominalCode2' field.</summary>
		public string NominalCode
		{
			get { return (_NominalCode); }
			set { if (propertyChangeChecks(this, _NominalCode, value, "NominalCode")) { _NominalCode = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		// =================================================================================
		//  Constructors
		// =================================================================================
		/// <summary>Creates a new TPaymentType.</summary>
		public TPaymentType() : this(-1, eReadOptions.none)
		{
		}

		/// <summary>Creates a new TPaymentType.</summary>
		/// <param name="ItemID">The ID of the item to load into this zObject, or -1 for a new object.</param>
		/// <param name="opt">Any read options that control how this zObject is populated.</param>
		public TPaymentType(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
			// History is turned off for payment types.
			_keepHistory = false;
			// Only a positive ID is loaded; other values give a new, empty type.
			if (ItemID > 0)
				ReadDatabase();
		}

		// =================================================================================
		//  Functions
		// =================================================================================
		/// <summary>
		/// Performs a database lookup and returns a list of TPaymentType objects.
		/// </summary>
		/// <returns>The search results as a List of TPaymentType objects.</returns>
		public static System.Collections.Generic.List<TPaymentType> GetList()
		{
			// The "where 1=1" lets {!dad} append "and" conditions; no other filter is applied.
			return (GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName)));
		}

		private static System.Collections.Generic.List<TPaymentType> GetList(string sqlText)
		{
			TPaymentType tPaySchedule = new TPaymentType();
			System.Collections.Generic.List<TPaymentType> resultsList = new System.Collections.Generic.List<TPaymentType>();
			TSuperBase.DbContainer dbContainer = new TSuperBase.DbContainer();
			// A value of -1 means all rows are read.
			int rowLimit = -1;
			try
			{
				dbContainer = TSuperBase.GetListStart(sqlText, null, null, false);
				// A null reader returns an empty list.
				if (dbContainer.dataReader == null)
					return (resultsList);
				int recordCount = 0;
				while (dbContainer.dataReader.Read())
				{
					recordCount++;
					tPaySchedule = new TPaymentType();
					tPaySchedule.LoadData(dbContainer.dataReader, false);
					resultsList.Add(tPaySchedule);
					if ((rowLimit >= 0) && (recordCount >= rowLimit)) break;
				}
			}
			finally
			{
				// The reader is released in every case, including early return and exceptions.
				TSuperBase.GetListEnd(dbContainer, null);
			}
			return (resultsList);
		}

		// =================================================================================
		//  Inherited operations
		// =================================================================================
		/// <summary>
		/// Returns the method by which deletions are made. When overloaded in a derived class,
		/// this can make deletions use 'Archive', or 'UpdateRecordStatus' (default).
		/// </summary>
		/// <returns>The method by which deletions must be made.</returns>
		protected override eDeleteMethod DeleteMethod()
		{
			// Deleting a payment type archives the row.
			return (eDeleteMethod.Archive); // Use Archive method
		}

		/// <summary>Performs specific saving to the database</summary>
		/// <param name="isDraft">Whether or not to save as a draft</param>
		/// <param name="previousID">The ID of the record that existed before the update</param>
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			System.Collections.ArrayList columnList = new System.Collections.ArrayList();
			int outVersion = VersionNumber;
			// Unchanged, non-draft records are skipped and keep their ID and version.
			if (SomethingChanged || isDraft)
			{
				columnList.Add(new columnInfo("Description", Description));
				columnList.Add(new columnInfo("PaidInAdvance", PaidInAdvance));
				// This is written to "NominalCode2", the same column LoadDataSpecific reads.
				columnList.Add(new columnInfo("NominalCode2", NominalCode));

				
				// The ID returned by DoUpdate replaces the old one.
				ID = DoUpdate(columnList, ref outVersion, isDraft);
				VersionNumber = outVersion;
			}
		}
		
		/// <summary>Loads data 'specific' to this class, from the given dataReader</summary>
		/// <param name="dr">The dataReader, already seek'd to the row that is to be loaded</param>
		protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
		{
			try
			{
				_Description = AssignValue(_Description, dr["Description"]);
				_PaidInAdvance = AssignValue(_PaidInAdvance, dr["PaidInAdvance"]);
				// This reads "NominalCode2", matching the column used in the save.
				_NominalCode = AssignValue(_NominalCode, dr["NominalCode2"]);
			}
			catch (IndexOutOfRangeException e)
			{
				// A missing column is reported rather than thrown; earlier fields keep their
				// values.
				MissingColumnError(DatabaseTableName, e.Message);
			}
		}
	} // class
} // namespace
