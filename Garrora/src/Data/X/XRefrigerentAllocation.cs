/*
 * Exposes one refrigerant allocation record (an amount moved between an origin and a destination)
 * as a read-only row for reports and searches. LoadDataSpecific copies the plain columns from a
 * data reader, and BuildResultSpecific attaches the joined objects named by the XForeignKey
 * properties. The remaining properties derive display text from those two sources, choosing
 * between the joined objects and per-row lookups according to DatabaseType. The
 * XPropertyDependency attributes list, for each derived property, the fields or joined objects its
 * getter reads. Two derived strings are cached after their first read, so both loading steps must
 * finish before any property is read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using Garrora.Interfaces;
using Garrora.ReportClasses;
using Garrora.Search;

namespace Garrora.Data.X
{
	/// <summary>
	/// Report and search model for allocation rows; the XBase base class drives loading, and this
	/// class supplies the field mapping, the joins and the derived text.
	/// </summary>
	public class XRefrigerentAllocation : XBase, IRefrigerentAllocation
	{
		/// <summary>
		/// Takes the table name from the shared metadata entry for TRefrigerentAllocation rather
		/// than from a literal here.
		/// </summary>
		protected override string GetDatabaseTableName
		{
			get { return TConst.ObjectMetadata[typeof (TRefrigerentAllocation)].DatabaseTable; }
		}

		/// <summary>
		/// Label shown as origin or destination text when an InitialCharge row has no joined
		/// cylinder, system or company.
		/// </summary>
		private const string InititalCharge = "Pre Charged";

		/// <summary>
		/// Backing value for TransactionGroupingTypeString; it is only meaningful once the _CACHED
		/// flag below is true.
		/// </summary>
		private string _TransactionGroupingTypeString;
		/// <summary>
		/// Set once the grouping label has been built; nothing here resets it, so the label stays
		/// fixed for the life of the object.
		/// </summary>
		private bool TransactionGroupingTypeString_CACHED;

		public override TSearch GetSearchObject()
		{
			return new RefrigerentAllocationSearch();
		}

		/// <summary>
		/// Passes this concrete type to the generic XBase.RunReport so the base can reflect over
		/// this class's attributes.
		/// </summary>
		public override IList RunReport(TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
		{
			return XBase.RunReport<XRefrigerentAllocation>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
		}

		[XField("Amount")]
		public decimal Amount { get; private set; }

		/// <summary>
		/// Absolute value of Amount, so removals stored as negatives still show as positive
		/// kilograms; for example -2.5 gives 2.5 and 3 gives 3.
		/// </summary>
		[XField("Amount")]
		[XPropertyDependency("this", "Amount")]
		[GarroraReportOptions(true, true, "Amount (kg)")]
		public decimal AmountPositive
		{
			get
			{
				if (this.Amount < 0)
					return this.Amount * -1;
				return this.Amount;
			}
		}

		/// <summary>
		/// Null when no refrigerant type was joined, so callers can tell a missing type apart from
		/// a colour value of 0.
		/// </summary>
		[XPropertyDependency("RefrigerentType", "Colour")]
		public int? RefrigerentTypeColour
		{
			get
			{
				return RefrigerentType != null ? (int?) RefrigerentType.Colour : null;
			}
		}

		/// <summary>
		/// A LEFT join, so an allocation whose RefrigerentTypeID matches no type still loads, with
		/// this property left null.
		/// </summary>
		[XForeignKey("RefrigerentType", "ID", "RefrigerentTypeID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
		public XRefirgerentType RefrigerentType { get; private set; }

		/// <summary>
		/// Falls back to the literal "unknown" when no type was joined, unlike most other text
		/// properties here, which fall back to "".
		/// </summary>
		[XPropertyDependency("RefrigerentType", "Description")]
		[GarroraReportOptions(true, true, "Refrigerant")]
		public string RefrigerentTypeDescription
		{
			get { return RefrigerentType != null ? RefrigerentType.Description : "unknown"; }
		}

		[XField("Commited")]
		public bool Commited { get; private set; }

		[XField("RefrigerentTypeID")]
		public int RefrigerentTypeID { get; private set; }

		[XPropertyDependency("this", "TransactionType")]
		public string TransactionTypeString
		{
			get { return TransactionType.ToString(); }
		}

		/// <summary>
		/// Works from the origin and destination table tags, not from TransactionType, and returns
		/// null when neither side is a system or a cylinder.
		/// </summary>
		[XPropertyDependency("this", "OriginTable", "DestinationTable", "TransactionGroupingType")]
		[GarroraReportOptions(true, true, "Addition/Removal")]
		public TRefrigerentAllocation.eTransactionType? AdditionOrRemoval
		{
			get
			{
				// A system on either side decides first
				if (OriginTable == "[RefrigerationSystem]") return TRefrigerentAllocation.eTransactionType.Addition;
				// Checked before either cylinder test. For example, OriginTable "[Cylinder]" with
				// DestinationTable "[RefrigerationSystem]" gives Removal, because the destination
				// system wins over the origin cylinder.
				if (DestinationTable == "[RefrigerationSystem]") return TRefrigerentAllocation.eTransactionType.Removal;
				// Otherwise a cylinder (pre charged type transfer) decides
				if (OriginTable == "[Cylinder]") return TRefrigerentAllocation.eTransactionType.Addition;
				if (DestinationTable == "[Cylinder]") return TRefrigerentAllocation.eTransactionType.Removal;
				// Insufficient information
				return null;
			}
		}

		[XField("TransactionType")]
		public TRefrigerentAllocation.eTransactionType TransactionType { get; private set; }

		/// <summary>
		/// Builds the "Log Type" text on first read, starting from FormatEnum of the grouping type
		/// and then replacing it for three special cases.
		/// </summary>
		[XPropertyDependency("this", "TransactionGroupingType")]
		[GarroraReportOptions(true, true, "Log Type")]
		public string TransactionGroupingTypeString
		{
			get
			{
				// The label depends on DestinationCylinder and OriginCylinder, which
				// BuildResultSpecific fills in. A read before that step would cache a value built
				// without those joins.
				if (!TransactionGroupingTypeString_CACHED)
				{
					_TransactionGroupingTypeString = XRefrigerentAllocation.FormatEnum(TransactionGroupingType);

					// InitialCharge becomes "Cylinder Setup" only when both cylinders are present.
					// An InitialCharge row with only one cylinder keeps the spaced enum name, for
					// example "Initial Charge".
					if (TransactionGroupingType == TRefrigerentAllocation.eTransactionGroupingType.InitialCharge && DestinationCylinder != null && OriginCylinder != null)
					{
						_TransactionGroupingTypeString = string.Format("Cylinder Setup");
					}
					else if (TransactionGroupingType == TRefrigerentAllocation.eTransactionGroupingType.Correction)
					{
						// Adds the spaced correction reason, so a reason named, say, MeterError
						// would read "Correction (Meter Error)".
						_TransactionGroupingTypeString = string.Format("Correction ({0})", FormatEnum(CorrectionReason));
					}
					else if (TransactionGroupingType == TRefrigerentAllocation.eTransactionGroupingType.Simple)
					{
						_TransactionGroupingTypeString = "F-Gas Log";
					}

					TransactionGroupingTypeString_CACHED = true;
				}
				return _TransactionGroupingTypeString;
			}
		}

		[XField("CorrectionReason")]
		public TRefrigerentAllocation.eCorrectionReason CorrectionReason { get; private set; }

		[XField("TransactionGroupingType")]
		public TRefrigerentAllocation.eTransactionGroupingType TransactionGroupingType { get; private set; }

		/// <summary>
		/// Free-text notes, passed through unchanged from the AllocationNotes column.
		/// </summary>
		[GarroraReportOptions(true, true, "Notes")]
		[XField("AllocationNotes")]
		public string AllocationNotes { get; private set; }

		[XField("TransactionGUID")]
		public string TransactionGUID { get; private set; }

		[GarroraReportOptions(true, true, "Date")]
		[XField("AllocationDate")]
		public DateTime AllocationDate { get; private set; }

		[XField("DestinationID")]
		public int DestinationID { get; private set; }

		[XField("DestinationTable")]
		public string DestinationTable { get; private set; }

		[XField("OriginID")]
		public int OriginID { get; private set; }

		[XField("OriginTable")]
		public string OriginTable { get; private set; }

		[GarroraReportOptions(true, true, "Engineer Name")]
		[XPropertyDependency("Engineer", "FullName")]
		public string EngineerName
		{
			get { return Engineer != null ? Engineer.FullName : ""; }
		}

		[XForeignKey("Contact", "ID", "EngineerID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
		public XContact Engineer { get; private set; }

		/// <summary>
		/// Filled by the base class as a precached value rather than from a column; it picks
		/// between the SQL Server and Access branches in the description getters below.
		/// </summary>
		[XSpecialPrecachedObject(eXPrecachedSpecialType.DatabaseType)]
		public Core.eDatabaseType DatabaseType { get; internal set; }

		/// <summary>
		/// Puts the type word before the description because the format arguments are swapped. An
		/// Addition into a cylinder described "C1" gives "From Cylinder C1". Every other
		/// transaction type uses "To". When no destination object was joined, the type is "" and
		/// the result has a double space.
		/// </summary>
		public string DestinationFriendlyDescription
		{
			get
			{
				return this.TransactionType == TRefrigerentAllocation.eTransactionType.Addition ? string.Format("From {1} {0}", DestinationDescription, DestinationType) : string.Format("To {1} {0}", DestinationDescription, DestinationType);
			}
		}

		/// <summary>
		/// SiteAddress and Vehicle share LocationID/LocationForeignTable. The literal WhatIAm tag
		/// added to each join is paired with LocationForeignTable, so the row's table tag decides
		/// which of the two can match.
		/// </summary>
		[XForeignKey("Address", "ID|WhatIAm", "LocationID|LocationForeignTable", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, ", '[Address]' AS [WhatIAm]")]
		public XAddress SiteAddress { get; private set; }

		[XForeignKey("Vehicle", "ID|WhatIAm", "LocationID|LocationForeignTable", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, ", '[Vehicle]' AS [WhatIAm]")]
		public XVehicle Vehicle { get; private set; }

		/// <summary>
		/// Its dependencies are declared only for SQL Server, because only that branch reads the
		/// joined SiteAddress and Vehicle.
		/// </summary>
		[GarroraReportOptions(true, false, "Cylinder Location/Vehicle")]
		[XPropertyDependency(Core.eDatabaseType.SQLServer, "SiteAddress", "DescriptionAndAddressOneLine")]
		[XPropertyDependency(Core.eDatabaseType.SQLServer, "Vehicle", "VehicleDescription")]
		public string LocationDescription
		{
			get
			{
				// On SQL Server the joined objects are used: the site address takes precedence,
				// then the vehicle, and "-" is returned when neither joined.
				if (DatabaseType == Core.eDatabaseType.SQLServer)
				{
					string locationDescription = "-";
					if (this.SiteAddress != null)
					{
						locationDescription = SiteAddress.DescriptionAndAddressOneLine;

					}
					else if (this.Vehicle != null)
					{
						locationDescription = Vehicle.VehicleDescription;
					}
					return locationDescription;
				}
				else
				{
					// On other database types each read builds a new TVehicle or TAddress from
					// LocationID, including archived records. Any exception, or a table tag
					// matching neither, yields "".
					try
					{
						if (this.LocationForeignTable == TVehicle.DatabaseTableName)
							return new TVehicle(this.LocationID, TVehicle.eReadOptions.Archived).VehicleDiplay;
						else if (this.LocationForeignTable == TAddress.DatabaseTableName)
							return new TAddress(this.LocationID, TAddress.eReadOptions.Archived).DescriptionAndAddressOneLine;
					}
					catch
					{
						return "";
					}
					return "";
				}
			}
		}

		/// <summary>
		/// Checks the company first, then the cylinder, then the system. The description getters
		/// check the cylinder first, so the two can disagree if more than one join is filled.
		/// </summary>
		private string DestinationType
		{
			get
			{
				if (DestinationCompany != null)
					return "Supplier";
				else if (DestinationCylinder != null)
					return "Cylinder";
                else if (DestinationSystem != null)
					return "System";
				else
					return "";
			}
		}

		/// <summary>
		/// The report labels on the Origin properties say "To" and those on the Destination
		/// properties say "From"; the column captions follow these strings, not the property names.
		/// </summary>
		[XPropertyDependency("OriginCylinder", "SerialNumber")]
		[GarroraReportOptions(true, false, "To Cylinder (Serial)")]
		public string OriginCylinderSerial
		{
			get { return OriginCylinder != null ? OriginCylinder.SerialNumber : ""; }
		}

		[XPropertyDependency("OriginCylinder", "Description")]
		[GarroraReportOptions(true, false, "To Cylinder")]
		public string OriginCylinderDescription
		{
			get { return OriginCylinder != null ? OriginCylinder.Description : ""; }
		}

		/// <summary>
		/// Uses the company's DisplayName, while OriginDescription below uses CompanyName for the
		/// same joined object.
		/// </summary>
		[XPropertyDependency("OriginCompany", "DisplayName")]
		[GarroraReportOptions(true, false, "To Supplier")]
		public string OriginCompanyName
		{
			get { return OriginCompany != null ? OriginCompany.DisplayName : ""; }
		}

		[XPropertyDependency("OriginSystem", "Description")]
		[GarroraReportOptions(true, false, "To System")]
		public string OriginSystemDescription
		{
			get { return OriginSystem != null ? OriginSystem.Description : ""; }
		}

		/// <summary>
		/// Prefers the origin system's customer and falls back to the destination system's. With no
		/// system on either side, the result is string.Empty.
		/// </summary>
		[XPropertyDependency("this", "OriginSystemCustomer", "DestinationSystemCustomer")]
		[GarroraReportOptions(true, true, "Customer")]
		public string Customer
		{
			// IsNullOrEmpty is the test, so an origin system whose CompanyName is empty also falls
			// through to the destination.
			get { return string.IsNullOrEmpty(OriginSystemCustomer) ? DestinationSystemCustomer: OriginSystemCustomer; }
		}

		[XPropertyDependency("this", "OriginSystemSiteAddress", "DestinationSystemSiteAddress")]
		[GarroraReportOptions(true, true, "System Site Address")]
		public string SystemSiteAddress
		{
			get { return string.IsNullOrEmpty(OriginSystemSiteAddress) ? DestinationSystemSiteAddress : OriginSystemSiteAddress; }
		}

		/// <summary>
		/// Empty rather than null when there is no origin system, so the combined SystemSiteAddress
		/// fallback test works.
		/// </summary>
		[XPropertyDependency("OriginSystem", "LocationAddressOneLine")]
		public string OriginSystemSiteAddress
		{
			get { return OriginSystem != null ? OriginSystem.LocationAddressOneLine : string.Empty; }

		}

		[XPropertyDependency("DestinationSystem", "LocationAddressOneLine")]
		public string DestinationSystemSiteAddress
		{
			get { return DestinationSystem != null ? DestinationSystem.LocationAddressOneLine : string.Empty; }
		}

		/// <summary>
		/// Same origin-then-destination choice as Customer, applied to the site description.
		/// </summary>
		[XPropertyDependency("this", "OriginSystemSiteDescription", "DestinationSystemSiteDescription")]
		[GarroraReportOptions(true, true, "System Site Desc")]
		public string SystemSiteDescription
		{
			get { return string.IsNullOrEmpty(OriginSystemSiteDescription) ? DestinationSystemSiteDescription: OriginSystemSiteDescription; }
		}

		[XPropertyDependency("OriginSystem", "LocationAddressDescription")]
		public string OriginSystemSiteDescription
		{
			get { return OriginSystem != null ? OriginSystem.LocationAddressDescription : string.Empty; }

		}

		[XPropertyDependency("DestinationSystem", "LocationAddressDescription")]
		public string DestinationSystemSiteDescription
		{
			get { return DestinationSystem != null ? DestinationSystem.LocationAddressDescription : string.Empty; }
		}

		[XPropertyDependency("OriginSystem", "CompanyName")]
		public string OriginSystemCustomer
		{
			get { return OriginSystem != null ? OriginSystem.CompanyName : string.Empty; }

		}

		[XPropertyDependency("DestinationSystem", "CompanyName")]
		public string DestinationSystemCustomer
		{
			get { return DestinationSystem != null ? DestinationSystem.CompanyName : string.Empty; }
		}

		/// <summary>
		/// Same origin-then-destination choice, applied to the plant location text.
		/// </summary>
		[XPropertyDependency("this", "OriginSystemPlantLocation", "DestinationSystemPlantLocation")]
		[GarroraReportOptions(true, false, "System Plant Location")]
		public string SystemPlantLocation
		{
			get { return string.IsNullOrEmpty(OriginSystemPlantLocation) ? DestinationSystemPlantLocation : OriginSystemPlantLocation; }
		}

		[XPropertyDependency("OriginSystem", "PlantLocation")]
		public string OriginSystemPlantLocation
		{
			get { return OriginSystem != null ? OriginSystem.PlantLocation : string.Empty; }
		}

		[XPropertyDependency("DestinationSystem", "PlantLocation")]
		public string DestinationSystemPlantLocation
		{
			get { return DestinationSystem != null ? DestinationSystem.PlantLocation : string.Empty; }
		}

		/// <summary>
		/// Same origin-then-destination choice, applied to the system reference.
		/// </summary>
		[GarroraReportOptions(true, false, "System Reference")]
		[XPropertyDependency("this", "OriginSystemReference", "DestinationSystemReference")]
		public string SystemReference
		{
			get { return string.IsNullOrEmpty(OriginSystemReference) ? DestinationSystemReference : OriginSystemReference; }
		}

		[XPropertyDependency("OriginSystem", "Reference")]
		public string OriginSystemReference
		{
			get { return OriginSystem != null ? OriginSystem.Reference : string.Empty; }
		}

		[XPropertyDependency("DestinationSystem", "Reference")]
		public string DestinationSystemReference
		{
			get { return DestinationSystem != null ? DestinationSystem.Reference : string.Empty; }
		}

		/// <summary>
		/// Numeric combined values use zero as "missing". An origin system with a genuine GWP of 0
		/// therefore falls through to the destination system's value.
		/// </summary>
		[GarroraReportOptions(true, false, "System GWP")]
		[XPropertyDependency("this", "OriginSystemGWP", "DestinationSystemGWP")]
		public decimal SystemGWP
		{
			// For example, an origin GWP of 0 with a destination GWP of 3922 gives 3922, and an
			// origin GWP of 2088 gives 2088 whatever the destination holds.
			get { return OriginSystemGWP != 0 ? OriginSystemGWP : DestinationSystemGWP; }
		}

		[XPropertyDependency("OriginSystem", "GWP")]
		public decimal OriginSystemGWP
		{
			get { return OriginSystem != null ? OriginSystem.GWP : 0; }
		}

		[XPropertyDependency("DestinationSystem", "GWP")]
		public decimal DestinationSystemGWP
		{
			get { return DestinationSystem != null ? DestinationSystem.GWP : 0; }
		}

		/// <summary>
		/// Same zero-means-missing fallback as SystemGWP, applied to the initial charge.
		/// </summary>
		[GarroraReportOptions(true, false, "System Initial Charge")]
		[XPropertyDependency("this", "OriginSystemInitialCharge", "DestinationSystemInitialCharge")]
		public decimal SystemInitialCharge
		{
			get { return OriginSystemInitialCharge != 0 ? OriginSystemInitialCharge : DestinationSystemInitialCharge; }
		}

		[XPropertyDependency("OriginSystem", "InitialCharge")]
		public decimal OriginSystemInitialCharge
		{
			get { return OriginSystem != null ? OriginSystem.InitialCharge : 0; }
		}

		[XPropertyDependency("DestinationSystem", "InitialCharge")]
		public decimal DestinationSystemInitialCharge
		{
			get { return DestinationSystem != null ? DestinationSystem.InitialCharge : 0; }
		}

		/// <summary>
		/// Same zero-means-missing fallback, applied to the design charge.
		/// </summary>
		[GarroraReportOptions(true, false, "System Design Charge")]
		[XPropertyDependency("this", "OriginSystemDesignCharge", "DestinationSystemDesignCharge")]
		public decimal SystemDesignCharge
		{
			get { return OriginSystemDesignCharge != 0 ? OriginSystemDesignCharge : DestinationSystemDesignCharge; }
		}

		[XPropertyDependency("OriginSystem", "DesignCharge")]
		public decimal OriginSystemDesignCharge
		{
			get { return OriginSystem != null ? OriginSystem.DesignCharge : 0; }
		}

		[XPropertyDependency("DestinationSystem", "DesignCharge")]
		public decimal DestinationSystemDesignCharge
		{
			get { return DestinationSystem != null ? DestinationSystem.DesignCharge : 0; }
		}

		/// <summary>
		/// Same zero-means-missing fallback. The dependency names CarbonDioxideTonnes, but the
		/// getters read Co2Tonnes on the system object.
		/// </summary>
		[GarroraReportOptions(true, false, "System Carbon Dioxide Tonnes")]
		[XPropertyDependency("this", "OriginSystemCarbonDioxideTonnes", "DestinationSystemCarbonDioxideTonnes")]
		public decimal SystemCarbonDioxideTonnes
		{
			get { return OriginSystemCarbonDioxideTonnes != 0 ? OriginSystemCarbonDioxideTonnes : DestinationSystemCarbonDioxideTonnes; }
		}

		[XPropertyDependency("OriginSystem", "CarbonDioxideTonnes")]
		public decimal OriginSystemCarbonDioxideTonnes
		{
			get { return OriginSystem != null ? OriginSystem.Co2Tonnes : 0; }
		}

		[XPropertyDependency("DestinationSystem", "CarbonDioxideTonnes")]
		public decimal DestinationSystemCarbonDioxideTonnes
		{
			get { return DestinationSystem != null ? DestinationSystem.Co2Tonnes : 0; }
		}

		/// <summary>
		/// The three origin joins all key on OriginID/OriginTable, each tagging its rows with its
		/// own table name as WhatIAm. The row's OriginTable value therefore decides which of
		/// cylinder, company or system is filled.
		/// </summary>
		[XForeignKey("Cylinder", "ID|WhatIAm", "OriginID|OriginTable", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, ", '[Cylinder]' AS [WhatIAm]")]
		public XCylinder OriginCylinder { get; private set; }

		[XForeignKey("Company", "ID|WhatIAm", "OriginID|OriginTable", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, ", '[Company]' AS [WhatIAm]")]
		public XCompany OriginCompany { get; private set; }

		[XForeignKey("RefrigerationSystem", "ID|WhatIAm", "OriginID|OriginTable", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, ", '[RefrigerationSystem]' AS [WhatIAm]")]
		public XRefrigerentSystem OriginSystem { get; private set; }

		/// <summary>
		/// Cache flag and value for the Access-only origin lookup; the value starts as "-" to match
		/// the no-match result.
		/// </summary>
		private bool OriginDescripiotnAccess_CACHED = false;
		private string _OriginDescriptionAccess = "-";
		/// <summary>
		/// Loads the origin record by OriginID on first read, using OriginTable to pick company,
		/// cylinder or refrigeration system. A table tag matching none of them caches "-".
		/// </summary>
		public string OriginDescriptionAccess
		{
			get
			{
				string originDescription = "-";
				if (!OriginDescripiotnAccess_CACHED)
				{
					// There is no try/catch here, unlike LocationDescription. An exception from a
					// constructor reaches the caller, and the flag stays false, so the next read
					// tries again.
					if (OriginTable == TCompany.DatabaseTableName)
						originDescription = new TCompany(OriginID, TCompany.eReadOptions.Archived).CompanyName;
					else if (OriginTable == TCylinder.DatabaseTableName)
						originDescription = new TCylinder(OriginID, TCylinder.eReadOptions.Archived).Description;
					else if (OriginTable == TRefrigerentSystem.DatabaseTableName)
						originDescription = new TRefrigerentSystem(OriginID, TRefrigerentSystem.eReadOptions.Archived).Description;
					_OriginDescriptionAccess = originDescription;
					OriginDescripiotnAccess_CACHED = true;
				}
				return _OriginDescriptionAccess;
			}
		}

		private bool DestinationDescriptionAccess_CACHED = false;
		private string _DestinationDescriptionAccess = "-";
		/// <summary>
		/// Mirror of OriginDescriptionAccess for the destination side, keyed on DestinationID and
		/// DestinationTable, with its own cache.
		/// </summary>
		public string DestinationDescriptionAccess
		{
			get
			{
				string destDescription = "-";
				if (!DestinationDescriptionAccess_CACHED)
				{
					if (this.DestinationTable == TCompany.DatabaseTableName)
						destDescription = new TCompany(DestinationID, TCompany.eReadOptions.Archived).CompanyName;
					else if (this.DestinationTable == TCylinder.DatabaseTableName)
						destDescription = new TCylinder(DestinationID, TCylinder.eReadOptions.Archived).Description;
					else if (this.DestinationTable == TRefrigerentSystem.DatabaseTableName)
						destDescription = new TRefrigerentSystem(DestinationID, TRefrigerentSystem.eReadOptions.Archived).Description;
					_DestinationDescriptionAccess = destDescription;
					DestinationDescriptionAccess_CACHED = true;
				}
				return _DestinationDescriptionAccess;
			}
		}

		/// <summary>
		/// "To" column text. On SQL Server the joined objects are tried in the order cylinder,
		/// system, company, then the grouping-type fallbacks. On Access the lazy per-row lookup is
		/// used.
		/// </summary>
		[XPropertyDependency(Core.eDatabaseType.SQLServer, "OriginSystem", "Description")]
		[XPropertyDependency(Core.eDatabaseType.SQLServer, "OriginCylinder", "Description")]
		[XPropertyDependency(Core.eDatabaseType.SQLServer, "OriginCompany", "CompanyName")]
		[XPropertyDependency("this", "OriginTable", "OriginID", "DatabaseType", "CorrectionReason")]
		[GarroraReportOptions(true, false, "To")]
		public string OriginDescription
		{
			get
			{
				string originDescription = "-";
				if (DatabaseType == Core.eDatabaseType.SQLServer)
				{
					// With nothing joined, InitialCharge rows show "Pre Charged", Correction rows
					// show the grouping label (for example "Correction (…)"), and any other row
					// keeps "-".
					if (OriginCylinder != null)
						originDescription = OriginCylinder.Description;
					else if (OriginSystem != null)
						originDescription = OriginSystem.Description;
					else if (OriginCompany != null)
						originDescription = OriginCompany.CompanyName;
					else if (TransactionGroupingType == TRefrigerentAllocation.eTransactionGroupingType.InitialCharge)
						originDescription = InititalCharge;
					else if (TransactionGroupingType == TRefrigerentAllocation.eTransactionGroupingType.Correction)
						originDescription = TransactionGroupingTypeString;
				}
				else if (DatabaseType == Core.eDatabaseType.Access)
				{
					// Reaches the lookup only when DatabaseType is Access. Any database type other
					// than SQL Server or Access returns "-".
					originDescription = OriginDescriptionAccess;
				}
				return originDescription;
			}
		}

		/// <summary>
		/// Same choices as OriginDescription, but with the object kind appended, for example "R1
		/// (System)". The two fallback labels get no suffix.
		/// </summary>
		[XPropertyDependency(Core.eDatabaseType.SQLServer, "OriginSystem", "Description")]
		[XPropertyDependency(Core.eDatabaseType.SQLServer, "OriginCylinder", "Description")]
		[XPropertyDependency(Core.eDatabaseType.SQLServer, "OriginCompany", "CompanyName")]
		[XPropertyDependency("this", "OriginTable", "OriginID", "DatabaseType", "CorrectionReason")]
		[GarroraReportOptions(true, true, "To (With Type)")]
		public string OriginDescriptionWithType
		{
			get
			{
				string originDescription = "-";
				if (DatabaseType == Core.eDatabaseType.SQLServer)
				{
					if (OriginCylinder != null)
						originDescription = string.Format("{0} ({1})", OriginCylinder.Description, "Cylinder");
					else if (OriginSystem != null)
						originDescription = string.Format("{0} ({1})", OriginSystem.Description, "System");
					else if (OriginCompany != null)
						originDescription = string.Format("{0} ({1})", OriginCompany.CompanyName, "Supplier");
					else if (TransactionGroupingType == TRefrigerentAllocation.eTransactionGroupingType.InitialCharge)
						originDescription = InititalCharge;
					else if (TransactionGroupingType == TRefrigerentAllocation.eTransactionGroupingType.Correction)
						originDescription = TransactionGroupingTypeString;
				}
				else if (DatabaseType == Core.eDatabaseType.Access)
				{
					originDescription = OriginDescriptionAccess;
				}
				return originDescription;
			}
		}

		/// <summary>
		/// Plain destination-side columns; each returns "" when the matching join produced nothing.
		/// </summary>
		[XPropertyDependency("DestinationCylinder", "Description")]
		[GarroraReportOptions(true, false, "From Cylinder")]
		public string DestinationCylinderDescription
		{
			get { return DestinationCylinder != null ? DestinationCylinder.Description : ""; }
		}

		[XPropertyDependency("DestinationCylinder", "SerialNumber")]
		[GarroraReportOptions(true, false, "From Cylinder (Serial)")]
		public string DestinationCylinderSerialNumber
		{
			get { return DestinationCylinder != null ? DestinationCylinder.SerialNumber : ""; }
		}

		[XPropertyDependency("DestinationCompany", "DisplayName")]
		[GarroraReportOptions(true, false, "From Supplier")]
		public string DestinationCompanyName
		{
			get { return DestinationCompany != null ? DestinationCompany.DisplayName : ""; }
		}

		[XPropertyDependency("DestinationSystem", "Description")]
		[GarroraReportOptions(true, false, "From System")]
		public string DestinationSystemDescription
		{
			get { return DestinationSystem != null ? DestinationSystem.Description : ""; }
		}

		/// <summary>
		/// The destination joins pair DestinationID/DestinationTable with each table's WhatIAm tag,
		/// in the same way as the origin joins.
		/// </summary>
		[XForeignKey("Cylinder", "ID|WhatIAm", "DestinationID|DestinationTable", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, ", '[Cylinder]' AS [WhatIAm]")]
		public XCylinder DestinationCylinder { get; set; }

		[XForeignKey("Company", "ID|WhatIAm", "DestinationID|DestinationTable", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, ", '[Company]' AS [WhatIAm]")]
		public XCompany DestinationCompany { get; private set; }

		[XForeignKey("RefrigerationSystem", "ID|WhatIAm", "DestinationID|DestinationTable", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, ", '[RefrigerationSystem]' AS [WhatIAm]")]
		public XRefrigerentSystem DestinationSystem { get; private set; }

		/// <summary>
		/// Unlike the origin pair, these declare an Access dependency on
		/// DestinationDescriptionAccess as well. Otherwise the selection order and fallbacks match
		/// OriginDescription.
		/// </summary>
		[XPropertyDependency(Core.eDatabaseType.SQLServer, "DestinationSystem", "Description")]
		[XPropertyDependency(Core.eDatabaseType.SQLServer, "DestinationCylinder", "Description")]
		[XPropertyDependency(Core.eDatabaseType.SQLServer, "DestinationCompany", "CompanyName")]
		[XPropertyDependency(Core.eDatabaseType.Access, "DestinationDescriptionAccess")]
		[XPropertyDependency("this", "DestinationTable", "DestinationID", "DatabaseType", "CorrectionReason")]
		[GarroraReportOptions(true, false, "From")]
		public string DestinationDescription
		{
			get
			{
				string destDescription = "-";
				if (DatabaseType == Core.eDatabaseType.SQLServer)
				{
					if (DestinationCylinder != null)
						destDescription = DestinationCylinder.Description;
					else if (DestinationSystem != null)
						destDescription = DestinationSystem.Description;
					else if (DestinationCompany != null)
						destDescription = DestinationCompany.CompanyName;
					else if (TransactionGroupingType == TRefrigerentAllocation.eTransactionGroupingType.InitialCharge)
						destDescription = InititalCharge;
					else if (TransactionGroupingType == TRefrigerentAllocation.eTransactionGroupingType.Correction)
						destDescription = TransactionGroupingTypeString;
				}
				else if (DatabaseType == Core.eDatabaseType.Access)
				{
					// Uses the cached Access lookup, so on Access the first read hits the database
					// and later reads do not.
					destDescription = DestinationDescriptionAccess;
				}
				return destDescription;
			}
		}

		/// <summary>
		/// Destination counterpart of OriginDescriptionWithType, appending "(Cylinder)", "(System)"
		/// or "(Supplier)" to the joined object's description.
		/// </summary>
		[XPropertyDependency(Core.eDatabaseType.SQLServer, "DestinationSystem", "Description")]
		[XPropertyDependency(Core.eDatabaseType.SQLServer, "DestinationCylinder", "Description")]
		[XPropertyDependency(Core.eDatabaseType.SQLServer, "DestinationCompany", "CompanyName")]
		[XPropertyDependency(Core.eDatabaseType.Access, "DestinationDescriptionAccess")]
		[XPropertyDependency("this", "DestinationTable", "DestinationID", "DatabaseType", "CorrectionReason")]
		[GarroraReportOptions(true, true, "From (With Type)")]
		public string DestinationDescriptionWithType
		{
			get
			{
				string destDescription = "-";
				if (DatabaseType == Core.eDatabaseType.SQLServer)
				{
					if (DestinationCylinder != null)
						destDescription = string.Format("{0} ({1})", DestinationCylinder.Description, "Cylinder");
					else if (DestinationSystem != null)
						destDescription = string.Format("{0} ({1})", DestinationSystem.Description, "System");
					else if (DestinationCompany != null)
						destDescription = string.Format("{0} ({1})", DestinationCompany.CompanyName, "Supplier");
					else if (TransactionGroupingType == TRefrigerentAllocation.eTransactionGroupingType.InitialCharge)
						destDescription = InititalCharge;
					else if (TransactionGroupingType == TRefrigerentAllocation.eTransactionGroupingType.Correction)
						destDescription = TransactionGroupingTypeString;
				}
				else if (DatabaseType == Core.eDatabaseType.Access)
				{
					destDescription = DestinationDescriptionAccess;
				}
				return destDescription;
			}
		}

		[XField("LeakTestGroupID")]
		public int LeakTestGroupID { get; private set; }

		[XField("CylinderID")]
		public int CylinderID { get; private set; }

		[XField("LocationID")]
		public int LocationID { get; private set; }

		/// <summary>
		/// Table tag that decides whether LocationID refers to an address or a vehicle, both for
		/// the joins and for the Access lookup in LocationDescription.
		/// </summary>
		[XField("LocationForeignTable")]
		public string LocationForeignTable { get; private set; }

		/// <summary>
		/// Reads with eXReadOption.Active where the other joins here use ActiveAndArchived. The
		/// job-number columns below are therefore empty whenever no job is joined under that
		/// option.
		/// </summary>
		[XForeignKey("Job", "ID", "JobID", eXReadOption.Active, eXJoinType.LEFT)]
		public XJob Job { get; private set; }

		/// <summary>
		/// Null rather than 0 when there is no job, so the report can leave the cell blank.
		/// </summary>
		[XPropertyDependency("Job", "JobNumber")]
		[GarroraReportOptions(true, false, "Job No")]
		public int? JobNo
		{
			get
			{
				if (Job != null)
					return Job.JobNumber;
				else
					return null;
			}
		}

		/// <summary>
		/// The prefixed number comes from the job itself. Without a job the result is string.Empty,
		/// not null.
		/// </summary>
		[XPropertyDependency("Job", "FullJobNumber")]
		[GarroraReportOptions(true, false, "Job No (Prefixed)")]
		public string JobNoWithPrefix
		{
			get
			{
				if (Job != null)
					return Job.FullJobNumber;
				else
					return string.Empty;
			}
		}

		/// <summary>
		/// Maps each column the base class did not handle onto its property by field name. Names
		/// not listed in the switch are ignored, and properties whose column is absent keep their
		/// default values.
		/// </summary>
		protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
		{
			foreach (XBase.FieldItem fi in nonXBaseFieldItems)
			{
				switch (fi.FieldName)
				{
					case "Amount":
						// Each XAssignValue call gets the property's current value together with
						// the reader cell, and its result becomes the new value.
						this.Amount = XAssignValue(this.Amount, dr[fi.Ordinal]);
						break;
					case "TransactionType":
						// Enum columns pass through int and are then cast back. The cast does not
						// check the stored number, so a value outside the enum's defined members
						// is kept as is.
						this.TransactionType = (TRefrigerentAllocation.eTransactionType) XAssignValue((int) this.TransactionType, dr[fi.Ordinal]);
						break;
					case "TransactionGroupingType":
						this.TransactionGroupingType = (TRefrigerentAllocation.eTransactionGroupingType) XAssignValue((int) this.TransactionGroupingType, dr[fi.Ordinal]);
						break;
					case "CorrectionReason":
						this.CorrectionReason = (TRefrigerentAllocation.eCorrectionReason) XAssignValue((int) this.CorrectionReason, dr[fi.Ordinal]);
						break;
					case "TransactionGUID":
						this.TransactionGUID = XAssignValue(this.TransactionGUID, dr[fi.Ordinal]);
						break;
					case "AllocationNotes":
						this.AllocationNotes = XAssignValue(this.AllocationNotes, dr[fi.Ordinal]);
						break;
					case "AllocationDate":
						this.AllocationDate = XAssignValue(this.AllocationDate, dr[fi.Ordinal]);
						break;
					case "LeakTestGroupID":
						this.LeakTestGroupID = XAssignValue(this.LeakTestGroupID, dr[fi.Ordinal]);
						break;
					case "CylinderID":
						this.CylinderID = XAssignValue(this.CylinderID, dr[fi.Ordinal]);
						break;
					case "OriginID":
						this.OriginID = XAssignValue(this.OriginID, dr[fi.Ordinal]);
						break;
					case "OriginTable":
						this.OriginTable = XAssignValue(this.OriginTable, dr[fi.Ordinal]);
						break;
					case "DestinationID":
						this.DestinationID = XAssignValue(this.DestinationID, dr[fi.Ordinal]);
						break;
					case "DestinationTable":
						this.DestinationTable = XAssignValue(this.DestinationTable, dr[fi.Ordinal]);
						break;
					case "Commited":
						this.Commited = XAssignValue(this.Commited, dr[fi.Ordinal]);
						break;
					case "LocationID":
						this.LocationID = XAssignValue(this.LocationID, dr[fi.Ordinal]);
						break;
					case "LocationForeignTable":
						this.LocationForeignTable = XAssignValue(this.LocationForeignTable, dr[fi.Ordinal]);
						break;
					case "RefrigerentTypeID":
						this.RefrigerentTypeID = XAssignValue(this.RefrigerentTypeID, dr[fi.Ordinal]);
						break;
				}
			}
		}

		/// <summary>
		/// Attaches each joined object by its property name. Every name must match an XForeignKey
		/// property exactly, and all eleven joins declared in this class are listed.
		/// </summary>
		internal override void BuildResultSpecific(string path, XStuff stuff)
		{
			// These run after the column load. The cached TransactionGroupingTypeString reads both
			// cylinders, so it must not be read before these calls.
			this.ReadSingleton<XRefrigerentAllocation, XCylinder>(path, stuff, "OriginCylinder", true);
			this.ReadSingleton<XRefrigerentAllocation, XCylinder>(path, stuff, "DestinationCylinder", true);
			this.ReadSingleton<XRefrigerentAllocation, XContact>(path, stuff, "Engineer", true);
			this.ReadSingleton<XRefrigerentAllocation, XRefrigerentSystem>(path, stuff, "OriginSystem", true);
			this.ReadSingleton<XRefrigerentAllocation, XRefrigerentSystem>(path, stuff, "DestinationSystem", true);
			this.ReadSingleton<XRefrigerentAllocation, XCompany>(path, stuff, "OriginCompany", true);
			this.ReadSingleton<XRefrigerentAllocation, XCompany>(path, stuff, "DestinationCompany", true);
			this.ReadSingleton<XRefrigerentAllocation, XAddress>(path, stuff, "SiteAddress", true);
			this.ReadSingleton<XRefrigerentAllocation, XVehicle>(path, stuff, "Vehicle", true);
			this.ReadSingleton<XRefrigerentAllocation, XRefirgerentType>(path, stuff, "RefrigerentType", true);
			this.ReadSingleton<XRefrigerentAllocation, XJob>(path, stuff, "Job", true);
		}

		/// <summary>
		/// Turns an enum's name into words by putting a space before each capital A–Z except a
		/// leading one. "InitialCharge" gives "Initial Charge". Consecutive capitals each get a
		/// space ("ABC" gives "A B C"), and digits and lower-case letters are copied unchanged.
		/// </summary>
		public static string FormatEnum(Enum e)
		{
			var sb = new StringBuilder();
			var eStr = e.ToString();
			for (var i = 0; i < eStr.Length; ++i)
			{
				var c = eStr[i];
				var s = c.ToString();
				// The sb.Length check stops a space before the first character. Only ASCII
				// capitals trigger a space.
				if (sb.Length > 0 && (c >= 'A' && c <= 'Z'))
					sb.Append(" " + s);
				else
					sb.Append(s);
			}

			return sb.ToString();
		}
	}
}
