using System;
namespace Garrora.Data
{
	// =================================================================================
	//  Implements
	// =================================================================================
	/// <summary>
	/// Represents a row in the 'ProductComponent' database table.
	/// </summary>
	public class TProductComponent : TBase
	{
		// =================================================================================
		//  Database related
		// =================================================================================
		/// <summary>The name of the database table (for reference only).</summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TProductComponent)].DatabaseTable;
		/// <summary>The friendly name of the database table (for reference only).</summary>
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TProductComponent)].FriendlyName;
		protected override string GetObjectFriendlyName { get { return (FriendlyName); } }
		protected override string GetDatabaseTableName { get { return (DatabaseTableName); } }

		// =================================================================================
		//  Properties
		// =================================================================================
		
		private int _ParentProductID;
		/// <summary>Gets and sets the 'ParentProductID' field.</summary>
		public int ParentProductID
		{
			get { return (_ParentProductID); }
			set { if (propertyChangeChecks(this, _ParentProductID, value, "ParentProductID")) { _ParentProductID = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		private int _ChildProductID;
		/// <summary>Gets and sets the 'ChildProductID' field.</summary>
		public int ChildProductID
		{
			get { return (_ChildProductID); }
			set { if (propertyChangeChecks(this, _ChildProductID, value, "ChildProductID")) { _ChildProductID = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		private decimal _Quantity;
		/// <summary>Gets and sets the 'Quantity' field.</summary>
		public decimal Quantity
		{
			get { return (_Quantity); }
			set { if (propertyChangeChecks(this, _Quantity, value, "Quantity")) { _Quantity = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		// =================================================================================
		//  Constructors
		// =================================================================================
		/// <summary>Creates a new TProductComponent.</summary>
		public TProductComponent() : this(-1, eReadOptions.none)
		{
		}

		/// <summary>Creates a new TProductComponent.</summary>
		/// <param name="ItemID">The ID of the item to load into this zObject, or -1 for a new object.</param>
		/// <param name="opt">Any read options that control how this zObject is populated.</param>
		public TProductComponent(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
			// History is turned off for product components.
			_keepHistory = false;
			// Only a positive ID loads a row; -1 gives a new component.
			if (ItemID > 0)
				ReadDatabase();
		}

		// =================================================================================
		//  Functions
		// =================================================================================
		/// <summary>
		/// Performs a database lookup and returns a list of TProductComponent objects.
		/// </summary>
		/// <returns>The search results as a List of TProductComponent objects.</returns>
		public static System.Collections.Generic.List<TProductComponent> GetList()
		{
			// The "where 1=1" lets {!dad} append "and" conditions; all matching rows are returned.
			return (GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName)));
		}

		private static System.Collections.Generic.List<TProductComponent> GetList(string sqlText)
		{
			TProductComponent tProductComponent = new TProductComponent();
			System.Collections.Generic.List<TProductComponent> resultsList = new System.Collections.Generic.List<TProductComponent>();
			TSuperBase.DbContainer dbContainer = new TSuperBase.DbContainer();
			// A value of -1 leaves the row count unlimited.
			int rowLimit = -1;
			try
			{
				dbContainer = TSuperBase.GetListStart(sqlText, null, null, false);
				// A null reader yields an empty list.
				if (dbContainer.dataReader == null)
					return (resultsList);
				int recordCount = 0;
				while (dbContainer.dataReader.Read())
				{
					recordCount++;
					tProductComponent = new TProductComponent();
					// A new object per row keeps list entries from sharing data.
					tProductComponent.LoadData(dbContainer.dataReader, false);
					resultsList.Add(tProductComponent);
					if ((rowLimit >= 0) && (recordCount >= rowLimit)) break;
				}
			}
			finally
			{
				// The reader is always released, even when loading a row throws.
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
			// Deleting a component archives the row.
			return (eDeleteMethod.Archive); // Use Archive method
		}

		/// <summary>Performs specific saving to the database</summary>
		/// <param name="isDraft">Whether or not to save as a draft</param>
		/// <param name="previousID">The ID of the record that existed before the update</param>
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			System.Collections.ArrayList columnList = new System.Collections.ArrayList();
			int outVersion = VersionNumber;
			// Nothing is written unless a field changed or this is a draft.
			if (SomethingChanged || isDraft)
			{
				columnList.Add(new columnInfo("ParentProductID", ParentProductID));
				columnList.Add(new columnInfo("ChildProductID", ChildProductID));
				// Quantity is a decimal, so fractional amounts such as 0.5 are stored as they are.
				columnList.Add(new columnInfo("Quantity", Quantity));

				
				// The ID returned by DoUpdate replaces the old one, since a save may create a new
				// row.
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
				_ParentProductID = AssignValue(_ParentProductID, dr["ParentProductID"]);
				_ChildProductID = AssignValue(_ChildProductID, dr["ChildProductID"]);
				_Quantity = AssignValue(_Quantity, dr["Quantity"]);
			}
			catch (IndexOutOfRangeException e)
			{
				// A missing column is reported by table name; fields read before it keep their
				// values.
				MissingColumnError(DatabaseTableName, e.Message);
			}
		}
	} // class
} // namespace
