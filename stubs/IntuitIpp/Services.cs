// Stand-in for the Intuit IPP .NET SDK v3 (QuickBooks Online), which can't be restored here. Only
// the members the QBO provider calls. A ServiceContext names a company (realm) and carries the
// OAuth2 access token; DataService and QueryService carry each call out against an in-memory
// QuickBooks Online company per realm (QboCompany) that keeps what is added and answers the
// provider's queries ("select ... from Entity where ... STARTPOSITION n MAXRESULTS m") from it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Intuit.Ipp.Data;
using Newtonsoft.Json;

namespace Intuit.Ipp.Core
{
    public enum IntuitServicesType
    {
        QBO,
        QBD,
        IPS,
        None
    }

    public class ServiceContext
    {
        public ServiceContext(string realmId, IntuitServicesType serviceType, Intuit.Ipp.Security.IRequestValidator requestValidator)
        {
            if (string.IsNullOrWhiteSpace(realmId))
                throw new ArgumentException("realmId");
            RealmId = realmId;
            ServiceType = serviceType;
            RequestValidator = requestValidator;
        }

        public string RealmId { get; private set; }
        public IntuitServicesType ServiceType { get; private set; }
        public Intuit.Ipp.Security.IRequestValidator RequestValidator { get; private set; }

        /// <summary>The company the realm names, once the token is accepted.</summary>
        internal QboCompany Company()
        {
            // Any non-empty access token is accepted. The real service checks the token and
            // answers a bad or expired one with 401, which the SDK raises as
            // InvalidTokenException.
            Intuit.Ipp.Security.OAuth2RequestValidator oauth = RequestValidator as Intuit.Ipp.Security.OAuth2RequestValidator;
            if (oauth == null || string.IsNullOrEmpty(oauth.AccessToken))
                throw new Intuit.Ipp.Exception.InvalidTokenException("Unauthorized-401", "AuthenticationFailed");
            QboCompany company = QboCompany.Find(RealmId);
            if (company == null)
                throw new Intuit.Ipp.Exception.IdsException("Forbidden-403: no company for realm " + RealmId);
            return company;
        }
    }

    /// <summary>
    /// One QuickBooks Online company: its entities by type, numbered and totalled as they are
    /// added. QboCompany.Setup makes the company a realm id connects to.
    /// </summary>
    public class QboCompany
    {
        /// <summary>
        /// The SDK keeps no company data: each call goes to the QuickBooks Online web service. This
        /// stub instead keeps one in-memory company per realm for the life of the process. A realm
        /// gets a company only through Setup, and that company holds only what Store and Add put in
        /// it.
        /// </summary>
        private static readonly Dictionary<string, QboCompany> _realms = new Dictionary<string, QboCompany>();
        private readonly Dictionary<string, List<IntuitEntity>> _entities = new Dictionary<string, List<IntuitEntity>>(StringComparer.OrdinalIgnoreCase);
        private int _nextId = 1;

        public static QboCompany Setup(string realmId, string companyName, string country)
        {
            lock (_realms)
            {
                if (!_realms.TryGetValue(realmId, out QboCompany company))
                {
                    company = new QboCompany();
                    company.Store(new CompanyInfo { CompanyName = companyName, LegalName = companyName, Country = country });
                    _realms[realmId] = company;
                }
                return company;
            }
        }

        public static QboCompany Find(string realmId)
        {
            lock (_realms)
            {
                return _realms.TryGetValue(realmId, out QboCompany company) ? company : null;
            }
        }

        private static readonly JsonSerializerSettings _json = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        internal static T Copy<T>(T value)
        {
            return value == null ? value : (T)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(value, typeof(object), _json), typeof(object), _json);
        }

        /// <summary>The name the query language knows an entity by (Bill, Invoice, Customer...).</summary>
        internal static string EntityName(Type type)
        {
            return type.Name;
        }

        internal List<IntuitEntity> All(string entityName)
        {
            if (!_entities.TryGetValue(entityName, out List<IntuitEntity> list))
                _entities[entityName] = list = new List<IntuitEntity>();
            return list;
        }

        /// <summary>Sets up what a company holds before any posting (accounts, items, tax codes, terms), as QuickBooks' own screens do.</summary>
        public T Store<T>(T entity) where T : IntuitEntity
        {
            lock (this)
            {
                entity.Id = (_nextId++).ToString(CultureInfo.InvariantCulture);
                entity.SyncToken = "0";
                entity.MetaData = new ModificationMetaData { CreateTime = DateTime.Now, LastUpdatedTime = DateTime.Now };
                All(EntityName(entity.GetType())).Add(entity);
                return entity;
            }
        }

        internal IntuitEntity Add(IntuitEntity entity)
        {
            lock (this)
            {
                IntuitEntity stored = Copy(entity);
                List<string> errors = Validate(stored);
                if (errors.Count > 0)
                    throw Intuit.Ipp.Exception.IdsException.Validation(errors);
                if (stored is SalesTransaction sale)
                    Complete(sale);
                if (stored is PurchaseByVendor purchase)
                    Complete(purchase);
                Store(stored);
                return Copy(stored);
            }
        }

        /// <summary>
        /// The sparse flag is ignored: the stored entity is replaced whole by the one passed in.
        /// The service, given a sparse update, keeps the fields the request leaves out.
        /// </summary>
        internal IntuitEntity Update(IntuitEntity entity)
        {
            lock (this)
            {
                List<IntuitEntity> list = All(EntityName(entity.GetType()));
                int index = list.FindIndex(e => e.Id == entity.Id);
                if (index < 0)
                    throw Intuit.Ipp.Exception.IdsException.Validation(new List<string> { "Object Not Found: Something you're trying to use has been made inactive or is not found." });
                if (entity.SyncToken != list[index].SyncToken)
                    throw Intuit.Ipp.Exception.IdsException.Validation(new List<string> { "Stale Object Error: You and another user were working on the same thing." });
                IntuitEntity stored = Copy(entity);
                stored.SyncToken = (int.Parse(list[index].SyncToken, CultureInfo.InvariantCulture) + 1).ToString(CultureInfo.InvariantCulture);
                stored.MetaData = new ModificationMetaData { CreateTime = list[index].MetaData.CreateTime, LastUpdatedTime = DateTime.Now };
                if (stored is SalesTransaction sale)
                    Complete(sale);
                if (stored is PurchaseByVendor purchase)
                    Complete(purchase);
                list[index] = stored;
                return Copy(stored);
            }
        }

        /// <summary>
        /// Only these few business rules are checked, far fewer than the service applies, so an
        /// entity accepted here may still be refused by QuickBooks Online.
        /// </summary>
        private List<string> Validate(IntuitEntity entity)
        {
            List<string> errors = new List<string>();
            string Ref(ReferenceType r) => r?.Value;
            bool Exists(string entityName, string id) => All(entityName).Any(e => e.Id == id);
            switch (entity)
            {
                case Customer c:
                    if (string.IsNullOrWhiteSpace(c.DisplayName))
                        errors.Add("Required param missing, need to supply the required value for the API: DisplayName");
                    else if (All("Customer").Concat(All("Vendor")).Cast<dynamic>().Any(o => string.Equals((string)o.DisplayName, c.DisplayName, StringComparison.OrdinalIgnoreCase)))
                        errors.Add("Duplicate Name Exists Error: The name supplied already exists.");
                    break;
                case Vendor v:
                    if (string.IsNullOrWhiteSpace(v.DisplayName))
                        errors.Add("Required param missing, need to supply the required value for the API: DisplayName");
                    else if (All("Customer").Concat(All("Vendor")).Cast<dynamic>().Any(o => string.Equals((string)o.DisplayName, v.DisplayName, StringComparison.OrdinalIgnoreCase)))
                        errors.Add("Duplicate Name Exists Error: The name supplied already exists.");
                    break;
                case SalesTransaction s:
                    if (!Exists("Customer", Ref(s.CustomerRef)))
                        errors.Add("Invalid Reference Id: Customer assigned to this transaction has been deleted or does not exist.");
                    foreach (Line line in s.Line ?? new Line[0])
                        if (line.AnyIntuitObject is SalesItemLineDetail detail && detail.ItemRef != null && !Exists("Item", Ref(detail.ItemRef)))
                            errors.Add("Invalid Reference Id: Item " + Ref(detail.ItemRef) + " does not exist.");
                    if (!string.IsNullOrEmpty(s.DocNumber) && All(EntityName(s.GetType())).Cast<SalesTransaction>().Any(o => o.DocNumber == s.DocNumber))
                        errors.Add("Duplicate Document Number Error: You must specify a different number. This number has already been used.");
                    break;
                case PurchaseByVendor p:
                    if (!Exists("Vendor", Ref(p.VendorRef)))
                        errors.Add("Invalid Reference Id: Vendor assigned to this transaction has been deleted or does not exist.");
                    foreach (Line line in p.Line ?? new Line[0])
                    {
                        if (line.AnyIntuitObject is ItemBasedExpenseLineDetail item && item.ItemRef != null && !Exists("Item", Ref(item.ItemRef)))
                            errors.Add("Invalid Reference Id: Item " + Ref(item.ItemRef) + " does not exist.");
                        if (line.AnyIntuitObject is AccountBasedExpenseLineDetail account && account.AccountRef != null && !Exists("Account", Ref(account.AccountRef)))
                            errors.Add("Invalid Reference Id: Account " + Ref(account.AccountRef) + " does not exist.");
                    }
                    break;
            }
            return errors;
        }

        private decimal Sum(Line[] lines, out decimal tax, TxnTaxDetail taxDetail)
        {
            decimal net = 0;
            foreach (Line line in lines ?? new Line[0])
            {
                if (line.DetailType == LineDetailTypeEnum.SubTotalLineDetail)
                    continue;
                if (line.AnyIntuitObject is SalesItemLineDetail detail && !line.AmountSpecified)
                {
                    decimal qty = detail.QtySpecified ? detail.Qty : 1;
                    decimal price = detail.AnyIntuitObject is decimal p ? p : 0;
                    line.Amount = Math.Round(qty * price, 2);
                    line.AmountSpecified = true;
                }
                net += line.Amount;
            }
            tax = taxDetail != null && taxDetail.TotalTaxSpecified ? taxDetail.TotalTax : 0;
            return net;
        }

        private void Complete(SalesTransaction sale)
        {
            if (string.IsNullOrEmpty(sale.DocNumber))
                sale.DocNumber = (All(EntityName(sale.GetType())).Count + 1001).ToString(CultureInfo.InvariantCulture);
            if (!sale.TxnDateSpecified)
            {
                sale.TxnDate = DateTime.Today;
                sale.TxnDateSpecified = true;
            }
            decimal net = Sum(sale.Line, out decimal tax, sale.TxnTaxDetail);
            sale.TotalAmt = net + tax;
            sale.TotalAmtSpecified = true;
            if (sale is Invoice invoice)
            {
                invoice.Balance = invoice.TotalAmt;
                invoice.BalanceSpecified = true;
            }
        }

        private void Complete(PurchaseByVendor purchase)
        {
            if (!purchase.TxnDateSpecified)
            {
                purchase.TxnDate = DateTime.Today;
                purchase.TxnDateSpecified = true;
            }
            decimal net = Sum(purchase.Line, out decimal tax, purchase.TxnTaxDetail);
            purchase.TotalAmt = net + tax;
            purchase.TotalAmtSpecified = true;
            if (purchase is Bill bill)
            {
                bill.Balance = bill.TotalAmt;
                bill.BalanceSpecified = true;
            }
        }

        /// <summary>Answers one statement of the query language.</summary>
        internal List<T> Query<T>(string statement)
        {
            // The column list is parsed but ignored, and whole entities always come back. The
            // service answers select count(*) with a count, which this stub does not do.
            Match m = Regex.Match(statement.Trim(), @"^select\s+(?<cols>.+?)\s+from\s+(?<entity>\w+)(\s+where\s+(?<where>.+?))?(\s+orderby\s+(?<order>[\w.]+)(\s+(?<dir>asc|desc))?)?(\s+startposition\s+(?<start>\d+))?(\s+maxresults\s+(?<max>\d+))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success)
                throw Intuit.Ipp.Exception.IdsException.Validation(new List<string> { "QueryParserError: Encountered an error while parsing the query: " + statement });
            string entity = m.Groups["entity"].Value;
            if (!string.Equals(entity, EntityName(typeof(T)), StringComparison.OrdinalIgnoreCase))
                throw Intuit.Ipp.Exception.IdsException.Validation(new List<string> { "QueryValidationError: the entity " + entity + " does not match the query's type" });
            lock (this)
            {
                IEnumerable<IntuitEntity> rows = All(entity);
                if (m.Groups["where"].Success)
                {
                    foreach (string condition in Regex.Split(m.Groups["where"].Value, @"\s+and\s+", RegexOptions.IgnoreCase))
                    {
                        Match c = Regex.Match(condition.Trim(), @"^(?<field>[\w.]+)\s*(?<op>=|!=|<>|>=|<=|>|<|like|in)\s*(?<value>.+)$", RegexOptions.IgnoreCase);
                        if (!c.Success)
                            throw Intuit.Ipp.Exception.IdsException.Validation(new List<string> { "QueryParserError: " + condition });
                        string field = c.Groups["field"].Value, op = c.Groups["op"].Value.ToLowerInvariant(), value = c.Groups["value"].Value.Trim();
                        rows = rows.Where(e => Matches(Field(e, field), op, value)).ToList();
                    }
                }
                if (m.Groups["order"].Success)
                {
                    string field = m.Groups["order"].Value;
                    rows = m.Groups["dir"].Value.Equals("desc", StringComparison.OrdinalIgnoreCase)
                        ? rows.OrderByDescending(e => Convert.ToString(Field(e, field), CultureInfo.InvariantCulture))
                        : rows.OrderBy(e => Convert.ToString(Field(e, field), CultureInfo.InvariantCulture));
                }
                int start = m.Groups["start"].Success ? int.Parse(m.Groups["start"].Value, CultureInfo.InvariantCulture) : 1;
                int max = m.Groups["max"].Success ? int.Parse(m.Groups["max"].Value, CultureInfo.InvariantCulture) : 100;
                return rows.Skip(Math.Max(start, 1) - 1).Take(Math.Min(max, 1000)).Select(Copy).Cast<T>().ToList();
            }
        }

        private static object Field(object entity, string path)
        {
            object current = entity;
            foreach (string name in path.Split('.'))
            {
                if (current == null)
                    return null;
                PropertyInfo p = current.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (p == null)
                    throw Intuit.Ipp.Exception.IdsException.Validation(new List<string> { "QueryValidationError: property '" + name + "' is not queryable" });
                current = p.GetValue(current);
                if (current is ReferenceType reference)
                    current = reference.Value;
            }
            return current;
        }

        private static bool Matches(object actual, string op, string literal)
        {
            if (op == "in")
            {
                IEnumerable<string> values = literal.Trim('(', ')').Split(',').Select(v => v.Trim().Trim('\''));
                return values.Any(v => string.Equals(Convert.ToString(actual, CultureInfo.InvariantCulture), v, StringComparison.OrdinalIgnoreCase));
            }
            string value = literal.Trim('\'').Replace("\\'", "'");
            string text = actual is bool b ? (b ? "true" : "false") : Convert.ToString(actual, CultureInfo.InvariantCulture) ?? "";
            if (op == "like")
                return Regex.IsMatch(text, "^" + Regex.Escape(value).Replace("%", ".*") + "$", RegexOptions.IgnoreCase);
            int order;
            if (decimal.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal a) && decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal b2))
                order = a.CompareTo(b2);
            else
                order = string.Compare(text, value, StringComparison.OrdinalIgnoreCase);
            switch (op)
            {
                case "=": return order == 0;
                case "!=":
                case "<>": return order != 0;
                case ">": return order > 0;
                case ">=": return order >= 0;
                case "<": return order < 0;
                default: return order <= 0;
            }
        }
    }
}

namespace Intuit.Ipp.Security
{
    public interface IRequestValidator
    {
    }

    public class OAuth2RequestValidator : IRequestValidator
    {
        public OAuth2RequestValidator(string accessToken)
        {
            AccessToken = accessToken;
        }

        public string AccessToken { get; private set; }
    }
}

namespace Intuit.Ipp.DataService
{
    using Intuit.Ipp.Core;

    public class DataService
    {
        private readonly ServiceContext _context;

        public DataService(ServiceContext serviceContext)
        {
            _context = serviceContext ?? throw new ArgumentNullException(nameof(serviceContext));
        }

        public T Add<T>(T entity) where T : IntuitEntity
        {
            return (T)_context.Company().Add(entity);
        }

        public T Update<T>(T entity) where T : IntuitEntity
        {
            return (T)_context.Company().Update(entity);
        }

        /// <summary>
        /// An unknown id gives null here. The service answers with an Object Not Found fault, which
        /// the SDK raises as an IdsException.
        /// </summary>
        public T FindById<T>(T entity) where T : IntuitEntity
        {
            T found = _context.Company().All(QboCompany.EntityName(entity.GetType())).OfType<T>().FirstOrDefault(e => e.Id == entity.Id);
            return QboCompany.Copy(found);
        }

        public ReadOnlyCollection<T> FindAll<T>(T entity, int startPosition = 1, int maxResults = 100) where T : IntuitEntity
        {
            return new Intuit.Ipp.QueryFilter.QueryService<T>(_context).ExecuteIdsQuery($"select * from {QboCompany.EntityName(entity.GetType())} startposition {startPosition} maxresults {maxResults}");
        }
    }
}

namespace Intuit.Ipp.QueryFilter
{
    using Intuit.Ipp.Core;

    public class QueryService<T>
    {
        private readonly ServiceContext _context;

        public QueryService(ServiceContext serviceContext)
        {
            _context = serviceContext ?? throw new ArgumentNullException(nameof(serviceContext));
        }

        public ReadOnlyCollection<T> ExecuteIdsQuery(string idsQuery)
        {
            return new ReadOnlyCollection<T>(_context.Company().Query<T>(idsQuery));
        }
    }
}
