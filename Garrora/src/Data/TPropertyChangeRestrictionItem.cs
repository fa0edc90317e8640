using System;
using System.Collections;
using System.Data.Common;
using System.Reflection;
using System.Runtime.CompilerServices;

using Core;
using Core.Exceptions;
using System.Collections.Generic;


namespace Garrora.Data
{
	/// <summary>
	/// An item that belongs to a restriction through RestrictionID and points at a foreign record.
	/// Deleting it archives the row.
	/// </summary>
	public class TPropertyChangeRestrictionItem : TBase
	{
		/// <summary>
		/// Name of the table in the database
		/// </summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TPropertyChangeRestrictionItem)].DatabaseTable;
		
		/// <summary>
		/// User friendly name for the class
		/// </summary>
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TPropertyChangeRestrictionItem)].FriendlyName; 

		private int _restrictionID = 0;
		private int _foreignID = 0;
		
        
        
		/// <value>Gets/sets the RestrictionID ID value</value>
		public int RestrictionID
		{
			get
			{
				return this._restrictionID;
			}
			set
			{
				if (this.propertyChangeChecks(this, this._restrictionID, value, nameof(RestrictionID)))
				{
					this._restrictionID = value;
					this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					}

			}
		}
		/// <value>Gets/sets the ForeignID ID value</value>
		public int ForeignID
		{
			get
			{
				return this._foreignID;
			}
			set
			{
				if (this.propertyChangeChecks(this, this._foreignID, value, nameof(ForeignID)))
				{
					this._foreignID = value;
					this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);				
				}

			}
		}
        
        
		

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


		// start default methods

		public TPropertyChangeRestrictionItem() : this(-1, eReadOptions.none)
		{
		}
		
		public TPropertyChangeRestrictionItem(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
			// default is to track history (relies on header table having a HistoryFunctionsEnabled property)
			this._keepHistory = false;
			// this datatype only will be trakced so we don't need to keep history
			if (ItemID > 0)
			{
				this.ReadDatabase();
			}
		}

		// end default methods


		public static List<TPropertyChangeRestrictionItem> GetList()
		{
			// Returns every row with no filter by restriction. Callers filter the list in memory.
			return GetList(Sql.Format("select * from {0} ", DatabaseTableName));
		}


		private static List<TPropertyChangeRestrictionItem> GetList(string sqlText)
		{
			TPropertyChangeRestrictionItem tmp = new TPropertyChangeRestrictionItem();
			List<TPropertyChangeRestrictionItem> lst = new List<TPropertyChangeRestrictionItem>();
			TSuperBase.DbContainer db = new TSuperBase.DbContainer();
			// -1 means there is no row limit, so the break is never reached.
			int maxRows = -1;
			
			try
			{
				
				// GetListEnd runs in the finally block, including on the early empty return.
				db = GetListStart(sqlText);
				if (db.dataReader == null)
				{
					return lst;
				}
				// safeguard check but a continuous loop here would solve the server
				int i = 0;
				while (db.dataReader.Read())
				{
					i++;
					tmp = new TPropertyChangeRestrictionItem();
					tmp.LoadData(db.dataReader);

					lst.Add(tmp);
					if (maxRows >= 0 && i >= maxRows)
					{
						break;
					}
				}
				
			}
			finally
			{
                GetListEnd(db);
            }
			
			return lst;
		}


		protected override TBase.eDeleteMethod DeleteMethod()
		{
			return eDeleteMethod.Archive;
		}

		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList lst = new ArrayList();
			int newVersionNumber = this.VersionNumber;
			
			if (this.SomethingChanged || isDraft)
			{
				
				// Both columns are written on every save that has a change or a draft, not only
				// the one that changed.
				lst.Add(new columnInfo("RestrictionID", this.RestrictionID));
				lst.Add(new columnInfo("ForeignID", this.ForeignID));
				
                // Do Update does the actual saving and returns the ID in case this was an add
                // in case of draft saving also also sets the draftID
				this.ID = DoUpdate(lst, ref newVersionNumber, isDraft);
				this.VersionNumber = newVersionNumber;

			}
		}
        
		protected override void LoadDataSpecific(DbDataReader dr)
		{
			
			// loads data owned by THIS class
			try
			{
				this._restrictionID = AssignValue(this._restrictionID, dr["RestrictionID"]);
				this._foreignID = AssignValue(this._foreignID, dr["ForeignID"]);
				
				
			}
			catch (System.IndexOutOfRangeException Ex)
			{
				// Only a missing column is handled here. A value that cannot be converted by
				// AssignValue is still thrown.
				MissingColumnError(DatabaseTableName, Ex.Message);
			}

		}
	}


}
