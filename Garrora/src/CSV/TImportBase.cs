using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Garrora.Data;
using Garrora.Interfaces;
using Microsoft.VisualBasic.FileIO;

namespace Garrora.CSV
{
    /// <summary>
    /// Reads a comma-separated file into items of type T, one row at a time through
    /// ProcessImportDictionary, and raises progress and completion events. The items are kept in
    /// memory until Save writes them or Cancel drops them. Audit writing is switched off while
    /// importing and is restored by Save or Cancel.
    /// </summary>
    public abstract class TImportBase<T> where T : TBase, new()
    {
        public event ItemImportedHandler ItemImported;
        public event ImportCompleteHandler ImportComplete;
        public event ItemCancelHandler ItemCanceled;
        public event CancelCompleteHandler CancelComplete;
        public event ItemSavedHandler ItemSaved;
        public event SaveCompleteHandler SaveComplete;

        /// <summary>
        /// Line numbers start at 1, so the first line read is the header row.
        /// </summary>
        const int HEADER_ROW = 1;

        public ImportOptions ImportOptions { get; private set; }
        public List<ImportWarning> ImportWarnings { get; private set; } = new List<ImportWarning>();
        public bool HasWarnings { get { return ImportWarnings.Count > 0; } }
        public List<T> ImportItems { get; private set; } = new List<T>();

        public List<TCompany> CompaniesInMemory { get; set; } = new List<TCompany>();
        public List<TClassification> ClassificationsInMemory { get; set; } = new List<TClassification>();
        public List<TClassificationLink> ClassificationLinksInMemory { get; set; } = new List<TClassificationLink>();
        public List<TLinker> LinkersInMemory { get; set; } = new List<TLinker>();

        protected T CurrentRecord = null;
        protected int CurrentLine = 0;
        protected bool AuditStatus = false;
        protected CancellationToken Token = new CancellationToken();

        private int _totalRecordsToImport;
        private int _numberOfItemsSaved;
        private int _numberOfItemsToCancel;

        protected TImportBase()
        {
        }

        #region What each import gives
        public virtual List<DuplicateFieldInfo> DuplicateFields { get { return new List<DuplicateFieldInfo>(); } }
        public virtual List<LinkFieldInfo> LinkFields { get { return new List<LinkFieldInfo>(); } }

        /// <summary>
        /// Builds the item of one row; null skips the row.
        /// </summary>
        public abstract T ProcessImportDictionary(Dictionary<string, string> dictionary);
        public abstract void SaveSpecific();
        public abstract void CancelSpecific();

        /// <summary>
        /// The ID of the stored record that the duplicate field's value names; 0 when none does.
        /// </summary>
        public virtual int RecordIDForValue(string value)
        {
            return 0;
        }

        /// <summary>
        /// The number of objects Save writes, for progress.
        /// </summary>
        public virtual int TotalRecords()
        {
            return ImportItems.Count;
        }
        #endregion

        public void Init(ImportOptions options)
        {
            ImportOptions = options;
        }

        public void Import(string fileName, CancellationToken token, ImportColumnMapper columnMapper = null)
        {
            Import(fileName, token, columnMapper, null);
        }

        /// <summary>
        /// Reads the file twice: once to count lines for progress, once to build the items.
        /// beforeComplete, when given, sees all the items before ImportComplete is raised.
        /// </summary>
        public void Import(string fileName, CancellationToken token, ImportColumnMapper columnMapper, Action<List<T>> beforeComplete)
        {
            if (!fileName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
            {
                throw new CSVImportException("It looks like the file you are trying to import is not a .csv file");
            }

            TAudit.Write(TConst.AuditType.CSVImport, string.Format("CSV Import for {0}", typeof(T).Name));

            Token = token;
            ImportWarnings = new List<ImportWarning>();
            ImportItems = new List<T>();
            AuditStatus = Settings.System.AUDIT;
            Settings.System.AuditOff();

            using (TextFieldParser parser = ParserForFile(fileName))
            {
                _totalRecordsToImport = parser.ReadToEnd().Split(new string[] { Environment.NewLine }, StringSplitOptions.None).Length - 1;
            }

            using (TextFieldParser parser = ParserForFile(fileName))
            {
                int currentLine = 1;
                string[] headers = null;
                List<Tuple<string, string>>[] converters = null;
                while (!parser.EndOfData)
                {
                    CheckCancellationTokenForCancel(token);
                    string[] fields = parser.ReadFields();
                    if (currentLine == HEADER_ROW)
                    {
                        headers = fields;
                        converters = new List<Tuple<string, string>>[headers.Length];
                        if (columnMapper != null)
                        {
                            for (int i = 0; i < headers.Length; i++)
                            {
                                converters[i] = columnMapper.GetValueConverters(headers[i]);
                                string original = columnMapper.GetOriginalColumn(headers[i]);
                                if (!string.IsNullOrEmpty(original))
                                    headers[i] = original;
                            }
                        }
                        currentLine++;
                        continue;
                    }

                    Dictionary<string, string> row = new Dictionary<string, string>();
                    for (int i = 0; i < fields.Length && i < headers.Length; i++)
                    {
                        string value = fields[i];
                        if (row.ContainsKey(headers[i]))
                            continue;
                        if (converters[i] != null)
                        {
                            Tuple<string, string> tuple = converters[i].Find(o => o.Item1 == value);
                            if (tuple != null)
                                value = tuple.Item2;
                        }
                        row.Add(headers[i], value);
                    }

                    CurrentLine = currentLine;
                    T item = ProcessImportDictionary(row);
                    if (item != null)
                    {
                        AddImportItem(item);
                        FireItemImportedEvent(item);
                    }
                    currentLine++;
                }
            }

            beforeComplete?.Invoke(ImportItems);
            _numberOfItemsToCancel = TotalRecords();
            ImportComplete?.Invoke(this, ImportItems);
        }

        /// <summary>
        /// Writes the classifications first, then what the import holds, then the links between them.
        /// </summary>
        public void Save(CancellationToken token)
        {
            Token = token;
            _numberOfItemsSaved = 0;
            try
            {
                foreach (TClassification c in ClassificationsInMemory)
                {
                    c.Update();
                    FireItemSavedHandler(c);
                }
                SaveSpecific();
                foreach (TClassificationLink l in ClassificationLinksInMemory)
                {
                    l.Update();
                    FireItemSavedHandler(l);
                }
                foreach (TLinker l in LinkersInMemory)
                {
                    l.Update();
                }
            }
            finally
            {
                EnableAudit();
            }
            SaveComplete?.Invoke();
        }

        public void Cancel()
        {
            try
            {
                CancelSpecific();
                foreach (TClassificationLink l in ClassificationLinksInMemory)
                {
                    l.Cancel();
                    FireItemCanceledHandler(l);
                }
                foreach (TClassification c in ClassificationsInMemory)
                {
                    c.Cancel();
                    FireItemCanceledHandler(c);
                }
            }
            finally
            {
                EnableAudit();
            }
            CancelComplete?.Invoke();
        }

        #region Helpers for the imports
        protected void AddImportItem(T item)
        {
            if (!ImportItems.Contains(item))
                ImportItems.Add(item);
        }

        protected void AddWarning(string warning, string actionTaken)
        {
            ImportWarnings.Add(new ImportWarning(CurrentRecord, warning, CurrentLine, actionTaken));
        }

        protected void AddWarning(string warning, string actionTaken, ImportWarning.eImportWarningLevel level)
        {
            ImportWarnings.Add(new ImportWarning(CurrentRecord, warning, CurrentLine, actionTaken, level));
        }

        /// <summary>
        /// The row's value for a column; an empty string when the row has no such column.
        /// </summary>
        protected string ValueForKey(Dictionary<string, string> dictionary, string key, bool addWarning = true)
        {
            string value;
            if (dictionary.TryGetValue(key, out value) && value != null)
                return value;
            return string.Empty;
        }

        protected int SetSafeIntForValue(string value)
        {
            int result;
            return int.TryParse(value, out result) ? result : 0;
        }

        protected decimal SetSafeDecimalForValue(string value)
        {
            decimal result;
            return decimal.TryParse(value, out result) ? result : 0;
        }

        /// <summary>
        /// A rate is read like any decimal and kept to the rate's four places.
        /// </summary>
        protected decimal SetSafeRateDecimalForValue(string value)
        {
            return Math.Round(SetSafeDecimalForValue(value), 4);
        }

        /// <summary>
        /// "yes" in any case, or "true", is true; anything else is false.
        /// </summary>
        protected bool SetSafeBoolForValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;
            if (value.Trim().Equals("yes", StringComparison.InvariantCultureIgnoreCase))
                return true;
            bool result;
            return bool.TryParse(value.Trim(), out result) && result;
        }

        protected DateTime? SetSafeDateForValue(string value)
        {
            DateTime result;
            return DateTime.TryParse(value, out result) ? result : (DateTime?)null;
        }

        protected K NewItem<K>() where K : TBase, new()
        {
            K item = new K();
            item.Add();
            return item;
        }

        /// <summary>
        /// The stored record with this ID; for no ID, a new item, or null when newIfNone is false.
        /// </summary>
        protected K ItemForID<K>(int id, bool newIfNone = true) where K : TBase, new()
        {
            if (id > 0)
                return (K)Activator.CreateInstance(typeof(K), id, TBase.eReadOptions.Active);
            return newIfNone ? NewItem<K>() : null;
        }

        protected T ItemForImportOptions(ImportOptions options, Dictionary<string, string> dictionary, string field)
        {
            return ItemForImportOptions<T>(options, dictionary, field);
        }

        /// <summary>
        /// The item a row goes into, by the duplicate options: a row naming a stored record
        /// updates it when duplicates are updated, makes a new one when they are imported, and is
        /// skipped (null) otherwise.
        /// </summary>
        protected K ItemForImportOptions<K>(ImportOptions options, Dictionary<string, string> dictionary, string field) where K : TBase, new()
        {
            string value = ValueForKey(dictionary, field, true);
            int id = RecordIDForValue(value);
            if (id <= 0)
                return NewItem<K>();
            if (options.UpdateDuplicates)
                return ItemForID<K>(id);
            if (options.ImportDuplicates)
                return NewItem<K>();
            AddWarning(string.Format("'{0}' already exists", value), "Row not imported");
            return null;
        }

        /// <summary>
        /// The company of this name: a stored one, one made earlier in this import, or, when the
        /// options allow it, a new one; else null.
        /// </summary>
        protected TCompany CompanyForValue(string companyName)
        {
            if (string.IsNullOrEmpty(companyName))
                return null;
            TCompany company = CompaniesInMemory.Find(o => companyName.Equals(o.CompanyName));
            if (company != null)
                return company;
            int id = TCompany.GetIDForCompanyName(companyName);
            if (id > 0)
                return new TCompany(id, TBase.eReadOptions.Active);
            if (ImportOptions != null && ImportOptions.CreateCompany)
            {
                company = NewItem<TCompany>();
                company.CompanyName = companyName;
                CompaniesInMemory.Add(company);
                return company;
            }
            return null;
        }

        protected TCountry CountryForValue(string value, bool addWarning = true)
        {
            if (string.IsNullOrEmpty(value))
                return null;
            TCountry country = TCountry.GetList(value).FirstOrDefault();
            if (country == null && addWarning)
                AddWarning(string.Format("Country '{0}' not found", value), "Country left blank");
            return country;
        }

        protected TCurrency CurrencyForValue(string isoCode)
        {
            return TCurrency.GetCurrencyOrDefault(string.IsNullOrEmpty(isoCode) ? 0 : TCurrency.GetSingleCurrencyID(isoCode));
        }

        /// <summary>
        /// The ID of the tax code with this number (a leading T, as in T1, is allowed); 0 for none.
        /// </summary>
        protected int TaxCodeForValue(string value)
        {
            int code;
            if (string.IsNullOrEmpty(value) || !int.TryParse(value.Trim().TrimStart('T', 't'), out code))
                return 0;
            return TTaxCode.GetIDFromCode(code);
        }

        /// <summary>
        /// Adds the value as a contact item of the given method, unless it is blank or the owner
        /// already has it.
        /// </summary>
        protected void AddContactItemForContactMethod(eContactMethod method, string value, IHasContactItems owner)
        {
            if (string.IsNullOrWhiteSpace(value) || owner == null)
                return;
            if (owner.ContactItems.Any(o => o.ContactType == method && value.Equals(o.Value)))
                return;
            owner.ContactItemsIncludingDeleted.Add(new TContactItem(value, "", method));
        }

        /// <summary>
        /// A new classification under the parent, held in memory until Save.
        /// </summary>
        protected TClassification NewDefaultClassification(int parentID, string description)
        {
            TClassification classification = new TClassification(parentID, description, false);
            classification.ParentID = parentID;
            classification.Description = description;
            ClassificationsInMemory.Add(classification);
            return classification;
        }
        #endregion

        #region Events
        private void FireItemImportedEvent(T item)
        {
            ItemImported?.Invoke(this, item, CalculateProgress(_totalRecordsToImport, ImportItems.Count));
        }

        protected void FireItemSavedHandler(TBase item)
        {
            ItemSavedHandler handler = ItemSaved;
            if (handler != null)
            {
                handler(this, item, CalculateProgress(TotalRecords(), _numberOfItemsSaved));
            }
            _numberOfItemsSaved++;
        }

        protected void FireItemCanceledHandler(TBase item)
        {
            ItemCancelHandler handler = ItemCanceled;
            if (handler != null)
            {
                handler(this, item, 100 - CalculateProgress(TotalRecords(), _numberOfItemsToCancel));
            }
            _numberOfItemsToCancel--;
        }

        private void CheckCancellationTokenForCancel(CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                _numberOfItemsToCancel = TotalRecords();
                throw new TaskCanceledException();
            }
        }

        protected int CalculateProgress(int totalRecords, int currentRecord)
        {
            if (totalRecords <= 0)
                return 100;
            return (int)(((float)currentRecord / (float)totalRecords) * 100);
        }

        private static TextFieldParser ParserForFile(string fileName)
        {
            TextFieldParser parser = new TextFieldParser(fileName, System.Text.Encoding.Default)
            {
                TextFieldType = FieldType.Delimited
            };
            parser.SetDelimiters(",");
            parser.HasFieldsEnclosedInQuotes = true;
            return parser;
        }

        private void EnableAudit()
        {
            if (AuditStatus)
                Settings.System.AuditOn();
        }

        public delegate void ItemImportedHandler(object sender, T item, int progress);
        public delegate void ImportCompleteHandler(object sender, List<T> importItems);
        public delegate void ItemCancelHandler(object sender, TBase item, int progress);
        public delegate void CancelCompleteHandler();
        public delegate void ItemSavedHandler(object sender, TBase item, int progress);
        public delegate void SaveCompleteHandler();
        #endregion
    }

    public class CSVImportException : Exception
    {
        public CSVImportException(string message) : base(message)
        {
        }
    }
}
