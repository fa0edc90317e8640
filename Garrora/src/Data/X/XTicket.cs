/*
 * Exposes a ticket as a read-only row for reports and searches: scalar columns, joined related
 * records and values derived from both. LoadDataSpecific copies the ticket's own columns from a
 * DbDataReader by column name, and BuildResultSpecific attaches the joined objects (company,
 * contact, contact items, users, product, component, SLA instance, notifications and JIRA issues).
 * The computed getters then read those loaded members. Missing joins give "", 0, false or null
 * rather than an exception. The notification getters filter by the ambient TContext user on every
 * read, so the same loaded ticket can report different counts and texts for different current
 * users.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Garrora.Search;
using Garrora.ReportClasses;
using System.Data.Common;

namespace Garrora.Data.X
{
    /// <summary>
    /// All properties have private setters, so outside code can only read them. Values arrive
    /// through the two loading overrides near the end of the class.
    /// </summary>
    public class XTicket : XBase
    {
        protected override string GetDatabaseTableName
        {
            // The table name is looked up under typeof(TTicket), not typeof(XTicket), so this read
            // class and TTicket resolve to the same table entry in TConst.ObjectMetadata.
            get { return TConst.ObjectMetadata[typeof(TTicket)].DatabaseTable; }
        }

        public override System.Collections.IList RunReport(Garrora.ReportClasses.TReportTemplate report, String cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
        {
            // Passes every argument through unchanged to the inherited generic RunReport, with
            // XTicket as the type argument.
            return RunReport<XTicket>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }

        public override TSearch GetSearchObject()
        {
            // Builds a fresh TTicketSearch on each call, so callers never share search state.
            return new TTicketSearch();
        }

        /// <summary>
        /// The pipe-separated lists pair columns with values: ForeignID is matched to this ticket's
        /// ID and ForeignTable to the literal "[Ticket]". Only active SLA instances are read, and
        /// the LEFT join keeps tickets that have no SLA instance, leaving this property null.
        /// </summary>
        [XForeignKey("ServiceLevelAgreementInstance", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[Ticket]", eXReadOption.Active, eXJoinType.LEFT)]
        public XServiceLevelAgreementInstance ServiceLevelAgreementInstance { get; private set; }
        [GarroraReportOptions(true, false, "SLA Breached")]
        [XPropertyDependency("ServiceLevelAgreementInstance", "Breached")]
        public bool IsSLABreached
        {
            // A ticket with no SLA instance loaded counts as not breached.
            get { return ServiceLevelAgreementInstance == null ? false : ServiceLevelAgreementInstance.Breached; }
        }

        /// <summary>
        /// Set from the MissingWiki column by LoadDataSpecific.
        /// </summary>
        [XField("MissingWiki")]
        [GarroraReportOptions(true, false, "Missing Wiki")]
        public bool MissingWiki { get; private set; }

        [XField("MissingKB")]
        [GarroraReportOptions(true, false, "Missing KB")]
        public bool MissingKB { get; private set; }

        [GarroraReportOptions(true, false, "Garrora Cover")]
        [XPropertyDependency("Company", "GarroraCoverStatus")]
        public bool GarroraCover
        {
            // True only for the OK and expires30days statuses. Any other status, or a ticket with
            // no company loaded, gives false.
            get { return Company == null ? false : (Company.GarroraCoverStatus == XCompany.eGarroraCoverStatus.OK || Company.GarroraCoverStatus == XCompany.eGarroraCoverStatus.expires30days); }
        }

        /// <summary>
        /// Same OK-or-expiring rule as GarroraCover, applied to ELLATRACoverStatus.
        /// </summary>
        [GarroraReportOptions(true, false, "ELLATRA Cover")]
        [XPropertyDependency("Company", "ELLATRACoverStatus")]
        public bool ELLATRACover
        {
            get { return Company == null ? false : (Company.ELLATRACoverStatus == XCompany.eGarroraCoverStatus.OK || Company.ELLATRACoverStatus == XCompany.eGarroraCoverStatus.expires30days); }
        }

        [GarroraReportOptions(true, false, "VIP")]
        [XPropertyDependency("Company", "VIPStatus")]
        public bool VIP
        {
            // Uses the same eGarroraCoverStatus values as the cover flags: VIP is true only when
            // VIPStatus is OK or expires30days.
            get { return Company == null ? false : (Company.VIPStatus == XCompany.eGarroraCoverStatus.OK || Company.VIPStatus == XCompany.eGarroraCoverStatus.expires30days); }
        }

        [GarroraReportOptions(true, false, "Reporter")]
        [XPropertyDependency("ReporterUser", "DisplayName")]
        [XGroupable()]
        public string ReporterUserUserText
        {
            get
            {
                // Returns "" rather than null when no reporter was joined, so grouping and display
                // see an empty value.
                if (this.ReporterUser != null)
                    return ReporterUser.DisplayName;
                else
                    return "";
            }
        }

        /// <summary>
        /// ActiveAndArchived means an archived user still resolves here, so older tickets keep
        /// their reporter name.
        /// </summary>
        [XForeignKey("User", "ID", "ReporterUserID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public XUser ReporterUser { get; private set; }

        [GarroraReportOptions(true, false, "Assigned")]
        [XPropertyDependency("AssignedUser", "DisplayName")]
        [XGroupable()]
        public string AssignedUserUserText
        {
            get
            {
                if (this.AssignedUser != null)
                    return AssignedUser.DisplayName;
                else
                    return "";
            }
        }

        /// <summary>
        /// Not a column: derived from the joined user. It is 0 when no assigned user was loaded,
        /// and IsUnassignedAndHasComments relies on that 0.
        /// </summary>
        [XPropertyDependency("AssignedUser", "ID")]
        [XGroupable()]
        public int AssignedUserID
        {
            get
            {
                if (AssignedUser != null)
                    return AssignedUser.ID;

                return 0;
            }
        }

        /// <summary>
        /// LEFT join on AssignedUserID, including archived users, so an unassigned ticket still
        /// loads with this property null.
        /// </summary>
        [XForeignKey("User", "ID", "AssignedUserID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public XUser AssignedUser { get; private set; }

        /// <summary>
        /// The result has two meanings. A ticket whose status text is exactly "Complete" gets
        /// ClosedDate minus CallDate, and any other ticket gets the time elapsed from CallDate
        /// until now. For example, an open ticket called at 09:00 and read at 11:30 gives 2:30:00.
        /// </summary>
        [XPropertyDependency("this", "StatusDescription", "ClosedDate", "CallDate")]
        public TimeSpan? Duration
        {
            get
            {
                // Compares the classification's description text, so this branch follows
                // StatusDescription and returns "" when no status classification is loaded.
                if (this.StatusDescription == "Complete")
                {
                    // A complete ticket missing either date yields null rather than an
                    // elapsed-time guess.
                    if ((ClosedDate != null) && (CallDate != null))
                    {
                        return ClosedDate.Value - CallDate.Value;
                    }
                    else
                        return null;
                }
                else
                {
                    if (CallDate != null)
                    {
                        // Uses the local clock at the moment of each read, so repeated reads of an
                        // open ticket grow. A CallDate later than now gives a negative span.
                        return DateTime.Now - CallDate.Value;
                    }
                    else
                        return null;
                }
            }
        }

        /// <summary>
        /// Formats Duration as days, hours and minutes, dropping seconds. A zero-hour part is
        /// omitted: 1 day 0 h 5 min gives "1d 5m", 2 h 7 min gives "2h 7m" and 45 min gives "45m".
        /// Minutes are always shown, even when zero.
        /// </summary>
        [GarroraReportOptions(true, false, "Duration")]
        [XPropertyDependency("this", "Duration")]
        public String DurationFormatted
        {
            get
            {
                if (Duration != null)
                {
                    TimeSpan duration = Duration.Value;
                    // Every branch below overwrites this value, so the initial "" is never
                    // returned.
                    String date = "";
                    if (duration.Days == 0)
                    {
                        if (duration.Hours == 0)
                        {
                            date = duration.Minutes.ToString() + "m";
                        }
                        else
                        {
                            date = duration.Hours.ToString() + "h " + duration.Minutes.ToString() + "m";
                        }
                    }
                    else
                    {
                        // With at least one day, a zero-hour value drops the hours part but still
                        // shows minutes, e.g. "3d 0m".
                        if (duration.Hours == 0)
                        {
                            date = duration.Days.ToString() + "d " + duration.Minutes.ToString() + "m";
                        }
                        else
                        {
                            date = duration.Days.ToString() + "d " + duration.Hours.ToString() + "h " + duration.Minutes.ToString() + "m";
                        }
                    }
                    return date;
                }
                // A null Duration (missing dates) is shown as an empty string.
                return String.Empty;
            }
        }


        [GarroraReportOptions(true, true, "Ticket Number")]
        [XField("TicketNumber")]
        public int TicketNumber { get; private set; }

        [GarroraReportOptions(true, true, "Product")]
        [XPropertyDependency("Product", "Description")]
        [XGroupable()]
        public string ProductName
        {
            get
            {
                if (Product != null)
                    return Product.Description;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Joined on ProductID with archived products included, so ProductName still resolves for
        /// retired products.
        /// </summary>
        [XForeignKey("TicketProduct", "ID", "ProductID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public XTicketProduct Product { get; private set; }

        [GarroraReportOptions(true, true, "Description")]
        [XField("Description")]
        [XGroupable()]
        public string Description { get; private set; }

        [XGroupable()]
        [XPropertyDependency("this", "CallDate")]
        [GarroraReportOptions(true, false, "Call Date - Year")]
        public int? CallDateYear
        {
            get
            {
                if (this.CallDate.HasValue)
                    return this.CallDate.Value.Year;
                else
                    return null;
            }
        }
        [XGroupable()]
        [XPropertyDependency("this", "CallDate")]
        [GarroraReportOptions(true, false, "Call Date - Week No")]
        public int? CallDateWeekNo
        {
            get
            {
                if (this.CallDate.HasValue)
                    return XGenericSummaryReportBase.GetIso8601WeekOfYear(this.CallDate.Value).Week;
                else
                    return null;
            }
        }

        [XGroupable()]
        [GarroraReportOptions(true, true, "Call Date", GarroraReportOptions.eDisplayFormat.DateAndTime)]
        [XField("CallDate")]
        public DateTime? CallDate { get; private set; }

        [XGroupable()]
        [XPropertyDependency("this", "ClosedDate")]
        [GarroraReportOptions(true, false, "Closed Date - Year")]
        public int? ClosedDateYear
        {
            get
            {
                if (this.ClosedDate.HasValue)
                    return this.ClosedDate.Value.Year;
                else
                    return null;
            }
        }

        [XGroupable()]
        [XPropertyDependency("this", "ClosedDate")]
        [GarroraReportOptions(true, false, "Closed Date - Week No")]
        public int? ClosedDateWeekNo
        {
            get
            {
                if (this.ClosedDate.HasValue)
                    return XGenericSummaryReportBase.GetIso8601WeekOfYear(this.ClosedDate.Value).Week;
                else
                    return null;
            }
        }

        [XGroupable()]
        [GarroraReportOptions(true, true, "Closed Date", GarroraReportOptions.eDisplayFormat.DateAndTime)]
        [XField("ClosedDate")]
        public DateTime? ClosedDate { get; private set; }

        [GarroraReportOptions(true, true, "Tel No")]
        [XPropertyDependency("TelContactItem", "Value")]
        public string TelephoneNumber
        {
            get
            {
                if (TelContactItem != null)
                    return TelContactItem.Value;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// TelContactItem and EmailContactItem join the same ContactItem table through different
        /// foreign-key columns.
        /// </summary>
        [XForeignKey("ContactItem", "ID", "TelContactItemID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public XContactItem TelContactItem { get; private set; }

        [GarroraReportOptions(true, true, "Email")]
        [XPropertyDependency("EmailContactItem", "Value")]
        public string Email
        {
            get
            {
                if (EmailContactItem != null)
                    return EmailContactItem.Value;
                else
                    return string.Empty;
            }
        }

        [XForeignKey("ContactItem", "ID", "EmailContactItemID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public XContactItem EmailContactItem { get; private set; }

        /// <summary>
        /// The company join feeds CompanyName and the GarroraCover, ELLATRACover and VIP flags. All
        /// of them treat a missing company as empty or false.
        /// </summary>
        [XForeignKey("Company", "ID", "CompanyID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public XCompany Company { get; private set; }

        [GarroraReportOptions(true, true, "Company Name")]
        [XGroupable()]
        [XPropertyDependency("Company", "DisplayName")]
        public string CompanyName
        {
            get
            {
                if (Company != null)
                    return Company.DisplayName;
                else
                    return "";
            }
        }

        /// <summary>
        /// Contact join on ContactID, archived contacts included, feeding ContactName.
        /// </summary>
        [XForeignKey("Contact", "ID", "ContactID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public XContact Contact { get; private set; }

        [GarroraReportOptions(true, true, "Contact Name")]
        [XGroupable()]
        [XPropertyDependency("Contact", "FullName")]
        public string ContactName
        {
            get
            {
                if (Contact != null)
                    return Contact.FullName;
                else
                    return "";
            }
        }

        /// <summary>
        /// Joins the distinct JIRA references with the inherited MULTIPLE_SEPARATOR. For example,
        /// issues with refs A, B and A give "A", the separator, then "B". Distinct uses default
        /// string equality, so it is case-sensitive.
        /// </summary>
        [GarroraReportOptions(true, true, "JIRA Issues")]
        [XPropertyDependency("JiraIssues", "JiraRef")]
        public string JiraIssuesText
        {
            get
            {
                if (this.JiraIssues == null)
                    return string.Empty;
                return string.Join(MULTIPLE_SEPARATOR,
                    this.JiraIssues.Select(o => o.JiraRef).Distinct());
            }
        }

        /// <summary>
        /// Same distinct references as JiraIssuesText, but as a list. It returns an empty list,
        /// never null, when no issues were loaded.
        /// </summary>
        [GarroraReportOptions(true, true, "JIRA Issues List")]
        [XPropertyDependency("JiraIssues", "JiraRef")]
        public List<string> JiraIssuesList
        {
            get
            {
                if (this.JiraIssues == null)
                    return new List<string>();
                return this.JiraIssues.Select(o => o.JiraRef).Distinct().ToList();
            }
        }

        /// <summary>
        /// Sprints are de-duplicated on their own, so several issues in one sprint show that sprint
        /// once.
        /// </summary>
        [GarroraReportOptions(true, true, "JIRA Sprints")]
        [XPropertyDependency("JiraIssues", "JiraSprint")]
        public string JiraSprintText
        {
            get
            {
                if (this.JiraIssues == null)
                    return string.Empty;
                return string.Join(MULTIPLE_SEPARATOR,
                    this.JiraIssues.Select(o => o.JiraSprint).Distinct());
            }
        }

        [GarroraReportOptions(true, true, "JIRA IssueType")]
        [XPropertyDependency("JiraIssues", "JiraIssueType")]
        public string JiraIssueTypeText
        {
            get
            {
                if (this.JiraIssues == null)
                    return string.Empty;
                return string.Join(MULTIPLE_SEPARATOR,
                    this.JiraIssues.Select(o => o.JiraIssueType).Distinct());
            }
        }

        [GarroraReportOptions(true, true, "JIRA Title")]
        [XPropertyDependency("JiraIssues", "JiraTitle")]
        public string JiraTitleText
        {
            get
            {
                if (this.JiraIssues == null)
                    return string.Empty;
                return string.Join(MULTIPLE_SEPARATOR,
                    this.JiraIssues.Select(o => o.JiraTitle).Distinct());
            }
        }

        /// <summary>
        /// Counts issue rows, not distinct references, so this can exceed the number of entries in
        /// JiraIssuesList. It is null, not 0, when the list was not loaded.
        /// </summary>
        [GarroraReportOptions(true, true, "JIRA Issue Count")]
        [XPropertyDependency("JiraIssues", "ID")]
        public int? JiraIssueCount
        {
            get
            {
                if (this.JiraIssues == null)
                    return null;
                return this.JiraIssues.Count;
            }
        }

        /// <summary>
        /// One-to-many join: rows whose TicketID equals this ticket's ID, active rows only.
        /// </summary>
        [XForeignKey("TicketJiraIssue", "TicketID", "ID", eXReadOption.Active, eXJoinType.LEFT)]
        public List<XTicketJIRAIssue> JiraIssues { get; private set; }

        /// <summary>
        /// The raw classification IDs are stored here. The matching XClassification objects below
        /// are resolved from them.
        /// </summary>
        [XField("StatusClassificationID")]
        public int StatusClassificationID { get; private set; }
        [XField("TypeClassificationID")]
        public int TypeClassificationID { get; private set; }
        [XField("PriorityClassificationID")]
        public int PriorityClassificationID { get; private set; }
        [XField("TeamClassificationID")]
        public int TeamClassificationID { get; private set; }
        [XField("ResolutionClassificationID")]
        public int ResolutionClassificationID { get; private set; }

        /// <summary>
        /// Each of these five classification objects is tied by its attribute to the ID property
        /// named in it. The description getters below return "" when the object is null.
        /// </summary>
        [XPrecachedObjectProperty("StatusClassificationID")]
        public XClassification StatusClassification { get; private set; }
        [XPrecachedObjectProperty("TypeClassificationID")]
        public XClassification TypeClassification { get; private set; }
        [XPrecachedObjectProperty("ResolutionClassificationID")]
        public XClassification ResolutionClassification { get; private set; }
        [XPrecachedObjectProperty("TeamClassificationID")]
        public XClassification TeamClassification { get; private set; }
        [XPrecachedObjectProperty("PriorityClassificationID")]
        public XClassification PriorityClassification { get; private set; }

        /// <summary>
        /// Its exact text decides which branch Duration takes.
        /// </summary>
        [XGroupable()]
        [GarroraReportOptions(true, false, "Status")]
        [XPropertyDependency("this", "StatusClassificationID", "StatusClassification")]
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

        [XGroupable()]
        [GarroraReportOptions(true, false, "Type")]
        [XPropertyDependency("this", "TypeClassificationID", "TypeClassification")]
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

        [XGroupable()]
        [GarroraReportOptions(true, false, "Priority")]
        [XPropertyDependency("this", "PriorityClassificationID", "PriorityClassification")]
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

        [XGroupable()]
        [GarroraReportOptions(true, false, "Team")]
        [XPropertyDependency("this", "TeamClassificationID", "TeamClassification")]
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

        [XGroupable()]
        [GarroraReportOptions(true, false, "Resolution Type")]
        [XPropertyDependency("this", "ResolutionClassificationID", "ResolutionClassification")]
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

        /// <summary>
        /// Free-text resolution column, separate from ResolutionClassification and
        /// ResolutionDescription.
        /// </summary>
        [XField("Resolution")]
        [GarroraReportOptions(true, false, "Resolution")]
        public string Resolution { get; private set; }

        [XPropertyDependency("ProductComponent", "Description")]
        [GarroraReportOptions(true, false, "Component")]
        [XGroupable()]
        public string ComponentDescription
        {
            get
            {
                if (ProductComponent != null)
                    return ProductComponent.Description;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Component join on ProductComponentID, archived components included, feeding
        /// ComponentDescription.
        /// </summary>
        [XForeignKey("TicketProductComponent", "ID", "ProductComponentID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public XTicketProductComponent ProductComponent { get; private set; }

        /// <summary>
        /// Counts every loaded notification, whatever its user, type or acknowledged state.
        /// </summary>
        [XPropertyDependency("Notifications", "ID", "Acknowledged", "UserID", "UpdateType", "TicketUpdateComments")]
        public int NotificationCount
        {
            get
            {
                if (Notifications != null)
                    return Notifications.Count;
                else
                    return 0;
            }
        }


        /// <summary>
        /// Hides a zero count by returning "". Any other value is the count from
        /// UnacknowledgedNotificationCount as text.
        /// </summary>
        [XPropertyDependency("this", "UnacknowledgedNotificationCount")]
        public String UnacknowledgedNotificationCountText
        {
            get
            {
                if (this.UnacknowledgedNotificationCount == 0)
                    return String.Empty;
                return this.UnacknowledgedNotificationCount.ToString();
            }
        }

        [XPropertyDependency("Notifications", "ID", "Acknowledged", "UserID", "UpdateType", "TicketUpdateComments")]
        public String UnacknowledgedNotificationCountText_Customer
        {
            get
            {
                // The user is read from TContext.Current on every call, so a TContext user must be
                // available whenever this getter runs.
                var currentUserID = TContext.Current.UserInfo.UserID;
                // Customer-side count: only unacknowledged FollowUp updates for the current user.
                // Unlike UnacknowledgedNotificationCountText, it returns "0" rather than "" when
                // there is nothing to show.
                if (this.Notifications != null)
                    return this.Notifications.FindAll(o => o.UpdateType == TTicketUpdate.eUpdateType.FollowUp
                        && o.UserID == currentUserID
                        && !o.Acknowledged).Count.ToString();
                else
                    return "0";
            }
        }

        [XPropertyDependency("Notifications", "ID", "Acknowledged", "UserID", "UpdateType", "TicketUpdateComments")]
        public String UnacknowledgedNotificationCountText_Internal
        {
            get
            {
                var currentUserID = TContext.Current.UserInfo.UserID;
                // Internal-side count: unacknowledged InformationReceived or CompanyCallIn updates
                // for the current user. Returns "0" when no notifications are loaded.
                if (this.Notifications != null)
                    return this.Notifications.FindAll(o => (o.UpdateType == TTicketUpdate.eUpdateType.InformationReceived || o.UpdateType == TTicketUpdate.eUpdateType.CompanyCallIn)
                        && o.UserID == currentUserID
                        && !o.Acknowledged).Count.ToString();
                else
                    return "0";
            }
        }

        [XPropertyDependency("Notifications", "ID", "Acknowledged", "UserID", "UpdateType", "TicketUpdateComments")]
        public int UnacknowledgedNotificationCount
        {
            get
            {
                var currentUserID = TContext.Current.UserInfo.UserID;
                // Counts unacknowledged notifications of every update type for the current user,
                // so it is at least as large as either typed count.
                if (Notifications != null)
                    return this.Notifications.FindAll(o => !o.Acknowledged && o.UserID == currentUserID).Count;
                else
                    return 0;
            }
        }

        /// <summary>
        /// One-to-many join on TicketID, active rows only. Every notification-based getter above
        /// reads this list and treats null as none.
        /// </summary>
        [XForeignKey("TicketUpdateNotification", "TicketID", "ID", eXReadOption.Active, eXJoinType.LEFT)]
        public List<XTicketUpdateNotification> Notifications { get; private set; }

        [XPropertyDependency("Notifications", "ID", "Acknowledged", "UserID", "UpdateType", "TicketUpdateComments")]
        public string UnacknowledgedNotificationText_Internal
        {
            get {
                // Uses the same filter as UnacknowledgedNotificationCountText_Internal, so the
                // text and that count describe the same notifications.
                if (Notifications == null) return "";
                int salesUserID = TContext.Current.UserInfo.UserID;
                var notifications = this.Notifications.FindAll(o => (o.UpdateType == TTicketUpdate.eUpdateType.InformationReceived || o.UpdateType == TTicketUpdate.eUpdateType.CompanyCallIn)
                    && o.UserID == salesUserID
                    && !o.Acknowledged);

                var sb = new StringBuilder();
                foreach (var notification in notifications)
                {
                    // Blank or whitespace-only comments are skipped, and each kept comment ends
                    // with a line break. For example, comments "a", " " and "b" produce "a",
                    // newline, "b", newline.
                    if (string.IsNullOrWhiteSpace(notification.TicketUpdateComments) == false)
                        sb.AppendLine(notification.TicketUpdateComments);
                }
                return sb.ToString();
            }
        }

        [XPropertyDependency("Notifications", "ID", "Acknowledged", "UserID", "UpdateType", "TicketUpdateComments")]
        public string UnacknowledgedNotificationText_Customer
        {
            get
            {
                if (Notifications == null) return "";
                int salesUserID = TContext.Current.UserInfo.UserID;
                // Uses the same FollowUp filter as UnacknowledgedNotificationCountText_Customer,
                // and joins comment text the same way as the internal variant.
                var notifications = this.Notifications.FindAll(o => o.UpdateType == TTicketUpdate.eUpdateType.FollowUp
                    && o.UserID == salesUserID
                    && !o.Acknowledged);

                var sb = new StringBuilder();
                foreach (var notification in notifications)
                {
                    if (string.IsNullOrWhiteSpace(notification.TicketUpdateComments) == false)
                        sb.AppendLine(notification.TicketUpdateComments);
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Filled from the ZId column, the only case where the column name differs from the
        /// property name.
        /// </summary>
        [XField("ZId")]
        public long ZendeskID { get; private set; }

        /// <summary>
        /// Attaches the joined related objects to this ticket, using the path and stuff supplied by
        /// the caller. ReadSingleton is used for the ten single-object joins and ReadList for the
        /// two one-to-many joins. Each string is the member name being filled.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            this.ReadSingleton<XTicket, XCompany>(path, stuff, "Company", true);
            this.ReadSingleton<XTicket, XContact>(path, stuff, "Contact", true);
            this.ReadSingleton<XTicket, XContactItem>(path, stuff, "TelContactItem", true);
            this.ReadSingleton<XTicket, XContactItem>(path, stuff, "EmailContactItem", true);
            this.ReadSingleton<XTicket, XTicketQueue>(path, stuff, "TicketQueue", true);
            this.ReadSingleton<XTicket, XTicketProduct>(path, stuff, "Product", true);
            this.ReadSingleton<XTicket, XUser>(path, stuff, "AssignedUser", true);
            this.ReadSingleton<XTicket, XUser>(path, stuff, "ReporterUser", true);
            this.ReadSingleton<XTicket, XTicketProductComponent>(path, stuff, "ProductComponent", true);
            this.ReadSingleton<XTicket, XServiceLevelAgreementInstance>(path, stuff, "ServiceLevelAgreementInstance", true);
            this.ReadList<XTicket, XTicketUpdateNotification>(path, stuff, "Notifications", true);
            this.ReadList<XTicket, XTicketJIRAIssue>(path, stuff, "JiraIssues", true);
        }
        /// <summary>
        /// Read properties for 'core' datatype from database input
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            // Only columns whose names have a case below are copied. Any other column falls to the
            // default case and is ignored, so a newly mapped column stays at its default until a
            // case for its name is added.
            foreach (var fieldItem in nonXBaseFieldItems)
            {
                switch (fieldItem.FieldName)
                {
                    case "TicketNumber":
                        {
                            // Each case reads the reader value at the item's ordinal and passes
                            // the property's current value to XAssignValue as well.
                            TicketNumber = XAssignValue(TicketNumber, dr[fieldItem.Ordinal]);
                            break;
                        }
                    case "Description":
                        {
                            Description = XAssignValue(Description, dr[fieldItem.Ordinal]);
                            break;
                        }
                    case "CallDate":
                        {
                            CallDate = XAssignValue(CallDate, dr[fieldItem.Ordinal]);
                            break;
                        }
                    case "StatusClassificationID":
                        {
                            StatusClassificationID = XAssignValue(StatusClassificationID, dr[fieldItem.Ordinal]);
                            break;
                        }
                    case "TypeClassificationID":
                        {
                            TypeClassificationID = XAssignValue(TypeClassificationID, dr[fieldItem.Ordinal]);
                            break;
                        }
                    case "ResolutionClassificationID":
                        {
                            ResolutionClassificationID = XAssignValue(ResolutionClassificationID, dr[fieldItem.Ordinal]);
                            break;
                        }
                    case "TeamClassificationID":
                        {
                            TeamClassificationID = XAssignValue(TeamClassificationID, dr[fieldItem.Ordinal]);
                            break;
                        }
                    case "PriorityClassificationID":
                        {
                            PriorityClassificationID = XAssignValue(PriorityClassificationID, dr[fieldItem.Ordinal]);
                            break;
                        }
                    case "Resolution":
                        {
                            Resolution = XAssignValue(Resolution, dr[fieldItem.Ordinal]);
                            break;
                        }
                    case "ClosedDate":
                        {
                            ClosedDate = XAssignValue(ClosedDate, dr[fieldItem.Ordinal]);
                            break;
                        }
                    case "MissingKB":
                        {
                            MissingKB = XAssignValue(MissingKB, dr[fieldItem.Ordinal]);
                            break;
                        }
                    case "MissingWiki":
                        {
                            MissingWiki = XAssignValue(MissingWiki, dr[fieldItem.Ordinal]);
                            break;
                        }
                    case "ZId":
                        {
                            // The column name "ZId" is the switch key here, while the value lands
                            // in ZendeskID.
                            ZendeskID = XAssignValue(ZendeskID, dr[fieldItem.Ordinal]);
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }


        /// <summary>
        /// Returns true if CallDate is in the future
        /// </summary>
        public bool CallDateInFuture
        {
            // A null CallDate counts as not in the future. Otherwise it compares against the local
            // clock, so the result can change between reads.
            get { return CallDate == null ? false : DateTime.Now < CallDate; }
        }

        /// <summary>
        /// Returns true if there are notifications twards this ticket and there are no assigned users
        /// </summary>
        public bool IsUnassignedAndHasComments { get { return (AssignedUserID == 0 && NotificationCount > 0); } }
    }
}
