/*
 * Represents one company record: its own columns, the related rows attached to it, and many
 * derived values that reports and groupings read. LoadDataSpecific copies the row's columns into
 * properties by field name. BuildResultSpecific then attaches related data, such as contracts,
 * addresses, the account manager, the creating user, the currency, notes, calls, invoices and
 * classification links, looked up by property name. The derived properties read from both sources,
 * and each XPropertyDependency attribute names the related property and columns that property
 * reads. Several derived strings are computed on first read and kept in a backing field with a
 * paired _CACHED flag, so they show the data as it was at that first read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Garrora.Data.X.Interfaces;

namespace Garrora.Data.X
{
	/// <summary>
	/// The type descriptor comes from the classification provider for XCompany, and the class
	/// implements both the classification and the note-preload interfaces that its
	/// ClassificationContainer, ClassificationTable and Notes_FORPRELOAD members serve.
	/// </summary>
	[DataContract]
	[TypeDescriptionProvider(typeof(XClassificationTypeDescriptionProvider<XCompany>))]
	public class XCompany : XBase, IXClassifications, IXPreloadNotes
	{
		/// <summary>
		/// Has no XField attribute and is not set in LoadDataSpecific, so it starts false on every
		/// load and only holds what callers assign.
		/// </summary>
		public bool Selected { get; set; }

		/// <summary>
		/// Reads the table name from the metadata entry for TCompany, the same type GetTBaseType
		/// returns, so both members describe one underlying record type.
		/// </summary>
		protected override string GetDatabaseTableName
		{
			get { return TConst.ObjectMetadata[typeof(TCompany)].DatabaseTable; }
		}

		/// <summary>
		/// Returns DisplayName, so any string conversion of a company uses the cached name,
		/// including one forced through SetDisplayName.
		/// </summary>
		public override string ToString()
		{
			return DisplayName;
		}

		/// <summary>
		/// Forwards every argument unchanged to the generic base RunReport, with XCompany as the
		/// row type.
		/// </summary>
		public override IList RunReport(Garrora.ReportClasses.TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
		{
			return RunReport<XCompany>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
		}

		public override System.Type GetTBaseType()
		{
			return typeof(TCompany);
		}

		#region Contracts

		/// <summary>
		/// Active Contract rows whose CompanyID equals this record's ID. The list stays null until
		/// BuildResultSpecific reads "Contracts", and each filtered contract list below handles
		/// that null.
		/// </summary>
		[XForeignKey("Contract", "CompanyID", "ID", eXReadOption.Active)]
		public List<XContract> Contracts { get; private set; }
		/// <summary>
		/// FindAll builds a new list on each read. The list keeps contracts that are not suspended,
		/// have type classification 1123 and have an EndDate. A null Contracts gives an empty list
		/// rather than null.
		/// </summary>
		public List<XContract> VIPContracts
		{
			get
			{
				if (Contracts == null)
				{
					return new List<XContract>();
				}
				else
				{
					return Contracts.FindAll(o => (!o.ContractSuspended && o.ContractTypeClassificationID == 1123 && o.EndDate.HasValue));
				}
			}
		}
		/// <summary>
		/// Same filter as VIPContracts, with type classification 576. Sorting or editing the
		/// returned list leaves Contracts unchanged.
		/// </summary>
		public List<XContract> GarroraCoverContracts
		{
			get
			{
				if (Contracts == null)
				{
					return new List<XContract>();
				}
				else
				{
					return Contracts.FindAll(o => (!o.ContractSuspended && o.ContractTypeClassificationID == 576 && o.EndDate.HasValue));
				}
			}
		}
		/// <summary>
		/// Same filter as VIPContracts, with type classification 577.
		/// </summary>
		public List<XContract> ELLATRACoverContracts
		{
			get
			{
				if (Contracts == null)
				{
					return new List<XContract>();
				}
				else
				{
					return Contracts.FindAll(o => (!o.ContractSuspended && o.ContractTypeClassificationID == 577 && o.EndDate.HasValue));
				}
			}
		}

		/// <summary>
		/// Returns null when no contract passes the filter. The comparer compares b to a, which
		/// orders by EndDate descending. It calls EndDate.Value safely because the filter only
		/// admits contracts whose EndDate has a value.
		/// </summary>
		[XPropertyDependency("Contracts", new string[] { "ContractSuspended", "EndDate", "ContractTypeClassificationID" })]
		public DateTime? GarroraCoverExpiryDate
		{
			get
			{
				DateTime? result = null;

				if (GarroraCoverContracts.Count > 0)
				{
					GarroraCoverContracts.Sort((a, b) => (b.EndDate.Value.CompareTo(a.EndDate.Value)));
					result = GarroraCoverContracts[0].EndDate;
				}

				return result;
			}
		}
		/// <summary>
		/// Same pattern as GarroraCoverExpiryDate, over ELLATRACoverContracts.
		/// </summary>
		[XPropertyDependency("Contracts", new string[] { "ContractSuspended", "EndDate", "ContractTypeClassificationID" })]
		public DateTime? ELLATRACoverExpiryDate
		{
			get
			{
				// Stays null when ELLATRACoverContracts is empty, and ELLATRACoverStatus maps that
				// case to noContract before reading this value.
				DateTime? result = null;

				if (ELLATRACoverContracts.Count > 0)
				{
					ELLATRACoverContracts.Sort((a, b) => (b.EndDate.Value.CompareTo(a.EndDate.Value)));
					result = ELLATRACoverContracts[0].EndDate;
				}

				return result;
			}
		}
		/// <summary>
		/// Same pattern as GarroraCoverExpiryDate, over VIPContracts.
		/// </summary>
		[XPropertyDependency("Contracts", new string[] { "ContractSuspended", "EndDate", "ContractTypeClassificationID" })]
		public DateTime? VIPExpiryDate
		{
			get
			{
				// The sort comparer reads EndDate.Value without a check, which relies on
				// VIPContracts admitting only contracts with an EndDate.
				DateTime? result = null;

				if (VIPContracts.Count > 0)
				{
					VIPContracts.Sort((a, b) => (b.EndDate.Value.CompareTo(a.EndDate.Value)));
					result = VIPContracts[0].EndDate;
				}

				return result;
			}
		}

		/// <summary>
		/// unknown is the first member, so it is the default value of this enum type. The type is
		/// shared by the ELLATRA, Garrora and VIP status properties.
		/// </summary>
		public enum eGarroraCoverStatus
		{
			unknown,
			noContract,
			expired,
			expires30days,
			OK
		}

		/// <summary>
		/// The listed dependencies must match those of ELLATRACoverContracts and
		/// ELLATRACoverExpiryDate, or the status is computed from columns that were never loaded.
		/// </summary>
		[XPropertyDependency("Contracts", new string[] { "ContractSuspended", "ContractTypeClassificationID", "EndDate" })]
		public eGarroraCoverStatus ELLATRACoverStatus
		{
			get
			{
				// An empty filtered list is tested first, so noContract wins over every date
				// check.
				if (ELLATRACoverContracts.Count == 0)
				{
					return eGarroraCoverStatus.noContract;
				}
				else
				{
					if (ELLATRACoverExpiryDate.HasValue)
					{
						// Compares the date parts only. A contract whose EndDate falls today at
						// any time of day is not expired.
						if (ELLATRACoverExpiryDate.Value.Date < DateTime.Today)
						{
							return eGarroraCoverStatus.expired;
						}
						else
						{
							// Counts whole days from today to the expiry. With today on 1 March,
							// an expiry of 31 March gives 30 and so expires30days, while 1 April
							// gives 31 and so OK. An expiry of today gives 0 and so expires30days.
							if ((ELLATRACoverExpiryDate.Value.Date - DateTime.Today).TotalDays <= 30)
							{
								return eGarroraCoverStatus.expires30days;
							}
							else
							{
								return eGarroraCoverStatus.OK;
							}
						}
					}
					else
					{
						return eGarroraCoverStatus.unknown;
					}
				}
			}
		}

		/// <summary>
		/// Same rules as ELLATRACoverStatus, applied to GarroraCoverContracts.
		/// </summary>
		[XPropertyDependency("Contracts", new string[] { "ContractSuspended", "ContractTypeClassificationID", "EndDate" })]
		public eGarroraCoverStatus GarroraCoverStatus
		{
			get
			{
				if (GarroraCoverContracts.Count == 0)
				{
					return eGarroraCoverStatus.noContract;
				}
				else
				{
					if (GarroraCoverExpiryDate.HasValue)
					{
						// Uses the same date-only comparison as ELLATRACoverStatus. The time part
						// of EndDate never moves a contract into expired.
						if (GarroraCoverExpiryDate.Value.Date < DateTime.Today)
						{
							return eGarroraCoverStatus.expired;
						}
						else
						{
							if ((GarroraCoverExpiryDate.Value.Date - DateTime.Today).TotalDays <= 30)
							{
								return eGarroraCoverStatus.expires30days;
							}
							else
							{
								return eGarroraCoverStatus.OK;
							}
						}
					}
					else
					{
						return eGarroraCoverStatus.unknown;
					}
				}
			}
		}
		/// <summary>
		/// Same rules as ELLATRACoverStatus, applied to VIPContracts.
		/// </summary>
		[XPropertyDependency("Contracts", new string[] { "ContractSuspended", "ContractTypeClassificationID", "EndDate" })]
		public eGarroraCoverStatus VIPStatus
		{
			get
			{
				if (VIPContracts.Count == 0)
				{
					return eGarroraCoverStatus.noContract;
				}
				else
				{
					if (VIPExpiryDate.HasValue)
					{
						// Same date-only comparison and 30-day window as the other two status
						// properties, read from VIPExpiryDate.
						if (VIPExpiryDate.Value.Date < DateTime.Today)
						{
							return eGarroraCoverStatus.expired;
						}
						else
						{
							if ((VIPExpiryDate.Value.Date - DateTime.Today).TotalDays <= 30)
							{
								return eGarroraCoverStatus.expires30days;
							}
							else
							{
								return eGarroraCoverStatus.OK;
							}
						}
					}
					else
					{
						return eGarroraCoverStatus.unknown;
					}
				}
			}
		}
		#endregion

		#region Notes
		/// <summary>
		/// Filled by the precached-list mechanism, keyed on "ID" with "[Job]"; BuildResultSpecific
		/// does not read it. CompanyNotes_PlainText and JobNotes_PlainText both build their text
		/// from this list.
		/// </summary>
		[XPrecachedListProperty("ID", "[Job]")]
		public List<XNote> Notes { get; private set; }
		
		/// <summary>
		/// Active Note rows whose ForeignID equals this ID and whose ForeignTable equals the
		/// literal "[Company]", brackets included. BuildResultSpecific reads this list, not Notes.
		/// </summary>
		[XForeignKey("Note", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[Company]", eXReadOption.Active)]
		public List<XNote> Notes_FORPRELOAD { get; private set; }

		/// <summary>
		/// Always returns false. Its only content here is the dependency attribute, which names the
		/// note columns of Notes_FORPRELOAD.
		/// </summary>
		[XPropertyDependency("Notes_FORPRELOAD", new string[] { "ForeignID", "Notes_PlainText", "PropertyName", "DateAdded", "CreatedByUserName", "NoteType" })]
		public bool Notes_FORPRELOAD_Thing { get { return false; } }
		
		/// <summary>
		/// Passed by ref to both BuildNote calls, so whatever one call leaves in it is what the
		/// other call starts from.
		/// </summary>
		bool	Notes_Sorted;
		
		[GarroraReportOptions(true, false, "Notes (Plain Text)")]
		[XPropertyDependency("this", new string[] { "Notes", "UseTimestampOnNotesAndDescription" })]
		public string CompanyNotes_PlainText
		{
			get
			{
				// The text is built once. Later changes to Notes or to the timestamp setting show
				// up only on a new instance, since nothing in this class clears the flag.
				if (!CompanyNotes_PlainText_CACHED)
				{
					// The call matches the one in JobNotes_PlainText except for the last argument,
					// 3 here and 6 there. Both calls share Notes and Notes_Sorted.
					_CompanyNotes_PlainText = BuildNote(Notes, false, "", ref Notes_Sorted, 3);
					CompanyNotes_PlainText_CACHED = true;
				}

				return _CompanyNotes_PlainText;
			}
		}
		string _CompanyNotes_PlainText;
		bool CompanyNotes_PlainText_CACHED;

		[GarroraReportOptions(true, false, "Job Notes (Plain Text)")]
		[XPropertyDependency("this", new string[] { "Notes", "UseTimestampOnNotesAndDescription" })]
		public string JobNotes_PlainText
		{
			get
			{
				// Cached the same way as CompanyNotes_PlainText, in its own field and flag, so
				// each text is built at most once per instance.
				if (!JobNotes_PlainText_CACHED)
				{
					_JobNotes_PlainText = BuildNote(Notes, false, "", ref Notes_Sorted, 6);
					JobNotes_PlainText_CACHED = true;
				}

				return _JobNotes_PlainText;
			}
		}
		string _JobNotes_PlainText;
		bool JobNotes_PlainText_CACHED;

		#endregion

		
		#region Classifications
		/// <summary>
		/// The dependency attribute lists every ClassificationLink column the container reads. A
		/// column left out of this list is not named as a dependency.
		/// </summary>
		[XFoxyClassificationContainer(eClassificationTableName.Company)]
		[XPropertyDependency("ClassificationLinks", new string[] { "ClassificationThing", "Key", "ForeignID", "ForeignGrouping", "ForeignTable", "ClassificationID", "UserValueText", "UserValueNumber", "UserValueYesNo", "UserValueDateTime", "UserValueMemo_HTML", "UserValueMemo_PlainText"})]
		public TClassificationContainer ClassificationContainer { get; set; }
		
		/// <summary>
		/// Active ClassificationLink rows with ForeignID equal to ID and ForeignTable equal to the
		/// literal "Company", without the brackets used by the note and address keys.
		/// </summary>
		[XForeignKey("ClassificationLink", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#Company", eXReadOption.Active)]
		public List<XClassificationLink> ClassificationLinks { get; set; }
		#endregion

		/// <summary>
		/// Always Company, the same value the container attribute above passes.
		/// </summary>
		public eClassificationTableName ClassificationTable
		{
			get { return eClassificationTableName.Company; }
		}

		public override Garrora.Search.TSearch GetSearchObject()
		{
			return new Garrora.Search.TCompanySearch();
		}

		#region ELLATRA
		/// <summary>
		/// Reads through ClassificationContainer rather than ClassificationLinks directly, so the
		/// value is empty until the container has been built.
		/// </summary>
		[XPropertyDependency("this",new string[] { "ClassificationContainer" })]
		public string ELLATRABranchNumber
		{
			get
			{
				if (ClassificationContainer != null)
				{
					// Find returns the first link with this internal identifier. If several links
					// share it, the later ones are ignored.
					XClassificationLink branchLink = ClassificationContainer.XClassifications.Find(c => (c.ClassificationInternalIdentifier == "ELLATRA_BRANCH_NUMBER"));

					if (branchLink != null)
					{
						return branchLink.UserValueAsText;
					}
				}

				// Reached both when the container is null and when no link matches, so callers
				// cannot tell those cases apart.
				return "";
			}
		}

		[XPropertyDependency("this", new string[] { "ClassificationContainer" })]
		public string ELLATRARegistrationNumber
		{
			get
			{
				if (ClassificationContainer != null)
				{
					// Same lookup as ELLATRABranchNumber, for the registration-number
					// classification.
					XClassificationLink branchLink = ClassificationContainer.XClassifications.Find(c => (c.ClassificationInternalIdentifier == "ELLATRA_REGISTRATION_NUMBER"));

					if (branchLink != null)
					{
						return branchLink.UserValueAsText;
					}
				}

				// As with ELLATRABranchNumber, returns an empty string rather than null when there
				// is no container or no match.
				return "";
			}
		}

		[XPropertyDependency("this", new string[] { "ClassificationContainer" })]
		public string ELLATRAAccountNumber
		{
			get
			{
				if (ClassificationContainer != null)
				{
					// Same lookup as ELLATRABranchNumber, for the account-number classification.
					XClassificationLink branchLink = ClassificationContainer.XClassifications.Find(c => (c.ClassificationInternalIdentifier == "ELLATRA_ACCOUNT_NUMBER"));

					if (branchLink != null)
					{
						return branchLink.UserValueAsText;
					}
				}

				// Empty string on no container or no matching link, as for the other two ELLATRA
				// values.
				return "";
			}
		}
		#endregion



		#region Base Record Fields

		/// <summary>
		/// Each XField property below has a private setter and is written only through the matching
		/// case in LoadDataSpecific.
		/// </summary>
		[XField("ContactsWithHubspotID")] public bool ContactsWithHubspotID { get; private set; }

		[GarroraReportOptions(true, false)]		
		[XGroupable]
		[XField("Customer")] public bool Customer { get; private set; }

		[GarroraReportOptions(true, false)]		
		[XGroupable]
		[XField("Supplier")] public bool Supplier { get; private set; }

		[GarroraReportOptions(true, false)]		
		[XGroupable]
		[XField("Other")] public bool Other { get; private set; }

		[GarroraReportOptions(true, false, "Travel At Work Rates")]		
		[XGroupable]
		[XField("TravelAtWorkRates")] public bool TravelAtWorkRates { get; private set; }

		[GarroraReportOptions(true, false, "Override Product VAT Code")]	
		[XGroupable]
		[XField("OverrideProductVATCode")] public bool OverrideProductVATCode { get; private set; }

		/// <summary>
		/// The six VAT codes are plain ints copied from their columns, with no range check in this
		/// class.
		/// </summary>
		[XField("GeneralVATCode")] public int GeneralVATCode { get; private set; }
		[XField("MaterialsVATCode")] public int MaterialsVATCode { get; private set; }
		[XField("LabourVATCode")] public int LabourVATCode { get; private set; }
		[XField("MiscVATCode")] public int MiscVATCode {get; private set;}
		[XField("CarriageVATCode")] public int CarriageVATCode {get; private set;}
		[XField("CalloutVATCode")] public int CalloutVATCode {get; private set;}

		/// <summary>
		/// Loaded in LoadDataSpecific like the other ints. This class reads the value nowhere else.
		/// </summary>
		[GarroraReportOptions(true, false)]		
		[XGroupable]
		[XField("Terms")] public int Terms { get; private set; }

		[GarroraReportOptions(true, false, "Nett Monthly")]
		[XGroupable]
		[XField("NettMonthly")] public bool NettMonthly { get; private set; }

		[GarroraReportOptions(true, false, "Accounts Dept")]	
		[XGroupable]
		[XField("AccountsDepartment")] public int AccountsDepartment { get; private set; }

		[XField("RecordType")]
		public string RecordType { get; private set; }

		[XField("CompanyName")]
		public string CompanyName { get; private set; }

		[XField("Salutation")]
		public string Salutation { get; private set; }

		[XField("Surname")]
		public string Surname { get; private set; }

		[XField("FirstName")]
		public string FirstName { get; private set; }

		[XGroupable]
		[GarroraReportOptions(true, true, "Customer Account Code")]
		[XField("CustomerAccountCode")]
		public string CustomerAccountCode { get; private set; }

		/// <summary>
		/// Filled by the special precached-object mechanism rather than from the company row.
		/// SupplierAccountCode depends on it.
		/// </summary>
		[XSpecialPrecachedObject(eXPrecachedSpecialType.AccountsProvider)]
		public Garrora.Accounting.AccountsProvider AccountsProvider { get; private set; }

		/// <summary>
		/// Unlike the other mapped strings, this property has a public setter and an explicit
		/// backing field, because its getter can substitute another value.
		/// </summary>
		[XGroupable]
		[GarroraReportOptions(true, true, "Supplier Account Code")]
		[XPropertyDependency("this",new string[] {"AccountsProvider", "CustomerAccountCode"})]
		[XField("SupplierAccountCode")] 
		public string SupplierAccountCode{
			get {
				// When the provider is Xero, the customer code is returned and the stored supplier
				// code is ignored. The stored code is kept, and it is returned again under any
				// other provider.
				if (AccountsProvider == Garrora.Accounting.AccountsProvider.Xero)
				{
					return CustomerAccountCode;
				}
				return _SupplierAccountCode;
			}
			// Always writes the backing field, even under Xero, where the getter will not return
			// what was written.
			set { _SupplierAccountCode = value; }
		}
		string _SupplierAccountCode;

		[GarroraReportOptions(true, false, "VAT Number")]		
		[XField("VATNumber")]
		public string VATNumber { get; private set; }

		[GarroraReportOptions(true, false, "On Hold")]
		[XGroupable]
		[XField("OnHold")]
		public bool OnHold { get; private set; }

		[GarroraReportOptions(true, false, "On Hold Date")]
		[XField("OnHoldDate")]
		public DateTime? OnHoldDate { get; private set; }

		[GarroraReportOptions(true, false, "Ceased Trading")]
		[XGroupable]
		[XField("CeasedTrading")]
		public bool CeasedTrading { get; private set; }

		[GarroraReportOptions(true, false, "Ceased Trading Date")]
		[XField("CeasedTradingDate")]
		public DateTime? CeasedTradingDate { get; private set; }

		[GarroraReportOptions(true, false, "Credit Limit", GarroraReportOptions.eDisplayFormat.Money)]
		[XField("CreditLimit")]
		public decimal CreditLimit { get; private set; }

		/// <summary>
		/// Stored as a percentage figure. MarkupDiscountAsFraction converts it for
		/// percent-formatted reports.
		/// </summary>
		[XField("MarkupDiscount")]
		public decimal MarkupDiscount { get; private set; }

		/// <summary>
		/// Divides by 100, so a MarkupDiscount of 12.5 gives 0.125 and -5 gives -0.05. Decimal
		/// arithmetic keeps the result exact.
		/// </summary>
		[GarroraReportOptions(true, false, "Markup/Discount", GarroraReportOptions.eDisplayFormat.Percent)]
		[XPropertyDependency("this", new string[] { "MarkupDiscount" })]
		public decimal MarkupDiscountAsFraction { get { return MarkupDiscount / 100; } }

		[GarroraReportOptions(true, false)]
		[XGroupable]
		[XField("Commissioned")]
		public bool Commissioned { get; private set; }
		
		[GarroraReportOptions(true, false, "Cash Only")]
		[XGroupable]
		[XField("CashOnly")]
		public bool CashOnly { get; private set; }
		
		/// <summary>
		/// The property name drops the trailing 2 of its column, CustomerNominalCode2, and
		/// LoadDataSpecific maps that column name to this property.
		/// </summary>
		[GarroraReportOptions(true, false, "Customer Nominal Code")]
		[XField("CustomerNominalCode2")]
		public string CustomerNominalCode { get; private set; }

		/// <summary>
		/// Loaded from the column SupplierNominalCode2, in the same way as CustomerNominalCode.
		/// </summary>
		[GarroraReportOptions(true, false, "Supplier Nominal Code")]
		[XField("SupplierNominalCode2")]
		public string SupplierNominalCode { get; private set; }

		[GarroraReportOptions(true, false, "Sage200 Sales CC")]
		[XField("Sage200SalesCostCentre")]
		public string Sage200SalesCostCentre { get; private set; }

		[GarroraReportOptions(true, false, "Sage200 Sales Dept")]
		[XField("Sage200SalesDept")]
		public string Sage200SalesDept { get; private set; }

		[GarroraReportOptions(true, false, "Sage200 Purchase CC")]
		[XField("Sage200PurchaseCostCentre")]
		public string Sage200PurchaseCostCentre { get; private set; }

		[GarroraReportOptions(true, false, "Sage200 Purchase Dept")]
		[XField("Sage200PurchaseDept")]
		public string Sage200PurchaseDept { get; private set; }

		#endregion
		#region Calculated Properties
		/// <summary>
		/// Backing field and flag for FullName. Once the flag is set, later changes to the name
		/// parts are not reflected.
		/// </summary>
		string _FullName;
		bool FullName_CACHED;
		[XPropertyDependency("this", new string[] { "FirstName", "Salutation", "Surname" })]
		public string FullName
		{
			get
			{
				if (!FullName_CACHED)
				{
					// Null parts concatenate as empty strings, and Trim removes only the outer
					// spaces. Salutation null with "Ann" and "Lee" gives "Ann Lee", but "Mr" with
					// an empty FirstName and "Lee" gives "Mr  Lee" with two inner spaces.
					_FullName = (Salutation + " " + FirstName + " " + Surname).Trim();
					FullName_CACHED = true;
				}

				return _FullName;
			}
		}

		[XGroupable]
		[GarroraReportOptions(true, false, "Status")]
		[XPropertyDependency("this", new string[] { "StatusClassificationID", "StatusClassification" })]
		public string StatusDescription
		{
			get
			{
				// Returns an empty string when the precached classification is missing, for
				// example when no classification matches StatusClassificationID.
				if (StatusClassification != null)
				{
					return StatusClassification.Description;
				}
				return "";
			}
		}

		/// <summary>
		/// Precached by StatusClassificationID. StatusDescription and StatusColour both fall back
		/// when it is null.
		/// </summary>
		[XPrecachedObjectProperty("StatusClassificationID")]
		public XClassification StatusClassification { get; private set; }

		[XField("StatusClassificationID")]
		public int StatusClassificationID { get; private set; }

		[XPropertyDependency("this", new string[] { "StatusClassificationID", "StatusClassification" })]
		public Color StatusColour
		{
			get
			{
				if (StatusClassification != null)
				{
					// The int is read as a 32-bit ARGB value, so the alpha channel comes from its
					// top byte. Without a classification the colour is white.
					return Color.FromArgb(StatusClassification.Colour);
				}
				else
				{
					return Color.White;
				}
			}
		}

		/// <summary>
		/// Backing field and flag for DisplayName. SetDisplayName writes both, so a forced name
		/// survives later reads.
		/// </summary>
		string _DisplayName;
		bool DisplayName_CACHED;
		[GarroraReportOptions(true, true, "Company Name")]
		[XPropertyDependency("this", new string[] { "FullName", "CompanyName", "RecordType" })]
		public string DisplayName
		{
			get
			{
				if (!DisplayName_CACHED)
				{
					// Uses CompanyName when RecordType maps to the Company type and FullName for
					// any other type. FullName is itself cached on its first read here.
					_DisplayName = (TCompany.GetCompanyType(RecordType) == TCompany.eCompanyType.Company ? CompanyName : FullName);
					DisplayName_CACHED = true;
				}

				return _DisplayName;
			}
		}

		public string DisplayNameFirstCharacter
		{
			get
			{
				// A null, empty or all-whitespace name gives an empty string. A name with a
				// leading space, such as " Acme", passes this check and returns " ".
				if (!string.IsNullOrWhiteSpace(DisplayName))
				{
					return DisplayName[0].ToString().ToUpper();
				}

				return "";
			}
		}

		/// <summary>
		/// Sets the name and marks it cached, so the DisplayName getter never recomputes it for
		/// this instance, whatever RecordType or the name fields hold.
		/// </summary>
		public void SetDisplayName(string name)
		{
			_DisplayName = name;
			DisplayName_CACHED = true;
		}

		/// <summary>
		/// Each MainAddress field property below reads one field of MainAddress, or an empty string
		/// when no main address was attached.
		/// </summary>
		[GarroraReportOptions(true, false, "Main Address Postcode")]
		[XPropertyDependency("MainAddress", new string[] { "Postcode" })]
		public string MainAddressPostCode
		{
			get
			{
				if (MainAddress != null)
				{
					return MainAddress.Postcode;
				}
				return "";
			}
		}

		[GarroraReportOptions(true, false, "Main Address Line 1")]
		[XPropertyDependency("MainAddress", new string[] { "Line1" })]
		public string MainAddressLine1
		{
			get
			{
				if (MainAddress != null)
				{
					return MainAddress.Line1;
				}
				return "";
			}
		}

		[GarroraReportOptions(true, false, "Main Address Line 2")]
		[XPropertyDependency("MainAddress", new string[] { "Line2" })]
		public string MainAddressLine2
		{
			get
			{
				if (MainAddress != null)
				{
					return MainAddress.Line2;
				}
				return "";
			}
		}

		[GarroraReportOptions(true, false, "Main Address Line 3")]
		[XPropertyDependency("MainAddress", new string[] { "Line3" })]
		public string MainAddressLine3
		{
			get
			{
				if (MainAddress != null)
				{
					return MainAddress.Line3;
				}
				return "";
			}
		}

		[GarroraReportOptions(true, false, "Main Address County")]
		[XPropertyDependency("MainAddress", new string[] { "County" })]
		public string MainAddressCounty
		{
			get
			{
				if (MainAddress != null)
				{
					return MainAddress.County;
				}
				return "";
			}
		}

		[GarroraReportOptions(true, false, "Main Address Country")]
		[XPropertyDependency("MainAddress", new string[] { "CountryCode" })]
		public string MainAddressCountryCode
		{
			get
			{
				if (MainAddress != null)
				{
					return MainAddress.CountryCode;
				}
				return "";
			}
		}

		[GarroraReportOptions(true, false, "Main Address Description")]
		[XPropertyDependency("MainAddress", new string[] { "Description" })]
		public string MainAddressDescription
		{
			get
			{
				if (MainAddress != null)
				{
					return MainAddress.Description;
				}
				return "";
			}
		}

		[GarroraReportOptions(true, false, "Main Address Website")]
		[XPropertyDependency("MainAddress", new string[] { "Website" })]
		public string MainAddressWebsite
		{
			get
			{
				if (MainAddress != null)
				{
					return MainAddress.Website;
				}
				return "";
			}
		}

		[GarroraReportOptions(true, false, "Main Address Town/City")]
		[XPropertyDependency("MainAddress", new string[] { "Town" })]
		public string MainAddressTown
		{
			get
			{
				if (MainAddress != null)
				{
					return MainAddress.Town;
				}
				return "";
			}
		}

		/// <summary>
		/// Matches the current-version Address row marked as the main address whose ForeignID is
		/// this ID and whose ForeignTable is "[Company]". The public setter lets callers replace it
		/// after loading.
		/// </summary>
		[XForeignKey("Address", "ForeignID|ForeignTable|CurrentVersion|MainAddress", "ID|#LITERAL_STRING#[Company]|#LITERAL_BOOL#{true}|#LITERAL_BOOL#{true}", eXReadOption.Active)]
		public XAddress MainAddress { get; set; }

		string _MainAddressText;
		bool MainAdressText_CACHED;
		[GarroraReportOptions(true, true, "Main Address")]
		[XPropertyDependency("MainAddress", new string[] { "Line1", "Line2", "Line3", "Town", "County", "Postcode", "CountryCode", "Country" })]
		public string MainAddressText
		{
			get
			{
				if (!MainAdressText_CACHED)
				{
					// Uses the same format call as MainAddressTextWithDescription, except that the
					// second argument is false here and true there. The dependency lists show that
					// argument adds the Description column.
					_MainAddressText = MainAddress == null ? "" : MainAddress.ToString(eAddressFormat.SingleLine, false, true);
					MainAdressText_CACHED = true;
				}

				return _MainAddressText;
			}
		}

		string _MainAddressTextWithDescription;
		bool MainAddressTextWithDescription_CACHED;
		[GarroraReportOptions(true, true, "Main Address (including Description)")]
		[XPropertyDependency("MainAddress", new string[] { "Description", "Line1", "Line2", "Line3", "Town", "County", "Postcode", "CountryCode", "Country" })]
		public string MainAddressTextWithDescription
		{
			get
			{
				if (!MainAddressTextWithDescription_CACHED)
				{
					_MainAddressTextWithDescription = MainAddress == null ? "" : MainAddress.ToString(eAddressFormat.SingleLine, true, true);
					MainAddressTextWithDescription_CACHED = true;
				}

				return _MainAddressTextWithDescription;
			}
		}

		/// <summary>
		/// Same match as MainAddress, with the InvoiceAddress flag in place of MainAddress.
		/// </summary>
		[XForeignKey("Address", "ForeignID|ForeignTable|CurrentVersion|InvoiceAddress", "ID|#LITERAL_STRING#[Company]|#LITERAL_BOOL#{true}|#LITERAL_BOOL#{true}", eXReadOption.Active)]
		public XAddress InvoiceAddress { get; set; }

		string _InvoiceAddressText;
		bool InvoiceAdressText_CACHED;
		[GarroraReportOptions(true, true, "Invoice Address")]
		[XPropertyDependency("InvoiceAddress", new string[] { "Line1", "Line2", "Line3", "Town", "County", "Postcode", "CountryCode", "Country" })]
		[XPropertyDependency("MainAddress", new string[] { "Line1", "Line2", "Line3", "Town", "County", "Postcode", "CountryCode", "Country" })]
		public string InvoiceAddressText
		{
			get
			{
				if (!InvoiceAdressText_CACHED)
				{
					// Falls back to the main address when there is no invoice address, and to an
					// empty string when there is neither. The result is cached like
					// MainAddressText.
					if (InvoiceAddress == null)
					{
						_InvoiceAddressText = MainAddress == null ? "" : MainAddress.ToString(eAddressFormat.SingleLine, false, true);
					}
					else
					{
						_InvoiceAddressText = InvoiceAddress == null ? "" : InvoiceAddress.ToString(eAddressFormat.SingleLine, false, true);
					}
					InvoiceAdressText_CACHED = true;
				}

				return _InvoiceAddressText;
			}
		}

		[XField("AccountManagerID")]
		public int AccountManagerID { get; private set; }

		/// <summary>
		/// A LEFT join on AccountManagerID that includes archived contacts, so a manager who has
		/// since been archived is still attached.
		/// </summary>
		[XForeignKey("Contact", "ID", "AccountManagerID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
		public XContact AccountManager { get; private set; }

		[XPropertyDependency("AccountManager", new string[] { "FullName" })]
		public string AccountManagerFullName
		{
			get
			{
				if (AccountManager != null)
				{
					return AccountManager.FullName;
				}
				return "";
			}
		}

		[XGroupable]
		[GarroraReportOptions(true, true, "Account Manager")]
		[XPropertyDependency("AccountManager", new string[] { "FirstName", "Surname" })]
		public string AccountManagerShortName
		{
			get
			{
				if (AccountManager != null)
				{
					// No Trim here, unlike FullName. A missing FirstName gives a leading space, as
					// in " Lee".
					return AccountManager.FirstName + " " + AccountManager.Surname;
				}
				return "";
			}
		}

		/// <summary>
		/// Joined on AddedUserID with a LEFT join and archived users included, so the creator's
		/// name stays available after that user is archived.
		/// </summary>
		[XForeignKey("User", "ID", "AddedUserID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
		public XUser CreatedByUser { get; private set; }

		[XGroupable]
		[GarroraReportOptions(true, false, "Created by")]
		[XPropertyDependency("CreatedByUser", new string[] { "DisplayName" })]
		public string CreatedByUserName
		{
			get
			{
				if (CreatedByUser != null)
				{
					return CreatedByUser.DisplayName;
				}
				return "";
			}
		}

		[GarroraReportOptions(true, false, "Main Contact")]
		[XPropertyDependency("MainAddress", new string[] { "MainContactName" })]
		public string MainContactName
		{
			get
			{
				// The MainContact properties read from MainAddress only and have no invoice
				// fallback, unlike the InvoiceContact properties.
				if (MainAddress != null)
				{
					return MainAddress.MainContactName;
				}
				return "";
			}
		}

		[GarroraReportOptions(true, false, "Main Contact Salutation")]
		[XPropertyDependency("MainAddress", new string[] { "MainContactSalutation" })]
		public string MainContactSalutation
		{
			get
			{
				if (MainAddress != null)
				{
					return MainAddress.MainContactSalutation;
				}
				return "";
			}
		}

		[GarroraReportOptions(true, false, "Main Contact First Name")]
		[XPropertyDependency("MainAddress", new string[] { "MainContactFirstName" })]
		public string MainContactFirstName
		{
			get
			{
				if (MainAddress != null)
				{
					return MainAddress.MainContactFirstName;
				}
				return "";
			}
		}

		[GarroraReportOptions(true, false, "Main Contact Surname")]
		[XPropertyDependency("MainAddress", new string[] { "MainContactSurname" })]
		public string MainContactSurname
		{
			get
			{
				if (MainAddress != null)
				{
					return MainAddress.MainContactSurname;
				}
				return "";
			}
		}

		[GarroraReportOptions(true, false, "Main Contact Tel No")]
		[XPropertyDependency("MainAddress", new string[] { "MainContactTelNo" })]
		public string MainContactTelephoneNumber
		{
			get
			{
				if (MainAddress != null)
				{
					return MainAddress.MainContactTelNo;
				}
				return "";
			}
		}

		[GarroraReportOptions(true, false, "Main Contact Mobile No")]
		[XPropertyDependency("MainAddress", new string[] { "MainContactMobileNumber" })]
		public string MainContactMobileNumber
		{
			get
			{
				if (MainAddress != null)
				{
					return MainAddress.MainContactMobileNumber;
				}
				return "";
			}
		}

		[GarroraReportOptions(true, false, "Main Contact Email")]
		[XPropertyDependency("MainAddress", new string[] { "MainContactEmail" })]
		public string MainContactEmail
		{
			get
			{
				if (MainAddress != null)
				{
					return MainAddress.MainContactEmail;
				}
				return "";
			}
		}

		[GarroraReportOptions(true, false, "Main Contact Fax No")]
		[XPropertyDependency("MainAddress", new string[] { "MainContactFaxNumber" })]
		public string MainContactFaxNumber
		{
			get
			{
				if (MainAddress != null)
				{
					return MainAddress.MainContactFaxNumber;
				}
				return "";
			}
		}
		
		[GarroraReportOptions(true, false, "Invoice Contact")]
		[XPropertyDependency("InvoiceAddress", new string[] { "InvoiceContactName" })]
		[XPropertyDependency("MainAddress", new string[] { "InvoiceContactName" })]
		public string InvoiceContactName
		{
			get
			{
				// Invoice contact fields come from the invoice address when one exists, then from
				// the main address, then an empty string. The same order applies to each
				// InvoiceContact property below.
				if (InvoiceAddress == null)
				{
					if (MainAddress == null)
					{
						return "";
					}
					else
					{
						return MainAddress.InvoiceContactName;
					}
				}
				else
				{
					return InvoiceAddress.InvoiceContactName;
				}
			}
		}

		[GarroraReportOptions(true, false, "Invoice Contact Salutation")]
		[XPropertyDependency("InvoiceAddress", new string[] { "InvoiceContactSalutation" })]
		[XPropertyDependency("MainAddress", new string[] { "InvoiceContactSalutation" })]
		public string InvoiceContactSalutation
		{
			get
			{
				if (InvoiceAddress == null)
				{
					if (MainAddress == null)
					{
						return "";
					}
					else
					{
						return MainAddress.InvoiceContactSalutation;
					}
				}
				else
				{
					return InvoiceAddress.InvoiceContactSalutation;
				}
			}
		}

		[GarroraReportOptions(true, false, "Invoice Contact First Name")]
		[XPropertyDependency("InvoiceAddress", new string[] { "InvoiceContactFirstName" })]
		[XPropertyDependency("MainAddress", new string[] { "InvoiceContactFirstName" })]
		public string InvoiceContactFirstName
		{
			get
			{
				if (InvoiceAddress == null)
				{
					if (MainAddress == null)
					{
						return "";
					}
					else
					{
						return MainAddress.InvoiceContactFirstName;
					}
				}
				else
				{
					return InvoiceAddress.InvoiceContactFirstName;
				}
			}
		}

		[GarroraReportOptions(true, false, "Invoice Contact Surname")]
		[XPropertyDependency("InvoiceAddress", new string[] { "InvoiceContactSurname" })]
		[XPropertyDependency("MainAddress", new string[] { "InvoiceContactSurname" })]
		public string InvoiceContactSurname
		{
			get
			{
				if (InvoiceAddress == null)
				{
					if (MainAddress == null)
					{
						return "";
					}
					else
					{
						return MainAddress.InvoiceContactSurname;
					}
				}
				else
				{
					return InvoiceAddress.InvoiceContactSurname;
				}
			}
		}

		[GarroraReportOptions(true, false, "Invoice Contact Tel No")]
		[XPropertyDependency("InvoiceAddress", new string[] { "InvoiceContactTelNo" })]
		[XPropertyDependency("MainAddress", new string[] { "InvoiceContactTelNo" })]
		public string InvoiceContactTelephoneNumber
		{
			get
			{
				if (InvoiceAddress == null)
				{
					if (MainAddress == null)
					{
						return "";
					}
					else
					{
						return MainAddress.InvoiceContactTelNo;
					}
				}
				else
				{
					return InvoiceAddress.InvoiceContactTelNo;
				}
			}
		}

		[GarroraReportOptions(true, false, "Invoice Contact Mobile No")]
		[XPropertyDependency("InvoiceAddress", new string[] { "InvoiceContactMobileNumber" })]
		[XPropertyDependency("MainAddress", new string[] { "InvoiceContactMobileNumber" })]
		public string InvoiceContactMobileNumber
		{
			get
			{
				if (InvoiceAddress == null)
				{
					if (MainAddress == null)
					{
						return "";
					}
					else
					{
						return MainAddress.InvoiceContactMobileNumber;
					}
				}
				else
				{
					return InvoiceAddress.InvoiceContactMobileNumber;
				}
			}
		}

		[GarroraReportOptions(true, false, "Invoice Contact Email")]
		[XPropertyDependency("InvoiceAddress", new string[] { "InvoiceContactEmail" })]
		[XPropertyDependency("MainAddress", new string[] { "InvoiceContactEmail" })]
		public string InvoiceContactEmail
		{
			get
			{
				if (InvoiceAddress == null)
				{
					if (MainAddress == null)
					{
						return "";
					}
					else
					{
						return MainAddress.InvoiceContactEmail;
					}
				}
				else
				{
					return InvoiceAddress.InvoiceContactEmail;
				}
			}
		}

		[GarroraReportOptions(true, false, "Invoice Contact Fax No")]
		[XPropertyDependency("InvoiceAddress", new string[] { "InvoiceContactFaxNo" })]
		[XPropertyDependency("MainAddress", new string[] { "InvoiceContactFaxNo" })]
		public string InvoiceContactFaxNo
		{
			get
			{
				if (InvoiceAddress == null)
				{
					if (MainAddress == null)
					{
						return "";
					}
					else
					{
						return MainAddress.InvoiceContactFaxNo;
					}
				}
				else
				{
					return InvoiceAddress.InvoiceContactFaxNo;
				}
			}
		}

		/// <summary>
		/// Gives the same text as InvoiceAddressText but is not cached, so it reflects the
		/// addresses at each read.
		/// </summary>
		[XPropertyDependency("MainAddress", new string[] { "Line1", "Line2", "Line3", "Town", "County", "Postcode" })]
		[XPropertyDependency("InvoiceAddress", new string[] { "Line1", "Line2", "Line3", "Town", "County", "Postcode" })]
		public string InvoiceAddressOneLine
		{
			get
			{
				if (InvoiceAddress != null)
				{
					return InvoiceAddress.ToString(eAddressFormat.SingleLine, false, true);
				}
				if (MainAddress != null)
				{
					return MainAddress.ToString(eAddressFormat.SingleLine, false, true);
				}
				return "";
			}
		}

		string _MainAddressReference;
		bool MainAddressReference_CACHED;
		[XPropertyDependency("MainAddress", new string[] { "Reference" })]
		public string MainAddressReference
		{
			get
			{
				if (!MainAddressReference_CACHED)
				{
					// Cached on first read, with an empty string when there is no main address.
					_MainAddressReference = MainAddress == null ? "" : MainAddress.Reference;
					MainAddressReference_CACHED = true;
				}

				return _MainAddressReference;
			}
		}

		[XField("CurrencyID")]
		public int CurrencyID { get; private set; }

		/// <summary>
		/// Precached by CurrencyID. The three currency properties below return empty strings when
		/// it is null.
		/// </summary>
		[XPrecachedObjectProperty("CurrencyID")]
		public XCurrency Currency { get; private set; }

		[XGroupable]
		[GarroraReportOptions(true, false, "Currency Symbol")]
		[XPropertyDependency("this", new string[] { "Currency" })]
		public string CurrencySymbol
		{
			get
			{
				if (Currency != null)
				{
					return Currency.Symbol;
				}
				return "";
			}
		}

		[XPropertyDependency("this", new string[] { "Currency" })]
		public string Currency_ISOCODEA
		{
			get
			{
				if (Currency != null)
				{
					return Currency.ISOCODEA;
				}
				return "";
			}
		}

		[XPropertyDependency("this", new string[] { "Currency" })]
		public string CurrencyDisplayFormat
		{
			get
			{
				if (Currency != null)
				{
					return Currency.DisplayFormat;
				}
				return "";
			}
		}

		string _MainTelephoneNumber;
		bool MainTelephoneNumber_CACHED;
		
		[GarroraReportOptions(true, false, "Main Tel No")]
		[XPropertyDependency("MainAddress", new string[] { "TelephoneNumber" })]
		public string MainTelephoneNumber
		{
			get
			{
				if (!MainTelephoneNumber_CACHED)
				{
					// With no main address the field is never assigned, so this returns null
					// rather than the empty string most other properties return. The flag is still
					// set, so a main address attached later is not seen.
					if (MainAddress != null)
					{
						_MainTelephoneNumber = MainAddress.TelephoneNumber;
					}
					MainTelephoneNumber_CACHED = true;
				}

				return _MainTelephoneNumber;
			}
		}

		string _MainFaxNumber;
		bool MainFaxNumber_CACHED;

		[GarroraReportOptions(true, false, "Main Fax No")]
		[XPropertyDependency("MainAddress", new string[] { "FaxNumber" })]
		public string MainFaxNumber
		{
			get
			{
				if (!MainFaxNumber_CACHED)
				{
					// Same as MainTelephoneNumber: null, not empty, when there is no main address,
					// and cached either way.
					if (MainAddress != null)
					{
						_MainFaxNumber = MainAddress.FaxNumber;
					}
					MainFaxNumber_CACHED = true;
				}

				return _MainFaxNumber;
			}
		}

		string _MainEmail;
		bool MainEmail_CACHED;

		[GarroraReportOptions(true, false, "Main Email")]
		[XPropertyDependency("MainAddress", new string[] { "Email" })]
		public string MainEmail
		{
			get
			{
				if (!MainEmail_CACHED)
				{
					// Left null, not empty, when there is no main address, and the flag is set
					// either way.
					if (MainAddress != null)
					{
						_MainEmail = MainAddress.Email;
					}
					MainEmail_CACHED = true;
				}

				return _MainEmail;
			}
		}

		string _MainURL;
		bool MainURL_CACHED;

		[GarroraReportOptions(true, false, "Main Website")]
		[XPropertyDependency("MainAddress", new string[] { "URL" })]
		public string MainURL
		{
			get
			{
				if (!MainURL_CACHED)
				{
					// Same null-when-missing behaviour as the other cached main-address contact
					// fields.
					if (MainAddress != null)
					{
						_MainURL = MainAddress.URL;
					}
					MainURL_CACHED = true;
				}

				return _MainURL;
			}
		}

		string _InvoiceTelephoneNumber;
		bool InvoiceTelephoneNumber_CACHED;

		[GarroraReportOptions(true, false, "Invoice Tel No")]
		[XPropertyDependency("InvoiceAddress", new string[] { "TelephoneNumber" })]
		[XPropertyDependency("MainAddress", new string[] { "TelephoneNumber" })]
		public string InvoiceTelephoneNumber
		{
			get
			{
				if (!InvoiceTelephoneNumber_CACHED)
				{
					// Takes the invoice address value if an invoice address exists, even if that
					// value is empty, and only otherwise uses the main address. With neither
					// address the result stays null and is cached.
					if (InvoiceAddress != null)
					{
						_InvoiceTelephoneNumber = InvoiceAddress.TelephoneNumber;
					}
					else if (MainAddress != null)
					{
						_InvoiceTelephoneNumber = MainAddress.TelephoneNumber;
					}
					InvoiceTelephoneNumber_CACHED = true;
				}

				return _InvoiceTelephoneNumber;
			}
		}

		string _InvoiceFaxNumber;
		bool InvoiceFaxNumber_CACHED;

		[GarroraReportOptions(true, false, "Invoice Fax No")]
		[XPropertyDependency("InvoiceAddress", new string[] { "FaxNumber" })]
		[XPropertyDependency("MainAddress", new string[] { "FaxNumber" })]
		public string InvoiceFaxNumber
		{
			get
			{
				if (!InvoiceFaxNumber_CACHED)
				{
					// Same order and null result as InvoiceTelephoneNumber.
					if (InvoiceAddress != null)
					{
						_InvoiceFaxNumber = InvoiceAddress.FaxNumber;
					}
					else if (MainAddress != null)
					{
						_InvoiceFaxNumber = MainAddress.FaxNumber;
					}
					InvoiceFaxNumber_CACHED = true;
				}

				return _InvoiceFaxNumber;
			}
		}

		string _InvoiceEmail;
		bool InvoiceEmail_CACHED;

		[GarroraReportOptions(true, false, "Invoice Email")]
		[XPropertyDependency("InvoiceAddress", new string[] { "Email" })]
		[XPropertyDependency("MainAddress", new string[] { "Email" })]
		public string InvoiceEmail
		{
			get
			{
				if (!InvoiceEmail_CACHED)
				{
					// An empty email on an existing invoice address is returned as is; the
					// main-address email is used only when there is no invoice address.
					if (InvoiceAddress != null)
					{
						_InvoiceEmail = InvoiceAddress.Email;
					}
					else if (MainAddress != null)
					{
						_InvoiceEmail = MainAddress.Email;
					}
					InvoiceEmail_CACHED = true;
				}

				return _InvoiceEmail;
			}
		}

		string _InvoiceURL;
		bool InvoiceURL_CACHED;

		[GarroraReportOptions(true, false, "Invoice Website")]
		[XPropertyDependency("InvoiceAddress", new string[] { "URL" })]
		[XPropertyDependency("MainAddress", new string[] { "URL" })]
		public string InvoiceURL
		{
			get
			{
				if (!InvoiceURL_CACHED)
				{
					// Same order and null result as InvoiceTelephoneNumber.
					if (InvoiceAddress != null)
					{
						_InvoiceURL = InvoiceAddress.URL;
					}
					else if (MainAddress != null)
					{
						_InvoiceURL = MainAddress.URL;
					}
					InvoiceURL_CACHED = true;
				}

				return _InvoiceURL;
			}
		}

		/// <summary>
		/// Every active Address row with ForeignTable "Company", with no CurrentVersion or
		/// main-address filter. BuildResultSpecific does not read it, so it stays null there.
		/// </summary>
		[XForeignKey("Address", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#Company", eXReadOption.Active)]
		public List<XAddress> Sites { get; private set; }

		[XForeignKey("Call", "CompanyID", "ID", eXReadOption.Active)]
		public List<XCall> CallHistory { get; private set; }

		[XPropertyDependency("CallHistory", new string[] { "CallDateAndTime", "InternalCallType" })]
		public DateTime? MostRecentCall
		{
			get
			{
				// Returns null both when no call history was attached and when it holds no entries
				// of the plain Call type.
				if (CallHistory == null)
				{
					return null;
				}
				else
				{
					// Only entries whose InternalCallType is Call count. Other call types never
					// affect the result.
					List<XCall> calls = CallHistory.FindAll(o => (o.InternalCallType == TCall.eCallType.Call));
					if (calls.Count == 0)
					{
						return null;
					}
					else
					{
						// Returns the latest CallDateAndTime among the filtered calls, not the
						// first one in list order.
						return calls.Max(o => (o.CallDateAndTime));
					}
				}
			}
		}

		[XForeignKey("Invoice", "CompanyID", "ID", eXReadOption.Active)]
		public List<XInvoice> Invoices { get; private set; }

		#region Note/invoice date for GDPR
		/// <summary>
		/// These two have no XField and are not set in either load method, so they hold only what
		/// callers assign.
		/// </summary>
		public DateTime? MostRecentCallGDPR { get; set; }
		public DateTime? MostRecentInvoiceDateGDPR { get; set; }

		#endregion

		/// <summary>
		/// Copied as is from its column with the date below. This class changes no other field
		/// based on it.
		/// </summary>
		[XField("Anonymised")]
		public bool Anonymised { get; private set; }

		[XField("AnonymisedDate")]
		public DateTime? AnonymisedDate { get; private set; }

		#endregion

		#region LoadData

		/// <summary>
		/// Each string must match a property name exactly. Notes_FORPRELOAD is read here but Notes
		/// and Sites are not, so those are filled elsewhere or stay null.
		/// </summary>
		internal override void BuildResultSpecific(string path, XStuff stuff)
		{
			ReadList<XCompany, XClassificationLink>(path, stuff, "ClassificationLinks", true);
			ReadSingleton<XCompany, XAddress>(path, stuff, "MainAddress", true);
			ReadSingleton<XCompany, XAddress>(path, stuff, "InvoiceAddress", true);
			ReadSingleton<XCompany, XContact>(path, stuff, "AccountManager", true);
			ReadSingleton<XCompany, XUser>(path, stuff, "CreatedByUser", true);
			ReadSingleton<XCompany, XCurrency>(path, stuff, "Currency", true);
			ReadList<XCompany, XNote>(path, stuff, "Notes_FORPRELOAD", true);
			ReadList<XCompany, XCall>(path, stuff, "CallHistory", true);
			ReadList<XCompany, XInvoice>(path, stuff, "Invoices", true);
			ReadList<XCompany, XContract>(path, stuff, "Contracts", true);
		}
		protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
		{
			// Only the columns in nonXBaseFieldItems are visited. A property whose column is
			// absent keeps its current value.
			foreach (var fieldItem in nonXBaseFieldItems)
			{
				// A field name with no matching case falls through the switch and is ignored,
				// because there is no default branch.
				switch (fieldItem.FieldName)
				{
					case "RecordType": RecordType = XAssignValue(RecordType, dr[fieldItem.Ordinal]); break;
					case "CompanyName": CompanyName = XAssignValue(CompanyName, dr[fieldItem.Ordinal]); break;
					case "FirstName": FirstName = XAssignValue(FirstName, dr[fieldItem.Ordinal]); break;
					case "Salutation": Salutation = XAssignValue(Salutation, dr[fieldItem.Ordinal]); break;
					case "Surname": Surname = XAssignValue(Surname, dr[fieldItem.Ordinal]); break;
					case "CustomerAccountCode": CustomerAccountCode = XAssignValue(CustomerAccountCode, dr[fieldItem.Ordinal]); break;
					// The first argument is the getter's value, which under Xero is
					// CustomerAccountCode. The result goes through the public setter into the
					// backing field.
					case "SupplierAccountCode": SupplierAccountCode = XAssignValue(SupplierAccountCode, dr[fieldItem.Ordinal]); break;
					case "StatusClassificationID": StatusClassificationID = XAssignValue(StatusClassificationID, dr[fieldItem.Ordinal]); break;
					case "Customer": Customer = XAssignValue(Customer, dr[fieldItem.Ordinal]); break;
					case "Supplier": Supplier = XAssignValue(Supplier, dr[fieldItem.Ordinal]); break;
					case "Other": Other = XAssignValue(Other, dr[fieldItem.Ordinal]); break;
					case "TravelAtWorkRates": TravelAtWorkRates = XAssignValue(TravelAtWorkRates, dr[fieldItem.Ordinal]); break;
					case "OverrideProductVATCode": OverrideProductVATCode = XAssignValue(OverrideProductVATCode, dr[fieldItem.Ordinal]); break;
					case "GeneralVATCode": GeneralVATCode = XAssignValue(GeneralVATCode, dr[fieldItem.Ordinal]); break;
					case "LabourVATCode": LabourVATCode = XAssignValue(LabourVATCode, dr[fieldItem.Ordinal]); break;
					case "MiscVATCode": MiscVATCode = XAssignValue(MiscVATCode, dr[fieldItem.Ordinal]); break;
					case "MaterialsVATCode": MaterialsVATCode = XAssignValue(MaterialsVATCode, dr[fieldItem.Ordinal]); break;
					case "CarriageVATCode": CarriageVATCode = XAssignValue(CarriageVATCode, dr[fieldItem.Ordinal]); break;
					case "CalloutVATCode": CalloutVATCode = XAssignValue(CalloutVATCode, dr[fieldItem.Ordinal]); break;
					case "AccountsDepartment": AccountsDepartment = XAssignValue(AccountsDepartment, dr[fieldItem.Ordinal]); break;
					case "Terms": Terms = XAssignValue(Terms, dr[fieldItem.Ordinal]); break;
					case "NettMonthly": NettMonthly = XAssignValue(NettMonthly, dr[fieldItem.Ordinal]); break;
					case "VATNumber": VATNumber = XAssignValue(VATNumber, dr[fieldItem.Ordinal]); break;
					case "OnHold": OnHold = XAssignValue(OnHold, dr[fieldItem.Ordinal]); break;
					case "OnHoldDate": OnHoldDate = XAssignValue(OnHoldDate, dr[fieldItem.Ordinal]); break;
					case "Commissioned": Commissioned = XAssignValue(Commissioned, dr[fieldItem.Ordinal]); break;
					case "CashOnly": CashOnly = XAssignValue(CashOnly, dr[fieldItem.Ordinal]); break;
					case "CeasedTrading": CeasedTrading = XAssignValue(CeasedTrading, dr[fieldItem.Ordinal]); break;
					case "CeasedTradingDate": CeasedTradingDate = XAssignValue(CeasedTradingDate, dr[fieldItem.Ordinal]); break;
					case "CreditLimit": CreditLimit = XAssignValue(CreditLimit, dr[fieldItem.Ordinal]); break;
					case "MarkupDiscount": MarkupDiscount = XAssignValue(MarkupDiscount, dr[fieldItem.Ordinal]); break;
					// Matches the column name CustomerNominalCode2 but assigns the property
					// CustomerNominalCode. The next case does the same for the supplier code.
					case "CustomerNominalCode2": CustomerNominalCode = XAssignValue(CustomerNominalCode, dr[fieldItem.Ordinal]); break;
					case "SupplierNominalCode2": SupplierNominalCode = XAssignValue(SupplierNominalCode, dr[fieldItem.Ordinal]); break;
					case "Sage200SalesCostCentre": Sage200SalesCostCentre = XAssignValue(Sage200SalesCostCentre, dr[fieldItem.Ordinal]); break;
					case "Sage200SalesDept": Sage200SalesDept = XAssignValue(Sage200SalesDept, dr[fieldItem.Ordinal]); break;
					case "Sage200PurchaseCostCentre": Sage200PurchaseCostCentre = XAssignValue(Sage200PurchaseCostCentre, dr[fieldItem.Ordinal]); break;
					case "Sage200PurchaseDept": Sage200PurchaseDept = XAssignValue(Sage200PurchaseDept, dr[fieldItem.Ordinal]); break;
					// CurrencyID and AccountManagerID are the keys that Currency and
					// AccountManager are resolved from.
					case "CurrencyID": CurrencyID = XAssignValue(CurrencyID, dr[fieldItem.Ordinal]); break;
					case "AccountManagerID": AccountManagerID = XAssignValue(AccountManagerID, dr[fieldItem.Ordinal]); break;
					case "ContactsWithHubspotID": ContactsWithHubspotID = XAssignValue(ContactsWithHubspotID, dr[fieldItem.Ordinal]); break;
					case "Anonymised": Anonymised = XAssignValue(Anonymised, dr[fieldItem.Ordinal]); break;
					case "AnonymisedDate": AnonymisedDate = XAssignValue(AnonymisedDate, dr[fieldItem.Ordinal]); break;
				}
			}
		}
		#endregion
	}
}
