
/*
 * Loads a customer row into read-only properties and links it to its owning company, its cover
 * contracts, its price list and the users who created and last changed it. LoadDataSpecific copies
 * each requested column from the reader into the matching property by field name.
 * BuildResultSpecific then fills the linked objects, passing the property names used by their
 * XForeignKey attributes. Computed properties such as the cover expiry dates and BasePrice read
 * those linked objects, and their XPropertyDependency attributes name what each one reads. The
 * major and minor flavour enums are parsed from stored strings on each read and key both the
 * price-list join and the default price lookup.
 */
namespace Garrora.Data.X
{
    /// <summary>
    /// Every stored property has a private setter, so values arrive only through LoadDataSpecific
    /// and BuildResultSpecific; the computed properties recalculate on every read and keep nothing
    /// between reads.
    /// </summary>
    public class XGarroraCustomer : XBase
    {
        #region "Object/Database Data Linker Members"

        /// <summary>
        /// The table name comes from the TConst.ObjectMetadata entry for GalbeZoCustomer, not for
        /// this class, so that metadata entry decides which table is read.
        /// </summary>
        protected override string GetDatabaseTableName => TConst.ObjectMetadata[typeof(GalbeZoCustomer)].DatabaseTable;

        /// <summary>
        /// This is a pipe-separated descriptor handed to the base class as one string; the
        /// instance-project class uses the same four-segment shape, so keep the separators and
        /// segment order when editing it.
        /// </summary>
        public override string GetSearchIDFieldName => "ID|(int)|GarroraCustomer|ID";

        #region "Foreign Keys"

        #region "One (singleton) X objects parenting this X object"

        #region "This XClient's XCompany"

        /// <summary>
        /// The X company who owns this XGarroraCustomer
        /// </summary>
        /// <remarks>This is the same information as eac XGarroraCustomer has a CompanyID.</remarks>
        [XForeignKey("Company", "ID", "CustomerID_INCLIK4_DB", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public XCompany Company { get; private set; }

        #endregion //This XClient's XCompany

        #region "This XGarrora Customer's XVCoverContract("

        /// <summary>
        /// This Garrora Customer's cover contract
        /// </summary>
        /// <remarks>This will be where the contract's company has the appropriate customer ID</remarks>
        [XPropertyDependency("this", "CustomerID_INCLIK4_DB")]
        [XForeignKey("VCoverContract", "CompanyID", "CustomerID_INCLIK4_DB", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public System.Collections.Generic.List<XVCoverContract> Contracts { get; private set; }

        #endregion

        #region "This X Garrora Customer's XGarroraCustomerPriceList"

        /// <summary>
        /// This client's garrora 4 price list
        /// </summary>
        /// <remarks>This will be where the <see cref="XGarroraCustomerPriceList"/> is less than or equal to this customer's active version.</remarks>
        [XPropertyDependency("this", "CustomerID_INCLIK4_DB", "ApplicationMajor", "ApplicationMinor")]
        [XForeignKey("GarroraCustomerPriceList", "Garrora4CustomerID|MajorFlavour|MinorFlavour", "CustomerID_INCLIK4_DB|ApplicationMajor|ApplicationMinor", eXReadOption.Active, eXJoinType.LEFT)]
        public XGarroraCustomerPriceList GarroraCustomerPriceList { get; private set; }

        #endregion

        /// <summary>
        /// Display name of the company who owns this customer
        /// </summary>
        [GarroraReportOptions(true, true, "Company Name")]
        [XGroupable]
        [XPropertyDependency("Company", "DisplayName")]
        public string ActualCompanyName => Company?.DisplayName ?? "";

        #endregion //One (singleton) XObjects parenting Company

        #endregion

        #region "Standard XFields"
        
        /// <remarks>This field is the same as <see cref="XCompany.Customer_ID_INCLIK4_DB" /></remarks>
        /// <remarks>This is the same information as eac XGarroraCustomer has a CompanyID.</remarks>
        [GarroraReportOptions(true, false, "CustomerID_INCLIK4_DB")]
        [XField("CustomerID_INCLIK4_DB")]
        [XGroupable]
        public int CustomerID_INCLIK4_DB { get; private set; }

        /// <summary>
        /// The XField name and the "Activated" case label in LoadDataSpecific must agree: an
        /// unmatched field name falls through the switch and leaves the property at false.
        /// </summary>
        [GarroraReportOptions(true, false, "Activated")]
        [XField("Activated")]
        [XGroupable]
        public bool Activated { get; private set; }

        /// <summary>
        /// Garrora 4 Product Code
        /// </summary>
        [GarroraReportOptions(true, false, "Product Code")]
        [XField("ProductCode")]
        public string ProductCode { get; private set; }

        /// <summary>
        /// Company name for this customer, caches the company name for performance.
        /// </summary>
        [GarroraReportOptions(true, false, "Company Name")]
        [XField("CompanyName")]
        public string CompanyName { get; private set; }

        /// <summary>
        /// Superseeding customer ID
        /// </summary>
        [GarroraReportOptions(true, false, "SupersededByID")]
        [XField("SupersededByID")]
        public int SupersededByID { get; private set; }

        /// <summary>
        /// Customer ID that has this customer ID under it
        /// </summary>
        [GarroraReportOptions(true, false, "GarroraCustomerIDGrouping")]
        [XField("GarroraCustomerIDGrouping")]
        public int GarroraCustomerIDGrouping { get; private set; }

        /// <summary>
        /// Client's Garrora 4 core version number.
        /// </summary>
        [GarroraReportOptions(true, false, "Core Version")]
        [XField("CoreVersion")]
        public string CoreVersion { get; private set; }

        /// <summary>
        /// Client's application version.
        /// </summary>
        [GarroraReportOptions(true, false, "Application Version")]
        [XField("ApplicationVersion")]
        public string ApplicationVersion { get; private set; }

        /// <summary>
        /// Major version purchased
        /// </summary>
        [GarroraReportOptions(true, false, "ApplicationMajor")]
        [XField("ApplicationMajor")]
        public string ApplicationMajorString { get; private set; }

        /// <summary>
        /// Major version purchased
        /// </summary>
        [XPropertyDependency("this", "ApplicationMajorString")]
        public Core.eMajorFlavour ApplicationMajor
        {
            // Parsed again on every read, so the price-list join and BasePrice always see the
            // current ApplicationMajorString.
            get
            {
                Core.eMajorFlavour _MajorFlavour = default;
                // The TryParse result is ignored. A null, empty or unrecognised string leaves the
                // enum at its default (zero) value. A numeric string such as "3" parses to that
                // underlying value even when no member has it. Name matching is case-sensitive.
                System.Enum.TryParse(ApplicationMajorString, out _MajorFlavour);
                return _MajorFlavour;
            }
        }

        /// <summary>
        /// Minor version purchased
        /// </summary>
        [GarroraReportOptions(true, false, "ApplicationMinor")]
        [XField("ApplicationMinor")]
        public string ApplicationMinorString { get; private set; }

        /// <summary>
        /// Minor version purchased
        /// </summary>
        [XPropertyDependency("this", "ApplicationMinorString")]
        public Core.eMinorFlavour ApplicationMinor
        {
            // Same parsing as ApplicationMajor, so blank or unknown minor strings also fall back
            // to the enum default.
            get
            {
                Core.eMinorFlavour _MinorFlavour = default;
                System.Enum.TryParse(ApplicationMinorString, out _MinorFlavour);
                return _MinorFlavour;
            }
        }

        /// <summary>
        /// Read Only version purchased
        /// </summary>
        [GarroraReportOptions(false, false, "Read Only Product")]
        [XField("RO_Product")]
        public string RO_Product { get; private set; }

        /// <summary>
        /// Read Only version  Licences
        /// </summary>
        [GarroraReportOptions(false, false, "Read Only Licences")]
        [XField("RO_Licences")]
        public string RO_Licences { get; private set; }

        /// <summary>
        /// Read Only version of Demo
        /// </summary>
        [GarroraReportOptions(false, false, "Read Only Demo")]
        [XField("RO_Demo1")]
        public bool RO_Demo1 { get; private set; }

        /// <summary>
        /// Read Only version  of Demo 2 
        /// </summary>
        [GarroraReportOptions(false, false, "Read Only Demo2")]
        [XField("RO_Demo2")]
        public bool RO_Demo2 { get; private set; }

        /// <summary>
        /// Read Only version of Minor Version
        /// </summary>
        [GarroraReportOptions(false, false, "Read Only Minor Version")]
        [XField("RO_MinorVersion")]
        public string RO_MinorVersion { get; private set; }

        /// <summary>
        /// Read Only version of Expiration Date
        /// </summary>
        [GarroraReportOptions(false, false, "Read Only Expiry Date")]
        [XField("RO_ExpirationDate")]
        public System.Nullable<System.DateTime> RO_ExpirationDate { get; private set; }

        /// <summary>
        /// Read Only version of Paid For
        /// </summary>
        [GarroraReportOptions(false, false, "Read Only Paid For")]
        [XField("RO_PaidFor")]
        public bool RO_PaidFor { get; private set; }
        #endregion

        /// <summary>
        /// Takes the first contract in list order that is not suspended, has classification 576 and
        /// has an end date. If several match, list order decides which end date is returned.
        /// Returns null when Contracts is null or nothing matches.
        /// </summary>
        [GarroraReportOptions(false, false, "Garrora Cover Expriy Date")]
        [XPropertyDependency("Contracts", "ContractSuspended", "ContractTypeClassificationID", "EndDate")]
        public System.Nullable<System.DateTime> GarroraCoverExpiryDate => Contracts?.Find(o => !o.ContractSuspended && o.ContractTypeClassificationID == 576 && o.EndDate != null)?.EndDate;

        /// <summary>
        /// Same rule as GarroraCoverExpiryDate, but selects classification 577.
        /// </summary>
        [GarroraReportOptions(false, false, "ELLATRA Cover Expriy Date")]
        [XPropertyDependency("Contracts", "ContractSuspended", "ContractTypeClassificationID", "EndDate")]
        public System.Nullable<System.DateTime> ELLATRACoverExpiryDate => Contracts?.Find(o => !o.ContractSuspended && o.ContractTypeClassificationID == 577 && o.EndDate != null)?.EndDate;

        /// <summary>
        /// Same rule again, selecting classification 1258.
        /// </summary>
        [GarroraReportOptions(false, false, "Garrora Cert Cover Expriy Date")]
        [XPropertyDependency("Contracts", "ContractSuspended", "ContractTypeClassificationID", "EndDate")]
        public System.Nullable<System.DateTime> GarroraCertCoverExpiryDate => Contracts?.Find(o => !o.ContractSuspended && o.ContractTypeClassificationID == 1258 && o.EndDate != null)?.EndDate;

        /// <summary>
        /// When the joined price list was found, its BasePrice is used. Otherwise the default list
        /// is searched for the first entry whose MajorFlavour and MinorFlavour equal the parsed
        /// enums. Because unparseable version strings become the enum defaults, a customer with
        /// blank version columns looks up the default-flavour entry.
        /// </summary>
        [GarroraReportOptions(false, false, "Garrora Customer Price List")]
        [XPropertyDependency("GarroraCustomerPriceList", "MajorFlavour", "MajorFlavour", "Garrora4CustomerID", "BasePrice")]
        public decimal BasePrice => (GarroraCustomerPriceList != null) ? (GarroraCustomerPriceList?.BasePrice ?? decimal.Zero) : (GalbeZoCustomerPriceList.GarroraCustomerPriceListDefaults.DefaultValues()?.Find(p => p.MajorFlavour == ApplicationMajor && p.MinorFlavour == ApplicationMinor)).BasePrice;

        #region "Complex X Objects"

        #region One (singleton) X objects linked to this object

        /// <summary>
        /// Left join on User.ID = ModifiedUserID that includes archived users, so an editor who has
        /// since been archived still resolves. No match leaves this null and ModifiedUserFullName
        /// empty.
        /// </summary>
        [XForeignKey("User", "ID", "ModifiedUserID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public XUser ModifiedUser { get; private set; }

        #endregion //One (singleton) XObjects parenting Company

        #endregion //Complex XObjects

        #region "Complex Display Properties"

        /// <summary>
        /// Full user name of the user that last modified this customer
        /// </summary>
        [XGroupable]
        [GarroraReportOptions(true, false, "Modified User")]
        [XPropertyDependency("ModifiedUser", "DisplayName")]
        public string ModifiedUserFullName => ModifiedUser?.DisplayName ?? "";

        /// <summary>
        /// Same join shape as ModifiedUser, keyed on AddedUserID. CreatedUserFullName falls back to
        /// "" when no user is found.
        /// </summary>
        [XForeignKey("User", "ID", "AddedUserID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public XUser CreatedUser { get; private set; }

        /// <summary>
        /// Full user name of the user that originally created this customer
        /// </summary>
        [XGroupable]
        [GarroraReportOptions(true, false, "Modified User")]
        [XPropertyDependency("CreatedUser", "DisplayName")]
        public string CreatedUserFullName => CreatedUser?.DisplayName ?? "";

        #endregion //Complex Display Properties

        #endregion //"Object/Database Data Linker Members"

        #region "General X objects functionality"

        /// <summary>
        /// Creates an instance of the search object that is suitable to search for this object
        /// </summary>
        /// <returns>An instance of the <see cref="GalbeZoCustomerSearch"/> class</returns>
        public override Garrora.Search.TSearch GetSearchObject() => (Garrora.Search.TSearch)(new Garrora.Search.GalbeZoCustomerSearch());

        /// <summary>
        /// Only the fields listed in nonXBaseFieldItems are read, each from its own ordinal, so a
        /// query that selects fewer columns leaves the other properties at their defaults.
        /// </summary>
        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr, System.Collections.Generic.List<XBase.FieldItem> nonXBaseFieldItems)
        {
            foreach (FieldItem fi in nonXBaseFieldItems)
            {
                // The switch is keyed on database field names, not property names. Any name
                // without a case is ignored silently.
                switch (fi.FieldName)
                {
                    case "CustomerID_INCLIK4_DB":
                        this.CustomerID_INCLIK4_DB = XAssignValue(this.CustomerID_INCLIK4_DB, dr[fi.Ordinal]);
                        break;

                    case "Activated":
                        this.Activated = XAssignValue(this.Activated, dr[fi.Ordinal]);
                        break;

                    case "ProductCode":
                        this.ProductCode = XAssignValue(this.ProductCode, dr[fi.Ordinal]);
                        break;

                    case "CompanyName":
                        this.CompanyName = XAssignValue(this.CompanyName, dr[fi.Ordinal]);
                        break;

                    case "SupersededByID":
                        this.SupersededByID = XAssignValue(this.SupersededByID, dr[fi.Ordinal]);
                        break;

                    case "GarroraCustomerIDGrouping":
                        this.GarroraCustomerIDGrouping = XAssignValue(this.GarroraCustomerIDGrouping, dr[fi.Ordinal]);
                        break;

                    // The column is named ApplicationMajor but the string lands in
                    // ApplicationMajorString; the enum property of that name is derived from it,
                    // not loaded.
                    case "ApplicationMajor":
                        this.ApplicationMajorString = XAssignValue(this.ApplicationMajorString, dr[fi.Ordinal]);
                        break;

                    case "ApplicationMinor":
                        this.ApplicationMinorString = XAssignValue(this.ApplicationMinorString, dr[fi.Ordinal]);
                        break;

                    case "ApplicationVersion":
                        this.ApplicationVersion = XAssignValue(this.ApplicationVersion, dr[fi.Ordinal]);
                        break;

                    case "CoreVersion":
                        this.CoreVersion = XAssignValue(this.CoreVersion, dr[fi.Ordinal]);
                        break;

                    case "RO_Product":
                        this.RO_Product = XAssignValue(this.RO_Product, dr[fi.Ordinal]);
                        break;

                    case "RO_Licences":
                        this.RO_Licences = XAssignValue(this.RO_Licences, dr[fi.Ordinal]);
                        break;

                    case "RO_Demo1":
                        this.RO_Demo1 = XAssignValue(this.RO_Demo1, dr[fi.Ordinal]);
                        break;

                    case "RO_Demo2":
                        this.RO_Demo2 = XAssignValue(this.RO_Demo2, dr[fi.Ordinal]);
                        break;

                    case "RO_MinorVersion":
                        this.RO_MinorVersion = XAssignValue(this.RO_MinorVersion, dr[fi.Ordinal]);
                        break;

                    case "RO_ExpirationDate":
                        this.RO_ExpirationDate = XAssignValue(this.RO_ExpirationDate, dr[fi.Ordinal]);
                        break;

                    case "RO_PaidFor":
                        this.RO_PaidFor = XAssignValue(this.RO_PaidFor, dr[fi.Ordinal]);
                        break;
                }
            }
        }

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // Each string must equal the name of a property carrying an XForeignKey attribute,
            // because these calls name the link to fill by its property name.
            ReadSingleton<XGarroraCustomer, XCompany>(path, stuff, "Company");
            // Contracts is a list, so it uses ReadList. The other links are single objects and use
            // ReadSingleton.
            ReadList<XGarroraCustomer, XVCoverContract>(path, stuff, "Contracts");
            ReadSingleton<XGarroraCustomer, XGarroraCustomerPriceList>(path, stuff, "GarroraCustomerPriceList");
            ReadSingleton<XGarroraCustomer, XUser>(path, stuff, "ModifiedUser");
            ReadSingleton<XGarroraCustomer, XUser>(path, stuff, "CreatedUser");
        }

        #endregion // General methods
    } // eoc XGarroraCustomer
} // eon Garrora.Data
