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
	/// A restriction of type ePropertyChangeRestriction that links a property change to a foreign
	/// record. Deleting it archives the row.
	/// </summary>
	public class TPropertyChangeRestriction : TBase
	{
		/// <summary>
		/// Name of the table in the database
		/// </summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TPropertyChangeRestriction)].DatabaseTable;
		
		/// <summary>
		/// User friendly name for the class
		/// </summary>
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TPropertyChangeRestriction)].FriendlyName; 

		private int _propertyChangeID = 0;
		private int _foreignID = 0;
		private TPropertyChange.ePropertyChangeRestriction _restriction = TPropertyChange.ePropertyChangeRestriction.None;
		
        
        
		/// <value>Gets/sets the PropertyChangeID ID value</value>
		public int PropertyChangeID
		{
			get
			{
				return this._propertyChangeID;
			}
			set
			{
				if (this.propertyChangeChecks(this, this._propertyChangeID, value, nameof(PropertyChangeID)))
				{
					this._propertyChangeID = value;
					this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					}

			}
		}
		/// <value>Gets/sets the Foreign ID value</value>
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
		public TPropertyChange.ePropertyChangeRestriction Restriction
		{
			get
			{
				return this._restriction;
			}
			set
			{
				if (this.propertyChangeChecks(this, this._restriction, value, nameof(Restriction)))
				{
					this._restriction = value;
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

		public TPropertyChangeRestriction() : this(-1, eReadOptions.none)
		{
		}
		
		public TPropertyChangeRestriction(int ItemID, eReadOptions opt) : base(ItemID, opt)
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


		public static List<TPropertyChangeRestriction> GetList()
		{
			// Returns every row. Unlike the TNonWorkTime list, there is no {!dad} filter here.
			return GetList(Sql.Format("select * from {0} ", DatabaseTableName));
		}


		private static List<TPropertyChangeRestriction> GetList(string sqlText)
		{
			TPropertyChangeRestriction tmp = new TPropertyChangeRestriction();
			List<TPropertyChangeRestriction> lst = new List<TPropertyChangeRestriction>();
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
					tmp = new TPropertyChangeRestriction();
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
				
				lst.Add(new columnInfo("PropertyChangeID", this.PropertyChangeID));
				lst.Add(new columnInfo("ForeignID", this.ForeignID));
				// The enum is passed as it is. LoadDataSpecific reads the column back as a string
				// and parses it by name.
				lst.Add(new columnInfo("Restriction", this.Restriction));
				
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
				this._propertyChangeID = AssignValue(this._propertyChangeID, dr["PropertyChangeID"]);
				this._foreignID = AssignValue(this._foreignID, dr["ForeignID"]);

				// Starts as an empty string, so a null column keeps "" and fails the parse below.
				string restr = "";
				restr = AssignValue(restr, dr["Restriction"]);
				try
				{
					// The parse ignores case. An ArgumentException from an empty or unknown value
					// is swallowed, so _restriction keeps its previous value, which is None on a
					// fresh object.
					this._restriction = (TPropertyChange.ePropertyChangeRestriction)Enum.Parse(typeof(TPropertyChange.ePropertyChangeRestriction), restr, true);
				}
				catch (ArgumentException Ex )
				{
				}
				
			}
			catch (System.IndexOutOfRangeException Ex)
			{
				MissingColumnError(DatabaseTableName, Ex.Message);
			}

		}
	}


}
