/*
 * Keeps a pool of certificate numbers for each SchemaGUID. Each row holds a Number that is either
 * free or linked to a certificate through CertDataID and Used. Static query helpers build SQL with
 * Sql.Format and SqlLiteral, then turn the result rows into objects through the private GetList,
 * which calls LoadData and so LoadDataSpecific for each row. Every row carries DataHash, an MD5
 * digest of its main fields made by GenerateHash. LoadDataSpecific records in _WasValid whether
 * the stored hash matched, and UpdateSpecific writes a fresh hash only while _WasValid is true.
 * AssignNextNumber and RemoveFromCert change the link between a number and a certificate only
 * after Lock() returns true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;

namespace Garrora.Data
{
    /// <summary>
    /// Describes an item with properties described in tables, and with a parser that can fetch data structures from the database.
    /// </summary>
    public class TCertificateNumber : TBase
    {

        #region Class variables
        /// <summary>
        /// Both names are read once from TConst.ObjectMetadata, keyed by this type, when the type
        /// is first used. Most queries below insert DatabaseTableName as {0}.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(Garrora.Data.TCertificateNumber)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(Garrora.Data.TCertificateNumber)].FriendlyName;
        private string _SchemaGUID;
        private string _TypeCode;
        private int _Number;
        private bool _Used;
        /// <summary>
        /// Stored digest of the fields listed in GenerateHash; IsValid compares it with a freshly
        /// computed one.
        /// </summary>
        private string _DataHash;
        private Core.eMinorFlavour _Flavour;
        private int _CertDataID;
        private string _CreatedFromOrderNumber;
        private int _SOID;
        private bool _IsStartingNumber;
        /// <summary>
        /// True when the loaded row's DataHash matched at load time, or after the default
        /// constructor, VaildateNumber or SetWasValid sets it. UpdateSpecific writes a real hash
        /// only while this is true.
        /// </summary>
        private bool _WasValid;
        #endregion

        #region "Define the properties for this class"
        protected override string GetObjectFriendlyName
        {
            get {
                return TCertificateNumber.FriendlyName;
            }
        }
        protected override string GetDatabaseTableName
        {
            get {
                return TCertificateNumber.DatabaseTableName;
            }
        }
        /// <summary>
        /// The attribute names the column. In the setter pattern used by every property here, the
        /// field is stored and afterPropertyChanged is called only when propertyChangeChecks
        /// returns true.
        /// </summary>
        [DatabaseFieldName("SchemaGUID")]
        public string SchemaGUID
        {
            get { return this._SchemaGUID; }
            set
            {
                if (base.propertyChangeChecks(this, this._SchemaGUID, value, nameof(SchemaGUID)))
                {
                    this._SchemaGUID = value;
                    base.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [DatabaseFieldName("TypeCode")]
        public string TypeCode
        {
            get { return this._TypeCode; }
            set
            {
                if (base.propertyChangeChecks(this, this._TypeCode, value, nameof(TypeCode)))
                {
                    this._TypeCode = value;
                    base.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("DataHash")]
        public string DataHash
        {
            get { return this._DataHash; }
            set
            {
                if (base.propertyChangeChecks(this, this._DataHash, value, nameof(DataHash)))
                {
                    this._DataHash = value;
                    base.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("CreatedFromOrderNumber")]
        public string CreatedFromOrderNumber
        {
            get { return this._CreatedFromOrderNumber; }
            set
            {
                if (base.propertyChangeChecks(this, this._CreatedFromOrderNumber, value, nameof(CreatedFromOrderNumber)))
                {
                    this._CreatedFromOrderNumber = value;
                    base.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// SOID and IsStartingNumber are saved and loaded but are not part of GenerateHash, so
        /// changing them never affects IsValid.
        /// </summary>
        public int SOID
        {
            get { return this._SOID; }
            set
            {
                if (base.propertyChangeChecks(this, this._SOID, value, nameof(SOID)))
                {
                    this._SOID = value;
                    base.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

 
        /// <summary>
        /// Number is part of the hash, so changing it on a loaded object makes IsValid false,
        /// because DataHash still holds the old digest.
        /// </summary>
        public int Number
        {
            get { return this._Number; }
            set
            {
                if (base.propertyChangeChecks(this, this._Number, value, nameof(Number)))
                {
                    this._Number = value;
                    base.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public bool Used
        {
            get { return this._Used; }
            set
            {
                if (base.propertyChangeChecks(this, this._Used, value, nameof(Used)))
                {
                    this._Used = value;
                    base.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

    
        public int CertDataID
        {
            get { return this._CertDataID; }
            set
            {
                if (base.propertyChangeChecks(this, this._CertDataID, value, nameof(CertDataID)))
                {
                    this._CertDataID = value;
                    base.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public Core.eMinorFlavour Flavour
        {
            get { return this._Flavour; }
            set
            {
                if (base.propertyChangeChecks(this, this._Flavour, value, nameof(Flavour)))
                {
                    this._Flavour = value;
                    base.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }


        public bool IsStartingNumber
        {
            get { return this._IsStartingNumber; }
            set
            {
                if (base.propertyChangeChecks(this, this._IsStartingNumber, value, nameof(IsStartingNumber)))
                {
                    this._IsStartingNumber = value;
                    base.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Frees this number by clearing the certificate link and Used, but only when Lock()
        /// returns true; otherwise nothing changes. If no row with this ID exists yet, Add()
        /// inserts one, hashing the cleared values, before Update() saves.
        /// </summary>
        public void RemoveFromCert()
        {
            if (this.Lock())
            {
                this.CertDataID = 0;
                this.Used = false;
                if (! IsInDB(typeof(Garrora.Data.TCertificateNumber), this.ID))
                {
                    this.Add();
                }
                this.Update();
            }
        }


        /// <summary>
        /// Accepts the current field values as they are. Setting _WasValid and forcing
        /// SomethingChanged makes UpdateSpecific write a hash computed from them, even for a row
        /// that failed IsValid when loaded.
        /// </summary>
        public void VaildateNumber()
        {
            this._WasValid = true;
            this.SomethingChanged = true;
            this.Update();

        }

        /// <summary>
        /// DataHash is set from the current fields before base.Add() so that a new row is stored
        /// together with its digest.
        /// </summary>
        public override void Add()
        {
            this.DataHash = GenerateHash(this);
            base.Add();
        }

        /// <summary>
        /// Pads with zeros to eight digits, so 42 becomes "00000042". Numbers already eight or more
        /// digits long come back unchanged.
        /// </summary>
        public string NumberFormatted
        {
            get { return Number.ToString().PadLeft(8, '0'); }
        }

        /// <summary>
        /// True only when the stored DataHash equals a digest recomputed from the current fields. A
        /// null or empty DataHash never matches, because GenerateHash always returns 32 hex
        /// characters.
        /// </summary>
        public bool IsValid
        {
            get { return this.DataHash == TCertificateNumber.GenerateHash(this);}
        }

        /// <summary>
        /// Looked up through TVerifiedTemplate.GetTemplate on every access, using this row's
        /// SchemaGUID.
        /// </summary>
        public TVerifiedTemplate CertificateTemplate
        {
            get
            {
                return TVerifiedTemplate.GetTemplate(this.SchemaGUID, true);
            }
        }


        #endregion

        #region "Constructors/Destructors. These call the parent class constructors"
        /// <summary>
        /// A new object starts with _WasValid true so that its saves write a real hash rather than
        /// an empty one.
        /// </summary>
        public TCertificateNumber() : this(-1, eReadOptions.none)
        {
            this._WasValid = true;
        }

        /// <summary>
        /// The database is read only for a positive ItemID; the -1 passed by the default
        /// constructor leaves an unsaved object.
        /// </summary>
        public TCertificateNumber(int ItemID, TBase.eReadOptions opt) : base(ItemID, opt)
        {
            // Set this otherwise the history of the objects gets recorded, which takes a lot of time and space.
            this._keepHistory = false;
            // if an id is passed then try to evaluate the object from the database
            if (ItemID > 0)
            {
                this.ReadDatabase();
            }
        }
        #endregion
        #region "Class specifics"
        /// <summary>
        /// Deletion uses TBase's Archive method.
        /// </summary>
        protected override TBase.eDeleteMethod DeleteMethod()
        {
            return TBase.eDeleteMethod.Archive;
        }
        #endregion

        #region "Database Serialisation."


        /// <summary>
        /// Returns the number linked to the given certificate, or null when no row or more than one
        /// row matches.
        /// </summary>
        public static Garrora.Data.TCertificateNumber GetCertificateNumber(int CertificateId)
        {
           
            var useList = GetList(Sql.Format("select * from {0} where CertDataID={1} {!dad}",
                            TCertificateNumber.DatabaseTableName,
                            CertificateId));
            if (useList.Count == 1)
            {
                return useList[0];
            }
            return null;
        }

        /// <summary>
        /// Text that is not an integer gives null. Leading zeros parse, so NumberFormatted output
        /// such as "00000042" finds Number 42. The query ignores SchemaGUID, so a number present
        /// under two schemas also gives null, since two rows match.
        /// </summary>
        public static Garrora.Data.TCertificateNumber GetCertificateNumber(string certno)
        {
            int number;
            if (!int.TryParse(certno, out number))
            {
                return null;
            }

            var useList = GetList(Sql.Format("select * from {0} where Number={1} {!dad}",
                            TCertificateNumber.DatabaseTableName,
                            number));
            if (useList.Count == 1)
            {
                return useList[0];
            }
            return null;
        }

        /// <summary>
        /// Free numbers across all schemas, with no schema filter.
        /// </summary>
        public static List<TCertificateNumber> GetUnused()
        {

            return GetList(Sql.Format("select * from {0} where Used = {false} {!dad}",
                            TCertificateNumber.DatabaseTableName));
         
        }

        
        /// <summary>
        /// Every row that passes the {!dad} clause, with no other condition.
        /// </summary>
        public static List<TCertificateNumber> GetList()
        {
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}",
                            TCertificateNumber.DatabaseTableName));
        }

        // Update the object's data to the RDBMS
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            // Don't use this statement to create new objects there is a separate Add method for this
            Debug.Assert(!(this.ID == DB_NEW_RECORD));
            System.Collections.ArrayList values = new System.Collections.ArrayList();
            int newVersionNumber = this.VersionNumber;
            // Columns are written only when a property changed or a draft is being saved;
            // otherwise ID and VersionNumber stay as they are.
            if (this.SomethingChanged | isDraft)
            {
                values.Add(new TBase.columnInfo("SchemaGUID", this.SchemaGUID));
                values.Add(new TBase.columnInfo("TypeCode", this.TypeCode));
                // A row loaded with a mismatched hash is saved with an empty DataHash and so stays
                // invalid until VaildateNumber or SetWasValid sets _WasValid.
                if (_WasValid)
                {
                    values.Add(new TBase.columnInfo("DataHash", GenerateHash(this)));
                }
                else
                {
                    values.Add(new TBase.columnInfo("DataHash", ""));
                }
                values.Add(new TBase.columnInfo("Number", this.Number));
                values.Add(new TBase.columnInfo("Used", this.Used));
                values.Add(new TBase.columnInfo("CertDataID", this.CertDataID));
                // Flavour is saved as its enum member name and parsed back by name in
                // LoadDataSpecific.
                values.Add(new TBase.columnInfo("Flavour", this.Flavour.ToString()));
                values.Add(new TBase.columnInfo("CreatedFromOrderNumber", this.CreatedFromOrderNumber));

                values.Add(new TBase.columnInfo("SOID", this.SOID));
                values.Add(new TBase.columnInfo("IsStartingNumber", this.IsStartingNumber));
                // ID comes from DoUpdate's return value and the version number from its ref
                // argument.
                this.ID = this.DoUpdate(values, ref newVersionNumber, isDraft);
                this.VersionNumber = newVersionNumber;
            }
        }
        // Load the object's data from the RDBMS
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            
            // A column missing from the reader makes dr[...] throw IndexOutOfRangeException, which
            // is passed to MissingColumnError with the table name.
            try
            {
                this._SchemaGUID = TBase.AssignValue(this._SchemaGUID, dr["SchemaGUID"]);
                this._TypeCode = TBase.AssignValue(this._TypeCode, dr["TypeCode"]);
                this._DataHash = TBase.AssignValue(this._DataHash, dr["DataHash"]);
                this._Number = TBase.AssignValue(this._Number, dr["Number"]);
                this._Used = TBase.AssignValue(this._Used, dr["Used"]);
                this._CertDataID = TBase.AssignValue(this._CertDataID , dr["CertDataID"]);                      
                this._CreatedFromOrderNumber = TBase.AssignValue(this._CreatedFromOrderNumber, dr["CreatedFromOrderNumber"]);
                this._SOID = TBase.AssignValue(this._SOID , dr["SOID"]);
                // If the stored text is not a member name, Enum.TryParse leaves _Flavour at the
                // enum's default value.
                Enum.TryParse(TBase.AssignValue("", dr["Flavour"]), out this._Flavour);
                this._IsStartingNumber = TBase.AssignValue(this._IsStartingNumber, dr["IsStartingNumber"]);
                // This must stay after every field assignment, because the hash check reads the
                // values loaded above.
                this._WasValid = this.IsValid;
            }
            catch (IndexOutOfRangeException exc)
            {
                MissingColumnError(TCertificateNumber.DatabaseTableName, exc.Message);
            }
        }

        /// <summary>
        /// Joins seven fields with '|' (SchemaGUID, TypeCode, Number, Used, CertDataID, Flavour,
        /// CreatedFromOrderNumber), with null strings becoming empty segments. It takes the MD5 of
        /// the ASCII bytes and returns the 16 result bytes as 32 uppercase hex characters; a byte
        /// of 10, for example, becomes "0A". Non-ASCII characters are encoded as '?' by
        /// Encoding.ASCII.
        /// </summary>
        internal static string GenerateHash(TCertificateNumber number)
        {
            string toHash = $"{number.SchemaGUID}|{number.TypeCode}|{number.Number}|{number.Used}|{number.CertDataID}|{number.Flavour}|{number.CreatedFromOrderNumber}";
            
            using (MD5 md5 = MD5.Create())
            
            {
                byte[] data = Encoding.ASCII.GetBytes(toHash);
                byte[] hashBytes = md5.ComputeHash(data);

                StringBuilder stringBuilder = new StringBuilder();

                for (int i = 0; i < hashBytes.Length; i++)
                {
                    stringBuilder.Append(hashBytes[i].ToString("X2"));
                }

                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// Only sets the flag without saving; the next save that writes columns stores a fresh
        /// hash.
        /// </summary>
        public void SetWasValid()
        {
            _WasValid = true;
        }

        /// <summary>
        /// Highest Number among the schema's starting-number rows, or 1 when the query yields null.
        /// </summary>
        public static int GetStartNumber(string schemaGUID)
        {
            // SqlLiteral doubles quotes because the GUID is placed inside a quoted SQL literal.
            var startNumber = Sql.ExecuteGetFirstValue(Sql.Format("select max(Number) as [Number] from {0} where IsStartingNumber={true} and SchemaGUID='{1}' {!dad}",
                            TCertificateNumber.DatabaseTableName, SqlLiteral(schemaGUID)));

            if (startNumber != null)
            {
                return (int)startNumber;
            }
            return 1;
        }

        /// <summary>
        /// Takes in the supplied number and returns the certificate id
        /// </summary>
        /// <param name="schemaGuid"></param>
        /// <param name="number"></param>
        /// <returns>Item1: the id | Item2: isUsed</returns>
        public static Tuple<int, bool> IsNumberInUse(string schemaGuid, int number)
        {
            var certificateNumbers = GetList(Sql.Format("select * from {0} where SchemaGUID='{1}' and Number = {2} {!dad}",
                            TCertificateNumber.DatabaseTableName, SqlLiteral(schemaGuid), number));

            // Only the first matching row is used. (0, false) means no row exists, while (ID,
            // false) means the number exists but is free.
            if (certificateNumbers.Count > 0)
            {
                if (certificateNumbers[0].Used)
                {
                    return new Tuple<int, bool>(certificateNumbers[0].ID, true);
                }
                else
                {
                    return new Tuple<int, bool>(certificateNumbers[0].ID, false);
                }
            }
            return new Tuple<int, bool>(0, false);
        }

        /// <summary>
        /// Takes in the supplied certificate id and returns its number
        /// </summary>
        /// <param name="certificateID"></param>
        /// <returns>Item1: the number | Item2: isUsed</returns>
        public static Tuple<int, bool> DoesCertificateHaveNumber(int certificateID)
        {
            var certificateNumbers = GetList(Sql.Format("select * from {0} where CertDataID={1} {!dad}",
                            TCertificateNumber.DatabaseTableName, certificateID));

            // Uses the first row linked to the certificate; (0, false) when none is linked.
            if (certificateNumbers.Count > 0)
            {
                return new Tuple<int, bool>(certificateNumbers[0].Number, certificateNumbers[0].Used);
            }
            return new Tuple<int, bool>(0, false);
        }

        public static List<TCertificateNumber> GetUnusedForType(string schemaGuid)
        {
            return GetList(Sql.Format("select * from {0} where Used={false} and SchemaGUID='{1}' {!dad}",
                            TCertificateNumber.DatabaseTableName, SqlLiteral(schemaGuid)));
        }


        /// <summary>
        /// Returns free numbers strictly below minNumber, so minNumber 100 gives free numbers up to
        /// 99.
        /// </summary>
        public static List<TCertificateNumber> GetUnusedForType(string schemaGuid, int minNumber)
        {
            return GetList(Sql.Format("select * from {0} where Used={false} and Number < {1} and SchemaGUID='{2}' {!dad}",
                            TCertificateNumber.DatabaseTableName, minNumber, SqlLiteral(schemaGuid)));
        }

        public static List<TCertificateNumber> GetUsedForType(string schemaGuid)
        {
            return GetList(Sql.Format("select * from {0} where Used={true} and SchemaGUID='{1}' {!dad}",
                            TCertificateNumber.DatabaseTableName, SqlLiteral(schemaGuid)));
        }


        /// <summary>
        /// Highest Number for the schema, whether or not it is a starting number; null when the
        /// query gives no value.
        /// </summary>
        public static int? GetMaxNumberType(string schemaGuid)
        {
            object maxValue = Sql.ExecuteGetFirstValue(Sql.Format("Select Max(Number) From CertificateNumber where SchemaGUID='{1}' {!dad}",
                                        TCertificateNumber.DatabaseTableName, SqlLiteral(schemaGuid)));
            return (int?)maxValue;
        }

        /// <summary>
        /// Same query as GetStartNumber, but it returns null instead of 1 when there is no value.
        /// </summary>
        public static int? GetCustomNumberForType(string schemaGuid)
        {
            object maxValue = Sql.ExecuteGetFirstValue(Sql.Format("Select Max(Number) From CertificateNumber where SchemaGUID='{1}' and IsStartingNumber = {true} {!dad}",
                                        TCertificateNumber.DatabaseTableName, SqlLiteral(schemaGuid)));
            return (int?)maxValue;
        }





        /// <summary>
        /// Count of free numbers for the schema; a null result and a zero result both give 0.
        /// </summary>
        public static int GetUnusedCountForType(string guid)
        {
            var count = Sql.ExecuteGetFirstValue(Sql.Format("select count(ID) from {0} where SchemaGuid='{1}' and Used={false} {!dad}",
                            TCertificateNumber.DatabaseTableName, SqlLiteral(guid)));
            if (count == null || count == 0)
            {
                return 0;
            }
            return (int)count;
        }

        /// <summary>
        /// The whole row with the highest Number for the schema, or null if the schema has no rows.
        /// </summary>
        public static TCertificateNumber GetMaxCertNumberForType(string schemaGuid)
        {
            var certificateNumbers = GetList(Sql.Format("Select top 1 * From CertificateNumber where SchemaGUID='{1}' {!dad} order by Number Desc",
                                                    TCertificateNumber.DatabaseTableName, SqlLiteral(schemaGuid)));
            if (certificateNumbers.Count > 0)
            {
                return certificateNumbers[0];
            }
            return null;
        }

        /// <summary>
        /// Picks the lowest free Number for the schema (top 1, ordered by Number ascending). When
        /// Lock() returns true, the row is linked to certData.ID, marked Used and saved. When
        /// Lock() fails, the object is still returned but unchanged and unsaved, so callers must
        /// check Used or CertDataID. Returns null when the schema has no free number.
        /// </summary>
        public static TCertificateNumber AssignNextNumber(string schemaGuid, TCertificateData certData)
        {
            var certificateNumbers = GetList(Sql.Format("Select top 1 * From CertificateNumber where Used={false} and SchemaGUID='{1}' {!dad} order by Number Asc",
                                                       TCertificateNumber.DatabaseTableName, SqlLiteral(schemaGuid)));
            if(certificateNumbers.Count > 0)
            {
                var certNo = certificateNumbers[0];
                if(certNo.Lock())
                {
                    certNo.CertDataID = certData.ID;
                    certNo.Used = true;
                    certNo.Update();
                }
                return certNo;
            }
            return null;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside '...' in SQL, turning a'b into a''b;
        /// null stays null.
        /// </summary>
        private static string SqlLiteral(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Runs the query and builds one object per row through LoadData. An optRec of -1 means no
        /// row limit, and a null dataReader gives an empty list. There is no catch, so query errors
        /// reach the caller, but the finally block always calls GetListEnd.
        /// </summary>
        private static List<TCertificateNumber> GetList(string sqlText)
        {
            TCertificateNumber certificateNumberItem = new TCertificateNumber(); 
            List<TCertificateNumber> itemList = new List<TCertificateNumber>();
            TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();
            int optRec = -1;
            // Ensure that our dataReader gets closed in all circumstances
            try
            {
                dbc = TSuperBase.GetListStart(sqlText, null, null, false);
                if (dbc.dataReader == null)
                {
                    return itemList;
                }

                int recordCount = 0;
                while (dbc.dataReader.Read())
                {
                    recordCount += 1;
                    certificateNumberItem = new Garrora.Data.TCertificateNumber();
                    certificateNumberItem.LoadData(dbc.dataReader, false);
                    itemList.Add(certificateNumberItem);
                    if (optRec >= 0 && recordCount >= optRec)
                        break;
                }
            }
            finally
            {
                TSuperBase.GetListEnd(dbc,null);
            }

            return itemList;
        }
        #endregion
    }

}
