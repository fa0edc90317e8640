/*
 * Models a certificate reminder: a company, title, type, due date, lead days and time of day, plus
 * an optional container of user interest links and a list of certificates linked through TLinker.
 * Property setters pass through propertyChangeChecks and afterPropertyChanged, and the due date,
 * lead days and enabled setters also raise TriggerReminderCalc. On save, UpdateSpecific writes the
 * interest link container, then any missing certificate links, then this row, then points the
 * container at the final ID, and finally recalculates reminders if the flag is set. GetSubject and
 * GetMessage build notification text that depends on the transport and the container context.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Text;
using Garrora.Interfaces;

namespace Garrora.Data
{
    public class TCertificateReminder : TBase, IHasNotes, Interfaces.IHasCompany,
        IIsLinkable, Interfaces.IHasReminderNotificationDescriptor
    {
        int _CompanyID = 0;
        string _Title = "";
        eCertificateReminderType _ReminderType = eCertificateReminderType.Call;
        DateTime? _ReminderDueDate = null;
        bool _ReminderEnabled = false;
        /// <summary>
        /// DateTime.Parse of a bare time gives today's date at 09:00. Only its TimeOfDay is read
        /// when ReminderStartDateTime is computed, so the date part does not matter there.
        /// </summary>
        DateTime _ReminderTime = DateTime.Parse("09:00:00");
        DateTime _ReminderStartDateTime = DateTime.Today;
        int _UserObjectInterestLinkContainerID = 0;
        int _ReminderDays = 0;

        #region properties
        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }
        /// <summary>
        /// Every setter here follows one pattern. propertyChangeChecks decides whether the
        /// assignment goes ahead, and afterPropertyChanged receives the setter's own method name
        /// from reflection, for example set_CompanyID.
        /// </summary>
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
        public string Title
        {
            get { return _Title; }
            set
            {
                if (propertyChangeChecks(this, _Title, value))
                {
                    _Title = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public eCertificateReminderType ReminderType
        {
            get { return _ReminderType; }
            set
            {
                if (propertyChangeChecks(this, _ReminderType, value))
                {
                    _ReminderType = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public bool ReminderEnabled
        {
            get { return _ReminderEnabled; }
            set
            {
                if (propertyChangeChecks(this, _ReminderEnabled, value))
                {
                    _ReminderEnabled = value;
                    // Turning the reminder on or off marks it for recalculation, and
                    // UpdateSpecific acts on TriggerReminderCalc after the row is written.
                    TriggerReminderCalc = true;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// There is no setter, so every instance reports Certificate as its source.
        /// </summary>
        public eReminderSource ReminderSource { get { return eReminderSource.Certificate; } }
        public DateTime ReminderTime
        {
            get { return _ReminderTime; }
            set
            {
                if (propertyChangeChecks(this, _ReminderTime, value))
                {
                    _ReminderTime = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// Derived from the due date rather than stored: the due date's day, moved back
        /// ReminderDays days, plus ReminderTime's time of day. With ReminderDays 3 and ReminderTime
        /// 09:00, a due date at any time on a given day yields 09:00 three days earlier. The result
        /// is null when there is no due date, and a negative ReminderDays moves the start past the
        /// due date.
        /// </summary>
        public DateTime? ReminderStartDateTime
        {
            get
            {
                if (_ReminderDueDate.HasValue)
                {
                    DateTime remStartDate = _ReminderDueDate.Value;
                    // Dropping the stored time of the due date keeps the result from being shifted
                    // by it, so only ReminderTime sets the hour.
                    remStartDate = remStartDate.Date;
                    remStartDate = remStartDate.AddDays(-_ReminderDays);
                    return remStartDate.AddTicks(ReminderTime.TimeOfDay.Ticks);
                }
                return null;
            }
        }
        public int UserObjectInterestLinkContainerID
        {
            get { return _UserObjectInterestLinkContainerID; }
            set
            {
                if (propertyChangeChecks(this, _UserObjectInterestLinkContainerID, value))
                {
                    _UserObjectInterestLinkContainerID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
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
        public DateTime? ReminderDueDate
        {
            get { return _ReminderDueDate; }
            set
            {
                if (propertyChangeChecks(this, _ReminderDueDate, value))
                {
                    _ReminderDueDate = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    TriggerReminderCalc = true;
                }
            }
        }
        TUserObjectInterestLinkContainer _UserObjectInterestLinkContainer = null;
        [GarroraCacheFlag]
        public bool UserObjectInterestLinkContainer_CACHED = false;
        /// <summary>
        /// Lazy load. While UserObjectInterestLinkContainer_CACHED is false, each get builds a
        /// fresh container. When UserObjectInterestLinkContainerID is above zero it is read by ID
        /// with eReadOptions.Active; otherwise a new empty container is created. Clearing the flag
        /// discards any unsaved container on the next get.
        /// </summary>
        public TUserObjectInterestLinkContainer UserObjectInterestLinkContainer
        {
            get
            {
                if (!UserObjectInterestLinkContainer_CACHED)
                {
                    _UserObjectInterestLinkContainer = null;
                    if (UserObjectInterestLinkContainerID > 0)
                    {
                        _UserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer(UserObjectInterestLinkContainerID, eReadOptions.Active);
                    }
                    else
                    {
                        _UserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer();
                    }

                    // ParentObject ties the container back to this reminder; the setter does the
                    // same for containers assigned from outside.
                    _UserObjectInterestLinkContainer.ParentObject = this;
                    UserObjectInterestLinkContainer_CACHED = true;
                }
                return _UserObjectInterestLinkContainer;
            }
            // The cache flag is not changed here. While the flag is still false, the next get
            // replaces an assigned container with a freshly built one.
            set
            {
                _UserObjectInterestLinkContainer = value;
                _UserObjectInterestLinkContainer.ParentObject = this;
            }
        }
        List<TCertificateData> _LinkedCertificates = null;
        [GarroraCacheFlag]
        public bool LinkedCertificates_CACHED = false;
        /// <summary>
        /// Reads every object linked with reason CertificateReminderToCertificate and casts each to
        /// TCertificateData. LINQ Cast throws InvalidCastException for any element of another type.
        /// The list is reused until LinkedCertificates_CACHED is cleared, which UpdateSpecific does
        /// after creating links.
        /// </summary>
        public List<TCertificateData> LinkedCertificates
        {
            get
            {
                if (!LinkedCertificates_CACHED)
                {
                    _LinkedCertificates = null;
                    var result = TLinker.GetListOfLinkedObjects(this, TLinker.eLinkReason.CertificateReminderToCertificate);
                    _LinkedCertificates = new List<TCertificateData>(result.Cast<TCertificateData>());
                    LinkedCertificates_CACHED = true;
                }
                return _LinkedCertificates;
            }
        }
        /// <summary>
        /// Reads Company.DisplayName, so it triggers the lazy company load. It is empty when
        /// CompanyID is not positive or the company read failed with RecordNotFoundException.
        /// </summary>
        [GarroraReportOptions(true, true, "Company Name")]
        public string CompanyName
        {
            get
            {
                if (Company != null)
                {
                    return Company.DisplayName;
                }
                return string.Empty;
            }
        }
        TCompany _Company = null;
        [GarroraCacheFlag]
        public bool Company_CACHED = false;
        /// <summary>
        /// A CompanyID of zero or less gives null. A RecordNotFoundException is swallowed and the
        /// flag is still set, so a missing company leaves _Company at its previous value, null on
        /// first load. It is not retried until Company_CACHED is cleared.
        /// </summary>
        public TCompany Company
        {
            get
            {
                if (!Company_CACHED)
                {
                    try
                    {
                        if (CompanyID > 0)
                        {
                            _Company = new TCompany(CompanyID, eReadOptions.Any_USE_WITH_CARE);
                        }
                        else
                        {
                            _Company = null;
                        }
                    }
                    catch (Core.Exceptions.RecordNotFoundException)
                    {
                        //it may have got removed (in general data or off of an multirelated sage account card)
                    }
                    Company_CACHED = true;
                }
                return _Company;
            }
        }
        /// <summary>
        /// Raised by the due date, lead days and enabled setters, and by a changed interest link
        /// container in UpdateSpecific. UpdateSpecific clears it when it runs the recalculation.
        /// </summary>
        public bool TriggerReminderCalc = false;

        #endregion

        /// <summary>
        /// Saves the link at once through TLinker Add and Update, apart from this reminder's own
        /// save, and then appends the certificate to the in-memory list. LinkedCertificates_CACHED
        /// is left as it is, so a list that was never loaded is replaced by a fresh TLinker read on
        /// the next LinkedCertificates get.
        /// </summary>
        public TLinker LinkToCertificate(TCertificateData certToLink)
        {
            TLinker linker = new TLinker(this, certToLink, TLinker.eLinkReason.CertificateReminderToCertificate);
            linker.Add();
            linker.Update();
            if (_LinkedCertificates != null)
            {
                _LinkedCertificates.Add(certToLink);
            }
            else
            {
                // With no list yet, a new one is started that holds only this certificate. This
                // lets UpdateSpecific see the certificate even before the getter has run.
                _LinkedCertificates = new List<TCertificateData>();
                _LinkedCertificates.Add(certToLink);
            }
            return linker;
        }

        /// <summary>
        /// Default Constructor for new objects
        /// </summary>
        public TCertificateReminder() : this(-1, eReadOptions.none) { }

        /// <summary>
        /// Constructor for saved objects
        /// </summary>
        /// <param name="ItemID">Required for saved objects.  Use the default constructor for new objects.</param>
        /// <param name="opt">Fetch option.  Specify whether to return data active or archived objects.</param>
        public TCertificateReminder(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            // The table name is set before ReadDatabase so the base read targets this type's
            // table. An ItemID of zero or less, such as the default constructor's -1, skips the
            // read and keeps the field defaults.
            _databaseTableName = DatabaseTableName;
            if (ItemID > 0)
                ReadDatabase();
        }

        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        /// <summary>
        /// Each AssignValue call takes the current field as its fallback. Columns are read in
        /// order, so a missing column raises IndexOutOfRangeException and stops the load there:
        /// earlier fields hold row values and later ones keep what they had. MissingColumnError
        /// then gets the table name and the exception message.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _CompanyID = AssignValue(_CompanyID, dr["CompanyID"]);
                _Title = AssignValue(_Title, dr["Title"]);
                _ReminderDueDate = AssignValue(_ReminderDueDate, dr["ReminderDueDate"]);
                // ReminderType is stored as the enum member's name. The name Call is AssignValue's
                // fallback here, as the current field is for the other columns. If the text
                // matches no member, Enum.TryParse sets _ReminderType to the enum's zero value.
                Enum.TryParse<eCertificateReminderType>(AssignValue(eCertificateReminderType.Call.ToString(), dr["ReminderType"]),
                    out _ReminderType);
                _ReminderEnabled = AssignValue(_ReminderEnabled, dr["ReminderEnabled"]);
                _ReminderTime = AssignValue(_ReminderTime, dr["ReminderTime"]);
                _ReminderStartDateTime = AssignValue(_ReminderStartDateTime, dr["ReminderStartDateTime"]);
                _UserObjectInterestLinkContainerID = AssignValue(_UserObjectInterestLinkContainerID, dr["UserObjectInterestLinkContainerID"]);
                _ReminderDays = AssignValue(_ReminderDays, dr["ReminderDays"]);
            }
            catch (IndexOutOfRangeException ex)
            {
                MissingColumnError(DatabaseTableName, ex.Message);
            }
        }
        /// <summary>
        /// The save runs in a fixed order. The container is written first so its ID can go into
        /// this row. Certificate links come next. The row itself is written only when
        /// SomethingChanged or isDraft. The container's ForeignID is then aligned with the final
        /// ID. Recalculation comes last so it works on saved data.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            // Only a container that was already loaded or assigned is handled here. The field is
            // read directly, so saving never triggers the lazy getter.
            if (_UserObjectInterestLinkContainer != null)
            {
                if (_UserObjectInterestLinkContainer.SomethingChangedDeep)
                {
                    // A changed container also marks the reminder for recalculation, even when no
                    // field of this row changed.
                    TriggerReminderCalc = true;
                    // A container without an ID is inserted first, and the Update below then
                    // writes its foreign key and context.
                    if (_UserObjectInterestLinkContainer.ID <= 0)
                    {
                        _UserObjectInterestLinkContainer.Add();
                    }
                    // For a new reminder this.ID may not be final yet; the block after DoUpdate
                    // corrects ForeignID once it is.
                    _UserObjectInterestLinkContainer.ForeignID = this.ID;
                    _UserObjectInterestLinkContainer.ForeignTable = DatabaseTableName;
                    _UserObjectInterestLinkContainer.ContainerContext =
                        TUserObjectInterestLinkContainer.eContainerContext.Certificate_Reminder;
                    _UserObjectInterestLinkContainer.Update();
                }
                // Assigned straight to the field, bypassing propertyChangeChecks and
                // afterPropertyChanged. The value reaches the database only if the row write below
                // runs.
                _UserObjectInterestLinkContainerID = _UserObjectInterestLinkContainer.ID;
            }

            // Only an in-memory list is compared, whether loaded by the getter or started by
            // LinkToCertificate. A certificate counts as linked when an existing TLinker row for
            // this reminder has ID2 equal to its ID and Table2 equal to the certificate table
            // name.
            if (_LinkedCertificates != null)
            {
                var existingLinks = TLinker.GetList(this);

                bool linkCreated = false;
                foreach (var cert in _LinkedCertificates)
                {
                    if (!existingLinks.Exists(l => l.ID2 == cert.ID && l.Table2 == TCertificateData.DatabaseTableName))
                    {
                        new TLinker(this, cert, TLinker.eLinkReason.CertificateReminderToCertificate);
                        linkCreated = true;
                    }
                }

                // Clearing the flag makes the next LinkedCertificates get reread the links from
                // TLinker instead of reusing this list.
                if (linkCreated)
                {
                    LinkedCertificates_CACHED = false;
                }
            }

            ArrayList columnParameterPairs = new ArrayList();
            int newVersionNumber = VersionNumber;

            // isDraft forces a write even when nothing changed. DoUpdate returns the row's ID and
            // passes back the new version number through the ref argument.
            if (SomethingChanged || isDraft)
            {
                columnParameterPairs.Add(new columnInfo("CompanyID", CompanyID));
                columnParameterPairs.Add(new columnInfo("Title", Title));
                columnParameterPairs.Add(new columnInfo("ReminderDueDate", ReminderDueDate));
                columnParameterPairs.Add(new columnInfo("ReminderType", ReminderType.ToString()));
                columnParameterPairs.Add(new columnInfo("ReminderEnabled", ReminderEnabled));
                columnParameterPairs.Add(new columnInfo("ReminderTime", ReminderTime));
                // The computed ReminderStartDateTime is what gets stored, so the column reflects
                // the due date, lead days and time of day at save time.
                columnParameterPairs.Add(new columnInfo("ReminderStartDateTime", ReminderStartDateTime));
                columnParameterPairs.Add(new columnInfo("UserObjectInterestLinkContainerID", UserObjectInterestLinkContainerID));
                columnParameterPairs.Add(new columnInfo("ReminderDays", ReminderDays));
                ID = DoUpdate(columnParameterPairs, ref newVersionNumber, isDraft);
                VersionNumber = newVersionNumber;
            }

            // Once this record has its ID, the container's foreign key is pointed at it.
            if (_UserObjectInterestLinkContainer != null && _UserObjectInterestLinkContainer.ID > 0 &&
                _UserObjectInterestLinkContainer.ForeignID != ID)
            {
                _UserObjectInterestLinkContainer.ForeignID = ID;
                _UserObjectInterestLinkContainer.Update();
            }

            // When AvoidDoingAdditionalProcessingInUpdateSpecific is set, recalculation is skipped
            // and TriggerReminderCalc stays true, so a later save can still run it. The flag is
            // cleared before the call, so it is already false if RecalculateReminders throws.
            if (TriggerReminderCalc && !AvoidDoingAdditionalProcessingInUpdateSpecific)
            {
                TriggerReminderCalc = false;
                RecalculateReminders(ID);
            }
        }

        /// <summary>
        /// Works from the ID alone, without loading a reminder. It passes the ID and the
        /// GeneralPopupRemindersInterval_Including_Buffer setting to
        /// TReminder.CalculateCertificateReminders.
        /// </summary>
        public static void RecalculateReminders(int ID)
        {
            TReminder.CalculateCertificateReminders(null, Settings.General.GeneralPopupRemindersInterval_Including_Buffer, ID, true);
        }

        /// <summary>
        /// Before the base cancel, cancels each link in an already loaded container that reports
        /// SomethingChangedDeep. The container getter is not used, so nothing is loaded just to be
        /// cancelled.
        /// </summary>
        public override void Cancel()
        {
            if (_UserObjectInterestLinkContainer != null &&
                        _UserObjectInterestLinkContainer.UserObjectInterestLinks != null)
            {
                foreach (TUserObjectInterestLink objInt in _UserObjectInterestLinkContainer.UserObjectInterestLinks)
                {
                    if (objInt.SomethingChangedDeep)
                    {
                        objInt.Cancel();
                    }
                }
            }
            base.Cancel();
        }
        public override void Delete()
        {
            //
            //NOTE: need to delete any child objects if 1)They exist, and 2)They aren't going to be deleted (ie, archived) as part of an entity framework
            //
            if (_UserObjectInterestLinkContainer != null &&
                        _UserObjectInterestLinkContainer.UserObjectInterestLinks != null)
            {
                // Only links in a container already held in the field, and only those reporting
                // SomethingChangedDeep, are deleted here before the base delete.
                foreach (TUserObjectInterestLink objInt in _UserObjectInterestLinkContainer.UserObjectInterestLinks)
                {
                    if (objInt.SomethingChangedDeep)
                    {
                        objInt.Delete();
                    }
                }
            }
            base.Delete();
        }

        /// <summary>
        /// SMS gets no subject, and neither does a call with no container. With a
        /// Certificate_Reminder container the subject names the company; any other context uses
        /// Title. The text "unknown company" covers both a null Company and a null CompanyName.
        /// </summary>
        public string GetSubject(eMessageTransport transportType,
            TUserObjectInterestLinkContainer linkContainer)
        {
            if (transportType == eMessageTransport.SMS)
            {
                return "";
            }
            if (linkContainer != null)
            {
                if (linkContainer.ContainerContext ==
                    TUserObjectInterestLinkContainer.eContainerContext.Certificate_Reminder)
                {
                    return string.Format("Certificate Reminder For {0}",
                        Company?.CompanyName ?? "unknown company");
                }
                else
                {
                    return string.Format("Reminder {0}", Title);
                }
            }
            return "";
        }
        /// <summary>
        /// For SMS with a Certificate_Reminder container, the message is Title when Title is not
        /// empty, and a company line otherwise. Other contexts, or no container, get company lines
        /// with slightly different wording. Any other transport gets an HTML body only in the
        /// Certificate_Reminder context and an empty string otherwise.
        /// </summary>
        public string GetMessage(eMessageTransport transportType,
            TUserObjectInterestLinkContainer linkContainer)
        {
            if (transportType == eMessageTransport.SMS)
            {
                if (linkContainer != null)
                {
                    if (linkContainer.ContainerContext == TUserObjectInterestLinkContainer.eContainerContext.Certificate_Reminder)
                    {
                        if (!string.IsNullOrEmpty(Title))
                        {
                            return Title;
                        }
                        return string.Format("Certificate reminder for {0}", Company?.CompanyName ?? "unknown company");
                    }
                    else
                    {
                        return string.Format("Reminder for {0}", Company?.CompanyName ?? "unknown company");
                    }
                }
                else
                {
                    return string.Format("Reminder for Company {0}", Company?.CompanyName ?? "unknown company");
                }
            }
            else
            {
                var msg = string.Empty;
                if (linkContainer != null && linkContainer.ContainerContext == TUserObjectInterestLinkContainer.eContainerContext.Certificate_Reminder)
                {
                    // The non-SMS body is HTML, so lines are joined with a br tag rather than a
                    // newline character.
                    string newline = "<br />";
                    var sb = new StringBuilder();
                    sb.Append("Certificate reminder for " + (Company?.CompanyName ?? "unknown company"));
                    sb.Append(newline);
                    sb.Append(newline);

                    sb.Append("Reminder Notes");
                    sb.Append(newline);
                    sb.Append(Notes_PlainText);
                    sb.Append(newline);

                    // The certificate section appears only when at least one certificate is
                    // linked. Each CertificateReference goes on its own line, with empty text for
                    // a null reference. Reading LinkedCertificates here can trigger a TLinker
                    // load.
                    if (LinkedCertificates.Count > 0)
                    {
                        sb.Append(newline);
                        sb.Append("The following certificates are due on " + this.ReminderDueDate.Value.ToShortDateString());
                        foreach (var cert in LinkedCertificates)
                        {
                            sb.Append(newline);
                            sb.Append($"{cert.CertificateReference??""}");
                        }
                    }

                    msg = sb.ToString();
                }
                return string.Format("{0}", msg);
            }
        }
        /// <summary>
        /// Compares dates only, so TotalDays is a whole number and the exact tests against 0, -1
        /// and 1 hold. A due date three days ahead gives a timespan of -3 and the text "3 days". A
        /// due date five days back gives 5 and "5 days ago".
        /// </summary>
        public static string GetDueInDays(DateTime dueDate)
        {
            var remDueProgresDisplay = "";
            var remDBDate = dueDate.Date;
            var timespan = DateTime.Today - remDBDate;
            if (timespan.TotalDays == 0)
            {
                remDueProgresDisplay += "Today";
            }
            else if (timespan.TotalDays == -1)
            {
                remDueProgresDisplay += "Tomorrow";
            }
            else if (timespan.TotalDays == 1)
            {
                remDueProgresDisplay += "Yesterday";
            }
            else
            {
                remDueProgresDisplay += Convert.ToInt32(Math.Floor(Math.Abs(timespan.TotalDays))).ToString() + " days";
                if (timespan.TotalDays > 0)
                {
                    remDueProgresDisplay += " ago";
                }
            }

            return remDueProgresDisplay;
        }

        /// <summary>
        /// Both are looked up in TConst.ObjectMetadata for this type when the class is first
        /// initialized. They back the GetDatabaseTableName and GetObjectFriendlyName overrides.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TCertificateReminder)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TCertificateReminder)].FriendlyName;
    }
}
