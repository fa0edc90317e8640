/*
 * Reads one Excel worksheet over OleDb into a DataTable and prepares it for import by pairing each
 * column with a destination property. LoadData fills the table and adds one TFieldMapping per
 * column; setting V4ImportTable loads the property names of an object obtained from
 * Garrora.Utils.ObjectFromTable, and AttemptFieldMatch copies matching names into DestField.
 * V4ImportTable must be set before matching, and LoadData must run first for there to be mappings.
 * TImportBase separately holds a filename, import type and connection string.
 */
namespace Garrora.Import
{
    // this class represents an excel worksheet and is to be used with the excel data importer
    public class TExcelWorksheet
    {
        #region PUBLIC MEMBERS
        /// <summary>
        /// Already normalised by CleanWorksheetName in the constructor, so it can be placed
        /// directly inside the SELECT brackets.
        /// </summary>
        string _Name;
        string _V4ImportTable;
        TExcelWorksheet _parentWorksheet;
        bool _Import = true;
        System.Data.DataTable _ExcelDataTable;
        string _ConnectionString;
        /// <summary>
        /// Each LoadData call appends to this list and nothing here clears it.
        /// </summary>
        System.Collections.Generic.List<TFieldMapping> _FieldMapping = new System.Collections.Generic.List<TFieldMapping>();
        bool _DataLoaded = false;
        System.Collections.Generic.List<TV4Property> _v4Fields;

        public TExcelWorksheet ParentWorksheet
        {
            get { return _parentWorksheet; }
            set { _parentWorksheet = value; }
        }
        public bool Import
        {
            get { return _Import; }
            set { _Import = value; }
        }
        // the v4 object this worksheet will import to, ie users, contacts...
        public string V4ImportTable
        {
            get
            {
                return _V4ImportTable;
            }
            // Assigning a table name immediately rebuilds V4Fields through reflection, so the
            // value must be one ObjectFromTable accepts.
            set
            {
                _V4ImportTable = value;
                LoadVersion4Fields();
            }
        }
        public bool DataLoaded
        {
            get { return _DataLoaded;  }
            set { _DataLoaded = value; }
        }
        public System.Data.DataTable ExcelDataTable
        {
            get { return _ExcelDataTable;  }
            set { _ExcelDataTable = value;  }
        }
        public string Name
        {
            get { return _Name;  }
            set { _Name = value; }
        }
        public System.Collections.Generic.List<TFieldMapping> FieldMapping
        {
            get { return _FieldMapping;  }
            set { _FieldMapping = value;   }
        }

        public System.Collections.Generic.List<TV4Property> V4Fields
        {
            get { return _v4Fields; }
            set { _v4Fields = value; }
        }
        #endregion

        public TExcelWorksheet(string worksheetName, string connectionString)
        {
            _ConnectionString = connectionString;
            _Name = worksheetName;
            // _Name must be assigned first because CleanWorksheetName reads the field rather than
            // taking a parameter.
            _Name = CleanWorksheetName();
            _v4Fields = new System.Collections.Generic.List<TV4Property>();
        }

        /// <summary>
        /// Clears the list, asks ObjectFromTable for an object for _V4ImportTable, and adds one
        /// TV4Property per public property name of its runtime type.
        /// </summary>
        private void LoadVersion4Fields()
        {
            _v4Fields.Clear();
            System.Reflection.PropertyInfo[] props = Garrora.Utils.ObjectFromTable(_V4ImportTable, -1, Data.TBase.eReadOptions.Any_USE_WITH_CARE).GetType().GetProperties();

            foreach (System.Reflection.PropertyInfo p in props)
            {
                TV4Property s = new TV4Property();
                s.Name = p.Name;
                this._v4Fields.Add(s);
            }
        }

        /// <summary>
        /// Returns the exact property name when sourceName matches a public property
        /// (case-sensitive by default), else "". A missing property makes GetProperty return null,
        /// and the resulting exception on .Name is caught and turned into the empty string.
        /// </summary>
        public string ReflectionPropertyLookup(string sourceName)
        {
            string match = "";
            try
            {
                // get the actual property name from the source name and not the ToString() of the source object.
                match = Garrora.Utils.ObjectFromTable(_V4ImportTable, -1, Data.TBase.eReadOptions.Any_USE_WITH_CARE).GetType().GetProperty(sourceName).Name;
            }
            catch(System.Exception)
            {
                match = "";
            }

            return match;
        }

        #region PRIVATE METHODS

        /// <summary>
        /// Quotes are removed only when the name starts with one, and then all of them; a trailing
        /// $ is added if absent. For example "'Sheet 1$'" becomes "Sheet 1$", and "Data" becomes
        /// "Data$".
        /// </summary>
        private string CleanWorksheetName()
        {
            string cleanName = _Name;

            // if we include $ and/or single quotes when we are load the data, we get upset
            if (_Name.StartsWith("'"))
            {
                cleanName = _Name.Replace("'", "");
            }
            if (cleanName.EndsWith("$") == false)
            {
                cleanName += "$";
            }
            return cleanName;
        }

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Mappings without a matching property keep whatever DestField they already had.
        /// </summary>
        public void AttemptFieldMatch()
        {
            foreach(TFieldMapping import in _FieldMapping)
            {
                string match = ReflectionPropertyLookup(import.Source);
                if(!string.IsNullOrEmpty(match))
                {
                    import.DestField = match;
                }
            }
        }

        public void LoadData()
        {
            string sql = "SELECT * FROM [" + _Name + "]";
            using (System.Data.OleDb.OleDbConnection conn = new System.Data.OleDb.OleDbConnection(_ConnectionString))
            {
                conn.Open();

                try
                {
                    // retrieve data from worksheet
                    System.Data.OleDb.OleDbCommand comm = new System.Data.OleDb.OleDbCommand(sql, conn);
                    comm.CommandType = System.Data.CommandType.Text;

                    // A new table replaces any earlier one, while field mappings from previous
                    // loads remain in the list.
                    _ExcelDataTable = new System.Data.DataTable(_Name);

                    System.Data.OleDb.OleDbDataAdapter da = new System.Data.OleDb.OleDbDataAdapter(comm);
                    da.Fill(_ExcelDataTable);

                    // we have all our data, loop through and create our field mappings
                    foreach (System.Data.DataColumn colName in _ExcelDataTable.Columns)
                    {
                        // One mapping is created from each column name, in column order.
                        _FieldMapping.Add(new TFieldMapping(colName.ColumnName));
                    }

                    // Reached only after the fill and mapping steps both succeed; on failure
                    // DataLoaded keeps its previous value.
                    _DataLoaded = true;
                }
                catch (System.Exception e)
                {
                    // The exception is wrapped with the same message and the original kept as
                    // inner exception; the using block still disposes the connection.
                    throw new System.Exception(e.Message, e);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Stores settings shared by an import source: file name, source kind and connection string.
    /// </summary>
    public class TImportBase
    {
        #region ENUMS

        public enum eImportType
        {
            Excel,
            CSV,
            Access
        }
        #endregion

        #region PRIVATE FIELDS
        string _ImportFilename;
        eImportType _ImportType;
        string _ConnectionString;
        #endregion

        #region PUBLIC FIELDS

        public string ConnectionString
        {
            get { return _ConnectionString; }
            set { _ConnectionString = value; }
        }
        public eImportType ImportType
        {
            get { return _ImportType; }
            set { _ImportType = value; }
        }

        public string ImportFilename
        {
            get { return _ImportFilename;  }
            set { _ImportFilename = value; }
        }

        #endregion

        public TImportBase(string filename)
        {
            this._ImportFilename = filename;
        }

        /// <summary>
        /// Does nothing here; derived classes can override it to fill ConnectionString.
        /// </summary>
        public virtual void BuildConnectionString()
        {

        }


    }
}
