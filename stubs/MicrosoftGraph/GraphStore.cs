// Stand-in for the Microsoft Graph v4 client: GraphStore is the in-memory Microsoft 365 tenant the
// requests are carried out against (one signed-in user "me": calendars and events with their open
// extensions and recurrences, mail folders and messages with attachments, drives and their items,
// sites, groups, schema extensions). What is written is kept; reads, filters, calendar views,
// instances and delta rounds are answered from what was written.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;

namespace Microsoft.Graph
{
    public class GraphStore
    {
        public static GraphStore Default { get; set; } = new GraphStore();

        /// <summary>Items a page holds when the request sets no $top (Graph's own default).</summary>
        public const int PageSize = 10;

        internal const string OccurrenceMark = "_OCC_";

        private readonly object _lock = new object();
        private readonly Dictionary<string, List<Entity>> _collections = new Dictionary<string, List<Entity>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _home = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, long> _versions = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Tuple<long, string, string>> _removals = new List<Tuple<long, string, string>>();
        private readonly Dictionary<string, HashSet<string>> _cancelled = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, byte[]> _contents = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, UploadSessionState> UploadSessions = new Dictionary<string, UploadSessionState>(StringComparer.OrdinalIgnoreCase);

        private static readonly JsonSerializerSettings _json = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            NullValueHandling = NullValueHandling.Ignore
        };

        public GraphStore(string userPrincipalName = "user@tenant.example", string displayName = "Signed-in user")
        {
            UserPrincipalName = userPrincipalName;
            DisplayName = displayName;
        }

        public string UserPrincipalName { get; private set; }
        public string DisplayName { get; private set; }
        public long Version { get; private set; }

        internal object Run(Func<GraphStore, object> work)
        {
            lock (_lock)
            {
                return work(this);
            }
        }

        internal class UploadSessionState
        {
            public string ParentPath;
            public string Name;
            public string MessagePath;
            public AttachmentItem Attachment;
            public string ConflictBehavior;
            public MemoryStream Data = new MemoryStream();
            public long Expected;
        }

        #region Paths

        private class Target
        {
            public string Collection;
            public string Id;
        }

        private List<Entity> Coll(string key)
        {
            if (!_collections.TryGetValue(key, out List<Entity> list))
            {
                list = new List<Entity>();
                _collections[key] = list;
            }
            return list;
        }

        private Entity Find(string id, string collection = null)
        {
            if (id == null)
                return null;
            if (collection != null && _collections.TryGetValue(collection, out List<Entity> list))
            {
                Entity found = list.Find(e => string.Equals(e.Id, id, StringComparison.OrdinalIgnoreCase));
                if (found != null)
                    return found;
            }
            if (_home.TryGetValue(id, out string home) && _collections.TryGetValue(home, out List<Entity> homeList))
                return homeList.Find(e => string.Equals(e.Id, id, StringComparison.OrdinalIgnoreCase));
            return null;
        }

        private Entity Put(string collection, Entity entity)
        {
            if (string.IsNullOrEmpty(entity.Id))
                entity.Id = Guid.NewGuid().ToString("N");
            Coll(collection).RemoveAll(e => string.Equals(e.Id, entity.Id, StringComparison.OrdinalIgnoreCase));
            Coll(collection).Add(entity);
            _home[entity.Id] = collection;
            Touch(entity);
            return entity;
        }

        private void Touch(Entity entity)
        {
            Version++;
            _versions[entity.Id] = Version;
            PropertyInfo modified = entity.GetType().GetProperty("LastModifiedDateTime");
            if (modified != null)
                modified.SetValue(entity, (DateTimeOffset?)DateTimeOffset.Now);
        }

        private Calendar DefaultCalendar()
        {
            List<Calendar> calendars = Coll("me/calendars").OfType<Calendar>().ToList();
            Calendar calendar = calendars.Find(c => c.IsDefaultCalendar == true);
            if (calendar == null)
                calendar = (Calendar)Put("me/calendars", new Calendar { Name = "Calendar", IsDefaultCalendar = true, CanEdit = true, Owner = new EmailAddress { Address = UserPrincipalName, Name = DisplayName } });
            return calendar;
        }

        private Drive DefaultDrive(string collection = "me/drives")
        {
            Drive drive = Coll(collection).OfType<Drive>().FirstOrDefault();
            if (drive == null)
            {
                bool site = collection != "me/drives";
                drive = (Drive)Put(collection, new Drive { Name = site ? "Documents" : "OneDrive", DriveType = site ? "documentLibrary" : "business", WebUrl = "https://tenant.example/" + Guid.NewGuid().ToString("N") });
                if (site)
                    drive.SharePointIds = new SharepointIds { SiteId = Owner(collection), SiteUrl = (Find(Owner(collection)) as Site)?.WebUrl };
            }
            return drive;
        }

        private DriveItem DriveRoot(string driveId)
        {
            DriveItem root = Coll(driveId + "/root").OfType<DriveItem>().FirstOrDefault();
            if (root == null)
            {
                Drive drive = (Drive)Find(driveId);
                root = (DriveItem)Put(driveId + "/root", new DriveItem { Name = "root", Root = new Root(), Folder = new Folder { ChildCount = 0 }, WebUrl = drive?.WebUrl, ParentReference = new ItemReference { DriveId = driveId } });
            }
            return root;
        }

        private Site RootSite()
        {
            Site site = Coll("sites").OfType<Site>().FirstOrDefault(s => s.AdditionalData.ContainsKey("root"));
            if (site == null)
            {
                site = new Site { Name = "root", DisplayName = "Communication site", WebUrl = "https://tenant.example/" };
                site.AdditionalData["root"] = true;
                Put("sites", site);
                DefaultDrive(site.Id + "/drives");
            }
            return site;
        }

        private static readonly string[] _wellKnownFolders = { "inbox", "drafts", "sentitems", "deleteditems", "outbox", "archive", "junkemail" };

        private MailFolder WellKnownFolder(string name)
        {
            MailFolder folder = Coll("me/mailFolders").OfType<MailFolder>().FirstOrDefault(f => f.AdditionalData.TryGetValue("wellKnownName", out object w) && string.Equals((string)w, name, StringComparison.OrdinalIgnoreCase));
            if (folder == null)
            {
                string display = name == "sentitems" ? "Sent Items" : name == "deleteditems" ? "Deleted Items" : name == "junkemail" ? "Junk Email" : CultureInfo.InvariantCulture.TextInfo.ToTitleCase(name);
                folder = new MailFolder { DisplayName = display, ChildFolderCount = 0, IsHidden = false };
                folder.AdditionalData["wellKnownName"] = name;
                Put("me/mailFolders", folder);
            }
            return folder;
        }

        private void EnsureDefaults(string collection)
        {
            if (collection.Equals("me/calendars", StringComparison.OrdinalIgnoreCase))
                DefaultCalendar();
            else if (collection.Equals("me/mailFolders", StringComparison.OrdinalIgnoreCase))
                foreach (string name in new[] { "inbox", "drafts", "sentitems", "deleteditems" })
                    WellKnownFolder(name);
            else if (collection.Equals("me/drives", StringComparison.OrdinalIgnoreCase))
                DefaultDrive();
            else if (collection.Equals("sites", StringComparison.OrdinalIgnoreCase))
                RootSite();
        }

        private Target Resolve(string path)
        {
            string[] segs = path.Split('/').Where(s => s.Length > 0).Select(Uri.UnescapeDataString).ToArray();
            Target t = new Target();
            if (segs.Length == 0)
                throw ServiceException.BadRequest("Empty request path");
            int i = 1;
            if (segs[0].Equals("me", StringComparison.OrdinalIgnoreCase))
                t.Id = "me";
            else
                t.Collection = segs[0];
            for (; i < segs.Length; i++)
            {
                string s = segs[i];
                if (t.Id != null)
                {
                    bool fromMe = t.Id == "me";
                    if (fromMe && s.Equals("calendar", StringComparison.OrdinalIgnoreCase)) { t.Collection = "me/calendars"; t.Id = DefaultCalendar().Id; continue; }
                    if (fromMe && s.Equals("drive", StringComparison.OrdinalIgnoreCase)) { t.Collection = "me/drives"; t.Id = DefaultDrive().Id; continue; }
                    if (fromMe && s.Equals("outlook", StringComparison.OrdinalIgnoreCase)) { t.Collection = null; t.Id = "me.outlook"; continue; }
                    if (fromMe && (s.Equals("events", StringComparison.OrdinalIgnoreCase) || s.Equals("calendarView", StringComparison.OrdinalIgnoreCase)))
                    {
                        t.Collection = DefaultCalendar().Id + "/" + s;
                        t.Id = null;
                        continue;
                    }
                    if (fromMe && s.Equals("messages", StringComparison.OrdinalIgnoreCase)) { t.Collection = "me/messages"; t.Id = null; continue; }
                    if (s.Equals("driveItem", StringComparison.OrdinalIgnoreCase) && Find(t.Id) is DriveItem) continue;
                    if (s.Equals("root", StringComparison.OrdinalIgnoreCase) && Find(t.Id) is Drive) { t.Collection = t.Id + "/root"; t.Id = DriveRoot(t.Id).Id; continue; }
                    if (s.Equals("drive", StringComparison.OrdinalIgnoreCase) && Find(t.Id) is Site) { string c = t.Id + "/drives"; t.Collection = c; t.Id = DefaultDrive(c).Id; continue; }
                    if (s.StartsWith("itemPath=", StringComparison.Ordinal))
                    {
                        DriveItem item = ItemAtPath(t.Id, s.Substring("itemPath=".Length));
                        if (item == null)
                            throw ServiceException.NotFound(s.Substring("itemPath=".Length));
                        t.Collection = _home[item.Id];
                        t.Id = item.Id;
                        continue;
                    }
                    if (fromMe && (s.Equals("drives", StringComparison.OrdinalIgnoreCase) || s.Equals("calendars", StringComparison.OrdinalIgnoreCase) || s.Equals("mailFolders", StringComparison.OrdinalIgnoreCase)))
                        EnsureDefaults("me/" + s);
                    t.Collection = (fromMe ? "me" : t.Id) + "/" + s;
                    t.Id = null;
                }
                else
                {
                    if (s.Equals("delta", StringComparison.OrdinalIgnoreCase) || s.Equals("sharedWithMe", StringComparison.OrdinalIgnoreCase))
                    {
                        t.Collection += "/" + s;
                        continue;
                    }
                    if (t.Collection.Equals("sites", StringComparison.OrdinalIgnoreCase) && s.Equals("root", StringComparison.OrdinalIgnoreCase)) { t.Id = RootSite().Id; continue; }
                    if (t.Collection.Equals("shares", StringComparison.OrdinalIgnoreCase)) { DriveItem shared = SharedItem(s); t.Collection = _home[shared.Id]; t.Id = shared.Id; continue; }
                    if (t.Collection.Equals("me/mailFolders", StringComparison.OrdinalIgnoreCase) && _wellKnownFolders.Contains(s.ToLowerInvariant())) { t.Id = WellKnownFolder(s.ToLowerInvariant()).Id; continue; }
                    EnsureDefaults(t.Collection);
                    t.Id = s;
                }
            }
            return t;
        }

        private string Owner(string collection)
        {
            int slash = collection.LastIndexOf('/');
            return slash < 0 ? null : collection.Substring(0, slash);
        }

        private string Nav(string collection)
        {
            int slash = collection.LastIndexOf('/');
            return slash < 0 ? collection : collection.Substring(slash + 1);
        }

        private DriveItem ItemAtPath(string parentId, string relativePath, bool createFolders = false)
        {
            Entity parent = Find(parentId);
            if (parent is Drive)
                parent = DriveRoot(parentId);
            foreach (string name in relativePath.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                DriveItem child = Coll(parent.Id + "/children").OfType<DriveItem>().FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
                if (child == null)
                {
                    if (!createFolders)
                        return null;
                    child = NewDriveItem((DriveItem)parent, name, true);
                }
                parent = child;
            }
            return parent as DriveItem;
        }

        private DriveItem NewDriveItem(DriveItem parent, string name, bool folder)
        {
            DriveItem item = new DriveItem
            {
                Name = name,
                CreatedDateTime = DateTimeOffset.Now,
                Folder = folder ? new Folder { ChildCount = 0 } : null,
                File = folder ? null : new File { MimeType = MimeOf(name) },
                ParentReference = new ItemReference { DriveId = parent.ParentReference?.DriveId, Id = parent.Id, Name = parent.Name },
                CreatedBy = new IdentitySet { User = new Identity { DisplayName = DisplayName } }
            };
            item.Id = Guid.NewGuid().ToString("N");
            item.WebUrl = (parent.WebUrl ?? "https://tenant.example").TrimEnd('/') + "/" + Uri.EscapeDataString(name);
            item.WebDavUrl = item.WebUrl;
            Put(parent.Id + "/children", item);
            if (parent.Folder != null)
                parent.Folder.ChildCount = Coll(parent.Id + "/children").Count;
            return item;
        }

        private static string MimeOf(string name)
        {
            switch (Path.GetExtension(name ?? "").ToLowerInvariant())
            {
                case ".pdf": return "application/pdf";
                case ".txt": return "text/plain";
                case ".htm":
                case ".html": return "text/html";
                case ".png": return "image/png";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".docx": return "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
                case ".xlsx": return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                default: return "application/octet-stream";
            }
        }

        #endregion

        #region Entities

        internal T Clone<T>(T entity) where T : class
        {
            if (entity == null)
                return null;
            string text = JsonConvert.SerializeObject(entity, typeof(object), _json);
            return (T)JsonConvert.DeserializeObject(text, entity.GetType(), _json);
        }

        internal Entity GetItem(string path, BaseRequest request)
        {
            Target t = Resolve(path);
            Entity found = t.Id == "me" ? new User { Id = "me", DisplayName = DisplayName, Mail = UserPrincipalName, UserPrincipalName = UserPrincipalName } : Lookup(t);
            if (found == null)
                throw ServiceException.NotFound(path);
            Entity copy = Clone(found);
            ExpandInto(copy, request?.Query("expand"));
            return copy;
        }

        private Entity Lookup(Target t)
        {
            if (t.Id == null)
                throw ServiceException.BadRequest("The request addresses a collection, not an item");
            Entity found = Find(t.Id, t.Collection);
            if (found == null && t.Id.Contains(OccurrenceMark))
                found = MakeOccurrence(t.Id);
            return found;
        }

        internal Entity Add(string path, Entity entity)
        {
            Target t = Resolve(path);
            if (t.Collection == null || t.Id != null)
                throw ServiceException.BadRequest("Items can only be added to a collection: " + path);
            return AddTo(t.Collection, entity);
        }

        private Entity AddTo(string collection, Entity entity)
        {
            Entity stored = Clone(entity);
            stored.Id = null;
            if (stored is OpenTypeExtension extension)
            {
                if (Coll(collection).Any(e => string.Equals(e.Id, extension.ExtensionName, StringComparison.OrdinalIgnoreCase)))
                    throw new ServiceException(new Error { Code = "NameAlreadyExists", Message = "An extension with this name already exists: " + extension.ExtensionName }, System.Net.HttpStatusCode.Conflict);
                stored.Id = extension.ExtensionName;
            }
            if (stored is SchemaExtension schema && !string.IsNullOrEmpty(entity.Id))
            {
                stored.Id = entity.Id;
                if (Coll(collection).Any(e => string.Equals(e.Id, schema.Id, StringComparison.OrdinalIgnoreCase)))
                    throw new ServiceException(new Error { Code = "NameAlreadyExists", Message = "A schema extension with this id already exists" }, System.Net.HttpStatusCode.Conflict);
                schema.Status = schema.Status ?? "InDevelopment";
            }
            if (stored is Message message)
            {
                string folder = Nav(collection).Equals("messages", StringComparison.OrdinalIgnoreCase) && Owner(collection) != "me" ? Owner(collection) : WellKnownFolder("drafts").Id;
                collection = "me/messages";
                message.ParentFolderId = folder;
                message.IsDraft = message.IsDraft ?? (folder == WellKnownFolder("drafts").Id);
                message.CreatedDateTime = DateTimeOffset.Now;
                message.From = message.From ?? new Recipient { EmailAddress = new EmailAddress { Address = UserPrincipalName, Name = DisplayName } };
                message.Attachments = null;
                message.HasAttachments = false;
                Put(collection, message);
                foreach (Attachment attachment in entity is Message m && m.Attachments != null ? m.Attachments : Enumerable.Empty<Attachment>())
                    AddAttachment(message, attachment);
                return Clone(message);
            }
            if (stored is Attachment newAttachment && Find(Owner(collection)) is Message owner)
                return Clone(AddAttachment(owner, newAttachment));
            if (stored is Event ev)
            {
                ev.Type = ev.Recurrence != null ? EventType.SeriesMaster : EventType.SingleInstance;
                ev.CreatedDateTime = DateTimeOffset.Now;
                ev.ICalUId = Guid.NewGuid().ToString("N");
                ev.Organizer = ev.Organizer ?? new Recipient { EmailAddress = new EmailAddress { Address = UserPrincipalName, Name = DisplayName } };
                IEnumerable<Extension> extensions = ev.Extensions?.ToList();
                ev.Extensions = null;
                Put(collection, ev);
                foreach (Extension e in extensions ?? Enumerable.Empty<Extension>())
                    AddTo(ev.Id + "/extensions", e);
                return Clone(ev);
            }
            if (stored is DriveItem item && Find(Owner(collection)) is DriveItem parent)
            {
                DriveItem existing = Coll(collection).OfType<DriveItem>().FirstOrDefault(c => string.Equals(c.Name, item.Name, StringComparison.OrdinalIgnoreCase));
                if (existing != null)
                {
                    string behaviour = item.AdditionalData.TryGetValue("@microsoft.graph.conflictBehavior", out object b) ? b as string : "fail";
                    if (behaviour == "fail")
                        throw new ServiceException(new Error { Code = GraphErrorCode.NameAlreadyExists.ToString(), Message = "An item with the same name already exists under the parent" }, System.Net.HttpStatusCode.Conflict);
                    // With conflictBehavior "replace", the item already under that name comes back
                    // unchanged and nothing new is made, unlike Microsoft Graph, which replaces
                    // the existing item with the one being created.
                    if (behaviour == "replace")
                        return Clone(existing);
                    item.Name = FreeName(parent.Id, item.Name);
                }
                DriveItem made = NewDriveItem(parent, item.Name, item.Folder != null);
                return Clone(made);
            }
            if (stored is Calendar calendar)
                calendar.Owner = calendar.Owner ?? new EmailAddress { Address = UserPrincipalName, Name = DisplayName };
            return Clone(Put(collection, stored));
        }

        private string FreeName(string parentId, string name)
        {
            string stem = Path.GetFileNameWithoutExtension(name), ext = Path.GetExtension(name);
            for (int n = 1; ; n++)
            {
                string candidate = $"{stem} {n}{ext}";
                if (!Coll(parentId + "/children").OfType<DriveItem>().Any(c => string.Equals(c.Name, candidate, StringComparison.OrdinalIgnoreCase)))
                    return candidate;
            }
        }

        private Attachment AddAttachment(Message message, Attachment attachment)
        {
            Attachment stored = Clone(attachment);
            stored.Id = null;
            if (stored is FileAttachment file)
                stored.Size = stored.Size ?? file.ContentBytes?.Length;
            stored.LastModifiedDateTime = DateTimeOffset.Now;
            Put(message.Id + "/attachments", stored);
            message.HasAttachments = true;
            Touch(message);
            return stored;
        }

        internal Entity Update(string path, Entity patch, BaseRequest request)
        {
            Target t = Resolve(path);
            Entity stored = Lookup(t);
            if (stored == null)
                throw ServiceException.NotFound(path);
            if (stored is Event occurrence && occurrence.Type == EventType.Occurrence && !_home.ContainsKey(occurrence.Id))
            {
                // Changing one occurrence of a series makes it an exception of that series.
                occurrence.Type = EventType.Exception;
                Put(occurrence.SeriesMasterId + "/exceptions", occurrence);
                Touch(Find(occurrence.SeriesMasterId));
            }
            foreach (PropertyInfo property in patch.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanWrite || property.Name == "Id" || property.Name == "ODataType" || property.GetIndexParameters().Length > 0)
                    continue;
                object value = property.GetValue(patch);
                if (value == null)
                    continue;
                PropertyInfo target = stored.GetType().GetProperty(property.Name);
                if (target == null || !target.CanWrite)
                    continue;
                if (property.Name == "AdditionalData")
                {
                    foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)value)
                        stored.AdditionalData[pair.Key] = pair.Value is Newtonsoft.Json.Linq.JToken ? pair.Value : Clone(pair.Value);
                    continue;
                }
                if (property.Name == "Extensions" || property.Name == "Attachments" || property.Name == "Instances" || property.Name == "Children" || property.Name == "Permissions")
                    continue;
                target.SetValue(stored, Clone(value));
            }
            if (stored is Event updated && updated.Type != EventType.Exception && updated.Type != EventType.Occurrence)
                updated.Type = updated.Recurrence != null ? EventType.SeriesMaster : EventType.SingleInstance;
            Touch(stored);
            Entity copy = Clone(stored);
            ExpandInto(copy, request?.Query("expand"));
            return copy;
        }

        internal void Delete(string path)
        {
            Target t = Resolve(path);
            if (t.Id != null && t.Id.Contains(OccurrenceMark) && Find(t.Id, t.Collection) == null || (Find(t.Id) is Event e && e.Type == EventType.Exception))
            {
                string masterId = t.Id.Substring(0, t.Id.IndexOf(OccurrenceMark, StringComparison.Ordinal));
                if (Find(masterId) == null)
                    throw ServiceException.NotFound(path);
                if (!_cancelled.TryGetValue(masterId, out HashSet<string> set))
                    _cancelled[masterId] = set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                set.Add(t.Id);
                Remove(t.Id);
                Touch(Find(masterId));
                Version++;
                _removals.Add(Tuple.Create(Version, masterId + "/instances", t.Id));
                return;
            }
            Entity found = Lookup(t);
            if (found == null)
                throw ServiceException.NotFound(path);
            Remove(found.Id, _collections.TryGetValue(t.Collection, out List<Entity> list) && list.Contains(found) ? t.Collection : null);
        }

        private void Remove(string id, string home = null)
        {
            if (home == null && !_home.TryGetValue(id, out home))
                return;
            Entity entity = Find(id);
            Coll(home).RemoveAll(x => string.Equals(x.Id, id, StringComparison.OrdinalIgnoreCase));
            if (_home.TryGetValue(id, out string stored) && string.Equals(stored, home, StringComparison.OrdinalIgnoreCase))
                _home.Remove(id);
            Version++;
            _removals.Add(Tuple.Create(Version, home, id));
            foreach (string key in _collections.Keys.Where(k => k.StartsWith(id + "/", StringComparison.OrdinalIgnoreCase)).ToList())
                foreach (Entity child in _collections[key].ToList())
                    Remove(child.Id, key);
            _contents.Remove(id);
            Entity owner = Find(Owner(home) ?? "");
            if (owner is DriveItem parent && parent.Folder != null)
                parent.Folder.ChildCount = Coll(home).Count;
            if (owner is Message message)
                message.HasAttachments = Coll(home).Count > 0;
        }

        #endregion

        #region Lists

        internal IEnumerable<Entity> List(string path, BaseRequest request)
        {
            Target t = Resolve(path);
            if (t.Id != null)
                throw ServiceException.BadRequest("The request addresses an item, not a collection: " + path);
            string collection = t.Collection;
            string nav = Nav(collection);
            string owner = Owner(collection);
            if (nav.Equals("delta", StringComparison.OrdinalIgnoreCase))
                return Delta(owner, request);
            if (nav.Equals("calendarView", StringComparison.OrdinalIgnoreCase))
                return CalendarView(owner, request);
            if (nav.Equals("instances", StringComparison.OrdinalIgnoreCase))
            {
                Event master = Find(owner) as Event;
                if (master == null)
                    throw ServiceException.NotFound(owner);
                DateTime from = ParseDate(request.Query("startDateTime")) ?? DateTime.MinValue;
                DateTime to = ParseDate(request.Query("endDateTime")) ?? DateTime.MaxValue;
                return Expand(master, from, to);
            }
            if (nav.Equals("messages", StringComparison.OrdinalIgnoreCase) && owner != "me")
                return Coll("me/messages").OfType<Message>().Where(m => string.Equals(m.ParentFolderId, owner, StringComparison.OrdinalIgnoreCase)).ToList();
            if (nav.Equals("sharedWithMe", StringComparison.OrdinalIgnoreCase))
                return _collections.Values.SelectMany(c => c).OfType<DriveItem>().Where(i => i.Shared != null).ToList();
            if (collection.Equals("me/mailFolders", StringComparison.OrdinalIgnoreCase) && request.Query("includeHiddenFolders") != "true")
                return Coll(collection).OfType<MailFolder>().Where(f => f.IsHidden != true).ToList();
            return Coll(collection).ToList();
        }

        /// <summary>Filters, searches, orders and expands a listing; every entity returned is a copy.</summary>
        internal IEnumerable<Entity> Shape(IEnumerable<Entity> entities, BaseRequest request)
        {
            IEnumerable<Entity> result = entities;
            string filter = request.Query("filter");
            if (!string.IsNullOrWhiteSpace(filter))
            {
                Func<object, bool> test = ODataFilter.Parse(filter, Navigation);
                result = result.Where(e => test(e));
            }
            string search = request.Query("search");
            if (!string.IsNullOrWhiteSpace(search))
            {
                string term = search.Trim().Trim('"').Replace("\\\"", "\"").Replace("\\\\", "\\");
                result = result.Where(e => Matches(e, term));
            }
            string orderBy = request.Query("orderby");
            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                // Only the first term of $orderby is used, and property and direction are told
                // apart by a single space, unlike Microsoft Graph, which accepts a comma-separated
                // list of several sort keys.
                string[] parts = orderBy.Trim().Split(' ');
                Func<Entity, object> key = e => ODataFilter.Value(e, parts[0], Navigation);
                result = parts.Length > 1 && parts[1].Equals("desc", StringComparison.OrdinalIgnoreCase)
                    ? result.OrderByDescending(key, ODataFilter.Comparer)
                    : result.OrderBy(key, ODataFilter.Comparer);
            }
            string expand = request.Query("expand");
            return result.Select(e =>
            {
                Entity copy = Clone(e);
                ExpandInto(copy, expand);
                return copy;
            }).ToList();
        }

        /// <summary>
        /// Search here is a case-insensitive substring test over a message's subject, body, sender
        /// and To recipients, a drive item's name, or else the whole serialized entity, unlike
        /// Microsoft Graph, which runs $search through its own search syntax and index.
        /// </summary>
        private static bool Matches(Entity e, string term)
        {
            StringBuilder text = new StringBuilder();
            if (e is Message m)
            {
                text.Append(m.Subject).Append(' ').Append(m.Body?.Content).Append(' ').Append(m.From?.EmailAddress?.Address).Append(' ').Append(m.From?.EmailAddress?.Name);
                foreach (Recipient r in m.ToRecipients ?? Enumerable.Empty<Recipient>())
                    text.Append(' ').Append(r.EmailAddress?.Address).Append(' ').Append(r.EmailAddress?.Name);
            }
            else if (e is DriveItem d)
                text.Append(d.Name);
            else
                text.Append(JsonConvert.SerializeObject(e));
            return text.ToString().IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>The entities of a navigation property (extensions, attachments...) of a stored entity.</summary>
        private IEnumerable<Entity> Navigation(Entity owner, string name)
        {
            if (owner?.Id == null)
                return Enumerable.Empty<Entity>();
            string id = owner.Id;
            if (owner is Event ev && ev.Type == EventType.Occurrence && !_home.ContainsKey(id))
                id = ev.SeriesMasterId;
            return Coll(id + "/" + name).ToList();
        }

        private void ExpandInto(Entity entity, string expand)
        {
            if (string.IsNullOrWhiteSpace(expand))
                return;
            foreach (string part in ODataFilter.SplitTopLevel(expand))
            {
                string name = part.Trim();
                string inner = null;
                int paren = name.IndexOf('(');
                if (paren > 0)
                {
                    inner = name.Substring(paren + 1, name.LastIndexOf(')') - paren - 1);
                    name = name.Substring(0, paren).Trim();
                }
                PropertyInfo property = entity.GetType().GetProperties().FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (property == null)
                    continue;
                IEnumerable<Entity> items = Navigation(entity, Char.ToLowerInvariant(property.Name[0]) + property.Name.Substring(1));
                if (inner != null)
                {
                    foreach (string option in ODataFilter.SplitTopLevel(inner, ';'))
                    {
                        int eq = option.IndexOf('=');
                        if (eq > 0 && option.Substring(0, eq).Trim().TrimStart('$').Equals("filter", StringComparison.OrdinalIgnoreCase))
                        {
                            Func<object, bool> test = ODataFilter.Parse(option.Substring(eq + 1), Navigation);
                            items = items.Where(i => test(i));
                        }
                    }
                }
                Type pageType = property.PropertyType.IsInterface
                    ? property.PropertyType.Assembly.GetType(property.PropertyType.Namespace + "." + property.PropertyType.Name.Substring(1))
                    : property.PropertyType;
                IList page = (IList)Activator.CreateInstance(pageType);
                foreach (Entity item in items)
                    page.Add(Clone(item));
                property.SetValue(entity, page);
            }
        }

        #endregion

        #region Calendar

        private static DateTime? ParseDate(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime value))
                return value;
            return null;
        }

        /// <summary>
        /// Event times are always read as UTC, whatever their TimeZone field names, unlike
        /// Microsoft Graph, which reads start and end in the named time zone; calendar views and
        /// recurrence expansion in this stub therefore compare and step in UTC only.
        /// </summary>
        private static DateTime When(DateTimeTimeZone value)
        {
            return value?.DateTime == null ? DateTime.MinValue : DateTime.Parse(value.DateTime, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        private IEnumerable<Event> CalendarView(string calendarId, BaseRequest request)
        {
            DateTime from = ParseDate(request.Query("startDateTime")) ?? throw ServiceException.BadRequest("This request requires a time window specified by the query string parameters StartDateTime and EndDateTime.");
            DateTime to = ParseDate(request.Query("endDateTime")) ?? throw ServiceException.BadRequest("This request requires a time window specified by the query string parameters StartDateTime and EndDateTime.");
            List<Event> result = new List<Event>();
            foreach (Event ev in Coll(calendarId + "/events").OfType<Event>())
            {
                if (ev.Type == EventType.SeriesMaster)
                    result.AddRange(Expand(ev, from, to));
                else if (When(ev.Start) < to && (When(ev.End) > from || When(ev.Start) >= from))
                    result.Add(ev);
            }
            return result;
        }

        /// <summary>
        /// A delta round over a calendar view: without a token everything in the window; with the
        /// token of an earlier round, only what changed since, and a removal mark for what went.
        /// </summary>
        private IEnumerable<Entity> Delta(string collection, BaseRequest request)
        {
            string nav = Nav(collection);
            // The delta token is the store's running change counter, so any number works as a
            // token, unlike the opaque tokens Microsoft Graph hands out; removals also come back
            // as bare Event objects carrying "@removed", even in a mail-folder delta, where Graph
            // returns mail folders.
            long since = long.TryParse(request.Query("deltatoken"), out long token) ? token : -1;
            List<Entity> items;
            if (nav.Equals("calendarView", StringComparison.OrdinalIgnoreCase))
                items = CalendarView(Owner(collection), request).Cast<Entity>().ToList();
            else if (collection.Equals("me/mailFolders", StringComparison.OrdinalIgnoreCase))
            {
                EnsureDefaults(collection);
                items = new List<Entity>();
                Queue<MailFolder> queue = new Queue<MailFolder>(Coll(collection).OfType<MailFolder>());
                while (queue.Count > 0)
                {
                    MailFolder folder = queue.Dequeue();
                    items.Add(folder);
                    foreach (MailFolder child in Coll(folder.Id + "/childFolders").OfType<MailFolder>())
                        queue.Enqueue(child);
                }
            }
            else
                items = Coll(collection).ToList();
            if (since < 0)
                return items;
            List<Entity> changed = items.Where(e => VersionOf(e) > since).ToList();
            foreach (Tuple<long, string, string> removal in _removals.Where(r => r.Item1 > since))
            {
                Event removed = new Event { Id = removal.Item3 };
                removed.AdditionalData["@removed"] = new Dictionary<string, object> { { "reason", "deleted" } };
                changed.Add(removed);
            }
            return changed;
        }

        private long VersionOf(Entity e)
        {
            if (_versions.TryGetValue(e.Id, out long v))
                return v;
            if (e is Event ev && ev.SeriesMasterId != null && _versions.TryGetValue(ev.SeriesMasterId, out v))
                return v;
            return long.MaxValue;
        }

        private string OccurrenceId(string masterId, DateTime start)
        {
            return masterId + OccurrenceMark + start.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }

        private Event MakeOccurrence(string occurrenceId)
        {
            int mark = occurrenceId.IndexOf(OccurrenceMark, StringComparison.Ordinal);
            Event master = Find(occurrenceId.Substring(0, mark)) as Event;
            if (master == null || !DateTime.TryParseExact(occurrenceId.Substring(mark + OccurrenceMark.Length), "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime start))
                return null;
            if (_cancelled.TryGetValue(master.Id, out HashSet<string> gone) && gone.Contains(occurrenceId))
                return null;
            return Expand(master, start, start.AddSeconds(1)).FirstOrDefault(o => o.Id == occurrenceId);
        }

        /// <summary>The occurrences (and exceptions) of a series that overlap [from, to).</summary>
        private List<Event> Expand(Event master, DateTime from, DateTime to)
        {
            List<Event> result = new List<Event>();
            if (master.Recurrence?.Pattern == null)
                return result;
            DateTime start = When(master.Start);
            TimeSpan length = When(master.End) - start;
            RecurrencePattern pattern = master.Recurrence.Pattern;
            RecurrenceRange range = master.Recurrence.Range ?? new RecurrenceRange { Type = RecurrenceRangeType.NoEnd };
            DateTime first = range.StartDate?.DateTime ?? start.Date;
            DateTime last = range.Type == RecurrenceRangeType.EndDate && range.EndDate != null ? range.EndDate.DateTime : DateTime.MaxValue.Date;
            int limit = range.Type == RecurrenceRangeType.Numbered ? range.NumberOfOccurrences ?? 0 : int.MaxValue;
            int interval = Math.Max(1, pattern.Interval ?? 1);
            HashSet<string> gone = _cancelled.TryGetValue(master.Id, out HashSet<string> g) ? g : new HashSet<string>();
            int count = 0;
            for (DateTime day = first; day <= last && count < limit; day = day.AddDays(1))
            {
                if (day.Add(start.TimeOfDay) >= to)
                    break;
                if (!OnPattern(pattern, interval, first, day))
                    continue;
                count++;
                DateTime occurrenceStart = day.Add(start.TimeOfDay);
                string id = OccurrenceId(master.Id, occurrenceStart);
                if (gone.Contains(id))
                    continue;
                Event occurrence = Find(id) as Event;
                if (occurrence == null)
                {
                    occurrence = Clone(master);
                    occurrence.Id = id;
                    occurrence.Type = EventType.Occurrence;
                    occurrence.SeriesMasterId = master.Id;
                    occurrence.Recurrence = null;
                    occurrence.Extensions = null;
                    occurrence.OriginalStart = new DateTimeOffset(DateTime.SpecifyKind(occurrenceStart, DateTimeKind.Utc));
                    occurrence.Start = new DateTimeTimeZone { DateTime = occurrenceStart.ToString("yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.InvariantCulture), TimeZone = master.Start.TimeZone };
                    occurrence.End = new DateTimeTimeZone { DateTime = occurrenceStart.Add(length).ToString("yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.InvariantCulture), TimeZone = master.End?.TimeZone };
                }
                if (When(occurrence.Start) < to && When(occurrence.End) > from || When(occurrence.Start) >= from && When(occurrence.Start) < to)
                    result.Add(occurrence);
            }
            return result;
        }

        private static bool OnPattern(RecurrencePattern pattern, int interval, DateTime first, DateTime day)
        {
            IEnumerable<DayOfWeek> days = pattern.DaysOfWeek ?? Enumerable.Empty<DayOfWeek>();
            bool onWeekday = days.Any(d => (int)d == (int)day.DayOfWeek);
            int months = (day.Year - first.Year) * 12 + day.Month - first.Month;
            switch (pattern.Type)
            {
                case RecurrencePatternType.Daily:
                    return (day - first).Days % interval == 0;
                case RecurrencePatternType.Weekly:
                    int firstDay = (int)(pattern.FirstDayOfWeek ?? DayOfWeek.Sunday);
                    DateTime weekOfFirst = first.AddDays(-(((int)first.DayOfWeek - firstDay + 7) % 7));
                    DateTime weekOfDay = day.AddDays(-(((int)day.DayOfWeek - firstDay + 7) % 7));
                    return onWeekday && ((weekOfDay - weekOfFirst).Days / 7) % interval == 0;
                case RecurrencePatternType.AbsoluteMonthly:
                    return day.Day == (pattern.DayOfMonth ?? first.Day) && months % interval == 0;
                case RecurrencePatternType.RelativeMonthly:
                    return onWeekday && OnWeekIndex(pattern.Index ?? WeekIndex.First, day) && months % interval == 0;
                case RecurrencePatternType.AbsoluteYearly:
                    return day.Month == (pattern.Month ?? first.Month) && day.Day == (pattern.DayOfMonth ?? first.Day) && (day.Year - first.Year) % interval == 0;
                case RecurrencePatternType.RelativeYearly:
                    return day.Month == (pattern.Month ?? first.Month) && onWeekday && OnWeekIndex(pattern.Index ?? WeekIndex.First, day) && (day.Year - first.Year) % interval == 0;
                default:
                    return false;
            }
        }

        private static bool OnWeekIndex(WeekIndex index, DateTime day)
        {
            return index == WeekIndex.Last ? day.AddDays(7).Month != day.Month : (day.Day - 1) / 7 == (int)index;
        }

        #endregion

        #region Mail

        /// <summary>
        /// No mail reaches any recipient here; the only effect is an optional copy in Sent Items,
        /// unlike Microsoft Graph, which delivers the message.
        /// </summary>
        internal object SendMail(Message message, bool saveToSentItems)
        {
            if (message.ToRecipients == null || !message.ToRecipients.Any())
                throw ServiceException.BadRequest("At least one recipient is required");
            Message sent = Clone(message);
            sent.Id = null;
            sent.IsDraft = false;
            sent.SentDateTime = DateTimeOffset.Now;
            if (saveToSentItems)
                AddTo(WellKnownFolder("sentitems").Id + "/messages", sent);
            return null;
        }

        /// <summary>
        /// Sending a draft only marks it sent and moves it to Sent Items, and nothing is delivered,
        /// unlike Microsoft Graph, which sends the message to its recipients.
        /// </summary>
        internal object Send(string messagePath)
        {
            Message draft = (Message)Lookup(Resolve(messagePath)) ?? throw ServiceException.NotFound(messagePath);
            if (draft.ToRecipients == null || !draft.ToRecipients.Any())
                throw ServiceException.BadRequest("At least one recipient is required");
            draft.IsDraft = false;
            draft.SentDateTime = DateTimeOffset.Now;
            draft.ParentFolderId = WellKnownFolder("sentitems").Id;
            Touch(draft);
            return null;
        }

        private string Mime(Message m)
        {
            StringBuilder mime = new StringBuilder();
            string Addresses(IEnumerable<Recipient> rs) => string.Join(", ", (rs ?? Enumerable.Empty<Recipient>()).Select(r => string.IsNullOrEmpty(r.EmailAddress?.Name) ? r.EmailAddress?.Address : $"\"{r.EmailAddress.Name}\" <{r.EmailAddress.Address}>"));
            string boundary = "part_" + m.Id;
            mime.Append("From: ").Append(Addresses(new[] { m.From }.Where(r => r != null))).Append("\r\n");
            mime.Append("To: ").Append(Addresses(m.ToRecipients)).Append("\r\n");
            if (m.CcRecipients != null && m.CcRecipients.Any())
                mime.Append("Cc: ").Append(Addresses(m.CcRecipients)).Append("\r\n");
            mime.Append("Subject: ").Append(m.Subject).Append("\r\n");
            mime.Append("Date: ").Append((m.SentDateTime ?? m.CreatedDateTime ?? DateTimeOffset.Now).ToString("r", CultureInfo.InvariantCulture)).Append("\r\n");
            mime.Append("Message-ID: <").Append(m.InternetMessageId ?? m.Id + "@tenant.example").Append(">\r\n");
            mime.Append("MIME-Version: 1.0\r\n");
            mime.Append("Content-Type: multipart/mixed; boundary=\"").Append(boundary).Append("\"\r\n\r\n");
            mime.Append("--").Append(boundary).Append("\r\n");
            mime.Append("Content-Type: ").Append(m.Body?.ContentType == BodyType.Html ? "text/html" : "text/plain").Append("; charset=utf-8\r\n\r\n");
            mime.Append(m.Body?.Content).Append("\r\n");
            foreach (FileAttachment a in Coll(m.Id + "/attachments").OfType<FileAttachment>())
            {
                mime.Append("--").Append(boundary).Append("\r\n");
                mime.Append("Content-Type: ").Append(a.ContentType ?? MimeOf(a.Name)).Append("; name=\"").Append(a.Name).Append("\"\r\n");
                mime.Append("Content-Disposition: attachment; filename=\"").Append(a.Name).Append("\"\r\n");
                mime.Append("Content-Transfer-Encoding: base64\r\n\r\n");
                mime.Append(Convert.ToBase64String(a.ContentBytes ?? new byte[0], Base64FormattingOptions.InsertLineBreaks)).Append("\r\n");
            }
            mime.Append("--").Append(boundary).Append("--\r\n");
            return mime.ToString();
        }

        #endregion

        #region Files

        internal Stream GetContent(string path)
        {
            string owner = Owner(path.TrimEnd('/'));
            Entity item = Lookup(Resolve(owner)) ?? throw ServiceException.NotFound(owner);
            if (item is FileAttachment attachment)
                return new MemoryStream(attachment.ContentBytes ?? new byte[0]);
            if (item is Message message)
                return new MemoryStream(Encoding.UTF8.GetBytes(Mime(message)));
            if (item is DriveItem driveItem && driveItem.Folder == null)
                return new MemoryStream(_contents.TryGetValue(driveItem.Id, out byte[] data) ? data : new byte[0]);
            throw ServiceException.BadRequest("The item has no content");
        }

        internal DriveItem PutContent(string path, byte[] data, string conflictBehavior)
        {
            string owner = Owner(path.TrimEnd('/'));
            DriveItem item = StoreFile(owner, data, conflictBehavior ?? "replace");
            return Clone(item);
        }

        /// <summary>Writes a file at a drive path ("…/itemPath=name") or over an existing item.</summary>
        private DriveItem StoreFile(string itemPath, byte[] data, string conflictBehavior)
        {
            DriveItem item;
            string last = itemPath.Substring(itemPath.LastIndexOf('/') + 1);
            if (last.StartsWith("itemPath=", StringComparison.Ordinal))
            {
                string relative = Uri.UnescapeDataString(last.Substring("itemPath=".Length));
                Target parentTarget = Resolve(Owner(itemPath));
                string parentId = parentTarget.Id;
                if (Find(parentId) is Drive)
                    parentId = DriveRoot(parentId).Id;
                string folderPath = Path.GetDirectoryName(relative.Replace('/', '\\'))?.Replace('\\', '/') ?? "";
                DriveItem parent = folderPath.Length == 0 ? (DriveItem)Find(parentId) : ItemAtPath(parentId, folderPath, true);
                string name = Path.GetFileName(relative.Replace('/', '\\'));
                item = Coll(parent.Id + "/children").OfType<DriveItem>().FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
                if (item != null && conflictBehavior == "fail")
                    throw new ServiceException(new Error { Code = GraphErrorCode.NameAlreadyExists.ToString(), Message = "An item with the same name already exists under the parent" }, System.Net.HttpStatusCode.Conflict);
                if (item == null || conflictBehavior == "rename")
                    item = NewDriveItem(parent, item == null ? name : FreeName(parent.Id, name), false);
            }
            else
                item = (DriveItem)Lookup(Resolve(itemPath)) ?? throw ServiceException.NotFound(itemPath);
            _contents[item.Id] = data;
            item.Size = data.Length;
            item.LastModifiedDateTime = DateTimeOffset.Now;
            Touch(item);
            return item;
        }

        internal UploadSession CreateUploadSession(string ownerPath, string conflictBehavior, AttachmentItem attachment)
        {
            UploadSessionState state = new UploadSessionState { ConflictBehavior = conflictBehavior ?? "replace" };
            if (attachment != null)
            {
                string messagePath = Owner(ownerPath);
                if (!(Lookup(Resolve(messagePath)) is Message))
                    throw ServiceException.NotFound(messagePath);
                state.MessagePath = messagePath;
                state.Attachment = attachment;
                state.Expected = attachment.Size ?? 0;
            }
            else
            {
                Target parent = Resolve(Owner(ownerPath));
                if (Lookup(parent) == null && !(Find(parent.Id) is Drive))
                    throw ServiceException.NotFound(Owner(ownerPath));
                state.ParentPath = ownerPath;
            }
            string id = Guid.NewGuid().ToString("N");
            UploadSessions[id] = state;
            return new UploadSession
            {
                UploadUrl = "https://graph.microsoft.com/v1.0/uploadSessions/" + id,
                ExpirationDateTime = DateTimeOffset.Now.AddHours(1),
                NextExpectedRanges = new[] { "0-" }
            };
        }

        /// <summary>Takes one slice of an upload; the last slice makes the file or attachment.</summary>
        internal object UploadSlice(string uploadUrl, long offset, byte[] slice, long total)
        {
            string id = uploadUrl.Substring(uploadUrl.LastIndexOf('/') + 1);
            if (!UploadSessions.TryGetValue(id, out UploadSessionState state))
                throw ServiceException.NotFound("upload session");
            if (offset != state.Data.Length)
                throw new ServiceException(new Error { Code = GraphErrorCode.InvalidRange.ToString(), Message = "The uploaded fragment does not start at the expected position" }, System.Net.HttpStatusCode.RequestedRangeNotSatisfiable);
            state.Data.Write(slice, 0, slice.Length);
            if (state.Data.Length < total)
                return null;
            UploadSessions.Remove(id);
            if (state.Attachment != null)
            {
                Message message = (Message)Lookup(Resolve(state.MessagePath));
                return AddAttachment(message, new FileAttachment { Name = state.Attachment.Name, ContentType = state.Attachment.ContentType ?? MimeOf(state.Attachment.Name), IsInline = state.Attachment.IsInline, ContentBytes = state.Data.ToArray() });
            }
            return Clone(StoreFile(state.ParentPath, state.Data.ToArray(), state.ConflictBehavior));
        }

        internal Permission CreateLink(string itemPath, string type, string scope)
        {
            DriveItem item = (DriveItem)Lookup(Resolve(itemPath)) ?? throw ServiceException.NotFound(itemPath);
            Permission existing = Coll(item.Id + "/permissions").OfType<Permission>().FirstOrDefault(p => p.Link != null && p.Link.Type == type && p.Link.Scope == scope);
            if (existing != null)
                return Clone(existing);
            Permission permission = new Permission
            {
                Roles = new[] { type == "edit" ? "write" : "read" },
                Link = new SharingLink { Type = type, Scope = scope ?? "anonymous", WebUrl = "https://tenant.example/s/" + Guid.NewGuid().ToString("N") },
                ShareId = Guid.NewGuid().ToString("N")
            };
            Put(item.Id + "/permissions", permission);
            item.Shared = new Shared { Scope = permission.Link.Scope, Owner = new IdentitySet { User = new Identity { DisplayName = DisplayName } } };
            Touch(item);
            return Clone(permission);
        }

        internal IEnumerable<Permission> Invite(string itemPath, IEnumerable<DriveRecipient> recipients, bool? requireSignIn, IEnumerable<string> roles)
        {
            DriveItem item = (DriveItem)Lookup(Resolve(itemPath)) ?? throw ServiceException.NotFound(itemPath);
            List<Permission> granted = new List<Permission>();
            foreach (DriveRecipient recipient in recipients ?? Enumerable.Empty<DriveRecipient>())
            {
                Permission permission = new Permission
                {
                    Roles = (roles ?? new[] { "read" }).ToList(),
                    GrantedTo = new IdentitySet { User = new Identity { DisplayName = recipient.Email ?? recipient.Alias, Id = recipient.ObjectId } },
                    Invitation = new SharingInvitation { Email = recipient.Email, SignInRequired = requireSignIn ?? true }
                };
                granted.Add((Permission)Put(item.Id + "/permissions", permission));
            }
            item.Shared = new Shared { Scope = "users", Owner = new IdentitySet { User = new Identity { DisplayName = DisplayName } } };
            Touch(item);
            return granted.Select(Clone).ToList();
        }

        internal object Checkin(string itemPath, string comment)
        {
            DriveItem item = (DriveItem)Lookup(Resolve(itemPath)) ?? throw ServiceException.NotFound(itemPath);
            item.AdditionalData["checkinComment"] = comment;
            item.Publication = new PublicationFacet { Level = "published", VersionId = Version.ToString() };
            Touch(item);
            return null;
        }

        /// <summary>The item a sharing URL (encoded "u!…") or web URL points at.</summary>
        internal DriveItem SharedItem(string encodedUrl)
        {
            string url = encodedUrl;
            if (encodedUrl.StartsWith("u!", StringComparison.Ordinal))
            {
                string b64 = encodedUrl.Substring(2).Replace('-', '+').Replace('_', '/');
                b64 = b64.PadRight(b64.Length + (4 - b64.Length % 4) % 4, '=');
                url = Encoding.UTF8.GetString(Convert.FromBase64String(b64));
            }
            foreach (KeyValuePair<string, List<Entity>> pair in _collections)
            {
                foreach (Entity e in pair.Value)
                {
                    if (e is DriveItem d && (string.Equals(d.WebUrl, url, StringComparison.OrdinalIgnoreCase) || string.Equals(d.WebDavUrl, url, StringComparison.OrdinalIgnoreCase)))
                        return d;
                    if (e is Permission p && p.Link != null && string.Equals(p.Link.WebUrl, url, StringComparison.OrdinalIgnoreCase))
                        return (DriveItem)Find(Owner(pair.Key));
                }
            }
            throw ServiceException.NotFound(url);
        }

        internal string SharedItemPath(string encodedUrl)
        {
            DriveItem item = SharedItem(encodedUrl);
            return item.ParentReference?.DriveId != null ? "drives/" + item.ParentReference.DriveId + "/items/" + item.Id : "drives/x/items/" + item.Id;
        }

        #endregion
    }
}
