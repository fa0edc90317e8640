// Stand-in for Sage 50 Accounts Data Objects (the SageDataObject160 ... SageDataObject280 COM
// libraries), which need Sage 50 itself and can't be had here. Only the members the Sage 50
// provider calls, late-bound as the provider calls them. A company is a data folder; what is
// written or posted to it (customer and supplier records, invoices, orders, ledger transactions
// with their splits and allocations, stock movements) is kept in one JSON file in that folder and
// every read, find and balance is answered from it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace SageDataObjects
{
    /// <summary>
    /// An engine of a fixed version hands out named workspaces, and Connect opens the company for a
    /// folder once per full path, so every workspace connected to that folder shares one Company
    /// object and its in-memory tables. Connect refuses data whose stored version is higher than
    /// the engine's, and LastError carries the reason whenever a method here returns false.
    /// CreateObject maps a class name either to a DataRecord over one table or to a post object.
    /// Each successful Update, posting or allocation changes those shared tables and then rewrites
    /// the whole JSON file at once. Field values are converted to the type Schema assigns by name
    /// on every read and write, and once more for all values when the file is loaded, so numbers
    /// and dates come back typed. Version-specific classes such as WorkSpace and StockTran are
    /// looked up by name in the namespace of the concrete engine type.
    /// </summary>
    public class SDOError
    {
        public int Code { get; set; }
        public string Text { get; set; }
    }

    public class Field
    {
        private readonly Dictionary<string, object> _row;
        private readonly string _table;

        internal Field(Dictionary<string, object> row, string name, string table)
        {
            _row = row;
            Name = name;
            _table = table;
        }

        public string Name { get; private set; }

        /// <summary>Values are held in the field's own type (numbers, dates, text), as Data Objects do.</summary>
        public object Value
        {
            get { return _row.TryGetValue(Name, out object value) ? Schema.Coerce(Name, value, _table) : Schema.Default(Name, _table); }
            set { _row[Name] = Schema.Coerce(Name, value, _table); }
        }
    }

    public class Fields
    {
        private readonly Func<Dictionary<string, object>> _row;
        private readonly string _table;

        internal Fields(Func<Dictionary<string, object>> row, string table = null)
        {
            _row = row;
            _table = table;
        }

        public Field Item(ref object index) => Item(index);

        public Field Item(object index) => new Field(_row(), Convert.ToString(index).ToUpperInvariant(), _table);

        public int Count => _row().Count;
    }

    /// <summary>The type each field holds; fields not named here hold text (ORDER_NUMBER is the order reference, text, on invoices).</summary>
    internal static class Schema
    {
        private static readonly HashSet<string> _shorts = new HashSet<string> { "DEF_TAX_CODE", "TAX_CODE", "GLOBAL_TAX_CODE", "CARR_TAX_CODE", "DEPT_NUMBER", "GLOBAL_DEPT_NUMBER" };
        private static readonly HashSet<string> _bytes = new HashSet<string> { "CURRENCY", "TYPE", "POSTED_CODE", "PRINTED_CODE", "INVOICE_TYPE_CODE", "PAYMENT_TYPE", "ACCOUNT_TYPE", "STOCK_TYPE" };
        private static readonly HashSet<string> _ints = new HashSet<string> { "INVOICE_NUMBER", "ORDER_NUMBER", "FIRST_SPLIT", "LAST_SPLIT", "SDISCOUNT_NO", "PDISCOUNT_NO", "PROJECT_ID", "COST_CODE_ID", "HEADER_NUMBER", "TRAN_NUMBER", "SPLIT_NUMBER", "RECORD_NUMBER", "DEBTORS_NO", "CREDITORS_NO", "BANK_NO", "NEXT_INVOICE", "NEXT_ORDER", "NEXT_POP" };
        private static readonly HashSet<string> _doubles = new HashSet<string> { "FOREIGN_RATE", "BALANCE", "CREDIT_LIMIT", "QTY_ORDER", "QTY_IN_STOCK", "QTY_ALLOCATED", "QUANTITY", "UNIT_PRICE", "SALES_PRICE", "COST_PRICE", "TAX_RATE", "ADD_DISC_RATE", "CARR_NET", "CARR_TAX", "QTY_REORDER", "QTY_REORDER_LEVEL", "UNIT_WEIGHT", "RATE", "EXCHANGE_RATE" };

        public static Type TypeOf(string name, string table = null)
        {
            if (name == "ORDER_NUMBER" && table == "INVOICE") return typeof(string);
            if (_shorts.Contains(name)) return typeof(short);
            if (_bytes.Contains(name)) return typeof(byte);
            if (_ints.Contains(name)) return typeof(int);
            if (_doubles.Contains(name) || name.EndsWith("_AMOUNT") || name.EndsWith("_PAID") || name.EndsWith("_NET") || name.StartsWith("QTY_")) return typeof(double);
            if (name == "DATE" || name.EndsWith("_DATE")) return typeof(DateTime);
            return typeof(string);
        }

        public static object Default(string name, string table = null)
        {
            Type type = TypeOf(name, table);
            if (type == typeof(string)) return "";
            if (type == typeof(DateTime)) return DateTime.Today;
            return Activator.CreateInstance(type);
        }

        public static object Coerce(string name, object value, string table = null)
        {
            Type type = TypeOf(name, table);
            if (value == null)
                return Default(name, table);
            if (value.GetType() == type)
                return value;
            if (type == typeof(string))
                return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            if (type == typeof(DateTime))
                return Convert.ToDateTime(value, System.Globalization.CultureInfo.InvariantCulture);
            if (value is Enum)
                value = Convert.ToInt64(value);
            if (value is string s && s.Trim().Length == 0)
                return Default(name, table);
            try
            {
                return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
            {
                throw new InvalidOperationException($"Invalid value '{value}' for field {name}", e);
            }
        }
    }

    /// <summary>The company: its tables, kept in the data folder.</summary>
    internal class Company
    {
        private static readonly Dictionary<string, Company> _open = new Dictionary<string, Company>(StringComparer.OrdinalIgnoreCase);
        public const string FileName = "GarroraSDO.json";

        public int Version { get; set; }
        public Dictionary<string, List<Dictionary<string, object>>> Tables { get; set; } = new Dictionary<string, List<Dictionary<string, object>>>(StringComparer.OrdinalIgnoreCase);

        [JsonIgnore]
        public string Path { get; private set; }

        public static Company Open(string dataPath, int engineVersion)
        {
            lock (_open)
            {
                string full = System.IO.Path.GetFullPath(dataPath);
                if (_open.TryGetValue(full, out Company company))
                    return company;
                if (!Directory.Exists(full))
                    return null;
                string file = System.IO.Path.Combine(full, FileName);
                company = File.Exists(file)
                    ? JsonConvert.DeserializeObject<Company>(File.ReadAllText(file))
                    : new Company { Version = engineVersion };
                company.Tables = new Dictionary<string, List<Dictionary<string, object>>>(company.Tables ?? new Dictionary<string, List<Dictionary<string, object>>>(), StringComparer.OrdinalIgnoreCase);
                company.Path = full;
                company.Normalise();
                company.EnsureControl();
                _open[full] = company;
                return company;
            }
        }

        public static int? VersionAt(string dataPath)
        {
            if (string.IsNullOrEmpty(dataPath) || !Directory.Exists(dataPath))
                return null;
            string file = System.IO.Path.Combine(dataPath, FileName);
            if (!File.Exists(file))
                return null;
            return JsonConvert.DeserializeObject<Company>(File.ReadAllText(file)).Version;
        }

        private void Normalise()
        {
            // Values read back from the file are put back into their field types.
            foreach (KeyValuePair<string, List<Dictionary<string, object>>> table in Tables)
                foreach (Dictionary<string, object> row in table.Value)
                    foreach (string key in row.Keys.ToList())
                        row[key] = Schema.Coerce(key, row[key], table.Key);
        }

        private void EnsureControl()
        {
            List<Dictionary<string, object>> control = Table("CONTROL");
            if (control.Count == 0)
                control.Add(new Dictionary<string, object> { { "DEBTORS_NO", 1100 }, { "CREDITORS_NO", 2100 }, { "BANK_NO", 1200 }, { "SDISCOUNT_NO", 4009 }, { "PDISCOUNT_NO", 5009 } });
        }

        public List<Dictionary<string, object>> Table(string name)
        {
            if (!Tables.TryGetValue(name, out List<Dictionary<string, object>> table))
                Tables[name] = table = new List<Dictionary<string, object>>();
            return table;
        }

        public int Next(string table, string field)
        {
            List<Dictionary<string, object>> rows = Table(table);
            return rows.Count == 0 ? 1 : rows.Max(r => r.TryGetValue(field, out object v) ? Convert.ToInt32(v) : 0) + 1;
        }

        public void Save()
        {
            File.WriteAllText(System.IO.Path.Combine(Path, FileName), JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }

    public abstract class EngineBase
    {
        protected EngineBase(int version)
        {
            Version = version;
            Workspaces = new Workspaces(this);
        }

        public int Version { get; private set; }
        public Workspaces Workspaces { get; private set; }
        public SDOError LastError { get; internal set; }

        /// <summary>The Sage release a company's data was made with (null when the folder holds no company).</summary>
        public int GetDataVersion(string dataPath)
        {
            return Company.VersionAt(dataPath) ?? 0;
        }

        internal Type VersionType(string name)
        {
            return GetType().Assembly.GetType(GetType().Namespace + "." + name);
        }
    }

    public class Workspaces
    {
        private readonly EngineBase _engine;
        private readonly Dictionary<string, WorkSpaceBase> _items = new Dictionary<string, WorkSpaceBase>(StringComparer.OrdinalIgnoreCase);

        internal Workspaces(EngineBase engine)
        {
            _engine = engine;
        }

        public int Count => _items.Count;

        public WorkSpaceBase Add(object name)
        {
            WorkSpaceBase ws = (WorkSpaceBase)Activator.CreateInstance(_engine.VersionType("WorkSpace"));
            ws.Engine = _engine;
            ws.Name = Convert.ToString(name);
            _items[ws.Name] = ws;
            return ws;
        }

        public WorkSpaceBase Item(object name) => _items[Convert.ToString(name)];

        public void Remove(object name) => _items.Remove(Convert.ToString(name));
    }

    public abstract class WorkSpaceBase
    {
        internal EngineBase Engine;
        internal Company Company;

        public string Name { get; internal set; }
        public bool Connected => Company != null;

        /// <summary>
        /// The user name, password and unique name are ignored in this stub, so any logon succeeds
        /// once the folder exists; the Sage 50 Data Objects refuse a connection whose logon details
        /// don't match a user of the company.
        /// </summary>
        public bool Connect(string dataPath, string userName, string password, object uniqueName)
        {
            Company = Company.Open(dataPath, Engine.Version);
            if (Company == null)
            {
                Engine.LastError = new SDOError { Code = 1, Text = "Unable to find the company data at " + dataPath };
                return false;
            }
            if (Company.Version > Engine.Version)
            {
                Engine.LastError = new SDOError { Code = 2, Text = $"The data is version {Company.Version}; these Data Objects are version {Engine.Version}" };
                Company = null;
                return false;
            }
            return true;
        }

        public void Disconnect()
        {
            Company = null;
        }

        public object CreateObject(string name)
        {
            if (Company == null)
                throw new InvalidOperationException("The workspace is not connected");
            switch (name.ToUpperInvariant())
            {
                case "SALESRECORD": return new DataRecord(this, "SALES", "ACCOUNT_REF");
                case "PURCHASERECORD": return new DataRecord(this, "PURCHASE", "ACCOUNT_REF");
                case "NOMINALDATA": return new DataRecord(this, "NOMINAL", "ACCOUNT_REF");
                case "STOCKRECORD": return new DataRecord(this, "STOCK", "STOCK_CODE");
                case "CONTROLDATA": return new DataRecord(this, "CONTROL", null);
                case "HEADERDATA": return new DataRecord(this, "AUDIT_HEADER", "HEADER_NUMBER");
                case "SPLITDATA": return new DataRecord(this, "AUDIT_SPLIT", "SPLIT_NUMBER");
                case "TAXCODEDATA": return new DataRecord(this, "TAX_CODE", "TAX_CODE");
                case "CURRENCYDATA": return new DataRecord(this, "CURRENCY", "CODE");
                case "INVOICEDATA": return new DataRecord(this, "INVOICE", "INVOICE_NUMBER");
                case "PROJECTCOSTCODE": return new ProjectCostCode(this);
                case "INVOICEPOST": return new InvoicePost(this, "INVOICE", "INVOICE_NUMBER");
                case "SOPPOST": return new InvoicePost(this, "SALES_ORDER", "ORDER_NUMBER");
                case "POPPOST": return new InvoicePost(this, "PURCHASE_ORDER", "ORDER_NUMBER");
                case "TRANSACTIONPOST": return new TransactionPost(this);
                case "STOCKPOST": return new StockPost(this);
                default:
                    throw new ArgumentException("Unknown Data Objects class: " + name);
            }
        }

        internal bool Fail(string text)
        {
            Engine.LastError = new SDOError { Code = 3, Text = text };
            return false;
        }

        internal object NewVersionObject(string name)
        {
            return Activator.CreateInstance(Engine.VersionType(name));
        }
    }

    /// <summary>
    /// A record set over one table: Find by key, Read by record number, walk with MoveFirst and
    /// MoveNext, AddNew or Edit then Update.
    /// </summary>
    public class DataRecord
    {
        internal readonly WorkSpaceBase Ws;
        internal readonly string TableName;
        internal readonly string Key;
        internal Dictionary<string, object> Buffer = new Dictionary<string, object>();
        internal Func<IEnumerable<Dictionary<string, object>>> Rows;
        private int _position = -1;
        private int _mode; // 0 browse, 1 add, 2 edit

        internal DataRecord(WorkSpaceBase ws, string table, string key)
        {
            Ws = ws;
            TableName = table;
            Key = key;
            Rows = () => Table;
            Fields = new Fields(() => Buffer, table);
        }

        internal List<Dictionary<string, object>> Table => Ws.Company.Table(TableName);

        public Fields Fields { get; private set; }

        public int Count => Rows().Count();

        public int RecordNumber => Buffer.TryGetValue("RECORD_NUMBER", out object n) ? Convert.ToInt32(n) : _position + 1;

        public bool IsEOF => _position >= Rows().Count();

        private bool Position(int index)
        {
            List<Dictionary<string, object>> rows = Rows().ToList();
            _position = index;
            _mode = 0;
            if (index < 0 || index >= rows.Count)
            {
                Buffer = new Dictionary<string, object>();
                return false;
            }
            Buffer = new Dictionary<string, object>(rows[index]);
            return true;
        }

        public bool MoveFirst() => Position(0);

        public bool MoveNext() => Position(_position + 1);

        public bool MoveLast() => Position(Rows().Count() - 1);

        /// <summary>Reads the record with this number (record numbers start at 1).</summary>
        public bool Read(int recordNumber)
        {
            List<Dictionary<string, object>> rows = Rows().ToList();
            int index = rows.FindIndex(r => r.TryGetValue("RECORD_NUMBER", out object n) && Convert.ToInt32(n) == recordNumber);
            if (index < 0 && Key != null && rows.Count > 0 && Schema.TypeOf(Key) == typeof(int))
                index = rows.FindIndex(r => r.TryGetValue(Key, out object n) && Convert.ToInt32(n) == recordNumber);
            if (index < 0 && recordNumber >= 1 && recordNumber <= rows.Count && !rows.Any(r => r.ContainsKey("RECORD_NUMBER")))
                index = recordNumber - 1;
            return Position(index);
        }

        /// <summary>Finds the record whose key matches the key written to the buffer (partial: starts with).</summary>
        public bool Find(bool partial)
        {
            string wanted = Convert.ToString(Buffer.TryGetValue(Key ?? "", out object v) ? v : null);
            if (string.IsNullOrEmpty(wanted))
                return false;
            List<Dictionary<string, object>> rows = Rows().ToList();
            int index = rows.FindIndex(r => r.TryGetValue(Key, out object k) && (partial
                ? Convert.ToString(k).StartsWith(wanted, StringComparison.OrdinalIgnoreCase)
                : string.Equals(Convert.ToString(k), wanted, StringComparison.OrdinalIgnoreCase)));
            return Position(index);
        }

        public bool AddNew()
        {
            Buffer = new Dictionary<string, object>();
            _mode = 1;
            return true;
        }

        public bool Edit()
        {
            if (_position < 0 || _position >= Rows().Count())
                return false;
            _mode = 2;
            return true;
        }

        public bool Update()
        {
            if (_mode == 1)
            {
                if (Key != null)
                {
                    string key = Convert.ToString(Buffer.TryGetValue(Key, out object k) ? k : null);
                    if (string.IsNullOrWhiteSpace(key))
                        return Ws.Fail("The record has no " + Key);
                    if (Table.Any(r => string.Equals(Convert.ToString(r.TryGetValue(Key, out object o) ? o : null), key, StringComparison.OrdinalIgnoreCase)))
                        return Ws.Fail($"A record with {Key} {key} already exists");
                }
                Buffer["RECORD_NUMBER"] = Ws.Company.Next(TableName, "RECORD_NUMBER");
                Table.Add(new Dictionary<string, object>(Buffer));
                _position = Table.Count - 1;
            }
            else if (_mode == 2)
            {
                Dictionary<string, object> row = Rows().ElementAt(_position);
                foreach (KeyValuePair<string, object> pair in Buffer)
                    row[pair.Key] = pair.Value;
            }
            else
                return Ws.Fail("The record is not being added or edited");
            _mode = 0;
            Ws.Company.Save();
            return true;
        }

        /// <summary>The splits of the header just read (HeaderData.Link).</summary>
        public DataRecord Link
        {
            get
            {
                int header = Convert.ToInt32(Fields.Item("HEADER_NUMBER").Value);
                DataRecord splits = new DataRecord(Ws, "AUDIT_SPLIT", "SPLIT_NUMBER");
                splits.Rows = () => splits.Table.Where(r => Convert.ToInt32(r["HEADER_NUMBER"]) == header);
                return splits;
            }
        }

        /// <summary>The aged balances of the account just found (SalesRecord or PurchaseRecord).</summary>
        public AgedBalances GetAgedBalances()
        {
            return new AgedBalances(Ws.Company, TableName == "SALES", Convert.ToString(Fields.Item("ACCOUNT_REF").Value));
        }
    }

    public class ProjectCostCode : DataRecord
    {
        internal ProjectCostCode(WorkSpaceBase ws) : base(ws, "PROJECT_COST_CODE", "CODE") { }

        public int CostCodeID => Convert.ToInt32(Fields.Item("COST_CODE_ID").Value);

        public bool Load(ref object code)
        {
            Fields.Item("CODE").Value = code;
            return Find(false);
        }
    }

    /// <summary>A line of a post (invoice, order or transaction split); its own Fields plus the Text and CostCode properties.</summary>
    public class PostItem
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public PostItem()
        {
            Fields = new Fields(() => Values);
        }

        public Fields Fields { get; private set; }
        public string Text { get; set; }
        public object CostCode { get; set; }
    }

    public class PostItems
    {
        private readonly Func<PostItem> _make;
        internal readonly List<PostItem> List = new List<PostItem>();

        internal PostItems(Func<PostItem> make)
        {
            _make = make;
        }

        public int Count => List.Count;

        public object Add()
        {
            PostItem item = _make();
            List.Add(item);
            return item;
        }
    }

    public class PostHeader
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public PostHeader(string table = null)
        {
            Fields = new Fields(() => Values, table);
        }

        public Fields Fields { get; private set; }
    }

    /// <summary>Invoices, sales orders and purchase orders: a header and its lines, numbered on Update.</summary>
    public class InvoicePost
    {
        private readonly WorkSpaceBase _ws;
        private readonly string _table;
        private readonly string _numberField;

        internal InvoicePost(WorkSpaceBase ws, string table, string numberField)
        {
            _ws = ws;
            _table = table;
            _numberField = numberField;
            Header = new PostHeader(table);
            Items = new PostItems(() => new PostItem());
        }

        public PostHeader Header { get; private set; }
        public PostItems Items { get; private set; }
        public object Type { get; set; }

        public int GetNextNumber()
        {
            return _ws.Company.Next(_table, _numberField);
        }

        public bool Update()
        {
            string account = Convert.ToString(Header.Fields.Item("ACCOUNT_REF").Value);
            string ledger = _table == "PURCHASE_ORDER" || IsPurchase() ? "PURCHASE" : "SALES";
            if (!_ws.Company.Table(ledger).Any(r => string.Equals(Convert.ToString(r["ACCOUNT_REF"]), account, StringComparison.OrdinalIgnoreCase)))
                return _ws.Fail($"Account {account} does not exist");
            int number = Convert.ToInt32(Header.Fields.Item(_numberField).Value);
            if (number == 0)
                Header.Fields.Item(_numberField).Value = number = GetNextNumber();
            else if (_ws.Company.Table(_table).Any(r => Convert.ToInt32(r[_numberField]) == number))
                return _ws.Fail($"{_numberField} {number} is already used");
            Dictionary<string, object> row = new Dictionary<string, object>(Header.Values);
            row[_numberField] = number;
            if (Type != null)
                row["LEDGER_TYPE"] = Convert.ToInt32(Type);
            row["ITEMS"] = Items.List.Select(i =>
            {
                Dictionary<string, object> line = new Dictionary<string, object>(i.Values);
                if (i.Text != null)
                    line["TEXT"] = i.Text;
                return line;
            }).ToList();
            _ws.Company.Table(_table).Add(row);
            _ws.Company.Save();
            return true;
        }

        private bool IsPurchase()
        {
            // Purchase invoices and credits go through InvoicePost too; their type names the ledger.
            return Type != null && Type.ToString().IndexOf("Purchase", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }

    /// <summary>A ledger transaction: a header, its splits, and the account balance it moves.</summary>
    public class TransactionPost
    {
        private readonly WorkSpaceBase _ws;

        internal TransactionPost(WorkSpaceBase ws)
        {
            _ws = ws;
            Header = new PostHeader();
            Items = new PostItems(() => new PostItem());
        }

        public PostHeader Header { get; private set; }
        public PostItems Items { get; private set; }
        public int PostingNumber { get; private set; }

        public bool Update()
        {
            Company company = _ws.Company;
            int type = Convert.ToInt32(Header.Fields.Item("TYPE").Value);
            string account = Convert.ToString(Header.Fields.Item("ACCOUNT_REF").Value);
            string ledger = TransTypes.Ledger(type);
            if (ledger != null && !company.Table(ledger).Any(r => string.Equals(Convert.ToString(r["ACCOUNT_REF"]), account, StringComparison.OrdinalIgnoreCase)))
                return _ws.Fail($"Account {account} does not exist");
            if (Items.Count == 0)
                return _ws.Fail("A transaction needs at least one split");
            int headerNumber = company.Next("AUDIT_HEADER", "HEADER_NUMBER");
            int firstSplit = company.Next("AUDIT_SPLIT", "SPLIT_NUMBER");
            double total = 0;
            int splitNumber = firstSplit;
            foreach (PostItem item in Items.List)
            {
                Dictionary<string, object> split = new Dictionary<string, object>(item.Values);
                split["SPLIT_NUMBER"] = splitNumber;
                split["RECORD_NUMBER"] = splitNumber;
                split["HEADER_NUMBER"] = headerNumber;
                split["ACCOUNT_REF"] = account;
                split["TYPE"] = (byte)(item.Values.ContainsKey("TYPE") ? Convert.ToInt32(item.Values["TYPE"]) : type);
                split["AMOUNT_PAID"] = 0d;
                if (!split.ContainsKey("DATE"))
                    split["DATE"] = Header.Fields.Item("DATE").Value;
                total += Convert.ToDouble(Schema.Coerce("NET_AMOUNT", split.TryGetValue("NET_AMOUNT", out object n) ? n : 0d)) + Convert.ToDouble(Schema.Coerce("TAX_AMOUNT", split.TryGetValue("TAX_AMOUNT", out object t) ? t : 0d));
                company.Table("AUDIT_SPLIT").Add(split);
                splitNumber++;
            }
            Dictionary<string, object> header = new Dictionary<string, object>(Header.Values);
            header["HEADER_NUMBER"] = headerNumber;
            header["RECORD_NUMBER"] = headerNumber;
            header["FIRST_SPLIT"] = firstSplit;
            header["LAST_SPLIT"] = splitNumber - 1;
            header["NET_AMOUNT"] = total;
            company.Table("AUDIT_HEADER").Add(header);
            // Only the customer or supplier BALANCE moves in this stub and no NOMINAL record is
            // touched, whereas a posting made through the Sage 50 Data Objects also updates the
            // nominal ledger accounts it affects.
            if (ledger != null)
            {
                Dictionary<string, object> record = company.Table(ledger).First(r => string.Equals(Convert.ToString(r["ACCOUNT_REF"]), account, StringComparison.OrdinalIgnoreCase));
                record["BALANCE"] = Convert.ToDouble(Schema.Coerce("BALANCE", record.TryGetValue("BALANCE", out object b) ? b : 0d)) + TransTypes.Sign(type) * total;
            }
            PostingNumber = headerNumber;
            company.Save();
            return true;
        }

        /// <summary>Allocates part of a payment split against an invoice split.</summary>
        public bool AllocatePayment(int splitNumber, int paymentSplitNumber, double amount, DateTime date)
        {
            List<Dictionary<string, object>> splits = _ws.Company.Table("AUDIT_SPLIT");
            Dictionary<string, object> invoice = splits.FirstOrDefault(s => Convert.ToInt32(s["SPLIT_NUMBER"]) == splitNumber);
            Dictionary<string, object> payment = splits.FirstOrDefault(s => Convert.ToInt32(s["SPLIT_NUMBER"]) == paymentSplitNumber);
            if (invoice == null || payment == null || amount <= 0)
                return _ws.Fail("Unknown split or amount for allocation");
            if (Outstanding(invoice) + 0.005 < amount || Outstanding(payment) + 0.005 < amount)
                return _ws.Fail("The allocation is more than is outstanding");
            invoice["AMOUNT_PAID"] = Convert.ToDouble(invoice["AMOUNT_PAID"]) + amount;
            payment["AMOUNT_PAID"] = Convert.ToDouble(payment["AMOUNT_PAID"]) + amount;
            invoice["DATE_PAID"] = date;
            _ws.Company.Save();
            return true;
        }

        internal static double Outstanding(Dictionary<string, object> split)
        {
            double gross = Convert.ToDouble(Schema.Coerce("NET_AMOUNT", split.TryGetValue("NET_AMOUNT", out object n) ? n : 0d)) + Convert.ToDouble(Schema.Coerce("TAX_AMOUNT", split.TryGetValue("TAX_AMOUNT", out object t) ? t : 0d));
            return gross - Convert.ToDouble(Schema.Coerce("AMOUNT_PAID", split.TryGetValue("AMOUNT_PAID", out object p) ? p : 0d));
        }
    }

    /// <summary>A stock movement: the stock code in the header, each StockTran a movement of it.</summary>
    public class StockPost
    {
        private readonly WorkSpaceBase _ws;

        internal StockPost(WorkSpaceBase ws)
        {
            _ws = ws;
            Header = new PostHeader();
            Items = new PostItems(() => (PostItem)ws.NewVersionObject("StockTran"));
        }

        public PostHeader Header { get; private set; }
        public PostItems Items { get; private set; }

        public bool Update()
        {
            string code = Convert.ToString(Header.Fields.Item("STOCK_CODE").Value);
            Dictionary<string, object> stock = _ws.Company.Table("STOCK").FirstOrDefault(r => string.Equals(Convert.ToString(r["STOCK_CODE"]), code, StringComparison.OrdinalIgnoreCase));
            if (stock == null)
                return _ws.Fail($"Stock item {code} does not exist");
            foreach (PostItem item in Items.List)
            {
                double qty = Convert.ToDouble(Schema.Coerce("QUANTITY", item.Values.TryGetValue("QUANTITY", out object q) ? q : 0d));
                int type = Convert.ToInt32(Schema.Coerce("TYPE", item.Values.TryGetValue("TYPE", out object t) ? t : 0));
                double signed = TransTypes.StockSign(type) * qty;
                stock["QTY_IN_STOCK"] = Convert.ToDouble(Schema.Coerce("QTY_IN_STOCK", stock.TryGetValue("QTY_IN_STOCK", out object s) ? s : 0d)) + signed;
                Dictionary<string, object> movement = new Dictionary<string, object>(item.Values) { ["STOCK_CODE"] = code };
                _ws.Company.Table("STOCK_TRAN").Add(movement);
            }
            _ws.Company.Save();
            return true;
        }
    }

    /// <summary>What is outstanding on an account, by age.</summary>
    public class AgedBalances
    {
        private readonly Company _company;
        private readonly bool _sales;
        private readonly string _account;
        private DateTime _balanceDate = DateTime.Today;
        private DateTime _paymentDate = DateTime.Today;
        private bool _includeFuture;
        private readonly Dictionary<int, int> _periodStarts = new Dictionary<int, int>();
        private int _olderPeriod;
        private double _total;
        private readonly double[] _periods = new double[6];

        internal AgedBalances(Company company, bool sales, string account)
        {
            _company = company;
            _sales = sales;
            _account = account;
        }

        public object AgedMode { get; private set; }

        public void SetAgedBalanceDate(DateTime date) => _balanceDate = date;
        public void SetIncludePaymentDate(DateTime date) => _paymentDate = date;
        public void SetAgedMode(object mode) => AgedMode = mode;
        public void SetAgedPeriodStart(int period, int days) => _periodStarts[period] = days;
        public void SetOlderAgedPeriod(int days) => _olderPeriod = days;
        public void SetIncludeFuture(int include) => _includeFuture = include != 0;

        public void Calculate()
        {
            _total = 0;
            Array.Clear(_periods, 0, _periods.Length);
            foreach (Dictionary<string, object> split in _company.Table("AUDIT_SPLIT").Where(s => string.Equals(Convert.ToString(s["ACCOUNT_REF"]), _account, StringComparison.OrdinalIgnoreCase)))
            {
                int type = Convert.ToInt32(split["TYPE"]);
                if ((TransTypes.Ledger(type) == "SALES") != _sales)
                    continue;
                DateTime date = (DateTime)Schema.Coerce("DATE", split.TryGetValue("DATE", out object d) ? d : null);
                if (!_includeFuture && date > _balanceDate)
                    continue;
                double outstanding = TransTypes.Sign(type) * TransactionPost.Outstanding(split);
                _total += outstanding;
                int age = (_balanceDate.Date - date.Date).Days;
                int period = 0;
                foreach (KeyValuePair<int, int> start in _periodStarts.OrderBy(p => p.Key))
                    if (age >= start.Value)
                        period = start.Key;
                if (_olderPeriod > 0 && age >= _olderPeriod)
                    period = 5;
                _periods[period] += outstanding;
            }
        }

        public double GetTotalBalance() => Math.Round(_total, 2);

        public double GetPeriodBalance(int period) => Math.Round(_periods[period], 2);
    }

    /// <summary>Audit-trail transaction types, which ledger each moves and which way.</summary>
    internal static class TransTypes
    {
        // 1 SI, 2 SC, 3 SR, 4 SA, 5 SD, 6 PI, 7 PC, 8 PP, 9 PA, 10 PD, 11 BR, 12 BP, 13 JD, 14 JC
        public static string Ledger(int type) => type >= 1 && type <= 5 ? "SALES" : type >= 6 && type <= 10 ? "PURCHASE" : null;

        public static int Sign(int type) => type == 1 || type == 6 ? 1 : type >= 2 && type <= 5 || type >= 7 && type <= 10 ? -1 : 1;

        // Stock movements: 1 adjustment in, 2 adjustment out, 3 goods in, 4 goods out
        public static int StockSign(int type) => type == 2 || type == 4 ? -1 : 1;
    }
}
