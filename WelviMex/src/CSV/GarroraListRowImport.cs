/*
 * Turns a comma-separated file into GarroraListRow objects typed by one CertificateType. Import
 * reads the file twice: a first parser only counts lines for progress, and a second parses the
 * header and then each data row. Header names and cell values can be remapped through an
 * ImportColumnMapper. Each row becomes a dictionary that ProcessImportDictionary converts into a
 * row, typing each value by its property's DataType. Each row is stored in ImportItems and
 * announced through ItemImported with a percentage, and ImportComplete follows the last row. A
 * cancellation request is checked before each line and surfaces as a TaskCanceledException.
 */
using Garrora;
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CSV;
using Garrora.Data;
using Microsoft.VisualBasic.FileIO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WelviMex.CSV
{
    /// <summary>
    /// Reads a comma-separated file into GarroraListRow items of one CertificateType, then raises
    /// progress and completion events. Audit writing is switched off while importing and is
    /// restored only by Cancel or Save.
    /// </summary>
    public class GarroraListRowImport
    {
        public event ItemImportedHandler ItemImported;
        public event ImportCompleteHandler ImportComplete;
        public event ItemCancelHandler ItemCanceled;
        public event CancelCompleteHandler CancelComplete;
        public event ItemSavedHandler ItemSaved;
        public event SaveCompleteHandler SaveComplete;

        /// <summary>
        /// The parser's line counter starts at 1, so the first line read is taken as the header.
        /// </summary>
        const int HEADER_ROW = 1;
        public bool Updating { get; private set; }
        public List<ImportWarning> ImportWarnings { get; private set; }
        public List<GarroraListRow> ImportItems { get; private set; } = new List<GarroraListRow>();
        /// <summary>
        /// ImportWarnings is created only by Import, so this is meaningful once an import has
        /// started.
        /// </summary>
        public bool HasWarnings { get { return ImportWarnings.Count > 0; } }

        private int _totalRecordsToImport;
        private int _numberOfItemsSaved = 0;
        /// <summary>
        /// Set to the number of imported items when an import ends or is cancelled, then counted
        /// down by FireItemCanceledHandler.
        /// </summary>
        private int _numberOfItemsToCancel;

        protected GarroraListRow CurrentRecord = null;
        protected int CurrentLine = 0;
        int _currentProgress = 0;
        /// <summary>
        /// The audit setting found when Import started; EnableAudit turns auditing back on only if
        /// this is true.
        /// </summary>
        protected bool AuditStatus = false;
        protected CancellationToken Token = new CancellationToken();

        List<CertifcatePropertyValueContainer> PropertyValues = null;
        private CertificateType rowType;


        public GarroraListRowImport()
        { }

        public void Import(string fileName,CertificateType certificateType, CancellationToken token)
        {
            Import(fileName, certificateType, token, null);
        }
        public void Import(string fileName,CertificateType certificateType, CancellationToken token, ImportColumnMapper columnMapper = null)
        {
            // The check ignores case, so "DATA.CSV" passes; any other extension stops the import
            // before auditing is touched.
            if (fileName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase) == false)
            {
                throw new Exception("It looks like the file you are trying to import is not a .csv file");
            }

            rowType = certificateType;
            // Written before auditing is switched off, so this entry is recorded whenever auditing
            // was on.
            TAudit.Write(TConst.AuditType.CSVImport, string.Format("CSV Import for {0}", certificateType.TypeName));

            Token = token;
            ImportWarnings = new List<ImportWarning>();
            // Read before AuditOff so that Cancel and Save can restore the earlier state.
            AuditStatus = Garrora.Settings.System.AUDIT;
            Garrora.Settings.System.AuditOff();

            // A separate parser is used for counting, because counting reads the whole file to its
            // end.
            using (TextFieldParser parser = ParserForFile(fileName))
            {
                _totalRecordsToImport = RecordsForParser(parser);
            }

            using (TextFieldParser parser = new TextFieldParser(fileName, System.Text.Encoding.Default))
            {
                parser.SetDelimiters(",");
                // Quotes let a field contain commas: the line "Smith, J",5 gives two fields.
                parser.HasFieldsEnclosedInQuotes = true;

                int currentLine = 1;
                string[] headers = null;
                List<Tuple<string,string>>[] converters = null;
                while (!parser.EndOfData)
                {
                    // Checked before every line, the header included, so a cancel takes effect
                    // between rows.
                    CheckCancellationTokenForCancel(token);
                    var row = new Dictionary<string, string>();
                    var fields = parser.ReadFields();
                    if (currentLine == HEADER_ROW)
                    {
                        headers = fields;
                        // One converter list per column; without a mapper every entry stays null
                        // and values pass through unchanged.
                        converters = new List<Tuple<string,string>>[headers.Length];
                        if (columnMapper != null)
                            for (int i = 0; i < headers.Length; i++)
                            {
                                // Converters are looked up by the header as read from the file,
                                // before the next line replaces it with the original column name.
                                converters[i] = columnMapper.GetValueConverters(headers[i]);
                                headers[i] = columnMapper.GetOriginalColumn(headers[i]);
                            }
                        currentLine++;
                        continue;
                    }
                    // Fields beyond the header count are ignored. A duplicate header keeps only
                    // its first column's value.
                    for (int i = 0; i < fields.Length && i < headers.Length; i++)
                    {
                        var key = headers[i];
                        string value = fields[i];
                        if (!row.ContainsKey(key))
                        {
                            if(converters[i]!=null)
                            {
                                // Each pair maps a raw value to a replacement by exact,
                                // case-sensitive match; with the pair ("Y", "Yes"), a cell "Y"
                                // becomes "Yes" and "y" is kept.
                                var tuple = converters[i].Find(o => o.Item1 == value);
                                if (tuple != null)
                                    value = tuple.Item2;
                            }
                            row.Add(key, value);
                        }
                    }

                    CurrentLine = currentLine;
                    var item = ProcessImportDictionary(row);
                    if (item != null)
                    {
                        // CurrentRecord and item are the same row, since ProcessImportDictionary
                        // stores the row it returns in CurrentRecord.
                        AddImportItem(CurrentRecord);
                        FireItemImportedEvent(CurrentRecord);
                    }
                    currentLine++;
                }

            // Everything imported so far is what a later cancel will count down from.
            _numberOfItemsToCancel = ImportItems.Count;
            FireImportCompleteHandler(ImportItems);
            }
        }
        /// <summary>
        /// Adds the item only once. Contains uses GarroraListRow equality, which is reference
        /// equality unless that type overrides it.
        /// </summary>
        protected void AddImportItem(GarroraListRow item)
        {
            // Guards against a null list, since ImportItems is also assigned outside its
            // initializer.
            if (ImportItems == null)
            {
                ImportItems = new List<GarroraListRow>();
            }
            if (!ImportItems.Contains(item))
            {
                ImportItems.Add(item);
            }
        }
        private GarroraListRow ProcessImportDictionary(Dictionary<string, string> dictionary)
        {
            // Only RowProperties whose name is a key in the dictionary are set. Columns with no
            // matching property are ignored, and properties with no column keep what
            // BuildRowFromParent gave them.
            GarroraListRow item = new GarroraListRow();
            item.BuildRowFromParent(rowType, null);

            CurrentRecord = item;

            foreach (GarroraProperty cp in item.RowProperties)
            {
                if (dictionary.ContainsKey(cp.PropertyName))
                {
                    // The type property is matched by exact, case-sensitive name to find its
                    // DataType.
                    CertificateProperty prop = rowType.TypeProperties.Find(o => o.PropertyName.Equals(cp.PropertyName));
                    if (prop != null)
                    {
                        //if the PropertyType is a string then set the value regardless
                        if (prop.DataType.Equals("STRING"))
                        {
                            item.SetPropertyValue(cp.PropertyName, ValueForKey(dictionary, cp.PropertyName, true),false);
                        }
                        else if (prop.DataType.Equals("INTEGER"))
                        {
                            // "12" gives 12; "abc" gives 0.
                            item.SetPropertyValue(cp.PropertyName, SetSafeIntForValue(ValueForKey(dictionary, cp.PropertyName, true)), false);
                        }
                        else if (prop.DataType.Equals("FLOAT"))
                        {
                            item.SetPropertyValue(cp.PropertyName, SetSafeFloatForValue(ValueForKey(dictionary, cp.PropertyName, true)), false);
                        }
                        else if (prop.DataType.Equals("BOOLEAN"))
                        {
                            // "Yes" and "true" give true; "no" gives false.
                            item.SetPropertyValue(cp.PropertyName, SetSafeBoolForValue(ValueForKey(dictionary, cp.PropertyName, true)),false);
                        }
                        else if (prop.DataType.Equals("DATETIME"))
                        {
                            // An empty cell stores null rather than a date.
                            item.SetPropertyValue(cp.PropertyName, SetSafeDateForValue(ValueForKey(dictionary, cp.PropertyName, true)), false);
                        }
                        else if (prop.DataType.Equals("DECIMAL"))
                        {
                            item.SetPropertyValue(cp.PropertyName, SetSafeDecimalForValue(ValueForKey(dictionary, cp.PropertyName, true)), false);
                        }
                        else
                        {
                            // An unlisted data type receives the text unchanged.
                            item.SetPropertyValue(cp.PropertyName, ValueForKey(dictionary, cp.PropertyName, true), false);
                        }
                    }
                    else
                    {
                        // A row property with no matching type property also gets the raw text.
                        item.SetPropertyValue(cp.PropertyName, ValueForKey(dictionary, cp.PropertyName, true), false);
                    }
                }
            }

            return item;
        }
        private void FireItemImportedEvent(GarroraListRow item)
        {
            ItemImportedHandler handler = ItemImported;
            if (handler != null)
            {
                // Computed after the row was added, so the count includes it: the 50th row of 200
                // reports 25.
                _currentProgress = CalculateProgress(_totalRecordsToImport, ImportItems.Count);
                handler(this, item, _currentProgress);
            }
        }
        private void FireImportCompleteHandler(List<GarroraListRow> items)
        {
            ImportCompleteHandler handler = ImportComplete;
            if (handler != null)
            {
               handler(this, items);
            }
        }

        public void Cancel()
        {
            // Restores auditing and raises CancelComplete; it does not remove items itself.
            EnableAudit();
            FireCancelCompleteHandler();
        }
        protected void FireItemCanceledHandler(GarroraListRow item)
        {
            ItemCancelHandler handler = ItemCanceled;
            if (handler != null)
            {
                // Counts down from 100: with 10 items and 4 left to cancel, progress is 60.
                var progress = CalculateCancelProgress(ImportItems.Count, _numberOfItemsToCancel);
                handler(this, item, progress);
                _numberOfItemsToCancel--;
            }
        }
        private void FireCancelCompleteHandler()
        {
            CancelCompleteHandler handler = CancelComplete;
            if (handler != null)
            {
                handler();
            }
        }
        private void CheckCancellationTokenForCancel(CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                // Resets the cancel count to the rows imported before the request.
                _numberOfItemsToCancel = ImportItems.Count;
                try
                {
                    token.ThrowIfCancellationRequested();
                }
                catch (OperationCanceledException)
                {
                    // A new TaskCanceledException carries no token, so a task running this call
                    // ends faulted rather than cancelled, and a fault continuation sees the
                    // exception.
                    throw new TaskCanceledException();
                }
            }
        }

        public void Save(CancellationToken token)
        {
            // Restores auditing and raises SaveComplete; no per-item save events are raised here.
            EnableAudit();
            FireSaveCompleteHandler();
        }
        protected void FireItemSavedHandler(GarroraListRow item)
        {
            ItemSavedHandler handler = ItemSaved;
            if (handler != null)
            {
                // The counter grows after the handler, so with 4 items the reported values are 0,
                // 25, 50 and 75.
                var progress = CalculateProgress(ImportItems.Count, _numberOfItemsSaved);
                handler(this, item, progress);
                _numberOfItemsSaved++;
            }
        }
        private void FireSaveCompleteHandler()
        {
            SaveCompleteHandler handler = SaveComplete;
            if (handler != null)
            {
                handler();
            }
        }

        private string ValueForKey(Dictionary<string,string> dictionary,string key,bool addWarning=true)
        {
            try
            {
                // A null value and a missing key both give an empty string, so the converters
                // below never receive null.
                return dictionary[key] ?? string.Empty;
            }
            catch (KeyNotFoundException)
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Empty text gives 0. Text that is not a number also gives 0. Out-of-range text also
        /// gives 0.
        /// </summary>
        private int SetSafeIntForValue(string value)
        {
            try
            {
                // Parsed with the current culture; "2147483648" overflows and gives 0, and "1,000"
                // is a format error and gives 0.
                return string.IsNullOrEmpty(value) ? 0 : int.Parse(value);
            }
            catch (OverflowException)
            {
                return 0;
            }
            catch (FormatException)
            {
                return 0;
            }
        }
        private float SetSafeFloatForValue(string value)
        {
            try
            {
                // Parsed with the current culture; empty or non-numeric text gives 0.
                return string.IsNullOrEmpty(value) ? 0 : float.Parse(value);
            }
            catch (FormatException)
            {
                return 0;
            }
        }
        private decimal SetSafeDecimalForValue(string value)
        {
            try
            {
                // Parsed with the current culture; "12.5" gives 12.5 where that culture uses a
                // point as decimal separator.
                return string.IsNullOrEmpty(value) ? 0 : decimal.Parse(value);
            }
            catch (FormatException)
            {
                return 0;
            }
        }
        private bool SetSafeBoolForValue(string value)
        {
            bool ret = false;
            try
            {
                // "yes" matches in any case; otherwise bool.Parse accepts "true" and "false" in
                // any case, and text such as "no" gives false.
                if (value.Equals("yes", StringComparison.InvariantCultureIgnoreCase))
                    ret = true;
                else
                    ret = string.IsNullOrEmpty(value) ? false : bool.Parse(value);
            }
            catch (FormatException)
            {
                ret = false;
            }
            return ret;
        }
        private DateTime? SetSafeDateForValue(string value)
        {
            try
            {
                // Parsed with the current culture; empty or unreadable text gives null.
                return string.IsNullOrEmpty(value) ? null : new DateTime?(DateTime.Parse(value));
            }
            catch (FormatException)
            {
                return null;
            }
        }
        private int RecordsForParser(TextFieldParser parser)
        {
            // Counts line breaks in the raw text: a header and three rows with no trailing line
            // break split into 4 pieces, giving 3 records.
            return parser.ReadToEnd().Split(new string[] { System.Environment.NewLine }, StringSplitOptions.None).Length - 1;
        }
        private TextFieldParser ParserForFile(string fileName)
        {
            TextFieldParser parser = new TextFieldParser(fileName, System.Text.Encoding.Default)
            {
                TextFieldType = FieldType.Delimited
            };
            parser.SetDelimiters(",");
            parser.HasFieldsEnclosedInQuotes = true;

            return parser;
        }
        protected int CalculateProgress(int totalRecords, int currentRecord)
        {
            // Truncates toward zero: 1 of 3 gives 33.
            return (int)(((float)currentRecord / (float)totalRecords) * 100);
        }
        protected int CalculateCancelProgress(int totalRecords, int currentRecord)
        {
            return (int)(100 -(((float)currentRecord / (float)totalRecords) * 100));
        }

        private void EnableAudit()
        {
            // Only turns auditing back on and never turns it off; before any Import, AuditStatus
            // is false and nothing changes.
            if (AuditStatus == true)
            {
                Garrora.Settings.System.AuditOn();
            }
        }

        //DELEGATES AND HANDLERS
        public delegate void ItemImportedHandler(object sender, GarroraListRow item, int progress);
        public delegate void ImportCompleteHandler(object sender, List<GarroraListRow> importItems);
        public delegate void ItemCancelHandler(object sender, GarroraListRow item, int progress);
        /// <summary>
        /// The two completion delegates carry no sender or items.
        /// </summary>
        public delegate void CancelCompleteHandler();
        public delegate void ItemSavedHandler(object sender, GarroraListRow item, int progress);
        public delegate void SaveCompleteHandler();
    }
}
