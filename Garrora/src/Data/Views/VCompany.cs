using Core;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data.Views
{
    /// <summary>
    /// Name-only views of a company row; each property reads through the full TCompany when one has
    /// been loaded or assigned, otherwise it returns the value copied from the list query.
    /// </summary>
    [Serializable()]

    /// <summary>
    /// This is a minimal view abstraction of a Company object
    /// </summary>
    public class VCompany : VBase
    {

		#region Cache VCompanyCache_Customer_NameOnly

		// cache these once only
		private static DateTime? VCompanyCache_Customer_NameOnly_LastModified = null;
		private static List<VCompany> _VCompanyCache_Customer_NameOnly = null;
		public static List<VCompany> VCompanyCache_Customer_NameOnly
		{
			get 
			{
				// The first read, or a read after the timestamp was lost, does a full load; later
				// reads only fetch rows modified since the newest DateModified already seen.
				if (_VCompanyCache_Customer_NameOnly == null || VCompanyCache_Customer_NameOnly_LastModified == null)
				{
					// do it all once so load
					_VCompanyCache_Customer_NameOnly = VCompany.GetList(new VCompany.eData[] { eData.CompanyName }, eCompanyTypes.CustomersOnly, out VCompanyCache_Customer_NameOnly_LastModified);
					_VCompanyCache_Customer_NameOnly.Sort( (a,b) => a.DisplayName.CompareTo(b.DisplayName));
				}
				else
				{
					// something has changed then shortcut the look up if we have already loaded
					// this just does a lax SQL search
					DateTime? newLastModified;
					string dbLastModfied = TContext.Current.DbConfig.CurrDb.FormatDateAndTimeMs(VCompanyCache_Customer_NameOnly_LastModified.Value);
					// The delta query has no customer filter, so every changed company comes back
					// and the flags below decide whether it joins or leaves this list.
					var changes = VCompany.GetList(Sql.Format($"SELECT * FROM Company WHERE [DateModified] > {dbLastModfied} {{!draft}}"), new VCompany.eData[] { VCompany.eData.CompanyName }, out newLastModified);
					// When nothing changed the query returns no rows and newLastModified stays
					// null, so the old watermark is kept rather than cleared, which would force a
					// full reload.
					if (newLastModified != null) VCompanyCache_Customer_NameOnly_LastModified = newLastModified.Value;

					bool changed = false;

					foreach (VCompany vCompany in changes)
					{
						// A company that stops being a customer is dropped here, as is one that
						// was deleted or archived.
						if ( vCompany.Deleted || vCompany.Archived || vCompany.IsCustomer == false ) 
						{
							// remove it
							_VCompanyCache_Customer_NameOnly.RemoveAll( o => o.ID == vCompany.ID );
						}
						else
						{
							// update it
							_VCompanyCache_Customer_NameOnly.RemoveAll( o => o.ID == vCompany.ID );
							// Remove-then-add keeps one entry per ID even when the company was
							// already cached, and the new entry carries the refreshed name.
							_VCompanyCache_Customer_NameOnly.Add( vCompany );
							changed = true;
						}
					}

					// Removals alone never disturb the order, so the list is re-sorted only when
					// an entry was appended at the end.
					if ( changed == true)
						_VCompanyCache_Customer_NameOnly.Sort((a, b) => a.DisplayName.CompareTo(b.DisplayName));
				}

				return (_VCompanyCache_Customer_NameOnly);
			}
		}

		#endregion
		#region Cache VCompanyCache_CustomerOther_NameOnly

		// cache these once only
		private static DateTime? VCompanyCache_CustomerOther_NameOnly_LastModified = null;
		private static List<VCompany> _VCompanyCache_CustomerOther_NameOnly = null;
		public static List<VCompany> VCompanyCache_CustomerOther_NameOnly
		{
			get 
			{
				if (_VCompanyCache_CustomerOther_NameOnly == null || VCompanyCache_CustomerOther_NameOnly_LastModified == null)
				{
					// do it all once so load
					_VCompanyCache_CustomerOther_NameOnly = VCompany.GetList(new VCompany.eData[] { eData.CompanyName }, eCompanyTypes.CustomersOther, out VCompanyCache_CustomerOther_NameOnly_LastModified);
					_VCompanyCache_CustomerOther_NameOnly.Sort( (a,b) => a.DisplayName.CompareTo(b.DisplayName));
				}
				else
				{
					// something has changed then shortcut the look up if we have already loaded
					// this just does a lax SQL search
					DateTime? newLastModified;
					string dbLastModfied = TContext.Current.DbConfig.CurrDb.FormatDateAndTimeMs(VCompanyCache_CustomerOther_NameOnly_LastModified.Value);
					var changes = VCompany.GetList(Sql.Format($"SELECT * FROM Company WHERE [DateModified] > {dbLastModfied} {{!draft}}"), new VCompany.eData[] { VCompany.eData.CompanyName }, out newLastModified);
					if (newLastModified != null) VCompanyCache_CustomerOther_NameOnly_LastModified = newLastModified.Value;

					bool changed = false;

					foreach (VCompany vCompany in changes)
					{
						// A company stays in this list while it is a customer or an other; it
						// leaves only when both flags are off.
						if (vCompany.Deleted || vCompany.Archived || ( vCompany.IsCustomer == false && vCompany.IsOther == false ))
						{
							// remove it
							_VCompanyCache_CustomerOther_NameOnly.RemoveAll(o => o.ID == vCompany.ID);
						}
						else
						{
							// update it
							_VCompanyCache_CustomerOther_NameOnly.RemoveAll(o => o.ID == vCompany.ID);
							_VCompanyCache_CustomerOther_NameOnly.Add(vCompany);
							changed = true;
						}
					}

					if (changed == true)
						_VCompanyCache_CustomerOther_NameOnly.Sort((a, b) => a.DisplayName.CompareTo(b.DisplayName));
				}
				return (_VCompanyCache_CustomerOther_NameOnly);
			}
		}

		#endregion
		#region Cache VCompanyCache_Supplier_NameOnly

		// cache these once only
		private static DateTime? VCompanyCache_Supplier_NameOnly_LastModified = null;
		private static List<VCompany> _VCompanyCache_Supplier_NameOnly = null;
		public static List<VCompany> VCompanyCache_Supplier_NameOnly
		{
			get
			{
				if (_VCompanyCache_Supplier_NameOnly == null || VCompanyCache_Supplier_NameOnly_LastModified == null)
				{
					// do it all once so load
					_VCompanyCache_Supplier_NameOnly = VCompany.GetList(new VCompany.eData[] { eData.CompanyName }, eCompanyTypes.SuppliersOnly, out VCompanyCache_Supplier_NameOnly_LastModified);
					_VCompanyCache_Supplier_NameOnly.Sort((a, b) => a.DisplayName.CompareTo(b.DisplayName));
				}
				else
				{
					// something has changed then shortcut the look up if we have already loaded
					// this just does a lax SQL search
					DateTime? newLastModified;
					string dbLastModfied = TContext.Current.DbConfig.CurrDb.FormatDateAndTimeMs(VCompanyCache_Supplier_NameOnly_LastModified.Value);
					var changes = VCompany.GetList(Sql.Format($"SELECT * FROM Company WHERE [DateModified] > {dbLastModfied} {{!draft}}"), new VCompany.eData[] { VCompany.eData.CompanyName }, out newLastModified);
					if (newLastModified != null) VCompanyCache_Supplier_NameOnly_LastModified = newLastModified.Value;

					bool changed = false;

					foreach (VCompany vCompany in changes)
					{
						// Same delta rule as the customer cache, keyed on the supplier flag.
						if (vCompany.Deleted || vCompany.Archived || vCompany.IsSupplier == false )
						{
							// remove it
							_VCompanyCache_Supplier_NameOnly.RemoveAll(o => o.ID == vCompany.ID);
						}
						else
						{
							// update it
							_VCompanyCache_Supplier_NameOnly.RemoveAll(o => o.ID == vCompany.ID);
							_VCompanyCache_Supplier_NameOnly.Add(vCompany);
							changed = true;
						}
					}

					if (changed == true)
						_VCompanyCache_Supplier_NameOnly.Sort((a, b) => a.DisplayName.CompareTo(b.DisplayName));
				}

				return (_VCompanyCache_Supplier_NameOnly);
			}
		}

		#endregion

		#region Static Cache Clearing
		/// <summary>
		/// Only the customer and supplier caches are reset; the customer-and-other cache and all
		/// three watermarks are left as they are.
		/// </summary>
		public static void ClearStaticCache()
		{
			// clear static entries
			if (_VCompanyCache_Customer_NameOnly != null) _VCompanyCache_Customer_NameOnly.Clear();
			// Setting the field to null makes the next read of the property do a full reload.
			_VCompanyCache_Customer_NameOnly = null;

			if (_VCompanyCache_Supplier_NameOnly != null) _VCompanyCache_Supplier_NameOnly.Clear();
			_VCompanyCache_Supplier_NameOnly = null;
		}
		#endregion

		#region ModifiedDate

		private DateTime _ModifiedDate;
		/// <summary>
		/// ModifiedDate from the database
		/// </summary>
		public DateTime ModifiedDate
		{
			get
			{
				if (_Company != null) return _Company.DateModified;
				return _ModifiedDate;
			}
			set { _ModifiedDate = value; }
		}

		#endregion

		#region Deleted

		private bool _Deleted;
		/// <summary>
		/// Deleted from the database
		/// </summary>
		public bool Deleted
		{
			get 
			{
				if (_Company != null) return _Company.Deleted;
				return _Deleted;
			}
			set { _Deleted = value; }
		}

		#endregion

		#region Archived

		private bool _Archived;
		/// <summary>
		/// Archived from the database
		/// </summary>
		public bool Archived
		{
			get 
			{
				if (_Company != null) return _Company.Archived;
				return _Archived;
			}
			set { _Archived = value; }
		}

		#endregion

		#region ID

		private int _ID;
		/// <summary>
		/// The unique ID for this Company.
		/// </summary>
		public override int ID
		{
			get 
			{
				if (_Company != null) return _Company.ID;
				return _ID;
			}
			set { _ID = value; }
		}

		#endregion

		#region FullNameSurnameFirst

		/// <summary>
		/// Person's Surname, Forename, Salutation
		/// </summary>
		public string FullNameSurnameFirst
		{
			get
			{
				if (_Company != null) return _Company.FullNameSurnameFirst;

                // Empty parts leave inner double spaces; Trim only removes the outer ones, so a
                // surname alone gives "Smith".
                return (Surname + " " + FirstName + " " + Salutation).Trim();
			}		
		}

        #endregion

        #region FullName

        /// <summary>
        /// Person's Salutation, Forename, Surname
        /// </summary>
        public string FullName
        {
            get
            {
				if (_Company != null) return _Company.FullName;

				return (Salutation + " " + FirstName + " " + Surname).Trim(); 
			}
        }

        #endregion

        #region DisplayName_lowercase

        /// <summary>
        /// This will return the name that is displayed for the Company.  This ia a combination of FullName and CompanyName.
        /// </summary>
        public string DisplayName_lowercase
        {
            get { return DisplayName.ToLower(); }
        }

        /// <summary>
        /// This will return the name that is displayed for the Company.  This ia a combination of FullName and CompanyName.
        /// </summary>
        public string DisplayNameFirstNameFirst
        {
            get 
            {
				if (_Company != null)
				{
					if (_Company.Type == TCompany.eCompanyType.Person) return _Company.FullName; 
					return _Company.DisplayName;
				}
				if (RecordType == TCompany.eCompanyType.Person) return FullName; 
                return CompanyName;
			}
		}

        #endregion

        #region DisplayName

        /// <summary>
        /// This will return the name that is displayed for the Company.  This ia a combination of FullName and CompanyName.
        /// </summary>
        public string DisplayName
		{
			get 
			{
				if (_Company != null)
				{
					// Personal records sort surname first, so the cached lists order people by
					// surname and companies by company name.
					if (_Company.Type == TCompany.eCompanyType.Person) return _Company.FullNameSurnameFirst ?? string.Empty;
					return _Company.DisplayName ?? string.Empty; 
				}
				if (RecordType == TCompany.eCompanyType.Person) return FullNameSurnameFirst ?? string.Empty;
				return CompanyName ?? string.Empty;
			}
		}

		#endregion

		#region RecordType

		/// <summary>
		/// The Record Type of this Company
		/// </summary>
		private TCompany.eCompanyType _RecordType;
		public TCompany.eCompanyType RecordType
		{
			get 
			{
				if (_Company != null) return _Company.Type;
				return _RecordType;
			}
			set { _RecordType = value; }
		}

        #endregion

        #region AccountManagerID

        /// <summary>
        /// This is the ID of the company that is the main account manager
        /// </summary>
        private int _AccountManagerID;
		public int AccountManagerID
		{
			get 
			{
				if (_Company != null) return _Company.AccountManagerID;
				return _AccountManagerID;
			}
			set { _AccountManagerID = value; }
		}

        #endregion

        #region CompanyName

        /// <summary>
        /// company name of this company instance
        /// </summary>
        private string _CompanyName;
        public string CompanyName
        {
            get
            {
				if (_Company != null)
				{
					if (_Company.CompanyName == null) return "";
					return _Company.CompanyName;
				}
				if (_CompanyName == null) return "";
                return _CompanyName;
            }
            set
            {
                _CompanyName = value;
            }
        }

        #endregion

        #region AccountCode

        public string AccountCode
        {
            get
			{
                // A company flagged as both customer and supplier shows its customer code. The
                // backing field is read directly, so with a loaded TCompany this value comes from
                // the list query until one of the code getters has been called.
                if (IsCustomer == true) return _CustomerAccountCode;

                if (IsSupplier == true) return _SupplerAccountCode;

                return "";
            }
        }

        #endregion

        #region CustomerAccountCode

        /// <summary>
        /// _CustomerAccountCode
        /// </summary>
        private string _CustomerAccountCode;
        public string CustomerAccountCode
        {
            get
            {
				// This getter copies the loaded company's code into the backing field, which then
				// also changes AccountCode.
				if (_Company != null) _CustomerAccountCode = _Company.CustomerAccountCode;
				return _CustomerAccountCode;
            }
            set
            {
                _CustomerAccountCode = value;
            }
        }

        #endregion

        #region SupplierAccountCode

        /// <summary>
        /// SupplierAccountCode
        /// </summary>
        private string _SupplerAccountCode;
        public string SupplierAccountCode
        {
            get
			{
				if (_Company != null) _SupplerAccountCode = _Company.SupplierAccountCode;
				return _SupplerAccountCode;
            }
            set
            {
                _SupplerAccountCode = value;
            }
        }

        #endregion

        #region Salutation

        /// <summary>
        /// Person's salutayion
        /// </summary>
        private string _Salutation;
        public string Salutation
        {
            get
            {
				if (_Company != null) return _Company.Salutation;
				return _Salutation;
            }
            set { _Salutation = value; }
        }

        #endregion

        #region FirstName

        /// <summary>
        /// Person's first name if any
        /// </summary>
        private string _FirstName;
		public string FirstName
		{
			get
			{
				if (_Company != null) return _Company.FirstName;
				return _FirstName;
			}
			set { _FirstName = value; }
		}

        #endregion

        #region Surname

        /// <summary>
        /// Person's surname if any
        /// </summary>
        private string _Surname;
		public string Surname
		{
			get
			{
				if (_Company != null) return _Company.Surname;
				return _Surname;
			}
			set { _Surname = value; }
		}

		#endregion

		#region IsCustomer

		/// <summary>
		/// flag indicating a customer
		/// </summary>
		private bool _IsCustomer;
		public bool IsCustomer
		{
			get
			{
				if (_Company != null) return _Company.Customer;
				return _IsCustomer;
			}
			set { _IsCustomer = value; }
		}


		#endregion

		#region IsSupplier

		/// <summary>
		/// flag indicating a supplier
		/// </summary>
		private bool _IsSupplier;
		public bool IsSupplier
		{
			get
			{
				if (_Company != null) return _Company.Supplier;
				return _IsSupplier;
			}
			set { _IsSupplier = value; }
		}


		#endregion

		#region IsOther

		/// <summary>
		/// flag indicating another company type
		/// </summary>
		private bool _IsOther;
		public bool IsOther
		{
			get
			{
				if (_Company != null) return _Company.Other;
				return _IsOther;
			}
			set { _IsOther = value; }
		}


		#endregion

		#region Address Fields

		#region Postcode

		/// <summary>
		/// Address postcode if loaded
		/// </summary>
		private string _Postcode;
		public string Postcode
		{
			get
			{
				if (_Company != null && _Company.MainAddress != null) return _Company.MainAddress.Postcode;
				return _Postcode;
			}
			set { _Postcode = value; }
		}

		#endregion

		#region Address

		/// <summary>
		/// Address as an encapsulation
		/// </summary>
		private TAddress _Address;
		public TAddress Address
		{
			get
			{
				if (_Company != null && _Company.MainAddress != null) return _Company.MainAddress;
				return _Address;
			}
			set { _Address = value; }
		}

		#endregion

		#endregion

		#region Instantiated Company

		/// <summary>
		/// Gets a value indicating whether this instance has instantiated company.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance has instantiated company; otherwise, <c>false</c>.
		/// </value>
		public bool HasInstantiatedCompany
		{
			get
			{
				return _Company != null;
			}
		}

		[GarroraCacheFlag]
		public bool Company_CACHED = false;

		private TCompany _Company;
		public TCompany Company
		{
			get
			{
				// Lazy load. A missing record or an ID of 0 or less leaves null, and the flag
				// stops a second lookup for the same instance.
				if (Company_CACHED == false) 
				{
					_Company = null;
					try
					{
						// Archived records are read as well, so an archived company's view can
						// still load its full object.
						if (ID > 0) _Company = new TCompany(ID, TCompany.eReadOptions.Archived);
					}
					catch (Core.Exceptions.RecordNotFoundException)
					{

					}
					Company_CACHED = true;
				}
				return _Company;
			}
            set
            {
				// Assigning null also marks the cache as filled, so no database load will follow.
				Company_CACHED = true;
				_Company = value;
            }
        }

        #endregion

        #region GetList Functions

        #region eCompanyTypes enumeration

        /// <summary>
        /// This denotes the type of company records to select
        /// </summary>
        public enum eCompanyTypes
        {
            /// <summary>
            /// Select all company types
            /// </summary>
            ALL = 0,
            /// <summary>
            /// Select customers only
            /// </summary>
            CustomersOnly = 1,
            /// <summary>
            /// Select Suppliers only
            /// </summary>
            SuppliersOnly = 2,
			/// <summary>
			/// Select Customer and Others only
			/// </summary>
			CustomersOther = 3,
			/// <summary>
			/// Select Suppliers and Others only
			/// </summary>
			SuppliersOther = 4,
		}

        #endregion

        #region eData enumeration

        /// <summary>
        /// This denotes the data to load into each company view
        /// </summary>
        public enum eData
        {
            /// <summary>
            /// Company name, person name parts and company type flags
            /// </summary>
            CompanyName = 0,
            /// <summary>
            /// Postcode of the main address
            /// </summary>
            Postcode = 1,
            /// <summary>
            /// Account manager ID
            /// </summary>
            AccountManagerID = 2,
            /// <summary>
            /// The whole main address
            /// </summary>
            MainAddress = 3,
            /// <summary>
            /// Customer and supplier account codes
            /// </summary>
            AccountCode = 4,
        }

        #endregion

        /// <summary>
        /// Returns a list of company objects.  Populating only with the data that's required.  This overload lists all company types.
        /// </summary>
        /// <param name="selectedData">A list of the data to return</param>
        /// <returns>A list of company objects</returns>
        public static List<VCompany> GetList(eData[] selectedData)
        {
			return GetList(selectedData, eCompanyTypes.ALL, out DateTime? dummy);
		}

		/// <summary>
		/// Returns a list of company objects.  Populating only with the data that's required.
		/// </summary>
		/// <param name="selectedData">A list of the data to return</param>
		/// <param name="companyTypes">The type of company to list</param>
		/// <returns>A list of company objects</returns>
		public static List<VCompany> GetList(eData[] selectedData, eCompanyTypes companyTypes)
		{
			return GetList(selectedData, companyTypes, out DateTime? dummy);
		}

        /// <summary>
        /// whereSQL is placed unescaped inside brackets and ANDed with the not-deleted,
        /// not-archived, non-draft and non-queued filters; null or empty means no extra filter.
        /// </summary>
        public static List<VCompany> GetListForCRMCompanyList(string whereSQL)
        {
            var sql = "SELECT _Company.ID, _Company.CompanyName, _Company.Deleted, _Company.Archived, _Company.DateModified, _Company.RecordType,";
            sql += " _Company.FirstName, _Company.Surname, _Company.Salutation, _Company.Customer, _Company.Supplier, _Company.Other, _Company.CustomerAccountCode, _Company.SupplierAccountCode,";
            sql += " [_Address].[Postcode] AS [PRELOAD_ADDRESS_Postcode] FROM ";
            sql += " (SELECT [ID],[CompanyName], [Deleted], [Archived],[DateModified],[RecordType],[FirstName],[Surname], [Salutation], [Customer], [Supplier], [Other], [CustomerAccountCode], [SupplierAccountCode]";
            sql += " FROM [Company] WHERE";

            // used for searching keywords
            if (!string.IsNullOrEmpty(whereSQL)) sql += $" ({whereSQL}) AND";

            sql += $" ([Company].[deleted] = 0 and [Company].[archived] = 0 and [Company].[__draft] = 0 ";
            sql += " and ([Company].[queued] = 0 or [Company].[queued] is null))) _Company";

            // The address join keeps only a main, current, live address, and also accepts nulls in
            // those columns so that older rows still match.
            sql += " LEFT JOIN (SELECT Postcode,ForeignID FROM [Address] WHERE  ([deleted] = 0 or [deleted] is null) and ([archived] = 0 or [archived] is null)";
            sql += " and ([__draft] = 0 or [__draft] is null) AND [ForeignTable]='[Company]' AND ([MainAddress]=1 OR [MainAddress] is NULL) AND ([CurrentVersion]=1 OR [CurrentVersion] is NULL)) ";
            sql += " _Address ON ([_Address].[ForeignID]=[_Company].[ID])";

            sql = Sql.Format(sql, true, TCompany.DatabaseTableName, TCompany.DatabaseTableName);

            var selectedData = new eData[] { eData.CompanyName, eData.Postcode, eData.AccountCode };
            return GetList(sql, selectedData, out DateTime? lastModified);
        }

        /// <summary>
        /// Returns a list of company objects.  Populating only with the data that's required.
        /// </summary>
        /// <param name="selectedData">A list of the data to return</param>
        /// <param name="companyTypes">The type of company to list</param>
        /// <returns>A list of company objects</returns>
        private static List<VCompany> GetList( eData[] selectedData, eCompanyTypes companyTypes, out DateTime? MaxLastModifiedDate)
        {
			string SQL;

			string where_draft_deleted_arc = Sql.Format(@" and ([Address].[deleted] = {false} or [Address].[deleted] is null) and ([Address].[archived] = {false} or [Address].[archived] is null) and ([Address].[__draft] = {false} or [Address].[__draft] is null)");

			// add dad
			string dad = Sql.Format("{!dad}", true, TCompany.DatabaseTableName);


            // MainAddress takes priority over Postcode because its select already includes the
            // postcode alias.
            if (new List<eData>(selectedData).Contains(eData.MainAddress))
            {
                // With MainAddress
                SQL = "SELECT DISTINCT Company.*, [Address].[Line1] AS [PRELOAD_ADDRESS_Line1],"
                    + " [Address].[Line2] AS [PRELOAD_ADDRESS_Line2],"
                    + " [Address].[Line3] AS [PRELOAD_ADDRESS_Line3],"
                    + " [Address].[Town] AS [PRELOAD_ADDRESS_Town],"
                    + " [Address].[County] AS [PRELOAD_ADDRESS_County],"
                    + " [Address].[Postcode] AS [PRELOAD_ADDRESS_Postcode],"
                    + " [Address].[CountryCode] AS [PRELOAD_ADDRESS_CountryCode]"
                    + " FROM {0} LEFT JOIN [Address] ON "
                    + "([Address].[ForeignID]=[Company].[ID] AND [Address].[ForeignTable]='" + TCompany.DatabaseTableName + "' AND ([Address].[MainAddress]={true} OR [Address].[MainAddress] is NULL) AND ([Address].[CurrentVersion]={true} OR [Address].[CurrentVersion] is NULL)) WHERE 1=1 " + dad + " " + where_draft_deleted_arc;
            }
			else if (new List<eData>(selectedData).Contains(eData.Postcode))
            {
                // With MainAddress
                SQL = "SELECT DISTINCT Company.*, [Address].[Postcode] AS [PRELOAD_ADDRESS_Postcode]"
                    + " FROM {0} LEFT JOIN [Address] ON "
                    + "([Address].[ForeignID]=[Company].[ID] AND [Address].[ForeignTable]='" + TCompany.DatabaseTableName + "' AND ([Address].[MainAddress]={true} OR [Address].[MainAddress] is NULL) AND ([Address].[CurrentVersion]={true} OR [Address].[CurrentVersion] is NULL)) WHERE 1=1 " + dad + " " + where_draft_deleted_arc;
            }
            else
            {
                // Without MainAddress
                SQL = "SELECT * FROM {0} WHERE 1=1 " + dad;
            }

            // ALL adds no type filter.
            if (companyTypes == eCompanyTypes.CustomersOnly)
            {
                SQL += " AND [Company].[Customer]={true} ";
            }
            else if (companyTypes == eCompanyTypes.SuppliersOnly)
            {
                SQL += " AND [Company].[Supplier]={true} ";
            }
			else if (companyTypes == eCompanyTypes.CustomersOther)
			{
				SQL += " AND ([Company].[Customer]={true} or [Company].[Other]={true}) ";
			}
			else if (companyTypes == eCompanyTypes.SuppliersOther)
			{
				SQL += " AND ([Company].[Supplier]={true} or [Company].[Other]={true}) ";
			}

			// format this statement
			SQL = Sql.Format(SQL, true, TCompany.DatabaseTableName, TCompany.DatabaseTableName );

			return GetList(SQL, selectedData, out MaxLastModifiedDate);
        }

        private static List<VCompany> GetList(string SQL, eData[] selectedData, out DateTime? MaxLastModifiedDate)
        {
            // Stays null when the query returns no rows, which the cache getters rely on.
            MaxLastModifiedDate = null;

            List<eData> selectedList = new List<eData>(selectedData);
            List<VCompany> dataList = null;
            TSuperBase.DbContainer dbDb = new TSuperBase.DbContainer();
            try
            {
				// start the loading process
				dbDb = GetListStart(SQL);
				dataList = new List<VCompany>();
                // A null reader gives an empty list rather than null.
                if (dbDb.dataReader == null) return dataList;
                
                // The address join can give one company several rows; only the first row for an ID
                // is kept, and this depends on rows for the same ID arriving next to each other.
                var currId = -1;

                while (dbDb.dataReader.Read())
                {
                    VCompany data = new VCompany();
                    DbDataReader reader = dbDb.dataReader;
                    data.ID = AssignValue(data.ID, reader["ID"]);

                    if (data.ID == currId)
                    	continue;

                    currId = data.ID;

                    data.Deleted = AssignValue(data.Deleted, reader["Deleted"]);
                    data.Archived = AssignValue(data.Archived, reader["Archived"]);
                    data.ModifiedDate = AssignValue(data.ModifiedDate, reader["DateModified"]);

                    // Keeps the largest DateModified seen, e.g. rows dated 10:00, 10:05 and 10:02
                    // leave 10:05 as the watermark for the next delta read.
                    if (MaxLastModifiedDate.HasValue)
                    {
                        if (MaxLastModifiedDate.Value < data.ModifiedDate)
                        {
                            MaxLastModifiedDate = data.ModifiedDate;
                        }
                    }
                    else
                    {
                        MaxLastModifiedDate = data.ModifiedDate;
                    }

					if (selectedList.Contains(eData.CompanyName))
					{
						var temp = "";

						// RecordType is stored as text and turned into the enum here.
						temp = AssignValue(temp, reader["RecordType"]);
						data.RecordType = TCompany.GetCompanyType(temp);
						data.CompanyName = AssignValue(data.CompanyName, reader["CompanyName"]);
						data.FirstName = AssignValue(data.FirstName, reader["FirstName"]);
						data.Surname = AssignValue(data.Surname, reader["Surname"]);
						data.Salutation = AssignValue(data.Salutation, reader["Salutation"]);

						data.IsCustomer = AssignValue(data.IsCustomer, reader["Customer"]);
						data.IsSupplier = AssignValue(data.IsSupplier, reader["Supplier"]);
						data.IsOther = AssignValue(data.IsOther, reader["Other"]);
					}
					if (selectedList.Contains(eData.AccountManagerID))
					{
						// The CRM query and the address queries select Company.* or named columns;
						// AccountManagerID must be a column in the result or this read throws.
						data.AccountManagerID = AssignValue(data.AccountManagerID, reader["AccountManagerID"]);
					}
                    if (selectedList.Contains(eData.Postcode))
                    {
                        data.Postcode = AssignValue(data.Postcode, reader["PRELOAD_ADDRESS_Postcode"]);
                    }
                    if (selectedList.Contains(eData.MainAddress))
                    {
                        data.Address = new TAddress();
                        data.Address.Line1 = AssignValue(data.Address.Line1, reader["PRELOAD_ADDRESS_Line1"]);
                        data.Address.Line2 = AssignValue(data.Address.Line2, reader["PRELOAD_ADDRESS_Line2"]);
                        data.Address.Line3 = AssignValue(data.Address.Line3, reader["PRELOAD_ADDRESS_Line3"]);
                        data.Address.Town = AssignValue(data.Address.Town, reader["PRELOAD_ADDRESS_Town"]);
                        data.Address.County = AssignValue(data.Address.County, reader["PRELOAD_ADDRESS_County"]);
                        data.Address.Postcode = AssignValue(data.Address.Postcode, reader["PRELOAD_ADDRESS_Postcode"]);
                        data.Address.CountryCode = AssignValue(data.Address.CountryCode, reader["PRELOAD_ADDRESS_CountryCode"]);
                    }
					// if we want account code
					if (selectedList.Contains(eData.AccountCode))
					{
						data.CustomerAccountCode = AssignValue(data.CustomerAccountCode, reader["CustomerAccountCode"]);
						data.SupplierAccountCode = AssignValue(data.SupplierAccountCode, reader["SupplierAccountCode"]);
					}

					dataList.Add(data);
                }
            }
            finally
            {
                // End the loading process.
                GetListEnd(dbDb);
            }
            return dataList;
        }

        #endregion

        #region GetSearchListSQL

        /// <summary>
        /// This will build a list of records from the database given a sql string
        /// It is always assumed that these records are not in any draft mode and as such not deleted
        /// and not archived.
        /// The ID must be the first value in the SQL string whether it is distinct or not
        /// </summary>
        /// <param name="SQL"></param>
        /// <param name="selectedData"></param>
        /// <returns></returns>
        public static List<TSuperBase> GetSearchListSQL(string SQL, eData[] selectedData)
        {
            List<TSuperBase> returnList = new List<TSuperBase>();

            // The SQL has to supply every column needed by selectedData, with ID as the key,
            // because GetList reads the columns by name.
            foreach (VCompany o in GetList(SQL, selectedData, out DateTime? MaxLastModifiedDate))
            {
                returnList.Add(o);
            }

            return returnList;
        }


        #endregion

        #region ToString

        /// <summary>
        /// Overrides the ToString function to return the Company Name
        /// </summary>
        /// <returns>Company Name</returns>
        public override string ToString()
        {
            return CompanyName;
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Sets all data members to null.  This will also Dispose any encapsulated objects if any are contained within this instance.
        /// </summary>
        public override void Dispose()
        {
            // The loaded company is disposed as well, so a TCompany obtained from this view cannot
            // be used after Dispose.
            if (_Address != null) _Address.Dispose();
			if (_Company != null) _Company.Dispose();

            _FirstName = null;
            _Postcode = null;
            _Salutation = null;
            _Surname = null;
            _CompanyName = null;
            
            base.Dispose();
        }

        #endregion
    }
}
