namespace Garrora.Search {
    /// <summary>
    /// Searchable fields for GarroraCustomer. Members of the nested Company class live in
    /// _COMPANY_Company and only resolve once GalbeZoCustomerSearch adds that join.
    /// </summary>
    public class GalbeZoCustomerField : TSearchableFieldClass
    {

        /// <summary>
        /// Also used in the join ON clause in GalbeZoCustomerSearch, so it must match the real
        /// table name.
        /// </summary>
        public const string garroraCustomerTable = "GarroraCustomer";
        public const string companyTable = "_COMPANY_Company";

		[GarroraCanFilter]
		public const string ID = "ID|(int)|GarroraCustomer|ID";
		[GarroraCanFilter]
		public const string CompanyName = "CompanyName|(string)|GarroraCustomer|CompanyName";
		[GarroraCanFilter]
		public const string ProductCode = "ProductCode|(string)|GarroraCustomer|ProductCode";
		/// <summary>
		/// The label, CustomerIDINCLIK4DB, differs from the column, CustomerID_INCLIK4_DB. The
		/// column is the one the company join matches on.
		/// </summary>
		[GarroraCanFilter]
		public const string Garrora4ID = "CustomerIDINCLIK4DB|(int)|GarroraCustomer|CustomerID_INCLIK4_DB";
		[GarroraCanFilter]
		public const string GarroraCustomerIDGrouping = "GarroraCustomerIDGrouping|(int)|GarroraCustomer|GarroraCustomerIDGrouping";
		[GarroraCanFilter]
		public const string SupersededByID = "SupersededByID|(int)|GarroraCustomer|SupersededByID";
		[GarroraCanFilter]
		public const string DateModified = "DateModified|(datetime)|GarroraCustomer|DateModified";
		[GarroraCanFilter]
		public const string ApplicationMajor = "ApplicationMajor|(string)|GarroraCustomer|ApplicationMajor";
		[GarroraCanFilter]
		public const string ApplicationMinor = "ApplicationMinor|(string)|GarroraCustomer|ApplicationMinor";

		/// <summary>
		/// Fields are grouped in this class so that IsFieldInClass can detect them and add the
		/// company join.
		/// </summary>
		public class Company
		{
			/// <summary>
			/// These use GarroraCanFilter(false, true), unlike the top-level fields, which use the
			/// default form.
			/// </summary>
			[GarroraCanFilter(false, true)]
			public const string CompanyName = "Company Name|(string)|_COMPANY_Company|CompanyName";
			[GarroraCanFilter(false, true)]
			public const string FirstName = "First Name|(string)|_COMPANY_Company|FirstName";
			[GarroraCanFilter(false, true)]
			public const string Surname = "Surname|(string)|_COMPANY_Company|Surname";
		}

        public GalbeZoCustomerField()
        {

        }

    }
}
