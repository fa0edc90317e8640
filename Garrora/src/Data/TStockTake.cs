/*
 * Records stock take dates and loads each take's stock allocations and adding user on demand. Rows
 * are read and saved through the TBase hooks, lists come back sorted by date, and deleting
 * archives the row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;

namespace Garrora.Data
{
	[SuppressMessage("ReSharper", "NotAccessedField.Local")]
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	public class TStockTake : TBase
	{
		#region Constructors

		/// <summary>
		/// Creates a new entity of object TStockTake
		/// </summary>
		public TStockTake()
			: this(-1, eReadOptions.none)
		{ }

		/// <summary>
		/// Creates a new entity of object TStockTake without specifying an existing row.
		/// </summary>
		/// <param name="opt">Optional: eReadOptions.Any* will treat archived and deleted rows as if they didn't exist.</param>
		public TStockTake(int ItemID, eReadOptions opt)
			: base(ItemID, opt)
		{
			// Turns history off before any read; only a positive ID is read, so the default -1
			// gives an unsaved take.
			_keepHistory = false;
			if (ItemID > 0)
				ReadDatabase();
		}
		#endregion

		#region Custom

		protected override string GetObjectFriendlyName => FriendlyName;
		protected override string GetDatabaseTableName => DatabaseTableName;

		private DateTime _StockTakeDate;

		public DateTime StockTakeDate
		{
			get { return _StockTakeDate; }
			set
			{
				if (propertyChangeChecks(this, _StockTakeDate, value, nameof(StockTakeDate)))
				{
					_StockTakeDate = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// Public cache flags: setting one back to false makes the next read of its property
		/// reload.
		/// </summary>
		[GarroraCacheFlag]
		public bool StockAllocations_CACHED = false;
		private List<TStockAllocation> _StockAllocations;

		public List<TStockAllocation> StockAllocations
		{
			get
			{
				if (!StockAllocations_CACHED)
				{
					// Queried with this take's ID on first access and kept until the flag is
					// cleared.
					_StockAllocations = TStockAllocation.GetListByStockAllocationID(ID);

					StockAllocations_CACHED = true;
				}
				return _StockAllocations;
			}
		}

		[GarroraCacheFlag]
		public bool AddedByUser_CACHED = false;

		private TUser _AddedByUser;

		public TUser AddedByUser
		{
			get
			{
				if (!AddedByUser_CACHED)
				{
					// Built once with the Any_USE_WITH_CARE read option and cached.
					_AddedByUser = new TUser(AddedUserID, TBase.eReadOptions.Any_USE_WITH_CARE);
					AddedByUser_CACHED = true;
				}

				return _AddedByUser;
			}
		}

		public string AddedByUserText
		{
			get
			{
				// When AddedByUser is null the text names the raw ID, e.g. "unknown (ID=5)" for
				// AddedUserID 5.
				if (AddedByUser == null)
					return "unknown (ID=" + AddedUserID.ToString() + ")";
				else
					return AddedByUser.DisplayName;
			}
		}

		public static List<TStockTake> GetList()
		{
			string sqlText = Sql.Format("select * from {0} ",  DatabaseTableName);
			return GetList(sqlText);
		}

		/// <summary>
		/// Builds one take per row through LoadData. A negative limit means no limit, and
		/// GetListEnd runs even on the early empty return.
		/// </summary>
		private static List<TStockTake> GetList(string sqlText)
		{
			TStockTake newRecord = new TStockTake();
			List<TStockTake> li = new List<TStockTake>();

			int limitNumberOfRecords = -1;
			DbContainer dbContainer = new DbContainer();

			try
			{
				dbContainer = GetListStart(sqlText);
				if (dbContainer.dataReader == null)
				{
					return li;
				}

				int count = 0;
				while (dbContainer.dataReader.Read())
				{
					count++;
					newRecord = new TStockTake();
					newRecord.LoadData(dbContainer.dataReader);
					li.Add(newRecord);
					if ((limitNumberOfRecords >= 0) && (count >= limitNumberOfRecords))
					{
						break;
					}

				}
				// Sorted ascending by date after all rows are read; List.Sort is not stable, so
				// takes sharing a date may come back in any order.
				li.Sort((a, b) => a.StockTakeDate.CompareTo(b.StockTakeDate));
			}
			finally
			{
				GetListEnd(dbContainer);
			}

			return li;
		}

		#endregion

		#region Database methods

		/// <summary>
		/// Deleting archives the row.
		/// </summary>
		protected override eDeleteMethod DeleteMethod()
		{
			return eDeleteMethod.Archive;
		}

		/// <summary>
		/// Only the date is written, and only when something changed or a draft is saved.
		/// </summary>
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList DataArray = new ArrayList();
			int versionNumber = VersionNumber;

			if (SomethingChanged | isDraft)
			{
				DataArray.Add(new columnInfo("StockTakeDate", StockTakeDate));

				ID = DoUpdate(DataArray, ref versionNumber, isDraft);
				VersionNumber = versionNumber;
			}
		}

		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
				_StockTakeDate = AssignValue(_StockTakeDate, dr["StockTakeDate"]);
			}
			catch (IndexOutOfRangeException exc)
			{
				// A missing column is reported here instead of propagating.
				MissingColumnError(DatabaseTableName, exc.Message);
			}
		}

		#endregion

		#region Database statics

		/// <summary>
		/// Looked up from the type metadata when the class is first used.
		/// </summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TStockTake)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TStockTake)].FriendlyName;

		#endregion
	}
}
