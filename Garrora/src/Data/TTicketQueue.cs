/*
 * Represents a stored ticket queue that TBase loads and saves, and works out which tickets belong
 * to it and how many unacknowledged notifications those tickets hold for the current user. A queue
 * picks its tickets in one of three ways. If WhereSQL equals one of four marker strings, a
 * built-in query runs and its results are filtered in memory. Any other non-blank WhereSQL is
 * screened and its placeholders are filled in by BuildSearchSQL. A blank WhereSQL falls back to a
 * criteria group kept in binary-serialized SearchData. IncidentCount brings these paths together
 * for a single queue ID.
 */
namespace Garrora.Data 
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Reflection;
    using System.Data.Common;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Garrora.Search;
    using Garrora.Data.X;
    
    public class TTicketQueue:TBase {
        
        /// <summary>
        /// Both values are looked up once, when the class is first used, from the metadata
        /// registered for this type; the two overrides below hand them to TBase.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TTicketQueue)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TTicketQueue)].FriendlyName;

        private string _Description;
        private int _Order;
        private int _UserID;
        private bool _Fixed;
        private string _WhereSQL;
        private string _QueueCSS;

        protected override string GetObjectFriendlyName {
            get { return FriendlyName; }
        }
        protected override string GetDatabaseTableName {
            get { return DatabaseTableName; }
        }
        [GarroraReportOptions(true,true,"Description")]
        public string Description {
            get { return _Description; }
            set
            {
                // Each setter assigns only when propertyChangeChecks allows it, then reports the
                // change under the setter's own method name, for example set_Description, through
                // afterPropertyChanged.
                if (propertyChangeChecks(this, _Description, value, "Description"))
                {
                    _Description = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [GarroraReportOptions(true,true,"Order")]
        public int Order {
            get { return _Order; }
            set
            {
                if (propertyChangeChecks(this, _Order, value, "Order"))
                {
                    _Order = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public int UserID {
            get { return _UserID; }
            set
            {
                if (propertyChangeChecks(this, _UserID, value, "UserID"))
                {
                    _UserID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public bool Fixed {
            get { return _Fixed; }
            set
            {
                if (propertyChangeChecks(this, _Fixed, value, "Fixed"))
                {
                    _Fixed = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public string WhereSQL {
            get { return _WhereSQL; }
            set
            {
                if (propertyChangeChecks(this, _WhereSQL, value, "WhereSQL"))
                {
                    _WhereSQL = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public string QueueCSS {
            get { return _QueueCSS; }
            set
            {
                if (propertyChangeChecks(this, _QueueCSS, value, "QueueCSS"))
                {
                    _QueueCSS = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// Turns the stored WhereSQL into the final query text. Text that fails either screening
        /// test is replaced by a query matching only ID -1, so it returns no tickets. Otherwise the
        /// placeholders are filled in and the result goes through Sql.Format. WhereSQL must be
        /// non-null here, because ToLower is called on it directly.
        /// </summary>
        public string BuildSearchSQL()
        {
            List<string> disallowed = new List<string>() { "drop", "insert", "delete ", "--" };
            // The first test looks for the listed fragments anywhere in the raw text, in any case.
            // The second test removes single-quoted literals first and then looks for whole words.
            // Example: Title = 'please update me' passes, because its literal is stripped before
            // the word check. Title = 'drop box' is rejected, because the first test sees drop
            // inside the literal.
            if (disallowed.Exists(o => WhereSQL.ToLower().Contains(o.ToLower()))
                || Regex.IsMatch(Regex.Replace(WhereSQL, "'[^']*'", ""), @"\b(update|exec|execute|truncate|delete)\b", RegexOptions.IgnoreCase))
            {
                return "SELECT [ID] FROM [Ticket] WHERE [ID] = -1";
            }

            var sql = WhereSQL;
            // The placeholder becomes the ID of the user in the current context, so the same
            // stored text gives each user their own results.
            sql = sql.Replace("#CURRENTUSERID#", TContext.Current.UserInfo.UserID.ToString());

            // The placeholder becomes the ID of the Ticket Status child classification whose
            // Description is exactly Complete, or 0 when there is no such child.
            if (sql.Contains("#COMPLETESTATUSID#"))
            {
                int statusClassificationID = 0;
                var statusClassification = TClassification.GetChildList("Ticket Status").Find(o=>o.Description == "Complete");
                if(statusClassification != null)
                {
                    statusClassificationID = statusClassification.ID;
                }
                sql = sql.Replace("#COMPLETESTATUSID#", statusClassificationID.ToString());
            }
            
            return Sql.Format(false, sql);
        }


        /// <summary>
        /// Raw serialized form of SearchData as read from and written to the SearchData column; the
        /// object is built from these bytes only when first needed.
        /// </summary>
        private byte[] _SearchDataBytes;
        private SearchDataContainer _SearchData;
        [GarroraCacheFlag()]
        public bool SearchData_CACHED;
        public SearchDataContainer SearchData {
            get {
                // Deserialization happens only on the first read. Any exception is swallowed,
                // including the one raised when Description is null, and the flag is still set. A
                // failed or empty read therefore leaves _SearchData as it was, which is null for a
                // fresh object, until SearchData is assigned.
                if (!SearchData_CACHED)
                {
                    try
                    {
                        if (_SearchDataBytes != null && _SearchDataBytes.Length > 0)
                        {
                            _SearchData = SearchDataContainer.Deserialize(_SearchDataBytes);

                            // For a queue described as assigned to me, in any letter case, the
                            // first criteria item's value is overwritten with the current user's
                            // ID. This assumes that first item is a TSearchCriteriaItem.
                            if (Description.ToLower() == "assigned to me")
                            {
                                ((TSearchCriteriaItem)_SearchData.SearchCriteriaGroup.Items[0]).Value = TContext.Current.UserInfo.UserID;
                            }
                        }
                    }
                    catch
                    {

                    }

                    SearchData_CACHED = true;
                }

                return _SearchData;
            }
            set
            {
                // The setter serializes at once, so UpdateSpecific can save bytes without touching
                // the object. It also marks the cache as filled, so the getter never overwrites
                // the assigned value from the bytes. If serialization fails, the bytes become null
                // while the object is still kept.
                _SearchDataBytes = SearchDataContainer.Serialize(value);
                _SearchData = value;

                SearchData_CACHED = true;
            }
        }

        [Serializable()]
        public class SearchDataContainer
        {
            /// <summary>
            /// Writes the container into a memory stream with BinaryFormatter and returns the
            /// stream's underlying buffer; any serialization error is swallowed and null is
            /// returned.
            /// </summary>
            public static byte[] Serialize(TTicketQueue.SearchDataContainer searchData) {
                byte[] byteBuffer = null;
                MemoryStream memoryStream = new MemoryStream();
                BinaryFormatter bf = new BinaryFormatter();

                try
                {
                    bf.Serialize(memoryStream, searchData);
                    byteBuffer = memoryStream.GetBuffer();
                }
                catch (Exception)
                {
                }
                finally { 
                    memoryStream.Close();
                    memoryStream.Flush();
                    memoryStream.Dispose();
                }
                return byteBuffer;
            }
            /// <summary>
            /// Reverses Serialize; any failure, including data that does not cast to
            /// SearchDataContainer, is swallowed and gives null.
            /// </summary>
            public static SearchDataContainer Deserialize(byte[] byteBuffer) {
                SearchDataContainer searchData = null;
                MemoryStream memoryStream = new MemoryStream(byteBuffer);

                try
                {
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    searchData = (SearchDataContainer)binaryFormatter.Deserialize(memoryStream);
                }
                catch
                {
                }
                finally {
                    memoryStream.Close();
                    memoryStream.Flush();
                    memoryStream.Dispose();
                }
                return searchData;
            }
            /// <summary>
            /// The criteria that IncidentCount searches with when the queue's WhereSQL is blank.
            /// </summary>
            public TSearchCriteriaGroup SearchCriteriaGroup { get; set; }
        }

        /// <summary>
        /// Creates an unsaved queue with ID -1; nothing is read from the database.
        /// </summary>
        public TTicketQueue()
            : this(-1, eReadOptions.none) {}

        /// <summary>
        /// History is turned off before any read, and the row is loaded only for a positive ID, so
        /// 0 or a negative ID gives an empty object.
        /// </summary>
        public TTicketQueue(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            _keepHistory = false;
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }

        public static System.Collections.Generic.List<TTicketQueue> GetList() {
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", TTicketQueue.DatabaseTableName));
        }
        /// <summary>
        /// Lists the queues that are marked Fixed or whose UserID is the given user ID.
        /// </summary>
        public static System.Collections.Generic.List<TTicketQueue> GetList(int userID) {
            return GetList(Sql.Format("select * from {0} where ([Fixed]={true} OR [UserID]={1}) {!dad}", TTicketQueue.DatabaseTableName, userID));
        }


        /// <summary>
        /// Runs the query through GetListStart and builds one queue per row with LoadData; a null
        /// reader gives an empty list. GetListEnd runs in finally, so it is reached even when
        /// loading a row throws.
        /// </summary>
        static System.Collections.Generic.List<TTicketQueue> GetList(string sqlText)
        {
            var ret = new System.Collections.Generic.List<TTicketQueue>();
            TTicketQueue newitem = new TTicketQueue();
            var dbcont = new DbContainer();

            int iLimit = -1;

            try
            {
                dbcont = GetListStart(sqlText);
                if (dbcont.dataReader == null)
                    return ret;

                int iCount = 0;
                while (dbcont.dataReader.Read())
                {
                    iCount += 1;
                    newitem = new TTicketQueue();
                    newitem.LoadData(dbcont.dataReader);
                    ret.Add(newitem);

                    if (iLimit >= 0 && iCount >= iLimit)
                    {
                        break;
                    }
                }
            }
            finally
            {
                GetListEnd(dbcont);
            }

            return ret;
        }

        /// <summary>
        /// Tells TBase to use its Archive delete method for queues.
        /// </summary>
        protected override eDeleteMethod DeleteMethod() {
            return eDeleteMethod.Archive;
        }

        /// <summary>
        /// Writes every column, but only when something changed or a draft is being saved. DoUpdate
        /// returns the row ID, which is assigned back because a new queue starts at -1, and it
        /// updates the version number through the ref argument. SearchData is written from
        /// _SearchDataBytes, so it reflects the last load or the last assignment to the property.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID) {
            ArrayList arList = new ArrayList();
            int thisVersionNumber = this.VersionNumber;

            if ((this.SomethingChanged | isDraft))
            {
                arList.Add(new columnInfo("Description", this.Description));
                arList.Add(new columnInfo("Order", this.Order));
                arList.Add(new columnInfo("SearchData", _SearchDataBytes));
                arList.Add(new columnInfo("Fixed", this.Fixed));
                arList.Add(new columnInfo("UserID", this.UserID));
                arList.Add(new columnInfo("WhereSQL", this.WhereSQL));
                arList.Add(new columnInfo("QueueCSS", this.QueueCSS));

                this.ID = DoUpdate(arList, ref thisVersionNumber, isDraft);
                this.VersionNumber = thisVersionNumber;
            }
        }


        /// <summary>
        /// Fills the backing fields directly, so no change tracking runs during a load. A column
        /// missing from the reader is reported through MissingColumnError with the table name, and
        /// fields assigned before that column keep their new values.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                this._Description = TBase.AssignValue(this._Description, dr["Description"]);
                this._Order = TBase.AssignValue(this._Order, dr["Order"]);
                this._SearchDataBytes = TBase.AssignValue(this._SearchDataBytes, dr["SearchData"]);
                this._Fixed = TBase.AssignValue(this._Fixed, dr["Fixed"]);
                this._UserID = TBase.AssignValue(this._UserID, dr["UserID"]);
                this._WhereSQL = TBase.AssignValue(this._WhereSQL, dr["WhereSQL"]);
                this._QueueCSS = TBase.AssignValue(this._QueueCSS, dr["QueueCSS"]);

            }
            catch (IndexOutOfRangeException iex)
            {
                TBase.MissingColumnError(DatabaseTableName, iex.Message);
            }
        }


        /// <summary>
        /// Base query for the VIP marker queue: ticket IDs whose status ID is not 1154, with the
        /// {!dad} token formatted. The VIP filter itself is applied in memory by IncidentCount.
        /// </summary>
        public static string GetVIPQueueSQL()
        {
            return "select id from Ticket " + Sql.Format("where StatusClassificationID != 1154  {!dad}");
        }

        /// <summary>
        /// Base query shared by the holiday marker and the ***FERLOUGH*** marker; its text matches
        /// the VIP query, and the user filter is applied afterwards in IncidentCount.
        /// </summary>
        public static string GetHolidaysAbsentQueueSQL()
        {
            return "select id from Ticket " + Sql.Format("where StatusClassificationID != 1154 {!dad}");
        }

        /// <summary>
        /// Ticket IDs that have an active service level agreement instance linked through ForeignID
        /// with ForeignTable [Ticket]; whether each one is actually breached is checked later
        /// through IsSLABreached.
        /// </summary>
        public static string GetBreachedSQL()
        {
            return Sql.Format(TContext.Current, false, "select Ticket.id from Ticket inner join ServiceLevelAgreementInstance as SLA " +
                              "on (SLA.ForeignID = Ticket.ID and SLA.ForeignTable='[Ticket]') " +
                              " where SLA.IsActive = 1 {!dad}"
                            , true, TTicket.DatabaseTableName);
        }

        /// <summary>
        /// Collects the user IDs of contacts with a staff vacation or staff absence entry covering
        /// today, skipping entries that have no contact or no user. A user in both lists appears
        /// twice, which does not affect the Contains checks in IncidentCount.
        /// </summary>
        public static List<int> GetUserIDsAbsentOrHolidayToday() { 
            List<int> userIDsInFerlough = TStaffVacation.GetList(DateTime.Today, DateTime.Today).FindAll(o => o.Contact != null && o.Contact.User != null).Select(o => o.Contact.User.ID).ToList();
            userIDsInFerlough.AddRange(TStaffAbsent.GetList(DateTime.Today, DateTime.Today).FindAll(o => o.Contact != null && o.Contact.User != null).Select(o => o.Contact.User.ID).ToList());
            return userIDsInFerlough;
        }

        /// <summary>
        /// Same pattern for TStaffFurlough entries covering today.
        /// </summary>
        public static List<int> GetUserIDsInFerlough() { 
            return TStaffFurlough.GetList(DateTime.Today, DateTime.Today).FindAll(o=>o.Contact != null && o.Contact.User != null).Select(o=>o.Contact.User.ID).ToList();
        }


        /// <summary>
        /// Counts the tickets in one queue and, through the out parameters, the current user's
        /// unacknowledged notifications on those tickets. FollowUp updates count as customer
        /// notifications; InformationReceived and CompanyCallIn count as internal ones. Any
        /// exception is swallowed and the counts reached so far are returned, so a failing query
        /// gives 0 or partial totals. excludeComplete affects only the criteria-group branch.
        /// </summary>
        public static int IncidentCount(int queueID, out int notificationCount_cust, out int notificationCount_internal, bool excludeComplete)
        {
            int incidentCount = 0;
            notificationCount_cust = 0;
            notificationCount_internal = 0;

            try
            {
                // Loads the queue with Active read options; its WhereSQL then decides which branch
                // builds the ticket list.
                var ticketQueue = new TTicketQueue(queueID, TBase.eReadOptions.Active);

                var tickets = new List<XTicket>();

                if (ticketQueue.WhereSQL == "***VIP***")
                {
                    // Each branch asks XTicket only for the columns that its filter and the
                    // notification tally need, such as VIP here.
                    tickets = new XTicket().GetList<XTicket>(new List<string>() { "ID", "NotificationCount", "VIP" }, null, GetVIPQueueSQL());

                    tickets = tickets.FindAll(o => o.VIP);

                    incidentCount = tickets.Count;
                }
                else if (ticketQueue.WhereSQL == "***HOLIDAYS***")
                {
                    tickets = new XTicket().GetList<XTicket>(new List<string>() { "ID", "NotificationCount", "AssignedUserID" }, null, GetHolidaysAbsentQueueSQL());
                    var usersOnHolidayOrAbsent = GetUserIDsAbsentOrHolidayToday();

                    // Example: if tickets assigned to users 5 and 9 come back and only user 9 has
                    // a vacation or absence entry today, only the ticket for user 9 stays and is
                    // counted.
                    tickets = tickets.FindAll(o => usersOnHolidayOrAbsent.Contains(o.AssignedUserID));

                    incidentCount = tickets.Count;
                }
                else if (ticketQueue.WhereSQL == "***FERLOUGH***")
                {
                    tickets = new XTicket().GetList<XTicket>(new List<string>() { "ID", "NotificationCount", "AssignedUserID" }, null, GetHolidaysAbsentQueueSQL());
                    var userIDsInFerlough = GetUserIDsInFerlough();

                    tickets = tickets.FindAll(o => userIDsInFerlough.Contains(o.AssignedUserID));

                    incidentCount = tickets.Count;
                }
                else if (ticketQueue.WhereSQL == "***SLABREACHED***")
                {
                    tickets = new XTicket().GetList<XTicket>(new List<string>() { "ID", "NotificationCount", "AssignedUserID", "IsSLABreached" }, null, GetBreachedSQL());

                    // Keeps only the tickets whose IsSLABreached is true, out of those with an
                    // active agreement.
                    tickets.RemoveAll(o => !o.IsSLABreached);

                    incidentCount = tickets.Count;
                }
                else if(!string.IsNullOrWhiteSpace(ticketQueue.WhereSQL))
                {
                    // Any other non-blank WhereSQL goes through BuildSearchSQL; rejected text
                    // yields the ID -1 query, so the count is 0.
                    tickets = new XTicket().GetList<XTicket>(new List<string>() { "ID", "NotificationCount" }, null, ticketQueue.BuildSearchSQL());
                    incidentCount = tickets.Count;
                }
                else
                {
                    // With no WhereSQL, the stored criteria group is ANDed with an optional
                    // not-Complete status item. A null SearchData throws here, and the catch then
                    // returns 0.
                    TSearchCriteriaGroup searchGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
                    searchGroup.Items.Add(ticketQueue.SearchData.SearchCriteriaGroup);
                    if (excludeComplete)
                    {
                        TClassification complete = TClassification.GetChildList("Ticket Status").Find(o => o.Description == "Complete");
                        if (complete != null)
                        {
                            searchGroup.Items.Add(new TSearchCriteriaItem("Status|(int)|Ticket|StatusClassificationID|TICKET_STATUS_DROPDOWN", eSearchOperator.NOT_EQUALS, complete.ID));
                        }
                    }

                    tickets = new XTicket().GetList<XTicket>(new List<string>() { "ID", "NotificationCount", "UpdateType" }, searchGroup);
                    incidentCount = tickets.Count;
                }

                // The current user's ID is read once before the loop. Only notifications that
                // carry that UserID and are not acknowledged are counted, and tickets with null
                // Notifications add nothing.
                var __userID = TContext.Current.UserInfo.UserID;
                foreach (var ticket in tickets)
                {
                    if (ticket.Notifications != null)
                    {
                        notificationCount_cust += ticket.Notifications.FindAll(o => o.UpdateType == TTicketUpdate.eUpdateType.FollowUp && o.Acknowledged == false && o.UserID == __userID).Count;

                        notificationCount_internal += ticket.Notifications.FindAll(o => (o.UpdateType == TTicketUpdate.eUpdateType.InformationReceived || o.UpdateType == TTicketUpdate.eUpdateType.CompanyCallIn) && o.Acknowledged == false && o.UserID == __userID).Count;
                    }
                }
            }
            catch
            {
            }
            return incidentCount;
        }
    }
}
