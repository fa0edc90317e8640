using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.Common;
using Core.Exceptions;

namespace Garrora.Data
{

	/// <summary>
	/// When KeepHistory attribute is true this class provides persistent storage in the database
	/// and optimistic concurrency checking.  Optimistic concurrency checks the data to be updated
	/// has not been updated or deleted since it was read.  If it has it will raise an exception.
	/// When KeepHistory attribute is false it is always updated and deleted regardless, this is
	/// suitable for transient objects, those who are not important enough to keep all previous versions.
	/// A combined record is kept in a generic history table and individual change items are created
	/// in mirror versions of the original tables.
	/// </summary>
	public class TEngineerCompanyLink : TBase
	{
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TEngineerCompanyLink)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TEngineerCompanyLink)].FriendlyName;
		
		private int _engineerID = 0;
		private int _companyID = 0;
		
		private TContact _engineer = null;
		[GarroraCacheFlag()]
		public bool Engineer_CACHED = false;
		
		private TCompany _company = null;
		[GarroraCacheFlag()]
		public bool Company_CACHED = false;

		#region	Object Framework
		
		protected override string GetObjectFriendlyName
		{
			get { return FriendlyName; }
		}

		protected override string GetDatabaseTableName
		{
			get { return DatabaseTableName; }
		}

		#endregion
		
		#region	Field Properties
		
		public int EngineerID
		{
			get { return this._engineerID; }
			set
			{
				if (propertyChangeChecks(this, this._engineerID, value, "EngineerID"))
				{
					this._engineerID = value;
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		
		public int CompanyID
		{
			get { return this._companyID; }
			set
			{
				if (propertyChangeChecks(this, this._companyID, value, "CompanyID"))
				{
					this._companyID = value;
					afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		
		#region	Sibling Properties
		
		public TContact Engineer
		{
			get
			{
				// The flag is set only after a successful read, so a missing or inactive engineer
				// is looked up again on every access.
				if (_engineerID > 0 && !Engineer_CACHED)
				{
					try
					{
						_engineer = new TContact(_engineerID, eReadOptions.Active);
						Engineer_CACHED = true;
					}
					catch (RecordNotFoundException) {}
				}
				return _engineer;
			}
		}
		
		public TCompany Company
		{
			get
			{
				// As with Engineer, a failed lookup is not cached and is retried on each read.
				if (_companyID > 0 && !Company_CACHED)
				{
					try
					{
						_company = new TCompany(_companyID, eReadOptions.Active);
						Company_CACHED = true;
					}
					catch (RecordNotFoundException) {}
				}
				return _company;
			}
		}

		public string CompanyName
		{
			get
			{
				// Empty string when the company is missing or inactive.
				string name = "";
				if (Company != null)
					name = Company.DisplayName;
				return name;
			}
		}

		#endregion

		#region	Constructors

		public TEngineerCompanyLink() : this(-1, eReadOptions.none) {}
		public TEngineerCompanyLink(int itemID, eReadOptions opt) : base(itemID, opt) {
			_keepHistory = false;
			
			if (itemID > 0) ReadDatabase();
		}

		#endregion

		#region	Collections Members

		public static List<TEngineerCompanyLink> GetList()
		{
			// "1=1" gives the {!dad} fragment a WHERE clause; the ID-filtered lists below omit
			// {!dad}.
			return GetList<TEngineerCompanyLink>(Sql.Format("select * from {0} where 1=1 {!dad}",
															DatabaseTableName));
		}
		public static List<TEngineerCompanyLink> GetListByEngineerID(int engineerID)
		{
			return GetList<TEngineerCompanyLink>(Sql.Format("select * from {0} where EngineerID = {1}",
															DatabaseTableName, engineerID));
		}
		public static List<TEngineerCompanyLink> GetListByCompanyID(int companyID)
		{
			return GetList<TEngineerCompanyLink>(Sql.Format("select * from {0} where CompanyID = {1}",
															DatabaseTableName, companyID));
		}

		public static List<TCompany> GetCompanies(int engineerID)
		{
			// The WHERE test on EngineerCompanyLink.EngineerID drops unmatched rows, so the left
			// join acts as an inner join and only linked companies come back, once per link.
			return GetList<TCompany>(Sql.Format("select * from Company left join EngineerCompanyLink on Company.ID = EngineerCompanyLink.CompanyID where EngineerCompanyLink.EngineerID = {0}",
															engineerID));
		}

		#endregion

		#region	Delete Members
		
		protected override eDeleteMethod DeleteMethod() {return eDeleteMethod.Archive;}
		
		#endregion

		#region	Update Members

		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList cols = new ArrayList();
			int localVersionNumber = VersionNumber;

			// A draft save writes both IDs even when unchanged.
			if (this.SomethingChanged | isDraft)
			{
				cols.Add(new TBase.columnInfo("EngineerID", this.EngineerID));
				cols.Add(new TBase.columnInfo("CompanyID", this.CompanyID));
				
				ID = DoUpdate(cols, ref localVersionNumber, isDraft);
				VersionNumber = localVersionNumber;
			}
		}
		
		#endregion		
		
		#region	Load Data member

		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
				_engineerID = TBase.AssignValue(_engineerID, dr["EngineerID"]);
				_companyID = TBase.AssignValue(_companyID, dr["CompanyID"]);
			}
			catch (IndexOutOfRangeException ex) {MissingColumnError(DatabaseTableName, ex.Message);}
		}

		#endregion
	}
}
