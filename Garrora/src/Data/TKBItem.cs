/*
 * Represents a knowledge-base item row with a title, an HTML description and resolution, a
 * grouping ID, and a link to a row in another table given by ID and table name. Plain-text copies
 * of the description and resolution are made from the HTML on first read and kept until the
 * matching setter clears its cache flag. UpdateSpecific saves both the HTML and these plain-text
 * copies, while loading reads only the HTML. Attached documents are listed on demand through
 * TDocument.GetList. Construction by ID reads the row, and GetList loads every row that passes the
 * {!dad} filter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;
using System.Windows.Forms;
using Garrora.HTMLParser;
using Core.Exceptions;

namespace Garrora.Data
{
    public class TKBItem : TBase, IHasDocuments
    {
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TKBItem)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TKBItem)].FriendlyName;

        string _Title;

        string _Description;

        /// <summary>
        /// Filled only by Description_PlainText from _Description; LoadDataSpecific does not read a
        /// plain-text column.
        /// </summary>
        string _Description_PlainText;

        string _Resolution;

        int _KBGroupingID;

        int _ForignID;

        string _ForignTable;

        /// <summary>
        /// Filled only by Resolution_PlainText from _Resolution, in the same way as the description
        /// copy.
        /// </summary>
        string _Resolution_PlainText;

        private List<TDocument> _DocumentsIncludingDeleted;
        private List<TDocument> _Documents;

        [GarroraCacheFlag()]
        private bool Description_PlainText_CACHED = false;

        /// <summary>
        /// Filled on the first read of DocumentsNoDataIncludingDeleted; Documents_No_Data_CACHED
        /// marks that the query has run.
        /// </summary>
        private List<TDocument> _DocumentsNoDataIncludingDeleted;
        [GarroraCacheFlag()]
        public bool Documents_No_Data_CACHED = false;

        [GarroraCacheFlag()]
        private bool Resolution_PlainText_CACHED = false;

        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }


        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }


        [DatabaseFieldName("Title")]
        public string Title
        {
            get { return _Title; }
            set
            {
                if (propertyChangeChecks(this, _Title, value, nameof(Title)))
                {
                    _Title = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string Description
        {
            get { return _Description; }
            set
            {
                if (propertyChangeChecks(this, _Description, value, nameof(Description)))
                {
                    _Description = value;
                    // Clearing the flag makes the next Description_PlainText read convert the new
                    // HTML.
                    this.Description_PlainText_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }


        public string Resolution
        {
            get { return _Resolution; }
            set
            {
                if (propertyChangeChecks(this, _Resolution, value, nameof(Resolution)))
                {
                    _Resolution = value;
                    // Clearing the flag makes the next Resolution_PlainText read convert the new
                    // HTML.
                    this.Resolution_PlainText_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int KBGroupingID
        {
            get { return _KBGroupingID; }
            set
            {
                if (propertyChangeChecks(this, _KBGroupingID, value, nameof(KBGroupingID)))
                {
                    _KBGroupingID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }


        public int ForeignID
        {
            get { return _ForignID; }
            set
            {
                if (propertyChangeChecks(this, _ForignID, value, nameof(ForeignID)))
                {
                    _ForignID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("ForeignTable")]
        public string ForeignTable
        {
            get { return _ForignTable; }
            set
            {
                if (propertyChangeChecks(this, _ForignTable, value, nameof(ForeignTable)))
                {
                    _ForignTable = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string Description_PlainText
        {
            get
            {
                // The conversion with PreserveFormatting runs once, and its result is returned
                // until the Description setter clears the flag.
                if (!this.Description_PlainText_CACHED)
                {
                    this._Description_PlainText = TParseFunctions.GetPlainText(Description, TParseFunctions.ePlainTextFormatting.PreserveFormatting);
                    this.Description_PlainText_CACHED = true;
                }
                return this._Description_PlainText;
            }
        }

        /// <summary>
        /// FindAll builds a new list on each call, leaving out documents removed in memory or
        /// archived or deleted; reading it may trigger the document query.
        /// </summary>
        public List<TDocument> DocumentsNoData => DocumentsNoDataIncludingDeleted.FindAll(o => { return !o.InMemoryDeleted && !o.ArchivedOrDeleted; });

        public List<TDocument> DocumentsNoDataIncludingDeleted
        {
            get
            {
                if (Documents_No_Data_CACHED)
                    return _DocumentsNoDataIncludingDeleted;
                // The query uses this item's ID and _databaseTableName with false as the last
                // argument; the result is kept while the flag stays set.
                _DocumentsNoDataIncludingDeleted = TDocument.GetList(this.ID, this._databaseTableName, this, false);
                // may as well read 'em once only
                Documents_No_Data_CACHED = true;
                return _DocumentsNoDataIncludingDeleted;
            }
            // Assigning replaces the list without touching Documents_No_Data_CACHED, so while the
            // flag is false the next getter read overwrites the assigned list with a fresh query.
            set => _DocumentsNoDataIncludingDeleted = value;
        }

        /// <summary>
        /// Example: DisplayName "Printer jam" and ID 12 give KBItem\KBItem - Printer jam (12)\,
        /// ending in a backslash.
        /// </summary>
        public string CloudStorageFolderPath => $@"KBItem\KBItem - {this.DisplayName} ({this.ID})\";

        public string Resolution_PlainText
        {
            get
            {
                if (!this.Resolution_PlainText_CACHED)
                {
                    this._Resolution_PlainText = TParseFunctions.GetPlainText(this.Resolution, TParseFunctions.ePlainTextFormatting.PreserveFormatting);
                    this.Resolution_PlainText_CACHED = true;
                }
                return this._Resolution_PlainText;
            }
        }
        
        public List<TDocument> DocumentsIncludingDeleted => _DocumentsIncludingDeleted;
        public List<TDocument> Documents => _Documents;
        
        /// <summary>
        /// Create an instance of the <b>KBItem</b> class to create a new record or manipulate an existing record in the database.
        /// </summary>
        public TKBItem() : this(-1, eReadOptions.none)
        {
        }

        public TKBItem(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            // KB items do not keep history
            _keepHistory = false;

            // History is off for every instance; IDs of zero or less, such as the parameterless
            // -1, skip the read and leave a new record.
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }

        public static List<TKBItem> GetList()
        {
            var sqlText = Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName);
            return GetList(sqlText);
        }

        private static List<TKBItem> GetList(string sqlText)
        {
            TKBItem objectData = new TKBItem();
            List<TKBItem> itemList = new List<TKBItem>();
            
            // With maxResults fixed at -1 the break never fires, so every row is loaded;
            // GetListEnd runs in finally even on the early empty return.
            int maxResults = -1;
            DbContainer dbc = new DbContainer();
            try
            {
                dbc = GetListStart(sqlText);
                if (dbc.dataReader == null)
                    return itemList;

                int i = 0;
                while (dbc.dataReader.Read())
                {
                    i++;
                    objectData = new TKBItem();
                    objectData.LoadData(dbc.dataReader, false);
		itemList.Add(objectData);
                    if (maxResults >= 0 && i >= maxResults)
                        break;
                }
            }
            finally
            {
                GetListEnd(dbc);
            }

            return itemList;
        }

        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            // Update database based on database description of class variables
            ArrayList columns = new ArrayList();
            int versionNumber = VersionNumber;

            // Nothing is written unless a property changed or a draft is being saved.
            if (SomethingChanged || isDraft)
            {
                columns.Add(new columnInfo("Title", this.Title));
                columns.Add(new columnInfo("Description_HTML", this.Description));
                // The plain-text columns come from the getters, so if a setter cleared the cache
                // they are converted from the current HTML at save time.
                columns.Add(new columnInfo("Description_PlainText", this.Description_PlainText));
                columns.Add(new columnInfo("Resolution_HTML", this.Resolution));
                columns.Add(new columnInfo("Resolution_PlainText", this.Resolution_PlainText));
                columns.Add(new columnInfo("KBGroupingID", this._KBGroupingID));
                columns.Add(new columnInfo("ForeignID", this._ForignID));
                columns.Add(new columnInfo("ForeignTable", this._ForignTable));

                this.ID = DoUpdate(columns, ref versionNumber, isDraft);
                VersionNumber = versionNumber;
            }
        }

        // lines up db columns with class props
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // Only the HTML columns are read, and the plain-text versions are rebuilt from
                // them when first requested; a missing column goes to MissingColumnError.
                _Title = AssignValue(_Title, dr["Title"]);
                _Description = AssignValue(_Description, dr["Description_HTML"]);
                _Resolution = AssignValue(_Resolution, dr["Resolution_HTML"]);
                _KBGroupingID = AssignValue(_KBGroupingID, dr["KBGroupingID"]);
                _ForignID = AssignValue(_ForignID, dr["ForeignID"]);
                _ForignTable = AssignValue(_ForignTable, dr["ForeignTable"]);
            }
            catch (IndexOutOfRangeException e)
            {
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }
    }
}
