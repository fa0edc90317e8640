/*
 * Loads, edits and saves one call or call-back record, and offers static queries that return lists
 * of them. An instance is filled either by the constructor that reads one ID or by the private
 * reader loop that all the static queries share. In both cases LoadDataSpecific writes the private
 * fields straight from the row, and optional preload columns can also supply plain-text notes or a
 * company name. Every setter passes its change through propertyChangeChecks, most then call
 * afterPropertyChanged, and several raise TriggerReminderCalc. UpdateSpecific writes the columns,
 * saves a changed contact, clears reminders once a call becomes complete, and recalculates
 * call-back reminders when that flag is up. The contact, company, creator and interest links load
 * lazily behind public cache flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using System.Reflection;

using Garrora.Interfaces;
using Alert = System.Windows.Forms.MessageBox;
using Garrora.Attributes;
using Garrora.HTMLParser;

namespace Garrora.Data
{
    /// <summary>
    /// The base classes supply ID, VersionNumber, ReadDatabase, DoUpdate and the add/update/delete
    /// flow that calls the overrides below. The interfaces let notes, links, reminder recalculation
    /// and V2 property-change notifications handle a call without knowing its type.
    /// </summary>
    public class TCall : TBase, IHasNotes, IIsLinkable, Interfaces.ICalculateReminders, Interfaces.IAmAListType, Interfaces.ISupportsPropertyChangeNotificationsV2

    {
        #region CUSTOM INFORMATION FOR THIS DATATYPE

        /// <summary>
        /// Table and display names come from shared metadata keyed by this type and are read once,
        /// when the type initialises. The overrides and many of the static queries use
        /// DatabaseTableName, while the foreign-object queries and the joins name the Call table
        /// literally.
        /// </summary>
        public static String DatabaseTableName = TConst.ObjectMetadata[typeof(TCall)].DatabaseTable;
        public static String FriendlyName = TConst.ObjectMetadata[typeof(TCall)].FriendlyName;
        #endregion

        #region OVERRIDES
        /// <summary>
        /// These overrides pass the static names to base-class code that needs the table and
        /// friendly name for whatever object it is handling.
        /// </summary>
        protected override String GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }
        protected override String GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        #endregion

        /// <summary>
        /// Stored as a number in the InternalCallType column. The literal 1 used in several queries
        /// below is CallBack.
        /// </summary>
        public enum eCallType 
        {
            Call=0, CallBack=1
        }
        /// <summary>
        /// _OriginalCompleteValue and _CompleteAtLoad both take the value of Complete as it is read
        /// in LoadDataSpecific. UpdateSpecific compares each with the current value to detect a
        /// change from false to true. A call created in memory starts with both false.
        /// </summary>
        private bool _OriginalCompleteValue = false;
        /// <summary>
        /// Defaults to Call. The eCallType constructor and LoadDataSpecific write this field
        /// directly, so neither runs a change check or raises TriggerReminderCalc.
        /// </summary>
        private eCallType _InternalCallType = eCallType.Call;

        /// <summary>
        /// Raised by the setters in this class whose values affect reminders, and consumed in
        /// UpdateSpecific, which lowers it and recalculates only for call-backs. Loading writes the
        /// fields directly, so a freshly read call starts with the flag false.
        /// </summary>
        public bool TriggerReminderCalc;

        /// <summary>
        /// Builds an unsaved call. Passing ID -1 makes the main constructor skip the database read.
        /// </summary>
        public TCall(): this(-1, TBase.eReadOptions.none) 
        {
        }
        /// <summary>
        /// Only a positive ID triggers ReadDatabase; 0 or -1 leaves an empty, unsaved object.
        /// _keepHistory is cleared first, so it is already false while the read runs.
        /// </summary>
        public TCall(int ItemID, TBase.eReadOptions opt): base(ItemID, opt)
        {
            _keepHistory = false;
            if (ItemID>0)
            {
                ReadDatabase();
            }
        }

        /// <summary>
        /// Chains to the empty constructor and then sets the type field directly, so no change
        /// check or reminder flag fires. Use this to start a new call-back.
        /// </summary>
        public TCall(eCallType callType): this(-1, TBase.eReadOptions.none)
        {
            _InternalCallType = callType;
        }


        #region PROPERTIES
        private int _IncidentID;
        private int _ContactID;
        private DateTime _CallDateAndTime;
        private String _PrintTemplateTitle;
        private String _CommunicationTemplateTitle;
        private eContactMethod _CommunicationType;
        private bool _Outgoing;
        private int _AssignedContactID;
        private int _TypeClassificationID;
        private bool _Complete;
        private bool _CompleteAtLoad;
        private int _CompanyID;

        /// <summary>
        /// Both anonymisation fields are only persisted here: UpdateSpecific writes them and
        /// LoadDataSpecific reads them back, and no other logic in this class depends on them.
        /// </summary>
        private bool _Anonymised = false;
        private DateTime? _AnonymisedDate = null;

        public bool Anonymised
        {
            get { return _Anonymised; }
            set
            {
                // This is the pattern every simple setter here follows. propertyChangeChecks
                // decides whether the new value counts as a change, and only then is the field
                // written and afterPropertyChanged called. GetCurrentMethod inside a setter
                // reports the accessor name, so afterPropertyChanged receives set_Anonymised here.
                if (propertyChangeChecks(this, _Anonymised, value))
                {
                    _Anonymised = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        public DateTime? AnonymisedDate {
            get { return _AnonymisedDate; }
            set
            {
                if (propertyChangeChecks(this, _AnonymisedDate, value))
                {
                    _AnonymisedDate = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }


        /// <summary>
        /// _ForeignID and _ForeignTable together identify the record this call belongs to. The
        /// foreign-object queries below filter on both columns, and a new call starts with
        /// ForeignID -1.
        /// </summary>
        int _ForeignID = -1;

        public int ForeignID
        {
            get { return _ForeignID; }
            set
            {
                if (propertyChangeChecks(this, _ForeignID, value))
                {
                    _ForeignID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        string _ForeignTable;

        public string ForeignTable
        {
            get { return _ForeignTable; }
            set
            {
                if (propertyChangeChecks(this, _ForeignTable, value))
                {
                    _ForeignTable = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Cache for the plain-text notes. It is filled either by PreloadNotesPlainText from a
        /// joined query or by the getter on first read.
        /// </summary>
        string _PRELOAD_Notes_PlainText = "";
        public string PRELOAD_NOTES_PLAINTEXT
        {

            get
            {
                // An empty cache counts as not loaded, so a call whose notes convert to an empty
                // string re-runs GetPlainText on every read. A preload from a left join with no
                // Note row also leaves an empty string, because DBNull converts to empty, so such
                // a call falls back to this path too.
                if (String.IsNullOrEmpty(_PRELOAD_Notes_PlainText))
                {
                    String returnString = HTMLParser.TParseFunctions.GetPlainText(Notes, TParseFunctions.ePlainTextFormatting.PreserveFormatting);
                    _PRELOAD_Notes_PlainText = returnString;
                    return returnString;
                }
                else
                {
                    return _PRELOAD_Notes_PlainText;
                }
            }
        }


        /// <summary>
        /// PCNProperty gives the label and dropdown spec for editing the stored ID. PCNLookUpValue
        /// names TCompany.DisplayName as the text shown in place of the number.
        /// </summary>
        [PCNProperty(typeof(int), "Company", "CompanyID", DropDownSpec = "CUSTOMER_SELECT_BUTTON")]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TCompany), ValueLookUpPropertyName = "DisplayName")]
        public int CompanyID
        {
            get { return _CompanyID; }
            set
            {
                if (propertyChangeChecks(this, _CompanyID, value))
                {
                    _CompanyID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Changing the assignee raises TriggerReminderCalc. UpdateSpecific also looks up this
        /// contact's user when it dismisses a reminder on completion.
        /// </summary>
        [PCNProperty(typeof(int), "Assigned Staff Member", "AssignedContactID", DropDownSpec = "STAFF_MEMBERS_DROPDOWN")]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TContact), ValueLookUpPropertyName = "DisplayName")]
        public int AssignedContactID
        {
            get { return _AssignedContactID; }
            set
            {
                if (propertyChangeChecks(this, _AssignedContactID, value))
                {
                    _AssignedContactID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    TriggerReminderCalc = true;
                }
            }
        }

        [PCNProperty(typeof(int), "Type", "TypeClassificationID", DropDownSpec = "COMMUNICATION_TYPE_CLASSIFICATION_DROPDOWN")]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TClassification), ValueLookUpPropertyName = "Description")]
        public int TypeClassificationID
        {
            get { return _TypeClassificationID; }
            set
            {
                if (propertyChangeChecks(this, _TypeClassificationID, value))
                {
                    _TypeClassificationID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Setting Complete raises TriggerReminderCalc. UpdateSpecific watches for the change from
        /// false to true to dismiss and delete this call's reminders.
        /// </summary>
        [PCNProperty(typeof(int), "Complete", "Complete", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
        [ObjectTree("Complete", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice| ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public bool Complete
        {
            get { return _Complete; }
            set
            {
                if (propertyChangeChecks(this, _Complete, value))
                {
                    _Complete = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// Returns an empty string when CreatedByUser is null, otherwise the creator's display name
        /// through the cached user.
        /// </summary>
        [GarroraReportOptions(true, false, "Created By")]
        public string CreatedByUserName
        {
            get
            {
                if (CreatedByUser == null)
                {
                    return ("");
                }
                else
                {
                    return CreatedByUser.DisplayName;
                }
            }
        }

        /// <summary>
        /// CreatedByUser builds the user for AddedUserID once and keeps it until
        /// CreatedByUser_CACHED is cleared. The flag is public, so outside code can force a fresh
        /// read.
        /// </summary>
        TUser _CreatedByUser;
        [GarroraCacheFlag]
        public bool CreatedByUser_CACHED;
        public TUser CreatedByUser
        {
            get
            {
                if (!CreatedByUser_CACHED)
                {
                    _CreatedByUser = new TUser(this.AddedUserID, eReadOptions.Any_USE_WITH_CARE);
                    CreatedByUser_CACHED = true;
                }
                return _CreatedByUser;
            }
        }

        /// <summary>
        /// IncidentID is the call's own column. GetRelatedIncidentID prefers a Linker row and only
        /// falls back to the stored value of this column.
        /// </summary>
        public int IncidentID
        {
            get { return _IncidentID; }
            set
            {
                if (propertyChangeChecks(this, _IncidentID, value))
                {
                    _IncidentID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// ContactID can also change through the Contact setter, which writes _ContactID directly
        /// without calling this setter.
        /// </summary>
        public int ContactID
        {
            get { return _ContactID; }
            set
            {
                if (propertyChangeChecks(this, _ContactID, value))
                {
                    _ContactID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Changing the time raises TriggerReminderCalc. It also moves ReminderStartDateTime, which
        /// is derived from this value and saved as ReminderStart.
        /// </summary>
        [PCNProperty(typeof(DateTime), "Call Date/ Time", "CallDateAndTime", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateAndTime)]

        [ObjectTree("Call Date/ Time", "", ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateAndTime)]
        [GarroraReportOptions(true, true, "Date/Time", GarroraReportOptions.eDisplayFormat.DateAndTime)]
        public DateTime CallDateAndTime
        {
            get { return _CallDateAndTime; }
            set
            {
                if (propertyChangeChecks(this, _CallDateAndTime, value))
                {
                    _CallDateAndTime = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    TriggerReminderCalc = true;
                }
            }
        }

        [GarroraReportOptions(true, true, "Print Template Title")]
        public String PrintTemplateTitle
        {
            get { return _PrintTemplateTitle; }
            set
            {
                if (propertyChangeChecks(this, _PrintTemplateTitle, value))
                {
                    _PrintTemplateTitle = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

         [GarroraReportOptions(true, true, "Comms Template Title")]
        public String CommunicationTemplateTitle
        {
            get { return _CommunicationTemplateTitle; }
            set
            {
                if (propertyChangeChecks(this, _CommunicationTemplateTitle, value))
                {
                    _CommunicationTemplateTitle = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Saved as the enum member's name and parsed back case-insensitively on load. Renaming a
        /// member therefore turns rows saved under the old name into Unknown.
        /// </summary>
        [PCNProperty(typeof(eContactMethod), "Communication Type", "CommunicationType", DropDownSpec = "COMMUNICATION_TYPE_CLASSIFICATION_DROPDOWN")]
        [ObjectTree("Communication Type", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice| ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public eContactMethod CommunicationType
        {
            get { return _CommunicationType; }
            set
            {
                if (propertyChangeChecks(this, _CommunicationType, value))
                {
                    _CommunicationType = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        [GarroraReportOptions(true, true)]
        [ObjectTree("Outgoing", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(bool), "Outgoing", "Outgoing", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
        public bool Outgoing
        {
            get { return _Outgoing; }
            set
            {
                if (propertyChangeChecks(this, _Outgoing, value))
                {
                    _Outgoing = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Read-only inverse of Outgoing, with no column and no setter, so changes arrive only
        /// through Outgoing.
        /// </summary>
        [GarroraReportOptions(true, true, "Incoming")]
        [ObjectTree("Incoming", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice| ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNCalculatedProperty(typeof(bool), GarroraReportOptions.eDisplayFormat.None, "Incoming", "Incoming", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
        public bool Incoming
        {
            get { return !this.Outgoing; }
        }

        /// <summary>
        /// Setting the type raises TriggerReminderCalc, but UpdateSpecific only recalculates
        /// reminders when the type is CallBack.
        /// </summary>
        [ObjectTree("Call Type", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice| ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNCalculatedProperty(typeof(eCallType), GarroraReportOptions.eDisplayFormat.None, "Call Type", "CallType", DropDownSpec = "CALL_TYPE_DROPDOWN")]
        [GarroraReportOptions(true, true, "Call Type")]
        public eCallType CallType
        {
            get { return _InternalCallType; }
            set
            {
                if (propertyChangeChecks(this, _InternalCallType, value))
                {
                    _InternalCallType = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    TriggerReminderCalc = true;
                }
            }
        }

  /// <summary>
  /// Reads the classification on every call, with no cache. Any exception from that read makes the
  /// result Unknown.
  /// </summary>
  [GarroraReportOptions(true, true, "Comms Type")]
  [ObjectTree("Comms Type", "", ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string TypeClassificationString
        {
            get
            {
                string returnString = "";
                try {
                    returnString = new TClassification(this._TypeClassificationID, eReadOptions.Archived).Description;
                }
                catch
                {
                    returnString = "Unknown";
                }
                return returnString;
            }
        }


        /// <summary>
        /// Unlike TypeClassificationString, this skips the read for IDs of 0 or below and catches
        /// only RecordNotFoundException, returning &lt;UNKNOWN&gt; in those cases. Other exceptions
        /// reach the caller.
        /// </summary>
        public string CommunicationMethod
        {
            get
            {
                string returnstring = "<UNKNOWN>";
                try
                {
                    if (this._TypeClassificationID > 0)
                    {
                        try
                        {
                            var t = new TClassification(this._TypeClassificationID, eReadOptions.Archived);
                            if (t != null)
                            {
                                returnstring = t.Description;
                            }
                        }
                        catch (Core.Exceptions.RecordNotFoundException nf)
                        {
                        };
                    };
                }
                catch (Core.Exceptions.RecordNotFoundException nf)
                {
                };
                return returnstring;
            }
        }

        /// <summary>
        /// Passes Notes_PlainText through under its own report and object-tree labels.
        /// </summary>
        [GarroraReportOptions(true, true, "Notes")]
        [ObjectTree("Notes", "", ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string Notes_ForReports_PlainText
        {
            get { return  Notes_PlainText; }
        }


        /// <summary>
        /// The assigned contact is read once, and only when the assignee ID is positive; a missing
        /// record is swallowed. The flag is set either way. Changing AssignedContactID does not
        /// clear the flag, so the cached contact stays until AssignedContact_CACHED is reset.
        /// </summary>
        TContact _AssignedContact;
        [GarroraCacheFlag]
        public bool AssignedContact_CACHED;
        [ObjectTree("Assigned Staff Member", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice| ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [ActionRecipient("Assigned Staff Member", IsStaff=true)]
        public TContact AssignedContact
        {
            get
            {
                if (!AssignedContact_CACHED)
                {
                    try
                    {
                        if (_AssignedContactID > 0)
                        {
                            _AssignedContact = new TContact(this._AssignedContactID, eReadOptions.Archived);
                        }
                    }
                    catch (Core.Exceptions.RecordNotFoundException nf)
                    {
                    };
                    AssignedContact_CACHED = true;
                }
                return _AssignedContact;
            }
        }


        /// <summary>
        /// Gives the display name of the assigned staff member, not of Contact. Returns an empty
        /// string when AssignedContact is null.
        /// </summary>
        [GarroraReportOptions(true, true, "Contact")]
        public string AssignContactStirng
        {
            get
            {
                if (AssignedContact != null)
                {
                    return this.AssignedContact.DisplayName;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Looks first for a Linker row whose Table1 is IncidentItem and whose ID2 is this call,
        /// and returns its ID1. With no such row it falls back to the call's own IncidentID column,
        /// and it returns -1 when neither query gives a value. The inner join to Call means link
        /// rows for calls that are not in the table are ignored.
        /// </summary>
        public int GetRelatedIncidentID()
        {
            string SQL=Sql.Format((" select  ID1 from (Linker " +
                                                                      "inner join [Call] on [Call].[ID] = Linker.ID2) where Linker.Table2 = '[Call]' " +
                                                                      "and Linker.Table1='[IncidentItem]' and Linker.ID2 = {0}"),this.ID);

            int? iParentID = Sql.ExecuteGetFirstValue(SQL);
            if (!iParentID.HasValue)
            {
                iParentID = Sql.ExecuteGetFirstValue(Sql.Format(("select [Call].[IncidentID] from [Call] Where [Call].[ID] = {0}"), this.ID));
            }

            if (iParentID.HasValue && iParentID.HasValue)
            {
                return iParentID.Value;
            }
            else
            {
                return -1;
            }

        }

        #region REMINDRS




        #region "Calculated stuff

        /// <summary>
        /// For a set time, the getter subtracts AutoReminderMinutesIfCall minutes. With that at 0,
        /// a call at 14:30 gives a start of 14:30. An unset time, DateTime.MinValue, is returned
        /// unchanged, so this getter always returns a value.
        /// </summary>
        [ObjectTree("Reminder Start Time", "", ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public DateTime? ReminderStartDateTime
        {
            get
            {
                if (this.CallDateAndTime > DateTime.MinValue)
                {
                        Int32 AutoReminderMinutesIfCall = 0;
                        return this.CallDateAndTime.AddMinutes(-AutoReminderMinutesIfCall);
                }
                else
                {
                    return this.CallDateAndTime;
                }
            }
        }

        /// <summary>
        /// Fixed to Call for every instance, so reminder code can tell where the reminder came
        /// from.
        /// </summary>
        public eReminderSource ReminderSource
        {
            get
            {
                return eReminderSource.Call;
            }
        }
        #endregion

        /// <summary>
        /// ReminderDays, ReminderTime and EnableReminders each raise TriggerReminderCalc when
        /// changed, and each is saved as its own column.
        /// </summary>
        int _ReminderDays = 0;
        [ObjectTree("Remind In X Days", "", ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public int ReminderDays
        {
            get { return _ReminderDays; }
            set
            {
                if (propertyChangeChecks(this, _ReminderDays, value))
                {
                    _ReminderDays = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    TriggerReminderCalc = true;
                }
            }
        }

        DateTime _ReminderTime;
        [ObjectTree("Reminder Time", "", ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public DateTime ReminderTime
        {
            get { return _ReminderTime; }
            set
            {
                if (propertyChangeChecks(this, _ReminderTime, value))
                {
                    _ReminderTime = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    TriggerReminderCalc = true;
                }
            }
        }

        bool _EnableReminders;
        [PCNProperty(typeof(bool), "Reminder Enabled", "EnableReminders", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
        [ObjectTree("Reminder Enabled", "", ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public bool EnableReminders
        {
            get { return _EnableReminders; }
            set
            {
                if (propertyChangeChecks(this, _EnableReminders, value))
                {
                    _EnableReminders = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// Setting RemindAllUsers directly does not raise TriggerReminderCalc; the string form
        /// below does.
        /// </summary>
        bool _RemindAllUsers;
        public bool RemindAllUsers
        {
            get { return _RemindAllUsers; }
            set
            {
                if (propertyChangeChecks(this, _RemindAllUsers, value))
                {
                    _RemindAllUsers = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Presents _RemindAllUsers as Y or N.
        /// </summary>
        public String RemindAllUsersString
        {
            get
            {
                if (_RemindAllUsers == true )
                {
                    return "Y";
                }
                else
                {
                    return "N";
                }
            }
            // value.ToUpper throws on null. The change check compares the uppercased value with Y
            // or N for the current state, and only y in either case stores true. So Y sets true,
            // while yes or N store false.
            set {
                value = value.ToUpper();
                string currentString = "N";
                if (this._RemindAllUsers == true)
                {
                    currentString = "Y";
                }
                if (propertyChangeChecks(this,currentString,value))
                {
                    _RemindAllUsers = (value.ToLower() == "y");
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// Interest links for this call, fetched once using this call's ID and table name and kept
        /// until UserObjectInterestLinks_CACHED is cleared.
        /// </summary>
        List<TUserObjectInterestLink> _UserObjectInterestLinks;
        [GarroraCacheFlag]
        public bool UserObjectInterestLinks_CACHED = false;
        public List<TUserObjectInterestLink> UserObjectInterestLinks
        {
            get
            {
                if (!UserObjectInterestLinks_CACHED)
                {
                    _UserObjectInterestLinks = TUserObjectInterestLink.GetList(this.ID, DatabaseTableName, this);
                    UserObjectInterestLinks_CACHED = true;
                }
                return _UserObjectInterestLinks;
            }
        }

        #endregion

        /// <summary>
        /// Unlike the other lazy lookups, this one reads with eReadOptions.Active and does not
        /// check the ID first. A RecordNotFoundException leaves _Contact as it was, and the flag is
        /// set either way.
        /// </summary>
        TContact _Contact;
        [GarroraCacheFlag]
        public bool Contact_CACHED;
        [ObjectTree("Contact", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice| ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [ActionRecipient("Caller")]
        public TContact Contact
        {
            get
            {
                if (!Contact_CACHED)
                {
                    try
                    {
                        _Contact = new TContact(_ContactID, eReadOptions.Active);
                    }
                    catch (Core.Exceptions.RecordNotFoundException nf)
                    {
                    };
                    Contact_CACHED = true;
                }
                return _Contact;
            }
            // Stores the ID, the object and the cache flag together, so the getter returns this
            // object without a read. A null value throws when its ID is read, and no
            // afterPropertyChanged call is made. An unsaved contact assigned here is added by
            // UpdateSpecific.
            set
            {
                if (propertyChangeChecks(this, _ContactID, value.ID))
                {
                    _ContactID = value.ID;
                    _Contact = value;
                    Contact_CACHED = true;
                }
            }
        }
        /// <summary>
        /// The four contact helpers return empty strings when Contact is null. Each goes through
        /// the Contact getter, so whichever runs first may trigger the lazy read.
        /// </summary>
        public string ContactDisplayName
        {
            get
            {
                if (this.Contact != null)
                {
                    return Contact.DisplayName;
                }
                else
                {
                    return "";
                }
            }
        }
        public string ContactTelephone
        {
            get
            {
                if (this.Contact != null)
                {
                    return Contact.Telephone;
                }
                else
                {
                    return "";
                }
            }
        }
        public string ContactEmail
        {
            get
            {
                if (this.Contact != null)
                {
                    return Contact.EmailAddress;
                }
                else
                {
                    return "";
                }
            }
        }
        public string ContactMobile
        {
            get
            {
                if (this.Contact != null)
                {
                    return Contact.Mobile;
                }
                else
                {
                    return "";
                }
            }
        }



        /// <summary>
        /// Preloaded_Company is filled only by PreloadComapny, when a query joins Company. The
        /// Company property loads separately and never reads it.
        /// </summary>
        TCompany _Company;
        public String Preloaded_Company;

        [GarroraCacheFlag]
        public bool Company_CACHED;
        [GarroraReportOptions(true,true,"Company")]
        [ObjectTree("Company", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice| ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TCompany Company
        {
            get
            {
                // _Company is cleared before the read, so an ID of 0 or below, or a missing
                // record, leaves null rather than an object from an earlier load.
                if (!Company_CACHED)
                {
                    _Company = null;
                    try
                    {
                        if (_CompanyID > 0)
                        {
                            _Company = new TCompany(this._CompanyID, eReadOptions.Archived);
                        }
                    }
                    catch (Core.Exceptions.RecordNotFoundException nf)
                    {
                    };
                    Company_CACHED = true;
                }
                return _Company;
            }
            // Like the Contact setter, this stores the ID, the object and the flag together
            // without calling afterPropertyChanged, and a null value throws on value.ID.
            set
            {
                if (propertyChangeChecks(this, _CompanyID, value.ID))
                {
                    _CompanyID = value.ID;
                    _Company = value;
                    Company_CACHED = true;
                }
            }
        }
        public string CompanyName
        {
            get
            {
                if (Company != null)
                {
                    // The ?? turns a company whose DisplayName is null into an empty string.
                    return Company.DisplayName ?? "";
                }
                else
                {
                    return "";
                }
            }
        }
        #endregion

        #region GET Methods
        public void SetDefaultValues()
        {

        }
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
        /// Allows you to find the root object from the call, essentially this searches up the tree from this call to the highest parent
        /// object.
        /// </summary>
        public override TBase Root
        {
        get
        {
            return FindRoot(typeof(TIncidentItem));
        }
        }


        #region GetLists
        /// <summary>
        /// Runs the SQL through the reader loop with no parent and no preloads, then widens each
        /// TCall to TSuperBase for callers that handle search results generically.
        /// </summary>
        public static List<TSuperBase> GetSearchListSQL(String SQL)
        {

            List<TSuperBase> returnList = new List<TSuperBase>();

            List<TCall> theseCalls = GetList(SQL);
            foreach (TCall c in theseCalls)
            {
                returnList.Add(c);
            }
            return returnList;
        }

        /// <summary>
        /// Returns every call row, with no filter beyond the {!dad} token that each query here
        /// appends before formatting.
        /// </summary>
        public static List<TCall> GetList()
        {
            return GetList(Sql.Format(("select * from {0} where 1=1 {!dad}"), TCall.DatabaseTableName), null, false);
        }

        /// <summary>
        /// Filters on the IncidentID column and passes the incident as the parent, so every
        /// returned call has ParentObject set. A null incident throws on incident.ID.
        /// </summary>
        public static List<TCall> GetList(TIncidentItem incident)
        {
            return GetList(Sql.Format("select * from {0} where [IncidentID]={1} {!dad}",TCall.DatabaseTableName, incident.ID), incident, false);
        }


        public static List<TCall> TomsHorribleGetList(String fromDateString, int contactID)
        {
            // Returns call-backs that are not complete and fall at or before fromDateString. That
            // string is spliced into the SQL as it is, so it must already be a date literal for
            // the current database, such as FormatDateAndTime produces. A contactID of 0 or below
            // drops the assignee filter.
            String SQL = "select * from call where InternalCallType=" + ((int)eCallType.CallBack).ToString() + " and (([Call].[CallDateAndTime] <= " + fromDateString + ") AND ([Call].[Complete] = {false} ))" ;
            if (contactID > 0)
            {
                SQL=SQL + " AND AssignedContactID=" + contactID.ToString();
            }
            SQL = SQL + " {!dad}";
            SQL = Sql.Format(SQL);
            return GetList(SQL);
        }

   public static List<TCall> GetListForIncident(int incidentID)
        {
            // Matches on the ForeignTable/ForeignID pair rather than the IncidentID column, so a
            // call linked only through IncidentID is not returned.
            return GetList(Sql.Format(("select * from Call where [ForeignTable]='{0}' and [ForeignID]={1} {!dad}"), TIncidentItem.DatabaseTableName, incidentID));
        }

        public static List<TCall> GetList(string foreignTable, int foreignID)
        {
            // Runs the same query as GetListForForeignObject, taking the arguments in the other
            // order.
            return GetList(Sql.Format(("select * from Call where [ForeignTable]='{0}' and [ForeignID]={1} {!dad}"), foreignTable, foreignID));
        }

        public static List<TCall> GetListForForeignObject(int foreignID, string foreignTable)
        {
            return GetList(Sql.Format("select * from Call where [ForeignTable]='{0}' and [ForeignID]={1} {!dad}", foreignTable, foreignID));
        }



        /// <summary>
        /// On databases other than Access, this left-joins Note rows whose ForeignTable is [Call]
        /// and whose ForeignID is the call's ID, so each call's plain-text notes arrive in the same
        /// query. Access gets a plain select.
        /// </summary>
        public static List<TCall> GetList(Int32 companyID, bool preloadNotes)
        {
            string SQL;
            if (preloadNotes && TContext.Current.DbConfig.DatabaseType!=Core.eDatabaseType.Access)
            {
                SQL = "select {0}.*, Note.Notes_PlainText as [PRELOAD_NOTES_PLAIN] "+
                    " from ({0} left join [Note] on [Note].ForeignID=Call.ID and Note.ForeignTable='[Call]') " +
                    "where  [Call].[CompanyID] = {1} {!dad}";
                SQL = Sql.Format(SQL, true, TCall.DatabaseTableName, TCall.DatabaseTableName, companyID);

            } else {
                SQL = Sql.Format(("select * from {0} where [CompanyID]={1} {!dad}"), TCall.DatabaseTableName, companyID);
                preloadNotes = false; // can't load with notes, as there are columns names that clash
            }
            return GetList(SQL, null, preloadNotes);
        }



        /// <summary>
        /// Same shape as GetList(companyID, preloadNotes), limited to call-backs by writing
        /// (int)eCallType.CallBack, which is 1, into the SQL.
        /// </summary>
        public static List<TCall> GetCallBackList(Int32 companyID, bool preloadNotes)
        {
            String SQL;
            if (preloadNotes && TContext.Current.DbConfig.DatabaseType!=Core.eDatabaseType.Access)
            {
                SQL = "select {0}.*, Note.Notes_PlainText as [PRELOAD_NOTES_PLAIN] " +
                    " from ({0} left join [Note] on [Note].ForeignID=Call.ID and Note.ForeignTable='[Call]') " +
                    "where [Call].[CompanyID] = {1} and [Call].[InternalCallType]=" + ((int)eCallType.CallBack).ToString() + " {!dad}";
                SQL = Sql.Format(SQL, true, TCall.DatabaseTableName, TCall.DatabaseTableName, companyID);

            }
            else {                                
                SQL = Sql.Format(("select * from {0} where [CompanyID]={1} and [InternalCallType]="+((int)eCallType.CallBack).ToString() +" {!dad}"), TCall.DatabaseTableName, companyID);
                preloadNotes = false; // can't load with notes, as there are columns names that clash
            }
            return GetList(SQL, null, preloadNotes);
        }

        /// <summary>
        /// Returns call-backs whose time falls in the range, both ends included. It left-joins
        /// Company so each row carries PRELOAD_CompanyName for PreloadComapny. A null user, or a
        /// user with no contact, returns calls for all assignees.
        /// </summary>
        public static List<TCall> GetCallBackList(DateTime startDate, DateTime endDate, TUser user)
        {
            string startDateString = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);            
            string endDateString = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);
            
            
            string addDAD=Sql.Format(" {!dad}", true, TCall.DatabaseTableName );
            string SQLText = "SELECT Call.*, Company.CompanyName as PRELOAD_CompanyName FROM " + TCall.DatabaseTableName;
            SQLText += " LEFT JOIN Company ON (Company.ID = Call.CompanyID) ";
            SQLText += " WHERE (";
            SQLText = SQLText + "(([CallDateAndTime] >= " + startDateString + ") AND ([CallDateAndTime] <= " + endDateString + ")) ";
            SQLText += "AND ((InternalCallType = 1) )";
            if (user != null && user.Contact != null)
            {
                SQLText = SQLText + "AND ([AssignedContactID] = " + user.Contact.ID.ToString() + ")";
            }
            SQLText += ") ";
            SQLText += addDAD;
            SQLText = Sql.Format(SQLText);
            return GetList(SQLText, null, preLoadNotes: false, preloadCompany: true);
        }



        /// <summary>
        /// Company-scoped version of the range query: both ends included, call-backs only, and no
        /// joins or preloads.
        /// </summary>
        public static List<TCall> GetCallBackList(DateTime startDate, DateTime endDate, int companyID)
        {
            String startDateString = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            String endDateString = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);

            String SQLText = "SELECT * FROM " + TCall.DatabaseTableName;
            SQLText += " WHERE (";
            SQLText = SQLText + "(([CallDateAndTime] >= " + startDateString + ") AND ([CallDateAndTime] <= " + endDateString + ")) ";
            SQLText += "AND ((InternalCallType = 1) )";
            SQLText = SQLText + "AND ([COmpanyID] = " + companyID.ToString() + ")";
            SQLText += ") ";
            SQLText += " {!dad} ";
        
            SQLText = Sql.Format(SQLText);
            return GetList(SQLText);
        }

        /// <summary>
        /// Dates are formatted only when given, and the range filter is added only when both start
        /// and end are set, so a single bound is ignored. ct maps Call to 0 and CallBack to 1.
        /// Asking for Call also restricts the result to completed rows.
        /// </summary>
        public static List<TCall> GetCalls(DateTime? start, DateTime? end, int? ContactID, eCallType callType) 
        {
            String StarDateString = "";
            if (start.HasValue)
            {
                StarDateString = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(start.Value);
            }
            String EndDateString = "";
            if (end.HasValue)
            {
                EndDateString = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(end.Value);
            }
            int ct = callType == eCallType.Call ? 0 : 1; 
            // Non-Access databases get the Note join, the notes preload and newest-first ordering.
            // The Access branch has no join and no ORDER BY.
            if (TContext.Current.DbConfig.DatabaseType != Core.eDatabaseType.Access)
            {
                string SQL = "select {0}.* ,Note.Notes_PlainText as [PRELOAD_NOTES_PLAIN] "+
                    "from ({0} left join [Note]"+
                    "on [Note].ForeignID=Call.ID and Note.ForeignTable='[Call]') " +
                    " where [InternalCallType]={1} ";
                if (ContactID.HasValue)
                {
                    SQL = SQL+ " and [AssignedContactID] = " + ContactID.Value.ToString();
                }
                if (start.HasValue && end.HasValue)
                {
                    SQL = SQL+ " and ([CallDateAndTime] >= " + StarDateString + ") AND ([CallDateAndTime] <= " + EndDateString + ")";
                }
                if (callType == eCallType.Call)
                {
                    SQL += " and [Complete] = {true}";
                }
                SQL += " {!dad}";
                SQL += " order by [CallDateAndTime] desc";
                SQL = Sql.Format(SQL, true, TCall.DatabaseTableName, TCall.DatabaseTableName, ct);
                return TCall.GetList(SQL, null, true);
            }
            else {
                string SQL = "select * from {0}  where [InternalCallType]={1} ";
                if (ContactID.HasValue) 
                {
                    SQL = SQL + " and [AssignedContactID] = " + ContactID.Value.ToString();
                }
                if (start.HasValue && end.HasValue)
                {
                    SQL = SQL + " and ([CallDateAndTime] >= " + StarDateString + ") AND ([CallDateAndTime] <= " + EndDateString + ")";
                }
                if (callType == eCallType.Call)
                {
                    SQL += " and [Complete] = {true}";
                }
                SQL += " {!dad}";
                SQL = Sql.Format(SQL, TCall.DatabaseTableName, ct);
                return TCall.GetList(SQL, null, false);
            }
        }
        /// <summary>
        /// Works like the typed overload but returns both call types and applies no Complete
        /// filter.
        /// </summary>
        public static List<TCall> GetCalls(DateTime? start, DateTime? end, int? ContactID)
        {
            String StarDateString = "";
            if (start.HasValue)
            {
                StarDateString = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(start.Value);
            }
            String EndDateString = "";
            if (end.HasValue)
            {
                EndDateString = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(end.Value);
            }
            if (TContext.Current.DbConfig.DatabaseType != Core.eDatabaseType.Access)
            {
                string SQL = "select {0}.* ,Note.Notes_PlainText as [PRELOAD_NOTES_PLAIN] " +
                    "from ({0} left join [Note]" +
                    "on [Note].ForeignID=Call.ID and Note.ForeignTable='[Call]') " +
                    " where 1=1 ";
                if (ContactID.HasValue)
                {
                    SQL = SQL + " and [AssignedContactID] = " + ContactID.Value.ToString();
                }
                if (start.HasValue && end.HasValue)
                {
                    SQL = SQL + " and ([CallDateAndTime] >= " + StarDateString + ") AND ([CallDateAndTime] <= " + EndDateString + ")";
                }
                SQL += " {!dad}";
                SQL += " order by [CallDateAndTime] desc";
                SQL = Sql.Format(SQL, true, TCall.DatabaseTableName, TCall.DatabaseTableName);
                return TCall.GetList(SQL, null, true);
            }
            else
            {
                string SQL = "select * from {0}  where 1=1 ";
                if (ContactID.HasValue)
                {
                    SQL = SQL + " and [AssignedContactID] = " + ContactID.Value.ToString();
                }
                if (start.HasValue && end.HasValue)
                {
                    SQL = SQL + " and ([CallDateAndTime] >= " + StarDateString + ") AND ([CallDateAndTime] <= " + EndDateString + ")";
                }
                SQL += " {!dad}";
                SQL = Sql.Format(SQL, TCall.DatabaseTableName);
                return TCall.GetList(SQL, null, false);
            }
        }

        /// <summary>
        /// Public entry point for raw SQL, with no parent and no preloads.
        /// </summary>
        public static List<TCall> GetList(string sql)
        {
            return GetList(sql, null, false);
        }

        /// <summary>
        /// This is the reader loop behind every query here. A null reader gives an empty list. Each
        /// row becomes a new TCall filled by LoadData, then the optional preloads read their extra
        /// columns, which must appear in the SELECT or the reader's indexer throws. p_maxRows stays
        /// at -1, so every row is read. GetListEnd runs in finally, which covers both the early
        /// return and any exception.
        /// </summary>
        private static List<TCall> GetList(string sqlText, TIncidentItem parent, bool preLoadNotes, bool preloadCompany=false)
        {
            TCall dataItem = new TCall();
            List<TCall> dataList = new List<TCall>();

            TSuperBase.DbContainer db = new TSuperBase.DbContainer();

            int p_maxRows = -1;
            try
            {
                db = TSuperBase.GetListStart(sqlText);
                if (db.dataReader == null)
                {
                    return dataList;
                }
                Int32 count = 0;
                while (db.dataReader.Read())
                {
                    count++;
                    dataItem = new TCall();
                    dataItem.LoadData(db.dataReader);
                    if (preLoadNotes)
                    {
                        dataItem.PreloadNotesPlainText(db.dataReader);
                    }
                    if (preloadCompany)
                    {
                        dataItem.PreloadComapny(db.dataReader);
                    }


                    dataItem.ParentObject = parent;
                    dataList.Add(dataItem);
                    if ((p_maxRows != -1 && count >= p_maxRows))
                    {
                        break;
                    }
                }
            }
            finally
            {
                TSuperBase.GetListEnd(db);
            }
            return dataList;
        }

        public void PreloadComapny(DbDataReader dr)
        {
            // ToString turns the DBNull from a left join with no company into an empty string.
            Preloaded_Company = dr["PRELOAD_CompanyName"].ToString();
        }

        public void PreloadNotesPlainText(DbDataReader dr)
        {
            _PRELOAD_Notes_PlainText = dr["PRELOAD_NOTES_PLAIN"].ToString();
        }

        #endregion
        #endregion


        #region ADD/UPDATE/DELETE Methods
        override protected eDeleteMethod DeleteMethod()
        {
            // Deleting a call uses the Archive delete method.
            return eDeleteMethod.Archive;
        }


        /// <summary>
        /// The row is written only when SomethingChanged is set or a draft is being saved. DoUpdate
        /// returns the ID, which may be new, and passes back the version number through ref. The
        /// contact save, reminder cleanup and recalculation after that run on every save, and they
        /// rely on the ID set here.
        /// </summary>
        override protected void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList values = new ArrayList();
            Int32 newVersionNumber = this.VersionNumber;
            if (SomethingChanged || isDraft)
            {
                values.Add(new columnInfo("IncidentID", IncidentID));
                values.Add(new columnInfo("ContactID", ContactID));
                values.Add(new columnInfo("CallDateAndTime", CallDateAndTime));
                values.Add(new columnInfo("PrintTemplateTitle", PrintTemplateTitle));
                values.Add(new columnInfo("CommunicationTemplateTitle", CommunicationTemplateTitle));
                // Stored as the member's name, which the Enum.Parse in LoadDataSpecific expects.
                values.Add(new columnInfo("CommunicationType", this.CommunicationType.ToString()));
                values.Add(new columnInfo("Outgoing", Outgoing));
                values.Add(new columnInfo("Complete", Complete));
                values.Add(new columnInfo("TypeClassificationID", TypeClassificationID));

                values.Add(new columnInfo("InternalCallType", _InternalCallType));
                values.Add(new columnInfo("AssignedContactID", AssignedContactID));
                values.Add(new columnInfo("CompanyID", CompanyID));
                values.Add(new columnInfo("EnableReminders", _EnableReminders));
                values.Add(new columnInfo("RemindAllUsers", _RemindAllUsers));
                values.Add(new columnInfo("ReminderDays", _ReminderDays));
                values.Add(new columnInfo("ReminderTime", _ReminderTime));

                values.Add(new columnInfo("ForeignID", this.ForeignID));
                values.Add(new columnInfo("ForeignTable", this.ForeignTable));
                if (ReminderStartDateTime.HasValue)
                {
                    values.Add(new columnInfo("ReminderStart", ReminderStartDateTime));
                }
                else
                {
                    values.Add(new columnInfo("ReminderStart", null));
                }
                values.Add(new columnInfo("Anonymised", this._Anonymised));
                values.Add(new columnInfo("AnonymisedDate", this._AnonymisedDate));

                this.ID = DoUpdate(values, ref newVersionNumber, isDraft);
                

                this.VersionNumber = newVersionNumber;
            }
            // Reading Contact here may trigger its lazy load. A changed contact is added first
            // while its ID is still negative and then updated; a deletion made in memory is
            // carried out afterwards.
            if (Contact != null)
            {
                if (Contact.SomethingChanged)
                {
                    if (Contact.ID < 0)
                    {
                        Contact.Add();
                    }
                    Contact.Update();
                }
                if (Contact.InMemoryDeleted)
                {
                    //Delete Contact
                    Contact.Delete();
                }
            }
            //delete reminder, as task complete
            if (_OriginalCompleteValue == false && this.Complete == true && this.AssignedContact!=null && 
                this._AssignedContact.User!=null)
            {
                // The condition reads AssignedContact before _AssignedContact.User, so the field
                // is loaded by then. This builds the reminder for this call and the assignee's
                // user, and dismisses it only when it has a positive ID.
                var r = new TReminder(DatabaseTableName, ID,this.AssignedContact.User.ID);
                if (r != null && r.ID>0) {
                    r.DoDismiss();
                }
                
            }
            //delete reminder, as task complete
            if (_CompleteAtLoad == false && this.Complete == true)
            {  //remove reminders
                // On the same change from false to true recorded at load, this deletes every
                // reminder row whose foreign ID is this call and whose table is [Call], whatever
                // user it belongs to.
                String SQL = "select * from [reminder] where [foreignid]=";
                int id = this.ID;
                var list = TBase.GetList<TReminder>(Sql.Format(SQL + id.ToString() + " and foreigntable='[Call]' {!dad}"));
                foreach (TReminder r in list)
                {
                    r.Delete();
                }
            }

            // The flag is lowered before recalculating, so it is already clear if recalculation
            // throws. The cast is needed because RecalculateReminders is implemented explicitly.
            if ((this.CallType == eCallType.CallBack && TriggerReminderCalc)) {
                TriggerReminderCalc = false;
                ((Interfaces.ICalculateReminders)this).RecalculateReminders();
            }
        }

        void Interfaces.ICalculateReminders.RecalculateReminders()
        {
            // Recalculates call-back reminders for this call's ID, using the general popup
            // reminder interval setting with its buffer.
            TReminder.CalculateCallBackReminders(null, Settings.General.GeneralPopupRemindersInterval_Including_Buffer, this.ID, true);            

        }
      


        /// <summary>
        /// Fields are written straight from the reader, bypassing the setters, so no change checks
        /// run and TriggerReminderCalc stays down. A missing column raises
        /// IndexOutOfRangeException, which stops loading at that column and reports it through
        /// MissingColumnError; fields after it keep their previous values.
        /// </summary>
        override protected void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                //Load data from the DataReader
                this._IncidentID = AssignValue(this._IncidentID, dr["IncidentID"]);
                this._ContactID = AssignValue(this._ContactID, dr["ContactID"]);
                this._CallDateAndTime = AssignValue(this._CallDateAndTime, dr["CallDateAndTime"]);
                this._PrintTemplateTitle = AssignValue(this._PrintTemplateTitle, dr["PrintTemplateTitle"]);
                this._CommunicationTemplateTitle = AssignValue(this._CommunicationTemplateTitle, dr["CommunicationTemplateTitle"]);
                // Starting from Unknown means an empty, null or unrecognised name stays Unknown.
                // Enum.Parse throws ArgumentException, or its subclass ArgumentNullException, for
                // those cases.
                this._CommunicationType = eContactMethod.Unknown;
                string sTemp = "";
                sTemp = AssignValue(sTemp, dr["CommunicationType"]);
                try
                {
                    this._CommunicationType = (eContactMethod)Enum.Parse(typeof(eContactMethod), sTemp, true);
                }
                catch (ArgumentException)
                {
                    this._CommunicationType = eContactMethod.Unknown;
                }
                this._Outgoing = AssignValue(this._Outgoing, dr["Outgoing"]);
                this._Complete = AssignValue(this._Complete, dr["Complete"]);
                // Both snapshots of Complete are taken here so UpdateSpecific can detect the
                // change to true.
                this._CompleteAtLoad = _Complete;
                this._OriginalCompleteValue = _Complete;
                this._TypeClassificationID = AssignValue(this._TypeClassificationID, dr["TypeClassificationID"]);

                // The enum is widened to int for AssignValue and cast back. A number with no
                // matching member becomes an undefined eCallType value rather than an error.
                this._InternalCallType = (eCallType)AssignValue(((int)this._InternalCallType), dr["InternalCallType"]);
                
                this._AssignedContactID = AssignValue(this._AssignedContactID, dr["AssignedContactID"]);
                this._CompanyID = AssignValue(this._CompanyID, dr["CompanyID"]);

                this._EnableReminders = AssignValue(this._EnableReminders, dr["EnableReminders"]);
                this._RemindAllUsers = AssignValue(this._RemindAllUsers, dr["RemindAllUsers"]);
                this._ReminderDays = AssignValue(this._ReminderDays, dr["ReminderDays"]);
                this._ReminderTime = AssignValue(this._ReminderTime, dr["ReminderTime"]);
                this._ForeignID = AssignValue(this._ForeignID, dr["ForeignID"]);
                this._ForeignTable = AssignValue(this._ForeignTable, dr["ForeignTable"]);
                this._Anonymised = AssignValue(this._Anonymised, dr["Anonymised"]);
                this._AnonymisedDate = AssignValue(this._AnonymisedDate, dr["AnonymisedDate"]);


                
            }
            catch (IndexOutOfRangeException e)
            {

                MissingColumnError(DatabaseTableName, e.Message);

            };
        }
        #endregion
    }
}
