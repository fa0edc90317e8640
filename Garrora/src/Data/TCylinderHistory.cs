using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows.Forms;
using System.Transactions;
using System.Reflection;

using Core;
using Core.Exceptions;
using Garrora.Interfaces;

namespace Garrora.Data
{
	/// <summary>
	/// Object CylinderHistory.  Inherited from TBase.
	/// </summary>
	public class TCylinderHistory : TBase
	{
		/// <summary>
		/// History rows point at a cylinder and at either a site or a vehicle; IDs of 0 or less
		/// mean not set.
		/// </summary>
		private int _CylinderID;
		private int _SiteID;
		private int _VehicleID;
		private DateTime _DateOfLocation;
		private decimal _CurrentContent;

		#region Factory

		/// <summary>
		/// Default Constructor.
		/// </summary>
		public TCylinderHistory() : this(-1, TBase.eReadOptions.none) { }

		/// <summary>
		/// Constructor which assigns the ID and optionally REads the database.
		/// </summary>
		public TCylinderHistory(Int32 ItemID, TBase.eReadOptions opt) : base(ItemID, opt)
		{
			_keepHistory = false;
			if (ItemID > 0)
				ReadDatabase();
		}

		#endregion
		#region Accessors


		/// <summary>
		/// The CylinderID column.
		/// </summary>
		public int CylinderID
		{
			get
			{
				return this._CylinderID;
			}
			set
			{
				if ( // Checks
						(propertyChangeChecks(this, this._CylinderID, value, "CylinderID"))
					)
				{ // Changes

					this._CylinderID = value;
					// Changing the ID clears the cache flag so the related object is reloaded on
					// next access.
					this.Cylinder_CASHED = false;
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// The SiteID column.
		/// </summary>
		public int SiteID
		{
			get
			{
				return this._SiteID;
			}
			set
			{
				if ( // Checks
						(propertyChangeChecks(this, this._SiteID, value, "SiteID"))
					)
				{ // Changes

					this._SiteID = value;
					this.Site_CASHED = false;
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// The VehicleID column.
		/// </summary>
		public int VehicleID
		{
			get
			{
				return this._VehicleID;
			}
			set
			{
				if ( // Checks
						(propertyChangeChecks(this, this._VehicleID, value, "VehicleID"))
					)
				{ // Changes

					this._VehicleID = value;
					this.Vehicle_CASHED = false;
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// The DateOfLocation column.
		/// </summary>
		public DateTime DateOfLocation
		{
			get
			{
				return this._DateOfLocation;
			}
			set
			{
				if ( // Checks
						(propertyChangeChecks(this, this._DateOfLocation, value, "DateOfLocation"))
					)
				{ // Changes

					this._DateOfLocation = value;

					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// The CurrentContent column.
		/// </summary>
		public decimal CurrentContent
		{
			get
			{
				return this._CurrentContent;
			}
			set
			{
				if ( // Checks
						(propertyChangeChecks(this, this._CurrentContent, value, "CurrentContent"))
					)
				{ // Changes

					this._CurrentContent = value;

					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}

		#endregion

		#region Extended Propreties

		public string CylinderCapcityString
		{
			get 
			{ 
				// Both strings return empty when the cylinder cannot be loaded; CylinderContents
				// still shows this row's CurrentContent.
				if (Cylinder != null)
					return Cylinder.CapacityKG.ToString();
				else
					return "";
			}
		}

		public string CylinderContents
		{
			get 
			{
				if (Cylinder!=null)
					return this.CurrentContent.ToString();
				else
					return "";
			}
		}

		public decimal PercentFull
		{
			get 
			{
				decimal val = 0;
				// A missing cylinder or a capacity of 0 or less gives 0. Example: 9 of 12 kg
				// gives 75.00.
				if (this.Cylinder != null && this.Cylinder.CapacityKG>0)
				{
					val = (this.CurrentContent / this.Cylinder.CapacityKG) * 100;
				}
				return decimal.Round(val,2);
			}
		}

		public string PercentFullString
		{
			get
			{
				// Only an exact match with capacity shows FULL; 11.99 of 12 kg shows "99.92%".
				if (this.Cylinder == null)
					return "";
				if (this.CurrentContent == this.Cylinder.CapacityKG)
					return "FULL";
				return String.Format("{0}%", this.PercentFull);
			}
		}

		public string CylinderName
		{
			get 
			{ 
				string ret = "";
				if (this.Cylinder!=null)
					ret = this.Cylinder.Description;

				return ret;
			}
		}

		public string Location
		{
			get
			{
				string val = "";
				if (this.Site != null)
				{
					val = this.Site.AddressOneLine;
				}

				// A vehicle takes precedence over a site when both are set.
				if (this.Vehicle!=null)
				{
					val = this.Vehicle.VehicleDiplay;
				}

				return val;

			}
		}

		#endregion

		#region Cached Objects

		private TCylinder _Cylinder;
		[GarroraCacheFlag]
		public Boolean Cylinder_CASHED;
		/// <summary>
		/// The Cylinder Object.
		/// </summary>
		public TCylinder Cylinder
		{
			get
			{
				// The load is attempted once; a missing record leaves null cached until the ID
				// changes or the flag is reset.
				if (!this.Cylinder_CASHED)
				{
					this._Cylinder = null;
					try
					{
						if (this.CylinderID > 0)
							this._Cylinder = new TCylinder(this.CylinderID, TBase.eReadOptions.Archived);
					}
					catch (RecordNotFoundException)
					{ }
					this.Cylinder_CASHED = true;
				}
				return this._Cylinder;
			}
		}

		private TVehicle _Vehicle;
		[GarroraCacheFlag]
		public Boolean Vehicle_CASHED;
		/// <summary>
		/// The Vehicle Object.
		/// </summary>
		public TVehicle Vehicle
		{
			get
			{
				if (!this.Vehicle_CASHED)
				{
					this._Vehicle = null;
					try
					{
						if (this.VehicleID > 0)
							this._Vehicle = new TVehicle(this.VehicleID, TBase.eReadOptions.Archived);
					}
					catch (RecordNotFoundException)
					{ }
					this.Vehicle_CASHED = true;
				}
				return this._Vehicle;
			}
			set
			{
				// Assigning marks the cache as valid without checking VehicleID, so the object and
				// ID may disagree.
				_Vehicle = value;
				Vehicle_CASHED = true;
			}
		}

		private TAddress _Site;
		[GarroraCacheFlag]
		public Boolean Site_CASHED;
		/// <summary>
		/// The Site Object.
		/// </summary>
		public TAddress Site
		{
			get
			{
				if (!this.Site_CASHED)
				{
					this._Site = null;
					try
					{
						if (this.SiteID > 0)
						{
							// SiteID holds an address grouping, which is resolved to the current
							// address version before loading.
							int CurrentID = TBase.GetCurrentVersionIDFromGrouping("Address", SiteID);

							if (CurrentID > 0)
								this._Site = new TAddress(CurrentID, TBase.eReadOptions.Archived);
						}
					}
					catch (RecordNotFoundException)
					{ }
					this.Site_CASHED = true;	// Indicate that this is cached.
				}
				return this._Site;
			}
			set
			{
				_Site = value;
				Site_CASHED = true;
			}
		}

		#endregion

		#region Static Gets & Lists

		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TCylinderHistory)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TCylinderHistory)].FriendlyName;
		protected override string GetObjectFriendlyName { get { return FriendlyName; } }
		protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

		/// <summary>
		/// A Static version of GetList which returns all CylinderHistory objects.
		/// </summary>
		public static List<TCylinderHistory> GetList()
		{
			// Build SQL
			String sqlText = Sql.Format("select * from {0} where 1=1 {!dad}", TCylinderHistory.DatabaseTableName);

			return GetList(sqlText);
		}

		public static List<TCylinderHistory> GetList(int cylinderID)
		{
			// The table name is written literally here, while the other queries use
			// DatabaseTableName.
			string qry = Sql.Format("SELECT * FROM CylinderHistory WHERE CylinderID = {0} {!dad}", cylinderID);

			return GetList(qry);
		}


		/// <summary>
		/// A Static version of GetList which gets the whole list from sqlText.
		/// </summary>
		private static List<TCylinderHistory> GetList(String sqlText)
		{
			// Vars
			TCylinderHistory BaseItem = new TCylinderHistory();
			List<TCylinderHistory> myItems = new List<TCylinderHistory>();

			// Get the data container.
			TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();
			Int32 GetTopX = -1; // Negative reads ALL records

			try
			{
				dbc = TSuperBase.GetListStart(sqlText, null, null, false);

				// Sanity Check
				if (dbc.dataReader == null)
					return myItems;

				Int32 ListSize = 0;

				// Rows are returned in database order, unlike TTaxCode, which sorts its list.
				while (dbc.dataReader.Read())
				{
					// Get info
					ListSize += 1;

					// Create a temp object with the dataset info
					BaseItem = new TCylinderHistory();
					BaseItem.LoadData(dbc.dataReader, false); // False, Asssign the info to the base object.
					// Add it to the list
					myItems.Add(BaseItem);

					// Should the list be exited?
					if ((GetTopX >= 0) && (ListSize >= GetTopX))
						break;
				}
			}
			finally
			{
				TSuperBase.GetListEnd(dbc, null);
			}

			return myItems;
		}


		#endregion
		#region BaseClass Overrides

		protected override TBase.eDeleteMethod DeleteMethod() { return TBase.eDeleteMethod.Archive; }

		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			// This object needs to be saved to the database

			// Arguements for the object
			ArrayList cols = new ArrayList();
			int retVersion = this.VersionNumber;

			// As in TTaxCode, nothing is saved unless something changed or this is a draft save.
			if ((this.SomethingChanged == true) || (isDraft == true))
			{
				// Specify the columns which can be inserted / updated
				cols.Add(new TBase.columnInfo("CylinderID", this.CylinderID));
				cols.Add(new TBase.columnInfo("SiteID", this.SiteID));
				cols.Add(new TBase.columnInfo("VehicleID", this.VehicleID));
				cols.Add(new TBase.columnInfo("DateOfLocation", this.DateOfLocation));
				cols.Add(new TBase.columnInfo("CurrentContent", this.CurrentContent));

				// Do the insert/update
				this.ID = base.DoUpdate(cols, ref retVersion, isDraft);

				// Return the version number
				this.VersionNumber = retVersion;
				return;
			}
		}


		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
				// assign
				this._CylinderID = TBase.AssignValue(this._CylinderID, dr["CylinderID"]);
				this._SiteID = TBase.AssignValue(this._SiteID, dr["SiteID"]);
				this._VehicleID = TBase.AssignValue(this._VehicleID, dr["VehicleID"]);
				this._DateOfLocation = TBase.AssignValue(this._DateOfLocation, dr["DateOfLocation"]);
				this._CurrentContent = TBase.AssignValue(this._CurrentContent, dr["CurrentContent"]);
			}
			catch (IndexOutOfRangeException ex)
			{
				// Columns after the missing one keep their prior values.
				MissingColumnError(DatabaseTableName, ex.Message);
				return;
			}
		}

		#endregion
	}

}
