/*
 * Keeps a database queue of outgoing messages, each saved as one row through the TBase record
 * lifecycle. A row is either an internal notification for a user session or an external message
 * sent over SMTP, Outlook, MSGraph, SMS or a Teams webhook. Most constructors create a separate
 * record instance, call Add, set its fields and call Update; several internal-message constructors
 * then send a UDP broadcast that names the recipient user. Static queries build SQL and load rows
 * through the private GetList, which calls LoadDataSpecific for each row; UpdateSpecific writes
 * every column back. MarkAsSent records a finished attempt, and DailyClean and HourlyClean delete
 * rows by type, age and sent or processed state.
 */
using System;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Garrora.Data;
using System.Linq;
using Garrora.Utilities;

namespace Garrora.Data
{
	/// <summary>
	/// Queue record class. Nearly every property setter follows one pattern: it calls
	/// propertyChangeChecks with the old and new values, and only when that returns true does it
	/// store the value and call afterPropertyChanged.
	/// </summary>
	public class TMessageQueue : TBase
	{
		/// <summary>
		/// Both values are read once, when the type initialises, from the TConst.ObjectMetadata
		/// entry for this type; every SQL string below uses DatabaseTableName as its table.
		/// </summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TMessageQueue)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TMessageQueue)].FriendlyName;
		private eMessageTransport _Transport;
		private eInternalMessageType _InternalMessageType;
		private string _To;
		private int? _ToUserID;
		private string _From;
		private string _Message;
		private string _AdditionalData;
		private string _Subject;
		/// <summary>
		/// Incremented by MarkAsSent; stored in the Attempts column.
		/// </summary>
		private int _Attempts;
		private DateTime? _LastAttempt;
		private DateTime? _NextAttempt;
		private bool _Sent;
		private bool _Processed;
		private bool _OnHold;
		/// <summary>
		/// Set only when an attachment is given, from the DeleteAttatchmentAfterSend option flag.
		/// </summary>
		private bool _DeleteAttachementAfterSent;
		private bool _SMTPHTML;
		private string _Status;
		private int _ForeignID;
		private string _ForeignTable;
		/// <summary>
		/// Pipe-separated document IDs built by AddDocumentID, so the text starts with a separator,
		/// for example "|12|15".
		/// </summary>
		private string _DocumentIDs;
		private string _ClientMachine;
		private string _ClientApplication;
		private string _ClientSessionID;
		private string _ServerMachine;
		private string _ServerApplication;
		private int _printTemplateID;
		private int _baseObjectID;
		private string _baseObjectType;
		private int _MSTeamsWebHookID;
		private bool _IncludeGarroraCert;
        private bool _MessageUsingFormattedText;

        /// <summary>
        /// Flag values are powers of two so they can be combined; the attachment constructor uses
        /// DeleteAttatchmentAfterSend | SendReceiptReport (1 + 4 = 5) when no options are passed.
        /// </summary>
        [Flags]
        public enum eMessageQueueOptions : int
        {
            DeleteAttatchmentAfterSend = 1,
            SendAsHTML = 2,
            SendReceiptReport = 4,
        }

        // *********** PROPERTY OVERRIDES **************
        protected override string GetDatabaseTableName => DatabaseTableName;

        protected override string GetObjectFriendlyName => FriendlyName;

        /// <summary>
        /// GetCurrentMethod().Name inside a setter returns the accessor name, here
        /// "set_IncludeGarroraCert", and that name is what afterPropertyChanged receives.
        /// </summary>
        public bool IncludeGarroraCert { get { return _IncludeGarroraCert; } set { if (propertyChangeChecks(this, _IncludeGarroraCert, value)) { _IncludeGarroraCert = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } } }
        /// <summary>
        /// Unlike the other setters, this one passes the plain property name to
        /// propertyChangeChecks and calls afterPropertyChangedCMN instead of afterPropertyChanged.
        /// </summary>
        public bool MessageUsingFormattedText { get {return _MessageUsingFormattedText;} set { if (propertyChangeChecks(this, _MessageUsingFormattedText, value, "MessageUsingFormattedText")) { _MessageUsingFormattedText = value; afterPropertyChangedCMN("MessageUsingFormattedText"); } } }
        public int PrintTemplateID { get { return _printTemplateID; } set { if (propertyChangeChecks(this, _printTemplateID, value)) { _printTemplateID = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } } }
		public int BaseObjectID { get { return _baseObjectID; } set { if (propertyChangeChecks(this, _baseObjectID, value)) { _baseObjectID = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } } }
		public string BaseObjectType { get { return _baseObjectType; } set { if (propertyChangeChecks(this, _baseObjectType, value)) { _baseObjectType = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } } }
		public eMessageTransport Transport { get { return _Transport; } set { if (propertyChangeChecks(this, _Transport, value)) { _Transport = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } } }
		public eInternalMessageType InternalMessageType { get { return _InternalMessageType; } set { if (propertyChangeChecks(this, _InternalMessageType, value)) { _InternalMessageType = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } } }

		/// <summary>
		/// The attribute names the database column for this property; GetMyInternal refers to the
		/// same column as [to] in its SQL.
		/// </summary>
		[DatabaseFieldName("To")]
		public string To { get { return _To; } set { if (propertyChangeChecks(this, _To, value)) { _To = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } } }
		/// <summary>
		/// Nullable user ID. GetMyInternal uses it to deliver a message to a user whose target
		/// session in To no longer appears in the licence table.
		/// </summary>
		public int? ToUserID { get { return _ToUserID; } set { if (propertyChangeChecks(this, _ToUserID, value)) { _ToUserID = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } } }
		[DatabaseFieldName("From")]
		public string From { get { return _From; } set { if (propertyChangeChecks(this, _From, value)) { _From = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } } }
		public string AdditionalData { get { return _AdditionalData; } set { if (propertyChangeChecks(this, _AdditionalData, value)) { _AdditionalData = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } } }
		public string Message { get { return _Message; } set { if (propertyChangeChecks(this, _Message, value)) { _Message = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } } }
        
		[DatabaseFieldName("Subject")]
		public string Subject { get { return _Subject; } set { if (propertyChangeChecks(this, _Subject, value)) { _Subject = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } } }
		/// <summary>
		/// Number of send attempts; MarkAsSent adds one each time it runs.
		/// </summary>
		public int Attempts { get { return _Attempts; } set { if (propertyChangeChecks(this, _Attempts, value)) { _Attempts = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } } }
		public DateTime? LastAttempt { get { return _LastAttempt; } set { if (propertyChangeChecks(this, _LastAttempt, value)) { _LastAttempt = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } } }
		public DateTime? NextAttempt { get { return _NextAttempt; } set { if (propertyChangeChecks(this, _NextAttempt, value)) { _NextAttempt = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } } }
		public bool Sent { get { return _Sent; } set { if (propertyChangeChecks(this, _Sent, value)) { _Sent = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } } }
		public bool Processed { get { return _Processed; } set { if (propertyChangeChecks(this, _Processed, value)) { _Processed = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } } }
		/// <summary>
		/// ForceRetry selects rows with OnHold true and brings their NextAttempt forward; it does
		/// not clear OnHold.
		/// </summary>
		public bool OnHold { get { return _OnHold; } set { if (propertyChangeChecks(this, _OnHold, value)) { _OnHold = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } } }
		public bool DeleteAttachementAfterSent { get { return _DeleteAttachementAfterSent; } set { if (propertyChangeChecks(this, _DeleteAttachementAfterSent, value)) { _DeleteAttachementAfterSent = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } } }
		public bool SMTPHTML { get { return _SMTPHTML; } set { if (propertyChangeChecks(this, _SMTPHTML, value)) { _SMTPHTML = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } } }
		/// <summary>
		/// The backing field starts as true, so new records ask for a receipt report unless a
		/// constructor clears it, as the Teams webhook constructor does.
		/// </summary>
		public bool SMTPSendReport { get { return _SMTPSendReport; } set { if (propertyChangeChecks(this, _SMTPSendReport, value)) { _SMTPSendReport = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } } }
		[DatabaseFieldName("Status")]
		public string Status { get { return _Status; } set { if (propertyChangeChecks(this, _Status, value)) { _Status = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } } }
		public int ForeignID { get { return _ForeignID; } set { if (propertyChangeChecks(this, _ForeignID, value)) { _ForeignID = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } } }
		[DatabaseFieldName("ForeignTable")]
		public string ForeignTable { get { return _ForeignTable; } set { if (propertyChangeChecks(this, _ForeignTable, value)) { _ForeignTable = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } } }
		[DatabaseFieldName("ClientMachine")]
		public string ClientMachine { get { return _ClientMachine; } set { if (propertyChangeChecks(this, _ClientMachine, value)) { _ClientMachine = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } } }
		[DatabaseFieldName("ClientApplication")]
		public string ClientApplication { get { return _ClientApplication; } set { if (propertyChangeChecks(this, _ClientApplication, value)) { _ClientApplication = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } } }
		[DatabaseFieldName("ClientSessionID")]
		public string ClientSessionID { get { return _ClientSessionID; } set { if (propertyChangeChecks(this, _ClientSessionID, value)) { _ClientSessionID = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } } }
		[DatabaseFieldName("ServerMachine")]
		public string ServerMachine { get { return _ServerMachine; } set { if (propertyChangeChecks(this, _ServerMachine, value)) { _ServerMachine = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } } }
		[DatabaseFieldName("ServerApplication")]
		public string ServerApplication { get { return _ServerApplication; } set { if (propertyChangeChecks(this, _ServerApplication, value)) { _ServerApplication = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } } }
		/// <summary>
		/// Written only through AddDocumentID by the constructors here; see _DocumentIDs for the
		/// format.
		/// </summary>
		public string DocumentIDs { get { return _DocumentIDs; } set { if (propertyChangeChecks(this, _DocumentIDs, value)) { _DocumentIDs = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } } }
		public int MSTeamsWebHookID { get { return _MSTeamsWebHookID; } set { if (propertyChangeChecks(this, _MSTeamsWebHookID, value)) { _MSTeamsWebHookID = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } } }

		/// <summary>
		/// Uses the local clock, so a row added at 10:00:00 reads 90 at 10:01:30; the result is
		/// negative if DateAdded is later than now.
		/// </summary>
		public double SecondsSinceAdded
		{
			get
			{
				TimeSpan ts = DateTime.Now.Subtract(DateAdded);
				return ts.TotalSeconds;
			}
		}
        
		/// <summary>
		/// Returns Off for rows without an internal type; otherwise TReminder decides, with the
		/// source fixed to Internal.
		/// </summary>
		public eReminderType ReminderType
        {
            get
            {
                eReminderType retval = eReminderType.Off;

                if (InternalMessageType != eInternalMessageType.Undefined)
                {
                    retval = TReminder.GetReminderType(eReminderSource.Internal, InternalMessageType);
                }

                return retval;
            }
        }
        /// <summary>
        /// Declared apart from the other fields, but it is the backing store of SMTPSendReport and
        /// its initialiser sets the default to true.
        /// </summary>
        private bool _SMTPSendReport = true;
        // *********** CONSTRUCTORS **************
        public TMessageQueue() : this(-1, eReadOptions.none)
		{
		}

		/// <summary>
		/// History is turned off for queue rows. The database is read only for positive IDs, so the
		/// parameterless constructor (ID -1) gives an empty record ready for Add.
		/// </summary>
		public TMessageQueue(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
            _keepHistory = false;
			if (ItemID > 0)
                ReadDatabase();
		}

		/// <summary>
		/// Delegates with an empty subject and formatting turned off.
		/// </summary>
		public TMessageQueue(eMessageTransport transport, string to, string from, string message)
            : this(transport, to, from, message, "")
            { }

        /// <summary>
        /// The saved row is the local instance d; this constructed object is not filled in or
        /// saved. Add must come before the setters and Update must come after them, so that the row
        /// exists and every field is written in one save.
        /// </summary>
        public TMessageQueue(eMessageTransport transport, string to, string from, string message, string subject, bool usingFormattedText = false)
        {
            TMessageQueue d = new TMessageQueue();
            d.Add();
            d.Transport = transport;
            d.To = to;
            d.From = from;
            d.Message = message;
            d.Subject = subject;
            d.MessageUsingFormattedText = usingFormattedText;
            d.Update();
        }

        /// <summary>
        /// Targets a Teams webhook by its ID instead of a To address, and turns the receipt report
        /// off.
        /// </summary>
        public TMessageQueue(eMessageTransport transport, int msTeamsWebHookID, string from, string message, string subject, bool usingFormattedText = false)
        {
            TMessageQueue d = new TMessageQueue();
            d.Add();
            d.Transport = transport;
            d.MSTeamsWebHookID = msTeamsWebHookID;
            d.From = from;
            d.Message = message;
            d.Subject = subject;
            d.SMTPSendReport = false;
            d.MessageUsingFormattedText = usingFormattedText;
            d.Update();
        }

        /// <summary>
        /// Both convenience overloads pass markAsSent false; the first also passes no extra
        /// attachments.
        /// </summary>
        public TMessageQueue(eMessageTransport transport, string to, string from, string message, string subject, string attachment, eMessageQueueOptions? options)
            : this(transport, to, from, message, subject, attachment, options, false, null) { }
        public TMessageQueue(eMessageTransport transport, string to, string from, string message, string subject, string attachment, eMessageQueueOptions? options, IEnumerable<string> additionalAttachments)
            : this(transport, to, from, message, subject, attachment, options, false, additionalAttachments) { }
		/// <summary>
		/// A null options value becomes DeleteAttatchmentAfterSend | SendReceiptReport, so by
		/// default the attachment is deleted after sending and a receipt is requested, but HTML is
		/// off.
		/// </summary>
		public TMessageQueue(eMessageTransport transport, string to, string from, string message, string subject, string attachment, eMessageQueueOptions? options, bool markAsSent, IEnumerable<string> additionalAttachments = null)
		{
			var opts = options.HasValue ? options.Value : eMessageQueueOptions.DeleteAttatchmentAfterSend | eMessageQueueOptions.SendReceiptReport;
            // The transport check runs before any record or document is created, so a rejected
            // call saves nothing. Extra attachments are not checked against the transport.
            if (!string.IsNullOrEmpty(attachment) && transport != eMessageTransport.SMTP && transport != eMessageTransport.Outlook && transport != eMessageTransport.MSGraph)
            {
                throw new Core.Exceptions.GarroraGeneralException("Attachments can only be sent using SMTP/MSGRAPH");
            }
			TMessageQueue d = new TMessageQueue();
			d.Add();
			d.Transport = transport;
			d.To = to;
			d.From = from;
			d.Message = message;
			d.Subject = subject;
			d.SMTPHTML = opts.HasFlag(eMessageQueueOptions.SendAsHTML);
			d.SMTPSendReport = opts.HasFlag(eMessageQueueOptions.SendReceiptReport);

			if (!string.IsNullOrEmpty(attachment))
			{
				// The document is saved first so that it has an ID to put in DocumentIDs and
				// ForeignID.
				TDocument docFile = new TDocument(attachment, true);
				docFile.Update();
                d.AddDocumentID(docFile.ID);
				// Only the main attachment becomes the foreign link; additional attachments appear
				// only in DocumentIDs.
				d.ForeignID = docFile.ID;
				d.ForeignTable = docFile._databaseTableName;
				d.DeleteAttachementAfterSent = opts.HasFlag(eMessageQueueOptions.DeleteAttatchmentAfterSend);
			}

            // Count() enumerates the sequence, and the foreach below enumerates it again.
            if (additionalAttachments != null && additionalAttachments.Count() > 0)
            {
                foreach (var att in additionalAttachments)
                {
                    TDocument docFile = new TDocument(att, true);
                    docFile.Update();
                    d.AddDocumentID(docFile.ID);
                }
                // The delete flag follows the options even when there is no main attachment.
                d.DeleteAttachementAfterSent = opts.HasFlag(eMessageQueueOptions.DeleteAttatchmentAfterSend);
            }

            // MarkAsSent runs after the first Update, so the row already exists when its sent
            // state is saved by a second Update.
            d.Update();
			if (markAsSent)
				d.MarkAsSent();
		}

        /// <summary>
        /// Internal PropertyChangeNotification row linked to baseObject by table name and ID, with
        /// HTML forced on. baseObject must not be null, because its members are read before Update.
        /// </summary>
        public TMessageQueue(bool includeGarroraCert, int printTemplateID, string to, string from, string message, string subject, TBase baseObject, bool usingFormattedText = false)
        {
            TMessageQueue d = new TMessageQueue();
            d.Add();
            d.Transport = eMessageTransport.Internal;
            d.InternalMessageType = eInternalMessageType.PropertyChangeNotification;
            d.To = to;
            d.From = from;
            d.Message = message;
            d.Subject = subject;
            d.ForeignTable = baseObject._databaseTableName;
            d.ForeignID = baseObject.ID;
            d.PrintTemplateID = printTemplateID;
            d.SMTPHTML = true;
            d.IncludeGarroraCert = includeGarroraCert;
            d.MessageUsingFormattedText = usingFormattedText;
            d.Update();
        }

        /// <summary>
        /// Same as the overload above, but IncludeGarroraCert and MessageUsingFormattedText keep
        /// their defaults.
        /// </summary>
        public TMessageQueue(int printTemplateID, string to, string from, string message, string subject, TBase baseObject)
        {
            TMessageQueue d = new TMessageQueue();
            d.Add();
            d.Transport = eMessageTransport.Internal;
            d.InternalMessageType = eInternalMessageType.PropertyChangeNotification;
            d.To = to;
            d.From = from;
            d.Message = message;
            d.Subject = subject;
            d.ForeignTable = baseObject._databaseTableName;
            d.ForeignID = baseObject.ID;
            d.PrintTemplateID = printTemplateID;
            d.SMTPHTML = true;
            d.Update();
        }

        /// <summary>
        /// Addresses a session ID, with backupToUserID as the fallback user. From is the current
        /// session, so GetMyInternal on the sender's side does not match the row by To.
        /// </summary>
        public TMessageQueue(eInternalMessageType messageType, string toSessionID, int backupToUserID, string message, int foreignID, string foreignTable, bool usingFormattedText = false)
        {
            TMessageQueue d = new TMessageQueue();
            d.Add();
            d.Transport = eMessageTransport.Internal;
            d.InternalMessageType = messageType;
            d.To = toSessionID;
            d.ToUserID = backupToUserID;
            d.From = TContext.Current.UserInfo.SessionID.ToString();
            d.ForeignID = foreignID;
            d.ForeignTable = foreignTable;
            // The subject has the form "Internal.<type>", for example "Internal.Message"; GetList
            // filters Internal rows on exactly 'Internal.Message'.
            d.Subject = eMessageTransport.Internal.ToString() + "." + messageType.ToString();
            d.Message = message;
            d.MessageUsingFormattedText = usingFormattedText;
            d.Update();
            // The notification is sent after Update, so the row already exists when the
            // recipient's client reads the queue.
            sendUDPNotification(backupToUserID);
        }

        /// <summary>
        /// Creates one row and sends one UDP notification for each user; an empty list creates
        /// nothing. These rows set no To and no Subject.
        /// </summary>
        public TMessageQueue(eInternalMessageType messageType, List<TUser> reciverUsers, string Message, string foreignTable, int foreignID)
        {
            foreach (TUser user in reciverUsers)
            {
                TMessageQueue d = new TMessageQueue();
                d.Add();
                d.Transport = eMessageTransport.Internal;
                d.InternalMessageType = messageType;
                d.ToUserID = user.ID;
                d.ForeignID = foreignID;
                d.ForeignTable = foreignTable;
                d.From = TContext.Current.UserInfo.SessionID.ToString();
                d.Message = Message;
                d.Update();
                sendUDPNotification(user.ID);
            }
        }

        /// <summary>
        /// Two marker messages are rewritten before saving, so the stored type and text can differ
        /// from the arguments.
        /// </summary>
        public TMessageQueue(eInternalMessageType messageType, string toSessionID, int backupToUserID, string message, bool usingFormattedText = false)
        {
            TMessageQueue d = new TMessageQueue();
            d.Add();

            // This marker becomes a NonVisual message whose text is "burp.wav"; because the
            // subject is built after this step, it reads "Internal.NonVisual".
            if (message == "<<BELCH>>")
            {
                messageType = eInternalMessageType.NonVisual;
                message = "burp.wav";
            }
            else if (message == "<<STARWARS>>")
            {
                messageType = eInternalMessageType.Message;
                message = "<<STARWARS>>";
            }

            d.Transport = eMessageTransport.Internal;
            d.InternalMessageType = messageType;
            d.To = toSessionID;
            d.ToUserID = backupToUserID;
            d.From = TContext.Current.UserInfo.SessionID.ToString();
            d.MessageUsingFormattedText = usingFormattedText;
            d.Subject = eMessageTransport.Internal.ToString() + "." + messageType.ToString();
            d.Message = message;
            d.Update();
            sendUDPNotification(backupToUserID);
        }

        /// <summary>
        /// Session-only variant: it sets no fallback user and sends no UDP notification.
        /// </summary>
        public TMessageQueue(eInternalMessageType messageType, string toSessionID, string message)
        {
            TMessageQueue d = new TMessageQueue();
            d.Add();
            d.Transport = eMessageTransport.Internal;
            d.InternalMessageType = messageType;
            d.To = toSessionID;
            d.From = TContext.Current.UserInfo.SessionID.ToString();
            d.Subject = eMessageTransport.Internal.ToString() + "." + messageType.ToString();
            d.Message = message;
            d.Update();
        }

		/// <summary>
		/// Writes one row for each licence, addressed to that licence's session ID, and then sends
		/// a single UDP notification for user 0 after the loop, even when there are no licences.
		/// </summary>
		public TMessageQueue(eInternalMessageType messageType, string message)
		{
			List<TLicence> lics = TLicence.GetList();

			foreach (TLicence licence in lics)
			{
				TMessageQueue d = new TMessageQueue();
				d.Add();
				d.Transport = eMessageTransport.Internal;
				d.InternalMessageType = messageType;
				d.To = licence.SessionID;
				d.From = TContext.Current.UserInfo.SessionID.ToString();
				d.Subject = eMessageTransport.Internal.ToString() + "." + messageType.ToString();
				d.Message = message;
				d.Update();
			}
            sendUDPNotification(0);
		}

		/// <summary>
		/// Same broadcast as the previous constructor, with a foreign table and ID attached to
		/// every row.
		/// </summary>
		public TMessageQueue(eInternalMessageType messageType, string message, string foreignTable, int foreignID)
		{
			List<TLicence> lics = TLicence.GetList();

			foreach (TLicence licence in lics)
			{
				TMessageQueue d = new TMessageQueue();
				d.Add();
				d.Transport = eMessageTransport.Internal;
				d.InternalMessageType = messageType;
				d.To = licence.SessionID;
				d.From = TContext.Current.UserInfo.SessionID.ToString();
				d.ForeignTable = foreignTable;
				d.ForeignID = foreignID;
				d.Subject = eMessageTransport.Internal.ToString() + "." + messageType.ToString();
				d.Message = message;
				d.Update();
			}
            sendUDPNotification(0);
		}

        // Marks a message as sent so it avoids going through the whole process again.
        public void MarkAsSent()
		{
			try
			{
				Attempts = Attempts + 1;
				Processed = true;
				Sent = true;
				// The server fields record the machine and application that called MarkAsSent,
				// taken from the current context.
				ServerMachine = TContext.Current.UserInfo.MachineName;
				ServerApplication = TContext.Current.ApplicationFlavour.DisplayName;
				LastAttempt = DateTime.Now;
				Status = "OK";
				Update();
			}
			catch (Core.Exceptions.RecordNotFoundException)
			{ 
				// Not much to do here!
			}
			catch (Core.Exceptions.GarroraLockException)
			{
				// Not much to do here!
			}
		}

        /// <summary>
        /// A null or empty DocumentIDs gains nothing from the first Append, so IDs 12 then 15 give
        /// "|12" and then "|12|15"; nothing prevents the same ID from being added twice.
        /// </summary>
        public void AddDocumentID(int id)
        {
            StringBuilder ids = new StringBuilder();
            ids.Append(DocumentIDs);
            ids.Append("|");
            ids.Append(id);
            DocumentIDs = ids.ToString();
        }



        // ************* Static functions   **************
        public static void SendObjectDeletedNotification(TBase o)
        {
            // Overload that passes an empty message.
            SendObjectDeletedNotification(o, "");
        }
		public static void SendObjectDeletedNotification(TBase o, string message)
		{
            SendNotification(eInternalMessageType.ObjectDeletedNotification, o, message);
        }

        public static void SendObjectChangedNotification(TBase o)
        {
            SendObjectChangedNotification(o, "");
        }
        public static void SendObjectChangedNotification(TBase o, string message)
		{
            SendNotification(eInternalMessageType.ObjectChangedNotification, o, message);
        }

        public static void SendObjectCreatedNotification(TBase o)
        {
            SendObjectCreatedNotification(o, "");
        }
        public static void SendObjectCreatedNotification(TBase o, string message)
		{
            SendNotification(eInternalMessageType.ObjectCreatedNotification, o, message);
        }

        /// <summary>
        /// Writes one row for each licence session, with the object's full type name in
        /// AdditionalData and its ID and table as the foreign link. The check matches the exact
        /// type only, so a notification about a queue record itself creates no rows.
        /// </summary>
        private static void SendNotification(eInternalMessageType messageType, TBase o, string message)
        {
            // Don't send for message queue objects.
            if (o.GetType() == typeof(TMessageQueue))
                return;

            List<TLicence> lics = TLicence.GetList();
            foreach (TLicence licence in lics)
            {
                TMessageQueue d = new TMessageQueue();
                d.Add();
                d.Transport = eMessageTransport.Internal;
                d.InternalMessageType = messageType;
                d.To = licence.SessionID;
                d.From = TContext.Current.UserInfo.SessionID.ToString();
                d.Subject = eMessageTransport.Internal.ToString() + "." + messageType.ToString();
                d.Message = message;
                d.AdditionalData = o.GetType().ToString();
                d.ForeignID = o.ID;
                d.ForeignTable = o._databaseTableName;
                d.Update();
            }
            // One UDP notification for user 0 after all rows are written.
            sendUDPNotification(0);
        }

        /// <summary>
        /// Sends nothing when the recipient is the current user. Otherwise the packet goes to the
        /// limited broadcast address with the payload "INTERNAL_MESSAGE|&lt;id&gt;", for example
        /// "INTERNAL_MESSAGE|42", or "INTERNAL_MESSAGE|0" from the broadcast methods.
        /// </summary>
        public static void sendUDPNotification(int recipientUserID)
        {
            if (recipientUserID != GetUserInfo().UserID)
            {
                Garrora.Messaging.UDP.MessageClient client = new Messaging.UDP.MessageClient();
                client.Send("255.255.255.255", "INTERNAL_MESSAGE|" + recipientUserID.ToString());
            }
        }

        /// <summary>
        /// Sets NextAttempt to the current time for every on-hold row and saves each one
        /// separately.
        /// </summary>
        public static void ForceRetry()
        {
            var l = GetList(Sql.Format("select * from {0} where OnHold={true} {!dad}", DatabaseTableName));
            foreach (var m in l)
            {
                m.NextAttempt = DateTime.Now;
                m.Update();
            }
        }

        /// <summary>
        /// Loads the user on every read. It returns an empty string when ToUserID is null, zero or
        /// negative, or when no user record is found.
        /// </summary>
        public string ToUserName
        {
            get
            {
                string retval = "";

                if (_ToUserID.HasValue && _ToUserID > 0)
                {
                    try
                    {
                        retval = new TUser(_ToUserID.Value, eReadOptions.AnyButDraft).UserName;
                    }
                    catch (Core.Exceptions.RecordNotFoundException) { }
                }

                return retval;
            }
        }

        /// <summary>
        /// Uses the ID of the user who added the row, not the From text, and returns an empty
        /// string when that user is missing or the ID is not positive.
        /// </summary>
        public string FromUserName
        {
            get
            {
                string retval = "";

                if (_AddedUserID > 0)
                {
                    try
                    {
                        retval = new TUser(_AddedUserID, eReadOptions.AnyButDraft).UserName;
                    }
                    catch (Core.Exceptions.RecordNotFoundException) { }
                }

                return retval;
            }
        }

        /// <summary>
        /// Five deletion passes. Delivery-status internal rows go after 30 days. Sent internal
        /// Message rows go after 1 day, sent external rows after 7 days and unsent external rows
        /// after 90 days; those three are gathered as IDs and deleted in batches. Notification-type
        /// rows go after 1 day, whatever their processed state.
        /// </summary>
        public static void DailyClean()
        {
            // Enum names are quoted and joined with commas to form the SQL IN list, so the stored
            // text values have to match the enum names exactly.
            var intMsgDeleteTypesList = $"'{eInternalMessageType.MessageSendSuccess}', '{eInternalMessageType.MessageFailureAttempt1}', '{eInternalMessageType.MessageFailureAttempt2}', '{eInternalMessageType.MessageFailureAttempt3}'";
            // The cutoff date is formatted by the current database configuration; the age check
            // uses DateModified, not DateAdded.
            string sqlDelMsg = "delete from {0} where [DateModified] < " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Today.AddDays(-30)) + " {!dad}";
            var sql = Sql.Format(sqlDelMsg, DatabaseTableName);
            sql += $" and InternalMessageType in ({intMsgDeleteTypesList})";

            // Execute without intermediate selection prune. 
            Sql.Execute(sql);

            /* Business Logic Behind the 90 days check: We can assume that a 99% of the records that are going to be there in 
             * MessageQueue table beyond 90 days is because of misconfiguration from the customer in the form of a being SMTP server being incapable of sending emails.
             * For majority of clients with a functional SMTP server, this will create no issue with an emaiil being sent within a few mins of it's creation or in the worst case few hours.
             * If email sending takes beyond a 90 days, for majority of the cases we can assume that this record will NOT send because of the root configuration issue that is not yet resolved(or what customer can change on their own).
             * MsSql performance awfully slow when deleting more than a 1000 rows in a table(> 2000 seconds).
            */
            // 1000 rows in a bunch seems to work the best without running into a UI hang/sql deadlock/other errors

            const int numOfRowsToDeleteInBunch = 1000;

            // Collects the IDs of sent internal Message rows last modified more than one day ago.
            string sqlInternalEmailDeleteIDChooser = "SELECT ID FROM [MessageQueue] WHERE [Sent]={true} AND [InternalMessageType] = '{0}' AND [DateModified] < " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Today.AddDays(-1)) + " {!draft}";
            var sqlStringToGetInternalIDsToDel = Sql.Format(sqlInternalEmailDeleteIDChooser, eInternalMessageType.Message);
            var lstInternalIDsToDel = Sql.ExecuteSQLGetIntList(sqlStringToGetInternalIDsToDel, false);

            // External Emails - SENT
            var extMailTypesList = $"'{eMessageTransport.MSGraph}', '{eMessageTransport.Outlook}', '{eMessageTransport.SMTP}', '{eMessageTransport.SMS}'";
            // External rows count as sent when Sent is true; the cutoff for them is 7 days.
            string sqlEmailDeleteIDChooser = "SELECT ID FROM [MessageQueue] WHERE [Sent]={true} AND [DateModified] < " +
                TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Today.AddDays(-7)) + " {!draft}";
            // Transport ID to filter
            sql = Sql.Format(sqlEmailDeleteIDChooser, extMailTypesList);
            // The transport filter is appended after the formatted text, so it joins the WHERE
            // clause with AND.
            sql += $" AND [Transport] IN ({extMailTypesList})";
            var lstExternalIDsToDel = Sql.ExecuteSQLGetIntList(sql, false);

            // External Emails - NOT Sent
            string sqlExtMailNotSent = "SELECT ID FROM [MessageQueue] WHERE [Sent]={false} AND [DateModified] < " +
                TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Today.AddDays(-90)) + " {!draft}";
            // Transport ID to filter
            sql = Sql.Format(sqlExtMailNotSent, extMailTypesList);
            sql += $" AND [Transport] IN ({extMailTypesList})";
            // Unsent external rows older than 90 days are added to the same ID list as the sent
            // ones, so one batch loop removes both groups.
            lstExternalIDsToDel.AddRange(Sql.ExecuteSQLGetIntList(sql, false));

            // The IDs are handled in chunks of numOfRowsToDeleteInBunch, each joined with commas
            // into one IN list; for example, 2500 IDs give three DELETE statements of 1000, 1000
            // and 500.
            foreach (var listChunk in lstInternalIDsToDel.Chunker(numOfRowsToDeleteInBunch))
            {
                // Skips an empty chunk so that no DELETE is built with an empty IN list.
                if (listChunk.ToList().Count > 0)
                {
                    var finalInternalMessageList = string.Join(",", listChunk);
                    Sql.Execute(Sql.Format("DELETE FROM [MessageQueue] WHERE ID IN (" + finalInternalMessageList + ")"));
                }
            }

            foreach (var listChunk in lstExternalIDsToDel.Chunker(numOfRowsToDeleteInBunch))
            {
                if (listChunk.ToList().Count > 0)
                {
                    var finalExternalMessageList = string.Join(",", listChunk);
                    Sql.Execute(Sql.Format("DELETE FROM [MessageQueue] WHERE ID IN (" + finalExternalMessageList + ")"));
                }
            }

            // delete cruft
            intMsgDeleteTypesList = $"'{eInternalMessageType.ObjectChangedNotification}', '{eInternalMessageType.ObjectCreatedNotification}', '{eInternalMessageType.ObjectDeletedNotification}', '{eInternalMessageType.ObjectPriorityChangedNotification}', '{eInternalMessageType.AccountManagerNotification}', '{eInternalMessageType.ContractSLATrigger}', '{eInternalMessageType.TechIncidentChased}', '{eInternalMessageType.TechIncidentInfoChanged}', '{eInternalMessageType.PropertyChangeNotification}', '{eInternalMessageType.Shutdown}', '{eInternalMessageType.ShutdownForUpdate}', '{eInternalMessageType.ShutdownImmediately}', '{eInternalMessageType.NonVisual}', '{eInternalMessageType.Exception}', '{eInternalMessageType.InstanceInfo}', '{eInternalMessageType.LockReleaseRequest}', '{eInternalMessageType.ServiceLevelAgreementCreated}'";
            // Unlike HourlyClean, this pass does not check Processed, so notification-type rows
            // older than one day are deleted even if no client handled them.
            sql = Sql.Format("delete from {0} where [DateModified] < " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Today.AddDays(-1)) + " {!dad}", DatabaseTableName);
            sql += $" and InternalMessageType in ({intMsgDeleteTypesList})";
            Sql.Execute(sql);
        }


        /// <summary>
        /// Processed rows of the first group of types are deleted at once, whatever their age.
        /// AccountManagerNotification and PropertyChangeNotification rows are kept for a day after
        /// their last change before being deleted.
        /// </summary>
        public static void HourlyClean()
        {
            var strDelTypes = $"'{eInternalMessageType.ObjectChangedNotification}', '{eInternalMessageType.ObjectCreatedNotification}', '{eInternalMessageType.ObjectDeletedNotification}', '{eInternalMessageType.ObjectPriorityChangedNotification}', '{eInternalMessageType.ContractSLATrigger}', '{eInternalMessageType.TechIncidentChased}', '{eInternalMessageType.TechIncidentInfoChanged}', '{eInternalMessageType.Shutdown}', '{eInternalMessageType.ShutdownForUpdate}', '{eInternalMessageType.ShutdownImmediately}', '{eInternalMessageType.NonVisual}', '{eInternalMessageType.Exception}', '{eInternalMessageType.InstanceInfo}', '{eInternalMessageType.LockReleaseRequest}', '{eInternalMessageType.ServiceLevelAgreementCreated}'";
            // delete cruft
            var sql = Sql.Format("delete from {0} where processed = {true} {!dad}", DatabaseTableName);
            sql += $" and InternalMessageType in ({strDelTypes})";
            Sql.Execute(sql);

            strDelTypes = $"'{eInternalMessageType.AccountManagerNotification}', '{eInternalMessageType.PropertyChangeNotification}'";
            // delete cruft
            sql = Sql.Format("delete from {0} where processed = {true} and [DateModified] < " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Today.AddDays(-1)) + " {!dad}", DatabaseTableName);
            sql += $" and InternalMessageType in ({strDelTypes})";
            Sql.Execute(sql);

        }

		/// <summary>
		/// Every row, with only the {!dad} filter applied.
		/// </summary>
		public static List<TMessageQueue> GetList()
		{
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
		}

        /// <summary>
        /// Filters by transport. The date range on DateAdded is applied only when both bounds are
        /// given, and both ends are inclusive. addedUserID narrows the result to rows added by that
        /// user.
        /// </summary>
        public static List<TMessageQueue> GetList(eMessageTransport messageTransportType, DateTime? from, DateTime? to, int? addedUserID)
        {
            string strFrom = "";
            string strTo = "";
            var sqlText = @"select * from {0} where [Transport]='{1}' ";

            if (from.HasValue && to.HasValue)
            {
                strFrom = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(from.Value);
                strTo = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(to.Value);

                sqlText += "and [DateAdded]>=" + strFrom + " AND [DateAdded]<=" + strTo;
            }

            if (addedUserID != null)
            {
                var addUserIDStr = addedUserID.Value.ToString();
                sqlText += " and [AddedUserID] = " + addUserIDStr + " ";
            }

            sqlText += " {!dad}";

            // For Internal, only rows whose subject is 'Internal.Message' are returned, which
            // matches the subjects built by the constructors for the Message type.
            if (messageTransportType == eMessageTransport.Internal)
            {
                sqlText += " and [Subject] = 'Internal.Message'";
            }

            return GetList(Sql.Format(sqlText, DatabaseTableName, messageTransportType));
        }

        /// <summary>
        /// Unprocessed Internal rows for every recipient.
        /// </summary>
        public static List<TMessageQueue> GetInternal()
		{
			return GetList(Sql.Format("select * from {0} where [Transport]='{1}' and [processed]={false} {!dad}", DatabaseTableName, eMessageTransport.Internal.ToString()));
		}

        /// <summary>
        /// Returns unprocessed internal rows addressed to the current session, plus rows for the
        /// current user whose target session is not found in the licence table. An SqlException
        /// that mentions a deadlock gives an empty list; any other SqlException is rethrown.
        /// </summary>
        public static List<TMessageQueue> GetMyInternal()
        {

            string sql = "select * from {0} where [Transport]='{1}' and ";

            // Send to specific user session ID or to the user if they have logged out.
            sql += "([to]='{2}' or (";

            // Send to the user if they have logged out.
            sql += "[toUserID]={3} and [to] not in (select [sessionID] from " + TLicence.DatabaseTableName + " where [SessionID] <> null) ";

            // Set that the message hasn't been processed.            
            sql += ")) and [processed]={false} {!dad}";
            
            // The placeholders {0} to {3} are filled with the table, the transport name, the
            // current session ID and the current user ID.
            sql = Sql.Format(sql, DatabaseTableName, eMessageTransport.Internal.ToString(), TContext.Current.UserInfo.SessionID.ToString(), TContext.Current.UserInfo.UserID.ToString());

            List<TMessageQueue> messageQueue = new List<TMessageQueue>();
            try
            {
                messageQueue = GetList(sql);
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                // We'll ignore deadlock errors to save dangerous abends.
                if (!e.Message.Contains("deadlock"))
                    throw e;
            }
            return messageQueue;
        }

        public static List<TMessageQueue> GetUnprocessed()
        {
            return GetList(Sql.Format("select * from {0} where processed={false} {!dad}", DatabaseTableName));
        }

		/// <summary>
		/// Shared loader for every query: it builds a new record for each row and fills it with
		/// LoadData. A null reader gives an empty list, and GetListEnd runs in finally so the
		/// reader is released even when loading throws.
		/// </summary>
		private static List<TMessageQueue> GetList(string sqlText)
		{
			TMessageQueue dataClass = new TMessageQueue();
			List<TMessageQueue> list = new List<TMessageQueue>();

            TSuperBase.DbContainer c = new TSuperBase.DbContainer();
            // -1 turns off the row limit, so the loop reads every row.
            int maxRecords = -1;

            try
            {
                c = GetListStart(sqlText, null, null, false);
                if (c.dataReader == null)
                    return list;

                int count = 0;
                while (c.dataReader.Read())
                {
                    count++;
                    dataClass = new TMessageQueue();
                    dataClass.LoadData(c.dataReader, false);

                    list.Add(dataClass);

                    if (maxRecords >= 0 && count >= maxRecords)
                        break;
                }
            }
            finally
            {
                TSuperBase.GetListEnd(c, null);
            }
			return list;
		}


        // *********** PROTECTED OVERRIDES **************

        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Delete;
        }

        /// <summary>
        /// Writes all columns through DoUpdate, but only when something changed or the save is a
        /// draft; otherwise nothing is written and ID and VersionNumber stay as they are.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList cols = new ArrayList();
			int iVersionNumber = VersionNumber;

			// Set update only info.
			if (_newRecord)
			{
				_ClientMachine = TContext.Current.UserInfo.MachineName;
				_ClientApplication = TContext.Current.ApplicationFlavour.DisplayName;
				_ClientSessionID = TContext.Current.UserInfo.SessionID.ToString();
			}

            if (SomethingChanged || isDraft)
			{
				// Enum values are stored as their names, which is what LoadDataSpecific parses and
				// what the SQL IN lists compare against.
				cols.Add(new columnInfo("Transport", this.Transport.ToString()));
				cols.Add(new columnInfo("InternalMessageType", this.InternalMessageType.ToString()));
				cols.Add(new columnInfo("To", this.To));
				cols.Add(new columnInfo("ToUserID", this.ToUserID));
				cols.Add(new columnInfo("From", this.From));
				cols.Add(new columnInfo("Message", this.Message));
				cols.Add(new columnInfo("AdditionalData", this.AdditionalData));
				cols.Add(new columnInfo("Subject", this.Subject));
				cols.Add(new columnInfo("Attempts", this.Attempts));
				cols.Add(new columnInfo("LastAttempt", this.LastAttempt));
				cols.Add(new columnInfo("NextAttempt", this.NextAttempt));
				cols.Add(new columnInfo("Sent", this.Sent));
				cols.Add(new columnInfo("Processed", this.Processed));
				cols.Add(new columnInfo("OnHold", this.OnHold));
				cols.Add(new columnInfo("DeleteAttachementAfterSent", this.DeleteAttachementAfterSent));
				cols.Add(new columnInfo("SMTPHTML", this.SMTPHTML));
				cols.Add(new columnInfo("SMTPSendReport", this.SMTPSendReport));
				cols.Add(new columnInfo("Status", this.Status));
				cols.Add(new columnInfo("ClientMachine", this._ClientMachine));
				cols.Add(new columnInfo("ClientApplication", this._ClientApplication));
				cols.Add(new columnInfo("ClientSessionID", this._ClientSessionID));
				cols.Add(new columnInfo("ServerMachine", this.ServerMachine));
				cols.Add(new columnInfo("ServerApplication", this.ServerApplication));
				cols.Add(new columnInfo("ForeignID", this.ForeignID));
				cols.Add(new columnInfo("ForeignTable", this.ForeignTable));
				cols.Add(new columnInfo("DocumentIDs", this.DocumentIDs));
				cols.Add(new columnInfo("PrintTemplateID", this.PrintTemplateID));
				cols.Add(new columnInfo("BaseObjectID", this.BaseObjectID));
				cols.Add(new columnInfo("BaseObjectType", this.BaseObjectType));
				cols.Add(new columnInfo("IncludeGarroraCert", this.IncludeGarroraCert));
				cols.Add(new columnInfo("MSTeamsWebHookID", this.MSTeamsWebHookID));
                cols.Add(new columnInfo("MessageUsingFormattedText", MessageUsingFormattedText));
                // DoUpdate returns the row ID and updates the version number through the ref
                // argument, which is then copied back to VersionNumber.
                ID = DoUpdate(cols, ref iVersionNumber, isDraft);
				VersionNumber = iVersionNumber;
			}
		}

		/// <summary>
		/// Reads the columns in order. If a column is missing, the IndexOutOfRangeException is
		/// passed to MissingColumnError, and the fields after that column keep their earlier
		/// values.
		/// </summary>
		protected override void LoadDataSpecific(DbDataReader dr)
		{
			string transport = null;
			string internalMessageType = null;
			try 
			{
				transport = AssignValue(transport, dr["Transport"]);
				// When the column gives null, the enum field keeps its current value.
				if(transport != null)
				{
					try
					{
						// Enum.Parse is case-sensitive here, so "SMTP" parses but "smtp" throws
						// and the row's transport becomes Unknown.
						_Transport = (eMessageTransport)Enum.Parse(typeof(eMessageTransport), transport);
					}
					catch
					{
						_Transport = eMessageTransport.Unknown;
					}
				}
				internalMessageType = AssignValue(internalMessageType, dr["InternalMessageType"]);
				if(internalMessageType != null)
				{
					try
					{
						_InternalMessageType = (eInternalMessageType)Enum.Parse(typeof(eInternalMessageType), internalMessageType);
					}
					catch
					{
						// An internal type name that cannot be parsed becomes Undefined, so
						// ReminderType returns Off for that row.
						_InternalMessageType = eInternalMessageType.Undefined;
					}
				}
				_To = AssignValue(_To, dr["To"]);
				_ToUserID = AssignValue(_ToUserID, dr["ToUserID"]);
				_From = AssignValue(_From, dr["From"]);
				_Message = AssignValue(_Message, dr["Message"]);
				_AdditionalData = AssignValue(_AdditionalData, dr["AdditionalData"]);
				_Subject = AssignValue(_Subject, dr["Subject"]);
				_Attempts = AssignValue(_Attempts, dr["Attempts"]);
				_LastAttempt = AssignValue(_LastAttempt, dr["LastAttempt"]);
				_NextAttempt = AssignValue(_NextAttempt, dr["NextAttempt"]);
				_Sent = AssignValue(_Sent, dr["Sent"]);
				_Processed = AssignValue(_Processed, dr["Processed"]);
				_OnHold = AssignValue(_OnHold, dr["OnHold"]);
				_SMTPHTML = AssignValue(_SMTPHTML, dr["SMTPHTML"]);
                _SMTPSendReport = AssignValue(_SMTPSendReport, dr["SMTPSendReport"]);
				_DeleteAttachementAfterSent = AssignValue(_DeleteAttachementAfterSent, dr["DeleteAttachementAfterSent"]);
				_Status = AssignValue(_Status, dr["Status"]);
				_ClientMachine = AssignValue(_ClientMachine, dr["ClientMachine"]);
				_ClientApplication = AssignValue(_ClientApplication, dr["ClientApplication"]);
				_ClientSessionID = AssignValue(_ClientSessionID, dr["ClientSessionID"]);
				_ServerMachine = AssignValue(_ServerMachine, dr["ServerMachine"]);
				_ServerApplication = AssignValue(_ServerApplication, dr["ServerApplication"]);
				_ForeignID = AssignValue(_ForeignID, dr["ForeignID"]);
				_ForeignTable = AssignValue(_ForeignTable, dr["ForeignTable"]);
				_DocumentIDs = AssignValue(_DocumentIDs, dr["DocumentIDs"]);
				_baseObjectID = AssignValue(_baseObjectID, dr["BaseObjectID"]);
				_printTemplateID = AssignValue(_printTemplateID, dr["PrintTemplateID"]);
				_baseObjectType = AssignValue(_baseObjectType, dr["BaseObjectType"]);
				_IncludeGarroraCert = AssignValue(_IncludeGarroraCert, dr["IncludeGarroraCert"]);
				_MSTeamsWebHookID = AssignValue(_MSTeamsWebHookID, dr["MSTeamsWebHookID"]);
                _MessageUsingFormattedText = AssignValue(_MessageUsingFormattedText, dr["MessageUsingFormattedText"]);
            }
			catch(IndexOutOfRangeException ie)
			{
				MissingColumnError(DatabaseTableName, ie.Message);
			}
		}
	}
}
