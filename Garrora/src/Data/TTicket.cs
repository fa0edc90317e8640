/*
 * Holds one support ticket and maps it to a database row. Scalar columns sit in private fields
 * behind setters that run propertyChangeChecks and afterPropertyChanged. Related records such as
 * classifications, users, company, contact, contact items, product, SLA objects and child lists
 * load lazily and are held until their *_CACHED flag is cleared. Most ID setters that back a
 * cached object clear that flag, and the status and team setters also recompute ClosedDate from
 * the status description. Rows are read through the ID constructor or GetListSQL into
 * LoadDataSpecific, and written by UpdateSpecific, which gives the ticket a number on its first
 * save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Garrora.Data
{
    public class TTicket : TBase, Garrora.SLA.IObjectWithSLA, Garrora.Interfaces.IBase
    {
        /// <summary>
        /// Both values are looked up once, when the type is first used. DatabaseTableName then
        /// feeds the constructor, the list queries and missing-column reporting.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TTicket)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TTicket)].FriendlyName;

		#region " reminders "
		/// <summary>
		/// Filled on first read of Reminders and kept for the life of this object, unless
		/// Reminders_CACHED is cleared.
		/// </summary>
		private List<TTicketReminder> _Reminders;
		[GarroraCacheFlag]
		public bool Reminders_CACHED;

		public List<TTicketReminder> Reminders
		{
			get 
			{
				// The flag, not a null check, decides whether to query. A list fetched once is
				// reused even if it is empty.
				if (!(Reminders_CACHED))
				{
					_Reminders = TTicketReminder.GetList(ID);
					Reminders_CACHED = true;
				}
				return _Reminders; 
			}
		}
		#endregion

		/// <summary>
		/// ZId is a long, unlike the int IDs below, and it is written back as its own column in
		/// UpdateSpecific.
		/// </summary>
		private long _ZId;
        public long ZId
        {
            get { return _ZId; }
            set
            {
                if (propertyChangeChecks(this, _ZId, value, "ZId"))
                {
                    _ZId = value;
                    // Inside a property accessor, GetCurrentMethod().Name is the accessor's own
                    // name, for example set_ZId. So afterPropertyChanged receives that name rather
                    // than the bare property name passed to propertyChangeChecks here.
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        protected override string GetObjectFriendlyName { get { return FriendlyName; } }

		#region " notifications "
		private List<TTicketUpdateNotification> _NotificationsThisUser;
		[GarroraCacheFlag]
		public bool NotificationsThisUser_CACHED;

		public List<TTicketUpdateNotification> NotificationsThisUser
		{
			get 
			{
				if (!(NotificationsThisUser_CACHED))
				{
					// The list is fetched for whichever user is current at the first read. A later
					// read on the same object returns that cached list even if TContext.Current
					// has changed.
					_NotificationsThisUser = TTicketUpdateNotification.GetList(ID, TContext.Current.UserInfo.UserID , false);
					NotificationsThisUser_CACHED = true;
				}
				return _NotificationsThisUser; 
			}
		}

		public string UnacknowlegedNotificationsThisUserText
		{
			get
			{
				// Both checks read the cached NotificationsThisUser, so only the first call can
				// query. For example, 3 unacknowledged out of 5 gives "(3)", and none gives an
				// empty string.
				bool r = NotificationsThisUser.Exists(o => !o.Acknowledged);
				if (r)
				{
					return "(" + NotificationsThisUser.Count(o=>!o.Acknowledged) + ")";
				}
				else
				{
					return string.Empty;
				}
			}
		}


		#endregion

		#region " updates "
		/// <summary>
		/// The instance overload drops the new update's ID that the static overload returns.
		/// </summary>
		public void CreateUpdate(TTicketUpdate.eUpdateType type, int? contactID=null)
		{
			CreateUpdate(this.ID, type, contactID);
		}
		public static int CreateUpdate(int ticketID,TTicketUpdate.eUpdateType type, int? contactID = null)
		{
			// Add is called before the fields are filled, and Update saves the record. The
			// returned ID is read only after Update. A null contactID leaves ContactID as
			// TTicketUpdate sets it by default.
			TTicketUpdate ttu = new TTicketUpdate();
			ttu.Add();
			ttu.TicketID = ticketID;
			ttu.UpdateType = type;
			ttu.UpdateDateTime = DateTime.Now;
			if (contactID != null)
			{
				ttu.ContactID = contactID.Value;
			}
			
			ttu.Update();
			return ttu.ID;
		}

		private List<TTicketUpdate> _Updates;
		[GarroraCacheFlag]
		public bool Updates_CACHED;
		public List<TTicketUpdate> Updates
		{
			get
			{
				if (!(Updates_CACHED))
				{
					// Updates added later through CreateUpdate do not appear here until
					// Updates_CACHED is cleared, because the cached list is not refreshed.
					_Updates = TTicketUpdate.GetList(ID);
					Updates_CACHED = true;
				}
				return _Updates;
			}
		}
		#endregion

		#region columns

		private int _TypeClassificationID;
		public int TypeClassificationID
		{
			get { return _TypeClassificationID; }
			set
			{
				if (propertyChangeChecks(this, _TypeClassificationID, value, MethodBase.GetCurrentMethod().Name))
				{
					_TypeClassificationID = value;
					// Clearing the flag makes the next read of TypeClassification load the record
					// for the new ID.
					TypeClassification_CACHED = false;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		private int _StatusClassificationID;
		public int StatusClassificationID
		{
			get { return _StatusClassificationID; }
			set
			{
				if (propertyChangeChecks(this, _StatusClassificationID, value, MethodBase.GetCurrentMethod().Name))
				{
					_StatusClassificationID = value;
					// The flag is cleared before the switch, so StatusClassification reloads with
					// the new ID at once. For example, a status whose Description is "Complete"
					// sets ClosedDate to now and CompletedByID to the current user. Any other
					// status clears both. So does an ID with no record, because the getter then
					// returns null and Description becomes null.
					StatusClassification_CACHED = false;
					{
						switch (StatusClassification?.Description)
						{
							case "Complete":
								ClosedDate = DateTime.Now;
								CompletedByID = TContext.Current.UserInfo.UserID;
								break;
							default:
								ClosedDate = null;
								CompletedByID = 0;
								break;
						}
					}
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		private int _ResolutionClassificationID;
		public int ResolutionClassificationID
		{
			get { return _ResolutionClassificationID; }
			set
			{
				if (propertyChangeChecks(this, _ResolutionClassificationID, value, MethodBase.GetCurrentMethod().Name))
				{
					_ResolutionClassificationID = value;
					ResolutionClassification_CACHED = false;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		private int _TeamClassificationID;
		public int TeamClassificationID
		{
			get { return _TeamClassificationID; }
			set
			{
				if (propertyChangeChecks(this, _TeamClassificationID, value, MethodBase.GetCurrentMethod().Name))
				{
					_TeamClassificationID = value;
					TeamClassification_CACHED = false;
					{
						// The switch compares the status description with "Complete", which keeps
						// or sets ClosedDate, or clears it otherwise. Because the default
						// constructor sets a team, a new ticket may have ClosedDate set or
						// cleared before any status is chosen.
						switch (StatusClassification?.Description)
						{
							case "Complete":
								// The ?? operator keeps an earlier close time, so a team change
								// does not move it. Unlike the status setter, this one leaves
								// CompletedByID untouched.
								ClosedDate = ClosedDate ?? DateTime.Now;
								break;
							default:
								ClosedDate = null;
								break;
						}
					}
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		private int _PriorityClassificationID;
		public int PriorityClassificationID
		{
			get { return _PriorityClassificationID; }
			set
			{
				if (propertyChangeChecks(this, _PriorityClassificationID, value, MethodBase.GetCurrentMethod().Name))
				{
					_PriorityClassificationID = value;
					PriorityClassification_CACHED = false;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// The string properties below turn a missing classification into an empty string, so
		/// report columns never see null.
		/// </summary>
		[GarroraReportOptions(true, false, "Status")]
		public string StatusDescription
		{
			get
			{
				if (StatusClassification != null)
					return StatusClassification.Description;
				else
					return "";
			}
		}

		[GarroraReportOptions(true, false, "Resolution Type")]
		public string ResolutionDescription
		{
			get
			{
				if (ResolutionClassification != null)
					return ResolutionClassification.Description;
				else
					return "";
			}
		}

		[GarroraReportOptions(true, false, "Type")]
		public string TypeDescription
		{
			get
			{
				if (TypeClassification != null)
					return TypeClassification.Description;
				else
					return "";
			}
		}

		[GarroraReportOptions(true, false, "Team")]
		public string TeamDescription
		{
			get
			{
				if (TeamClassification != null)
					return TeamClassification.Description;
				else
					return "";
			}
		}

		[GarroraReportOptions(true, true, "Priority")]
		public string PriorityString
		{
			get
			{
				if (PriorityClassification != null)
					return PriorityClassification.Description;
				else
					return "";
			}
		}

		/// <summary>
		/// The five classification caches below share one pattern. Clearing the field before the
		/// read means a failed load cannot leave the previous object behind. A
		/// RecordNotFoundException is swallowed and the flag is still set, so a missing record
		/// stays cached as null and is not looked up again. Unlike the company and contact lookups,
		/// there is no ID &gt; 0 guard here, so an ID of 0 is also looked up.
		/// </summary>
		TClassification _StatusClassification;
		[GarroraCacheFlag()]
		public bool StatusClassification_CACHED = false;
		public TClassification StatusClassification
		{
			get
			{
				if (!StatusClassification_CACHED)
				{
					_StatusClassification = null;
					try
					{
						this._StatusClassification = new TClassification(_StatusClassificationID, eReadOptions.Archived);
					}
					catch (Core.Exceptions.RecordNotFoundException)
					{ }
					StatusClassification_CACHED = true;
				}
				return _StatusClassification;
			}
			// The setter replaces the cached object without touching _StatusClassificationID.
			// Saving writes the ID column, so the object and the ID can differ until the ID is
			// set.
			set
			{
				_StatusClassification = value;
				StatusClassification_CACHED = true;
			}
		}
		TClassification _ResolutionClassification;

		[GarroraCacheFlag()]
		public bool ResolutionClassification_CACHED = false;
		public TClassification ResolutionClassification
		{
			get
			{
				if (!ResolutionClassification_CACHED)
				{
					_ResolutionClassification = null;
					try
					{
						this._ResolutionClassification = new TClassification(_ResolutionClassificationID, eReadOptions.Archived);
					}
					catch (Core.Exceptions.RecordNotFoundException)
					{ }
					ResolutionClassification_CACHED = true;
				}
				return _ResolutionClassification;
			}
			set
			{
				_ResolutionClassification = value;
				ResolutionClassification_CACHED = true;
			}
		}
		TClassification _TypeClassification;

		[GarroraCacheFlag()]
		public bool TypeClassification_CACHED = false;
		public TClassification TypeClassification
		{
			get
			{
				if (!TypeClassification_CACHED)
				{
					_TypeClassification = null;
					try
					{
						this._TypeClassification = new TClassification(_TypeClassificationID, eReadOptions.Archived);
					}
					catch (Core.Exceptions.RecordNotFoundException)
					{ }
					TypeClassification_CACHED = true;
				}
				return _TypeClassification;
			}
			set
			{
				_TypeClassification = value;
				TypeClassification_CACHED = true;
			}
		}
		TClassification _TeamClassification;
		[GarroraCacheFlag()]
		public bool TeamClassification_CACHED = false;
		public TClassification TeamClassification
		{
			get
			{
				if (!TeamClassification_CACHED)
				{
					_TeamClassification = null;
					try
					{
						this._TeamClassification = new TClassification(_TeamClassificationID, eReadOptions.Archived);
					}
					catch (Core.Exceptions.RecordNotFoundException)
					{ }
					TeamClassification_CACHED = true;
				}
				return _TeamClassification;
			}
			set
			{
				_TeamClassification = value;
				TeamClassification_CACHED = true;
			}
		}
		TClassification _PriorityClassification;
		[GarroraCacheFlag()]
		public bool PriorityClassification_CACHED = false;
		public TClassification PriorityClassification
		{
			get
			{
				if (!PriorityClassification_CACHED)
				{
					_PriorityClassification = null;
					try
					{
						this._PriorityClassification = new TClassification(_PriorityClassificationID, eReadOptions.Archived);
					}
					catch (Core.Exceptions.RecordNotFoundException)
					{ }
					PriorityClassification_CACHED = true;
				}
				return _PriorityClassification;
			}
			set
			{
				_PriorityClassification = value;
				PriorityClassification_CACHED = true;
			}
		}

		/// <summary>
		/// Description, Resolution and TicketNumber pass literal names to propertyChangeChecks. The
		/// classification setters pass the accessor name instead.
		/// </summary>
		private string _Description;
		[GarroraReportOptions(true, true, "Description")]
		public string Description
		{
			get { return _Description; }
			set
			{
				if (propertyChangeChecks(this, _Description, value, "Description"))
				{
					_Description = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		private string _Resolution;
		[GarroraReportOptions(true, true, "Resolution")]
		public string Resolution
		{
			get { return _Resolution; }
			set
			{
				if (propertyChangeChecks(this, _Resolution, value, "Resolution"))
				{
					_Resolution = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		private int _TicketNumber;
		[GarroraReportOptions(true, true, "Ticket Number")]
		public int TicketNumber
		{
			get { return _TicketNumber; }
			set
			{
				if (propertyChangeChecks(this, _TicketNumber, value, "TicketNumber"))
				{
					_TicketNumber = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		private int _ReporterUserID;
		public int ReporterUserID
		{
			get { return _ReporterUserID; }
			set
			{
				if (propertyChangeChecks(this, _ReporterUserID, value, "ReporterUserID"))
				{
					_ReporterUserID = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		private int _AssignedUserID;
		public int AssignedUserID
		{
			get { return _AssignedUserID; }
			set
			{
				if (propertyChangeChecks(this, _AssignedUserID, value, "AssignedUserID"))
				{
					_AssignedUserID = value;
					// The object is nulled here as well as the flag. The AssignedUser getter only
					// caches when the ID is positive, so setting 0 makes it return null rather
					// than the previous user.
					_AssignedUser = null;
					Assigneduser_CACHED = false;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}


		private int _CompletedByID;
		public int CompletedByID
		{
			get { return _CompletedByID; }
			set
			{
				if (propertyChangeChecks(this, _CompletedByID, value, "CompletedByID"))
				{
					_CompletedByID = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		private bool _MissingKB;
		public bool MissingKB
		{
			get { return _MissingKB; }
			set
			{
				if (propertyChangeChecks(this, _MissingKB, value, "MissingKB"))
				{
					_MissingKB = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		private bool _MissingWiki;
		public bool MissingWiki
		{
			get { return _MissingWiki; }
			set
			{
				if (propertyChangeChecks(this, _MissingWiki, value, "MissingWiki"))
				{
					_MissingWiki = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		private bool _BugFromUpdate;
		public bool BugFromUpdate
		{
			get { return _BugFromUpdate; }
			set
			{
				if (propertyChangeChecks(this, _BugFromUpdate, value, "BugFromUpdate"))
				{
					_BugFromUpdate = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		private TUser _AssignedUser;
		[GarroraCacheFlag()]
		public bool Assigneduser_CACHED = false;
		public TUser AssignedUser
		{
			get
			{
				// When AssignedUserID is 0 or less, the flag stays false and the getter returns
				// the held field, so the ID check runs again on every read. Exceptions from the
				// TUser constructor are not caught here.
				if (!(Assigneduser_CACHED))
				{
					if (AssignedUserID > 0)
					{
						this._AssignedUser = new TUser(this._AssignedUserID, eReadOptions.Any_USE_WITH_CARE);
						Assigneduser_CACHED = true;
					}
				}
				return _AssignedUser;
			}
		}

		public string AssignedUserName
		{
			get
			{
				// Each access to AssignedUser goes through the caching getter, so at most one
				// TUser load happens per cache fill.
				if (AssignedUser != null)
					return AssignedUser.UserName;
				else
					return "Unassigned";
			}
		}

		private TUser _ReportedUser;
		[GarroraCacheFlag()]
		public bool Reporteduser_CACHED = false;
		public TUser ReporterUser
		{
			get
			{
				if (!(Reporteduser_CACHED))
				{
					// This is the same pattern as AssignedUser. Nothing is loaded or cached until
					// ReporterUserID is positive.
					if (ReporterUserID > 0)
					{
						this._ReportedUser = new TUser(this._ReporterUserID, eReadOptions.Any_USE_WITH_CARE);
						Reporteduser_CACHED = true;
					}
				}
				return _ReportedUser;
			}
		}

		public string ReporterUserName
		{
			get
			{
				if (ReporterUser != null)
					return ReporterUser.UserName;
				else
					return "Unassigned";
			}
		}
		private int _ProductID;
		public int ProductID
		{
			get { return _ProductID; }
			set
			{
				if (propertyChangeChecks(this, _ProductID, value, "ProductID"))
				{
					_ProductID = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		TTicketProduct _TicketProduct;
		[GarroraCacheFlag()]
		public bool TicketProduct_CACHED = false;
		public TTicketProduct TicketProduct
		{
			get
			{
				if (!TicketProduct_CACHED)
				{
					_TicketProduct = null;
					// A ProductID of 0 or less skips the query and caches null, as does a product
					// that is not found. ProductName then yields an empty string.
					if (ProductID > 0)
					{
						try
						{
							this._TicketProduct = new TTicketProduct(ProductID, eReadOptions.Archived);
						}
						catch (Core.Exceptions.RecordNotFoundException)
						{ }
					}
					TicketProduct_CACHED = true;
				}
				return _TicketProduct;
			}
		}
		[GarroraReportOptions(true, true, "Product")]
		public string ProductName
		{
			get
			{
				if (TicketProduct != null)
				{
					return TicketProduct.DisplayName;
				}
				else
				{
					return string.Empty;
				}
			}
		}

		private DateTime? _CallDate;
		[GarroraReportOptions(true, true, "Call Date/Time")]
		public DateTime? CallDate
		{
			get { return _CallDate; }
			set
			{
				if (propertyChangeChecks(this, _CallDate, value, "CallDate"))
				{
					_CallDate = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		private DateTime? _ClosedDate;
		[GarroraReportOptions(true, true, "Closed Date/Time")]
		public DateTime? ClosedDate
		{
			get { return _ClosedDate; }
			set
			{
				if (propertyChangeChecks(this, _ClosedDate, value, "ClosedDate"))
				{
					_ClosedDate = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		private int _ProductComponentID;
		public int ProductComponentID
		{
			get { return _ProductComponentID; }
			set
			{
				if (propertyChangeChecks(this, _ProductComponentID, value, "ProductComponentID"))
				{
					_ProductComponentID = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		private int _CompanyID;
		public int CompanyID
		{
			get { return _CompanyID; }
			set
			{
				if (propertyChangeChecks(this, _CompanyID, value, "CompanyID"))
				{
					_CompanyID = value;
					// Only the flag is reset. The Company getter nulls its field itself before
					// reloading.
					Company_CACHED = false;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		[GarroraReportOptions(true, true, "Customer")]
		public string CompanyName
		{
			get
			{
				if (Company != null)
				{
					return Company.DisplayName;
				}
				else
				{
					return string.Empty;
				}
			}
		}

		TCompany _Company;
		[GarroraCacheFlag()]
		public bool Company_CACHED = false;
		public TCompany Company
		{
			get
			{
				if (!Company_CACHED)
				{
					_Company = null;
					// As with the product, a non-positive ID or a missing record leaves null
					// cached, and CompanyName yields an empty string.
					if (CompanyID > 0)
					{
						try
						{
							this._Company = new TCompany(CompanyID, eReadOptions.Archived);
						}
						catch (Core.Exceptions.RecordNotFoundException)
						{ }
					}
					Company_CACHED = true;
				}
				return _Company;
			}
		}

		private int _ContactID;
		public int ContactID
		{
			get { return _ContactID; }
			set
			{
				if (propertyChangeChecks(this, _ContactID, value, "ContactID"))
				{
					_ContactID = value;
					Contact_CACHED = false;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		[GarroraReportOptions(true, true, "Contact")]
		public string ContactName
		{
			get
			{
				if (Contact != null)
				{
					return Contact.DisplayName;
				}
				else
				{
					return string.Empty;
				}
			}
		}

		TContact _Contact;
		[GarroraCacheFlag()]
		public bool Contact_CACHED = false;
		public TContact Contact
		{
			get
			{
				if (!Contact_CACHED)
				{
					_Contact = null;
					// A ContactID of 0 or less means no contact, and no lookup is made.
					if (ContactID > 0)
					{
						try
						{
							this._Contact = new TContact(ContactID, eReadOptions.Archived);
						}
						catch (Core.Exceptions.RecordNotFoundException)
						{ }
					}
					Contact_CACHED = true;
				}
				return _Contact;
			}
		}

		private int _TelContactItemID;
		public int TelContactItemID
		{
			get { return _TelContactItemID; }
			set
			{
				if (propertyChangeChecks(this, _TelContactItemID, value, "TelContactItemID"))
				{
					_TelContactItemID = value;
					TelContactItem_CACHED = false;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		private int _EmailContactItemID;
		public int EmailContactItemID
		{
			get { return _EmailContactItemID; }
			set
			{
				if (propertyChangeChecks(this, _EmailContactItemID, value, "EmailContactItemID"))
				{
					_EmailContactItemID = value;
					EmailContactItem_CACHED = false;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		TContactItem _EmailContactItem;
		[GarroraCacheFlag()]
		public bool EmailContactItem_CACHED = false;
		public TContactItem EmailContactItem
		{
			get
			{
				if (!EmailContactItem_CACHED)
				{
					_EmailContactItem = null;
					// Email and telephone items are read with the same rule: a positive ID is
					// needed, and a not-found record is cached as null. The EmailAddress and
					// TelephoneNumber properties then fall back to an empty string.
					if (EmailContactItemID > 0)
					{
						try
						{
							this._EmailContactItem = new TContactItem(EmailContactItemID, eReadOptions.Archived);
						}
						catch (Core.Exceptions.RecordNotFoundException)
						{ }
					}
					EmailContactItem_CACHED = true;
				}
				return _EmailContactItem;
			}
		}

		[GarroraReportOptions(true, true, "Tel No")]
		public string TelephoneNumber
		{
			get
			{
				// Value is the stored contact item text, returned as it stands.
				if (TelContactItem != null)
				{
					return TelContactItem.Value;
				}
				else
				{
					return string.Empty;
				}
			}
		}

		[GarroraReportOptions(true, true, "Email")]
		public string EmailAddress
		{
			get
			{
				if (EmailContactItem != null)
				{
					return EmailContactItem.Value;
				}
				else
				{
					return string.Empty;
				}
			}
		}

		TContactItem _TelContactItem;
		[GarroraCacheFlag()]
		public bool TelContactItem_CACHED = false;
		public TContactItem TelContactItem
		{
			get
			{
				if (!TelContactItem_CACHED)
				{
					_TelContactItem = null;
					if (TelContactItemID > 0)
					{
						try
						{
							this._TelContactItem = new TContactItem(TelContactItemID, eReadOptions.Archived);
						}
						catch (Core.Exceptions.RecordNotFoundException)
						{ }
					}
					TelContactItem_CACHED = true;
				}
				return _TelContactItem;
			}
		}

		public bool TriggerReminderCalc=false;

		#endregion

        #region Constructors
		public TTicket()
			: this(-1, eReadOptions.none)
		{
            // The team is set through the property, not the field. It therefore passes through the
            // change checks and the ClosedDate switch, and GetListSQL triggers that for every row
            // it reads before LoadData overwrites the fields.
            this.TeamClassificationID = Settings.Tickets.DefaultTeam;
		}
		#endregion

		#region get / get specific
		/// <summary>
		/// Load an object from the database
		/// </summary>
		/// <param name="ItemID">
		/// The primary key of the item to load from the database
		/// </param>
		/// <param name="opt"></param>
		public TTicket(int ItemID, eReadOptions opt)
			: base(ItemID, opt)
		{
			//Constructor for TTicket 
			this.UseLockingForThisObject = false;
			// The table name must be set before ReadDatabase, which reads this object's row. IDs
			// of 0 or less build an empty ticket with no query.
			this._databaseTableName = DatabaseTableName;
			if (ItemID > 0)
			{
				ReadDatabase();
			}
		}

		/// <summary>
		/// Returns the next free ticket number
		/// </summary>
		public int GetNextTicketNumber()
		{
			int next;
			try
			{
				// The highest number counts all rows, including deleted and archived ones, and
				// the result is that value plus one. For example, a highest of 41 gives 42. An
				// empty result gives 1, because next falls back to 0. Exceptions are passed on.
				int? highest = Sql.ExecuteGetFirstValue(Sql.Format("select max(TicketNumber) from Ticket WHERE 1=1 "));
				if (highest.HasValue)
				{
					next = highest.Value;
				}
				else
				{
					next = 0;
				}
			}
			catch
			{
				throw;
			}
			return next + 1;
		}

        /// <summary>
		/// Used by GetSearchList
		/// </summary>
		public static List<TSuperBase> GetSearchListSQL(string SQL)
		{
			List<TSuperBase> ret = new List<TSuperBase>();
			// Each ticket is returned as its base type so search results from different object
			// types can be combined in one list.
			List<TTicket> Tickets = GetListSQL(SQL, false);
            foreach (TTicket o in Tickets)
            {
                ret.Add(o);
            }
            return ret;
        }



		/// <summary>
		/// Returns a complete collection of objects
		/// </summary>
		public static List<TTicket> GetList()
		{
			// Sql.Format fills {0} with the table name and expands the other placeholders before
			// the query runs.
			return GetListSQL(Sql.Format("select * from {0} where 1=1 {!dad} ", DatabaseTableName), false);
		}
        public static List<TTicket> GetArchivedAndDeleted()
        {
            // This returns only rows whose archived or deleted flag is true, the opposite of the
            // filtering in GetList.
            return GetListSQL(Sql.Format("select {0}.* FROM {0} WHERE [archived]={true} OR [deleted]={true}", DatabaseTableName), false);
        }
		/// <summary>
		/// Returns a collection of objects with the supplied sql criteria
		/// </summary>
		private static List<TTicket> GetListSQL(string SQL, bool preloadAccountManager)
		{
			List<TTicket> ret = new List<TTicket>();
			TTicket item = new TTicket();
			// dC starts as an empty container. If GetListStart throws, the finally block still has
			// a value to pass to GetListEnd.
			TSuperBase.DbContainer dC = new TSuperBase.DbContainer();
			// A limit of -1 disables the early break, so every row the reader returns is loaded.
			int recordLimit = -1;
			try
			{
                dC = TSuperBase.GetListStart(SQL);

				// get the record data
				int count = 0;
				while (dC.dataReader.Read())
				{
					count++;
					item = new TTicket();
					item.LoadData(dC.dataReader, false);

					ret.Add(item);

					if ((recordLimit >= 0) && (count >= recordLimit))
						break;
				}
			}
			finally
			{
                // GetListEnd runs whether reading finishes, breaks early or throws, so the reader
                // opened by GetListStart is handed back in every case.
                TSuperBase.GetListEnd(dC);
			}
			return ret;
		}
		#endregion
		public void SetDefaultValues()
		{
		}
		/// <summary>
		/// Both Add overloads call SetDefaultValues after the base Add. Because it has no body,
		/// only the base Add changes state here.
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
		#region Database Routines

		protected override string GetDatabaseTableName
		{
			get { return DatabaseTableName; }
		}
		protected override eDeleteMethod DeleteMethod()
		{
			// Tickets report Archive as their delete method to the base class.
			return eDeleteMethod.Archive;
		}
		public override void Delete()
		{
            // The ticket itself is deleted first, then each child list is fetched by this ticket's
            // ID. Each child has locking switched off before its own Delete, matching the ticket,
            // which turns locking off in its constructor.
            base.Delete();
			// Comments are looked up by ticket ID together with the table name. Reminders, updates
			// and issue links are looked up by ticket ID alone.
			List<TTicketComment> comments = TTicketComment.GetList(this.ID, DatabaseTableName);
			foreach (TTicketComment comm in comments)
			{
				comm.UseLockingForThisObject = false;
				comm.Delete();
			}

			foreach (TTicketReminder t in TTicketReminder.GetList(this.ID))
			{
				t.UseLockingForThisObject = false;
				t.Delete();
			}

            foreach (TTicketUpdate u in TTicketUpdate.GetList(this.ID))
            {
                u.UseLockingForThisObject = false;
                u.Delete();
            }

			foreach (TTicketJIRAIssue i in TTicketJIRAIssue.GetList(this.ID))
            {
				i.UseLockingForThisObject = false;
				i.Delete();
			}
		}



        protected override void UpdateSpecific( bool isDraft, int previousID)
        {
            int vn = this.VersionNumber;
            ArrayList columns = new ArrayList();
            int draftID = 0;

            // The | operator evaluates both operands. The columns are written when something
            // changed, and also every time a draft is saved.
            if (SomethingChanged | isDraft)
            {
                // A number is only assigned while TicketNumber is still 0, which is the first
                // save. Later saves keep the stored number.
                if (TicketNumber == 0)
                {
                    TicketNumber = GetNextTicketNumber();
                }
				// These column names must match the ones LoadDataSpecific reads back. A column
				// added in one place and not the other is either never saved or never loaded.
				columns.Add(new columnInfo("TicketNumber", TicketNumber));
				columns.Add(new columnInfo("ReporterUserID", ReporterUserID));
				columns.Add(new columnInfo("AssignedUserID", AssignedUserID));
				columns.Add(new columnInfo("Description", Description));
				columns.Add(new columnInfo("CompanyID", CompanyID));
				columns.Add(new columnInfo("ContactID", ContactID));
				columns.Add(new columnInfo("CallDate", CallDate));
				columns.Add(new columnInfo("TelContactItemID", TelContactItemID));
				columns.Add(new columnInfo("EmailContactItemID", EmailContactItemID));
				columns.Add(new columnInfo("ProductID", ProductID));
				columns.Add(new columnInfo("StatusClassificationID", StatusClassificationID));
				columns.Add(new columnInfo("TypeClassificationID", TypeClassificationID));
				columns.Add(new columnInfo("ResolutionClassificationID", ResolutionClassificationID));
				columns.Add(new columnInfo("TeamClassificationID", TeamClassificationID));
				columns.Add(new columnInfo("PriorityClassificationID", PriorityClassificationID));
				columns.Add(new columnInfo("Resolution", Resolution));
				columns.Add(new columnInfo("ClosedDate", ClosedDate));
				columns.Add(new columnInfo("ProductComponentID", ProductComponentID));
				columns.Add(new columnInfo("MissingKB", MissingKB));
				columns.Add(new columnInfo("MissingWiki", MissingWiki));
				columns.Add(new columnInfo("CompletedByID", CompletedByID));
				columns.Add(new columnInfo("ZId", ZId));
				columns.Add(new columnInfo("BugFromUpdate", BugFromUpdate));

                try
                {
                    // DoUpdate returns the row ID and updates the version number through ref. Both
                    // are copied back so the next save targets the same row and version.
                    draftID = DoUpdate(columns, ref vn, isDraft);
                    this.VersionNumber = vn;
                    this.ID = draftID;
                }
                catch (Core.Exceptions.GarroraKeyViolation ex1)
                {
                    // For a normal save the key violation is rethrown unchanged. For a draft the
                    // ticket takes a fresh number and the event is logged, but DoUpdate is not
                    // called again in this method, so the new number is only held on the object.
                    if (!isDraft)
                    {
                        throw ex1; // only allow this kind of resolution when SAVING DRAFTS !!!
                    }

                    string original = this.TicketNumber.ToString();
                    this.TicketNumber = GetNextTicketNumber();

                    // if we got this far then an broken InvoiceNumber resolution has taken place
                    TDebug.Write("Non-unique InvoiceNumber Exception");
                    TDebug.Write("   TicketNumber was: [" + original + "], trying [" + this.TicketNumber.ToString() + "].");
                }

            }
			// The SLA instance is saved even when no ticket column changed. Reading the property
			// here may load it through TServiceLevelAgreementInstance.Get.
			if (this.ServiceLevelAgreementInstance != null)
			{
				this.ServiceLevelAgreementInstance.Update();
			}
        }

		protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
		{
			try
			{

				// Fields are assigned directly, bypassing the setters. Loading therefore runs no
				// change checks and no ClosedDate switch, and it does not reset any cache flag.
				this._Description = AssignValue(_Description, dr["Description"]);
				this._TicketNumber = AssignValue(_TicketNumber, dr["TicketNumber"]);
				this._AssignedUserID = AssignValue(_AssignedUserID, dr["AssignedUserID"]);
				this._ReporterUserID = AssignValue(_ReporterUserID, dr["ReporterUserID"]);
				this._CompanyID = AssignValue(_CompanyID, dr["CompanyID"]);
				this._ContactID = AssignValue(_ContactID, dr["ContactID"]);
				this._CallDate = AssignValue(_CallDate, dr["CallDate"]);
				this._TelContactItemID = AssignValue(_TelContactItemID, dr["TelContactItemID"]);
				this._EmailContactItemID = AssignValue(_EmailContactItemID, dr["EmailContactItemID"]);
				this._ProductID = AssignValue(_ProductID, dr["ProductID"]);
				this._StatusClassificationID = AssignValue(_StatusClassificationID, dr["StatusClassificationID"]);
				this._TypeClassificationID = AssignValue(_TypeClassificationID, dr["TypeClassificationID"]);
				this._ResolutionClassificationID = AssignValue(_ResolutionClassificationID, dr["ResolutionClassificationID"]);
				this._TeamClassificationID = AssignValue(_TeamClassificationID, dr["TeamClassificationID"]);
				this._PriorityClassificationID = AssignValue(_PriorityClassificationID, dr["PriorityClassificationID"]);
				this._Resolution = AssignValue(_Resolution, dr["Resolution"]);
				this._ClosedDate = AssignValue(_ClosedDate, dr["ClosedDate"]);
				this._ProductComponentID = AssignValue(_ProductComponentID, dr["ProductComponentID"]);
				this._MissingKB = AssignValue(_MissingKB, dr["MissingKB"]);
				this._MissingWiki = AssignValue(_MissingWiki, dr["MissingWiki"]);
				this._CompletedByID = AssignValue(_CompletedByID, dr["CompletedByID"]);
				this._ZId = AssignValue(_ZId, dr["ZId"]);
				this._BugFromUpdate = AssignValue(_BugFromUpdate, dr["BugFromUpdate"]);
				
			}
			catch (IndexOutOfRangeException e)
			{
				// A missing column stops the load at that point. Fields read before it keep their
				// new values, and the rest keep what they held.
				MissingColumnError(DatabaseTableName, e.Message);
			}
		}
		#endregion

		/// <summary>
		/// Only the three SLA caches are reset here. Classification, user, contact and list caches
		/// keep their values.
		/// </summary>
		public void DeCache()
		{
			SLALinker_CACHED = false;
			ServiceLevelAgreement_CACHED = false;
			SLAInstance_CACHED = false;
			this._SLALinker = null;
			this._ServiceLevelAggreement = null;
			this._SLAInstance = null;
		}

		#region SLA


		public string SLADescriptor
		{
			get
			{
				// For example, a TicketNumber of 42 gives "Ticket #42". A ticket not yet saved
				// shows "Ticket #0".
				return string.Format("{0}", "Ticket #"+TicketNumber.ToString());
			}
		}

		TServiceLevelAgreementInstance _SLAInstance;
		[GarroraCacheFlag()]
		public bool SLAInstance_CACHED = false;
		public TServiceLevelAgreementInstance ServiceLevelAgreementInstance
		{
			get
			{
				if (!SLAInstance_CACHED)
				{
					// The instance is found from this ticket, and a null result is cached like any
					// other value.
					this._SLAInstance = TServiceLevelAgreementInstance.Get(this);
					SLAInstance_CACHED = true;
				}
				return _SLAInstance;
			}
			set
			{
				this._SLAInstance = value;
				SLAInstance_CACHED = true;
			}
		}

		TServiceLevelAgreementLinker _SLALinker;
		[GarroraCacheFlag()]
		public bool SLALinker_CACHED = false;
		public TServiceLevelAgreementLinker SLALinker
		{
			get
			{
				if (!SLALinker_CACHED)
				{
					
					this._SLALinker = TServiceLevelAgreementLinker.Get(this);
					SLALinker_CACHED = true;
				}
				return _SLALinker;
			}
			set
			{
				int originalSLALinker = -1;
				// The new value must not be null, because its SLAID is read before anything else.
				if (propertyChangeChecks(this, originalSLALinker, value.SLAID, "SLALinker"))
				{
					_SLALinker = value;
					SLALinker_CACHED = true;
					// Clearing this flag makes ServiceLevelAgreement reload from the new linker's
					// SLAID on its next read. Marking the linker as changed flags it to be saved.
					ServiceLevelAgreement_CACHED = false;
					_SLALinker.SomethingChanged = true;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		TServiceLevelAgreement _ServiceLevelAggreement;
		[GarroraCacheFlag()]
		public bool ServiceLevelAgreement_CACHED = false;
		public TServiceLevelAgreement ServiceLevelAgreement
		{
			get
			{
				if (!ServiceLevelAgreement_CACHED)
				{
					// Without a linker, the flag stays false and the held field is returned, so
					// the linker check repeats on every read until one exists.
					if (this.SLALinker!=null)
					{
						this._ServiceLevelAggreement = new TServiceLevelAgreement(this.SLALinker.SLAID, eReadOptions.Archived);
						ServiceLevelAgreement_CACHED = true;
					}
				}
				return _ServiceLevelAggreement;
			}
		}

		#endregion
	}
}
