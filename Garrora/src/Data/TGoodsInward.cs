/*
 * Maps one goods-inward row (purchase order, order item, date, quantity, receiver, carrier,
 * product and location) to an object that reads, lists and saves itself through the TBase
 * persistence members. A positive ID passed to the constructor reads the row; the parameterless
 * constructor passes -1 and so starts a new, unsaved record. GetList runs the query and builds one
 * object per reader row through LoadData, where LoadDataSpecific copies this type's columns into
 * the fields. Saving goes through UpdateSpecific, which hands the eight column values to DoUpdate
 * only when something changed or a draft is written.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.Common;
using Core.Exceptions;
using System.Data.SqlTypes;

namespace Garrora.Data
{
	[GarroraDatabaseObject ()]
	public class TGoodsInward: TBase
	{


		/// <summary>
		/// MemberwiseClone copies field values into a new object; reference fields, including
		/// strings and anything held by TBase, are shared rather than duplicated.
		/// </summary>
		public TGoodsInward CloneShallow()
		{
			return (TGoodsInward) MemberwiseClone();
		}

		public override TBase Root => FindRoot(typeof(TJob));

		public static List<TGoodsInward> GetList()
		{
			return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName), null);
		}


		/// <summary>
		/// Table and display names are read from the shared metadata once, when the type is
		/// initialised, and are reused by every query and message below.
		/// </summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof (TGoodsInward)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof (TGoodsInward)].FriendlyName;

    private int _POID;
		private int _POItemID;
		private DateTime _DateReceived;
		private decimal _QtyReceived;
		private string _ReceivedBy;
		private string _Carrier;
		private int _ProductLocationID;
		private int _ProductID;

		protected override string GetObjectFriendlyName => FriendlyName;
		protected override string GetDatabaseTableName => DatabaseTableName;


		[GarroraListField ("POID", "PurchaseOrderID", true, 0, 100, 0, "1")]
		[GarroraMailMerge("POID", "POID", false, true)]
		public int POID
		{
			get { return _POID; }
			set
			{
				// Setter pattern used by every property: the field is written and
				// afterPropertyChanged is called only when propertyChangeChecks allows the change.
				// GetCurrentMethod().Name inside a setter yields the accessor name, for example
				// set_POID.
				if (propertyChangeChecks (this, _POID, value))
				{
					_POID = value;
					afterPropertyChanged (System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		[GarroraListField ("POItemID", "PurchaseOrderItemID", true, 0, 100, 0, "1")]
		[GarroraMailMerge("POItemID", "POItemID", false, true)]
		public int POItemID
		{
			get { return _POItemID; }
			set
			{
				if (propertyChangeChecks (this, _POItemID, value))
				{
					_POItemID = value;
					afterPropertyChanged (System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		[GarroraListField ("DateReceived", "DateReceived", true, 0, 100, 0, "1")]
		[GarroraMailMerge("DateReceived", "DateReceived", false, true)]
		public DateTime DateReceived
		{
			get { return _DateReceived; }
			set
			{
				if (propertyChangeChecks (this, _DateReceived, value))
				{
					_DateReceived = value;
					afterPropertyChanged (System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		[GarroraListField ("QtyReceived", "QtyReceived", true, 0, 100, 0, "1")]
		[GarroraMailMerge("QtyReceived", "QtyReceived", false, true)]
		public decimal QtyReceived
		{
			get { return _QtyReceived; }
			set
			{
				if (propertyChangeChecks (this, _QtyReceived, value))
				{
					_QtyReceived = value;
					afterPropertyChanged (System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		[GarroraListField ("ReceivedBy", "ReceivedBy", true, 0, 100, 0, "1")]
		[GarroraMailMerge("ReceivedBy", "ReceivedBy", false, true)]
		public string ReceivedBy
		{
			get { return _ReceivedBy; }
			set
			{
				if (propertyChangeChecks (this, _ReceivedBy, value))
				{
					_ReceivedBy = value;
					afterPropertyChanged (System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		[GarroraListField ("Carrier", "Carrier", true, 0, 100, 0, "1")]
		[GarroraMailMerge("Carrier", "Carrier", false, true)]
		public string Carrier
		{
			get { return _Carrier; }
			set
			{
				if (propertyChangeChecks (this, _Carrier, value))
				{
					_Carrier = value;
					afterPropertyChanged (System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		[GarroraListField ("ProductLocationID", "ProductLocationID", true, 0, 100, 0, "1")]
		[GarroraMailMerge("ProductLocationID", "ProductLocationID", false, true)]
		public int ProductLocationID
		{
			get { return _ProductLocationID; }
			set
			{
				if (propertyChangeChecks (this, _ProductLocationID, value))
				{
					_ProductLocationID = value;
					afterPropertyChanged (System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		[GarroraListField ("ProductID", "ProductID", true, 0, 100, 0, "1")]
		[GarroraMailMerge("ProductID", "ProductID", false, true)]
		public int ProductID
		{
			get { return _ProductID; }
			set
			{
				if (propertyChangeChecks (this, _ProductID, value))
				{
					_ProductID = value;
					afterPropertyChanged (System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}


		/// <summary>
		/// -1 is not positive, so the chained constructor skips ReadDatabase and the object stays a
		/// new record.
		/// </summary>
		public TGoodsInward() : this(-1, eReadOptions.none)  // default behaviour is to create new
		{
		}


		public TGoodsInward(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
			
			// No history is kept for this type. An ItemID of 0 or less also skips the database
			// read.
			_keepHistory = false;
			if (ItemID > 0)
				ReadDatabase();
			
		}
		/// <summary>
		/// limitIt stays -1, so the cap check never breaks and every row is read; a value such as
		/// 10 would stop after the tenth object. A null reader returns the empty list, and
		/// GetListEnd still runs from the finally block.
		/// </summary>
		private static List<TGoodsInward> GetList(string sqlText, TBase parentObject)
		{
			TGoodsInward tempTGoodsInward = new TGoodsInward();
			List<TGoodsInward> TGoodsInwardList = new List<TGoodsInward>();
			DbContainer d = new DbContainer();
			int limitIt = -1;
			try
			{
				d = GetListStart(sqlText, null);
				if (d.dataReader == null)
					return TGoodsInwardList;
				int getCount = 0;
				while (d.dataReader.Read())
				{
					getCount ++;
					tempTGoodsInward = new TGoodsInward();
					tempTGoodsInward.LoadData(d.dataReader, false);
					// Each object gets the caller's parent, and the public GetList passes null.
					tempTGoodsInward.ParentObject = parentObject;
					TGoodsInwardList.Add(tempTGoodsInward);
					if ((limitIt >= 0) && (getCount >= limitIt))
						break;
				}
				
			}
			finally
			{
				GetListEnd(d, null);
			}
			return TGoodsInwardList;
		}

		protected override eDeleteMethod DeleteMethod()
		{
			return eDeleteMethod.Archive;
		}

		/// <summary>
		/// Nothing is written unless a property changed or a draft is saved. DoUpdate returns the
		/// stored ID and updates the version number through the ref argument, which is then copied
		/// back to VersionNumber.
		/// </summary>
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList cvParams = new ArrayList();

			int versionNumber = VersionNumber;

			if (SomethingChanged || isDraft)
			{
				cvParams.Add(new columnInfo("POID", POID));
				cvParams.Add(new columnInfo("POItemID", POItemID));
				cvParams.Add(new columnInfo("DateReceived", DateReceived));
				cvParams.Add(new columnInfo("QtyReceived", QtyReceived));
				cvParams.Add(new columnInfo("ReceivedBy", ReceivedBy));
				cvParams.Add(new columnInfo("Carrier", Carrier));
				cvParams.Add(new columnInfo("ProductLocationID", ProductLocationID));
				cvParams.Add(new columnInfo("ProductID", ProductID));

				
				ID = DoUpdate(cvParams, ref versionNumber, isDraft);
				VersionNumber = versionNumber;
				
			}

		}


		/// <summary>
		/// A column missing from the reader raises IndexOutOfRangeException on the indexer, which
		/// becomes MissingColumnError naming this table. Fields assigned before the missing column
		/// keep their new values.
		/// </summary>
		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{

				_POID = AssignValue(_POID, dr["POID"]);
				_POItemID = AssignValue(_POItemID, dr["POItemID"]);
				_DateReceived = AssignValue(_DateReceived, dr["DateReceived"]);
				_QtyReceived = AssignValue(_QtyReceived, dr["QtyReceived"]);
				_ReceivedBy = AssignValue(_ReceivedBy, dr["ReceivedBy"]);
				_Carrier = AssignValue(_Carrier, dr["Carrier"]);
				_ProductLocationID = AssignValue(_ProductLocationID, dr["ProductLocationID"]);
				_ProductID = AssignValue(_ProductID, dr["ProductID"]);

			}
			catch (System.IndexOutOfRangeException ex)
			{
				MissingColumnError(DatabaseTableName, ex.Message);
			}
		}
	}
}
