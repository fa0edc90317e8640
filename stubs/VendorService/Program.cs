// Stand-in for the vendor's REST service that RestHelper and RestHelperPrint
// (Garrora.CertificateBuilder.Core, src/Network) call: it can't be had here. This small program
// listens on 127.0.0.1 and answers the paths RestHelper sends with the bodies RestHelper reads
// (JSON, as RestSerialisation writes them: enums as numbers), doing the work from its data folder:
//
//   mono VendorService.exe PORT DATAFOLDER
//
// and the appSetting "GarroraRestService" points the program at http://127.0.0.1:PORT/.
//
// What the vendor publishes is read from files put in the data folder (each in the shape
// RestHelper reads):
//   packs.json               the template packs (CertificatePack list); every pack is offered
//   templates/*.json         one template each (VerifiedSchema, SchemaDataString holding the
//                            schema); GroupID 0 belongs to every pack, another to its packs' group
//   categories.json          the category tree (CategorySchema)
//   breakers.json            the MaxZs fuse and breaker tables (FuseAndBreakerCollection)
//   certtools.json           the cert tool lookups (SystemCertLookupItem list)
//   maps/*.json              one template map each (CertificateMap: MapGUID, Version)
//   csvimport/FLAVOUR/*.json the CSV import mappings of a minor flavour (its number), by file name
//   notifications.json       the notifications (NotificationItemModel list, ID the server's)
//   orders.json              the certificate number orders (MSoapOrder list); orders of status
//                            CreatedOnServer (3) are the account's pool of cloud numbers
// What the service keeps as it runs is written there too: numbers.json (the numbers issued),
// orders.json (receipts mark orders downloaded), receipts.json, shares.json (server shares by
// PIN), logos.json, feedback.json, uploads.json (numbers uploaded to an account, taken into its
// pool).
//
// Registration, licence checks, demo keys, registration e-mails and shell access are always
// refused, as the vendor refuses them (the stand-in holds no customer): a registration answers
// that the details can't be found, a licence check that the machine can't be located, a demo key
// request gets no code and the support shell is not granted (activation itself goes to the
// licence server, stubs/LicenceServer). An update check finds no update.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VendorService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: VendorService.exe PORT DATAFOLDER");
                return 2;
            }

            string prefix = string.Format("http://127.0.0.1:{0}/", int.Parse(args[0]));
            Service service = new Service(Path.GetFullPath(args[1]));
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                Console.WriteLine("Vendor service stand-in on {0}, data in {1}", prefix, service.Folder);
                service.Run(listener);
            }
            return 0;
        }
    }

    public class Service
    {
        // Enum values as the program's transports number them.
        private const int TEMPLATES_ALL = -1;
        private const int ORDER_CREATED = 2, ORDER_CREATED_ON_SERVER = 3;
        private const int RECEIPT_SUCCESS = 1, RECEIPT_ALREADY_PRESENT = 3;
        private const int NUMBER_SUCCESS = 1, NUMBER_NONE_FOR_ACCOUNT = 2, NUMBER_ACCOUNT_MISSING = 3;
        private const int REMOVAL_UNKNOWN = 0, REMOVAL_SUCCESS = 1;
        private const int VALIDATION_VALID = 1, VALIDATION_INVALID = 2;
        private const int REGISTRATION_CANT_FIND_DETAILS = 2, REGISTRATION_CANT_FIND_ORDER = 3;
        private const int LICENCES_MACHINE_NOT_FOUND = 2;

        private const string PIN_CHARACTERS = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        private readonly Random random = new Random();

        public string Folder { get; private set; }

        public Service(string folder)
        {
            Folder = folder;
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// Answers the listener's requests one by one until it is stopped.
        /// </summary>
        public void Run(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                Answer(context);
            }
        }

        public void Answer(HttpListenerContext context)
        {
            int status = 200;
            JToken reply;
            try
            {
                string text;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    text = reader.ReadToEnd();
                }
                JObject body = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
                string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
                reply = Route(path, body);
                if (reply == null)
                {
                    status = 404;
                    reply = new JObject { ["Message"] = "Not found: " + context.Request.Url.AbsolutePath };
                }
            }
            catch (Exception e)
            {
                status = 500;
                reply = new JObject { ["Message"] = e.Message };
            }
            Console.WriteLine("{0} {1} {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, status);

            byte[] bytes = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.OutputStream.Close();
        }

        /// <summary>
        /// The reply to one path; null is "not found".
        /// </summary>
        private JToken Route(string[] path, JObject body)
        {
            string route = string.Join("/", path.Take(2)).ToLowerInvariant();
            string argument = path.Length > 2 ? path[2] : null;
            if (path.Length == 2 && path[0].ToLowerInvariant() == "notifications")
            {
                route = "notifications";
                argument = path[1];
            }
            switch (route)
            {
                case "templates/packs": return Published("packs.json") ?? new JArray();
                case "templates/pack": return new JArray(Templates(body).Where(t => Int(t, "GroupID") == 0 || Int(t, "GroupID") == Int(body, "GroupID")).Select(t => Sent(t, body)));
                case "templates/registration": return new JArray(Templates(body).Select(t => Sent(t, body)));
                case "templates/updated": return UpdatedTemplates(body);
                case "templates/template": return SingleTemplate(body);
                case "templates/categories": return Published("categories.json");
                case "templates/breakers": return Published("breakers.json");
                case "templates/certtools": return Published("certtools.json");
                case "templates/maps": return UpdatedMaps(body);
                case "orders/list": return new JObject { ["Orders"] = new JArray(AccountOrders(Str(body, "NICECICAccountNumber"))) };
                case "orders/download": return DownloadOrder(body);
                case "orders/receipt": return OrderReceipt(body);
                case "numbers/next": return NextNumber(body);
                case "numbers/receipt": return NumberReceipt(body);
                case "numbers/remove": return RemoveNumber(body);
                case "certificates/validatenumber": return ValidateNumber(body);
                case "certificates/uploadnumbers": return UploadNumbers(body);
                case "csvimport/mappings": return CsvImportIndex(body);
                case "csvimport/mapping": return CsvImportMappingFiles().Where(f => Path.GetFileName(f) == Str(body, "FileName")).Select(CsvImportMapping).FirstOrDefault();
                case "notifications": return new JArray(Kept("notifications.json").Children<JObject>().Where(n => Int(n, "ID") > int.Parse(argument)).OrderBy(n => Int(n, "ID")));
                case "setup/servershare": return argument == null ? RegisterServerShare(body) : Kept("shares.json").Children<JObject>().FirstOrDefault(s => Str(s, "Pin") == argument.ToUpperInvariant());
                case "print/companylogo": return CompanyLogo(body);
                case "support/betafeedback": Keep("feedback.json", Stamped(body)); return Accepted(true);
                case "support/shellaccess": return new JObject { ["AccessCode"] = Str(body, "AccessCode"), ["Granted"] = false };
                case "updates/check": return new JObject { ["UpdateAvailable"] = false, ["Message"] = "No update is published", ["RemoteFeatureSet"] = new JArray() };
                case "licences/check": return new JObject { ["Report"] = LICENCES_MACHINE_NOT_FOUND, ["CompanyName"] = Str(body, "CompanyName"), ["NewLicenceCodes"] = new JArray() };
                case "registration/democode": return new JObject { ["ProductCode"] = null };
                case "registration/requestdetails": return Accepted(false);
                case "registration/order": return new JObject { ["RegistrationResult"] = REGISTRATION_CANT_FIND_ORDER };
                case "registration/create":
                case "registration/details":
                case "registration/generic": return new JObject { ["RegistrationResult"] = REGISTRATION_CANT_FIND_DETAILS, ["CompanyName"] = Str(body, "CompanyName") };
                default: return null;
            }
        }

        // Templates, maps and CSV import mappings.

        private IEnumerable<JObject> Templates(JObject request)
        {
            int type = Value(request, "TemplateType") == null ? TEMPLATES_ALL : Int(request, "TemplateType");
            string[] files = Files("templates");
            for (int i = 0; i < files.Length; i++)
            {
                JObject template = JObject.Parse(File.ReadAllText(files[i]));
                if (Int(template, "ServerID") == 0)
                {
                    template["ServerID"] = i + 1;
                }
                if ((type == TEMPLATES_ALL || Int(template, "TemplateType") == type) && (!Bool(request, "OnlyPublished") || Bool(template, "Published")))
                {
                    yield return template;
                }
            }
        }

        private static JObject Sent(JObject template, JObject request)
        {
            if (!Bool(request, "IncludeData"))
            {
                template["SchemaDataString"] = null;
            }
            return template;
        }

        private JToken UpdatedTemplates(JObject request)
        {
            Dictionary<string, int> held = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (JObject version in (request["CurrentVersions"] as JArray ?? new JArray()).Children<JObject>())
            {
                held[Str(version, "SchemaGUID") ?? ""] = Int(version, "SchemaVersion");
            }
            return new JArray(Templates(request)
                .Where(t => !held.TryGetValue(Str(t, "SchemaGUID") ?? "", out int version) || Int(t, "SchemaVersion") > version)
                .Select(t => Sent(t, request)));
        }

        private JToken SingleTemplate(JObject request)
        {
            JObject template = Templates(request).FirstOrDefault(t => string.Equals(Str(t, "SchemaGUID"), Str(request, "SchemaGUID"), StringComparison.OrdinalIgnoreCase));
            return template == null ? null : Sent(template, request);
        }

        private JToken UpdatedMaps(JObject request)
        {
            Dictionary<string, int> held = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (JObject map in (request["Maps"] as JArray ?? new JArray()).Children<JObject>())
            {
                held[Str(map, "MapGUID") ?? ""] = Int(map, "MapVersion");
            }
            return new JArray(Files("maps").Select(f => JObject.Parse(File.ReadAllText(f)))
                .Where(m => !held.TryGetValue(Str(m, "MapGUID") ?? "", out int version) || Int(m, "Version") > version));
        }

        private IEnumerable<string> CsvImportMappingFiles()
        {
            string folder = Path.Combine(Folder, "csvimport");
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json", SearchOption.AllDirectories).OrderBy(f => f) : Enumerable.Empty<string>();
        }

        private static JObject CsvImportMapping(string file)
        {
            JObject mapping = JObject.Parse(File.ReadAllText(file));
            mapping["FileName"] = Path.GetFileName(file);
            return mapping;
        }

        private JToken CsvImportIndex(JObject request)
        {
            string[] files = Files(Path.Combine("csvimport", Int(request, "MinorFlavour").ToString()));
            if (files.Length == 0)
            {
                return null;
            }
            return new JObject
            {
                ["Descriptors"] = new JArray(files.Select(CsvImportMapping).Select(m => new JObject
                {
                    ["MappingGUID"] = m["MappingGUID"],
                    ["FileName"] = m["FileName"],
                    ["DateModified"] = m["DateModified"],
                    ["VerifiedTemplateModels"] = m["VerifiedTemplateModels"] ?? new JArray()
                }))
            };
        }

        // Certificate number orders.

        private IEnumerable<JObject> AccountOrders(string account)
        {
            return Kept("orders.json").Children<JObject>().Where(o => !string.IsNullOrWhiteSpace(account) && SameText(Str(o, "AccountNumber"), account));
        }

        private JToken DownloadOrder(JObject request)
        {
            JObject order = AccountOrders(Str(request, "NICECICAccountNumber")).FirstOrDefault(o => Int(o, "ID") == Int(request, "OrderID"));
            return order == null ? null : new JObject { ["Order"] = order };
        }

        /// <summary>
        /// Keeps the receipt; an order whose numbers were made (or were there already) is marked
        /// created and confirmed, so it is no longer offered for download.
        /// </summary>
        private JToken OrderReceipt(JObject receipt)
        {
            Keep("receipts.json", Stamped(receipt));
            JArray orders = Kept("orders.json");
            JObject order = orders.Children<JObject>().FirstOrDefault(o => Int(o, "ID") == Int(receipt, "OrderID"));
            if (order == null)
            {
                return Accepted(false);
            }
            int status = Int(receipt, "Status");
            if (status == RECEIPT_SUCCESS || status == RECEIPT_ALREADY_PRESENT)
            {
                order["OrderStatus"] = ORDER_CREATED;
                order["Confirmed"] = true;
            }
            order["DownloadMachineName"] = receipt["MachineName"];
            order["DownloadUserName"] = receipt["UserName"];
            order["DownloadDatabaseGUID"] = receipt["DatabaseGUID"];
            order["DownloadTimeStamp"] = DateTime.Now;
            Save("orders.json", orders);
            return Accepted(true);
        }

        // Cloud certificate numbers: each account's pool is its orders created on the server and
        // the numbers it uploaded (an uploaded starting number is the last one used: every number
        // above it is in the pool); the lowest number of the certificate's type (item code) that
        // no certificate holds is issued next, under a new server ID.

        private JToken NextNumber(JObject request)
        {
            string account = Str(request, "AccountNumber");
            if (string.IsNullOrWhiteSpace(account))
            {
                return NumberReply(NUMBER_ACCOUNT_MISSING, 0, 0);
            }
            string itemCode = Str(request, "ItemCode");
            JArray numbers = Kept("numbers.json");
            HashSet<int> held = new HashSet<int>(numbers.Children<JObject>()
                .Where(n => Bool(n, "Used") && SameText(Str(n, "AccountNumber"), account) && SameText(Str(n, "ItemCode"), itemCode))
                .Select(n => Int(n, "CertificateNumber")));

            List<JObject> uploaded = Kept("uploads.json").Children<JObject>().Where(u => SameText(Str(u, "AccountNumber"), account))
                .SelectMany(u => (u["Numbers"] as JArray ?? new JArray()).Children<JObject>())
                .Where(n => Bool(n, "CreatedOnServer") && SameText(Str(n, "TypeCode"), itemCode)).ToList();
            List<Tuple<int, int>> pool = AccountOrders(account).Where(o => Int(o, "OrderStatus") == ORDER_CREATED_ON_SERVER && SameText(Str(o, "ItemCode"), itemCode))
                .SelectMany(o => Enumerable.Range(Int(o, "StartNumber"), Math.Max(0, Int(o, "EndNumber") - Int(o, "StartNumber") + 1)).Select(n => Tuple.Create(n, Int(o, "ID"))))
                .Concat(uploaded.Where(n => !Bool(n, "IsStartingNumber")).Select(n => Tuple.Create(Int(n, "Number"), Int(n, "SoapOrderID"))))
                .Where(n => !held.Contains(n.Item1)).ToList();
            JObject start = uploaded.Where(n => Bool(n, "IsStartingNumber")).OrderBy(n => Int(n, "Number")).LastOrDefault();
            if (start != null)
            {
                int number = Int(start, "Number") + 1;
                while (held.Contains(number))
                {
                    number++;
                }
                pool.Add(Tuple.Create(number, Int(start, "SoapOrderID")));
            }
            if (pool.Count == 0)
            {
                return NumberReply(NUMBER_NONE_FOR_ACCOUNT, 0, 0);
            }

            Tuple<int, int> next = pool.OrderBy(n => n.Item1).First();
            int serverId = numbers.Children<JObject>().Select(n => Int(n, "ServerID")).DefaultIfEmpty(0).Max() + 1;
            numbers.Add(new JObject
            {
                ["ServerID"] = serverId,
                ["AccountNumber"] = account,
                ["ItemCode"] = itemCode,
                ["CertificateNumber"] = next.Item1,
                ["SoapOrderID"] = next.Item2,
                ["SchemaGUID"] = request["SchemaGUID"],
                ["CertificateSyncGUID"] = request["CertificateSyncGUID"],
                ["DatabaseGUID"] = request["DatabaseGUID"],
                ["DeviceID"] = request["DeviceID"],
                ["LoggedInUserName"] = request["LoggedInUserName"],
                ["Used"] = true,
                ["ClientHash"] = null,
                ["DateAdded"] = DateTime.Now
            });
            Save("numbers.json", numbers);
            return NumberReply(NUMBER_SUCCESS, next.Item1, serverId);
        }

        private static JObject NumberReply(int status, int number, int serverId)
        {
            return new JObject { ["Status"] = status, ["CertificateNumber"] = number, ["ServerID"] = serverId };
        }

        private JObject IssuedNumber(JArray numbers, JObject request, string serverIdName)
        {
            return numbers.Children<JObject>().FirstOrDefault(n => Int(n, "ServerID") == Int(request, serverIdName) && SameText(Str(n, "AccountNumber"), Str(request, "AccountNumber")));
        }

        /// <summary>
        /// The hash the certificate holds for its number (ServerCertificateNumber.GenerateClientHash
        /// over the number, server ID, short code and certificate sync GUID).
        /// </summary>
        private static string ClientHash(JObject issued)
        {
            string data = string.Format("{0}|{1}|{2}|{3}", Int(issued, "CertificateNumber"), Int(issued, "ServerID"), Str(issued, "ItemCode"), Str(issued, "CertificateSyncGUID"));
            using (SHA256 sha256 = SHA256.Create())
            {
                return string.Concat(sha256.ComputeHash(Encoding.ASCII.GetBytes(data)).Select(b => b.ToString("X2")));
            }
        }

        /// <summary>
        /// The certificate tells that it holds the number: taken when its hash is the number's.
        /// </summary>
        private JToken NumberReceipt(JObject receipt)
        {
            JArray numbers = Kept("numbers.json");
            JObject issued = IssuedNumber(numbers, receipt, "ServerID");
            if (issued == null || !Bool(issued, "Used") || Str(receipt, "ClientHash") != ClientHash(issued))
            {
                return Accepted(false);
            }
            issued["ClientHash"] = receipt["ClientHash"];
            Save("numbers.json", numbers);
            return Accepted(true);
        }

        /// <summary>
        /// Takes the number back from the certificate that holds it (the hash it sent in its
        /// receipt); the number is free to be issued again.
        /// </summary>
        private JToken RemoveNumber(JObject request)
        {
            JArray numbers = Kept("numbers.json");
            JObject issued = IssuedNumber(numbers, request, "ServerID");
            if (issued == null || !Bool(issued, "Used") || Str(issued, "ClientHash") != Str(request, "CertificateHash"))
            {
                return new JObject { ["Status"] = REMOVAL_UNKNOWN };
            }
            issued["Used"] = false;
            issued["ClientHash"] = null;
            issued["DateRemoved"] = DateTime.Now;
            Save("numbers.json", numbers);
            return new JObject { ["Status"] = REMOVAL_SUCCESS };
        }

        /// <summary>
        /// A number is valid while it is held by the certificate it was issued to, under the hash
        /// of its receipt; a number the service never issued is not found.
        /// </summary>
        private JToken ValidateNumber(JObject request)
        {
            JObject issued = IssuedNumber(Kept("numbers.json"), request, "ServerId");
            if (issued == null)
            {
                return null;
            }
            bool valid = Bool(issued, "Used") && Int(issued, "CertificateNumber") == Int(request, "CertificateNumber")
                && Str(issued, "ClientHash") != null && Str(issued, "ClientHash") == Str(request, "ClientDataHash");
            return new JObject { ["State"] = valid ? VALIDATION_VALID : VALIDATION_INVALID };
        }

        /// <summary>
        /// Keeps the local numbers a customer hands over; with an account they are taken into its
        /// pool and cloud numbering is on for it.
        /// </summary>
        private JToken UploadNumbers(JObject upload)
        {
            bool taken = !string.IsNullOrWhiteSpace(Str(upload, "AccountNumber"));
            foreach (JObject number in (upload["Numbers"] as JArray ?? new JArray()).Children<JObject>())
            {
                number["CreatedOnServer"] = taken;
            }
            upload["HasCloudNumberSwitchedOn_Server"] = taken;
            Keep("uploads.json", Stamped((JObject)upload.DeepClone()));
            return upload;
        }

        // Server shares, logos.

        /// <summary>
        /// Keeps the share under the PIN asked for, or under a new one when another share holds it.
        /// </summary>
        private JToken RegisterServerShare(JObject request)
        {
            JArray shares = Kept("shares.json");
            string location = Str(request, "Location");
            string pin = (Str(request, "Pin") ?? "").Trim().ToUpperInvariant();
            while (pin.Length == 0 || shares.Children<JObject>().Any(s => Str(s, "Pin") == pin && Str(s, "Location") != location))
            {
                pin = new string(Enumerable.Range(0, 5).Select(i => PIN_CHARACTERS[random.Next(PIN_CHARACTERS.Length)]).ToArray());
            }
            shares.Children<JObject>().Where(s => Str(s, "Pin") == pin).ToList().ForEach(s => s.Remove());
            JObject share = new JObject { ["Pin"] = pin, ["Location"] = location };
            shares.Add(share);
            Save("shares.json", shares);
            return share;
        }

        private JToken CompanyLogo(JObject logo)
        {
            try
            {
                Convert.FromBase64String(Str(logo, "Base64Data") ?? "");
            }
            catch (FormatException)
            {
                return new JObject { ["Success"] = false, ["Message"] = "The logo is not base 64 data" };
            }
            JArray logos = Kept("logos.json");
            logos.Children<JObject>().Where(l => Str(l, "ClientID") == Str(logo, "ClientID") && Str(l, "ProductCode") == Str(logo, "ProductCode")).ToList().ForEach(l => l.Remove());
            logos.Add(Stamped(logo));
            Save("logos.json", logos);
            return new JObject { ["Success"] = true, ["Message"] = "Logo kept" };
        }

        // Files of the data folder.

        private string[] Files(string folder)
        {
            string path = Path.Combine(Folder, folder);
            return Directory.Exists(path) ? Directory.GetFiles(path, "*.json").OrderBy(f => f).ToArray() : new string[0];
        }

        private JToken Published(string file)
        {
            string path = Path.Combine(Folder, file);
            return File.Exists(path) ? JToken.Parse(File.ReadAllText(path)) : null;
        }

        private JArray Kept(string file)
        {
            return Published(file) as JArray ?? new JArray();
        }

        private void Save(string file, JArray items)
        {
            File.WriteAllText(Path.Combine(Folder, file), items.ToString(Formatting.Indented));
        }

        private void Keep(string file, JObject item)
        {
            JArray items = Kept(file);
            items.Add(item);
            Save(file, items);
        }

        private static JObject Stamped(JObject item)
        {
            item["Received"] = DateTime.Now;
            return item;
        }

        private static JObject Accepted(bool success)
        {
            return new JObject { ["Success"] = success };
        }

        private static JToken Value(JObject o, string name)
        {
            JToken value = o?[name];
            return value == null || value.Type == JTokenType.Null ? null : value;
        }

        private static string Str(JObject o, string name)
        {
            return (string)Value(o, name);
        }

        private static int Int(JObject o, string name)
        {
            return (int?)Value(o, name) ?? 0;
        }

        private static bool Bool(JObject o, string name)
        {
            return (bool?)Value(o, name) ?? false;
        }

        private static bool SameText(string a, string b)
        {
            return string.Equals(a ?? "", b ?? "", StringComparison.OrdinalIgnoreCase);
        }
    }
}
