using System;
namespace Garrora.Data
{
	// =================================================================================
	//  Implements
	// =================================================================================
	/// <summary>
	/// Represents a row in the 'PaymentLink' database table.
	/// </summary>
	public class TPaymentLink : TBase
	{
		// =================================================================================
		//  Database related
		// =================================================================================
		/// <summary>The name of the database table (for reference only).</summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TPaymentLink)].DatabaseTable;
		/// <summary>The friendly name of the database table (for reference only).</summary>
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TPaymentLink)].FriendlyName;
		protected override string GetObjectFriendlyName { get { return (FriendlyName); } }
		protected override string GetDatabaseTableName { get { return (DatabaseTableName); } }

		// =================================================================================
		//  Properties
		// =================================================================================
		
		private int _PaymentID;
		/// <summary>Gets and sets the 'PaymentID' field.</summary>
		public int PaymentID
		{
			get { return (_PaymentID); }
			set { if (propertyChangeChecks(this, _PaymentID, value, "PaymentID")) { _PaymentID = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		private int _InvoiceItemID;
		/// <summary>Gets and sets the 'InvoiceItemID' field.</summary>
		public int InvoiceItemID
		{
			get { return (_InvoiceItemID); }
			set { if (propertyChangeChecks(this, _InvoiceItemID, value, "InvoiceItemID")) { _InvoiceItemID = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		private int _InvoiceID;
		/// <summary>Gets and sets the 'InvoiceID' field.</summary>
		public int InvoiceID
		{
			get { return (_InvoiceID); }
			set { if (propertyChangeChecks(this, _InvoiceID, value, "InvoiceID")) { _InvoiceID = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		private int _CreditID;
		/// <summary>Gets and sets the 'CreditID' field.</summary>
		public int CreditID
		{
			get { return (_CreditID); }
			set { if (propertyChangeChecks(this, _CreditID, value, "CreditID")) { _CreditID = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		private int _CreditItemID;
		/// <summary>Gets and sets the 'CreditItemID' field.</summary>
		public int CreditItemID
		{
			get { return (_CreditItemID); }
			set { if (propertyChangeChecks(this, _CreditItemID, value, "CreditItemID")) { _CreditItemID = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		private bool _CarriagePayment;
		/// <summary>Gets and sets the 'CarriagePayment' field.</summary>
		public bool CarriagePayment
		{
			get { return (_CarriagePayment); }
			set { if (propertyChangeChecks(this, _CarriagePayment, value, "CarriagePayment")) { _CarriagePayment = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		// =================================================================================
		//  Constructors
		// =================================================================================
		/// <summary>Creates a new TPaymentLink.</summary>
		public TPaymentLink() : this(-1, eReadOptions.none)
		{
		}

		/// <summary>Creates a new TPaymentLink.</summary>
		/// <param name="ItemID">The ID of the item to load into this zObject, or -1 for a new object.</param>
		/// <param name="opt">Any read options that control how this zObject is populated.</param>
		public TPaymentLink(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
			// History is turned off, so saving a link keeps no earlier versions.
			_keepHistory = false;
			// Only a positive ID loads a row; -1 or zero gives a new, unsaved link.
			if (ItemID > 0)
				ReadDatabase();
		}

		// =================================================================================
		//  Functions
		// =================================================================================
		/// <summary>
		/// Performs a database lookup and returns a list of TPaymentLink objects.
		/// </summary>
		/// <returns>The search results as a List of TPaymentLink objects.</returns>
		public static System.Collections.Generic.List<TPaymentLink> GetList()
		{
			// The "where 1=1" lets {!dad} append "and" conditions; every matching link is
			// returned.
			return (GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName)));
		}

		private static System.Collections.Generic.List<TPaymentLink> GetList(string sqlText)
		{
			TPaymentLink tPaymentLink = new TPaymentLink();
			System.Collections.Generic.List<TPaymentLink> resultsList = new System.Collections.Generic.List<TPaymentLink>();
			TSuperBase.DbContainer dbContainer = new TSuperBase.DbContainer();
			// A value of -1 disables the row limit.
			int rowLimit = -1;
			try
			{
				dbContainer = TSuperBase.GetListStart(sqlText, null, null, false);
				// A null reader gives an empty list.
				if (dbContainer.dataReader == null)
					return (resultsList);
				int recordCount = 0;
				while (dbContainer.dataReader.Read())
				{
					recordCount++;
					tPaymentLink = new TPaymentLink();
					// Each row is loaded into a fresh object, so entries are independent.
					tPaymentLink.LoadData(dbContainer.dataReader, false);
					resultsList.Add(tPaymentLink);
					if ((rowLimit >= 0) && (recordCount >= rowLimit)) break;
				}
			}
			finally
			{
				// The reader is always released, even when a row fails to load.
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
			// Deleting a link archives the row.
			return (eDeleteMethod.Archive); // Use Archive method
		}

		/// <summary>Performs specific saving to the database</summary>
		/// <param name="isDraft">Whether or not to save as a draft</param>
		/// <param name="previousID">The ID of the record that existed before the update</param>
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			System.Collections.ArrayList columnList = new System.Collections.ArrayList();
			int outVersion = VersionNumber;
			// Only changed records or drafts are written, so an untouched link keeps its ID and
			// version.
			if (SomethingChanged || isDraft)
			{
				columnList.Add(new columnInfo("PaymentID", PaymentID));
				columnList.Add(new columnInfo("InvoiceItemID", InvoiceItemID));
				columnList.Add(new columnInfo("InvoiceID", InvoiceID));
				columnList.Add(new columnInfo("CreditID", CreditID));
				columnList.Add(new columnInfo("CreditItemID", CreditItemID));
				columnList.Add(new columnInfo("CarriagePayment", CarriagePayment));

				
				// The saved row's ID may differ from the previous one and is taken from DoUpdate.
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
				// Fields are assigned directly, so loading does not mark the link as changed.
				_PaymentID = AssignValue(_PaymentID, dr["PaymentID"]);
				_InvoiceItemID = AssignValue(_InvoiceItemID, dr["InvoiceItemID"]);
				_InvoiceID = AssignValue(_InvoiceID, dr["InvoiceID"]);
				_CreditID = AssignValue(_CreditID, dr["CreditID"]);
				_CreditItemID = AssignValue(_CreditItemID, dr["CreditItemID"]);
				_CarriagePayment = AssignValue(_CarriagePayment, dr["CarriagePayment"]);
			}
			catch (IndexOutOfRangeException e)
			{
				// A missing column is reported through MissingColumnError, naming the table.
				MissingColumnError(DatabaseTableName, e.Message);
			}
		}
	} // class
} // namespace
