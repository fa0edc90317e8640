using System;
namespace Garrora.Data
{
	// =================================================================================
	//  Implements
	// =================================================================================
	/// <summary>
	/// Represents a row in the 'PaymentBank' database table.
	/// </summary>
	public class TPaymentBank : TBase
	{
		// =================================================================================
		//  Database related
		// =================================================================================
		/// <summary>The name of the database table (for reference only).</summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TPaymentBank)].DatabaseTable;
		/// <summary>The friendly name of the database table (for reference only).</summary>
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TPaymentBank)].FriendlyName;
		protected override string GetObjectFriendlyName { get { return (FriendlyName); } }
		protected override string GetDatabaseTableName { get { return (DatabaseTableName); } }

		// =================================================================================
		//  Properties
		// =================================================================================
		
		private string _BankName;
		[DatabaseFieldName("BankName")]
		/// <summary>Gets and sets the 'BankName' field.</summary>
		public string BankName
		{
			get { return (_BankName); }
			set { if (propertyChangeChecks(this, _BankName, value, "BankName")) { _BankName = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		private string _AccountNumber;
		[DatabaseFieldName("AccountNumber")]
		/// <summary>Gets and sets the 'AccountNo' field.</summary>
		public string AccountNumber
		{
			get { return (_AccountNumber); }
			set { if (propertyChangeChecks(this, _AccountNumber, value, "AccountNumber")) { _AccountNumber = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		private string _SortCode;
		[DatabaseFieldName("SortCode")]
		/// <summary>Gets and sets the 'SortCode' field.</summary>
		public string SortCode
		{
			get { return (_SortCode); }
			set { if (propertyChangeChecks(this, _SortCode, value, "SortCode")) { _SortCode = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		private string _SageCode;
		[DatabaseFieldName("SageCode")]
		/// <summary>Gets and sets the 'SageCode' field.</summary>
		public string SageCode
		{
			get { return (_SageCode); }
			set { if (propertyChangeChecks(this, _SageCode, value, "SageCode")) { _SageCode = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		private string _AccountName;
		[DatabaseFieldName("AccountName")]
		/// <summary>Gets and sets the 'AccountName' field.</summary>
		public string AccountName
		{
			get { return (_AccountName); }
			set { if (propertyChangeChecks(this, _AccountName, value, "AccountName")) { _AccountName = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		private int _CurrencyID;
		/// <summary>Gets and sets the 'CurrencyID' field.</summary>
		public int CurrencyID
		{
			get { return (_CurrencyID); }
			set { if (propertyChangeChecks(this, _CurrencyID, value, "CurrencyID")) { _CurrencyID = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		private int _AddressGrouping;
		/// <summary>Gets and sets the 'AddressGrouping' field.</summary>
		public int AddressGrouping
		{
			get { return (_AddressGrouping); }
			set { if (propertyChangeChecks(this, _AddressGrouping, value, "AddressGrouping")) { _AddressGrouping = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		private int _ContactID;
		/// <summary>Gets and sets the 'ContactID' field.</summary>
		public int ContactID
		{
			get { return (_ContactID); }
			set { if (propertyChangeChecks(this, _ContactID, value, "ContactID")) { _ContactID = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		// =================================================================================
		//  Constructors
		// =================================================================================
		/// <summary>Creates a new TPaymentBank.</summary>
		public TPaymentBank() : this(-1, eReadOptions.none)
		{
		}

		/// <summary>Creates a new TPaymentBank.</summary>
		/// <param name="ItemID">The ID of the item to load into this zObject, or -1 for a new object.</param>
		/// <param name="opt">Any read options that control how this zObject is populated.</param>
		public TPaymentBank(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
			// History is turned off for this record, so saves do not keep earlier versions of the
			// row.
			_keepHistory = false;
			// Only a positive ID is read from the database; any other value leaves a new, empty
			// object.
			if (ItemID > 0)
				ReadDatabase();
		}

		// =================================================================================
		//  Functions
		// =================================================================================
		/// <summary>
		/// Performs a database lookup and returns a list of TPaymentBank objects.
		/// </summary>
		/// <returns>The search results as a List of TPaymentBank objects.</returns>
		public static System.Collections.Generic.List<TPaymentBank> GetList()
		{
			// The "where 1=1" lets the {!dad} placeholder add conditions that each start with
			// "and"; no further filter is applied here.
			return (GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName)));
		}

		private static System.Collections.Generic.List<TPaymentBank> GetList(string sqlText)
		{
			TPaymentBank tPaymentBank = new TPaymentBank();
			System.Collections.Generic.List<TPaymentBank> resultsList = new System.Collections.Generic.List<TPaymentBank>();
			TSuperBase.DbContainer dbContainer = new TSuperBase.DbContainer();
			// A value of -1 means no row limit; zero or more stops after that many rows.
			int rowLimit = -1;
			try
			{
				dbContainer = TSuperBase.GetListStart(sqlText, null, null, false);
				// A null reader returns an empty list instead of throwing.
				if (dbContainer.dataReader == null)
					return (resultsList);
				int recordCount = 0;
				while (dbContainer.dataReader.Read())
				{
					recordCount++;
					tPaymentBank = new TPaymentBank();
					// A new object is made for each row so list entries do not share state.
					tPaymentBank.LoadData(dbContainer.dataReader, false);
					resultsList.Add(tPaymentBank);
					if ((rowLimit >= 0) && (recordCount >= rowLimit)) break;
				}
			}
			finally
			{
				// The reader is always released, including on the early return and on a load
				// failure.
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
			// Deleting a bank record archives the row.
			return (eDeleteMethod.Archive); // Use Archive method
		}

		/// <summary>Performs specific saving to the database</summary>
		/// <param name="isDraft">Whether or not to save as a draft</param>
		/// <param name="previousID">The ID of the record that existed before the update</param>
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			System.Collections.ArrayList columnList = new System.Collections.ArrayList();
			int outVersion = VersionNumber;
			// An unchanged, non-draft record is not written and keeps its ID and version.
			if (SomethingChanged || isDraft)
			{
				columnList.Add(new columnInfo("BankName", BankName));
				// The AccountNumber property is stored in the "AccountNo" column; the same name is
				// read back in LoadDataSpecific, and both must change together.
				columnList.Add(new columnInfo("AccountNo", AccountNumber));
				columnList.Add(new columnInfo("SortCode", SortCode));
				columnList.Add(new columnInfo("SageCode", SageCode));
				columnList.Add(new columnInfo("AccountName", AccountName));
				columnList.Add(new columnInfo("CurrencyID", CurrencyID));
				columnList.Add(new columnInfo("AddressGrouping", AddressGrouping));
				columnList.Add(new columnInfo("ContactID", ContactID));

				
				// The ID returned by DoUpdate replaces the current one, since saving may produce a
				// new row ID.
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
				_BankName = AssignValue(_BankName, dr["BankName"]);
				// This reads "AccountNo", not "AccountNumber", to match the column written in
				// UpdateSpecific.
				_AccountNumber = AssignValue(_AccountNumber, dr["AccountNo"]);
				_SortCode = AssignValue(_SortCode, dr["SortCode"]);
				_SageCode = AssignValue(_SageCode, dr["SageCode"]);
				_AccountName = AssignValue(_AccountName, dr["AccountName"]);
				_CurrencyID = AssignValue(_CurrencyID, dr["CurrencyID"]);
				_AddressGrouping = AssignValue(_AddressGrouping, dr["AddressGrouping"]);
				_ContactID = AssignValue(_ContactID, dr["ContactID"]);
			}
			catch (IndexOutOfRangeException e)
			{
				// A missing column is reported by table name rather than thrown; fields read
				// before it stay loaded.
				MissingColumnError(DatabaseTableName, e.Message);
			}
		}
	} // class
} // namespace
