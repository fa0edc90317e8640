/*
 * Maps one vehicle row to an object and back. Property setters pass values through change checks,
 * LoadDataSpecific fills the backing fields from a data reader, and UpdateSpecific writes them
 * back as a list of named columns. Related data loads lazily on first read and is held until its
 * _CACHED flag is cleared: four reminder link containers, vehicle records, two document lists,
 * cylinders, the staff contact and three classifications. A save runs in a fixed order: changed
 * containers and child lists first, then the row itself, a history entry when the staff member
 * changed, and finally a reminder recalculation while TriggerReminderCalc is set. The class also
 * builds reminder subject and message text and inserts the default classification groups for
 * vehicles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;
using System.Runtime.Serialization;
using System.ComponentModel;

using Core.Exceptions;


using Garrora.Interfaces;
using Garrora.Attributes;
using Garrora.Utilities;
namespace Garrora.Data
{
/// <summary>
/// TVehicle is responsible for interfacing with Vehicle table in db.
/// </summary>
	[DataContract]
	public class TVehicle : TBase,IHasNotes , IHasDocuments , IHasCylinders,IHasReminderNotificationDescriptor ,IIsSyncable,ISupportsPropertyChangeNotificationsV2
	{

		// Database table details
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TVehicle)].DatabaseTable;
		/// <summary>
		/// Both static names come from the shared metadata entry for this type. The table name is
		/// used in the SQL built by GetList, as the ForeignTable of saved reminder containers, and
		/// in missing-column reports.
		/// </summary>
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TVehicle)].FriendlyName;
		/// <summary>
		/// Hands the static names to the base class, so its shared save and load code works against
		/// this table without knowing the vehicle type.
		/// </summary>
		protected override string GetObjectFriendlyName
		{
			get { return FriendlyName; }
		}
		protected override string GetDatabaseTableName
		{
			get { return DatabaseTableName; }
		}

		/// <summary>
		/// Set by any change to a due date or reminder setting, and by a changed reminder container
		/// during save. UpdateSpecific clears it and recalculates all four reminder kinds.
		/// </summary>
		public bool TriggerReminderCalc;

		/// <summary>
		/// The start is the due date moved back by the reminder days, plus only the time of day of
		/// MOTReminderTime. For example, MOTDue 10 March 00:00 with 14 days and a reminder time of
		/// 09:30 gives 24 February 09:30. The date part of the reminder time plays no part. A
		/// negative day count moves the start after the due date. A null due date gives null, and
		/// UpdateSpecific then writes a null start column.
		/// </summary>
		public DateTime? MOTReminderStartDateTime
		{
			get
			{
				if (MOTDue.HasValue)
					return MOTDue.Value.AddDays(-MOTReminderDays).AddTicks(MOTReminderTime.TimeOfDay.Ticks);
				return null;
			}
		}
		/// <summary>
		/// Same rule as the MOT start time, using the insurance due date, days and time of day. For
		/// example, InsuranceDue 1 June with 7 days and 08:00 gives 25 May 08:00.
		/// </summary>
		public DateTime? InsuranceReminderStartDateTime
		{
			get
			{
				if (InsuranceDue.HasValue)
					return InsuranceDue.Value.AddDays(-InsuranceReminderDays).AddTicks(InsuranceReminderTime.TimeOfDay.Ticks);
				return null;
			}
		}
		/// <summary>
		/// Same rule for tax: for example, TaxDue 31 January with 30 days and 10:15 gives 1 January
		/// 10:15. It is null whenever TaxDue is null.
		/// </summary>
		public DateTime? TaxReminderStartDateTime
		{
			get
			{
				if (TaxDue.HasValue)
					return TaxDue.Value.AddDays(-TaxReminderDays).AddTicks(TaxReminderTime.TimeOfDay.Ticks);
				return null;
			}
		}
		/// <summary>
		/// Same rule for service. This property and the other three start times are computed on
		/// every read and have no backing field. Their stored values change only when
		/// UpdateSpecific writes the row again.
		/// </summary>
		public DateTime? ServiceReminderStartDateTime
		{
			get
			{
				if (ServiceDue.HasValue)
					return ServiceDue.Value.AddDays(-ServiceReminderDays).AddTicks(ServiceReminderTime.TimeOfDay.Ticks);
				return null;
			}
		}

		/// <summary>
		/// A fixed value. Every vehicle reports the same reminder source, whichever of its four
		/// reminder kinds is involved. The kind is told apart by the container context instead.
		/// </summary>
		public eReminderSource ReminderSource
		{
			get
			{
				return eReminderSource.Vehicle;
			}
		}

		/// <summary>
		/// Backing fields start at their type defaults (0, null or false) on a new object.
		/// LoadDataSpecific assigns them directly, so loading never runs the setters' change
		/// checks.
		/// </summary>
		private int _VehicleTypeClassificationID;
		private int _FuelTypeClassificationID;
		private int _Doors;
		private int _PurchaseTypeClassificationID;
		private int _PurchaseMileage;
		private DateTime? _PurchaseDate;
		private decimal _PurchaseCost;
		private decimal _P11dValue;

		private string _DocumentRef;
		private string _Colour;
		private string _TyreDetails;
		private string _TaxClass;
		private int _TaxPeriod;
		private DateTime? _LastTaxDate;
		private string _AssetNo;
		private string _EngineCapacity;
		private string _EngineNumber;
		private string _VIN;
		private string _CO2;
		private string _KeyNo;
		private string _RadioCode;
		private DateTime? _MOTDue;
		private DateTime? _InsuranceDue;
		private DateTime? _TaxDue;
		private DateTime? _ServiceDue;
		private int _InsurancePeriod;
		private DateTime? _LastInsuranceRenewal;
		private int _NextServiceMileage;
		private DateTime? _MechWarrantyExpires;
		private DateTime? _BodyWarrantyExpires;
		private bool _Sold;
		private DateTime? _SoldDate;
		private decimal _SoldValue;
		private bool _RetiredOrScrapped;
		private DateTime? _RetiredScrappedDate;

		/// <summary>
		/// The per-kind reminder settings come in three groups: on/off flags, days before the due
		/// date, and time of day. Every setter among them sets TriggerReminderCalc, so a save after
		/// any change recalculates all four reminder kinds.
		/// </summary>
		private bool _EnableMOTReminder;
		private bool _EnableInsuranceReminder;
		private bool _EnableTaxReminder;
		private bool _EnableServiceReminder;

		/// <summary>
		/// These are subtracted from the matching due date by the start-time properties above. Zero
		/// makes the reminder start on the due date itself.
		/// </summary>
		private int _MOTReminderDays;
		private int _InsuranceReminderDays;
		private int _TaxReminderDays;
		private int _ServiceReminderDays;

		/// <summary>
		/// Only the TimeOfDay of these values is used. A new vehicle holds DateTime.MinValue here,
		/// which adds no time, so the start falls at the due date's own time.
		/// </summary>
		private DateTime _MOTReminderTime;
		private DateTime _InsuranceReminderTime;
		private DateTime _TaxReminderTime;
		private DateTime _ServiceReminderTime;

		#region Properties

		/// <summary>
		/// A ContactID of 0 or less means no staff member: Contact then stays null, and Staff,
		/// RegAndStaff and VehicleDiplay leave the name out.
		/// </summary>
		[PCNProperty(typeof(int), "Staff", "ContactID", DropDownSpec = "STAFF_MEMBERS_DROPDOWN")]
		[PCNLookUpValue(typeof(TContact), "DisplayName")]
		[DataMember()]
		public int ContactID
		{
			get { return _ContactID; }
			set
			{
				// The body runs only when propertyChangeChecks returns true. The other value
				// properties below repeat this pattern, so an unchanged assignment triggers no
				// notification, flag or cache reset.
				if (propertyChangeChecks(this, _ContactID, value, nameof(ContactID)))
				{
					// The previous ContactID is kept so UpdateSpecific can log a staff change. For
					// a new vehicle the first assignment records 0, and 0 never produces a history
					// entry.
					_PrevContactID = _ContactID;
					_ContactID = value;
					// Drops the cached Contact so the next read loads the newly assigned staff
					// member.
					Contact_CACHED = false;					
					// GetCurrentMethod inside a setter returns the accessor's own name, so
					// afterPropertyChanged receives "set_ContactID" rather than "ContactID". The
					// other setters pass their accessor names the same way.
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		private int _ContactID;


		/// <summary>
		/// Registration is used in DisplayName, RegAndStaff, VehicleDiplay, ToString and every
		/// reminder subject and message, so a null value shows up as empty text in all of them.
		/// </summary>
		[DataMember()]
		[DatabaseFieldName("Registration")]
		[ObjectTree("Registration", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		[PCNProperty(typeof(string), "Registration", "Registration")]
		public string Registration
		{
			get { return _Registration; }
			set
			{
				if (propertyChangeChecks(this, _Registration, value, nameof(Registration)))
				{
					_Registration = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		private string _Registration;

		/// <summary>
		/// A non-nullable date, so a new vehicle holds DateTime.MinValue until it is set or loaded.
		/// UpdateSpecific writes it on every row write.
		/// </summary>
		[ObjectTree("First Registration Date", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		[PCNProperty(typeof(DateTime), "First Registration Date", "FirstRegistrationDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		public DateTime FirstRegistrationDate
		{
			get { return _FirstRegistrationDate; }
			set
			{
				if (propertyChangeChecks(this, _FirstRegistrationDate, value, nameof(FirstRegistrationDate)))
				{
					_FirstRegistrationDate = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		private DateTime _FirstRegistrationDate;

		[DataMember()]
		[DatabaseFieldName("Make")]
		[ObjectTree("Make", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		[PCNProperty(typeof(string), "Make", "Make")]
		public string Make
		{
			get { return _Make; }
			set
			{
				if (propertyChangeChecks(this, _Make, value, nameof(Make)))
				{
					_Make = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		private string _Make;

		[DataMember()]
		[DatabaseFieldName("Model")]
		[ObjectTree("Model", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		[PCNProperty(typeof(string), "Model", "Model")]
		public string Model
		{
			get { return _Model; }
			set
			{
				if (propertyChangeChecks(this, _Model, value, nameof(Model)))
				{
					_Model = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		private string _Model;

		/// <summary>
		/// The ID is resolved to text in two ways. VehicleType queries on every read, while
		/// VehicleTypeClassified caches its result. This setter leaves VehicleTypeClassified_CACHED
		/// as it is, so an object cached earlier stays until that flag is reset.
		/// </summary>
		[PCNProperty(typeof(int), "Vehicle Type", "VehicleTypeClassificationID", DropDownSpec="VEHICLE_TYPE_DROPDOWN")]
		[PCNLookUpValue(typeof(TClassification), "Description")]
		public int VehicleTypeClassificationID
		{
			get { return _VehicleTypeClassificationID; }
			set
			{
				if (propertyChangeChecks(this, _VehicleTypeClassificationID, value, nameof(VehicleTypeClassificationID)))
				{
					_VehicleTypeClassificationID = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// Resolved by FuelType on every read and by the cached FuelTypeClassified. A change here
		/// leaves FuelTypeClassified_CACHED untouched.
		/// </summary>
		[PCNProperty(typeof(int), "Fuel Type", "FuelTypeClassificationID", DropDownSpec="VEHICLE_FUELTYPE_DROPDOWN")]
		[PCNLookUpValue(typeof(TClassification), "Description")]
		public int FuelTypeClassificationID
		{
			get { return _FuelTypeClassificationID; }
			set
			{
				if (propertyChangeChecks(this, _FuelTypeClassificationID, value, nameof(FuelTypeClassificationID)))
				{
					_FuelTypeClassificationID = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// A plain stored count, written to the Doors column. Nothing in this class checks its
		/// range.
		/// </summary>
		[ObjectTree("No. Of Doors", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		[PCNProperty(typeof(int), "No. Of Doors", "Doors")]
		public int Doors
		{
			get { return _Doors; }
			set
			{
				if (propertyChangeChecks(this, _Doors, value, nameof(Doors)))
				{
					_Doors = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// Resolved by PurchaseType on every read and by the cached PurchaseTypeClassified. This
		/// setter leaves that cache flag untouched.
		/// </summary>
		[PCNProperty(typeof(int), "Purchase Type", "PurchaseTypeClassificationID", DropDownSpec="VEHICLE_PURCHASETYPE_DROPDOWN")]
		[PCNLookUpValue(typeof(TClassification), "Description")]
		public int PurchaseTypeClassificationID
		{
			get { return _PurchaseTypeClassificationID; }
			set
			{
				if (propertyChangeChecks(this, _PurchaseTypeClassificationID, value, nameof(PurchaseTypeClassificationID)))
				{
					_PurchaseTypeClassificationID = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// Stored as given. Nothing here compares it with NextServiceMileage.
		/// </summary>
		[PCNProperty(typeof(int), "Purchase Mileage", "PurchaseMileage")]
		[ObjectTree("Purchase Mileage", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public int PurchaseMileage
		{
			get { return _PurchaseMileage; }
			set
			{
				if (propertyChangeChecks(this, _PurchaseMileage, value, nameof(PurchaseMileage)))
				{
					_PurchaseMileage = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// Nullable, so a vehicle can have no purchase date. Null is passed to the PurchaseDate
		/// column as it is.
		/// </summary>
		[PCNProperty(typeof(DateTime), "Purchase Date", "PurchaseDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		[ObjectTree("Purchase Date", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		public DateTime? PurchaseDate
		{
			get { return _PurchaseDate; }
			set
			{
				if (propertyChangeChecks(this, _PurchaseDate, value, nameof(PurchaseDate)))
				{
					_PurchaseDate = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// Stored as decimal and shown with the money display format.
		/// </summary>
		[PCNProperty(typeof(decimal), "Purchase Cost", "PurchaseCost", DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
		[ObjectTree("Purchase Date", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
		public decimal PurchaseCost
		{
			get { return _PurchaseCost; }
			set
			{
				if (propertyChangeChecks(this, _PurchaseCost, value, nameof(PurchaseCost)))
				{
					_PurchaseCost = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// Stored as decimal and shown with the money display format. Nothing in this class derives
		/// it from other values.
		/// </summary>
		[PCNProperty(typeof(decimal), "P11d Value", "P11dValue", DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
		[ObjectTree("P11d Value", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
		public decimal P11dValue
		{
			get { return _P11dValue; }
			set
			{
				if (propertyChangeChecks(this, _P11dValue, value, nameof(P11dValue)))
				{
					_P11dValue = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// A free-text reference, written to and read from the DocumentRef column. It has no link
		/// to the Documents lists below.
		/// </summary>
		[DatabaseFieldName("DocumentRef")]
		[ObjectTree("DocumentRef", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public string DocumentRef
		{
			get { return _DocumentRef; }
			set
			{
				if (propertyChangeChecks(this, _DocumentRef, value, nameof(DocumentRef)))
				{
					_DocumentRef = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// Free text, written and loaded like the other string columns.
		/// </summary>
		[DatabaseFieldName("Colour")]
		[ObjectTree("Colour", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public string Colour
		{
			get { return _Colour; }
			set
			{
				if (propertyChangeChecks(this, _Colour, value, nameof(Colour)))
				{
					_Colour = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[DatabaseFieldName("TyreDetails")]
		[ObjectTree("Tyre Details", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public string TyreDetails
		{
			get { return _TyreDetails; }
			set
			{
				if (propertyChangeChecks(this, _TyreDetails, value, nameof(TyreDetails)))
				{
					_TyreDetails = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// Free text. Unlike TaxDue, changing it does not set TriggerReminderCalc.
		/// </summary>
		[DatabaseFieldName("TaxClass")]
		[ObjectTree("Tax Class", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public string TaxClass
		{
			get { return _TaxClass; }
			set
			{
				if (propertyChangeChecks(this, _TaxClass, value, nameof(TaxClass)))
				{
					_TaxClass = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// A stored number only. Changing it does not move TaxDue or set TriggerReminderCalc.
		/// </summary>
		[PCNProperty(typeof(int), "Tax Period", "TaxPeriod")]
		[ObjectTree("Tax Period", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public int TaxPeriod
		{
			get { return _TaxPeriod; }
			set
			{
				if (propertyChangeChecks(this, _TaxPeriod, value, nameof(TaxPeriod)))
				{
					_TaxPeriod = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// A stored date only. The tax reminder uses TaxDue, not this value.
		/// </summary>
		[PCNProperty(typeof(DateTime), "Last Tax Date", "LastTaxDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		[ObjectTree("Last Tax Date", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		public DateTime? LastTaxDate
		{
			get { return _LastTaxDate; }
			set
			{
				if (propertyChangeChecks(this, _LastTaxDate, value, nameof(LastTaxDate)))
				{
					_LastTaxDate = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// Free text, held with the other identifying strings such as EngineNumber and VIN.
		/// </summary>
		[DatabaseFieldName("AssetNo")]
		[ObjectTree("Asset No", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public string AssetNo
		{
			get { return _AssetNo; }
			set
			{
				if (propertyChangeChecks(this, _AssetNo, value, nameof(AssetNo)))
				{
					_AssetNo = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[DatabaseFieldName("EngineCapacity")]
		[ObjectTree("Engine Capacity", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public string EngineCapacity
		{
			get { return _EngineCapacity; }
			set
			{
				if (propertyChangeChecks(this, _EngineCapacity, value, nameof(EngineCapacity)))
				{
					_EngineCapacity = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[DatabaseFieldName("EngineNumber")]
		[ObjectTree("Engine Number", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public string EngineNumber
		{
			get { return _EngineNumber; }
			set
			{
				if (propertyChangeChecks(this, _EngineNumber, value, nameof(EngineNumber)))
				{
					_EngineNumber = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// Free text. No format or length is checked here.
		/// </summary>
		[DatabaseFieldName("VIN")]
		[ObjectTree("VIN", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public string VIN
		{
			get { return _VIN; }
			set
			{
				if (propertyChangeChecks(this, _VIN, value, nameof(VIN)))
				{
					_VIN = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// Kept as a string, not a number, so values are stored exactly as entered.
		/// </summary>
		[DatabaseFieldName("CO2")]
		[ObjectTree("CO2", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		[PCNProperty(typeof(string), "CO2", "CO2")]
		public string CO2
		{
			get { return _CO2; }
			set
			{
				if (propertyChangeChecks(this, _CO2, value, nameof(CO2)))
				{
					_CO2 = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[ObjectTree("Key No", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		[DatabaseFieldName("KeyNo")]
		public string KeyNo
		{
			get { return _KeyNo; }
			set
			{
				if (propertyChangeChecks(this, _KeyNo, value, nameof(KeyNo)))
				{
					_KeyNo = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[DatabaseFieldName("RadioCode")]
		[ObjectTree("Radio Code", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public string RadioCode
		{
			get { return _RadioCode; }
			set
			{
				if (propertyChangeChecks(this, _RadioCode, value, nameof(RadioCode)))
				{
					_RadioCode = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// A null MOT due date makes MOTReminderStartDateTime null. The MOT reminder message then
		/// shows an empty date.
		/// </summary>
		[PCNProperty(typeof(DateTime), "MOT Due", "MOTDue", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		[ObjectTree("MOT Due", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		public DateTime? MOTDue
		{
			get { return _MOTDue; }
			set
			{
				if (propertyChangeChecks(this, _MOTDue, value, nameof(MOTDue)))
				{
					_MOTDue = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					// Due-date changes mark reminders for recalculation on the next save.
					TriggerReminderCalc = true;
				}
			}
		}

		/// <summary>
		/// Feeds InsuranceReminderStartDateTime and the date shown in insurance reminder messages.
		/// </summary>
		[PCNProperty(typeof(DateTime), "Insurance Due", "InsuranceDue", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		[ObjectTree("Insurance Due", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		public DateTime? InsuranceDue
		{
			get { return _InsuranceDue; }
			set
			{
				if (propertyChangeChecks(this, _InsuranceDue, value, nameof(InsuranceDue)))
				{
					_InsuranceDue = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					TriggerReminderCalc = true;
				}
			}
		}

		/// <summary>
		/// Feeds TaxReminderStartDateTime and the date in tax reminder messages.
		/// </summary>
		[PCNProperty(typeof(DateTime), "Tax Due", "TaxDue", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		[ObjectTree("Tax Due", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		public DateTime? TaxDue
		{
			get { return _TaxDue; }
			set
			{
				if (propertyChangeChecks(this, _TaxDue, value, nameof(TaxDue)))
				{
					_TaxDue = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					TriggerReminderCalc = true;
				}
			}
		}

		/// <summary>
		/// Feeds ServiceReminderStartDateTime. NextServiceMileage has no such effect on reminders.
		/// </summary>
		[PCNProperty(typeof(DateTime), "Service Due", "ServiceDue", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		[ObjectTree("Service Due", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		public DateTime? ServiceDue
		{
			get { return _ServiceDue; }
			set
			{
				if (propertyChangeChecks(this, _ServiceDue, value, nameof(ServiceDue)))
				{
					_ServiceDue = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					TriggerReminderCalc = true;
				}
			}
		}

		/// <summary>
		/// A stored number only. It does not move InsuranceDue or LastInsuranceRenewal.
		/// </summary>
		[PCNProperty(typeof(int), "Insurance Period", "InsurancePeriod")]
		[ObjectTree("Insurance Period", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public int InsurancePeriod
		{
			get { return _InsurancePeriod; }
			set
			{
				if (propertyChangeChecks(this, _InsurancePeriod, value, nameof(InsurancePeriod)))
				{
					_InsurancePeriod = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[PCNProperty(typeof(DateTime), "Last Insurance Renewal", "LastInsuranceRenewal", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		[ObjectTree("Last Insurance Renewal", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		public DateTime? LastInsuranceRenewal
		{
			get { return _LastInsuranceRenewal; }
			set
			{
				if (propertyChangeChecks(this, _LastInsuranceRenewal, value, nameof(LastInsuranceRenewal)))
				{
					_LastInsuranceRenewal = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// Stored only. Unlike ServiceDue, changing it sets no reminder flag.
		/// </summary>
		[PCNProperty(typeof(int), "Next Service Mileage", "NextServiceMileage")]
		[ObjectTree("Next Service Mileage", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public int NextServiceMileage
		{
			get { return _NextServiceMileage; }
			set
			{
				if (propertyChangeChecks(this, _NextServiceMileage, value, nameof(NextServiceMileage)))
				{
					_NextServiceMileage = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[PCNProperty(typeof(DateTime), "Mech Warranty Expires", "MechWarrantyExpires", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		[ObjectTree("Mech Warranty Expires", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		public DateTime? MechWarrantyExpires
		{
			get { return _MechWarrantyExpires; }
			set
			{
				if (propertyChangeChecks(this, _MechWarrantyExpires, value, nameof(MechWarrantyExpires)))
				{
					_MechWarrantyExpires = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[PCNProperty(typeof(DateTime), "Body Warranty Expires", "BodyWarrantyExpires", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		[ObjectTree("Body Warranty Expires", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		public DateTime? BodyWarrantyExpires
		{
			get { return _BodyWarrantyExpires; }
			set
			{
				if (propertyChangeChecks(this, _BodyWarrantyExpires, value, nameof(BodyWarrantyExpires)))
				{
					_BodyWarrantyExpires = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// Nothing in this class ties Sold to SoldDate or SoldValue. Each is stored exactly as set.
		/// </summary>
		[PCNProperty(typeof(bool), "Sold", "Sold", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
		[ObjectTree("Sold", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public bool Sold
		{
			get { return _Sold; }
			set
			{
				if (propertyChangeChecks(this, _Sold, value, nameof(Sold)))
				{
					_Sold = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[PCNProperty(typeof(DateTime), "Sold Date", "SoldDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		[ObjectTree("Sold Date", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		public DateTime? SoldDate
		{
			get { return _SoldDate; }
			set
			{
				if (propertyChangeChecks(this, _SoldDate, value, nameof(SoldDate)))
				{
					_SoldDate = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[PCNProperty(typeof(decimal), "Sold Value", "SoldValue", DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
		[ObjectTree("Sold Value", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
		public decimal SoldValue
		{
			get { return _SoldValue; }
			set
			{
				if (propertyChangeChecks(this, _SoldValue, value, nameof(SoldValue)))
				{
					_SoldValue = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// GetListRetired filters on this column. Setting it has no effect on the reminder
		/// settings.
		/// </summary>
		[PCNProperty(typeof(bool), "Retired Or Scrapped", "RetiredOrScrapped", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
		[ObjectTree("Retired Or Scrapped", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public bool RetiredOrScrapped
		{
			get { return _RetiredOrScrapped; }
			set
			{
				if (propertyChangeChecks(this, _RetiredOrScrapped, value, nameof(RetiredOrScrapped)))
				{
					_RetiredOrScrapped = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[PCNProperty(typeof(DateTime), "Retired Or Scrapped Date", "RetiredScrappedDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		[ObjectTree("Retired Or Scrapped Date", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		public DateTime? RetiredScrappedDate
		{
			get { return _RetiredScrappedDate; }
			set
			{
				if (propertyChangeChecks(this, _RetiredScrappedDate, value, nameof(RetiredScrappedDate)))
				{
					_RetiredScrappedDate = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// Changing the flag sets TriggerReminderCalc. The start-time properties never read it, so
		/// MOTReminderStartDateTime is still computed and written when the reminder is off.
		/// </summary>
		public bool EnableMOTReminder
		{
			get { return _EnableMOTReminder; }
			set
			{
				if (propertyChangeChecks(this, _EnableMOTReminder, value, nameof(EnableMOTReminder)))
				{
					_EnableMOTReminder = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					TriggerReminderCalc = true;
				}
			}
		}

		/// <summary>
		/// Same behaviour as EnableMOTReminder, applied to insurance.
		/// </summary>
		public bool EnableInsuranceReminder
		{
			get { return _EnableInsuranceReminder; }
			set
			{
				if (propertyChangeChecks(this, _EnableInsuranceReminder, value, nameof(EnableInsuranceReminder)))
				{
					_EnableInsuranceReminder = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					TriggerReminderCalc = true;
				}
			}
		}

		public bool EnableTaxReminder
		{
			get { return _EnableTaxReminder; }
			set
			{
				if (propertyChangeChecks(this, _EnableTaxReminder, value, nameof(EnableTaxReminder)))
				{
					_EnableTaxReminder = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					TriggerReminderCalc = true;
				}
			}
		}

		public bool EnableServiceReminder
		{
			get { return _EnableServiceReminder; }
			set
			{
				if (propertyChangeChecks(this, _EnableServiceReminder, value, nameof(EnableServiceReminder)))
				{
					_EnableServiceReminder = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					TriggerReminderCalc = true;
				}
			}
		}

		/// <summary>
		/// Any change here, as with the other day counts, shifts the matching start time on the
		/// next save.
		/// </summary>
		public int MOTReminderDays
		{
			get { return _MOTReminderDays; }
			set
			{
				if (propertyChangeChecks(this, _MOTReminderDays, value, nameof(MOTReminderDays)))
				{
					_MOTReminderDays = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					TriggerReminderCalc = true;
				}
			}
		}

		public int InsuranceReminderDays
		{
			get { return _InsuranceReminderDays; }
			set
			{
				if (propertyChangeChecks(this, _InsuranceReminderDays, value, nameof(InsuranceReminderDays)))
				{
					_InsuranceReminderDays = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					TriggerReminderCalc = true;
				}
			}
		}

		public int TaxReminderDays
		{
			get { return _TaxReminderDays; }
			set
			{
				if (propertyChangeChecks(this, _TaxReminderDays, value, nameof(TaxReminderDays)))
				{
					_TaxReminderDays = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					TriggerReminderCalc = true;
				}
			}
		}

		public int ServiceReminderDays
		{
			get { return _ServiceReminderDays; }
			set
			{
				if (propertyChangeChecks(this, _ServiceReminderDays, value, nameof(ServiceReminderDays)))
				{
					_ServiceReminderDays = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					TriggerReminderCalc = true;
				}
			}
		}

		/// <summary>
		/// Only the time of day of this value counts, so two values on different dates with the
		/// same clock time give the same start time.
		/// </summary>
		public DateTime MOTReminderTime
		{
			get { return _MOTReminderTime; }
			set
			{
				if (propertyChangeChecks(this, _MOTReminderTime, value, nameof(MOTReminderTime)))
				{
					_MOTReminderTime = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					TriggerReminderCalc = true;
				}
			}
		}

		public DateTime InsuranceReminderTime
		{
			get { return _InsuranceReminderTime; }
			set
			{
				if (propertyChangeChecks(this, _InsuranceReminderTime, value, nameof(InsuranceReminderTime)))
				{
					_InsuranceReminderTime = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					TriggerReminderCalc = true;
				}
			}
		}
		
		public DateTime TaxReminderTime
		{
			get { return _TaxReminderTime; }
			set
			{
				if (propertyChangeChecks(this, _TaxReminderTime, value, nameof(TaxReminderTime)))
				{
					_TaxReminderTime = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					TriggerReminderCalc = true;
				}
			}
		}

		public DateTime ServiceReminderTime
		{
			get { return _ServiceReminderTime; }
			set
			{
				if (propertyChangeChecks(this, _ServiceReminderTime, value, nameof(ServiceReminderTime)))
				{
					_ServiceReminderTime = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					TriggerReminderCalc = true;
				}
			}
		}

		/// <summary>
		/// An ID of 0 or less means no stored container. The matching getter then builds a new
		/// unsaved one, and UpdateSpecific writes the container's ID back here after saving it.
		/// </summary>
		private int _MOTUserObjectInterestLinkContainerID;
		private int _InsuranceUserObjectInterestLinkContainerID;
		private int _TaxUserObjectInterestLinkContainerID;
		private int _ServiceUserObjectInterestLinkContainerID;

		/// <summary>
		/// This setter leaves MOTUserObjectInterestLinkContainer_CACHED alone. A container already
		/// loaded is kept even when this ID changes, until the flag is reset.
		/// </summary>
		public int MOTUserObjectInterestLinkContainerID
		{
			get { return _MOTUserObjectInterestLinkContainerID; }
			set
			{
				if (propertyChangeChecks(this, _MOTUserObjectInterestLinkContainerID, value, nameof(MOTUserObjectInterestLinkContainerID)))
				{
					_MOTUserObjectInterestLinkContainerID = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public int InsuranceUserObjectInterestLinkContainerID
		{
			get { return _InsuranceUserObjectInterestLinkContainerID; }
			set
			{
				if (propertyChangeChecks(this, _InsuranceUserObjectInterestLinkContainerID, value, nameof(InsuranceUserObjectInterestLinkContainerID)))
				{
					_InsuranceUserObjectInterestLinkContainerID = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public int TaxUserObjectInterestLinkContainerID
		{
			get { return _TaxUserObjectInterestLinkContainerID; }
			set
			{
				if (propertyChangeChecks(this, _TaxUserObjectInterestLinkContainerID, value, nameof(TaxUserObjectInterestLinkContainerID)))
				{
					_TaxUserObjectInterestLinkContainerID = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public int ServiceUserObjectInterestLinkContainerID
		{
			get { return _ServiceUserObjectInterestLinkContainerID; }
			set
			{
				if (propertyChangeChecks(this, _ServiceUserObjectInterestLinkContainerID, value, nameof(ServiceUserObjectInterestLinkContainerID)))
				{
					_ServiceUserObjectInterestLinkContainerID = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		private TUserObjectInterestLinkContainer _MOTUserObjectInterestLinkContainer;
		/// <summary>
		/// Setting this flag to false makes the next read rebuild the container from the stored ID.
		/// Any object read earlier is then dropped, along with its unsaved changes.
		/// </summary>
		[GarroraCacheFlag]		public bool MOTUserObjectInterestLinkContainer_CACHED = false;
		public TUserObjectInterestLinkContainer MOTUserObjectInterestLinkContainer
		{
			// Loaded once per cache flag. With no stored ID an empty, unsaved container is created
			// so callers always get an object. UpdateSpecific will add it if it gains content.
			get
			{
					if (!MOTUserObjectInterestLinkContainer_CACHED)
					{
						_MOTUserObjectInterestLinkContainer = null;
				if (MOTUserObjectInterestLinkContainerID > 0)
				{
					_MOTUserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer(MOTUserObjectInterestLinkContainerID, eReadOptions.Active);
				}
				else
				{
					_MOTUserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer();
				}
				
					// Both paths link the container back to this vehicle before it is cached and
					// returned.
					_MOTUserObjectInterestLinkContainer.ParentObject = this;
						MOTUserObjectInterestLinkContainer_CACHED = true;
					}
					return _MOTUserObjectInterestLinkContainer;
			}
			// The cache flag is left as it is. If the container was never read, the next read
			// still replaces an assigned value.
			set
			{
				// The value must be non-null, because its ParentObject is set straight away. The
				// cache flag is left as it is.
				_MOTUserObjectInterestLinkContainer = value;
				_MOTUserObjectInterestLinkContainer.ParentObject = this;
			}
		}

		/// <summary>
		/// This flag's name starts with an underscore, unlike the MOT flag, so code that resets
		/// these flags must use each exact name.
		/// </summary>
		private TUserObjectInterestLinkContainer _InsuranceUserObjectInterestLinkContainer;
		[GarroraCacheFlag]		public bool _InsuranceUserObjectInterestLinkContainer_CACHED = false;
		public TUserObjectInterestLinkContainer InsuranceUserObjectInterestLinkContainer
		{
			get
			{
					if (!_InsuranceUserObjectInterestLinkContainer_CACHED)
					{
						_InsuranceUserObjectInterestLinkContainer = null;
				// Reads the backing ID field. This gives the same value as the public property,
				// without its setter logic.
				if (_InsuranceUserObjectInterestLinkContainerID > 0)
				{
					_InsuranceUserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer(_InsuranceUserObjectInterestLinkContainerID, eReadOptions.Active);
				}
				else
				{
					_InsuranceUserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer();
				}
				
					_InsuranceUserObjectInterestLinkContainer.ParentObject = this;
						_InsuranceUserObjectInterestLinkContainer_CACHED = true;
					}
					return _InsuranceUserObjectInterestLinkContainer;
			}
			set
			{
				_InsuranceUserObjectInterestLinkContainer = value;
				_InsuranceUserObjectInterestLinkContainer.ParentObject = this;
			}
		}

		private TUserObjectInterestLinkContainer _TaxUserObjectInterestLinkContainer;
		[GarroraCacheFlag]		public bool _TaxUserObjectInterestLinkContainer_CACHED = false;
		/// <summary>
		/// Same lazy build as the MOT container. It reads from the tax ID backing field and is
		/// linked as the tax container on save.
		/// </summary>
		public TUserObjectInterestLinkContainer TaxUserObjectInterestLinkContainer
		{
			get
			{
					if (!_TaxUserObjectInterestLinkContainer_CACHED)
					{
						_TaxUserObjectInterestLinkContainer = null;
				if (_TaxUserObjectInterestLinkContainerID > 0)
				{
					_TaxUserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer(_TaxUserObjectInterestLinkContainerID, eReadOptions.Active);
				}
				else
				{
					_TaxUserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer();
				}
				
					_TaxUserObjectInterestLinkContainer.ParentObject = this;
						_TaxUserObjectInterestLinkContainer_CACHED = true;
					}
					return _TaxUserObjectInterestLinkContainer;
			}
			set
			{
				_TaxUserObjectInterestLinkContainer = value;
				_TaxUserObjectInterestLinkContainer.ParentObject = this;
			}
		}

		private TUserObjectInterestLinkContainer _ServiceUserObjectInterestLinkContainer;
		[GarroraCacheFlag]		public bool _ServiceUserObjectInterestLinkContainer_CACHED = false;
		/// <summary>
		/// Same lazy build as the MOT container, for the service reminder.
		/// </summary>
		public TUserObjectInterestLinkContainer ServiceUserObjectInterestLinkContainer
		{
			get
			{
					if (!_ServiceUserObjectInterestLinkContainer_CACHED)
					{
						_ServiceUserObjectInterestLinkContainer = null;
				if (_ServiceUserObjectInterestLinkContainerID > 0)
				{
					_ServiceUserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer(_ServiceUserObjectInterestLinkContainerID, eReadOptions.Active);
				}
				else
				{
					_ServiceUserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer();
				}
				
					_ServiceUserObjectInterestLinkContainer.ParentObject = this;
						_ServiceUserObjectInterestLinkContainer_CACHED = true;
					}
					return _ServiceUserObjectInterestLinkContainer;
			}
			set
			{
				_ServiceUserObjectInterestLinkContainer = value;
				_ServiceUserObjectInterestLinkContainer.ParentObject = this;
			}
		}

		#endregion

		#region VehicleRecordItems
		private List<TVehicleRecord> _VehicleRecordItemsIncludingDeleted;
		/// <summary>
		/// FindAll returns a new list on each read. Adding to or removing from the result does not
		/// change the vehicle, so changes must go into VehicleRecordItemsIncludingDeleted.
		/// </summary>
		public List<TVehicleRecord> VehicleRecords
		{
			get
			{
				// Filters out items removed in memory. The full list, including those items, is
				// kept so the save can delete them.
				return VehicleRecordItemsIncludingDeleted.FindAll(delegate(TVehicleRecord o) { return !o.InMemoryDeleted; });
			}
		}
		[GarroraCacheFlag]		public bool VehicleRecordItems_CACHED = false;
		public List<TVehicleRecord> VehicleRecordItemsIncludingDeleted
		{
			get
			{
				Utils.DebugGetter(VehicleRecordItems_CACHED, _ID, "TVehicle.VehicleRecordItemsIncludingDeleted");
				if (VehicleRecordItems_CACHED)
					return _VehicleRecordItemsIncludingDeleted;
				// Loaded by this vehicle's ID. An unsaved vehicle (ID -1) runs the same query with
				// that ID.
				_VehicleRecordItemsIncludingDeleted = TVehicleRecord.GetList(this._ID);
				VehicleRecordItems_CACHED = true;
				return _VehicleRecordItemsIncludingDeleted;
			}
			// Assigning does not set VehicleRecordItems_CACHED. Unless that flag is already true,
			// the next read reloads from the database and replaces the assigned list.
			set
			{
				_VehicleRecordItemsIncludingDeleted = value;
			}
		}
		#endregion
		#region DocumentsNoDataItems
		private List<TDocument> _DocumentsNoDataIncludingDeleted;
		/// <summary>
		/// Holds a different list object from Documents. UpdateSpecific saves each of the two lists
		/// on its own, whenever it has been loaded.
		/// </summary>
		public List<TDocument> DocumentsNoData
		{
			get
			{
				// Also hides archived or deleted documents. The list is fetched with the final
				// argument false, unlike Documents.
				return DocumentsNoDataIncludingDeleted.FindAll(delegate(TDocument o) { return !o.InMemoryDeleted && !o.ArchivedOrDeleted; });
			}
		}
		[GarroraCacheFlag]		public bool Documents_No_Data_CACHED = false;
		public List<TDocument> DocumentsNoDataIncludingDeleted
		{
			get
			{
				if (Documents_No_Data_CACHED)
					return _DocumentsNoDataIncludingDeleted;
				// Loaded once per cache flag. Setting Documents_No_Data_CACHED to false forces a
				// reload on the next read.
				_DocumentsNoDataIncludingDeleted = TDocument.GetList(this.ID, _databaseTableName, this, false);
				Documents_No_Data_CACHED = true;

				return _DocumentsNoDataIncludingDeleted;
			}
			// Assigning does not set Documents_No_Data_CACHED. While that flag is false, the next
			// read replaces this list with a fresh query.
			set
			{
				_DocumentsNoDataIncludingDeleted = value;
			}
		}

		#endregion
		#region CloudStorageFolderPath
		public string CloudStorageFolderPath
		{
			get
			{
				// For example, a vehicle with ID 12 gives Vehicle\<Make Model Reg (Staff)> (12)\,
				// built from VehicleDiplay, so a change of staff member changes the path.
				return String.Format(@"Vehicle\{0} ({1})\", VehicleDiplay, ID);
			}
		}
		#endregion

		/// <summary>
		/// Null parts become empty text in string concatenation. A vehicle with no make, model or
		/// registration therefore displays " []".
		/// </summary>
		public override string DisplayName
		{
			get
			{
				// Produces, for example, "Ford Focus[AB12CDE]", with no space before the bracket.
				// The setter ignores assigned values.
				return Make + " " + Model + "[" + Registration + "]";
			}
			set
			{

			}
		}

		/// <summary>
		/// Make and model joined by one space. For example, "Ford" and "Focus" give "Ford Focus".
		/// </summary>
		public string Display
		{
			get
			{
				return Make + " " + Model;
			}
		}
		/// <summary>
		/// ToString returns this value. For example, "AB12CDE" with a staff member gives "AB12CDE
		/// (Staff Name)", and with none it gives just "AB12CDE".
		/// </summary>
		public string RegAndStaff
		{
			get
			{
				String returnstring = "";

				returnstring = this.Registration;
				// Staff is "" when no contact is assigned or found, so the bracketed name is then
				// left out.
				if (this.Staff != "")
				{
					returnstring = returnstring + " (" + this.Staff + ")";
				}
				return returnstring;
			}
		}

		/// <summary>
		/// For example, "Ford Focus AB12CDE (Staff Name)". This value feeds CloudStorageFolderPath,
		/// so on first use it may load the Contact from the database.
		/// </summary>
		public string VehicleDiplay
		{
			get
			{
				String returnstring = "";

				returnstring = Make + " " + Model + " " + this.Registration;
				if (this.Staff != "")
				{
					returnstring = returnstring + " (" + this.Staff + ")";
				}
				return returnstring;
			}
		}

		/// <summary>
		/// Reading this may trigger the lazy Contact load, which happens at most once per
		/// Contact_CACHED reset.
		/// </summary>
		[GarroraReportOptions(true, false, "Staff Member/Engineer")]
		public String Staff
		{
			get
			{
				// An empty string rather than null, so callers can compare against "".
				return Contact?.DisplayName ?? "";
			}
		}
#region Contact
		private TContact _Contact;
		/// <summary>
		/// The ContactID setter clears this flag whenever the ID changes. Nothing else in this
		/// class resets it.
		/// </summary>
		public bool Contact_CACHED = false;


		/// <summary>
		/// Staff member that has this Vehicle.
		/// </summary>
		[ActionRecipient("Staff Member", IsStaff = true)]
		[ObjectTree("Staff Member", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public TContact Contact
		{
			get
			{
				// The result is cached even when the lookup fails or ContactID is not above 0, so
				// a missing contact is not queried again until ContactID changes.
				if (!Contact_CACHED)
				{
					_Contact = null;
					if (_ContactID > 0)
					{
						try
						{
							TContact rec = new TContact(_ContactID, eReadOptions.Active);
							_Contact = rec;
						}
						catch (RecordNotFoundException)
						{
							// Ignore if no contact is found.
						}
					}
					// Do not requery the contact objects if they are no contacts.
					Contact_CACHED = true;
				}

				return _Contact;
			}
		}
		
		#endregion
		#region DocumentsItems
		private List<TDocument> _DocumentsIncludingDeleted;
		[GarroraReportOptions(true, false, "Documents")]
		public List<TDocument> Documents
		{
			get
			{
				// Unlike DocumentsNoData, this view keeps archived or deleted documents. Only
				// in-memory removals are hidden.
				return DocumentsIncludingDeleted.FindAll(delegate(TDocument o) { return !o.InMemoryDeleted; });
			}
		}
		[GarroraCacheFlag]		public bool Documents_CACHED = false;
		public List<TDocument> DocumentsIncludingDeleted
		{
			get
			{
				Utils.DebugGetter(Documents_CACHED, _ID, "TVehicle.DocumentsIncludingDeleted");
				if (Documents_CACHED)
					return _DocumentsIncludingDeleted;
				// Loaded by this vehicle's ID and table name with the three-argument call.
				_DocumentsIncludingDeleted = TDocument.GetList(this._ID, _databaseTableName, this);
				Documents_CACHED = true;

				
				return _DocumentsIncludingDeleted;
			}
			// As with the other list setters, the cache flag is left alone. A read made while
			// Documents_CACHED is false replaces the assigned list.
			set
			{
				_DocumentsIncludingDeleted = value;
			}
		}
		#endregion

		#region VehicleType

		[ObjectTree("Vehicle Type", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public string VehicleType
		{
			get
			{
				// Not cached: each read queries the classification again. An unknown ID or an ID
				// of 0 or less gives "".
				string _VehicleType = "";
				if (_VehicleTypeClassificationID > 0)
				{
					try
					{
						// Read with the Archived option, the same option the cached
						// VehicleTypeClassified uses, so both paths look the record up the same
						// way.
						TClassification VehicleTypeClassified = new TClassification(_VehicleTypeClassificationID, eReadOptions.Archived);
						_VehicleType = _VehicleType + VehicleTypeClassified.Description;
					}
					catch (RecordNotFoundException) { }
				}
				return _VehicleType;
			}
		}

		[GarroraCacheFlag]		public bool VehicleTypeClassified_CACHED = false;
		private TClassification _VehicleTypeClassified;
		[GarroraReportOptions(true, false, "VehicleType")]
		public TClassification VehicleTypeClassified
		{
			get
			{
				// Cached after the first read, even when it is null. The setter marks it as cached
				// so the assigned value is not replaced.
				if (!VehicleTypeClassified_CACHED)
				{
					_VehicleTypeClassified = null;
					try
					{
						if (_VehicleTypeClassificationID > 0)
						{
							_VehicleTypeClassified = new TClassification(_VehicleTypeClassificationID, eReadOptions.Archived);
						}
					}
					catch (RecordNotFoundException)
					{
					}
					VehicleTypeClassified_CACHED = true;
				}
				return _VehicleTypeClassified;
			}
			set
			{
				// Assigning also marks the cache as filled, so later reads return this value even
				// when it does not match VehicleTypeClassificationID.
				_VehicleTypeClassified = value;
				VehicleTypeClassified_CACHED = true;
			}
		}
		#endregion
		#region CylinderItems
		private List<TCylinder> _CylinderItemsIncludingDeleted;
		public List<TCylinder> CylinderItems
		{
			get
			{
				// As with VehicleRecords, the result is a new filtered list, and edits to it are
				// not saved.
				return CylinderItemsIncludingDeleted.FindAll(delegate(TCylinder o) { return !o.InMemoryDeleted; });
			}
		}
		[GarroraCacheFlag]		public bool CylinderItems_CACHED = false;
		public List<TCylinder> CylinderItemsIncludingDeleted
		{
			get
			{
				Utils.DebugGetter(CylinderItems_CACHED, _ID, "TVehicle.CylinderItemsIncludingDeleted");
				if (CylinderItems_CACHED)
					return _CylinderItemsIncludingDeleted;
				// Loaded by vehicle ID, with this vehicle passed in alongside.
				_CylinderItemsIncludingDeleted = TCylinder.GetListVehicleID(this.ID, this);
				CylinderItems_CACHED = true;
				return _CylinderItemsIncludingDeleted;
			}
			set
			{
				_CylinderItemsIncludingDeleted = value;
			}
		}
		#endregion
		#region PurchaseType

		[ObjectTree("Purchase Type", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public string PurchaseType
		{
			get
			{
				// Not cached: each read queries the classification. A missing record gives "".
				string _PurchaseType = "";
				// Calculated purposely so
				try
				{
					// Reads the public property, which returns the same backing field that
					// PurchaseTypeClassified checks.
					if (PurchaseTypeClassificationID > 0)
					{
						TClassification PurchaseTypeClassified = new TClassification(PurchaseTypeClassificationID, eReadOptions.Archived);
						
						_PurchaseType = _PurchaseType + PurchaseTypeClassified.Description;
					}
				}
				catch (RecordNotFoundException) { }
				return _PurchaseType;
			}
		}

		[GarroraCacheFlag]		public bool PurchaseTypeClassified_CACHED = false;
		private TClassification _PurchaseTypeClassified;
		[GarroraReportOptions(true, false, "PurchaseType")]
		public TClassification PurchaseTypeClassified
		{
			get
			{
				if (!PurchaseTypeClassified_CACHED)
				{
					_PurchaseTypeClassified = null;
					try
					{
						if (_PurchaseTypeClassificationID > 0)
						{
							_PurchaseTypeClassified = new TClassification(_PurchaseTypeClassificationID, eReadOptions.Archived);
						}
					}
					catch (RecordNotFoundException)
					{
					}
					PurchaseTypeClassified_CACHED = true;
				}
				return _PurchaseTypeClassified;
			}
			set
			{
				// Marks the cache as filled, so the assigned object wins over
				// PurchaseTypeClassificationID until the flag is reset.
				_PurchaseTypeClassified = value;
				PurchaseTypeClassified_CACHED = true;
			}
		}
		#endregion

		#region FuelType

		[ObjectTree("Fuel Type", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public string FuelType
		{
			get
			{
				// Not cached: each read queries the classification. A missing record gives "".
				string _FuelType = "";
				// Calculated purposely so
				if (FuelTypeClassificationID > 0)
				{
					try
					{
						TClassification FuelTypeClassified = new TClassification(FuelTypeClassificationID, eReadOptions.Archived);
						
						// Assigns the description directly. The result is the same as appending it
						// to the empty string, as the other two lookups do.
						_FuelType = FuelTypeClassified.Description;
					}
					catch (RecordNotFoundException) { }
				}
				return _FuelType;
			}
		}

		[GarroraCacheFlag]		public bool FuelTypeClassified_CACHED = false;
		private TClassification _FuelTypeClassified;
		[GarroraReportOptions(true, false, "FuelType")]
		public TClassification FuelTypeClassified
		{
			get
			{
				if (!FuelTypeClassified_CACHED)
				{
					_FuelTypeClassified = null;
					try
					{
						if (_FuelTypeClassificationID > 0)
						{
							_FuelTypeClassified = new TClassification(_FuelTypeClassificationID, eReadOptions.Archived);
						}
					}
					catch (RecordNotFoundException)
					{
					}
					FuelTypeClassified_CACHED = true;
				}
				return _FuelTypeClassified;
			}
			set
			{
				// Like the other classification setters, this keeps the assigned object until
				// FuelTypeClassified_CACHED is cleared.
				_FuelTypeClassified = value;
				FuelTypeClassified_CACHED = true;
			}
		}
		#endregion
		#region AddVehicleHistory
		/// <summary>
		/// Will add a Vehicle History record
		/// </summary>
		public void AddVehicleHistory()
		{
			// The history row is added first to get an ID, then filled in and updated.
			// DateOfChange uses local time.
			TVehicleHistory vhist = new TVehicleHistory();
			vhist.SomethingChanged = true;
			vhist.Add();

			vhist.VehicleID = this.ID;
			// UpdateSpecific calls this after ContactID has changed, so the history row holds the
			// staff member now assigned, not the previous one.
			vhist.ContactID = ContactID;
			vhist.DateOfChange = DateTime.Now;

			vhist.Update();
		}
		#endregion

		/// <summary>
		/// Builds an unsaved vehicle with ID -1. The constructor below skips the database read
		/// because the ID is not above 0.
		/// </summary>
		public TVehicle() : this(-1, eReadOptions.none) { }
		/// <summary>
		/// -1 until ContactID is first set through its setter. LoadDataSpecific writes _ContactID
		/// directly and leaves this value alone, so loading never counts as a staff change.
		/// </summary>
		private int _PrevContactID = -1;
		/// <summary>
		/// Positive IDs are read at once. An ID of 0 or less gives a new object with default field
		/// values.
		/// </summary>
		public TVehicle(int ItemID, eReadOptions opt) : base(ItemID,opt)
		{
			// Do not keep a history
			_keepHistory = false;

			// Read the record
			if (ItemID > 0 )
				ReadDatabase();
		}

		public override bool SomethingChangedDeep
		{
			// Only children already loaded (non-null backing fields) are checked, so this never
			// triggers a database read. Cylinders are checked with the shallow SomethingChanged
			// flag only.
			get
			{
				bool somethingChanged = false;
				if (SomethingChanged) somethingChanged = true;

				// Each check runs only while nothing has been found. The first change found skips
				// the rest, including the loops over lists.
				if (!somethingChanged && _MOTUserObjectInterestLinkContainer != null && _MOTUserObjectInterestLinkContainer.SomethingChangedDeep)
					somethingChanged = true;
				if (!somethingChanged && _InsuranceUserObjectInterestLinkContainer != null && _InsuranceUserObjectInterestLinkContainer.SomethingChangedDeep)
					somethingChanged = true;
				if (!somethingChanged && _TaxUserObjectInterestLinkContainer != null && _TaxUserObjectInterestLinkContainer.SomethingChangedDeep)
					somethingChanged = true;
				if (!somethingChanged && _ServiceUserObjectInterestLinkContainer != null && _ServiceUserObjectInterestLinkContainer.SomethingChangedDeep)
					somethingChanged = true;

				if (!somethingChanged && _VehicleRecordItemsIncludingDeleted != null)
				{
					if (_VehicleRecordItemsIncludingDeleted.FindAll(delegate(TVehicleRecord rec) { return rec.SomethingChangedDeep == true; }).Count > 0)
						somethingChanged = true;
				}
				if (!somethingChanged && _DocumentsIncludingDeleted != null)
				{
					if (_DocumentsIncludingDeleted.FindAll(delegate(TDocument rec) { return rec.SomethingChangedDeep == true; }).Count > 0)
						somethingChanged = true;
				}
				if (!somethingChanged && _CylinderItemsIncludingDeleted != null)
				{
					foreach (TCylinder child in _CylinderItemsIncludingDeleted)
					{
						if (child.SomethingChanged)
						{
							somethingChanged = true;
							break;
						}
					}
				}
				return somethingChanged;
			}
		}

		/// <summary>
		/// Used wherever a vehicle is turned into text. It may load the Contact to add the staff
		/// name.
		/// </summary>
		public override string ToString()
		{
			return this.RegAndStaff;
		}

		public static  List<TVehicle> GetList()
		{
			// The {!dad} token is expanded by Sql.Format.
			string sql = Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName);
			// Goes through GetList(string) below, which builds each vehicle from the reader.
			return GetList(sql);
		}
		public static List<TVehicle> GetList(int contactID)
		{
			// The contact ID is placed through Sql.Format's {1} placeholder, and the same {!dad}
			// token is appended as in GetList().
			string sql = Sql.Format(@"SELECT * FROM {0} WHERE ContactID = {1} {!dad}", DatabaseTableName, contactID);
			// This overload uses the generic base GetList<TVehicle>, not the GetList(string)
			// method below.
			return GetList<TVehicle>(sql);
		}
		public static List<TVehicle> GetListRetired(bool NotRetired)
		{
			string sql = "SELECT * FROM Vehicle WHERE RetiredOrScrapped = ";
			// NotRetired true selects vehicles with RetiredOrScrapped false, so the name means the
			// opposite of the column.
			if (NotRetired)
				sql = sql + "{false}";
			else
				sql = sql + "{true}";
			// The finished text goes through Sql.Format so the {false} or {true} token is expanded
			// before the query runs.
			return GetList(Sql.Format(sql));
		}
		public static List<TVehicle> GetList(string sqlText)
		{
			TVehicle ABC = new TVehicle();
			List<TVehicle> items = new List<TVehicle>();
			DbContainer dbc = new DbContainer();

			// -1 means no cap, so every row is returned.
			int actual_listcap = -1;
			try
			{
				dbc = GetListStart(sqlText, null);
				// With no reader, the result is an empty list, not null.
				if (dbc.dataReader == null)
				{
					return items;
				}

				int checkin_index = 0;
				while (dbc.dataReader.Read())
				{
					checkin_index++;
					// Each row gets a fresh vehicle from the default constructor, with ID -1 and
					// no read, before LoadData fills it from the current row.
					ABC = new TVehicle();
					ABC.LoadData(dbc.dataReader);
					items.Add(ABC);
					// With actual_listcap at -1 this test is always false, so the loop runs until
					// the reader has no more rows.
					if (actual_listcap >= 0 && checkin_index >= actual_listcap)
						break; // stop adding to the list if we've exceeded the listcap
				}
			}
			finally
			{
				// The reader is released even when LoadData throws.
				GetListEnd(dbc);
			}
			return items;
		}


		protected override eDeleteMethod DeleteMethod()
		{
			// Deleting archives the vehicle row instead of removing it.
			return eDeleteMethod.Archive;
		}

		/// <summary>
		/// Runs the whole save: containers, then child lists, then the row itself, then the history
		/// entry and reminders. Each step depends on IDs set by the step before it.
		/// </summary>
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList columns = new ArrayList();
		
			// DoUpdate takes this by reference, and the value it leaves is stored back into
			// VersionNumber after the write.
			int prevVersion = this.VersionNumber;

			#region Update Composites
			// Save using cascading update

				if (_MOTUserObjectInterestLinkContainer != null)
				{
					if (_MOTUserObjectInterestLinkContainer.SomethingChangedDeep)
					{
						TriggerReminderCalc = true;
						// A container that is not yet stored gets an ID from Add before Update
						// ties it to this vehicle and context.
						if (_MOTUserObjectInterestLinkContainer.ID <= 0)
						{
							_MOTUserObjectInterestLinkContainer.Add();
						}
						_MOTUserObjectInterestLinkContainer.ForeignID = this.ID;
						_MOTUserObjectInterestLinkContainer.ForeignTable = DatabaseTableName;
						// The context set here is what GetSubject and GetMessage switch on to pick
						// the MOT wording.
						_MOTUserObjectInterestLinkContainer.ContainerContext = TUserObjectInterestLinkContainer.eContainerContext.Vehicle_MOT;
						_MOTUserObjectInterestLinkContainer.Update();
					}
					// Assigning through the property marks the vehicle as changed when the ID
					// differs, so the vehicle row is written with the new ID in this save.
					MOTUserObjectInterestLinkContainerID = _MOTUserObjectInterestLinkContainer.ID;
				}
			

				// Same steps as the MOT block, tagged with the insurance context.
				if (_InsuranceUserObjectInterestLinkContainer != null)
				{
					if (_InsuranceUserObjectInterestLinkContainer.SomethingChangedDeep)
					{
						TriggerReminderCalc = true;
						if (_InsuranceUserObjectInterestLinkContainer.ID <= 0)
						{
							_InsuranceUserObjectInterestLinkContainer.Add();
						}
						_InsuranceUserObjectInterestLinkContainer.ForeignID = this.ID;
						_InsuranceUserObjectInterestLinkContainer.ForeignTable = DatabaseTableName;
						_InsuranceUserObjectInterestLinkContainer.ContainerContext = TUserObjectInterestLinkContainer.eContainerContext.Vehicle_INSURANCE;
						_InsuranceUserObjectInterestLinkContainer.Update();
					}
					InsuranceUserObjectInterestLinkContainerID = _InsuranceUserObjectInterestLinkContainer.ID;
				}
			

				// Same steps, tagged with the tax context.
				if (_TaxUserObjectInterestLinkContainer != null)
				{
					if (_TaxUserObjectInterestLinkContainer.SomethingChangedDeep)
					{
						TriggerReminderCalc = true;
						if (_TaxUserObjectInterestLinkContainer.ID <= 0)
						{
							_TaxUserObjectInterestLinkContainer.Add();
						}
						_TaxUserObjectInterestLinkContainer.ForeignID = this.ID;
						_TaxUserObjectInterestLinkContainer.ForeignTable = DatabaseTableName;
						_TaxUserObjectInterestLinkContainer.ContainerContext = TUserObjectInterestLinkContainer.eContainerContext.Vehicle_TAX;
						_TaxUserObjectInterestLinkContainer.Update();
					}
					TaxUserObjectInterestLinkContainerID = _TaxUserObjectInterestLinkContainer.ID;
				}
			

				// Same steps, tagged with the service context.
				if (_ServiceUserObjectInterestLinkContainer != null)
				{
					if (_ServiceUserObjectInterestLinkContainer.SomethingChangedDeep)
					{
						TriggerReminderCalc = true;
						if (_ServiceUserObjectInterestLinkContainer.ID <= 0)
						{
							_ServiceUserObjectInterestLinkContainer.Add();
						}
						_ServiceUserObjectInterestLinkContainer.ForeignID = this.ID;
						_ServiceUserObjectInterestLinkContainer.ForeignTable = DatabaseTableName;
						_ServiceUserObjectInterestLinkContainer.ContainerContext = TUserObjectInterestLinkContainer.eContainerContext.Vehicle_SERVICE;
						_ServiceUserObjectInterestLinkContainer.Update();
					}
					ServiceUserObjectInterestLinkContainerID = _ServiceUserObjectInterestLinkContainer.ID;
				}
			

			#endregion
			#region Update Lists

				if (_VehicleRecordItemsIncludingDeleted != null)
				{
					// Items marked deleted are never updated. They are deleted only if they
					// already exist in the database (ID above 0), so an item added and then
					// removed before saving is simply dropped.
					foreach (TVehicleRecord rec in VehicleRecordItemsIncludingDeleted)
					{
						if (rec.SomethingChangedDeep && ! rec.InMemoryDeleted)
						{
							rec.Update();
						}
						if (rec.ID > 0 && rec.InMemoryDeleted)
						{
							rec.Delete();
						}
					}
				}

			if (_DocumentsIncludingDeleted != null)
				{
					// Items that are only removed in memory and have no database ID (0 or less)
					// are neither updated nor deleted, so they are simply dropped.
					foreach (TDocument rec in DocumentsIncludingDeleted)
					{
						if (rec.SomethingChangedDeep && ! rec.InMemoryDeleted)
						{
							rec.Update();
						}
						if (rec.ID > 0 && rec.InMemoryDeleted)
						{
							rec.Delete();
						}
					}
				}
				if (_DocumentsNoDataIncludingDeleted != null)
				{
					// Iterates the backing field directly. The null check above guarantees it is
					// loaded.
					foreach (TDocument rec in this._DocumentsNoDataIncludingDeleted)
					{
						if (rec.SomethingChangedDeep && ! rec.InMemoryDeleted)
						{
							rec.Update();
						}
						if (rec.ID > 0 && rec.InMemoryDeleted)
						{
							rec.Delete();
						}
					}
				}

			if (_CylinderItemsIncludingDeleted != null)
			{
				foreach (TCylinder rec in _CylinderItemsIncludingDeleted)
				{
					if (rec.SomethingChangedDeep && !rec.InMemoryDeleted)
					{
						// New cylinders need Add(false) to obtain an ID before Update.
						if (rec.ID <= 0)
							rec.Add(false);
						rec.Update();
					}
					if (rec.ID > 0 && rec.InMemoryDeleted)
					{
						rec.Delete();
					}
				}
			}
			#endregion

			if (SomethingChanged || isDraft)
			{	//HERE WE NEED TO ADD ANY NEW COLUMN TO THE QUERY.
			
				// Each column name here is the same text LoadDataSpecific reads with dr[...]. A
				// column added in only one of the two places is either never saved or never
				// loaded.
				columns.Add(new columnInfo("ContactID", ContactID));

				columns.Add(new columnInfo("Registration", Registration));
				columns.Add(new columnInfo("FirstRegistrationDate", FirstRegistrationDate));
				columns.Add(new columnInfo("Make", Make));
				columns.Add(new columnInfo("Model", Model));
				columns.Add(new columnInfo("VehicleTypeClassificationID", VehicleTypeClassificationID));
				columns.Add(new columnInfo("FuelTypeClassificationID", FuelTypeClassificationID));
				columns.Add(new columnInfo("Doors", Doors));
				columns.Add(new columnInfo("PurchaseTypeClassificationID", PurchaseTypeClassificationID));
				columns.Add(new columnInfo("PurchaseMileage", PurchaseMileage));
				columns.Add(new columnInfo("PurchaseDate", PurchaseDate));
				columns.Add(new columnInfo("PurchaseCost", PurchaseCost));
				columns.Add(new columnInfo("P11dValue", P11dValue));

				columns.Add(new columnInfo("DocumentRef", DocumentRef));
				columns.Add(new columnInfo("Colour", Colour));
				columns.Add(new columnInfo("TyreDetails", TyreDetails));
				columns.Add(new columnInfo("TaxClass", TaxClass));
				columns.Add(new columnInfo("TaxPeriod", TaxPeriod));
				columns.Add(new columnInfo("LastTaxDate", LastTaxDate));
				columns.Add(new columnInfo("AssetNo", AssetNo));
				columns.Add(new columnInfo("EngineNumber", EngineNumber));
				columns.Add(new columnInfo("EngineCapacity", EngineCapacity));
				columns.Add(new columnInfo("VIN", VIN));
				columns.Add(new columnInfo("CO2", CO2));
				columns.Add(new columnInfo("KeyNo", KeyNo));
				columns.Add(new columnInfo("RadioCode", RadioCode));
				columns.Add(new columnInfo("MOTDue", MOTDue));
				columns.Add(new columnInfo("InsuranceDue", InsuranceDue));
				columns.Add(new columnInfo("TaxDue", TaxDue));
				columns.Add(new columnInfo("ServiceDue", ServiceDue));
				columns.Add(new columnInfo("LastInsuranceRenewal", LastInsuranceRenewal));
				columns.Add(new columnInfo("NextServiceMileage", NextServiceMileage));
				columns.Add(new columnInfo("MechWarrantyExpires", MechWarrantyExpires));
				columns.Add(new columnInfo("BodyWarrantyExpires", BodyWarrantyExpires));
				columns.Add(new columnInfo("Sold", Sold));
				columns.Add(new columnInfo("SoldDate", SoldDate));
				columns.Add(new columnInfo("SoldValue", SoldValue));
				columns.Add(new columnInfo("RetiredOrScrapped", RetiredOrScrapped));
				columns.Add(new columnInfo("RetiredScrappedDate", RetiredScrappedDate));

				columns.Add(new columnInfo("EnableMOTReminder", EnableMOTReminder));
				columns.Add(new columnInfo("EnableInsuranceReminder", EnableInsuranceReminder));
				columns.Add(new columnInfo("EnableTaxReminder", EnableTaxReminder));
				columns.Add(new columnInfo("EnableServiceReminder", EnableServiceReminder));

				columns.Add(new columnInfo("MOTReminderDays", MOTReminderDays));
				columns.Add(new columnInfo("InsuranceReminderDays", InsuranceReminderDays));
				columns.Add(new columnInfo("TaxReminderDays", TaxReminderDays));
				columns.Add(new columnInfo("ServiceReminderDays", ServiceReminderDays));

				columns.Add(new columnInfo("MOTReminderTime", MOTReminderTime));
				columns.Add(new columnInfo("InsuranceReminderTime", InsuranceReminderTime));
				columns.Add(new columnInfo("TaxReminderTime", TaxReminderTime));
				columns.Add(new columnInfo("ServiceReminderTime", ServiceReminderTime));

				// Read after the container block, so these are the IDs the containers have just
				// been saved under.
				columns.Add(new columnInfo("MOTUserObjectInterestLinkContainerID", this.MOTUserObjectInterestLinkContainerID));
				columns.Add(new columnInfo("InsuranceUserObjectInterestLinkContainerID", this.InsuranceUserObjectInterestLinkContainerID));
				columns.Add(new columnInfo("TaxUserObjectInterestLinkContainerID", this.TaxUserObjectInterestLinkContainerID));
				columns.Add(new columnInfo("ServiceUserObjectInterestLinkContainerID", this.ServiceUserObjectInterestLinkContainerID));

				// Recomputed on every row write from the current due date, days and time of day.
				// For example, changing MOTReminderDays from 14 to 7 moves the stored MOT start a
				// week later.
				if (MOTReminderStartDateTime.HasValue)
					columns.Add(new columnInfo("MOTReminderStartDateTime", MOTReminderStartDateTime));
				else
					columns.Add(new columnInfo("MOTReminderStartDateTime", null));
				if (InsuranceReminderStartDateTime.HasValue)
					columns.Add(new columnInfo("InsuranceReminderStartDateTime", InsuranceReminderStartDateTime));
				else
					columns.Add(new columnInfo("InsuranceReminderStartDateTime", null));
				if (TaxReminderStartDateTime.HasValue)
					columns.Add(new columnInfo("TaxReminderStartDateTime", TaxReminderStartDateTime));
				else
					columns.Add(new columnInfo("TaxReminderStartDateTime", null));
				if (ServiceReminderStartDateTime.HasValue)
					columns.Add(new columnInfo("ServiceReminderStartDateTime", ServiceReminderStartDateTime));
				else
					columns.Add(new columnInfo("ServiceReminderStartDateTime", null));

				// Record a history entry when the staff member has changed.
				if (_PrevContactID > 0 && _PrevContactID != _ContactID)
				{
					this.AddVehicleHistory();
					// Resetting the previous ID means a second save without another staff change
					// adds no second history row.
					_PrevContactID = _ContactID;
				}
				

				// The container IDs and the reminder start times above must be in place before
				// this call. The row is written only when this object changed or a draft is saved.
				// Child lists and containers are saved earlier whether or not this runs.
				this.ID = DoUpdate(columns, ref prevVersion,  isDraft);
				this.VersionNumber = prevVersion;


			}

			// The flag is cleared before recalculating, so later saves recalculate only after
			// fresh changes. Recalculation runs after DoUpdate, so the stored start times are
			// current.
			if (TriggerReminderCalc && ! AvoidDoingAdditionalProcessingInUpdateSpecific)
			{
				TriggerReminderCalc = false;
				// All four kinds are recalculated whichever setting changed. If
				// AvoidDoingAdditionalProcessingInUpdateSpecific blocks this, the flag stays set,
				// so a later save without it still recalculates.
				RecalculateReminders(ID, true, true, true, true);
			}
		}

		/// <summary>
		/// The argument order is insurance, mot, service, tax, which differs from the order of the
		/// calls below. Each flag triggers one calculation for this vehicle ID only.
		/// </summary>
		public static void RecalculateReminders(int ID, bool insurance, bool mot, bool service, bool tax)
		{
			// Each flag is checked on its own, so any mix of the four kinds can run, and all false
			// does nothing. Every call gets the same settings interval.
			if (mot)
			{
				// Trigger reminder calcs
				TReminder.CalculateMOTReminders(null, Settings.General.GeneralPopupRemindersInterval_Including_Buffer, ID, true);
			}
			if (insurance)
			{
				// Trigger reminder calcs
				TReminder.CalculateInsuranceReminders(null, Settings.General.GeneralPopupRemindersInterval_Including_Buffer, ID, true);
			}
			if (tax)
			{
				// Trigger reminder calcs
				TReminder.CalculateTaxReminders(null, Settings.General.GeneralPopupRemindersInterval_Including_Buffer, ID, true);
			}
			if (service)
			{
				// Trigger reminder calcs
				TReminder.CalculateServiceReminders(null, Settings.General.GeneralPopupRemindersInterval_Including_Buffer, ID, true);
			}
		}

		protected override void LoadDataSpecific(DbDataReader dr)
		{
			//remember to initialise things in constructor.
			//HERE WE NEED TO ADD ANY NEW COLUMN TO THE QUERY.
			{
				try
				{
					// Loading assigns the backing fields directly. That skips change tracking, the
					// TriggerReminderCalc flag and the _PrevContactID update.
					this._ContactID = AssignValue(_ContactID, dr["ContactID"]);
				
					// Each field is passed in with its current value alongside the reader value.
					// Assignment is in the same order as the column list in UpdateSpecific.
					this._Registration = AssignValue(_Registration, dr["Registration"]);
					this._FirstRegistrationDate = AssignValue(_FirstRegistrationDate, dr["FirstRegistrationDate"]);
					this._Make = AssignValue(_Make, dr["Make"]);
					this._Model = AssignValue(_Model, dr["Model"]);
					this._VehicleTypeClassificationID = AssignValue(_VehicleTypeClassificationID, dr["VehicleTypeClassificationID"]);
					this._FuelTypeClassificationID = AssignValue(_FuelTypeClassificationID, dr["FuelTypeClassificationID"]);
					this._Doors = AssignValue(_Doors, dr["Doors"]);
					this._PurchaseTypeClassificationID = AssignValue(_PurchaseTypeClassificationID, dr["PurchaseTypeClassificationID"]);
					this._PurchaseMileage = AssignValue(_PurchaseMileage, dr["PurchaseMileage"]);
					this._PurchaseDate = AssignValue(_PurchaseDate, dr["PurchaseDate"]);
					this._PurchaseCost = AssignValue(_PurchaseCost, dr["PurchaseCost"]);
					this._P11dValue = AssignValue(_P11dValue, dr["P11dValue"]);

					this._DocumentRef = AssignValue(_DocumentRef, dr["DocumentRef"]);
					this._Colour = AssignValue(_Colour, dr["Colour"]);
					this._TyreDetails = AssignValue(_TyreDetails, dr["TyreDetails"]);
					this._TaxClass = AssignValue(_TaxClass, dr["TaxClass"]);
					this._TaxPeriod = AssignValue(_TaxPeriod, dr["TaxPeriod"]);
					this._LastTaxDate = AssignValue(_LastTaxDate, dr["LastTaxDate"]);
					this._AssetNo = AssignValue(_AssetNo, dr["AssetNo"]);
					this._EngineNumber = AssignValue(_EngineNumber, dr["EngineNumber"]);
					this._EngineCapacity = AssignValue(_EngineCapacity, dr["EngineCapacity"]);
					this._VIN = AssignValue(_VIN, dr["VIN"]);
					this._CO2 = AssignValue(_CO2, dr["CO2"]);
					this._KeyNo = AssignValue(_KeyNo, dr["KeyNo"]);
					this._RadioCode = AssignValue(_RadioCode, dr["RadioCode"]);
					this._MOTDue = AssignValue(_MOTDue, dr["MOTDue"]);
					this._InsuranceDue = AssignValue(_InsuranceDue, dr["InsuranceDue"]);
					this._TaxDue = AssignValue(_TaxDue, dr["TaxDue"]);
					this._ServiceDue = AssignValue(_ServiceDue, dr["ServiceDue"]);
					this._LastInsuranceRenewal = AssignValue(_LastInsuranceRenewal, dr["LastInsuranceRenewal"]);
					this._NextServiceMileage = AssignValue(_NextServiceMileage, dr["NextServiceMileage"]);
					this._MechWarrantyExpires = AssignValue(_MechWarrantyExpires, dr["MechWarrantyExpires"]);
					this._BodyWarrantyExpires = AssignValue(_BodyWarrantyExpires, dr["BodyWarrantyExpires"]);
					this._Sold = AssignValue(_Sold, dr["Sold"]);
					this._SoldDate = AssignValue(_SoldDate, dr["SoldDate"]);
					this._SoldValue = AssignValue(_SoldValue, dr["SoldValue"]);
					this._RetiredOrScrapped = AssignValue(_RetiredOrScrapped, dr["RetiredOrScrapped"]);
					this._RetiredScrappedDate = AssignValue(_RetiredScrappedDate, dr["RetiredScrappedDate"]);

					this._EnableMOTReminder = AssignValue(_EnableMOTReminder, dr["EnableMOTReminder"]);
					this._EnableInsuranceReminder = AssignValue(_EnableInsuranceReminder, dr["EnableInsuranceReminder"]);
					this._EnableTaxReminder = AssignValue(_EnableTaxReminder, dr["EnableTaxReminder"]);
					this._EnableServiceReminder = AssignValue(_EnableServiceReminder, dr["EnableServiceReminder"]);

					this._MOTReminderDays = AssignValue(_MOTReminderDays, dr["MOTReminderDays"]);
					this._InsuranceReminderDays = AssignValue(_InsuranceReminderDays, dr["InsuranceReminderDays"]);
					this._TaxReminderDays = AssignValue(_TaxReminderDays, dr["TaxReminderDays"]);
					this._ServiceReminderDays = AssignValue(_ServiceReminderDays, dr["ServiceReminderDays"]);

					this._MOTReminderTime = AssignValue(_MOTReminderTime, dr["MOTReminderTime"]);
					this._InsuranceReminderTime = AssignValue(_InsuranceReminderTime, dr["InsuranceReminderTime"]);
					this._TaxReminderTime = AssignValue(_TaxReminderTime, dr["TaxReminderTime"]);
					this._ServiceReminderTime = AssignValue(_ServiceReminderTime, dr["ServiceReminderTime"]);

					// Only the container IDs are loaded here. The containers themselves are built
					// on their first read, and no _CACHED flag is reset by loading.
					this._MOTUserObjectInterestLinkContainerID = AssignValue(_MOTUserObjectInterestLinkContainerID, dr["MOTUserObjectInterestLinkContainerID"]);
					this._InsuranceUserObjectInterestLinkContainerID = AssignValue(_InsuranceUserObjectInterestLinkContainerID, dr["InsuranceUserObjectInterestLinkContainerID"]);
					this._TaxUserObjectInterestLinkContainerID = AssignValue(_TaxUserObjectInterestLinkContainerID, dr["TaxUserObjectInterestLinkContainerID"]);
					this._ServiceUserObjectInterestLinkContainerID = AssignValue(_ServiceUserObjectInterestLinkContainerID, dr["ServiceUserObjectInterestLinkContainerID"]);
				}
				catch (IndexOutOfRangeException iore)
				{
					// A missing column stops the load at that point. Fields read before it keep
					// their values and the rest keep their defaults, and the error is reported
					// rather than thrown here.
					TBase.MissingColumnError(DatabaseTableName, iore.Message);
				}

			}
		}


		#region GetSubject, GetMessage

		/// <summary>
		/// For example, an MOT container on vehicle "AB12CDE" gives "MOT reminder for AB12CDE". A
		/// null container on a non-SMS transport gives "".
		/// </summary>
		public string GetSubject(eMessageTransport transportType, TUserObjectInterestLinkContainer linkContainer)
		{
			switch (transportType)
			{
				// SMS messages carry no subject.
				case eMessageTransport.SMS:
					return "";
				default:
					if (linkContainer != null)
					{
						switch (linkContainer.ContainerContext)
						{
							case TUserObjectInterestLinkContainer.eContainerContext.Vehicle_INSURANCE:
								return string.Format("INSURANCE reminder for {0}", this.Registration);
							case TUserObjectInterestLinkContainer.eContainerContext.Vehicle_MOT:
								return string.Format("MOT reminder for {0}", this.Registration);
							case TUserObjectInterestLinkContainer.eContainerContext.Vehicle_SERVICE:
								return string.Format("SERVICE reminder for {0}", this.Registration);
							case TUserObjectInterestLinkContainer.eContainerContext.Vehicle_TAX:
								return string.Format("TAX reminder for {0}", this.Registration);
							default:
								// Covers any context that is not one of the four vehicle kinds.
								// Only the registration is named.
								return string.Format("Reminder for {0}", this.Registration);
						}
					}
					else
						return "";
			}
		}
		public string GetMessage(eMessageTransport transportType, TUserObjectInterestLinkContainer linkContainer)
		{
			switch (transportType)
			{
				case eMessageTransport.SMS:
					// For SMS the message body is the same short line that other transports use as
					// the subject.
					if (linkContainer != null)
					{
						switch (linkContainer.ContainerContext)
						{
							case TUserObjectInterestLinkContainer.eContainerContext.Vehicle_INSURANCE:
								return string.Format("INSURANCE reminder for {0}", this.Registration);
							case TUserObjectInterestLinkContainer.eContainerContext.Vehicle_MOT:
								return string.Format("MOT reminder for {0}", this.Registration);
							case TUserObjectInterestLinkContainer.eContainerContext.Vehicle_SERVICE:
								return string.Format("SERVICE reminder for {0}", this.Registration);
							case TUserObjectInterestLinkContainer.eContainerContext.Vehicle_TAX:
								return string.Format("TAX reminder for {0}", this.Registration);
							default:
								return string.Format("Reminder for {0}", this.Registration);
						}
					}
					else
						return string.Format("Reminder for vehicle {0}", this.Registration);
				default:
					// An HTML body. {2} is the due date, and a null due date formats as an empty
					// string.
					string general = "The vehicle <b>{0}</b> is due a {1} renewal on the <b>{2}</b>. <br/>";
					// Staff may load the Contact here. A vehicle with no staff member shows
					// "User:" followed by nothing.
					string generic = String.Format(
						  "Make:{0}</br>"
						+ "Model:{1}</br>"
						+ "User:{2}</br>"
						+ "Registration:{3}</br><br/><br/>"
						+ "<small>Reminder sent from Garrora Service 4</small>"

						, this.Make, this.Model, this.Staff, this.Registration
					);
					// Stays empty when there is no container or its context is not a vehicle kind.
					// The result then starts with " <br/> " and holds only the generic block.
					string specific = string.Empty;
					if (linkContainer != null)
					{
						switch (linkContainer.ContainerContext)
						{
							case TUserObjectInterestLinkContainer.eContainerContext.Vehicle_INSURANCE:
								// A non-null date is formatted with the current culture's general
								// pattern, so the message shows the time as well as the date.
								specific = String.Format(general, this.Registration, "INSURANCE", InsuranceDue == null ? (DateTime?)null : InsuranceDue.Value);
								break;
							case TUserObjectInterestLinkContainer.eContainerContext.Vehicle_MOT:
								specific = String.Format(general, this.Registration, "MOT", MOTDue == null ? (DateTime?)null : MOTDue.Value);
								break;
							case TUserObjectInterestLinkContainer.eContainerContext.Vehicle_SERVICE:
								specific = String.Format(general, this.Registration, "SERVICE", ServiceDue == null ? (DateTime?)null : ServiceDue.Value);
								break;
							case TUserObjectInterestLinkContainer.eContainerContext.Vehicle_TAX:
								specific = String.Format(general, this.Registration, "TAX", TaxDue == null ? (DateTime?)null : TaxDue.Value);
								break;
						}
					}
					// The specific due-date line comes first, then the vehicle details block.
					return string.Format("{0} <br/> {1}", specific, generic);
			}
		}
		#endregion

		#region Database Records

		#region Database Methods

		/// <summary>
		/// Initialise default classifications
		/// </summary>
		public static void InsertDefaults()
		{
			// Creates the fuel, vehicle category and purchase type classification groups with
			// their default items.
			InsertFulesTypes();

			// Each of the three methods creates one read-only group and attaches six items to it,
			// 18 default items in all.
			InsertCategories();

			InsertPurchaseTypes();
		}

		public static void InsertFulesTypes()
		{
			int ID;
			// The group ID returned here becomes the parent of each default item inserted below.
			ID = TClassification.InsertReadOnlyDefaultItem("Fuel Type", 0, eClassificationType.Single, false);

			// The Fuel Type group gets six items, in the order shown here.
			TClassification.InsertDefaultItem("Bio Fuel", ID);
			TClassification.InsertDefaultItem("Diesel", ID);
			TClassification.InsertDefaultItem("Electric", ID);
			TClassification.InsertDefaultItem("LPG Autogas", ID);
			TClassification.InsertDefaultItem("Petrol", ID);
			TClassification.InsertDefaultItem("PHEV", ID);
		}

		public static void InsertCategories()
		{
			int ID;
			// Vehicle categories use the same pattern: one read-only parent group and six child
			// items under its ID.
			ID = TClassification.InsertReadOnlyDefaultItem("Vehicle Category", 0, eClassificationType.Single, false);

			TClassification.InsertDefaultItem("Car", ID);
			TClassification.InsertDefaultItem("Goods", ID);
			TClassification.InsertDefaultItem("Van", ID);
			TClassification.InsertDefaultItem("Bus or Coach", ID);
			TClassification.InsertDefaultItem("Motorcycle", ID);
			TClassification.InsertDefaultItem("Motorhome", ID);
		}

		public static void InsertPurchaseTypes()
		{
			int ID;
			// Purchase types use the same pattern. Each InsertDefaultItem call is given the new
			// group's ID as its parent.
			ID = TClassification.InsertReadOnlyDefaultItem("Vehicle Purchase Type", 0, eClassificationType.Single, false);

			TClassification.InsertDefaultItem("Business Hire", ID);
			TClassification.InsertDefaultItem("Business Lease", ID);
			TClassification.InsertDefaultItem("Business Purchase", ID);
			TClassification.InsertDefaultItem("Cash", ID);
			TClassification.InsertDefaultItem("Personal Hire", ID);
			TClassification.InsertDefaultItem("Personal Lease", ID);
		}

		#endregion

		#endregion
	}
}
