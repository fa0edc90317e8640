/*
 * Represents a named group of line items that belongs to one owner record, identified by
 * ForeignTable and ForeignID, and holds a description, a quantity and a sort order. The group does
 * not store its items: Items pulls them from the parent object's ItemsWithGroup by matching
 * GroupID. CostTotal, SellTotal and the Qty setter all work through that list. Rows are read by
 * the GetList overloads, which set ParentObject before LoadData fills the fields, and are written
 * back by UpdateSpecific through DoUpdate. Items and the totals only return something once
 * ParentObject has been set.
 */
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
	public class TItemGroup : TBase
	{
		private int _ForeignID = default(int);
		private string _ForeignTable = default(string);
		private string _Description = default(string);
		private decimal _Qty = default(decimal);
		private decimal _Order = default(decimal);

		/// <summary>
		/// Table and display names are looked up once from TConst.ObjectMetadata by the static
		/// initializer and are shared by every instance.
		/// </summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TItemGroup)].DatabaseTable;

		public static string FriendlyName=TConst.ObjectMetadata[typeof(TItemGroup)].FriendlyName;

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
		//Range of properties available to the world
		public string Description_And_Qty
		{
			get
			{
				// Only saved groups (ID above zero) show the quantity, formatted with no decimals,
				// so Description "Doors" with Qty 2.6 gives "Doors (x3)".
				if (ID > 0)
					return Description + " (x" + Qty.ToString("0") + ")";
				else
					return Description;
			}
		}

		[DatabaseFieldName("Description")]
		public string Description
		{
			get
			{
				// A null description is returned as an empty string, so callers can concatenate
				// and compare without null checks.
				if (_Description == null)
				    return "";
				return _Description;
			}
			set
			{
				if (propertyChangeChecks(this, _Description, value, "Description"))
				{
                    _Description = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
				}
			}
		}

		public string Description_PlainText
		{
			get
			{
				return Description;

			}
		}

		public decimal Qty
		{
			get
			{
				return _Qty;
			}
			set
			{
				if (propertyChangeChecks(this, _Qty, value, "Qty"))
				{
					// The clamp runs after the change check, so a Qty of 4 set to -2 passes the
					// check against 4 and is stored as 1.
					if (value <= 0)
						value = 1;
					_Qty = value;
					// RecalcTax is called on each item currently in the group once the new
					// quantity is stored.
					foreach (Interfaces.IHasItemGroup Item in this.Items)
					    Item.RecalcTax();
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
				}
			}
		}

		public decimal Order
		{
			get
			{
				return _Order;
			}
			set
			{
				if (propertyChangeChecks(this, _Order, value, "Order"))
				{
                    _Order = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
				}
			}
		}



		[DatabaseFieldName("ForeignTable")]
		public string ForeignTable
		{
			get
			{
				return _ForeignTable;
			}
			set
			{
				if (propertyChangeChecks(this, _ForeignTable, value, "ForeignTable"))
				{

					_ForeignTable = value;
					afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		public int ForeignID
		{
			get
			{
				return _ForeignID;
			}
			set
			{
				if (propertyChangeChecks(this, _ForeignID, value, "ForeignID"))
				{
					_ForeignID = value;
					afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
				}
			}
		}

        public decimal CostTotal
        {
		    
            get
            {
                // Sums CostTotal over Items, so an empty group or a group with no parent gives 0.
                decimal result = 0;
                foreach (Interfaces.IHasItemGroup Item in this.Items)
                    result += Item.CostTotal;
                return result;
            }
        }
        
		public decimal SellTotal
		{
			get
			{
                decimal result = 0;
                // The sell total adds each item's Total rather than a separate sell field.
                foreach (Interfaces.IHasItemGroup Item in this.Items)
                    result += Item.Total;
				return result;
			}
		}

		public override void Dispose()
        {
			
			base.Dispose();
        }

        public List<Interfaces.IHasItemGroup> Items
        {
            get
            {
                // Without a parent implementing IHasGroupedItems the group has no items, and an
                // empty list is returned.
                if (ParentObject != null && ParentObject is Interfaces.IHasGroupedItems)
                {
                    // ID 0 acts as the catch-all group: it collects every item whose GroupID
                    // matches none of the parent's ItemGroups, for example an item with GroupID 7
                    // when no group has ID 7.
                    if (ID == 0)
                    {
                        List<Interfaces.IHasItemGroup> result = new List<Interfaces.IHasItemGroup>();
                        foreach (Interfaces.IHasItemGroup itemWithGroup in ((Interfaces.IHasGroupedItems)ParentObject).ItemsWithGroup)
                        {
                            if (((Interfaces.IHasGroupedItems)ParentObject).ItemGroups.Find(o => o.ID == itemWithGroup.GroupID) == null)
                                result.Add(itemWithGroup);
                        }
                        return result;
                    }
                    else
                        return ((Interfaces.IHasGroupedItems)ParentObject).ItemsWithGroup.FindAll(o => o.GroupID == ID);
                }
                return new List<Interfaces.IHasItemGroup>();
            }
        }

		#region New

        public TItemGroup() 
			: this(-1, eReadOptions.none)
        {
		}

		public TItemGroup(int ItemID, eReadOptions opt)
			: base(ItemID, opt)
		{
			// History is off for groups, and the database is read only for positive IDs, so the
			// default constructor's -1 gives an unsaved group with default fields.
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
		        // FindRoot is given the document types that can own a group.
		        return FindRoot(new Type[] { typeof(TProject), typeof(TJob), 
                    typeof(TSalesOrder), typeof(TInvoice), typeof(TPurchaseOrder), typeof(TPurchaseInvoice),
                    typeof(TQuote), typeof(TCredit) });
		    }
		}
		#endregion
		#region GetList

		public static List<TItemGroup> GetList()
        {
		    return GetList(Sql.Format("select * from {0} ", DatabaseTableName), null);
        }

        public static List<TItemGroup> GetList(int foreignID, String foreignTable, TBase parentObject)
        {
            // foreignTable is placed inside quotes and foreignID is placed as a bare number in the
            // filter.
            return GetList(Sql.Format("select * from {0} WHERE [ForeignTable]='{1}' " +
                "AND [ForeignID]={2} {!dad} ", DatabaseTableName, foreignTable, foreignID), parentObject);
        }

        private static List<TItemGroup> GetList(string sqlText, TBase parentObject)
		{
			List<TItemGroup> result = new List<TItemGroup>();
			TItemGroup o = new TItemGroup();
			DbContainer dbContainer = new DbContainer();
			// With MaxRows at -1 there is no cap; the loop breaks only once MaxRows is zero or
			// more and has been reached.
			int MaxRows = -1;

			try
			{
				dbContainer = TBase.GetListStart(sqlText, null, null, false);
				if (dbContainer.dataReader == null) 
					return result;

				int rows = 0;
				while (dbContainer.dataReader.Read())
				{
					rows += 1;
					o = new TItemGroup();
				    // ParentObject is set before LoadData, so each loaded group can reach its
				    // items as soon as it is read.
				    o.ParentObject = parentObject;
					o.LoadData(dbContainer.dataReader, false);
					result.Add(o);
					if ((MaxRows >= 0))
						if (rows >= MaxRows)
							break; 
				}

			}
			finally
			{
				// GetListEnd sits in finally, so the container is ended on the early return and
				// when an exception is thrown.
				TBase.GetListEnd(dbContainer, null);
			}
			return result;
		}
		#endregion

		protected override eDeleteMethod DeleteMethod()
		{
			// Deleting a group archives it.
			return eDeleteMethod.Archive;
		}

		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
            ArrayList columnsInfo = new ArrayList();
            int DraftAndVersionToUse = VersionNumber;
            // Nothing is written unless a property changed or a draft save is requested; DoUpdate
            // returns the row ID and updates DraftAndVersionToUse through ref, and that value
            // becomes VersionNumber.
            if ((this.SomethingChanged | isDraft))
            {
                columnsInfo.Add(new columnInfo("Description", Description));
                columnsInfo.Add(new columnInfo("Qty", Qty));
                columnsInfo.Add(new columnInfo("ForeignTable", ForeignTable));
                columnsInfo.Add(new columnInfo("ForeignID", ForeignID));
                columnsInfo.Add(new columnInfo("Order", Order));
                ID = DoUpdate(columnsInfo, ref DraftAndVersionToUse, isDraft);
                VersionNumber = DraftAndVersionToUse;
            }
		}

		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
				_Description = AssignValue(_Description, dr["Description"]);
				_ForeignID = AssignValue(_ForeignID, dr["ForeignID"]);
				_ForeignTable = AssignValue(_ForeignTable, dr["ForeignTable"]);
				_Qty = AssignValue(_Qty, dr["Qty"]);
				_Order = AssignValue(_Order, dr["Order"]);
			}
			catch (IndexOutOfRangeException ex)
			{
				// A column missing from the reader throws IndexOutOfRangeException: fields read
				// before it keep their new values, fields after it keep their previous ones, and
				// MissingColumnError reports the table with the exception message.
				MissingColumnError(DatabaseTableName, ex.Message);
			}

		}
	}
}
