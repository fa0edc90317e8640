/*
 * Holds one contact record, who may also be a member of staff or an engineer, and moves it between
 * a database row, in-memory properties and the child records attached to it. A constructor given a
 * positive ID, or LoadDataSpecific, fills the scalar fields. Related lists (contact items,
 * documents, rate links, salaries, non-work items, the staff user, the address and more) load on
 * first read and are kept behind public *_CACHED flags. Most setters run propertyChangeChecks and
 * then afterPropertyChanged, so edits are tracked. UpdateTerrific writes the row, copies back the
 * ID and version, then saves only the child lists that were loaded; the static GetList methods run
 * SQL and return contacts sorted by surname and first name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Garrora.Accounting;
using Garrora.Attributes;
using Garrora.Components;
using Garrora.Interfaces;
using Core;
using Core.Exceptions;
namespace Garrora.Data
{
	/// <summary>
	/// Under DataContractSerializer only members marked DataMember belong to the contract. Computed
	/// values such as Mobile, Department or the salary figures are therefore not serialized. The
	/// name fields, work pattern, pay flags and dates are.
	/// </summary>
	[DataContract()]
	public class TContact : TBase, IHasClassifications, IHasNotes, IHasRates, IHasCostRates, IIsLinkable, IHasContactItems, IHasDocuments, IRecipient, IHasQualifications, IBase, IRemoteCustomerIsolation, IRemoteSiteIsolation, IChksum, IAmAListType, IIsSyncable, IAudit
	{
		/// <summary>The names of this table's columns, for SQL built from them.</summary>
		public static class TableColumns
		{
			/// <summary>
			/// Only ID is listed here. Every other column name appears as a string literal in
			/// LoadDataSpecific and UpdateTerrific.
			/// </summary>
			public const string ID = "ID";
		}

		#region Private variables
		/// <summary>
		/// Backing field for Address. It is filled on the first read of Address, by
		/// SetClonedAddress or by AddAddress, and UpdateTerrific saves it with its foreign key
		/// pointing at this contact.
		/// </summary>
		private TAddress _Address;
		private string _Salutation;
		private string _FirstName;
		private string _Surname;
		private string _MiddleName;
		private string _Position;
		private string _EmergencyContact;
		private string _EmergencyContactTelNumber;
		private string _PassportNo;
		private string _NINumber;
		private string _PayRollRef;
		/// <summary>
		/// Raw display-layout text read from the row and trimmed on load. SetDefaultValues builds
		/// it from the default slots, and SetDefaultContactItemLayout acts only while it is null or
		/// empty. UpdateTerrific writes a fresh serialization of the three slot properties rather
		/// than this field.
		/// </summary>
		private string _ContactItemDisplaySerialization;
		/// <summary>
		/// Stored as text. DaysLeft turns it into a month number with
		/// cUtils.GetMonthIntFromMonthString and clamps the result to 1..12.
		/// </summary>
		private string _HolidayPeriodStartMonth;
		private bool _HolidayIncPublic;
		private bool _Engineer;
		private bool _NoLongerEmployed;
		private bool _TravelAtWorkRates;
		private bool _Commissioned;
		private bool _AccountManager;
		/// <summary>
		/// These five nullable dates are saved exactly as held, but their getters report any year
		/// up to 1900 as null.
		/// </summary>
		private DateTime? _DOB;
		private DateTime? _StartDate;
		private DateTime? _TrialEnd;
		private DateTime? _EndDate;
		private DateTime? _PassortExpiryDate;
		private decimal _HolidayEntitlement;
		private int _HolidayPeriodStartDay;
		/// <summary>
		/// Plain IDs saved with the row. Department resolves DepartmentID to a classification
		/// description; LineManagerID is only stored and reloaded here.
		/// </summary>
		private int _LineManagerID;
		private int _DepartmentID;
		/// <summary>
		/// The work and lunch times start from Settings.WorkHours when SetDefaultValues runs, and
		/// are saved to columns of the same names.
		/// </summary>
		private DateTime _WorkStartTime;
		private DateTime _WorkEndTime;
		private DateTime _LunchStartTime;
		private DateTime _LunchEndTime;
		private bool _NotifyOnSignatureUse;
		/// <summary>
		/// GetContactIDByHubspotID searches the contact table by this column.
		/// </summary>
		private int _HubspotID;
		#endregion

		/// <summary>
		/// Both overrides return the static values read from TConst.ObjectMetadata for TContact, so
		/// every instance reports the same friendly name and table.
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
		/// IAudit member. Audits describe the contact by FullName, so the text follows the
		/// salutation, first name and surname.
		/// </summary>
		public string AuditDescription
		{
			get { return FullName; }
		}

		/// <summary>
		/// Not read from or written to the database; the value lives only on this instance.
		/// </summary>
		public bool IsSendToAll { get; set; }

		#region Anonymised Property
		private bool _Anonymised;
		/// <summary>
		/// If true, the Contact's name and contact information has been removed. This
		/// should be an unreversable process for GDPR compliance. For example if a
		/// customer requests "right to be forgotten" this property should
		/// be set to true and that is why setting this property set should entail a
		/// General.SimpleWarning that this cannot be undone.
		/// General.SimpleWarning that all documents, job details, and so fourth that
		/// contains any reference to the Contact's name, may still exist.
		/// </summary>
		public bool Anonymised
		{
			get { return _Anonymised; }
			set
			{
				// Pattern used by most setters in this class: the field is assigned, and
				// afterPropertyChanged runs, only when propertyChangeChecks returns true for the
				// old and new values.
				if (propertyChangeChecks(this, _Anonymised, value))
				{
					_Anonymised = value;
					// Inside a setter, MethodBase.GetCurrentMethod().Name yields the accessor
					// name, for example set_Anonymised, and that is the text passed on.
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region AnonymisedDate Property

		/// <summary>
		/// Saved and loaded with the row next to Anonymised. Nothing in this class sets it when
		/// Anonymised changes, so callers set both.
		/// </summary>
		private DateTime? _AnonymisedDate;
		public DateTime? AnonymisedDate
		{
			get { return _AnonymisedDate; }
			set
			{
				if (propertyChangeChecks(this, _AnonymisedDate, value))
				{
					_AnonymisedDate = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		/// <summary>
		/// never call unless you know for a fact this object is coming from a client request where we know the parent company and address is included.
		/// </summary>
		public TAddress DefaultSiteAddress { get; set; }
		/// <summary>
		/// Appends the default site's description in square brackets when DefaultSiteAddress is
		/// set. For example, FullName "Mr John Smith" with a site described "Head Office" gives "Mr
		/// John Smith [Head Office]"; without a site the result is just FullName.
		/// </summary>
		public string FullNameAndAddress
		{
			get
			{
				string value = FullName;
				if (DefaultSiteAddress != null)
				{
					value += " [" + DefaultSiteAddress.Description + "]";
				}

				return value;
			}
		}
		public TCurrency Currency { get; }
		#region GarroraJobsRequiresSignature
		/// <summary>
		/// Public flag. Clearing it makes the next read of GarroraJobsRequiresSignature fetch the
		/// user setting again, replacing any value held in memory.
		/// </summary>
		[GarroraCacheFlag()]
		public bool JobRequiresSignature_CACHED = false;

		private bool _GarroraJobsRequiresSignature = false;
		public bool GarroraJobsRequiresSignature
		{
			get
			{
				// The setting is read once per instance, and only when there is a saved user and a
				// current user context and no value has been set. Until then the in-memory value,
				// false by default, is returned.
				if (!JobRequiresSignature_CACHED && User != null && User.ID > 0 && TContext.Current.UserInfo != null)
				{
					// The category and key here must match the ones UpdateTerrific passes to
					// TUserSetting.Write, or a saved value would not be read back.
					_GarroraJobsRequiresSignature = TUserSetting.Read("CLIKJOBS", "Garrora.Data.TJob::RequiresSignature", false, User.ID);
					JobRequiresSignature_CACHED = true;
				}

				return _GarroraJobsRequiresSignature;
			}
			set
			{
				if (propertyChangeChecks(this, _GarroraJobsRequiresSignature, value))
				{
					_GarroraJobsRequiresSignature = value;
					// Marking the value cached stops a later read from replacing the value just
					// set with the stored setting.
					JobRequiresSignature_CACHED = true;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region GarroraJobsRequiresActionList
		/// <summary>
		/// Same lazy read and cache pattern as GarroraJobsRequiresSignature, for the action-list
		/// setting, whose key also carries the TJob prefix.
		/// </summary>
		[GarroraCacheFlag()]
		public bool JobRequiresActionList_CACHED = false;
		private bool _GarroraJobsRequiresActionList = false;
		public bool GarroraJobsRequiresActionList
		{
			get
			{
				if (!JobRequiresActionList_CACHED && User != null && User.ID > 0 && TContext.Current.UserInfo != null)
				{
					_GarroraJobsRequiresActionList = TUserSetting.Read("CLIKJOBS", "Garrora.Data.TJob::RequiresActionList", false, User.ID);
					JobRequiresActionList_CACHED = true;
				}

				return _GarroraJobsRequiresActionList;
			}
			set
			{
				if (propertyChangeChecks(this, _GarroraJobsRequiresActionList, value))
				{
					_GarroraJobsRequiresActionList = value;
					JobRequiresActionList_CACHED = true;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region GarroraJobsRequiresActualWorkDone
		/// <summary>
		/// Same pattern again. From here on the setting keys carry the TContact prefix rather than
		/// TJob, and UpdateTerrific writes the same keys.
		/// </summary>
		[GarroraCacheFlag()]
		public bool JobRequiresActualWorkDone_CACHED = false;
		private bool _GarroraJobsRequiresActualWorkDone = false;
		public bool GarroraJobsRequiresActualWorkDone
		{
			get
			{
				if (!JobRequiresActualWorkDone_CACHED && User != null && User.ID > 0 && TContext.Current.UserInfo != null)
				{
					_GarroraJobsRequiresActualWorkDone = TUserSetting.Read("CLIKJOBS", "Garrora.Data.TContact::RequiresActualWorkDone", false, User.ID);
					JobRequiresActualWorkDone_CACHED = true;
				}

				return _GarroraJobsRequiresActualWorkDone;
			}
			set
			{
				if (propertyChangeChecks(this, _GarroraJobsRequiresActualWorkDone, value))
				{
					_GarroraJobsRequiresActualWorkDone = value;
					JobRequiresActualWorkDone_CACHED = true;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region GarroraJobsEngineerCanOnlyUseVanLocation
		/// <summary>
		/// Same read, cache and set pattern, for the van-location restriction setting.
		/// </summary>
		[GarroraCacheFlag()]
		public bool EngineerCanOnlyUseVanLocation_CACHED = false;
		private bool _GarroraJobsEngineerCanOnlyUseVanLocation = false;
		public bool GarroraJobsEngineerCanOnlyUseVanLocation
		{
			get
			{
				if (!EngineerCanOnlyUseVanLocation_CACHED && User != null && User.ID > 0 && TContext.Current.UserInfo != null)
				{
					_GarroraJobsEngineerCanOnlyUseVanLocation = TUserSetting.Read("CLIKJOBS", "Garrora.Data.TContact::EngineerCanOnlyUseVanLocation", false, User.ID);
					EngineerCanOnlyUseVanLocation_CACHED = true;
				}

				return _GarroraJobsEngineerCanOnlyUseVanLocation;
			}
			set
			{
				if (propertyChangeChecks(this, _GarroraJobsEngineerCanOnlyUseVanLocation, value))
				{
					_GarroraJobsEngineerCanOnlyUseVanLocation = value;
					EngineerCanOnlyUseVanLocation_CACHED = true;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region GarroraJobsRequiresPhoto
		/// <summary>
		/// Same read, cache and set pattern, for the photo setting.
		/// </summary>
		[GarroraCacheFlag()]
		public bool JobRequiresPhoto_CACHED = false;
		private bool _GarroraJobsRequiresPhoto = false;
		public bool GarroraJobsRequiresPhoto
		{
			get
			{
				if (!JobRequiresPhoto_CACHED && User != null && User.ID > 0 && TContext.Current.UserInfo != null)
				{
					_GarroraJobsRequiresPhoto = TUserSetting.Read("CLIKJOBS", "Garrora.Data.TContact::RequiresPhoto", false, User.ID);
					JobRequiresPhoto_CACHED = true;
				}

				return _GarroraJobsRequiresPhoto;
			}
			set
			{
				if (propertyChangeChecks(this, _GarroraJobsRequiresPhoto, value))
				{
					_GarroraJobsRequiresPhoto = value;
					JobRequiresPhoto_CACHED = true;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region GarroraJobsRequiresTimeItem
		/// <summary>
		/// Same read, cache and set pattern, for the time-item setting.
		/// </summary>
		[GarroraCacheFlag()]
		public bool JobRequiresTimeItem_CACHED = false;
		private bool _GarroraJobsRequiresTimeItem = false;
		public bool GarroraJobsRequiresTimeItem
		{
			get
			{
				if (!JobRequiresTimeItem_CACHED && User != null && User.ID > 0 && TContext.Current.UserInfo != null)
				{
					_GarroraJobsRequiresTimeItem = TUserSetting.Read("CLIKJOBS", "Garrora.Data.TContact::RequiresTimeItem", false, User.ID);
					JobRequiresTimeItem_CACHED = true;
				}

				return _GarroraJobsRequiresTimeItem;
			}
			set
			{
				if (propertyChangeChecks(this, _GarroraJobsRequiresTimeItem, value))
				{
					_GarroraJobsRequiresTimeItem = value;
					JobRequiresTimeItem_CACHED = true;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region SyncToSkynetByDefault
		/// <summary>
		/// A plain persisted flag that is read and written with the row, with no lazy lookup.
		/// </summary>
		private bool _SyncToSkynetByDefault = false;
		public bool SyncToSkynetByDefault
		{
			get { return _SyncToSkynetByDefault; }
			set
			{
				if (propertyChangeChecks(this, _SyncToSkynetByDefault, value))
				{
					_SyncToSkynetByDefault = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		/// <summary>
		/// Display text: "Yes" when the flag is set and an empty string otherwise, never "No".
		/// </summary>
		public string SyncToSkynetByDefaultText
		{
			get
			{
				if (SyncToSkynetByDefault)
				{
					return "Yes";
				}
				else
				{
					return "";
				}
			}
		}
		#endregion
		#region NotifyOnSignautreUse
		/// <summary>
		/// The property name is spelt differently from its backing field and from the
		/// NotifyOnSignatureUse column it is saved to. Bindings and reflection must use the
		/// property name as written here.
		/// </summary>
		public bool NotifyOnSignautreUse
		{
			get { return _NotifyOnSignatureUse; }
			set
			{
				if (propertyChangeChecks(this, _NotifyOnSignatureUse, value))
				{
					_NotifyOnSignatureUse = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region NotifyOnSignatureUseTrasportation
		/// <summary>
		/// Free text saved to and read from the column of the same name, with no conversion.
		/// </summary>
		private string _NotifyOnSignatureUseTrasportation;
		public string NotifyOnSignatureUseTrasportation
		{
			get { return _NotifyOnSignatureUseTrasportation; }
			set
			{
				if (propertyChangeChecks(this, _NotifyOnSignatureUseTrasportation, value))
				{
					_NotifyOnSignatureUseTrasportation = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region WorkStartTime Property

		/// <summary>
		/// Saved to the WorkStartTime column. SetDefaultValues fills it from
		/// Settings.WorkHours.DefaultStartTime when a contact is added.
		/// </summary>
		[DataMember()]
		public DateTime WorkStartTime
		{
			get { return _WorkStartTime; }
			set
			{
				if (propertyChangeChecks(this, _WorkStartTime, value))
				{
					_WorkStartTime = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region WorkEndTime Property

		[DataMember()]
		public DateTime WorkEndTime
		{
			get { return _WorkEndTime; }
			set
			{
				if (propertyChangeChecks(this, _WorkEndTime, value))
				{
					_WorkEndTime = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region LunchStartTime Property

		[DataMember()]
		public DateTime LunchStartTime
		{
			get { return _LunchStartTime; }
			set
			{
				if (propertyChangeChecks(this, _LunchStartTime, value))
				{
					_LunchStartTime = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region LunchEndTime Property

		[DataMember()]
		public DateTime LunchEndTime
		{
			get { return _LunchEndTime; }
			set
			{
				if (propertyChangeChecks(this, _LunchEndTime, value))
				{
					_LunchEndTime = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region TimesheetContext Property
		/// <summary>
		/// This region holds the HubspotID property, which follows the usual change-check pattern
		/// and is saved with the row.
		/// </summary>
		public int HubspotID
		{
			get { return _HubspotID; }
			set
			{
				if (propertyChangeChecks(this, _HubspotID, value))
				{
					_HubspotID = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		/// <summary>
		/// NA is the first member and so the default value, which means a new contact's
		/// timeSheetContext is NA until one of the setters below runs.
		/// </summary>
		public enum eTimesheetContext
		{
			NA,
			Lunch,
			OutsideWorkHours,
			BankHoliday
		}
		/// <summary>
		/// Public field that is neither loaded nor saved; only the four setters below change it.
		/// </summary>
		public eTimesheetContext timeSheetContext;


		/// <summary>
		/// Each of these setters also sets timeSheetContext, so the most recently set value decides
		/// the context.
		/// </summary>
		private DateTime _OutsideWorkHoursStart;
		/// <summary>
		/// Unlike the persisted properties, these setters skip propertyChangeChecks and
		/// afterPropertyChanged. They neither mark the contact as changed nor get saved, since no
		/// column is written for them.
		/// </summary>
		public DateTime OutsideWorkHoursStart
		{
			get { return _OutsideWorkHoursStart; }
			set
			{
				_OutsideWorkHoursStart = value;
				timeSheetContext = eTimesheetContext.OutsideWorkHours;
			}
		}
		private DateTime _OutsideWorkHoursEnd;
		public DateTime OutsideWorkHoursEnd
		{
			get { return _OutsideWorkHoursEnd; }
			set
			{
				_OutsideWorkHoursEnd = value;
				timeSheetContext = eTimesheetContext.OutsideWorkHours;
			}
		}
		/// <summary>
		/// Setting LunchDate switches the context to Lunch, even if outside-hours values were set
		/// first.
		/// </summary>
		private DateTime _LunchDate;
		public DateTime LunchDate
		{
			get { return _LunchDate; }
			set
			{
				_LunchDate = value;
				timeSheetContext = eTimesheetContext.Lunch;
			}
		}
		/// <summary>
		/// Plain field that does not change timeSheetContext, unlike BankHolidayDate.
		/// </summary>
		public bool BankHolidayAllDay = false;
		private DateTime _BankHolidayDate;
		public DateTime BankHolidayDate
		{
			get { return _BankHolidayDate; }
			set
			{
				_BankHolidayDate = value;
				timeSheetContext = eTimesheetContext.BankHoliday;
			}
		}
		#endregion
		#region DocumentsNoData Property

		/// <summary>
		/// A separate cache from Documents. It is filled by the same TDocument.GetList, with false
		/// as the last argument, and UpdateTerrific saves it separately.
		/// </summary>
		private List<TDocument> _DocumentsNoDataIncludingDeleted = null;
		[GarroraCacheFlag()]
		public bool Documents_No_Data_CACHED = false;
		
		public List<TDocument> DocumentsNoData
		{
			get
			{
				// Filters out both in-memory deletions and records already archived or deleted,
				// whereas Documents removes only in-memory deletions.
				return DocumentsNoDataIncludingDeleted.FindAll(o => o.InMemoryDeleted == false && o.ArchivedOrDeleted == false);
			}
		}

		public List<TDocument> DocumentsNoDataIncludingDeleted
		{
			get
			{
				if (Documents_No_Data_CACHED)
				{
					return _DocumentsNoDataIncludingDeleted;
				}

				// Uses _databaseTableName, which the constructor sets before any read can happen.
				_DocumentsNoDataIncludingDeleted = TDocument.GetList(ID, _databaseTableName, this, false);

				Documents_No_Data_CACHED = true;
				return _DocumentsNoDataIncludingDeleted;
			}
			// Assigning does not set Documents_No_Data_CACHED. Unless that flag is already true,
			// the next read reloads from the database and replaces the assigned list.
			set
			{
				_DocumentsNoDataIncludingDeleted = value;
			}
		}
		/// <summary>
		/// Builds a relative folder path from the full name and the ID. For example, FullName "Mr
		/// John Smith" with ID 42 gives Contact\Mr John Smith (42)\ with backslash separators.
		/// </summary>
		public string CloudStorageFolderPath
		{
			get
			{
				return $"Contact\\{FullName} ({ID})\\";
			}
		}
		#endregion
		#region Works monday property
		/// <summary>
		/// The seven WorksX flags record the working week, and each is saved to a column of the
		/// same name.
		/// </summary>
		private bool _WorksMonday;
		[DataMember()]
		public bool WorksMonday
		{
			get
			{
				return _WorksMonday;
			}
			set
			{
				if (propertyChangeChecks(this, _WorksMonday, value))
				{
					_WorksMonday = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region Works tuesday property
		private bool _WorksTuesday;
		[DataMember()]
		public bool WorksTuesday
		{
			get
			{
				return _WorksTuesday;
			}
			set
			{
				if (propertyChangeChecks(this, _WorksTuesday, value))
				{
					_WorksTuesday = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region Works wednesday property
		private bool _WorksWednesday;
		[DataMember()]
		public bool WorksWednesday
		{
			get
			{
				return _WorksWednesday;
			}
			set
			{
				if (propertyChangeChecks(this, _WorksWednesday, value))
				{
					_WorksWednesday = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region Works thursday property
		private bool _WorksThursday;
		[DataMember()]
		public bool WorksThursday
		{
			get
			{
				return _WorksThursday;
			}
			set
			{
				if (propertyChangeChecks(this, _WorksThursday, value))
				{
					_WorksThursday = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region Works fri property
		private bool _WorksFriday;
		[DataMember()]
		public bool WorksFriday
		{
			get
			{
				return _WorksFriday;
			}
			set
			{
				if (propertyChangeChecks(this, _WorksFriday, value))
				{
					_WorksFriday = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region Works sat property
		private bool _WorksSaturday;
		[DataMember()]
		public bool WorksSaturday
		{
			get
			{
				return _WorksSaturday;
			}
			set
			{
				if (propertyChangeChecks(this, _WorksSaturday, value))
				{
					_WorksSaturday = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region Works Sunday property
		private bool _WorksSunday;
		[DataMember()]
		public bool WorksSunday
		{
			get
			{
				return _WorksSunday;
			}
			set
			{
				if (propertyChangeChecks(this, _WorksSunday, value))
				{
					_WorksSunday = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region Pay lunch
		/// <summary>
		/// The PaidX flags that follow are each saved to a column of the same name. Nothing in this
		/// class reads them to work out pay.
		/// </summary>
		private bool _PaidLunch;
		[DataMember()]
		public bool PaidLunch
		{
			get
			{
				return _PaidLunch;
			}
			set
			{
				if (propertyChangeChecks(this, _PaidLunch, value))
				{
					_PaidLunch = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region Pay absent auth property
		private bool _PaidAbsentAuthorised;
		[DataMember()]
		public bool PaidAbsentAuthorised
		{
			get
			{
				return _PaidAbsentAuthorised;
			}
			set
			{
				if (propertyChangeChecks(this, _PaidAbsentAuthorised, value))
				{
					_PaidAbsentAuthorised = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region Pay unauth property
		private bool _PaidAbsentUnauthorised;
		[DataMember()]
		public bool PaidAbsentUnauthorised
		{
			get
			{
				return _PaidAbsentUnauthorised;
			}
			set
			{
				if (propertyChangeChecks(this, _PaidAbsentUnauthorised, value))
				{
					_PaidAbsentUnauthorised = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region Pay holiday auth property
		private bool _PaidHoliday;
		[DataMember()]
		public bool PaidHoliday
		{
			get
			{
				return _PaidHoliday;
			}
			set
			{
				if (propertyChangeChecks(this, _PaidHoliday, value))
				{
					_PaidHoliday = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region Pay jobs
		private bool _PaidJobs;
		[DataMember()]
		public bool PaidJobs
		{
			get
			{
				return _PaidJobs;
			}
			set
			{
				if (propertyChangeChecks(this, _PaidJobs, value))
				{
					_PaidJobs = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region Pay jobs
		/// <summary>
		/// Travel time on jobs has its own flag and column, separate from PaidJobs.
		/// </summary>
		private bool _PaidJobTravelTime;
		[DataMember()]
		public bool PaidJobTravelTime
		{
			get
			{
				return _PaidJobTravelTime;
			}
			set
			{
				if (propertyChangeChecks(this, _PaidJobTravelTime, value))
				{
					_PaidJobTravelTime = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region Pay Bank Holiday
		private bool _PaidBankHoliday;
		[DataMember()]
		public bool PaidBankHoliday
		{
			get
			{
				return _PaidBankHoliday;
			}
			set
			{
				if (propertyChangeChecks(this, _PaidBankHoliday, value))
				{
					_PaidBankHoliday = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		/// <summary>
		/// MemberwiseClone makes a shallow copy. The clone shares every cached list, the user, the
		/// address and other child objects with this instance, and copies the current values of the
		/// cached flags.
		/// </summary>
		public TContact Clone()
		{
			return (TContact)this.MemberwiseClone();
		}
		#region Non-working time holders
		#region colour
		/// <summary>
		/// Saved to the SchedularColour column as an int.
		/// </summary>
		private int _SchedularColour;
		[DataMember()]
		public int SchedularColour
		{
			get
			{
				return _SchedularColour;
			}
			set
			{
				if (propertyChangeChecks(this, _SchedularColour, value))
				{
					_SchedularColour = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region NonWorkTypeContactLink links

		/// <summary>
		/// Once loaded, this holds one entry per non-work type: the stored links plus unsaved
		/// placeholders for the remaining types.
		/// </summary>
		private List<TNonWorkTypeContactLink> _NonWorkTypeContactLinks_IncludingDeleted = null;
		[GarroraCacheFlag()]
		public bool NonWorkTypeContactLinks_IncludingDeleted_CACHED = false;

		public List<TNonWorkTypeContactLink> NonWorkTypeContactLinks
		{
			get
			{
				// Only in-memory deletions are filtered out, so placeholders stay in this list.
				return NonWorkTypeContactLinks_IncludingDeleted.FindAll(o => o.InMemoryDeleted == false);
			}
		}

		public List<TNonWorkTypeContactLink> NonWorkTypeContactLinks_IncludingDeleted
		{
			get
			{
				// Adds an unsaved placeholder for every non-work type this contact has no link
				// for, so the list always covers all types. The list is sorted by type name.
				if (!NonWorkTypeContactLinks_IncludingDeleted_CACHED)
				{
					// Stored links for this contact, read by its ID.
					_NonWorkTypeContactLinks_IncludingDeleted = TNonWorkTypeContactLink.GetList(ID);

					List<TNonWorkType> l = TNonWorkType.GetList();

					foreach (var nwt in l)
					{
						// Matching is by NonWorkTypeID, so a type with a stored link gets no
						// placeholder and any other type gets exactly one.
						if (_NonWorkTypeContactLinks_IncludingDeleted.Find(o => o.NonWorkTypeID == nwt.ID) == null)
						{
							TNonWorkTypeContactLink nwtcl = new TNonWorkTypeContactLink();
							nwtcl.ContactID = ID;
							nwtcl.NonWorkTypeID = nwt.ID;
							// Cleared so that an untouched placeholder does not count as a change
							// or get saved.
							nwtcl.SomethingChanged = false;
							_NonWorkTypeContactLinks_IncludingDeleted.Add(nwtcl);
						}
					}

					foreach (TNonWorkTypeContactLink nwtcl in _NonWorkTypeContactLinks_IncludingDeleted)
					{
						// Both stored links and placeholders get this contact as their parent.
						nwtcl.ParentObject = this;
					}

					_NonWorkTypeContactLinks_IncludingDeleted.Sort((a, b) => a.NonWorkTypeString.CompareTo(b.NonWorkTypeString));

					NonWorkTypeContactLinks_IncludingDeleted_CACHED = true;
				}

				return _NonWorkTypeContactLinks_IncludingDeleted;
			}
		}
		#endregion
		#region NonWorkItems

		private List<TNonWorkTime> _NonWorkItems_IncludingDeleted = null;
		[GarroraCacheFlag()]
		public bool NonWorkItems_IncludingDeleted_CACHED = false;

		public List<TNonWorkTime> NonWorkItems_IncludingDeleted
		{
			get
			{
				if (!NonWorkItems_IncludingDeleted_CACHED)
				{
					// Read by contact ID and parented to this contact. UpdateTerrific saves the
					// list only if this getter has run.
					_NonWorkItems_IncludingDeleted = TNonWorkTime.GetList(ID);
					foreach (TNonWorkTime cni in _NonWorkItems_IncludingDeleted)
					{
						cni.ParentObject = this;
					}
					NonWorkItems_IncludingDeleted_CACHED = true;
				}

				return _NonWorkItems_IncludingDeleted;
			}
		}
		public List<TNonWorkTime> NonWorkItems
		{
			get
			{
				return NonWorkItems_IncludingDeleted.FindAll(o => o.InMemoryDeleted == false);
			}
		}
		#endregion
		#endregion
		#region SalesNominalCode Property

		private string _SalesNominalCode;
		/// <summary>
		/// The property is named SalesNominalCode, but both the column and the serialized name are
		/// SalesNominalCode2. LoadDataSpecific and UpdateTerrific use the column name directly.
		/// </summary>
		[DatabaseFieldName("SalesNominalCode2")]
		[DataMember(Name = "SalesNominalCode2")]
		public string SalesNominalCode
		{
			get { return _SalesNominalCode; }
			set
			{
				if (propertyChangeChecks(this, _SalesNominalCode, value))
				{
					_SalesNominalCode = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region Sage200_CC Property

		/// <summary>
		/// SetDefaultValues fills this from the Sage200 settings only when accounts integration is
		/// enabled with that provider.
		/// </summary>
		private string _Sage200_CC;
		/// <summary>
		/// Engineer Contact Sage200_CC
		/// </summary>
		[DatabaseFieldName("Sage200_CC"), DataMember()]
		public string Sage200_CC
		{
			get { return _Sage200_CC; }
			set
			{
				if (propertyChangeChecks(this, _Sage200_CC, value))
				{
					_Sage200_CC = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region Sage200_Dept Property

		private string _Sage200_Dept;
		/// <summary>
		/// Engineer Contact Sage200_Dept
		/// </summary>
		[DatabaseFieldName("Sage200_Dept"), DataMember()]
		public string Sage200_Dept
		{
			get { return _Sage200_Dept; }
			set
			{
				if (propertyChangeChecks(this, _Sage200_Dept, value))
				{
					_Sage200_Dept = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region Salutation Property

		[CsvImportField("Salutation")]
		[DatabaseFieldName("Salutation"), DataMember()]
		[ObjectTree("Salutation", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public string Salutation
		{
			get { return _Salutation; }
			set
			{
				if (propertyChangeChecks(this, _Salutation, value))
				{
					_Salutation = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					// FullName is built from Salutation, so listeners to FullName are told as
					// well.
					afterPropertyChanged("FullName");
				}
			}
		}
		#endregion
		#region FirstName Property

		/// <summary>
		/// Contact FirstName
		/// </summary>
		/// <remarks></remarks>
		[ObjectTree("First Name", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		[DatabaseFieldName("FirstName")]
		[CsvImportField("First Name")]
		[DataMember()]
		public string FirstName
		{
			get
			{
				// Null reads back as an empty string, while Surname can still return null.
				if (_FirstName == null)
				{
					return "";
				}
				return _FirstName;
			}
			set
			{
				// This setter passes the property name explicitly to propertyChangeChecks, unlike
				// the other setters.
				if (propertyChangeChecks(this, _FirstName, value, "FirstName"))
				{
					_FirstName = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					// The first name feeds three derived names, so each one is notified.
					afterPropertyChanged("FullName");
					afterPropertyChanged("FirstNameSurname");
					afterPropertyChanged("FullNameWithoutSalutation");
				}
			}
		}
		#endregion
		#region Surname Property

		[ObjectTree("Surname", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		[DatabaseFieldName("Surname")]
		[CsvImportField("Surname")]
		[DataMember()]
		public string Surname
		{
			get { return _Surname; }
			set
			{
				if (propertyChangeChecks(this, _Surname, value))
				{
					_Surname = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					afterPropertyChanged("FullName");
					afterPropertyChanged("FirstNameSurname");
					afterPropertyChanged("FullNameWithoutSalutation");
				}
			}
		}
		#endregion
		#region Contact Classification Type

		/// <summary>
		/// Changing the ID leaves ContactTypeClassification_CACHED unchanged, so a classification
		/// already read stays until that flag is cleared.
		/// </summary>
		private int _ContactTypeClassificationID;
		public int ContactTypeClassificationID
		{
			get { return _ContactTypeClassificationID; }
			set
			{
				if (propertyChangeChecks(this, _ContactTypeClassificationID, value))
				{
					_ContactTypeClassificationID = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		private TClassification _ContactTypeClassification;
		public bool ContactTypeClassification_CACHED = false;
		public TClassification ContactTypeClassification
		{
			get
			{
				if (ContactTypeClassification_CACHED == false)
				{
					// Read with eReadOptions.AnyButDraft, whereas Department reads its
					// classification with eReadOptions.Archived.
					_ContactTypeClassification = new TClassification(ContactTypeClassificationID, eReadOptions.AnyButDraft);
					ContactTypeClassification_CACHED = true;
				}
				return _ContactTypeClassification;
			}
		}
		[ObjectTree("Contact Type", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public string ContactTypeDescription
		{
			get
			{
				// Gives an empty string when there is no classification or it has no description.
				return ContactTypeClassification?.Description ?? "";
			}
		}
		#endregion
		#region Position Property

		/// <summary>
		/// Contact Position
		/// </summary>
		/// <remarks></remarks>
		[ObjectTree("Position", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		[DatabaseFieldName("Position")]
		[CsvImportField("Position")]
		[GarroraReportOptions(true, false, "Position")]
		[DataMember()]
		public string Position
		{
			get { return _Position; }
			set
			{
				if (propertyChangeChecks(this, _Position, value))
				{
					_Position = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region MiddleName Property

		/// <summary>
		/// Contact MiddleName
		/// </summary>
		/// <remarks></remarks>
		[DatabaseFieldName("MiddleName")]
		[DataMember()]
		public string MiddleName
		{
			get { return _MiddleName; }
			set
			{
				if (propertyChangeChecks(this, _MiddleName, value))
				{
					_MiddleName = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region EmergencyContact Property

		/// <summary>
		/// EmergencyContact 
		/// </summary>
		/// <remarks></remarks>
		[DatabaseFieldName("EmergencyContact")]
		[DataMember()]
		public string EmergencyContact
		{
			get { return _EmergencyContact; }
			set
			{
				if (propertyChangeChecks(this, _EmergencyContact, value))
				{
					_EmergencyContact = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region EmergencyContactTelNumber Property

		/// <summary>
		/// EmergencyContactTelNumber 
		/// </summary>
		/// <remarks></remarks>
		[DatabaseFieldName("EmergencyContactTelNumber")]
		[DataMember()]
		public string EmergencyContactTelNumber
		{
			get { return _EmergencyContactTelNumber; }
			set
			{
				if (propertyChangeChecks(this, _EmergencyContactTelNumber, value))
				{
					_EmergencyContactTelNumber = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region PassportNo Property

		/// <summary>
		/// PassportNo 
		/// </summary>
		/// <remarks></remarks>
		[DatabaseFieldName("PassportNo"), DataMember()]
		public string PassportNo
		{
			get { return _PassportNo; }
			set
			{
				if (propertyChangeChecks(this, _PassportNo, value))
				{
					_PassportNo = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region NINumber Property

		/// <summary>
		/// NINumber 
		/// </summary>
		/// <remarks></remarks>
		[DatabaseFieldName("NINumber"), DataMember()]
		public string NINumber
		{
			get { return _NINumber; }
			set
			{
				if (propertyChangeChecks(this, _NINumber, value))
				{
					_NINumber = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region PayRollRef Property

		/// <summary>
		/// PayRollRef 
		/// </summary>
		/// <remarks></remarks>
		[DatabaseFieldName("PayRollRef"), DataMember()]
		public string PayRollRef
		{
			get { return _PayRollRef; }
			set
			{
				if (propertyChangeChecks(this, _PayRollRef, value))
				{
					_PayRollRef = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region HolidayPeriodStartMonth Property

		/// <summary>
		/// HolidayPeriodStartMonth 
		/// </summary>
		/// <remarks></remarks>
		[DatabaseFieldName("HolidayPeriodStartMonth"), DataMember()]
		public string HolidayPeriodStartMonth
		{
			get { return _HolidayPeriodStartMonth; }
			set
			{
				if (propertyChangeChecks(this, _HolidayPeriodStartMonth, value))
				{
					_HolidayPeriodStartMonth = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region Engineer Property

		/// <summary>
		/// Engineer, together with a user holding the jobs privilege, decides
		/// IsEnabledForTabletUse. GetListOfEngineers also filters on it.
		/// </summary>
		[CsvImportField("Engineer")]
		[DataMember()]
		public bool Engineer
		{
			get { return _Engineer; }
			set
			{
				if (propertyChangeChecks(this, _Engineer, value))
				{
					_Engineer = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region NoLongerEmployed Property

		/// <summary>
		/// GetListOfEngineers leaves out contacts with this flag set.
		/// </summary>
		[DataMember()]
		public bool NoLongerEmployed
		{
			get { return _NoLongerEmployed; }
			set
			{
				if (propertyChangeChecks(this, _NoLongerEmployed, value))
				{
					_NoLongerEmployed = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region Commissioned Property

		/// <summary>
		/// Commissioned
		/// </summary>
		/// <remarks></remarks>
		[DataMember()]
		public bool Commissioned
		{
			get { return _Commissioned; }
			set
			{
				if (propertyChangeChecks(this, _Commissioned, value))
				{
					_Commissioned = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region AccountManager Property

		/// <summary>
		/// AccountManager
		/// </summary>
		/// <remarks></remarks>
		[DataMember()]
		public bool AccountManager
		{
			get { return _AccountManager; }
			set
			{
				if (propertyChangeChecks(this, _AccountManager, value))
				{
					_AccountManager = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region HolidayIncPublic Property

		/// <summary>
		/// Holiday Includes Public Holidays
		/// </summary>
		/// <remarks></remarks>
		[DataMember()]
		public bool HolidayIncPublic
		{
			get { return _HolidayIncPublic; }
			set
			{
				if (propertyChangeChecks(this, _HolidayIncPublic, value))
				{
					_HolidayIncPublic = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region TravelAtWorkRates Property

		[DataMember()]
		public bool TravelAtWorkRates
		{
			get
			{
				return _TravelAtWorkRates;
			}
			set
			{
				if (propertyChangeChecks(this, _TravelAtWorkRates, value))
				{
					_TravelAtWorkRates = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region EngineerDisplayOrder Property

		/// <summary>
		/// The setter has no change check, so setting this alone does not mark the contact as
		/// changed. The value is still written whenever the row is saved.
		/// </summary>
		private int _EngineerDisplayOrder;
		/// <summary>
		/// Serialized as ScheduleDisplayOrder, which is also the column name used to load and save
		/// it.
		/// </summary>
		[DataMember(Name = "ScheduleDisplayOrder")]
		public int EngineerDisplayOrder
		{
			get { return _EngineerDisplayOrder; }
			set { _EngineerDisplayOrder = value; }
		}

		#endregion
		#region StartDate Property


		/// <summary>
		/// Date of Birth
		/// </summary>
		/// <remarks></remarks>
		[DataMember()]
		public DateTime? DOB
		{
			get
			{
				if (_DOB.HasValue)
				{
					// Dates in or before the year 1900 are treated as unset and read back as null.
					// The raw field is still what gets saved.
					if (_DOB.Value.Year <= 1900)
					{
						return null;
					}
				}
				return _DOB;
			}
			set
			{
				if (propertyChangeChecks(this, _DOB, value))
				{
					_DOB = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region StartDate Property

		/// <summary>
		/// StartDate 
		/// </summary>
		/// <remarks></remarks>
		[DataMember()]
		public DateTime? StartDate
		{
			get
			{
				if (_StartDate.HasValue)
				{
					if (_StartDate.Value.Year <= 1900)
					{
						return null;
					}
				}
				return _StartDate;
			}
			set
			{
				if (propertyChangeChecks(this, _StartDate, value))
				{
					_StartDate = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region TrialEnd Property

		/// <summary>
		/// TrialEnd 
		/// </summary>
		/// <remarks></remarks>
		[DataMember()]
		public DateTime? TrialEnd
		{
			get
			{
				if (_TrialEnd.HasValue)
				{
					if (_TrialEnd.Value.Year <= 1900)
					{
						return null;
					}
				}
				return _TrialEnd;
			}
			set
			{
				if (propertyChangeChecks(this, _TrialEnd, value))
				{
					_TrialEnd = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region EndDate Property

		/// <summary>
		/// EndDate 
		/// </summary>
		/// <remarks></remarks>
		[DataMember()]
		public DateTime? EndDate
		{
			get
			{
				if (_EndDate.HasValue)
				{
					if (_EndDate.Value.Year <= 1900)
					{
						return null;
					}
				}
				return _EndDate;
			}
			set
			{
				if (propertyChangeChecks(this, _EndDate, value))
				{
					_EndDate = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region PassortExpiryDate Property

		/// <summary>
		/// PassortExpiryDate 
		/// </summary>
		/// <remarks></remarks>
		[DataMember()]
		public DateTime? PassortExpiryDate
		{
			get
			{
				if (_PassortExpiryDate.HasValue)
				{
					if (_PassortExpiryDate.Value.Year <= 1900)
					{
						return null;
					}
				}
				return _PassortExpiryDate;
			}
			set
			{
				if (propertyChangeChecks(this, _PassortExpiryDate, value))
				{
					_PassortExpiryDate = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region DaysLeft Property

		/// <summary>
		/// TotalDays holds what is left (entitlement minus days taken), not the entitlement itself.
		/// TotalItems counts every vacation record found for the period.
		/// </summary>
		public struct StaffEntitlementHolder
		{
			public decimal TotalDays;
			public decimal TotalTaken;

			public int TotalItems;
		}

		/// <summary>
		/// Counts holiday taken in one holiday year and returns the entitlement left. The year runs
		/// from the configured start day and month in the given year to the day before that date a
		/// year later. For example, a start of 1 April with year 2024 covers 2024-04-01 to
		/// 2025-03-31.
		/// </summary>
		public StaffEntitlementHolder DaysLeft(int year)
		{
			// The month is clamped to 1..12 and the day is raised to at least 1. A day past the
			// month's length still makes the DateTime constructor throw
			// ArgumentOutOfRangeException.
			int HolidayPeriodStartMonth = Core.cUtils.GetMonthIntFromMonthString(this.HolidayPeriodStartMonth);
			int HolidayPeriodStartDay = this.HolidayPeriodStartDay;
			if (HolidayPeriodStartDay < 1)
				HolidayPeriodStartDay = 1;
			if (HolidayPeriodStartMonth < 1)
				HolidayPeriodStartMonth = 1;
			if (HolidayPeriodStartMonth > 12)
				HolidayPeriodStartMonth = 12;

			var l = new List<TStaffVacation>();
			var start = new DateTime(year, HolidayPeriodStartMonth, HolidayPeriodStartDay);
			var end = new DateTime(year + 1, HolidayPeriodStartMonth, HolidayPeriodStartDay).AddDays(-1);
			// Queries the database for the period on every call; the StaffVacations cache is not
			// used here.
			l = TStaffVacation.GetList(start, end, ID);
			decimal takenDays = 0;
			// A full day counts 1 and an AM or PM booking counts 0.5. Any other duration adds
			// nothing, although TotalItems still counts it. For example, 2 full days plus 3 half
			// days gives 3.5 taken; with an entitlement of 25 that leaves 21.5.
			foreach (TStaffVacation v in l)
			{
				if (v.VacationDuration == TStaffVacation.eVacationDuration.AllDay)
				{
					takenDays += 1;
				}
				else if (v.VacationDuration == TStaffVacation.eVacationDuration.AM || v.VacationDuration == TStaffVacation.eVacationDuration.PM)
				{
					takenDays += (decimal)0.5;
				}
			}
			// TotalDays goes negative when more has been taken than the entitlement; for example,
			// 26 days taken against 25 gives -1.
			return new StaffEntitlementHolder { TotalDays = (this.HolidayEntitlement - takenDays), TotalTaken = takenDays, TotalItems = l.Count };
		}
		#endregion
		#region HolidayEntitlement Property

		/// <summary>
		/// HolidayEntitlement 
		/// </summary>
		/// <remarks></remarks>
		[DataMember()]
		public decimal HolidayEntitlement
		{
			get { return _HolidayEntitlement; }
			set
			{
				if (propertyChangeChecks(this, _HolidayEntitlement, value))
				{
					_HolidayEntitlement = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region HolidayPeriodStartDay Property


		/// <summary>
		/// HolidayPeriodStartDay 
		/// </summary>
		/// <remarks></remarks>
		[DataMember()]
		public int HolidayPeriodStartDay
		{
			get { return _HolidayPeriodStartDay; }
			set
			{
				if (propertyChangeChecks(this, _HolidayPeriodStartDay, value))
				{
					_HolidayPeriodStartDay = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region LineManagerID Property


		/// <summary>
		/// LineManagerID 
		/// </summary>
		/// <remarks></remarks>
		[DataMember()]
		public int LineManagerID
		{
			get { return _LineManagerID; }
			set
			{
				if (propertyChangeChecks(this, _LineManagerID, value))
				{
					_LineManagerID = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region DepartmentID Property


		/// <summary>
		/// DepartmentID 
		/// </summary>
		/// <remarks></remarks>
		[DataMember()]
		public int DepartmentID
		{
			get { return _DepartmentID; }
			set
			{
				if (propertyChangeChecks(this, _DepartmentID, value))
				{
					_DepartmentID = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region Department Property

		private TClassification _Department;
		[GarroraCacheFlag()]
		public bool Department_CACHED = false;

		[ObjectTree("Department", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public string Department
		{
			get
			{
				if (Department_CACHED == false)
				{
					// Changing DepartmentID does not clear Department_CACHED, so the description
					// loaded first stays until the flag is cleared.
					_Department = new TClassification(DepartmentID, eReadOptions.Archived);
					Department_CACHED = true;
				}
				if (_Department != null)
				{
					return _Department.Description;
				}
				return "";
			}
		}

		#endregion
		#region CurrentCommissionStart Property


		/// <summary>
		/// CurrentCommissionStart 
		/// </summary>
		/// <remarks></remarks>
		public decimal CurrentCommissionStart
		{
			get
			{
				decimal retVal = 0;

				// Salary values come from the record with the latest RecordDate, and are 0 when
				// there are no records. The annual figures multiply the monthly rate by 12; for
				// example, a monthly rate of 2500 gives 30000.
				List<TStaffSalary> l = new List<TStaffSalary>(StaffSalaries);
				// Sorting a copy leaves the cached salary list in its loaded order.
				if (l.Count > 0)
				{
					// List.Sort is not stable, so when two records share the latest RecordDate
					// either one may be picked.
					l.Sort((a, b) => a.RecordDate.CompareTo(b.RecordDate));
					retVal = l[l.Count - 1].CommissionStart;
				}

				return retVal;
			}
		}
		#endregion
		#region CurrentTarget Property


		/// <summary>
		/// CurrentTarget 
		/// </summary>
		/// <remarks></remarks>
		public decimal CurrentTarget
		{
			get
			{
				decimal retVal = 0;

				List<TStaffSalary> l = new List<TStaffSalary>(StaffSalaries);
				if (l.Count > 0)
				{
					l.Sort((a, b) => a.RecordDate.CompareTo(b.RecordDate));
					// The latest record's MonthlyTarget, or 0 when there are no salary records.
					retVal = l[l.Count - 1].MonthlyTarget;
				}

				return retVal;
			}
		}
		#endregion
		#region CurrentMonthlySalary Property


		/// <summary>
		/// CurrentMonthlySalary 
		/// </summary>
		/// <remarks></remarks>
		public decimal CurrentMonthlySalary
		{
			get
			{
				decimal retVal = 0;

				List<TStaffSalary> l = new List<TStaffSalary>(StaffSalaries);
				if (l.Count > 0)
				{
					l.Sort((a, b) => a.RecordDate.CompareTo(b.RecordDate));
					// The latest record's MonthlyRate as stored. CurrentSalary below multiplies
					// the same value by 12.
					retVal = l[l.Count - 1].MonthlyRate;
				}

				return retVal;
			}
		}
		#endregion
		#region CurrentSalary Property


		/// <summary>
		/// CurrentSalary 
		/// </summary>
		/// <remarks></remarks>
		public decimal CurrentSalary
		{
			get
			{
				decimal retVal = 0;

				List<TStaffSalary> l = new List<TStaffSalary>(StaffSalaries);
				if (l.Count > 0)
				{
					l.Sort((a, b) => a.RecordDate.CompareTo(b.RecordDate));
					retVal = l[l.Count - 1].MonthlyRate * 12;
				}

				return retVal;
			}
		}
		#endregion
		#region StartingSalary Property


		/// <summary>
		/// StartingSalary 
		/// </summary>
		/// <remarks></remarks>
		public decimal StartingSalary
		{
			get
			{
				decimal retVal = 0;

				List<TStaffSalary> l = new List<TStaffSalary>(StaffSalaries);
				if (l.Count > 0)
				{
					l.Sort((a, b) => a.RecordDate.CompareTo(b.RecordDate));
					// Starting salary uses the earliest record by RecordDate rather than the
					// latest.
					retVal = l[0].MonthlyRate * 12;
				}

				return retVal;
			}
		}
		#endregion
		#region ChangePasswordAtNextLogin Property


		/// <summary>
		/// ChangePasswordAtNextLogin 
		/// </summary>
		/// <remarks></remarks>
		public bool ChangePasswordAtNextLogin
		{
			get
			{
				// False whenever there is no staff user.
				return (User != null && User.ChangePasswordAtNextLogin);
			}
			set
			{
				// The comparison is against the current getter value. SomethingChanged is set on
				// the contact so that its row is written. With no user, the value is stored
				// nowhere and the getter keeps returning false.
				if (propertyChangeChecks(this, ChangePasswordAtNextLogin, value))
				{
					SomethingChanged = true;

					if (User != null)
					{
						User.ChangePasswordAtNextLogin = value;
					}

					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region HasUser Property


		/// <summary>
		/// HasUser 
		/// </summary>
		/// <remarks></remarks>
		public bool HasUser
		{
			get
			{
				return (User != null);
			}
			set
			{
				// Turning this on reuses the user object held from an earlier load or toggle.
				// Otherwise it takes the newest existing staff user by ID, including archived
				// ones, and unarchives it; if none exists it creates a new one. Turning it off
				// only drops the reference, and the saving step then deletes the staff users in
				// the database.
				if (propertyChangeChecks(this, HasUser, value))
				{
					SomethingChanged = true;

					if (value)
					{
						if (backupUser == null)
						{
							List<TUser> l = TUser.GetListForStaff(ID, true);


							if (l.Count > 0)
							{
								//Choose the most recent user object to take ownership of.
								l.Sort((a, b) => b.ID.CompareTo(a.ID));
								_User = l[0];
								// Locking is turned off on the chosen user, as it is in the User
								// getter.
								_User.UseLockingForThisObject = false;
								_User.Archived = false;
							}
							else
							{
								_User = new TUser();
								_User.UseLockingForThisObject = false;
								// The new user is added before its foreign key is set, and
								// UpdateTerrific sets ForeignID and ForeignTable again when
								// saving.
								_User.Add();
								_User.ForeignID = ID;
								_User.ForeignTable = DatabaseTableName;
							}

							// Both the contact and the user are flagged as changed, so switching
							// the user on counts as an edit.
							_User.SomethingChanged = true;
							_User.ParentObject = this;
							backupUser = _User;
							// User_CACHED is set so that the User getter returns this object
							// instead of querying again.
							User_CACHED = true;
						}
						else
						{
							_User = backupUser;
							User_CACHED = true;
							_User.UseLockingForThisObject = false;
							_User.SomethingChanged = true;
						}
					}
					else
					{
						// Only the reference is cleared; backupUser still holds the object for a
						// later switch back on.
						_User = null;
						User_CACHED = true;
					}

					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion
		#region User Property

		[GarroraCacheFlag()]
		public bool User_CACHED = false;
		private TUser _User;
		/// <summary>
		/// Public and settable. It holds the last user object loaded or chosen for this contact.
		/// </summary>
		public TUser backupUser { get; set; }
		/// <summary>
		/// Loads the first staff user once and keeps it in backupUser, so that turning HasUser off
		/// and on again restores the same object.
		/// </summary>
		public TUser User
		{
			get
			{
				if (User_CACHED == false)
				{
					// Reset before the lookup, so a contact without staff users reads as null.
					_User = null;

					// Takes the first user in the order GetListForStaff returns, whereas HasUser
					// picks the one with the highest ID.
					List<TUser> l = TUser.GetListForStaff(ID);
					if (l.Count > 0)
					{
						_User = l[0];
						_User.ParentObject = this;
						_User.UseLockingForThisObject = false;
						backupUser = _User;
					}
					User_CACHED = true;
				}
				return _User;
			}
		}
		#endregion
		public int GetContactLinkID(int addressID)
		{
			// Returns the ID of the link between this contact and the given address ID, or 0 when
			// the query finds none.
			int? r = Sql.ExecuteGetFirstValue(Sql.Format(@"select id from contactLink where contactid = {0} and addressid = {1} ", _ID, addressID));
			return r == null ? 0 : r.Value;
		}

		public static int GetContactIDByHubspotID(int hubspotID)
		{
			// Returns 0 when no contact carries the given hubspotID; with several matches, the
			// first value the query returns is used.
			int? r = Sql.ExecuteGetFirstValue(Sql.Format(@"select id from contact where hubspotID = {0} ", hubspotID));
			return r == null ? 0 : r.Value;
		}

		#region Contact Link Property


		[GarroraCacheFlag()]
		public bool ContactLink_CACHED = false;
		private TContactLink _ContactLink;
		public TContactLink ContactLink
		{
			get
			{
				if (ContactLink_CACHED == false)
				{
					// Only live links are read and only the first is kept, so a contact shared
					// across addresses reports just one link here.
					List<TContactLink> l = TContactLink.GetList(ID, false);
					if (l.Count > 0)
					{
						_ContactLink = l[0];
					}

					ContactLink_CACHED = true;
				}

				return _ContactLink;
			}
		}
		#endregion

		public string ParentAddressDescriptionAndAddressOneLine
		{
			get
			{
				if (ParentAddress == null)
				{
					return "";
				}
				else
				{
					return ParentAddress.DescriptionAndAddressOneLine;
				}
			}
		}
		[CsvImportField("Site Description")]
		public string ParentAddressDescription
		{
			get
			{
				if (ParentAddress == null)
				{
					return "";
				}
				else
				{
					return ParentAddress.Description;
				}
			}
		}
		[CsvImportField("Site Reference")]
		public string ParentAddressReference
		{
			get
			{
				if (ParentAddress == null)
				{
					return "";
				}
				else
				{
					return ParentAddress.Reference;
				}
			}
		}

		public TAddress ParentAddress
		{
			get
			{
				// Null when the parent is missing or is not an address, for example when the
				// contact was read directly by ID.
				if (ParentObject != null && ParentObject is TAddress)
				{
					return (TAddress)ParentObject;
				}
				return null;
			}
		}

		private bool _MainAddressContact;
		private bool _InvoiceAddressContact;

		public bool MainCompanyContact
		{
			get
			{
				bool retVal = false;
				// True only when the parent is an address flagged as main address and this contact
				// is that address's main contact.
				if ((ParentObject is TAddress) && MainAddressContact && ((TAddress)ParentObject).MainAddress)
				{
					retVal = true;
				}
				return retVal;
			}
		}
		/// <summary>
		/// Writes the field directly, with no change check, no notification and no clearing of
		/// other contacts. GetList calls it for the link's MainContact column, so loading leaves
		/// the other contacts untouched.
		/// </summary>
		public void SetAsAddressMainContact()
		{
			_MainAddressContact = true;
		}
		[CsvImportField("Main Contact")]
		public bool MainAddressContact
		{
			get
			{
				return _MainAddressContact;
			}
			set
			{
				if (propertyChangeChecks(this, _MainAddressContact, value))
				{
					_MainAddressContact = value;

					// Setting true clears the flag on every other contact of the parent address.
					// Those calls pass false, so they do not cascade further.
					if ((value == true) && ParentObject != null && (ParentObject is TAddress)) //If we are setting the main contact, then it is necessary to unset all the others.
					{
						// Other contacts are found by ID. Each gets false through its setter, so
						// its own change check and notification run.
						foreach (TContact c in ((TAddress)(ParentObject)).Contacts.FindAll(delegate (TContact o) { return o.ID != ID; }))
						{
							c.MainAddressContact = false;
						}
					}

					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// On an invoice address, this contact qualifies if it is the invoice contact. It also
		/// qualifies if it is the main contact and no other live contact on that address is the
		/// invoice contact. On the main address it qualifies only when the company has no invoice
		/// address at all and this contact is flagged as the invoice contact.
		/// </summary>
		public bool InvoiceCompanyContact
		{
			get
			{
				bool retVal = false;

				if (ParentObject is TAddress)
				{
					TAddress a = (TAddress)ParentObject;
					if (a.InvoiceAddress)
					{
						if (InvoiceAddressContact)
						{
							retVal = true;
						}
						else if (MainAddressContact)// If contact is the main contact and no contact is yet marked as is then mark him.
						{
							if (!a.Contacts.FindAll(o => o.InMemoryDeleted == false).FindAll(o => o.ID != ID).Any(o => o.InvoiceAddressContact))
							{
								retVal = true;
							}
						}
					}
					else if (a.MainAddress)
					{
						// Only a TCompany root is handled, so under an owner company the
						// main-address case returns false.
						if ((Root is TCompany))
						{
							TCompany c = (TCompany)Root;
							bool noInvoiceAddresses = true;
							// Addresses flagged as in-memory deleted are ignored when looking for
							// an invoice address.
							foreach (TAddress it in c.AddressesNotInMemoryDeleted)
							{
								if (it.InvoiceAddress)
								{
									noInvoiceAddresses = false;
									break;
								}
							}
							if (noInvoiceAddresses && InvoiceAddressContact)
							{
								retVal = true;
							}
						}

					}
				}

				return retVal;
			}
		}


		/// <summary>
		/// Counterpart of SetAsAddressMainContact for the InvoiceContact column; it bypasses the
		/// setter in the same way.
		/// </summary>
		public void SetAsAddressInvoiceContact()
		{
			_InvoiceAddressContact = true;
		}
		[CsvImportField("Invoice Contact")]
		public bool InvoiceAddressContact
		{
			get
			{
				return _InvoiceAddressContact;
			}
			set
			{
				if (propertyChangeChecks(this, _InvoiceAddressContact, value))
				{
					_InvoiceAddressContact = value;

					if ((value == true) && ParentObject != null && (ParentObject is TAddress)) //If we are setting the invoice contact, then it is necessary to unset all the others.
					{
						// As with MainAddressContact, the others are cleared through their
						// setters; those calls pass false and so stop there.
						foreach (TContact c in ((TAddress)(ParentObject)).Contacts.FindAll(delegate (TContact o) { return o.ID != ID; }))
						{
							c.InvoiceAddressContact = false;
						}
					}

					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		/// <summary>
		/// For example, "John" and "Smith" give "John Smith"; a null surname leaves a trailing
		/// space, "John ".
		/// </summary>
		public string FirstNameSurname
		{
			get
			{
				return string.Format("{0} {1}", FirstName, Surname);
			}
		}

		/// <summary>
		/// Formats surname and firstname to be "Surname, Firstname"
		/// </summary>
		/// <param name="surname"></param>
		/// <param name="firstname"></param>
		/// <returns></returns>
		public static string FormatOrderName(string surname, string firstname)
		{
			// For example, ("Smith", "John") gives "Smith, John". OrderName uses it, and GetList
			// and GetListSQL sort their results by that text using string.CompareTo, which
			// compares by the current culture.
			return surname + ", " + firstname;
		}
		public string OrderName
		{
			get
			{
				return FormatOrderName(Surname, FirstName);
			}
		}
		[DataMember()]
		[ObjectTree("Full Name", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public string FullName
		{
			get
			{
				// Null parts join as empty strings and Trim removes only the outer spaces. A
				// missing first name therefore leaves a double space: "Mr", null and "Smith" give
				// "Mr  Smith".
				return (Salutation + " " + FirstName + " " + Surname).Trim();
			}
			set
			{

			}
		}
		public string FullNameWithSet
		{
			get
			{
				return (Salutation + " " + FirstName + " " + Surname).Trim();
			}
			// Splits on single spaces. One part sets only the first name; two parts set first name
			// and surname; three parts set salutation, first name and surname. Fields are written
			// directly, so no change checks or change notifications run.
			set
			{
				// Fields not named in a case keep their old values. For example, "John" sets only
				// the first name and leaves Salutation and Surname as they were.
				string[] split = value.Split(' ');

				if (split.Count() == 1)
				{
					_FirstName = split[0];
				}
				if (split.Count() == 2)
				{
					_FirstName = split[0];
					_Surname = split[1];
				}
				else if (split.Count() == 3)
				{
					_Salutation = split[0];
					_FirstName = split[1];
					_Surname = split[2];
				}
				else if (split.Count() > 3)
				{
					_Salutation = split[0];
					_FirstName = split[1];
					// With more than three parts, the first two are salutation and first name and
					// the rest are joined as the surname. For example, "Mr John Smith Jones" gives
					// tooMuch = 2, so the surname becomes "Smith, Jones". Empty parts from double
					// spaces are skipped.
					int tooMuch = split.Count() - 2;
					var remAry = Enumerable.Reverse(split).Take(tooMuch).Reverse().ToArray();
					string tmpsurname = "";
					foreach (var item in remAry)
					{
						if (!string.IsNullOrEmpty(item))
						{
							tmpsurname += item + ", ";
						}
					}
					_Surname = tmpsurname.TrimEnd().Trim(',');
				}
			}
		}
		/// <summary>
		/// Like FullName without the salutation. An empty first name gives just the surname after
		/// trimming.
		/// </summary>
		public string FullNameWithoutSalutation
		{
			get
			{
				return (this.FirstName + " " + this.Surname).Trim();
			}
		}
		/// <summary>
		/// ToString returns this value too.
		/// </summary>
		public override string DisplayName
		{
			get
			{
				return FullName;
			}
		}
		#region IsShared Property


		[GarroraCacheFlag()]
		public bool IsShared_CACHED = false;
		private bool _IsShared;
		/// <summary>
		/// Indicates whether or not this contact is shared between sites of the same company, or between multiple sites 
		/// of multiple companies.
		/// </summary>
		public bool IsShared
		{
			get
			{
				if (!IsShared_CACHED)
				{
					// Shared means more than one live contact link. Unsaved contacts (ID not above
					// 0) are never shared.
					if (ID > 0)
					{
						_IsShared = TContactLink.GetList(ID, false).Count > 1;
					}
					else //Contact hasn't yet been created, so it cannot yet be shared.
					{
						_IsShared = false;
					}

					IsShared_CACHED = true;
				}
				return _IsShared;
			}
			// Assigning fixes the value and marks it cached, so the link query does not run
			// afterwards.
			set
			{
				_IsShared = value;
				IsShared_CACHED = true;
			}
		}

		#endregion

		#region ContactSync

		/// <summary>
		/// Get a list of the TContactSync records relating to the Address,
		/// not deleted ones.
		/// </summary>
		public List<TContactSync> AddressContactSyncs
		{
			get
			{
				return AddressContactSyncsIncludingDeleted.FindAll(o => o.InMemoryDeleted == false);
			}
		}

		/// <summary>
		/// Get a list of the TContactSync records relating to the Address,
		/// including deleted ones.
		/// </summary>
		public List<TContactSync> AddressContactSyncsIncludingDeleted
		{
			get
			{
				// Address syncs are those whose ForeignTable equals the address table name;
				// JobContactSyncsIncludingDeleted does the same with the job table.
				return ContactSyncsIncludingDeleted.FindAll(o => o.ForeignTable.Equals(TAddress.DatabaseTableName));
			}
		}

		/// <summary>
		/// Get a list of the TContactSync records relating to the Job,
		/// not deleted ones.
		/// </summary>
		public List<TContactSync> JobContactSyncs
		{
			get
			{
				return JobContactSyncsIncludingDeleted.FindAll(o => o.InMemoryDeleted == false);
			}
		}

		/// <summary>
		/// Get a list of the TContactSync records relating to the Job,
		/// including deleted ones.
		/// </summary>
		public List<TContactSync> JobContactSyncsIncludingDeleted
		{
			get
			{
				return ContactSyncsIncludingDeleted.FindAll(o => o.ForeignTable.Equals(TJob.DatabaseTableName));
			}
		}

		/// <summary>
		/// Get a list of the TContactSync records related to any Object,
		/// not deleted ones.
		/// </summary>
		public List<TContactSync> ContactSyncs
		{
			get
			{
				return ContactSyncsIncludingDeleted.FindAll(o => o.InMemoryDeleted == false);
			}
		}

		private List<TContactSync> _contactSyncsIncludingDeleted = null;
		[GarroraCacheFlag()]
		public bool ContactSyncs_CACHED = false;

		/// <summary>
		/// Get a list of the TContactSync records related to any Object,
		/// including deleted ones.
		/// </summary>
		public List<TContactSync> ContactSyncsIncludingDeleted
		{
			get
			{
				Utils.DebugGetter(ContactSyncs_CACHED, _ID, "TContact.ContactSyncsIncludingDeleted");
				if (ContactSyncs_CACHED)
				{
					return _contactSyncsIncludingDeleted;
				}

				// Read by _ID on first access. UpdateTerrific saves this list only when it has
				// been loaded.
				_contactSyncsIncludingDeleted = TContactSync.GetList(_ID);
				ContactSyncs_CACHED = true;
				return _contactSyncsIncludingDeleted;

			}
			// Assigning does not set ContactSyncs_CACHED, so an uncached first read still replaces
			// the assigned list.
			set
			{
				_contactSyncsIncludingDeleted = value;
			}
		}
		#endregion
		#region Documents Property

		private List<TDocument> _DocumentsIncludingDeleted = null;
		[GarroraCacheFlag()]
		public bool Documents_CACHED = false;

		[GarroraReportOptions(true, false, "Documents")]
		public List<TDocument> Documents
		{
			get
			{
				return DocumentsIncludingDeleted.FindAll(o => o.InMemoryDeleted == false);
			}
		}

		public List<TDocument> DocumentsIncludingDeleted
		{
			get
			{
				Utils.DebugGetter(Documents_CACHED, _ID, "TContact.DocumentsIncludingDeleted");
				if (Documents_CACHED)
				{
					return _DocumentsIncludingDeleted;
				}

				// Loaded with three arguments, unlike the no-data list, and saved separately from
				// it in UpdateTerrific.
				_DocumentsIncludingDeleted = TDocument.GetList(_ID, _databaseTableName, this);

				Documents_CACHED = true;
				return _DocumentsIncludingDeleted;
			}
			set
			{
				_DocumentsIncludingDeleted = value;
			}
		}
		#endregion
		#region StaffRecord links

		private List<TStaffRecord> _StaffRecordsIncludingDeleted = null;
		[GarroraCacheFlag()]
		public bool StaffRecordsIncludingDeleted_CACHED = false;

		public List<TStaffRecord> StaffRecordsIncludingDeleted
		{
			get
			{
				if (!StaffRecordsIncludingDeleted_CACHED)
				{
					// Each record read by contact ID gets this contact as its ParentObject.
					_StaffRecordsIncludingDeleted = TStaffRecord.GetList(ID);
					foreach (TStaffRecord cni in _StaffRecordsIncludingDeleted)
					{
						cni.ParentObject = this;
					}
					StaffRecordsIncludingDeleted_CACHED = true;
				}

				return _StaffRecordsIncludingDeleted;
			}
		}
		public List<TStaffRecord> StaffRecords
		{
			get
			{
				return StaffRecordsIncludingDeleted.FindAll(o => o.InMemoryDeleted == false);
			}
		}
		#endregion
		#region StaffSalary links

		private List<TStaffSalary> _StaffSalariesIncludingDeleted = null;
		[GarroraCacheFlag()]
		public bool StaffSalariesIncludingDeleted_CACHED = false;

		public List<TStaffSalary> StaffSalariesIncludingDeleted
		{
			get
			{
				if (!StaffSalariesIncludingDeleted_CACHED)
				{
					// Loaded once and parented like the staff records. The salary properties above
					// read through StaffSalaries.
					_StaffSalariesIncludingDeleted = TStaffSalary.GetList(ID);
					foreach (TStaffSalary cni in _StaffSalariesIncludingDeleted)
					{
						cni.ParentObject = this;
					}
					StaffSalariesIncludingDeleted_CACHED = true;
				}

				return _StaffSalariesIncludingDeleted;
			}
		}
		public List<TStaffSalary> StaffSalaries
		{
			get
			{
				return StaffSalariesIncludingDeleted.FindAll(o => o.InMemoryDeleted == false);
			}
		}
		#endregion
		#region StaffVacations

		private List<TStaffVacation> _StaffVacations = null;
		[GarroraCacheFlag()]
		public bool StaffVacations_CACHED = false;

		public List<TStaffVacation> StaffVacations
		{
			get
			{
				if (StaffVacations_CACHED == false)
				{
					// Unlike staff records and salaries, the vacation, absence and furlough lists
					// are not parented here, and UpdateTerrific does not save them.
					_StaffVacations = TStaffVacation.GetList(ID);

					StaffVacations_CACHED = true;
				}
				return _StaffVacations;
			}
		}
		#endregion
		#region Absenteeism

		private List<TStaffAbsent> _StaffAbsenteeism = null;
		[GarroraCacheFlag()]
		public bool StaffAbsenteeism_CACHED = false;

		public List<TStaffAbsent> StaffAbsenteeism
		{
			get
			{
				if (StaffAbsenteeism_CACHED == false)
				{
					_StaffAbsenteeism = TStaffAbsent.GetList(ID);
					StaffAbsenteeism_CACHED = true;
				}
				return _StaffAbsenteeism;
			}
		}
		#endregion
		#region Furlough

		private List<TStaffFurlough> _StaffFurlough = null;
		[GarroraCacheFlag()]
		public bool StaffFurlough_CACHED = false;

		public List<TStaffFurlough> StaffFurlough
		{
			get
			{
				if (StaffFurlough_CACHED == false)
				{
					_StaffFurlough = TStaffFurlough.GetList(ID);
					StaffFurlough_CACHED = true;
				}
				return _StaffFurlough;
			}
		}
		[GarroraReportOptions(true, false, "Furlough Ref")] //Report will discover "FurloughRef" and "Furlough Ref" object tree item.
		public string FurloughRef
		{
			get
			{
				if (StaffFurlough != null)
				{
					// Only a furlough covering today counts; when several do, the one ending
					// latest wins.
					var l = StaffFurlough.FindAll(o => o.StartDate.Date <= DateTime.Today.Date && o.EndDate.Date >= DateTime.Today.Date).OrderByDescending(o => o.EndDate).ToList();

					if (l.Count > 0)
					{
						return l[0].Ref;
					}
				}

				return string.Empty;
			}
		}
		[GarroraReportOptions(true, false, "Furlough Start Date", GarroraReportOptions.eDisplayFormat.DateOnly)] //Report will discover "FurloughStartDate" and "Furlough Start Date" object tree item.
		public DateTime? FurloughStartDate
		{
			get
			{
				if (StaffFurlough != null)
				{
					// Same filter and ordering as FurloughRef, run again on each read.
					var l = StaffFurlough.FindAll(o => o.StartDate.Date <= DateTime.Today.Date && o.EndDate.Date >= DateTime.Today.Date).OrderByDescending(o => o.EndDate).ToList();

					if (l.Count > 0)
					{
						return l[0].StartDate;
					}
				}

				return null;
			}
		}
		[GarroraReportOptions(true, false, "Furlough End Date", GarroraReportOptions.eDisplayFormat.DateOnly)] //Report will discover "FurloughEndDate" and "Furlough End Date" object tree item.
		public DateTime? FurloughEndDate
		{
			get
			{
				if (StaffFurlough != null)
				{
					var l = StaffFurlough.FindAll(o => o.StartDate.Date <= DateTime.Today.Date && o.EndDate.Date >= DateTime.Today.Date).OrderByDescending(o => o.EndDate).ToList();

					if (l.Count > 0)
					{
						return l[0].EndDate;
					}
				}

				return null;
			}
		}
		[GarroraReportOptions(true, false, "Furloughed")] //Report will discover "IsFurloughed" and "Furloughed" object tree item.
		public bool IsFurloughed
		{
			get
			{
				if (StaffFurlough != null)
				{
					// True exactly when FurloughRef would find a record covering today.
					if (StaffFurlough.Exists(o => o.StartDate.Date <= DateTime.Today.Date && o.EndDate.Date >= DateTime.Today.Date))
					{
						return true;
					}
				}

				return false;
			}
		}
		#endregion
		#region IHasContactItems Members
		#region contactItems Property

		public List<TContactItem> ContactItems
		{
			get
			{
				// Only in-memory deletions are excluded. GetContactItemText and the setter checks
				// below work on this filtered copy.
				return ContactItemsIncludingDeleted.FindAll(o => o.InMemoryDeleted == false);
			}
		}

		private List<TContactItem> _ContactItemsIncludingDeleted = null;
		[GarroraCacheFlag()]
		public bool ContactItemsIncludingDeleted_CACHED = false;

		public List<TContactItem> ContactItemsIncludingDeleted
		{
			get
			{
				if (ContactItemsIncludingDeleted_CACHED)
				{
					return _ContactItemsIncludingDeleted;
				}

				// Loaded with _databaseTableName and this contact as owner on first read.
				_ContactItemsIncludingDeleted = TContactItem.GetList(ID, _databaseTableName, this);

				ContactItemsIncludingDeleted_CACHED = true;
				return _ContactItemsIncludingDeleted;
			}
			set
			{
			}
		}
		#endregion
		[ObjectTree("Mobile", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		[CsvImportField("Mobile")]
		public string Mobile
		{
			get
			{
				bool dataMarkedAsPrivate;
				// The value is chosen through the display slots first, and the privacy mask is
				// then applied to whatever was chosen.
				var retVal = GetContactItemText(eContactMethod.Mobile, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3, out dataMarkedAsPrivate);
				return GetPrivateData(dataMarkedAsPrivate, retVal);
			}
			// The value goes into a contact item, not a column of the contact row. UpdateTerrific
			// saves it with the contact item list.
			set { propertyChangeChecks(); ContactItemSetter(value, eContactMethod.Mobile); afterPropertyChanged(MethodBase.GetCurrentMethod().Name); }
		}

		public string MobileLabel
		{
			// The label getter asks TContactItem.GetDefaultDescription with the saved ID, while
			// the setter writes into the in-memory list.
			get { return TContactItem.GetDefaultDescription(_ID, eContactMethod.Mobile); }
			set { propertyChangeChecks(); ContactItemLabelSetter(value, eContactMethod.Mobile); afterPropertyChanged(MethodBase.GetCurrentMethod().Name); }
		}
		/// <summary>
		/// Runs the two cache checks whose caches GetPrivateData reads afterwards.
		/// </summary>
		public static void CheckPrivateDataCache()
		{
			TContextInfo.Caching.CheckEffectivePrivsCache();
			TContextInfo.Caching.CheckTContactSTAFFCache();
		}

		/// <summary>
		/// Public, so clearing it makes the next masked read run the cache checks again.
		/// </summary>
		public bool PrivateDataCachedChecked = false;
		/// <summary>
		/// Masking applies only when the item is marked private and the current user holds neither
		/// ViewPrivateStaffData nor ManageStaff. The contact must also be in the connection's staff
		/// cache; in every other case the real value is returned.
		/// </summary>
		private string GetPrivateData(bool dataMarkedAsPrivate, string value)
		{
			if (!dataMarkedAsPrivate)
			{
				return value;
			}
			else
			{
				// The privilege and staff caches are checked once per instance. They are not
				// refreshed again for later reads on the same object.
				if (!PrivateDataCachedChecked)
				{
					CheckPrivateDataCache();
					PrivateDataCachedChecked = true;
				}

				// Privilege names are looked up by their enum member names, ViewPrivateStaffData
				// first and then ManageStaff. Holding either privilege returns the real value.
				if (!TContext.Current.ConnectionSpecificData.XObjectCache_UserSpecific["TPrivilege_EffectivePrivsThisUser"].Cache.ContainsKey(TConst.ePriv.ViewPrivateStaffData.ToString()))
				{
					if (!TContext.Current.ConnectionSpecificData.XObjectCache_UserSpecific["TPrivilege_EffectivePrivsThisUser"].Cache.ContainsKey(TConst.ePriv.ManageStaff.ToString()))
					{
						// The staff cache is keyed by contact ID.
						if (TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific["TContact_STAFF"].Cache.ContainsKey(this.ID) == true)
						{
							return "<private>";
						}
					}
				}
				return value;
			}
		}

		/// <summary>
		/// This overload drops the privacy flag, so its callers get the unmasked value.
		/// </summary>
		public static string GetContactItemText(eContactMethod contactMethod, List<TContactItem> ContactItems, TContactItemDisplay ContactItemDisplayInfoItem1, TContactItemDisplay ContactItemDisplayInfoItem2, TContactItemDisplay ContactItemDisplayInfoItem3)
		{
			bool dataMarkedAsPrivate;
			return GetContactItemText(contactMethod, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3, out dataMarkedAsPrivate);
		}
		/// <summary>
		/// Picks the item of the requested method in this order: the item pointed to by display
		/// slot 1, then slot 2, then slot 3, then the item flagged Default, then the first item of
		/// that method. Returns "" with markedPrivate false when the list is null or nothing
		/// matches.
		/// </summary>
		public static string GetContactItemText(eContactMethod contactMethod, List<TContactItem> ContactItems, TContactItemDisplay ContactItemDisplayInfoItem1, TContactItemDisplay ContactItemDisplayInfoItem2, TContactItemDisplay ContactItemDisplayInfoItem3, out bool markedPrivate)
		{
			markedPrivate = false;
			if (ContactItems == null)
				return "";
			string retVal = "";
			TContactItem ci = null;

			// Slots whose ContactItemID is 0 or less are skipped. SetDefaultValues creates slots
			// with ContactItemID 0, so a new contact falls through to its Default item.
			if ((ContactItemDisplayInfoItem1 != null) && (ContactItemDisplayInfoItem1.ContactItemID > 0))
			{
				ci = ContactItems.Find(o => (o.ContactType == contactMethod) && (o.ID == ContactItemDisplayInfoItem1.ContactItemID));
			}

			if ((ContactItemDisplayInfoItem2 != null) && (ci == null) && (ContactItemDisplayInfoItem2.ContactItemID > 0))
			{
				ci = ContactItems.Find(o => (o.ContactType == contactMethod) && (o.ID == ContactItemDisplayInfoItem2.ContactItemID));
			}

			if ((ContactItemDisplayInfoItem3 != null) && (ci == null) && (ContactItemDisplayInfoItem3.ContactItemID > 0))
			{
				ci = ContactItems.Find(o => (o.ContactType == contactMethod) && (o.ID == ContactItemDisplayInfoItem3.ContactItemID));
			}

			if (ci == null)
			{
				// Fourth choice: the item of this method flagged Default.
				ci = ContactItems.Find(o => (o.ContactType == contactMethod) && (o.Default == true));
			}

			if (ci == null)
			{
				// Last resort: the first item of the method in list order.
				var tmpci = ContactItems.Find(o => (o.ContactType == contactMethod));
				if (tmpci != null)
				{
					retVal = tmpci.Value;
					// The privacy flag comes from whichever item supplied the value.
					markedPrivate = tmpci.PrivateStaffData;
				}
			}
			else
			{
				retVal = ci.Value;
				markedPrivate = ci.PrivateStaffData;
			}

			return retVal;
		}

		/// <summary>
		/// Telephone, Fax, EmailAddress and URL follow the same selection, masking and setter
		/// pattern as Mobile, each for its own contact method.
		/// </summary>
		[ObjectTree("Telephone", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		[CsvImportField("Tel")]
		public string Telephone
		{
			get
			{
				bool dataMarkedAsPrivate;
				var retVal = GetContactItemText(eContactMethod.Telephone, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3, out dataMarkedAsPrivate);
				return GetPrivateData(dataMarkedAsPrivate, retVal);
			}
			set { propertyChangeChecks(); ContactItemSetter(value, eContactMethod.Telephone); afterPropertyChanged(MethodBase.GetCurrentMethod().Name); }
		}
		public string TelephoneLabel
		{
			get { return TContactItem.GetDefaultDescription(_ID, eContactMethod.Telephone); }
			set { propertyChangeChecks(); ContactItemLabelSetter(value, eContactMethod.Telephone); afterPropertyChanged(MethodBase.GetCurrentMethod().Name); }
		}
		[CsvImportField("Fax")]
		public string Fax
		{
			get
			{
				bool dataMarkedAsPrivate;
				var retVal = GetContactItemText(eContactMethod.Fax, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3, out dataMarkedAsPrivate);
				return GetPrivateData(dataMarkedAsPrivate, retVal);
			}
			set { propertyChangeChecks(); ContactItemSetter(value, eContactMethod.Fax); afterPropertyChanged(MethodBase.GetCurrentMethod().Name); }
		}
		public string FaxLabel
		{
			get { return TContactItem.GetDefaultDescription(_ID, eContactMethod.Fax); }
			set { propertyChangeChecks(); ContactItemLabelSetter(value, eContactMethod.Fax); afterPropertyChanged(MethodBase.GetCurrentMethod().Name); }
		}

		[CsvImportField("Email")]
		[ObjectTree("Email", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public string EmailAddress
		{
			get
			{
				bool dataMarkedAsPrivate;
				var retVal = GetContactItemText(eContactMethod.Email, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3, out dataMarkedAsPrivate);
				return GetPrivateData(dataMarkedAsPrivate, retVal);
			}
			set { propertyChangeChecks(); ContactItemSetter(value, eContactMethod.Email); afterPropertyChanged(MethodBase.GetCurrentMethod().Name); }
		}
		public string EmailAddressLabel
		{
			get { return TContactItem.GetDefaultDescription(_ID, eContactMethod.Email); }
			set { propertyChangeChecks(); ContactItemLabelSetter(value, eContactMethod.Email); afterPropertyChanged(MethodBase.GetCurrentMethod().Name); }
		}
		[CsvImportField("Website")]
		public string URL
		{
			get
			{
				bool dataMarkedAsPrivate;
				var retVal = GetContactItemText(eContactMethod.URL, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3, out dataMarkedAsPrivate);
				return GetPrivateData(dataMarkedAsPrivate, retVal);
			}
			set { propertyChangeChecks(); ContactItemSetter(value, eContactMethod.URL); afterPropertyChanged(MethodBase.GetCurrentMethod().Name); }
		}
		public string URLLabel
		{
			get { return TContactItem.GetDefaultDescription(_ID, eContactMethod.URL); }
			set { propertyChangeChecks(); ContactItemLabelSetter(value, eContactMethod.URL); afterPropertyChanged(MethodBase.GetCurrentMethod().Name); }
		}

		/// <summary>
		/// When an item of the method already exists, the label goes into that method's default
		/// item. Otherwise a new item is appended with an empty first argument and the label
		/// second, the mirror of ContactItemSetter; a null label adds nothing.
		/// </summary>
		private void ContactItemLabelSetter(string value, eContactMethod contactMethod)
		{
			if ((ContactItems != null) && (ContactItems.Count > 0) && (ContactItems.Find(delegate (TContactItem o) { return o.ContactType == contactMethod; }) != null))
			{
				// The check above read ContactItems, which loads _ContactItemsIncludingDeleted, so
				// the backing list passed by reference is filled by this point.
				InsertDescription(ref _ContactItemsIncludingDeleted, value, contactMethod);
			}
			else
			{
				if (value != null)
				{
					// Appends through the property, so the list is loaded first if it is not yet
					// cached.
					ContactItemsIncludingDeleted.Add(new TContactItem("", value, contactMethod, true));
				}
			}
		}
		/// <summary>
		/// Adds a new default item when this contact has no item of the method yet. A null value in
		/// that case adds nothing.
		/// </summary>
		private void ContactItemSetter(string value, eContactMethod contactMethod)
		{
			if ((ContactItems != null) && (ContactItems.Count > 0) && ContactItems.Find(delegate (TContactItem o) { return o.ContactType == contactMethod; }) != null)
			{
				InsertValue(ref _ContactItemsIncludingDeleted, value, contactMethod);
			}
			else
			{
				if (value != null)
				{
					ContactItemsIncludingDeleted.Add(new TContactItem(value, "", contactMethod, true));
				}
			}
		}
		/// <summary>
		/// Writes into the Default item of the contact method, or its first item, and marks it
		/// Default.
		/// </summary>
		private void InsertValue(ref List<TContactItem> privateList, string value, eContactMethod contactMethod)
		{
			int index = GetIndexOfDefault(ref privateList, contactMethod);
			privateList[index].Value = value;
			// When no item was Default, this makes the first item of the method the default.
			// GetContactItemText then prefers it after the display slots.
			privateList[index].Default = true;
		}
		private void InsertDescription(ref List<TContactItem> privateList, string value, eContactMethod contactMethod)
		{
			int index = GetIndexOfDefault(ref privateList, contactMethod);
			privateList[index].Description = value;
			privateList[index].Default = true;
		}
		/// <summary>
		/// FindIndex returns -1 when no item of the method is Default; this falls back to the first
		/// item of the method. The callers only reach here after confirming the list holds one.
		/// </summary>
		private int GetIndexOfDefault(ref List<TContactItem> privateList, eContactMethod contactMethod)
		{
			var index = privateList.FindIndex(o => o.ContactType == contactMethod && o.InMemoryDeleted == false && o.Default == true);
			if (index < 0)
			{
				index = privateList.FindIndex(o => o.ContactType == contactMethod && o.InMemoryDeleted == false);
			}
			return index;
		}
		#endregion
		#region IHasRates Members

		/// <summary>
		/// The next read of RateLinks rebuilds the list from the database. Links held in memory are
		/// dropped, whether edited or not.
		/// </summary>
		public void ClearRateLinksCacheFlag()
		{
			RateLinks_CACHED = false;
		}

		/// <summary>
		/// Starts false, and EngineerLinks sets it only once the contact has an ID.
		/// </summary>
		[GarroraCacheFlag()]
		public bool EngineerLinks_CACHED;

		private List<TEngineerCompanyLink> _engineerLinks;

		public List<TEngineerCompanyLink> EngineerLinks
		{
			get
			{
				if (!EngineerLinks_CACHED)
				{
					// An unsaved contact gets null and the flag stays false, so the links are read
					// once the contact has an ID.
					if (ID > 0)
					{
						_engineerLinks = TEngineerCompanyLink.GetListByEngineerID(ID);
						EngineerLinks_CACHED = true;
					}
				}

				return _engineerLinks;
			}
		}

		public bool IsEnabledForTabletUse
		{
			get
			{
				// Needs both the Engineer flag and a user holding the jobs privilege.
				if (User == null) return false;

				return Engineer && User.HasPrivilege(TConst.ePriv.GarroraJobs);
			}
		}

		public void AddCompanyLink(TCompany company)
		{
			// The stored links are read first (an unsaved contact starts an empty list), so a
			// company already linked is skipped and the new link is kept with them.
			if (EngineerLinks == null) _engineerLinks = new List<TEngineerCompanyLink>();
			if (IsLinkedToCompany(company)) return;

			var link = new TEngineerCompanyLink();
			// The link is added before its fields are set. UpdateTerrific sets EngineerID again
			// when it saves the list.
			link.Add();
			link.CompanyID = company.ID;
			link.EngineerID = ID;
			_engineerLinks.Add(link);
		}

		private bool IsLinkedToCompany(TCompany company)
		{
			if (_engineerLinks == null) return false;
			// A company counts as linked when any link held in memory carries its ID, including
			// links not yet saved.
			return _engineerLinks.Any(link => link.CompanyID == company.ID);
		}

		public List<TCompany> Companies
		{
			get
			{
				List<TCompany> retVal = new List<TCompany>();

				// A null link list, as for an unsaved contact, gives an empty company list.
				foreach (var item in EngineerLinks ?? new List<TEngineerCompanyLink>())
				{
					retVal.Add(item.Company);
				}

				return retVal;
			}
		}

		[GarroraCacheFlag()]
		public bool RateLinks_CACHED = false;
		private List<TRateLink> _RateLinks;
		public List<TRateLink> RateLinks
		{
			get
			{
				// The classification lists are read and a placeholder rate link is added for each
				// rate classification that has no stored link. Links whose classification is
				// archived or deleted are removed. The result is cached until
				// ClearRateLinksCacheFlag is called.
				if (RateLinks_CACHED == false)
				{
					// The rate classifications are the three child lists of named parent
					// classifications, joined into one list; the loop below makes a placeholder
					// for each one not yet linked.
					List<TClassification> childListWorkRate = TClassification.GetChildList("Work Rate Classification 1e895787-77aa-4009-a388-2b898c57519f");
					childListWorkRate.AddRange(TClassification.GetChildList("Travel Rate Classification d283c01a-1620-44c4-a43e-7768e7a49c57"));
					childListWorkRate.AddRange(TClassification.GetChildList("Mileage Rate Classification 031f2cea-bfab-4500-b1e9-ae006ccc9410"));

					List<TClassification> readRates = new List<TClassification>();

					// Stored links for this contact's table and ID, with this contact passed as
					// owner.
					_RateLinks = TRateLink.GetListByForeignID(DatabaseTableName, ID, this);

					foreach (TRateLink st in _RateLinks)
					{
						// Links without a classification stay in the list but add nothing to the
						// set of classifications already read.
						if (st.Classification != null)
							readRates.Add(st.Classification);
					}

					foreach (TClassification newCl in childListWorkRate)
					{
						//discover missing classification from read list and generate their custom links
						if (readRates.Find(o => o.ID == newCl.ID) == null)
						{
							// A placeholder gets the classification and this contact as parent but
							// no ID. Whether it is stored is left to SaveList when UpdateTerrific
							// runs.
							TRateLink st = new TRateLink();
							st.Classification = newCl;
							st.ParentObject = this;
							_RateLinks.Add(st);
						}
					}

					//remove all no longer existing rateLinks
					_RateLinks.RemoveAll(o => (o.Classification != null && o.Classification.ArchivedOrDeleted == true));
					RateLinks_CACHED = true;
				}
				return _RateLinks;
			}
		}

		/// <summary>
		/// A link contributes its custom rate when IsCustomRate is set, otherwise its charge-out
		/// rate. Either can be null, which is why the filters below skip nulls.
		/// </summary>
		public List<TRate> Rates
		{
			get
			{
				var retVal = new List<TRate>();

				// One entry per link, and entries may be null; the filtered lists below drop the
				// nulls.
				foreach (TRateLink rl in RateLinks)
				{
					if (rl.IsCustomRate == true)
					{
						retVal.Add(rl.CustomChargeOutRate);
					}
					else
					{
						retVal.Add(rl.ChargeOutRate);
					}
				}

				return retVal;
			}
		}

		public List<TRate> WorkRates
		{
			get
			{
				// WorkRates, TravelRates, MileageRates and CalloutCharges each filter Rates by one
				// RateType.
				return Rates.FindAll(o => o != null && o.RateType == TRate.eRateType.WorkRate);
			}
		}

		public List<TRate> TravelRates
		{
			get
			{
				return Rates.FindAll(o => o != null && o.RateType == TRate.eRateType.TravelRate);
			}
		}

		public List<TRate> MileageRates
		{
			get
			{
				return Rates.FindAll(o => o != null && o.RateType == TRate.eRateType.MileageRate);
			}
		}

		public List<TRate> CalloutCharges
		{
			get
			{
				return Rates.FindAll(o => o != null && o.RateType == TRate.eRateType.CalloutCharge);
			}
		}
		#endregion
		#region ClassificationContainer

		[GarroraCacheFlag()]
		public bool ClassificationContainer_CACHED = false;
		private TClassificationContainer _ClassificationContainer = null;
		/// <summary>
		/// Installs a container supplied by the caller and marks it cached, so the getter does not
		/// build a new one.
		/// </summary>
		public void SetClonedClassificationContainer(TClassificationContainer container)
		{
			_ClassificationContainer = container;
			ClassificationContainer_CACHED = true;
		}
		public TClassificationContainer ClassificationContainer
		{
			get
			{
				Utils.DebugGetter(ClassificationContainer_CACHED, _ID, "TContact.ClassificationContainer");
				if (ClassificationContainer_CACHED)
				{
					return _ClassificationContainer;
				}

				// Built from this contact, the Contact classification table and the current _ID.
				_ClassificationContainer = new TClassificationContainer(this, eClassificationTableName.Contact, _ID);

				ClassificationContainer_CACHED = true;

				return _ClassificationContainer;
			}
		}
		public eClassificationTableName ClassificationTable
		{
			get { return eClassificationTableName.Contact; }
		}

		/// <summary>
		/// A new empty list on every read, meaning contacts use no extra classification tables.
		/// </summary>
		public List<eClassificationTableName> ExtraClassificationTables
		{
			get { return new List<eClassificationTableName>(); }
		}
		#endregion
		#region Address property

		[GarroraCacheFlag()]
		public bool CompanyTextForArchivedContact_CACHED = false;
		private string _CompanyTextForArchivedContact = null;

		/// <summary>
		/// Installs an address and marks it cached, bypassing the setter's change check and
		/// notification.
		/// </summary>
		public void SetClonedAddress(TAddress address)
		{
			_Address = address;
			Address_CACHED = true;
		}

		public string AddressText
		{
			get
			{
				// Address is only null here if it was set to null, because the getter creates an
				// empty address when none is stored.
				if (Address == null)
				{
					return "";
				}
				else
				{
					return Address.DescriptionAndAddressOneLine;
				}
			}
		}

		public string AddressTextWithoutDescription
		{
			get
			{
				if (Address == null)
				{
					return "";
				}
				else
				{
					return Address.AddressOneLine;
				}
			}
		}


		public string CompanyText
		{
			get
			{
				// Company comes from the first live contact link whose address has a company.
				if (Company == null)
				{
					return "";
				}
				else
				{
					return Company.DisplayName;
				}
			}
		}
		public string CompanyTextForArchivedContact
		{
			get
			{
				// Returns null for contacts that are not archived.
				if (Archived == false)
					return null;

				if (CompanyTextForArchivedContact_CACHED == false)
				{
					// The first archived or deleted link whose address has a company supplies the
					// name. The result stays null if none does.
					foreach (TContactLink cl in TContactLink.GetArchivedDeleted(this.ID))
					{
						if (cl.Address != null && cl.Address.Company != null)
						{
							_CompanyTextForArchivedContact = cl.Address.Company.DisplayName;
							break;
						}
					}
				}

				return _CompanyTextForArchivedContact;
			}
		}

		[GarroraCacheFlag()]
		public bool Company_CACHED = false;
		private TCompany _Company = null;
		public TCompany Company
		{
			get
			{
				if (Company_CACHED == false)
				{
					_Company = null;
					// Only live links are searched, and the loop stops at the first one with a
					// company, so a contact shared between companies reports one of them.
					List<TContactLink> tclList = TContactLink.GetList(ID, false);

					if (tclList.Count > 0)
					{
						foreach (TContactLink tcl in tclList)
						{
							if (tcl.Address != null && tcl.Address.Company != null)
							{
								_Company = tcl.Address.Company;
								break;
							}
						}
					}

					Company_CACHED = true;
				}

				return _Company;
			}
		}

		[GarroraCacheFlag()]
		public bool Address_CACHED = false;
		public TAddress Address
		{
			get
			{
				Utils.DebugGetter(Address_CACHED, _ID, "TContact.Address");
				if (Address_CACHED == false)
				{
					// The loaded address is parented to this contact and given the same lock-error
					// and state-change handlers. When no address is stored, a new empty address is
					// created instead, so Address is not null after the first read.
					TAddress retVal = TAddress.GetAddress(_ID, DatabaseTableName);//gets current version
					if (retVal != null)
					{
						retVal.ParentObject = this;
						if (_OnLockError != null)
							retVal.OnLockError += _OnLockError;
						if (_OnStateChange != null)
							retVal.OnStateChange += _OnStateChange;

						_Address = retVal;
					}
					else
					{
						_Address = new TAddress();
						_Address.ParentObject = this;
					}
					Address_CACHED = true;
				}
				return _Address;
			}
			set
			{
				// Setting marks the address cached, so the getter will not reload it from the
				// database.
				if (propertyChangeChecks(this, _Address, value))
				{
					_Address = value;
					Address_CACHED = true;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// Each CsvImportField address property below reads through Address and turns a null part
		/// into an empty string.
		/// </summary>
		[CsvImportField("Address Description")]
		public string AddressDescription
		{
			get
			{
				if (Address != null && Address.Description != null)
				{
					return Address.Description;
				}
				else
				{
					return "";
				}
			}
		}

		[CsvImportField("Address Line 1")]
		public string AddressLine1
		{
			get
			{
				if (Address != null && Address.Line1 != null)
				{
					return Address.Line1;
				}
				return "";
			}
		}

		[CsvImportField("Address Line 2")]
		public string AddressLine2
		{
			get
			{
				if (Address != null && Address.Line2 != null)
				{
					return Address.Line2;
				}
				else
				{
					return "";
				}
			}
		}

		[CsvImportField("Address Line 3")]
		public string AddressLine3
		{
			get
			{
				if (Address != null && Address.Line3 != null)
				{
					return Address.Line3;
				}
				else
				{
					return "";
				}
			}
		}

		[CsvImportField("Address Town")]
		public string AddressTown
		{
			get
			{
				if (Address != null && Address.Town != null)
				{
					return Address.Town;
				}
				else
				{
					return "";
				}
			}
		}

		[CsvImportField("Address Postcode")]
		public string AddressPostcode
		{
			get
			{
				if (Address != null && Address.Postcode != null)
				{
					return Address.Postcode;
				}
				else
				{
					return "";
				}
			}
		}

		[CsvImportField("Address County")]
		public string AddressCounty
		{
			get
			{
				if (Address != null && Address.County != null)
				{
					return Address.County;
				}
				else
				{
					return "";
				}
			}
		}

		[CsvImportField("Address Country")]
		public string MainAddressCountry
		{
			get
			{
				if (Address != null && Address.Country != null)
				{
					// Country is turned into text with ToString.
					return Address.Country.ToString();
				}
				else
				{
					return "";
				}
			}
		}

		[CsvImportField("Address Tel")]
		public string AddressTelephone
		{
			get
			{
				if (Address != null && Address.Telephone != null)
				{
					return Address.Telephone;
				}
				else
				{
					return "";
				}
			}
		}

		[CsvImportField("Address Mobile")]
		public string AddressMobile
		{
			get
			{
				if (Address != null && Address.Mobile != null)
				{
					return Address.Mobile;
				}
				else
				{
					return "";
				}
			}
		}

		[CsvImportField("Address Fax")]
		public string AddressFax
		{
			get
			{
				if (Address != null && Address.Fax != null)
				{
					return Address.Fax;
				}
				else
				{
					return "";
				}
			}
		}

		[CsvImportField("Address Email")]
		public string AddressEmail
		{
			get
			{
				if (Address != null && Address.EmailAddress != null)
				{
					return Address.EmailAddress;
				}
				else
				{
					return "";
				}
			}
		}

		[CsvImportField("Address Website")]
		public string AddressWebsite
		{
			get
			{
				if (Address != null && Address.URL != null)
				{
					return Address.URL;
				}
				else
				{
					return "";
				}
			}
		}
		#endregion

		/// <summary>
		/// Set by SetDefaultValues at the end of its first run.
		/// </summary>
		private bool setDefaultsCalled = false;

		/// <summary>
		/// Runs at most once per instance, so a second Add does not overwrite values already set.
		/// The nominal codes depend on the accounts provider; Sage200 defaults apply only when
		/// integration is enabled.
		/// </summary>
		public void SetDefaultValues()
		{
			if (setDefaultsCalled == true)
			{
				return;
			}

			// The Sage200 values need integration enabled, but the Xero branch does not check that
			// flag. Every other case, including Sage200 with integration off, takes the SageL50
			// nominal code.
			if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == AccountsProvider.Sage200)
			{
				SalesNominalCode = Settings.Accounts.Sage200.EngineerSalesNominal;
				Sage200_CC = Settings.Accounts.Sage200.EngineerSalesNominalCC;
				Sage200_Dept = Settings.Accounts.Sage200.EngineerSalesNominalDept;
			}
			else if (Settings.Accounts.Provider == AccountsProvider.Xero)
			{
				SalesNominalCode = Settings.Accounts.Xero.EngineerSalesNominal;

			}
			else
			{
				SalesNominalCode = Settings.Accounts.SageL50.EngineerSalesNominal;
			}

			WorkStartTime = Settings.WorkHours.DefaultStartTime;
			WorkEndTime = Settings.WorkHours.DefaultEndTime;
			LunchStartTime = Settings.WorkHours.DefaultLunchStartTime;
			LunchEndTime = Settings.WorkHours.DefaultLunchEndTime;

			// Global setting IDs are looked up by category and by the contact method's enum name.
			int teleContactItemID = TGlobalSetting.GetID("CONTACTITEMTYPE", eContactMethod.Telephone.ToString());
			int mobileContactItemID = TGlobalSetting.GetID("CONTACTITEMTYPE", eContactMethod.Mobile.ToString());
			int faxContactItemID = TGlobalSetting.GetID("CONTACTITEMTYPE", eContactMethod.Fax.ToString());
			int urlContactItemID = TGlobalSetting.GetID("CONTACTITEMTYPE", eContactMethod.URL.ToString());
			int emailContactItemID = TGlobalSetting.GetID("CONTACTITEMTYPE", eContactMethod.Email.ToString());

			// The default display slots are telephone, mobile and email, in that order.
			ContactItemDisplayInfoItem1 = new TContactItemDisplay(0, teleContactItemID);
			ContactItemDisplayInfoItem2 = new TContactItemDisplay(0, mobileContactItemID);
			ContactItemDisplayInfoItem3 = new TContactItemDisplay(0, emailContactItemID);
			// Written straight into the field, not through a setter.
			_ContactItemDisplaySerialization = ContactItem.CalculateContactItemDisplaySerialization(new List<TContactItemDisplay> { ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3 });

			setDefaultsCalled = true;
		}

		/// <summary>
		/// Both Add overloads apply the defaults after base.Add.
		/// </summary>
		public override void Add()
		{
			base.Add();
			SetDefaultValues();
		}

		public override void Add(bool CreateDraft)
		{
			base.Add(CreateDraft);
			SetDefaultValues();
		}


		/// <summary>
		/// Looked up through FindRoot with TCompany and TOwnerCompany. InvoiceCompanyContact acts
		/// only when the result is a TCompany.
		/// </summary>
		public override TBase Root
		{
			get
			{
				return FindRoot(typeof(TCompany), typeof(TOwnerCompany));
			}
		}

		/// <summary>
		/// Passes ID -1, so no database read takes place.
		/// </summary>
		public TContact() : this(-1, eReadOptions.none)
		{

		}

		/// <summary>
		/// An ID alone reads with eReadOptions.Archived, as does the constructor taking an ID and a
		/// parent.
		/// </summary>
		public TContact(int ItemID) : this(ItemID, eReadOptions.Archived) { }

		public TContact(int ItemID, eReadOptions opt) : this(ItemID, opt, null)
		{

		}

		public TContact(int ItemID, TBase parentObject) : this(ItemID, eReadOptions.Archived, parentObject)
		{

		}

		/// <summary>
		/// Only a positive ID triggers a database read. The default constructor passes -1 and
		/// leaves a blank object.
		/// </summary>
		public TContact(int ItemID, eReadOptions opt, TBase parentObject) : base(ItemID, opt)
		{
			this.ParentObject = parentObject;
			// The table name is set before ReadDatabase runs; the document and contact item
			// loaders read _databaseTableName.
			_databaseTableName = DatabaseTableName;

			if (ItemID > 0)
			{
				ReadDatabase();
			}
		}

		public void AddAddress(TAddress address)
		{
			// The address gets this contact as parent before it is assigned through the Address
			// setter, which runs the change check and marks the address cached.
			address.ParentObject = this;
			Address = address;
		}

		public override string ToString()
		{
			return DisplayName;
		}

		/// <summary>
		/// Only lists already held in memory are checked, by testing the backing fields for null
		/// first, so reading this does not load anything new. Documents, engineer links and the
		/// register-number qualification items are not part of the check.
		/// </summary>
		public override bool SomethingChangedDeep
		{
			get
			{
				bool retVal = false;

				if (SomethingChanged)
				{
					retVal = true;
				}
				else
				{
					#region ClassificationContainer
					if (_ClassificationContainer != null)
					{
						// Both the plain and the including-defaults classification lists are
						// checked, the second only when the first shows no change.
						foreach (TClassificationLink cl in ClassificationContainer.Classifications)
						{
							if (cl.SomethingChangedDeep == true)
							{
								retVal = true;
								break;
							}
						}

						if (retVal == false)
						{
							foreach (TClassificationLink cl in ClassificationContainer.ClassificationsIncludingDefaults)
							{
								if (cl.SomethingChangedDeep == true)
								{
									retVal = true;
									break;
								}
							}
						}
					}
					#endregion
					#region Contact links
					if (retVal == false)
					{
						if (_ContactItemsIncludingDeleted != null)
						{
							foreach (TContactItem ci in _ContactItemsIncludingDeleted)
							{
								if (ci.SomethingChangedDeep)
								{
									retVal = true;
									break;
								}
							}
						}
					}
					#endregion
					#region Address
					if ((retVal == false)
						 && (_Address != null)
						 && (Address.SomethingChangedDeep))
					{
						retVal = true;
					}
					#endregion
					#region RateLinks
					if (retVal == false)
					{
						if (_RateLinks != null)
						{
							foreach (TRateLink l in _RateLinks)
							{
								if (l.SomethingChangedDeep)
								{
									retVal = true;
									break;
								}
							}
						}
					}
					#endregion
					#region StaffRecords
					if (retVal == false)
					{
						if (_StaffRecordsIncludingDeleted != null)
						{
							foreach (TStaffRecord sr in _StaffRecordsIncludingDeleted)
							{
								if (sr.SomethingChangedDeep)
								{
									retVal = true;
									break;
								}
							}
						}
					}
					#endregion
					#region StaffSalaries
					if (retVal == false)
					{
						if (_StaffSalariesIncludingDeleted != null)
						{
							foreach (TStaffSalary ss in _StaffSalariesIncludingDeleted)
							{
								if (ss.SomethingChangedDeep)
								{
									retVal = true;
									break;
								}
							}
						}
					}
					#endregion
					#region User
					if ((retVal == false)
						 && (_User != null)
						 && (_User.SomethingChangedDeep))
					{
						retVal = true;
					}
					#endregion
					#region NonWorkItems
					if (retVal == false)
					{
						if (_NonWorkItems_IncludingDeleted != null)
						{
							foreach (TNonWorkTime l in _NonWorkItems_IncludingDeleted)
							{
								if (l.SomethingChangedDeep)
								{
									retVal = true;
									break;
								}
							}
						}
					}
					#endregion
					#region NonWorkTypeContactLinks
					if (retVal == false)
					{
						if (_NonWorkTypeContactLinks_IncludingDeleted != null)
						{
							foreach (TNonWorkTypeContactLink l in _NonWorkTypeContactLinks_IncludingDeleted)
							{
								if (l.SomethingChangedDeep)
								{
									retVal = true;
									break;
								}
							}
						}
					}
					#endregion
					#region ContactSyncs
					if (retVal == false)
					{
						if (_contactSyncsIncludingDeleted != null)
						{
							foreach (TContactSync l in _contactSyncsIncludingDeleted)
							{
								if (l.SomethingChangedDeep)
								{
									retVal = true;
									break;
								}
							}
						}
					}
					#endregion
				}


				return retVal;
			}
		}
		#region BradfordFactor()
		/// <summary>
		/// Uses the absences from the last year up to now. The number goes through the private-data
		/// mask, so a viewer who would see "&lt;private&gt;" fails the int parse and gets null
		/// rather than a value.
		/// </summary>
		public int? BradfordFactor(bool ignoreWeekends = true)
		{
			// Absences from one year before now up to now are converted to IAbsent and passed on
			// together with the weekend option.
			int tmp = CalcBradfordFactor(TStaffAbsent.GetList(this.ID, DateTime.Now.AddYears(-1), DateTime.Now, true).ConvertAll<IAbsent>(delegate (TStaffAbsent o) { return o; }), ignoreWeekends);
			string val = GetPrivateData(true, tmp.ToString());
			int retVal = 0;
			if (int.TryParse(val, out retVal))
			{
				return retVal;
			}
			return null;
		}

		/// <summary>
		/// Bradford factor is S × S × D, where D is the number of absent days and S the number of
		/// separate spells. The list is sorted in place by date, so the caller's list order
		/// changes. An empty list gives 0.
		/// </summary>
		public static int CalcBradfordFactor(List<IAbsent> l, bool ignoreWeekends)
		{
			l.Sort(delegate (IAbsent x, IAbsent y) { return x.AbsentDate.CompareTo(y.AbsentDate); });
			// D is the number of entries. Two entries on the same date both count as days, and the
			// zero-day gap between them does not start a new spell.
			int sick = l.Count;
			int spells = 0;
			if (l.Count > 0)
			{
				spells = 1;
				DateTime last = l[0].AbsentDate;
				for (int i = 1; i < l.Count; i++)
				{
					DateTime current = l[i].AbsentDate;
					// TimeSpan.Days counts whole days, so times of day can shorten a gap; for
					// example, 09:00 on one day to 08:00 two days later is 1 day.
					TimeSpan ts = current - last;
					// A gap of more than one calendar day starts a new spell. When weekends are
					// ignored, a Monday exactly three days after the previous absence (a Friday)
					// continues the same spell. Only a gap of exactly 3 qualifies, so a longer
					// break before a Monday still counts as a new spell.
					bool addtosoread = ts.Days > 1;

					if (addtosoread && ignoreWeekends && current.DayOfWeek == DayOfWeek.Monday && ts.Days == 3)//monday and put ts.days comparison here, so if there are days -missiing in the middle it wont trigger incidently.
					{
						addtosoread = false;
					}

					if (addtosoread)
					{
						spells++;
					}
					last = current;
				}
			}
			// For example, absences on Mon, Tue, Thu, Fri, Mon give D = 5. Mon to Tue is
			// continuous, Tue to Thu starts a new spell, Thu to Fri is continuous, and Fri to Mon
			// is continuous when weekends are ignored. That makes S = 2 and a result of 5 × 2 × 2
			// = 20.
			return sick * spells * spells;
		}
		#endregion

		#region GetListOfEngineers
		/// <summary>
		/// Owner-company engineers come first, then those of each subcontractor company other than
		/// the owner. Both parts keep only contacts flagged Engineer and not NoLongerEmployed.
		/// </summary>
		public static List<Garrora.Containers.EngineerContainer> GetListOfEngineers()
		{
			List<Garrora.Containers.EngineerContainer> retVal = new List<Garrora.Containers.EngineerContainer>();

			TOwnerCompany oc = new TOwnerCompany();
			foreach (TContact c in oc.Contacts.FindAll(delegate (TContact o) { return o.Engineer == true && o.NoLongerEmployed == false; }))
			{
				retVal.Add(new Garrora.Containers.EngineerContainer(c));
			}

			foreach (TCompany sc in TCompany.GetSubContractorsWithEngineers())
			{
				// Skips the owner company if it also appears among the subcontractors, so its
				// engineers are not listed twice.
				if (sc.ID != oc.ID)
				{
					foreach (TContact c in sc.Contacts)
					{
						if (c.Engineer == true && c.NoLongerEmployed == false)
						{
							retVal.Add(new Garrora.Containers.EngineerContainer(c, sc));
						}
					}
				}
			}

			return retVal;
		}
		#endregion
		/// <summary>
		/// Returns archived or deleted contacts that are still linked to a current, live address of
		/// a live company, sorted by GetListSQL.
		/// </summary>
		public static List<TContact> GetArchivedAndDeleted()
		{
			return GetListSQL(Sql.Format(@"select {0}.* FROM (({0} INNER JOIN [ContactLink] ON ([ContactLink].[ContactID]={0}.[ID])) " +
								@"INNER JOIN [Address] ON ([Address].[Grouping]=[ContactLink].[AddressGrouping])) INNER JOIN [Company] ON ([Company].[ID] = [Address].[ForeignID] AND [Address].[ForeignTable]='" + TCompany.DatabaseTableName + "') " +
								@"WHERE ({0}.[archived]={true} OR {0}.[deleted]={true}) " +
								@"AND [Address].[CurrentVersion]={true} AND [Address].[Archived]=0 AND [Address].[Deleted]=0 AND [Address].[__Draft]=0" +
								@"AND [Company].[Archived]=0 AND [Company].[Deleted]=0 AND [Company].[__Draft]=0",
								DatabaseTableName));
		}

		/// <summary>
		/// Live contacts in the given department that are linked to any address of the owner
		/// company. DISTINCT reduces a contact linked to several such addresses to one row.
		/// </summary>
		public static List<TContact> GetList(int dept)
		{
			var oc = new TOwnerCompany();
			return GetListSQL(Sql.Format(
				@"select DISTINCT Contact.* from Contact, ContactLink, address " +
				@"where contact.ID = Contactlink.ContactID " +
				@"and AddressGrouping = Address.Grouping " +
				@"and DepartmentID={0} " +
				@"and foreignTable = '[Company]' " +
				@"and foreignID = {1} " +
				@"and Contact.[__Draft] = {false} " +
				@"and Contact.[Deleted] = {false} " +
				@"and Contact.[Archived] = {false} ", dept, oc.ID)
				);
		}

		#region GetList Overloads
		public static List<TContact> GetList()
		{
			// Calls the full GetList with no company, no grouping, no handlers and no parent.
			return GetList(null, null, null);
		}

		public static List<TContact> GetList(int? companyID, int? addressGrouping)
		{
			return GetList(companyID, addressGrouping, null);
		}

		public static List<TContact> GetList(int? companyID, int? addressGrouping, TDataEventContainer deh)
		{
			return GetList(companyID, addressGrouping, deh, null);
		}
		#endregion
		#region GetList

		/// <summary>
		/// Get a list of Contacts. If addressGrouping is provided, only contacts attached
		/// to that addressGrouping will be returned. Otherwise, if companyID is provided,
		/// only the contacts attached to addresses attached the the specified company will
		/// be returned. If neither addressGrouping nor companyID are provided, all contacts
		/// will be provided.
		/// </summary>
		/// <param name="companyID">An optional parameter that filters the result list, only providing contacts attached to addresses attached to the company with the ID companyID.</param>
		/// <param name="addressGrouping">An optional parameter that filters the result list, only providing contacts attached to addresses with the addressGrouping equal to addressGrouping</param>
		/// <param name="deh"></param>
		/// <returns></returns>
		public static List<TContact> GetList(int? companyID, int? addressGrouping, TDataEventContainer deh, TBase parentObject)
		{
			TContact c = new TContact();
			c.ParentObject = parentObject;
			List<TContact> retVal = new List<TContact>();
			TSuperBase.DbContainer dh = null;
			const int limit = -1;

			try
			{
				string sqlQ;

				if (addressGrouping.HasValue)
				{
					// Only this query returns the link's MainContact and InvoiceContact columns,
					// which is why they are read only when addressGrouping is given.
					sqlQ = "SELECT DISTINCT {0}.*, [ContactLink].[MainContact], [ContactLink].[InvoiceContact] FROM ";
					sqlQ += "{0} INNER JOIN [ContactLink] ON [ContactLink].[ContactID] = {0}.[ID] ";
					sqlQ += "WHERE [ContactLink].[AddressGrouping] = {1} {!dad}";

					sqlQ = Sql.Format(sqlQ, true, DatabaseTableName, DatabaseTableName, addressGrouping);
				}
				else if (companyID != null)
				{
					sqlQ = "select DISTINCT Contact.* from Contact, ContactLink, address ";
					sqlQ += "where contact.ID = Contactlink.ContactID ";
					sqlQ += "and AddressGrouping = Address.Grouping ";
					sqlQ += "and foreignTable = '[Company]' ";
					sqlQ += "and foreignID = {0} ";
					sqlQ += "and Contact.[__Draft] = {false} ";
					sqlQ += "and Contact.[Deleted] = {false} ";
					sqlQ += "{!dad} ";

					// The company query matches addresses by grouping and foreign key, and
					// excludes draft and deleted contacts explicitly.
					sqlQ = Sql.Format(sqlQ, true, DatabaseTableName, companyID);
				}
				else
				{
					sqlQ = "select * from {0} where 1=1 {!dad} {!draft} ";

					sqlQ = Sql.Format(sqlQ, DatabaseTableName);
				}

				dh = GetListStart(sqlQ);

				int i = 0;
				while (dh.dataReader.Read())
				{
					++i;
					c = new TContact();
					c.ParentObject = parentObject;
					// The lock-error and state-change handlers are attached before LoadData, so
					// they are in place while the row loads.
					if (deh != null)
					{
						if (deh.OnLockError != null)
							c.OnLockError += deh.OnLockError;
						if (deh.OnStateChange != null)
							c.OnStateChange += deh.OnStateChange;
					}
					c.LoadData(dh.dataReader);

					if (addressGrouping != null)
					{
						// DBNull counts as false. Only a true column value calls the helpers that
						// bypass the setters.
						if (dh.dataReader["MainContact"] != DBNull.Value && (bool)dh.dataReader["MainContact"] == true)
							c.SetAsAddressMainContact();

						if (dh.dataReader["InvoiceContact"] != DBNull.Value && (bool)dh.dataReader["InvoiceContact"] == true)
							c.SetAsAddressInvoiceContact();
					}

					retVal.Add(c);
					// With a limit of -1 the loop never stops early.
					if (i >= limit && limit >= 0) break;
				}

				// Results are ordered by "Surname, FirstName".
				retVal.Sort((a, b) => a.OrderName.CompareTo(b.OrderName));
			}
			catch (Exception Ex)
			{
				throw;
			}
			finally
			{
				// Runs whether the query succeeded or threw, so the reader container always
				// reaches GetListEnd, even while it is still null.
				GetListEnd(dh);
			}

			return retVal;
		}
		#endregion

		/// <summary>
		/// The SQL must return the contact columns that LoadDataSpecific reads. The results get no
		/// parent, no event handlers and no main or invoice flags, and are sorted by OrderName.
		/// </summary>
		public static List<TContact> GetListSQL(string SQL)
		{
			TContact c = new TContact();
			List<TContact> retVal = new List<TContact>();
			TSuperBase.DbContainer dh = null;
			const int limit = -1;

			try
			{
				dh = GetListStart(SQL);

				int i = 0;
				while (dh.dataReader.Read())
				{
					++i;
					c = new TContact();
					c.LoadData(dh.dataReader);
					retVal.Add(c);
					if (i >= limit && limit >= 0) break;
				}

				retVal.Sort((a, b) => a.OrderName.CompareTo(b.OrderName));
			}
			catch (Exception Ex)
			{
				throw;
			}
			finally
			{
				GetListEnd(dh);
			}

			return retVal;
		}

		public static List<TSuperBase> GetSearchListSQL(string SQL)
		{
			// The same list, typed as the base class.
			return new List<TSuperBase>(GetListSQL(SQL));
		}

		/// <summary>
		/// Gets a company's Main Contact. The company's main contact
		/// must be its current version and exist on its main address.
		/// If there are many, the first one found is returned. If name
		/// does not exist, Nothing is returned.
		/// </summary>
		public static TContact GetCompanyMainContact(int companyID)
		{
			return GetCompanyMainContact(companyID, null);
		}
		public static TContact GetCompanyMainContact(int companyID, TBase parentObject)
		{
			// The query filters on company, the link's MainContact flag, draft and deleted. The
			// first value returned is used as the ID, and the contact is then read by that ID with
			// the given parent.
			int? id = Sql.ExecuteGetFirstValue(
				Sql.Format(
				@"select contact.* from Contact, ContactLink, address " +
				@"where contact.ID = Contactlink.ContactID " +
				@"and AddressGrouping = Address.Grouping " +
				@"and foreignTable = '[Company]' " +
				@"and foreignID = {0} " +
				@"and contactlink.MainContact = {true} " +
				@"and Contact.[__Draft] = {false} " +
				@"and Contact.[Deleted] = {false} ", companyID)
			);

			if (id != null)
			{
				return new TContact(id.Value, parentObject);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Gets a company's Invoice Contact. The company's invoice contact
		/// must be its current version and exist on its main address.
		/// If there are many, the first one found is returned. If name
		/// does not exist, Nothing is returned.
		/// </summary>
		public static TContact GetCompanyInvoiceContact(int companyID)
		{
			return GetCompanyInvoiceContact(companyID, null);
		}
		public static TContact GetCompanyInvoiceContact(int companyID, TBase parentObject)
		{
			// Same as GetCompanyMainContact, with the link's InvoiceContact flag in place of
			// MainContact.
			int? id = Sql.ExecuteGetFirstValue(
				Sql.Format(
				@"select contact.* from Contact, ContactLink, address " +
				@"where contact.ID = Contactlink.ContactID " +
				@"and AddressGrouping = Address.Grouping " +
				@"and foreignTable = '[Company]' " +
				@"and foreignID = {0} " +
				@"and contactlink.InvoiceContact = {true} " +
				@"and Contact.[__Draft] = {false} " +
				@"and Contact.[Deleted] = {false} ", companyID)
			);

			if (id != null)
			{
				return new TContact(id.Value, parentObject);
			}
			else
			{
				return null;
			}
		}
		/// <summary>
		/// Override this method so that our Delete method will work as expected
		/// </summary>
		/// <returns></returns>
		protected override TBase.eDeleteMethod DeleteMethod()
		{
			// Tells the base class to use the Archive delete method for this type.
			return eDeleteMethod.Archive;
		}

		/// <summary>
		/// A shared contact is only unlinked from the given address; an unshared one is archived
		/// along with all its links.
		/// </summary>
		public void Delete(int addressID)
		{
			if (IsShared == true)
			{
				Delete(true, addressID);
			}
			else
			{
				Delete(false, -1);
			}
		}

		public void Delete(bool DeLinkOnly, int DeLinkAddressID)
		{
			List<TContactLink> l = TContactLink.GetList(ID, false);

			foreach (TContactLink cl in l)
			{
				// With DeLinkOnly, only links whose AddressGrouping equals the given value are
				// deleted; otherwise every link is deleted.
				if (!DeLinkOnly || cl.AddressGrouping == DeLinkAddressID)
				{
					cl.Delete();
				}
			}

			// With DeLinkOnly, the contact row and its user are left alone. Otherwise the row goes
			// through base.Delete and a saved user is deleted after it.
			if (!DeLinkOnly)
			{
				base.Delete();

				if (_User != null && _User.ID > 0)
				{
					_User.Delete();
				}
			}
		}
		/// <summary>
		/// Any sync records not yet archived or deleted are deleted before the contact itself, and
		/// the saved user is deleted afterwards.
		/// </summary>
		public void Delete()
		{
			// Reading ContactSyncsIncludingDeleted loads the sync list if it is not cached yet.
			if (ContactSyncsIncludingDeleted != null && ContactSyncsIncludingDeleted.Count > 0)
			{
				foreach (TContactSync contactSync in ContactSyncsIncludingDeleted)
				{
					if (!contactSync.ArchivedOrDeleted)
					{
						contactSync.Delete();
					}
				}
			}

			base.Delete();

			if(_User != null && _User.ID > 0)
			{
				_User.Delete();
			}
		}

		public override void UpdateFromImport<T>(T draftRecord)
		{
			// Only an exact TContact type argument is handled; any other type returns without
			// changes.
			if (typeof(T) != typeof(TContact))
				return;

			TContact draftContact = draftRecord as TContact;

			// Copied through the setters, so change checks and notifications run for each of the
			// four fields. Nothing else is taken from the draft.
			FirstName = draftContact.FirstName;
			Surname = draftContact.Surname;
			Salutation = draftContact.Salutation;
			Position = draftContact.Position;
		}

		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			// The base update step reaches this override, which hands the work to UpdateTerrific.
			UpdateTerrific(isDraft, previousID);
		}

		/// <summary>
		/// Saves the contact and everything loaded with it. Contact items are saved first, and
		/// items flagged as in-memory deleted are then dropped from the list. Child lists that were
		/// never loaded stay null and are skipped, so unloaded children are never rewritten.
		/// </summary>
		private void UpdateTerrific(bool isDraft, int previousID)
		{
			// v carries the version number into DoUpdate by reference and comes back updated.
			int v = VersionNumber;
			ArrayList params_ = new ArrayList();
			int recordID = _ID;

			if (_ContactItemsIncludingDeleted != null)
			{
				// Contact items are saved with ForeignID and ForeignTable pointing at this
				// contact, using the ID as it stands before the row update below.
				SaveList(_ContactItemsIncludingDeleted, delegate (TContactItem o)
				{
					o.ForeignID = ID;
					o.ForeignTable = DatabaseTableName;
				});

				// Removing them after the save keeps them from being handled again on the next
				// save.
				_ContactItemsIncludingDeleted.RemoveAll(o => o.InMemoryDeleted == true);
			}

			// The row itself is written only when this object changed or a draft is being saved.
			// The ID and version returned are copied back before the children below are saved,
			// because the children take ID as their foreign key.
			if (SomethingChanged || isDraft)
			{
				#region Add methods

				// Each column written here has a matching read in LoadDataSpecific, so a new
				// persisted field needs both.
				params_.Add(new columnInfo("Salutation", _Salutation));
				params_.Add(new columnInfo("FirstName", _FirstName));
				params_.Add(new columnInfo("Surname", _Surname));
				params_.Add(new columnInfo("Position", _Position));
				params_.Add(new columnInfo("Engineer", _Engineer));
				params_.Add(new columnInfo("NoLongerEmployed", _NoLongerEmployed));
				params_.Add(new columnInfo("TravelAtWorkRates", _TravelAtWorkRates));
				params_.Add(new columnInfo("MiddleName", _MiddleName));
				params_.Add(new columnInfo("Commissioned", _Commissioned));
				params_.Add(new columnInfo("AccountManager", _AccountManager));
				params_.Add(new columnInfo("DOB", _DOB));
				params_.Add(new columnInfo("StartDate", _StartDate));
				params_.Add(new columnInfo("TrialEnd", _TrialEnd));
				params_.Add(new columnInfo("EndDate", _EndDate));
				params_.Add(new columnInfo("HolidayEntitlement", _HolidayEntitlement));
				params_.Add(new columnInfo("HolidayIncPublic", _HolidayIncPublic));
				params_.Add(new columnInfo("HolidayPeriodStartDay", _HolidayPeriodStartDay));
				params_.Add(new columnInfo("HolidayPeriodStartMonth", _HolidayPeriodStartMonth));
				params_.Add(new columnInfo("EmergencyContact", _EmergencyContact));
				params_.Add(new columnInfo("EmergencyContactTelNumber", _EmergencyContactTelNumber));
				params_.Add(new columnInfo("PassportNo", _PassportNo));
				params_.Add(new columnInfo("PassortExpiryDate", _PassortExpiryDate));
				params_.Add(new columnInfo("LineManagerID", _LineManagerID));
				params_.Add(new columnInfo("DepartmentID", _DepartmentID));
				params_.Add(new columnInfo("NINumber", _NINumber));
				params_.Add(new columnInfo("PayRollRef", _PayRollRef));

				// The stored layout is rebuilt from the three slot properties, skipping null
				// slots, so it follows the current slots rather than
				// _ContactItemDisplaySerialization.
				List<TContactItemDisplay> l = new List<TContactItemDisplay>();
				if (ContactItemDisplayInfoItem1 != null)
				{
					l.Add(new TContactItemDisplay(ContactItemDisplayInfoItem1.ContactItemID, ContactItemDisplayInfoItem1.GlobalSettingID));
				}

				if (ContactItemDisplayInfoItem2 != null)
				{
					l.Add(new TContactItemDisplay(ContactItemDisplayInfoItem2.ContactItemID, ContactItemDisplayInfoItem2.GlobalSettingID));
				}

				if (ContactItemDisplayInfoItem3 != null)
				{
					l.Add(new TContactItemDisplay(ContactItemDisplayInfoItem3.ContactItemID, ContactItemDisplayInfoItem3.GlobalSettingID));
				}

				params_.Add(new columnInfo("ContactItemDisplaySerialization", ContactItem.CalculateContactItemDisplaySerialization(l)));
				params_.Add(new columnInfo("SchedularColour", _SchedularColour));
				params_.Add(new columnInfo("SalesNominalCode2", _SalesNominalCode));
				params_.Add(new columnInfo("ScheduleDisplayOrder", _EngineerDisplayOrder));

				params_.Add(new columnInfo("Sage200_CC", _Sage200_CC));
				params_.Add(new columnInfo("Sage200_Dept", _Sage200_Dept));

				params_.Add(new columnInfo("WorkStartTime", _WorkStartTime));
				params_.Add(new columnInfo("WorkEndTime", _WorkEndTime));
				params_.Add(new columnInfo("LunchStartTime", _LunchStartTime));
				params_.Add(new columnInfo("LunchEndTime", _LunchEndTime));
				params_.Add(new columnInfo("WorksMonday", _WorksMonday));
				params_.Add(new columnInfo("WorksTuesday", _WorksTuesday));
				params_.Add(new columnInfo("WorksWednesday", _WorksWednesday));
				params_.Add(new columnInfo("WorksThursday", _WorksThursday));
				params_.Add(new columnInfo("WorksFriday", _WorksFriday));
				params_.Add(new columnInfo("WorksSaturday", _WorksSaturday));
				params_.Add(new columnInfo("WorksSunday", _WorksSunday));
				params_.Add(new columnInfo("PaidLunch", _PaidLunch));
				params_.Add(new columnInfo("PaidAbsentAuthorised", _PaidAbsentAuthorised));
				params_.Add(new columnInfo("PaidAbsentUnauthorised", _PaidAbsentUnauthorised));
				params_.Add(new columnInfo("PaidHoliday", _PaidHoliday));
				params_.Add(new columnInfo("PaidJobs", _PaidJobs));
				params_.Add(new columnInfo("PaidJobTravelTime", _PaidJobTravelTime));
				params_.Add(new columnInfo("PaidBankHoliday", _PaidBankHoliday));
				params_.Add(new columnInfo("NotifyOnSignatureUse", _NotifyOnSignatureUse));
				params_.Add(new columnInfo("NotifyOnSignatureUseTrasportation", _NotifyOnSignatureUseTrasportation));
				params_.Add(new columnInfo("SyncToSkynetByDefault", _SyncToSkynetByDefault));
				params_.Add(new columnInfo("HubspotID", _HubspotID));
				params_.Add(new columnInfo("Anonymised", _Anonymised));
				params_.Add(new columnInfo("AnonymisedDate", _AnonymisedDate));
				params_.Add(new columnInfo("ContactTypeClassificationID", _ContactTypeClassificationID));

				#endregion

				// DoUpdate returns the ID of the written row.
				recordID = DoUpdate(params_, ref v, isDraft);

				// After a row update, the sync status of the contact link and of the current
				// version of its address is cleared. This lets them be picked up for sync again.
				if (ContactLink != null)
				{
					Garrora.Utilities.ContactSyncHelpers.ClearSyncStatus(TContactLink.DatabaseTableName, ContactLink.ID, false);
					Garrora.Utilities.ContactSyncHelpers.ClearSyncStatus(TAddress.DatabaseTableName, Sql.Format("where Grouping = {0} and CurrentVersion = {true}", ContactLink.AddressGrouping));
				}

				VersionNumber = v;
				ID = recordID;
			}

			// Reading User loads the staff user if it is not cached yet, so the user is saved even
			// when only the contact changed.
			if (User != null)
			{
				// The first delegate points the user's foreign key at this contact; the second
				// undeletes a user flagged Deleted or Archived.
				SaveItem(_User, delegate (TUser user)
					{
						user.ForeignID = ID;
						user.ForeignTable = DatabaseTableName;
					}, delegate (TUser o)
					{
						if (o.Deleted || o.Archived)
						{
							o.Undelete();
						}
					}
				);

				// The mobile-app flags are stored as user settings, so they can only be written
				// once the user has a database ID.
				if (_User.ID > 0)
				{
					// The current getter values are written. A getter that has not yet read its
					// setting reads it first, so an unchanged value is written back as it was
					// read.
					TUserSetting.Write("CLIKJOBS", "Garrora.Data.TJob::RequiresSignature", GarroraJobsRequiresSignature, _User.ID);
					TUserSetting.Write("CLIKJOBS", "Garrora.Data.TJob::RequiresActionList", GarroraJobsRequiresActionList, _User.ID);

					TUserSetting.Write("CLIKJOBS", "Garrora.Data.TContact::RequiresActualWorkDone", GarroraJobsRequiresActualWorkDone, _User.ID);
					TUserSetting.Write("CLIKJOBS", "Garrora.Data.TContact::RequiresPhoto", GarroraJobsRequiresPhoto, _User.ID);
					TUserSetting.Write("CLIKJOBS", "Garrora.Data.TContact::RequiresTimeItem", GarroraJobsRequiresTimeItem, _User.ID);
					TUserSetting.Write("CLIKJOBS", "Garrora.Data.TContact::EngineerCanOnlyUseVanLocation", GarroraJobsEngineerCanOnlyUseVanLocation, _User.ID);
				}
			}

			// Keeps at most one staff user. With no user, every staff user for this contact is
			// deleted; otherwise every staff user except the kept one is deleted.
			if (User == null)
			{
				List<TUser> l = TUser.GetListForStaff(ID);

				foreach (TUser u in l)
				{
					u.Delete("by TContact.UpdateSpecific");
				}
			}
			else
			{
				List<TUser> l = TUser.GetListForStaff(ID);

				foreach (TUser u in l)
				{
					if (u.ID != _User.ID)
					{
						u.Delete("by TContact.UpdateSpecific");
					}
				}
			}
			//====================================================
			//=================== Rate links =====================
			//====================================================


			if (_RateLinks != null)
			{
				// Rate links are saved with their foreign key pointing at this contact.
				SaveList(_RateLinks, delegate (TRateLink rl)
				{
					rl.ForeignID = ID;
					rl.ForeignTable = DatabaseTableName;
				});
			}

			if (_engineerLinks != null)
			{
				// Engineer links take the contact's current ID.
				SaveList(_engineerLinks, delegate (TEngineerCompanyLink ecl) { ecl.EngineerID = ID; });
			}

			if (_StaffRecordsIncludingDeleted != null)
			{
				SaveList(_StaffRecordsIncludingDeleted, delegate (TStaffRecord sr)
				{
					sr.ContactID = ID;
				});
			}

			if (_StaffSalariesIncludingDeleted != null)
			{
				SaveList(_StaffSalariesIncludingDeleted, delegate (TStaffSalary ss)
				{
					ss.ContactID = ID;
				});
			}

			// The address is saved with ForeignTable and ForeignID pointing at this contact.
			SaveItem(_Address, delegate (TAddress a)
			{
				_Address.ForeignTable = DatabaseTableName;
				_Address.ForeignID = ID;
			}, null);


			if (_DocumentsIncludingDeleted != null)
			{
				// The two document caches are saved separately, each only if it was loaded.
				SaveList(_DocumentsIncludingDeleted, delegate (TDocument o)
				{
					o.ForeignObject = this;
				});
			}

			if (_DocumentsNoDataIncludingDeleted != null)
			{
				SaveList(_DocumentsNoDataIncludingDeleted, delegate (TDocument o)
				{
					o.ForeignObject = this;
				});
			}
			if (_contactSyncsIncludingDeleted != null)
			{
				SaveList(_contactSyncsIncludingDeleted, delegate (TContactSync contactSync)
				{
					contactSync.ContactID = ID;
				});
			}
			if (_ClassificationContainer != null)
			{
				// Both classification lists from the container are saved.
				TClassificationLink.SaveMethod(ClassificationContainer.Classifications);
				TClassificationLink.SaveMethod(ClassificationContainer.ClassificationsIncludingDefaults);
			}

			if (_NonWorkItems_IncludingDeleted != null)
			{
				SaveList(_NonWorkItems_IncludingDeleted, delegate (TNonWorkTime nwi)
				{
					nwi.ContactID = ID;
				});
			}

			// Deletions of saved links run before the updates. Placeholder links that were never
			// edited have SomethingChanged false, so they are not inserted. A key violation on
			// update is swallowed and the loop carries on.
			if (_NonWorkTypeContactLinks_IncludingDeleted != null)
			{
				foreach (TNonWorkTypeContactLink nwtcl in _NonWorkTypeContactLinks_IncludingDeleted)
				{
					if (nwtcl.ID > 0 && nwtcl.InMemoryDeleted)
					{
						nwtcl.Delete();
					}
				}

				foreach (TNonWorkTypeContactLink nwtcl in _NonWorkTypeContactLinks_IncludingDeleted)
				{
					if (nwtcl.SomethingChangedDeep && !nwtcl.InMemoryDeleted)
					{
						// Placeholders never stored are added first, and each link gets the
						// current contact ID before Update.
						if (!nwtcl.IsInDB())
						{
							nwtcl.Add(false);
						}
						nwtcl.ContactID = ID;
						try
						{
							nwtcl.Update();
						}
						catch (Core.Exceptions.GarroraKeyViolation ex)
						{
							//ignore the issue
						}
					}
				}
			}

			// A register number entered before the first save gets the contact's new ID here,
			// before its Update.
			if (_GasSafeRegisterNumber != null && _GasSafeRegisterNumber.SomethingChanged)
			{
				_GasSafeRegisterNumber.ForeignID = ID;
				_GasSafeRegisterNumber.Update();
			}

			if (_OftecRegisterNumber != null && _OftecRegisterNumber.SomethingChanged)
			{
				_OftecRegisterNumber.ForeignID = ID;
				_OftecRegisterNumber.Update();
			}
		}
		#region ContactItemDisplayInfoItem1

		/// <summary>
		/// Plain auto-properties. SetDefaultValues, SetDefaultContactItemLayout and the load path
		/// fill them, and UpdateTerrific serializes them.
		/// </summary>
		public TContactItemDisplay ContactItemDisplayInfoItem1 { get; set; }
		public TContactItemDisplay ContactItemDisplayInfoItem2 { get; set; }
		public TContactItemDisplay ContactItemDisplayInfoItem3 { get; set; }
		#endregion

		public void SetDefaultContactItemLayout()
		{
			// Acts only while no layout is stored. Slots beyond the number returned keep their
			// current values.
			if (_ContactItemDisplaySerialization == null || _ContactItemDisplaySerialization == "")
			{
				// The table is passed as the literal "[Contact]".
				List<TContactItemDisplay> retVal = ContactItem.SetDefaultContactItemLayout("[Contact]", this.ID, this._ContactItemDisplaySerialization, this.ContactItems);

				if (retVal.Count > 0)
				{
					ContactItemDisplayInfoItem1 = retVal[0];
				}

				if (retVal.Count > 1)
				{
					ContactItemDisplayInfoItem2 = retVal[1];
				}

				if (retVal.Count > 2)
				{
					ContactItemDisplayInfoItem3 = retVal[2];
				}
			}
		}

		public static List<TContact> GetAccesibleSignatures(int ContactID)
		{
			// The {!dad} condition is formatted once per table and appended to the query.
			string linkerWDAD = Sql.Format(" {!dad} ", true, TLinker.DatabaseTableName);
			string contactWDAD = Sql.Format(" {!dad} ", true, DatabaseTableName);
			// Contacts that appear as ID1 in SignatureToUser links whose ID2 is the given contact.
			return TContact.GetListSQL((Sql.Format(
			"select Contact.* from Linker " +
			"left join Contact on (Contact.ID = Linker.ID1) " +
			"where Linker.ID2 = {0} and Linker.Table2 = '[Contact]' and Linker.Reason = 'SignatureToUser'" + linkerWDAD + contactWDAD, ContactID)));
		}

		public static List<TContact> GetSharedSignatures(int ContactID)
		{
			string linkerWDAD = Sql.Format(" {!dad} ", true, TLinker.DatabaseTableName);
			string contactWDAD = Sql.Format(" {!dad} ", true, DatabaseTableName);
			// The reverse direction: contacts that appear as ID2 in SignatureToUser links whose
			// ID1 is the given contact.
			return TContact.GetListSQL((Sql.Format(
			"select Contact.* from Linker " +
			"left join Contact on (Contact.ID = Linker.ID2) " +
			"where Linker.ID1 = {0} and Linker.Table2 = '[Contact]' and Linker.Reason = 'SignatureToUser'" + linkerWDAD + contactWDAD, ContactID)));
		}

		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
				// A missing column makes the reader's indexer throw IndexOutOfRangeException,
				// which stops the load at that point. Fields after it keep their earlier values,
				// and MissingColumnError receives the table name and message.
				_Salutation = AssignValue(_Salutation, dr["Salutation"]);
				_FirstName = AssignValue(_FirstName, dr["FirstName"]);
				_Surname = AssignValue(_Surname, dr["Surname"]);
				_Position = AssignValue(_Position, dr["Position"]);
				_Engineer = AssignValue(_Engineer, dr["Engineer"]);
				_NoLongerEmployed = AssignValue(_NoLongerEmployed, dr["NoLongerEmployed"]);
				_TravelAtWorkRates = AssignValue(_TravelAtWorkRates, dr["TravelAtWorkRates"]);
				_MiddleName = AssignValue(_MiddleName, dr["MiddleName"]);
				_EmergencyContact = AssignValue(_EmergencyContact, dr["EmergencyContact"]);
				_EmergencyContactTelNumber = AssignValue(_EmergencyContactTelNumber, dr["EmergencyContactTelNumber"]);
				_PassportNo = AssignValue(_PassportNo, dr["PassportNo"]);
				_NINumber = AssignValue(_NINumber, dr["NINumber"]);
				_PayRollRef = AssignValue(_PayRollRef, dr["PayRollRef"]);
				_HolidayIncPublic = AssignValue(_HolidayIncPublic, dr["HolidayIncPublic"]);
				_Commissioned = AssignValue(_Commissioned, dr["Commissioned"]);
				_AccountManager = AssignValue(_AccountManager, dr["AccountManager"]);
				_DOB = AssignValue(_DOB, dr["DOB"]);
				_StartDate = AssignValue(_StartDate, dr["StartDate"]);
				_TrialEnd = AssignValue(_TrialEnd, dr["TrialEnd"]);
				_EndDate = AssignValue(_EndDate, dr["EndDate"]);
				_PassortExpiryDate = AssignValue(_PassortExpiryDate, dr["PassortExpiryDate"]);
				_HolidayEntitlement = AssignValue(_HolidayEntitlement, dr["HolidayEntitlement"]);
				_HolidayPeriodStartDay = AssignValue(_HolidayPeriodStartDay, dr["HolidayPeriodStartDay"]);
				_HolidayPeriodStartMonth = AssignValue(_HolidayPeriodStartMonth, dr["HolidayPeriodStartMonth"]);
				_LineManagerID = AssignValue(_LineManagerID, dr["LineManagerID"]);
				_DepartmentID = AssignValue(_DepartmentID, dr["DepartmentID"]);
				_ContactItemDisplaySerialization = AssignValue(_ContactItemDisplaySerialization, dr["ContactItemDisplaySerialization"]);

				// The serialized display layout is trimmed and then expanded into the three
				// display slots at the end of the load.
				_ContactItemDisplaySerialization = ContactItem.TruncSerialisedDisplayText(_ContactItemDisplaySerialization);

				_SchedularColour = AssignValue(_SchedularColour, dr["SchedularColour"]);
				// The SalesNominalCode property is loaded from the SalesNominalCode2 column.
				_SalesNominalCode = AssignValue(_SalesNominalCode, dr["SalesNominalCode2"]);
				_EngineerDisplayOrder = AssignValue(_EngineerDisplayOrder, dr["ScheduleDisplayOrder"]);

				_Sage200_CC = AssignValue(_Sage200_CC, dr["Sage200_CC"]);
				_Sage200_Dept = AssignValue(_Sage200_Dept, dr["Sage200_Dept"]);

				_WorkStartTime = AssignValue(_WorkStartTime, dr["WorkStartTime"]);
				_WorkEndTime = AssignValue(_WorkEndTime, dr["WorkEndTime"]);
				_LunchStartTime = AssignValue(_LunchStartTime, dr["LunchStartTime"]);
				_LunchEndTime = AssignValue(_LunchEndTime, dr["LunchEndTime"]);
				_WorksMonday = AssignValue(_WorksMonday, dr["WorksMonday"]);
				_WorksTuesday = AssignValue(_WorksTuesday, dr["WorksTuesday"]);
				_WorksWednesday = AssignValue(_WorksWednesday, dr["WorksWednesday"]);
				_WorksThursday = AssignValue(_WorksThursday, dr["WorksThursday"]);
				_WorksFriday = AssignValue(_WorksFriday, dr["WorksFriday"]);
				_WorksSaturday = AssignValue(_WorksSaturday, dr["WorksSaturday"]);
				_WorksSunday = AssignValue(_WorksSunday, dr["WorksSunday"]);
				_PaidLunch = AssignValue(_PaidLunch, dr["PaidLunch"]);
				_PaidAbsentAuthorised = AssignValue(_PaidAbsentAuthorised, dr["PaidAbsentAuthorised"]);
				_PaidAbsentUnauthorised = AssignValue(_PaidAbsentUnauthorised, dr["PaidAbsentUnauthorised"]);
				_PaidHoliday = AssignValue(_PaidHoliday, dr["PaidHoliday"]);
				_PaidJobs = AssignValue(_PaidJobs, dr["PaidJobs"]);
				_PaidJobTravelTime = AssignValue(_PaidJobTravelTime, dr["PaidJobTravelTime"]);
				_PaidBankHoliday = AssignValue(_PaidBankHoliday, dr["PaidBankHoliday"]);
				_NotifyOnSignatureUse = AssignValue(_NotifyOnSignatureUse, dr["NotifyOnSignatureUse"]);
				_NotifyOnSignatureUseTrasportation = AssignValue(_NotifyOnSignatureUseTrasportation, dr["NotifyOnSignatureUseTrasportation"]);
				_SyncToSkynetByDefault = AssignValue(_SyncToSkynetByDefault, dr["SyncToSkynetByDefault"]);

				_HubspotID = AssignValue(_HubspotID, dr["HubspotID"]);
				_Anonymised = AssignValue(_Anonymised, dr["Anonymised"]);
				_AnonymisedDate = AssignValue(_AnonymisedDate, dr["AnonymisedDate"]);
				_ContactTypeClassificationID = AssignValue(_ContactTypeClassificationID, dr["ContactTypeClassificationID"]);


				ContactItem.GenerateContactItemSerialization(this, _ContactItemDisplaySerialization);

			}
			catch (System.IndexOutOfRangeException iex)
			{
				MissingColumnError(DatabaseTableName, iex.Message);
			}
		}
		#region IRecipient implementation

		/// <summary>
		/// Static metadata for the type. GetObjectFriendlyName, GetDatabaseTableName and many SQL
		/// strings in this class use these values.
		/// </summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TContact)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TContact)].FriendlyName;

		public string RecipientDisplayName
		{
			get
			{
				// IRecipient member that reports FullName.
				return FullName;
			}
		}
		#endregion

		#region IHasQualifications implementation

		private List<TQualificationItem> _QualificationItems;
		[GarroraCacheFlag()]
		public bool QualificationItems_CACHED;

		public List<TQualificationItem> Qualifications
		{
			get
			{
				if (!QualificationItems_CACHED)
				{
					// Read by this type's table name and the ID at first access. The
					// register-number lookups search this list.
					_QualificationItems = TQualificationItem.GetList(DatabaseTableName, ID);
					QualificationItems_CACHED = true;
				}

				return _QualificationItems;
			}
		}

		private TQualificationItem _GasSafeRegisterNumber = null;

		[GarroraCacheFlag()]
		public bool GasSafeRegisterNumber_CACHED;
		public TQualificationItem GasSafeRegisterQualificationNumber
		{
			get
			{
				// Looked up only when the setting points at a qualification. Otherwise the cached
				// flag stays false and the lookup is retried on the next read.
				if(GasSafeRegisterNumber_CACHED == false && Settings.Certification.Common.GasSafeQualificationIDPointer_Parent > 0)
				{
					// Matches the qualification ID from settings together with this contact's ID
					// and table.
					_GasSafeRegisterNumber = Qualifications.Find(o => o.QualificationID == Settings.Certification.Common.GasSafeQualificationIDPointer_Parent && o.ForeignID == ID && o.ForeignTable == DatabaseTableName);

					GasSafeRegisterNumber_CACHED = true;
				}

				return _GasSafeRegisterNumber;
			}
		}

		private TQualificationItem _OftecRegisterNumber = null;

		[GarroraCacheFlag()]
		public bool OftecRegisterNumber_CACHED;
		public TQualificationItem OftecRegisterQualificationNumber
		{
			get
			{
				if (OftecRegisterNumber_CACHED == false && Settings.Certification.Common.OftecQualificationIDPointer_Item > 0)
				{
					_OftecRegisterNumber = Qualifications.Find(o => o.QualificationID == Settings.Certification.Common.OftecQualificationIDPointer_Qualification && o.ForeignID == ID && o.ForeignTable == DatabaseTableName);

					OftecRegisterNumber_CACHED = true;
				}

				return _OftecRegisterNumber;
			}
		}


		[DataMember]
		public string GasSafeRegistration
		{
			get
			{
				return GasSafeRegisterQualificationNumber?.TrainingReference ?? "";
			}
			set
			{
				// Creates and adds a new qualification item on first write. The saving step
				// updates it only when it has changed.
				if (GasSafeRegisterQualificationNumber == null)
				{
					// The new item takes the qualification ID from settings and this contact's
					// current ID. UpdateTerrific sets ForeignID again before saving.
					_GasSafeRegisterNumber = new TQualificationItem();
					_GasSafeRegisterNumber.QualificationID = Settings.Certification.Common.GasSafeQualificationIDPointer_Parent;
					_GasSafeRegisterNumber.ForeignTable = DatabaseTableName;
					_GasSafeRegisterNumber.ForeignID = ID;
					_GasSafeRegisterNumber.Add(false);
				}
				_GasSafeRegisterNumber.TrainingReference = value;
				// There is no propertyChangeChecks call, so writing the same value still raises
				// the notification.
				afterPropertyChanged("GasSafeRegistration");
			}
		}

		[DataMember]
		public string OftecRegistration
		{
			get
			{
				return OftecRegisterQualificationNumber?.TrainingReference ?? "";
			}
			set
			{
				// Same creation and notification pattern as GasSafeRegistration, for the Oftec
				// register item.
				if (OftecRegisterQualificationNumber == null)
				{
					_OftecRegisterNumber = new TQualificationItem();
					_OftecRegisterNumber.QualificationID = Settings.Certification.Common.OftecQualificationIDPointer_Qualification;
					_OftecRegisterNumber.ForeignTable = DatabaseTableName;
					_OftecRegisterNumber.ForeignID = ID;
					_OftecRegisterNumber.Add(false);
				}
				_OftecRegisterNumber.TrainingReference = value;
				afterPropertyChanged("OftecRegistration");
			}
		}
		#endregion

		public bool RemoteCustomerIsolationAllow(int companyID)
		{
			//Find all addresses for THIS contact - its mulitple if contact is shared.
			var addressesForContact = TContactLink.GetList(ID, false);
			// A contact with no links is allowed. Otherwise only the address grouping of the first
			// link is checked for a current version belonging to the given company.
			return addressesForContact.Count <= 0 || TAddress.GetListForGrouping(addressesForContact[0].AddressGrouping).FindAll(o => o.CurrentVersion && o.ForeignTable == TCompany.DatabaseTableName && o.ForeignID == companyID).Count > 0;
		}

		public bool RemoteSiteIsolationAllow(IEnumerable<int> siteGroupings)
		{
			// Denied when no groupings are passed or the company or its addresses cannot be found.
			if (siteGroupings == null || Company?.Addresses == null) return false;

			// Allowed when any of the company's address groupings is among those passed. For
			// example, groupings 10 and 11 checked against a request for 11 give true.
			return Company.Addresses.Select(a => a.Grouping).Intersect(siteGroupings).Any();
		}
	}
}
