using System;
namespace Garrora.Data
{
	// =================================================================================
	//  Implements
	// =================================================================================
	/// <summary>
	/// Represents a row in the 'Payment' database table.
	/// </summary>
	public class TPayment : TBase
	{
		// =================================================================================
		//  Database related
		// =================================================================================
		/// <summary>The name of the database table (for reference only).</summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TPayment)].DatabaseTable;
		/// <summary>The friendly name of the database table (for reference only).</summary>
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TPayment)].FriendlyName;
		protected override string GetObjectFriendlyName { get { return (FriendlyName); } }
		protected override string GetDatabaseTableName { get { return (DatabaseTableName); } }

		// =================================================================================
		//  Properties
		// =================================================================================
		
		private DateTime _PaymentDate;
		/// <summary>Gets and sets the 'PaymentDate' field.</summary>
		public DateTime PaymentDate
		{
			get { return (_PaymentDate); }
			set { if (propertyChangeChecks(this, _PaymentDate, value, "PaymentDate")) { _PaymentDate = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		private DateTime _ProcessDate;
		/// <summary>Gets and sets the 'ProcessDate' field.</summary>
		public DateTime ProcessDate
		{
			get { return (_ProcessDate); }
			set { if (propertyChangeChecks(this, _ProcessDate, value, "ProcessDate")) { _ProcessDate = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		private string _PaymentType;
		[DatabaseFieldName("PaymentType")]
		/// <summary>Gets and sets the 'PaymentType' field.</summary>
		public string PaymentType
		{
			get { return (_PaymentType); }
			set { if (propertyChangeChecks(this, _PaymentType, value, "PaymentType")) { _PaymentType = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		private decimal _Amount;
		/// <summary>Gets and sets the 'Amount' field.</summary>
		public decimal Amount
		{
			get { return (_Amount); }
			set { if (propertyChangeChecks(this, _Amount, value, "Amount")) { _Amount = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		private string _Reference;
		[DatabaseFieldName("Reference")]
		/// <summary>Gets and sets the 'Reference' field.</summary>
		public string Reference
		{
			get { return (_Reference); }
			set { if (propertyChangeChecks(this, _Reference, value, "Reference")) { _Reference = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		private int _BankID;
		/// <summary>Gets and sets the 'BankID' field.</summary>
		public int BankID
		{
			get { return (_BankID); }
			set { if (propertyChangeChecks(this, _BankID, value, "BankID")) { _BankID = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		private bool _PaymentCancelled;
		/// <summary>Gets and sets the 'PaymentCancelled' field.</summary>
		public bool PaymentCancelled
		{
			get { return (_PaymentCancelled); }
			set { if (propertyChangeChecks(this, _PaymentCancelled, value, "PaymentCancelled")) { _PaymentCancelled = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		private DateTime _PaymentCencelledDate;
		/// <summary>Gets and sets the 'PaymentCancelledDate' field.</summary>
		public DateTime PaymentCancelledDate
		{
			get { return (_PaymentCencelledDate); }
			set { if (propertyChangeChecks(this, _PaymentCencelledDate, value, "PaymentCancelledDate")) { _PaymentCencelledDate = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		// =================================================================================
		//  Constructors
		// =================================================================================
		/// <summary>Creates a new TPayment.</summary>
		public TPayment() : this(-1, eReadOptions.none)
		{
		}

		/// <summary>Creates a new TPayment.</summary>
		/// <param name="ItemID">The ID of the item to load into this zObject, or -1 for a new object.</param>
		/// <param name="opt">Any read options that control how this zObject is populated.</param>
		public TPayment(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
			// History is turned off for this record, so saves do not keep earlier versions of the
			// row.
			_keepHistory = false;
			// Only a positive ID is read from the database; -1, zero or any negative ID leaves a
			// new, empty object with default field values.
			if (ItemID > 0)
				ReadDatabase();
		}

		// =================================================================================
		//  Functions
		// =================================================================================
		/// <summary>
		/// Performs a database lookup and returns a list of TPayment objects.
		/// </summary>
		/// <returns>The search results as a List of TPayment objects.</returns>
		public static System.Collections.Generic.List<TPayment> GetList()
		{
			// The "where 1=1" lets the {!dad} placeholder expand to extra conditions that each
			// start with "and"; this overload passes no other filter, so every matching row is
			// returned.
			return (GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName)));
		}

		private static System.Collections.Generic.List<TPayment> GetList(string sqlText)
		{
			TPayment tPayment = new TPayment();
			System.Collections.Generic.List<TPayment> resultsList = new System.Collections.Generic.List<TPayment>();
			TSuperBase.DbContainer dbContainer = new TSuperBase.DbContainer();
			// A value of -1 means no row limit, so the loop below reads until the reader is
			// exhausted; any value of zero or more stops after that many rows.
			int rowLimit = -1;
			try
			{
				dbContainer = TSuperBase.GetListStart(sqlText, null, null, false);
				// A null reader yields an empty list rather than an exception, so callers cannot
				// tell "no rows" apart from "no reader".
				if (dbContainer.dataReader == null)
					return (resultsList);
				int recordCount = 0;
				while (dbContainer.dataReader.Read())
				{
					recordCount++;
					tPayment = new TPayment();
					// Each row gets its own new object; reusing one instance would make every list
					// entry point at the last row.
					tPayment.LoadData(dbContainer.dataReader, false);
					resultsList.Add(tPayment);
					if ((rowLimit >= 0) && (recordCount >= rowLimit)) break;
				}
			}
			finally
			{
				// The finally block always releases the reader and connection, including on the
				// early return above and when loading a row throws.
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
			// Deleting a payment archives the row instead of using the default record status
			// update.
			return (eDeleteMethod.Archive); // Use Archive method
		}

		/// <summary>Performs specific saving to the database</summary>
		/// <param name="isDraft">Whether or not to save as a draft</param>
		/// <param name="previousID">The ID of the record that existed before the update</param>
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			System.Collections.ArrayList columnList = new System.Collections.ArrayList();
			int outVersion = VersionNumber;
			// Nothing is written unless a property changed or the save is a draft, so saving an
			// unchanged record keeps its ID and version number.
			if (SomethingChanged || isDraft)
			{
				columnList.Add(new columnInfo("PaymentDate", PaymentDate));
				columnList.Add(new columnInfo("ProcessDate", ProcessDate));
				columnList.Add(new columnInfo("PaymentType", PaymentType));
				columnList.Add(new columnInfo("Amount", Amount));
				columnList.Add(new columnInfo("Reference", Reference));
				columnList.Add(new columnInfo("BankID", BankID));
				columnList.Add(new columnInfo("PaymentCancelled", PaymentCancelled));
				// The column names given here must match those read in LoadDataSpecific, or a
				// saved value will not come back on reload.
				columnList.Add(new columnInfo("PaymentCancelledDate", PaymentCancelledDate));

				
				// DoUpdate may return a different ID than before, so ID is reassigned from its
				// result rather than kept.
				ID = DoUpdate(columnList, ref outVersion, isDraft);
				// The version number is only updated after DoUpdate succeeds; if it throws, the
				// object keeps its old version.
				VersionNumber = outVersion;
			}
		}
		
		/// <summary>Loads data 'specific' to this class, from the given dataReader</summary>
		/// <param name="dr">The dataReader, already seek'd to the row that is to be loaded</param>
		protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
		{
			try
			{
				// Fields are set directly rather than through the properties, so loading a row
				// raises no change checks and does not mark the object as changed.
				_PaymentDate = AssignValue(_PaymentDate, dr["PaymentDate"]);
				_ProcessDate = AssignValue(_ProcessDate, dr["ProcessDate"]);
				_PaymentType = AssignValue(_PaymentType, dr["PaymentType"]);
				_Amount = AssignValue(_Amount, dr["Amount"]);
				_Reference = AssignValue(_Reference, dr["Reference"]);
				_BankID = AssignValue(_BankID, dr["BankID"]);
				_PaymentCancelled = AssignValue(_PaymentCancelled, dr["PaymentCancelled"]);
				_PaymentCencelledDate = AssignValue(_PaymentCencelledDate, dr["PaymentCancelledDate"]);
			}
			catch (IndexOutOfRangeException e)
			{
				// A column missing from the result set is reported by name through
				// MissingColumnError instead of escaping as an IndexOutOfRangeException; fields
				// read before the missing one keep their loaded values.
				MissingColumnError(DatabaseTableName, e.Message);
			}
		}
	} // class
} // namespace
