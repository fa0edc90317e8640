// Stand-in for the Redemption COM library (namespace Redemption: the RDO* MAPI objects, SafeAppointmentItem
// and MAPITable) over an Outlook profile: Outlook and its MAPI stores are a host program that can't be had
// here. It is a plain in-memory store, not a rebuild: a profile (by name, kept for the life of the process)
// holds one store with the default folders; items are created in a folder, saved, read back by entry id,
// changed and deleted. Item properties live in one property bag keyed by MAPI property tag, so what the
// code writes through SafeAppointmentItem[tag] is what the typed members and MAPITable rows read. Named
// property ids are handed out per (property set, id) pair. A recurrence blob is stored as written, not
// decoded. Only the members that GarroraRedemption and TOutlookSynchroniser call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Redemption
{
    public enum rdoAccountType
    {
        atMAPI = 0,
        atPOP3 = 1,
        atIMAP = 2,
        atHTTP = 3,
        atLDAP = 4,
        atExchange = 5,
    }

    public enum rdoDefaultFolders
    {
        olFolderOutbox = 4,
        olFolderSentMail = 5,
        olFolderInbox = 6,
        olFolderCalendar = 9,
    }

    public enum rdoAddressType
    {
        atEmail1 = 0,
    }

    public enum rdoMailRecipientType
    {
        olTo = 1,
        olCC = 2,
        olBCC = 3,
    }

    public enum rdoSensitivity
    {
        olNormal = 0,
        olPersonal = 1,
        olPrivate = 2,
        olConfidential = 3,
    }

    public enum rdoImportance
    {
        olImportanceLow = 0,
        olImportanceNormal = 1,
        olImportanceHigh = 2,
    }

    public enum rdoBusyStatus
    {
        olFree = 0,
        olTentative = 1,
        olBusy = 2,
        olOutOfOffice = 3,
    }

    public enum rdoRecurrenceType
    {
        olRecursDaily = 0,
        olRecursWeekly = 1,
        olRecursMonthly = 2,
        olRecursMonthNth = 3,
        olRecursYearly = 5,
        olRecursYearNth = 6,
    }

    public enum rdoRecurrenceEndKind
    {
        rekEndByDate = 0,
        rekEndAfterOccurrences = 1,
        rekEndNever = 2,
    }

    /// <summary>Property tags and ids: named ids are handed out once per (set, id) pair.</summary>
    internal static class PropTags
    {
        public const int PT_LONG = 0x0003;
        public const int PT_BOOLEAN = 0x000B;
        public const int PT_SYSTIME = 0x0040;
        public const int PT_BINARY = 0x0102;
        public const int PR_LONGTERM_ENTRYID_FROM_TABLE = 0x66700102;
        public const string PSETID_Appointment = "{00062002-0000-0000-C000-000000000046}";

        private static readonly Dictionary<string, int> _named = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public static int GetIDsFromNames(string propertySet, object id)
        {
            lock (_named)
            {
                // Named ids live in one table for the whole process, so every profile and store
                // gets the same id for a given (set, id) pair, where MAPI maps named properties
                // separately in each store.
                string key = propertySet + "/" + Convert.ToString(id);
                int propID;
                if (!_named.TryGetValue(key, out propID))
                {
                    propID = 0x8000 + _named.Count;
                    _named.Add(key, propID);
                }
                return propID << 16;
            }
        }

        public static int ApptStart { get { return GetIDsFromNames(PSETID_Appointment, 33293) | PT_SYSTIME; } }
        public static int ApptEnd { get { return GetIDsFromNames(PSETID_Appointment, 33294) | PT_SYSTIME; } }
        public static int ApptRecurring { get { return GetIDsFromNames(PSETID_Appointment, 33315) | PT_BOOLEAN; } }
        public static int ApptRecurrenceState { get { return GetIDsFromNames(PSETID_Appointment, 33302) | PT_BINARY; } }

        /// <summary>Binary values come back as arrays of boxed bytes, the shape a COM variant array has.</summary>
        public static object ToVariant(object value)
        {
            byte[] bytes = value as byte[];
            if (bytes == null)
            {
                return value;
            }
            object[] result = new object[bytes.Length];
            for (int i = 0; i < bytes.Length; i++)
            {
                result[i] = bytes[i];
            }
            return result;
        }

        public static string NewEntryID()
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Guid.NewGuid().ToByteArray())
            {
                sb.Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        public static COMException NotFound(string what)
        {
            return new COMException("Error in " + what + ": MAPI_E_NOT_FOUND", unchecked((int)0x8004010F));
        }
    }

    /// <summary>A mail profile: its store and accounts, kept by name for the life of the process.</summary>
    internal class Profile
    {
        private static readonly Dictionary<string, Profile> _profiles = new Dictionary<string, Profile>(StringComparer.OrdinalIgnoreCase);

        public readonly List<RDOStore> Stores = new List<RDOStore>();
        public readonly RDOAccounts Accounts = new RDOAccounts();

        public static Profile Get(string name)
        {
            lock (_profiles)
            {
                Profile profile;
                if (!_profiles.TryGetValue(name, out profile))
                {
                    profile = new Profile();
                    profile.Stores.Add(new RDOStore("Personal Folders"));
                    profile.Accounts.Add(new RDOMAPIAccount(name));
                    _profiles.Add(name, profile);
                }
                return profile;
            }
        }
    }

    public class RDOSession
    {
        private Profile _profile;

        public void Logon(object ProfileName = null, object Password = null, object ShowDialog = null, object NewSession = null, object ParentWindowHandle = null, object NoMailMessage = null)
        {
            string name = Convert.ToString(ProfileName);
            // An empty or missing name picks a profile called Outlook, and any name not seen
            // before is created on the spot with one store. The library instead logs on to the
            // default profile and fails on a profile that doesn't exist. Password, ShowDialog and
            // the other arguments are ignored here.
            _profile = Profile.Get(string.IsNullOrEmpty(name) ? "Outlook" : name);
        }

        public void Logoff()
        {
            _profile = null;
        }

        public bool LoggedOn
        {
            get { return _profile != null; }
        }

        private Profile LoggedOnProfile
        {
            get
            {
                if (_profile == null)
                {
                    throw new COMException("The session is not logged on: MAPI_E_LOGON_FAILED", unchecked((int)0x80040111));
                }
                return _profile;
            }
        }

        public RDOStores Stores
        {
            get { return new RDOStores(LoggedOnProfile.Stores); }
        }

        public RDOAccounts Accounts
        {
            get { return LoggedOnProfile.Accounts; }
        }

        public RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType)
        {
            return LoggedOnProfile.Stores[0].GetDefaultFolder(FolderType);
        }

        public RDOMail GetMessageFromID(string EntryIDMessage, object EntryIDStore = null, object Flags = null)
        {
            string storeID = EntryIDStore as string;
            foreach (RDOStore store in LoggedOnProfile.Stores)
            {
                if (string.IsNullOrEmpty(storeID) || store.EntryID == storeID)
                {
                    RDOMail found = store.FindMessage(EntryIDMessage);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            throw PropTags.NotFound("IMAPISession::OpenEntry");
        }
    }

    public class RDOStores : IEnumerable<RDOStore>
    {
        private readonly List<RDOStore> _stores;

        internal RDOStores(List<RDOStore> stores)
        {
            _stores = stores;
        }

        public int Count
        {
            get { return _stores.Count; }
        }

        public IEnumerator<RDOStore> GetEnumerator()
        {
            return _stores.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class RDOStore
    {
        private readonly RDOFolder _root;
        private readonly Dictionary<rdoDefaultFolders, RDOFolder> _defaultFolders = new Dictionary<rdoDefaultFolders, RDOFolder>();

        internal RDOStore(string name)
        {
            Name = name;
            EntryID = PropTags.NewEntryID();
            _root = new RDOFolder(this, null, "Top of Personal Folders");
            _defaultFolders.Add(rdoDefaultFolders.olFolderInbox, _root.Folders.Add("Inbox"));
            _defaultFolders.Add(rdoDefaultFolders.olFolderOutbox, _root.Folders.Add("Outbox"));
            _defaultFolders.Add(rdoDefaultFolders.olFolderSentMail, _root.Folders.Add("Sent Items"));
            _defaultFolders.Add(rdoDefaultFolders.olFolderCalendar, _root.Folders.Add("Calendar"));
        }

        public string EntryID { get; private set; }

        public string Name { get; set; }

        public RDOFolder IPMRootFolder
        {
            get { return _root; }
        }

        public RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType)
        {
            return _defaultFolders[FolderType];
        }

        public RDOFolder GetFolderFromID(string EntryID, object Flags = null)
        {
            RDOFolder found = FindFolder(_root, EntryID);
            if (found == null)
            {
                throw PropTags.NotFound("IMsgStore::OpenEntry");
            }
            return found;
        }

        private static RDOFolder FindFolder(RDOFolder folder, string entryID)
        {
            if (folder.EntryID == entryID)
            {
                return folder;
            }
            foreach (RDOFolder child in folder.Folders)
            {
                RDOFolder found = FindFolder(child, entryID);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        internal RDOMail FindMessage(string entryID)
        {
            return FindMessage(_root, entryID);
        }

        private static RDOMail FindMessage(RDOFolder folder, string entryID)
        {
            RDOMail found = folder.Items.Find(entryID);
            if (found != null)
            {
                return found;
            }
            foreach (RDOFolder child in folder.Folders)
            {
                found = FindMessage(child, entryID);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public class RDOFolder
    {
        internal RDOFolder(RDOStore store, RDOFolder parent, string name)
        {
            Store = store;
            Parent = parent;
            Name = name;
            EntryID = PropTags.NewEntryID();
            Folders = new RDOFolders(this);
            Items = new RDOItems(this);
        }

        public string EntryID { get; private set; }

        public string Name { get; set; }

        public RDOStore Store { get; private set; }

        public RDOFolder Parent { get; private set; }

        public RDOFolders Folders { get; private set; }

        public RDOItems Items { get; private set; }

        public int GetIDsFromNames(string GUID, object ID)
        {
            return PropTags.GetIDsFromNames(GUID, ID);
        }
    }

    public class RDOFolders : IEnumerable<RDOFolder>
    {
        private readonly RDOFolder _parent;
        private readonly List<RDOFolder> _folders = new List<RDOFolder>();
        private int _cursor;

        internal RDOFolders(RDOFolder parent)
        {
            _parent = parent;
        }

        public int Count
        {
            get { return _folders.Count; }
        }

        public RDOFolder Add(string Name)
        {
            RDOFolder folder = new RDOFolder(_parent.Store, _parent, Name);
            _folders.Add(folder);
            return folder;
        }

        public RDOFolder GetFirst()
        {
            _cursor = 0;
            return GetNext();
        }

        public RDOFolder GetNext()
        {
            if (_cursor >= _folders.Count)
            {
                return null;
            }
            return _folders[_cursor++];
        }

        public IEnumerator<RDOFolder> GetEnumerator()
        {
            return _folders.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>The saved items of a folder, numbered from 1.</summary>
    public class RDOItems : IEnumerable
    {
        private readonly RDOFolder _folder;
        private readonly List<RDOMail> _items = new List<RDOMail>();

        internal RDOItems(RDOFolder folder)
        {
            _folder = folder;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        [System.Runtime.CompilerServices.IndexerName("ByIndex")]
        public RDOMail this[int Index]
        {
            get { return Item(Index); }
        }

        public RDOMail Item(object Index)
        {
            return _items[Convert.ToInt32(Index) - 1];
        }

        /// <summary>
        /// A new item of the given message class (a string) or type; it is kept in the folder once saved.
        /// </summary>
        public RDOMail Add(object Type = null)
        {
            // With no Type the stub makes an IPM.Note in any folder. An olItemType number is not
            // read as a type either, so it also gives a note. In the library, a missing Type gives
            // the folder's default item type, such as an appointment in Calendar.
            Type type = Type as Type;
            string messageClass = Type as string;
            RDOMail item;
            if ((type != null && typeof(RDOAppointmentItem).IsAssignableFrom(type)) ||
                (messageClass != null && messageClass.StartsWith("IPM.Appointment", StringComparison.OrdinalIgnoreCase)))
            {
                item = new RDOAppointmentItem();
            }
            else
            {
                item = new RDOMail();
                item.MessageClass = messageClass ?? "IPM.Note";
            }
            item.Parent = _folder;
            return item;
        }

        internal void Keep(RDOMail item)
        {
            if (!_items.Contains(item))
            {
                _items.Add(item);
            }
        }

        internal void Remove(RDOMail item)
        {
            _items.Remove(item);
        }

        internal RDOMail Find(string entryID)
        {
            return _items.Find(o => o.EntryID == entryID);
        }

        internal List<RDOMail> ToList()
        {
            return new List<RDOMail>(_items);
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    public class RDOMail
    {
        internal readonly Dictionary<int, object> Props = new Dictionary<int, object>();

        public RDOMail()
        {
            EntryID = "";
            MessageClass = "IPM.Note";
            Importance = (int)rdoImportance.olImportanceNormal;
            Sensitivity = (int)rdoSensitivity.olNormal;
            LastModificationTime = DateTime.Now;
            Attachments = new RDOAttachments();
            Recipients = new RDORecipients();
        }

        /// <summary>Empty until the item is first saved.</summary>
        public string EntryID { get; private set; }

        public RDOFolder Parent { get; internal set; }

        public string MessageClass { get; set; }

        /// <summary>
        /// Subject, Body, HTMLBody and the other plain properties are kept outside Props. A write
        /// through SafeAppointmentItem[tag] with their tags doesn't change them, and these members
        /// don't show up in MAPITable rows. Only Start, End and IsRecurring go through the bag. In
        /// the library, each typed member reads and writes its MAPI property.
        /// </summary>
        public string Subject { get; set; }

        public string Body { get; set; }

        public string HTMLBody { get; set; }

        public bool ReadReceiptRequested { get; set; }

        public int Importance { get; set; }

        public int Sensitivity { get; set; }

        public DateTime LastModificationTime { get; private set; }

        public bool Sent { get; private set; }

        public RDOAttachments Attachments { get; private set; }

        public RDORecipients Recipients { get; private set; }

        internal object GetProp(int tag)
        {
            object value;
            return Props.TryGetValue(tag, out value) ? value : null;
        }

        public void Save()
        {
            if (EntryID == "")
            {
                EntryID = PropTags.NewEntryID();
            }
            LastModificationTime = DateTime.Now;
            Parent.Items.Keep(this);
        }

        /// <summary>Submits the message: it is saved and moved from its folder to Sent Items.</summary>
        public void Send()
        {
            // Nothing is delivered, and the recipients are neither checked nor resolved: the item
            // is marked sent and moved straight to Sent Items. The library instead hands the
            // message to the spooler for sending.
            Save();
            Sent = true;
            RDOFolder sentItems = Parent.Store.GetDefaultFolder(rdoDefaultFolders.olFolderSentMail);
            if (sentItems != Parent)
            {
                Parent.Items.Remove(this);
                Parent = sentItems;
                Parent.Items.Keep(this);
            }
        }

        public void Delete(object DeleteFlags = null)
        {
            Parent.Items.Remove(this);
        }
    }

    public class RDOAppointmentItem : RDOMail
    {
        private RDORecurrencePattern _recurrencePattern;

        public RDOAppointmentItem()
        {
            MessageClass = "IPM.Appointment";
            Start = DateTime.Today;
            End = DateTime.Today.AddMinutes(30);
            Props[PropTags.ApptRecurring] = false;
            BusyStatus = rdoBusyStatus.olBusy;
        }

        public DateTime Start
        {
            get { return (DateTime)GetProp(PropTags.ApptStart); }
            set { Props[PropTags.ApptStart] = value; }
        }

        public DateTime End
        {
            get { return (DateTime)GetProp(PropTags.ApptEnd); }
            set { Props[PropTags.ApptEnd] = value; }
        }

        public bool IsRecurring
        {
            get { return Convert.ToBoolean(GetProp(PropTags.ApptRecurring)); }
        }

        public bool AllDayEvent { get; set; }

        public rdoBusyStatus BusyStatus { get; set; }

        public string Location { get; set; }

        public bool ReminderSet { get; set; }

        public int ReminderMinutesBeforeStart { get; set; }

        /// <summary>The item's pattern; asking for it makes the item recurring (daily from its start, no end).</summary>
        public RDORecurrencePattern GetRecurrencePattern()
        {
            if (_recurrencePattern == null)
            {
                _recurrencePattern = new RDORecurrencePattern
                {
                    RecurrenceType = rdoRecurrenceType.olRecursDaily,
                    Interval = 1,
                    PatternStartDate = Start.Date,
                    PatternEndKind = rdoRecurrenceEndKind.rekEndNever,
                    PatternEndDate = DateTime.MaxValue.Date,
                    DayOfMonth = Start.Day,
                    MonthOfYear = Start.Month,
                };
                Props[PropTags.ApptRecurring] = true;
            }
            return _recurrencePattern;
        }

        public void ClearRecurrencePattern()
        {
            _recurrencePattern = null;
            Props[PropTags.ApptRecurring] = false;
            Props.Remove(PropTags.ApptRecurrenceState);
        }
    }

    public class RDORecurrencePattern
    {
        public rdoRecurrenceType RecurrenceType { get; set; }

        public int DayOfWeekMask { get; set; }

        public int DayOfMonth { get; set; }

        public int MonthOfYear { get; set; }

        public int Instance { get; set; }

        public int Interval { get; set; }

        public int Occurrences { get; set; }

        public DateTime PatternStartDate { get; set; }

        public DateTime PatternEndDate { get; set; }

        public rdoRecurrenceEndKind PatternEndKind { get; set; }
    }

    public class RDOAttachments : IEnumerable<RDOAttachment>
    {
        private readonly List<RDOAttachment> _attachments = new List<RDOAttachment>();

        public int Count
        {
            get { return _attachments.Count; }
        }

        /// <summary>Source is a file path or the content as bytes.</summary>
        public RDOAttachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            RDOAttachment attachment = new RDOAttachment();
            string path = Source as string;
            if (path != null)
            {
                attachment.Content = File.ReadAllBytes(path);
                attachment.FileName = Path.GetFileName(path);
            }
            else
            {
                // Any source other than a path must be a byte[] here, or the cast throws
                // InvalidCastException. Type and Position are ignored. The library also takes a
                // message or item as the source.
                attachment.Content = (byte[])Source;
            }
            attachment.DisplayName = (DisplayName as string) ?? attachment.FileName;
            _attachments.Add(attachment);
            return attachment;
        }

        public IEnumerator<RDOAttachment> GetEnumerator()
        {
            return _attachments.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class RDOAttachment
    {
        internal byte[] Content;

        public string FileName { get; set; }

        public string DisplayName { get; set; }
    }

    public class RDORecipients : IEnumerable<RDORecipient>
    {
        private readonly List<RDORecipient> _recipients = new List<RDORecipient>();

        public int Count
        {
            get { return _recipients.Count; }
        }

        public RDORecipient AddEx(string Name, string Address, object AddressType, object Type)
        {
            RDORecipient recipient = new RDORecipient { Name = Name, Address = Address, Type = (rdoMailRecipientType)Type };
            _recipients.Add(recipient);
            return recipient;
        }

        /// <summary>A recipient resolves when it has an address; true when all do.</summary>
        public bool ResolveAll(object ShowDialog = null, object ParentWndHandle = null)
        {
            bool all = true;
            foreach (RDORecipient recipient in _recipients)
            {
                // Only a non-empty address counts as resolved; no address book is searched. In the
                // library, names are resolved against the profile's address lists.
                recipient.Resolved = !string.IsNullOrEmpty(recipient.Address);
                all = all && recipient.Resolved;
            }
            return all;
        }

        public IEnumerator<RDORecipient> GetEnumerator()
        {
            return _recipients.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class RDORecipient
    {
        public string Name { get; set; }

        public string Address { get; set; }

        public rdoMailRecipientType Type { get; set; }

        public bool Resolved { get; internal set; }
    }

    /// <summary>The profile's accounts, numbered from 1.</summary>
    public class RDOAccounts : IEnumerable<RDOAccount>
    {
        private readonly List<RDOAccount> _accounts = new List<RDOAccount>();

        public int Count
        {
            get { return _accounts.Count; }
        }

        public RDOAccount this[int Index]
        {
            get { return _accounts[Index - 1]; }
        }

        internal void Add(RDOAccount account)
        {
            _accounts.Add(account);
        }

        public IEnumerator<RDOAccount> GetEnumerator()
        {
            return _accounts.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public abstract class RDOAccount
    {
        protected RDOAccount(rdoAccountType accountType, string name)
        {
            AccountType = accountType;
            Name = name;
        }

        public rdoAccountType AccountType { get; private set; }

        public string Name { get; set; }
    }

    public class RDOMAPIAccount : RDOAccount
    {
        public RDOMAPIAccount(string name) : base(rdoAccountType.atMAPI, name) { }
    }

    public class RDOPOP3Account : RDOAccount
    {
        public RDOPOP3Account(string name) : base(rdoAccountType.atPOP3, name) { }

        public string ReplyAddress { get; set; }
    }

    public class RDOIMAPAccount : RDOAccount
    {
        public RDOIMAPAccount(string name) : base(rdoAccountType.atIMAP, name) { }

        public string ReplyAddress { get; set; }
    }

    public class RDOHTTPAccount : RDOAccount
    {
        public RDOHTTPAccount(string name) : base(rdoAccountType.atHTTP, name) { }

        public string ReplyAddress { get; set; }
    }

    public class RDOLDAPAccount : RDOAccount
    {
        public RDOLDAPAccount(string name) : base(rdoAccountType.atLDAP, name) { }

        public string UserName { get; set; }
    }

    /// <summary>Reads and writes an item's properties by tag.</summary>
    public class SafeAppointmentItem
    {
        public object Item { get; set; }

        private RDOMail Mail
        {
            get { return (RDOMail)Item; }
        }

        public int GetIDsFromNames(string GUID, object ID)
        {
            return PropTags.GetIDsFromNames(GUID, ID);
        }

        [System.Runtime.CompilerServices.IndexerName("Fields")]
        public object this[int PropTag]
        {
            get { return PropTags.ToVariant(Mail.GetProp(PropTag)); }
            set { Mail.Props[PropTag] = value; }
        }
    }

    /// <summary>
    /// What the code hands to Marshal.ReleaseComObject derives from this: Mono takes an object
    /// created as a COM wrapper, made here by the creation callback each such class registers.
    /// </summary>
    [ComImport, Guid("5E4C1A2B-7D3F-4E8A-9B6C-0F1D2E3A4B5C")]
    public class ComWrapped
    {
    }

    /// <summary>A table over a folder's items: one row per item, one value per column tag.</summary>
    public class MAPITable : ComWrapped
    {
        private List<RDOMail> _rows;
        private int _cursor;

        static MAPITable()
        {
            ExtensibleClassFactory.RegisterObjectCreationCallback(outer => Marshal.GetIUnknownForObject(new object()));
        }

        /// <summary>The RDOItems of a folder.</summary>
        public object Item { get; set; }

        /// <summary>The column property tags (int[]).</summary>
        public object Columns { get; set; }

        public void GoToFirst()
        {
            // Item must be an RDOItems here, or the cast throws InvalidCastException. The library
            // also takes a folder and reads its contents table.
            _rows = ((RDOItems)Item).ToList();
            _cursor = 0;
        }

        public object GetRow()
        {
            if (_rows == null)
            {
                GoToFirst();
            }
            if (_cursor >= _rows.Count)
            {
                return null;
            }
            RDOMail mail = _rows[_cursor++];
            int[] columns = (int[])Columns;
            object[] row = new object[columns.Length];
            for (int i = 0; i < columns.Length; i++)
            {
                if (columns[i] == PropTags.PR_LONGTERM_ENTRYID_FROM_TABLE)
                {
                    byte[] entryID = new byte[mail.EntryID.Length / 2];
                    for (int b = 0; b < entryID.Length; b++)
                    {
                        entryID[b] = Convert.ToByte(mail.EntryID.Substring(b * 2, 2), 16);
                    }
                    row[i] = PropTags.ToVariant(entryID);
                }
                else
                {
                    row[i] = PropTags.ToVariant(mail.GetProp(columns[i]));
                }
            }
            return row;
        }
    }
}
