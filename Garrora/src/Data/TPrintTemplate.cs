/*
 * Stores print templates as database rows, each holding a compressed template script along with
 * its title, type, category and flags, and loads and saves them through the TBase change-tracking
 * and update pipeline. Property setters route through propertyChangeChecks and
 * afterPropertyChanged so that UpdateSpecific writes a row only when something changed or a draft
 * is saved. The static GetList overloads build SQL, pass it to Sql.Format and stream the rows into
 * new instances through LoadDataSpecific. The "NODATA" variants leave out the CompressedScript
 * column and clear loadData so the large blob is skipped. InsertDefaults and
 * InsertSpecificTemplate seed rows from embedded resource sets, compressing the bytes with Deflate
 * and skipping any template whose compressed bytes already exist.
 */
#pragma warning disable IDE0019, IDE1006
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.IO.Compression;
using Garrora.Components;
using Garrora.Interfaces;

namespace Garrora.Data {
  /// <summary>
  /// Persistent print template object whose script is kept as Deflate-compressed bytes in
  /// CompressedScript and expanded on demand into TemplateScript.
  /// </summary>
  public class TPrintTemplate : TBase, IIsLinkable {

    private string _Title;
    private string _Description;
    private string _TemplateScript;
    private byte[] _CompressedData;
    private int _PrintCatgegory;
    private bool _IsSystemTemplate;
    /// <summary>
    /// Held only in memory: Preview is never read from or written to the database by this class,
    /// and Dispose releases it.
    /// </summary>
    private System.Drawing.Bitmap _Preview;
    private bool _Default;
    private bool _AllowInRemote;
    private int _TemplateVersion;
    private bool _IsCertificateTemplate;
    private bool _DRC;
    private int _TemplateEditorVersion;
    private string _RelativePreviewFilePath;
    private string _ServerSyncGUID;
    private bool _HasImageProcessRun;

    protected override string GetObjectFriendlyName => FriendlyName;
    protected override string GetDatabaseTableName => DatabaseTableName;

    /// <summary>
    /// Disposes the preview bitmap before base cleanup and drops the reference to the compressed
    /// bytes so a disposed instance keeps neither alive.
    /// </summary>
    public override void Dispose() {
      if (_Preview != null) {
        _Preview.Dispose();
        _Preview = null;
      }
      if (_CompressedData != null) {
        _CompressedData = null;
      }
      base.Dispose();
    }

    [DatabaseFieldName("Title")]
    public string Title {
      get => _Title;
      set {
        if (propertyChangeChecks(this, _Title, value, "Title")) {
          _Title = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    [DatabaseFieldName("Description")]
    public string Description {
      get => _Description;
      set {
        if (propertyChangeChecks(this, _Description, value, "Description")) {
          _Description = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }
    /// <summary>
    /// Maps to the CompressedScript column; it is null on instances loaded through the NODATA
    /// queries because loadData is false there.
    /// </summary>
    public byte[] CompressedScript {
      get => _CompressedData;
      set {
        if (propertyChangeChecks(this, _CompressedData, value, "CompressedScript")) {
          _CompressedData = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }
    public string TemplateScript {
      get => _TemplateScript;
      set {
        if (propertyChangeChecks(this, _TemplateScript, value, "TemplateScript")) {
          _TemplateScript = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }
    public string RelativePreviewFilePath {
      get => _RelativePreviewFilePath;
      set {
        if (propertyChangeChecks(this, _RelativePreviewFilePath, value, "RelativePreviewFilePath")) {
          _RelativePreviewFilePath = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }
    public int PrintCategory {
      get => _PrintCatgegory;
      set {
        if (propertyChangeChecks(this, _PrintCatgegory, value, "PrintCategory")) {
          _PrintCatgegory = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }
    /// <summary>
    /// Unlike the other properties, this setter skips propertyChangeChecks, so assigning a preview
    /// never marks the object as changed.
    /// </summary>
    public System.Drawing.Bitmap Preview {
      get => _Preview;
      set {
        _Preview = value;
      }
    }
    public bool IsSystemTemplate {
      get => _IsSystemTemplate;
      set {
        if (propertyChangeChecks(this, _IsSystemTemplate, value, "IsSystemTemplate")) {
          _IsSystemTemplate = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public bool IsDefault {
      get => _Default;
      set {
        if (propertyChangeChecks(this, _Default, value, "IsDefault")) {
          _Default = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public bool AllowInRemote {
      get => _AllowInRemote;
      set {
        if (propertyChangeChecks(this, _AllowInRemote, value, "AllowInRemote")) {
          _AllowInRemote = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    private string _Type;
    [DatabaseFieldName("Type")]
    public string Type {
      get => _Type;
      set {
        if (propertyChangeChecks(this, _Type, value, "Type")) {
          _Type = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public int TemplateVersion {
      get => _TemplateVersion;
      set {
        if (propertyChangeChecks(this, _TemplateVersion, value, "TemplateVersion")) {
          _TemplateVersion = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public bool IsCertificateTemplate {
      get => _IsCertificateTemplate;
      set {
        if (propertyChangeChecks(this, _IsCertificateTemplate, value, "IsCertificateTemplate")) {
          _IsCertificateTemplate = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public bool DRC {
      get => _DRC;
      set {
        if (propertyChangeChecks(this, _DRC, value, "DRC")) {
          _DRC = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public int TemplateEditorVersion {
      get => _TemplateEditorVersion;
      set {
        if (propertyChangeChecks(this, _TemplateEditorVersion, value, "TemplateEditorVersion")) {
          _TemplateEditorVersion = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public string ServerSyncGUID {
      get => _ServerSyncGUID;
      set {
        if (propertyChangeChecks(this, _ServerSyncGUID, value, "ServerSyncGUID")) {
          _ServerSyncGUID = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public bool HasImageProcessRun {
      get => _HasImageProcessRun;
      set {
        if (propertyChangeChecks(this, _HasImageProcessRun, value, "HasImageProcessRun")) {
          _HasImageProcessRun = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    /// <summary>
    /// Each read builds a new TPrintTemplateCategory from PrintCategory with AnyButDraft; assigning
    /// null is ignored and leaves PrintCategory as it was.
    /// </summary>
    public TPrintTemplateCategory TemplateCategory {
      get => new TPrintTemplateCategory(PrintCategory, eReadOptions.AnyButDraft);
      set {
        if (value != null) {
          PrintCategory = value.ID;
        }
      }
    }
    /// <summary>
    /// Reads TemplateCategory twice, which constructs two category objects; an empty string is
    /// returned only when the constructed object is null.
    /// </summary>
    public string TemplateCategoryString {
      get {
        if (TemplateCategory != null) {
          return TemplateCategory.Description;
        } else {
          return String.Empty;
        }
      }
    }

    /// <summary>
    /// The parameterless constructor passes ID -1, so no database read happens; GetList relies on
    /// this to create blank instances before filling them from a reader.
    /// </summary>
    public TPrintTemplate() : this(-1, eReadOptions.none) { }

    /// <summary>
    /// When false, LoadDataSpecific skips the CompressedScript column; GetList sets it before
    /// LoadData so that queries without that column do not fail.
    /// </summary>
    private bool loadData = true;
    /// <summary>
    /// History and locking are turned off for every template; the database is read only for a
    /// positive ID, so 0 or -1 yields an empty unsaved object.
    /// </summary>
    public TPrintTemplate(int ItemID , eReadOptions opt) : base(ItemID, opt) {
      _keepHistory = false;
      UseLockingForThisObject = false;
      if (ItemID > 0) {
        ReadDatabase();
      }
    }

    /// <summary>
    /// Table and friendly names come from the shared metadata map keyed by this type and are used
    /// in every query this class builds.
    /// </summary>
    public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TPrintTemplate)].DatabaseTable;
    public static string FriendlyName = TConst.ObjectMetadata[typeof(TPrintTemplate)].FriendlyName;

    /// <summary>
    /// Inflates _CompressedData byte by byte and decodes the result as ASCII into _TemplateScript,
    /// writing the field directly so no change notification fires. With null data it does nothing,
    /// and any exception while reading is caught, leaving the previous script in place.
    /// </summary>
    public void DecompressScript() {
      if (_CompressedData != null) {
        using (var mStream = new MemoryStream(_CompressedData)) {
          using (var zStream = new DeflateStream(mStream, CompressionMode.Decompress)) {
            int nextByte;
            var scriptBytes = new List<byte>();
            try {
              while ((nextByte = zStream.ReadByte()) != -1) {
                scriptBytes.Add((byte)nextByte);
              }
              _TemplateScript = System.Text.Encoding.ASCII.GetString(scriptBytes.ToArray());
            } catch (Exception) { } finally {
              zStream.Flush();
              zStream.Close();
            }
          }
          mStream.Flush();
          mStream.Close();
        }
      }
    }

    /// <summary>
    /// Returns the description rather than the title, so lists that show templates by ToString
    /// display Description.
    /// </summary>
    public override string ToString() {
      return _Description;
    }
    /// <summary>
    /// Clears both script forms directly without change notifications, so a later Update does not
    /// treat this as an edit.
    /// </summary>
    public void ClearLargeObjects() {
      _CompressedData = null;
      _TemplateScript = null;
    }
    /// <summary>
    /// Deflate-compresses raw bytes into a new array; the same transform is used to store templates
    /// and to compare resources against stored rows.
    /// </summary>
    public static byte[] GetV3TemplateData(byte[] bytes) {
      byte[] result;


      using (var mStream = new MemoryStream()) {
        // leaveOpen is true so that closing the Deflate stream, which flushes its final block,
        // does not close mStream before its length and contents are read.
        using (var zStream = new DeflateStream(mStream, System.IO.Compression.CompressionMode.Compress, true)) {
          zStream.Write(bytes, 0, bytes.Length);
          zStream.Close();
        }
        // The stream position sits at the end after writing, so it must be rewound before copying
        // the compressed bytes out.
        mStream.Seek(0, SeekOrigin.Begin);
        result = new byte[mStream.Length];
        mStream.Read(result, 0, result.Length);
      }
      return result;
    }

    /// <summary>
    /// Finds a template by sync GUID with data loading off; single quotes are doubled, so a GUID of
    /// a'b is queried as 'a''b', and only the first matching row is returned.
    /// </summary>
    public static TPrintTemplate GetFromServerID(string guid) {
      List<TPrintTemplate> list = GetList(Sql.Format($"select * from {DatabaseTableName} where ServerSyncGuid = '{guid?.Replace("'", "''")}'"), false);
      if (list.Count > 0) { return list[0]; } else { return null; }
    }
    public static List<TPrintTemplate> GetList() {
      // The doubled braces produce a literal {!dad} token in the text handed to Sql.Format; the
      // "1=1" lets that token follow a where clause.
      return GetList(Sql.Format($"select * from {DatabaseTableName} where  1=1 {{!dad}}"));
    }
    /// <summary>
    /// Returns full templates, script data included, for one editor version, with the most recently
    /// modified first.
    /// </summary>
    public static List<TPrintTemplate> GetListByEditorVersion(int editorVersion) {
      return GetList(Sql.Format($"select * from {DatabaseTableName} where TemplateEditorVersion = {editorVersion} and 1=1 {{!dad}} order by DateModified desc"));
    }
    /// <summary>
    /// Returns the first template flagged as default for a type, or null; the type is quote-escaped
    /// the same way as the GUID lookup.
    /// </summary>
    public static TPrintTemplate GetDefaultTemplate(string type) {
      List<TPrintTemplate> list = GetList(Sql.Format($"select * from {DatabaseTableName} where IsDefault={{true}} and Type='{type?.Replace("'", "''")}' {{!dad}}"));
      if (list.Count > 0) { return list[0]; } else { return null; }
    }
    /// <summary>
    /// Builds a comma-separated select list of the standard columns and every schema column of this
    /// type except CompressedScript, so rows can be listed without the large blob.
    /// </summary>
    private static string GetSelectColumnsExcludingData() {
      var objectColumns = Garrora.Data.SchemaManagement.Schemas.SchemaCache.GetColumns(typeof(TPrintTemplate));
      string[,] stdColumns = standardColumns;

      // List to hold the column names you want to select
      List<string> columnNames = new List<string>();

      // First, add the standard columns
      for (int i = 0; i < stdColumns.Length / 2; i++) {
        // Treats the array as rows of two entries and takes the first entry of each row as the
        // column name.
        columnNames.Add(stdColumns[i, 0]);
      }

      // Then add all columns from the object, excluding the one you don't want
      for (int i = 0; i < objectColumns.Length / 2; i++) {
        string currentObjectColumn = objectColumns[i, 0];
        // We are comparing with lowercase because SQL is case-insensitive
        if (currentObjectColumn.ToLower() != "[compressedscript]") {
          columnNames.Add(currentObjectColumn);
        }
      }
      return string.Join(",", columnNames);
    }

    /// <summary>
    /// Lists templates without script data; loadData false must go with the reduced select list, or
    /// LoadDataSpecific would hit the missing CompressedScript column.
    /// </summary>
    public static List<TPrintTemplate> GetList_NODATA() {
      string sqlString = Sql.Format($"select ID, {GetSelectColumnsExcludingData()} from {DatabaseTableName} where  1=1 {{!dad}}");
      return GetList(sqlString, false);
    }
    /// <summary>
    /// Same reduced list as GetList_NODATA but without the {!dad} token, so the result is whatever
    /// the bare "1=1" condition selects.
    /// </summary>
    public static List<TPrintTemplate> GetList_NODATA_ARCHIVED() {
      string sqlString = Sql.Format($"select ID, {GetSelectColumnsExcludingData() } from {DatabaseTableName} where  1=1 ");
      return GetList(sqlString, false);
    }

    /// <summary>
    /// A null printable type falls back to GetList(), which loads every template with its data
    /// rather than a NODATA list.
    /// </summary>
    public static List<TPrintTemplate> GetList_NODATA(Interfaces.IIsPrintable pType, bool filterForRemote=false) {
      if (pType == null) {
        return GetList();
      }
      string type;
      // Objects whose immediate base class is TBase are matched by PrintDatabaseTableName;
      // anything deeper in the hierarchy is matched by PrintName.
      if (pType.GetType().BaseType == typeof(TBase)) {
        type = pType.PrintDatabaseTableName;
      } else {
        type = pType.PrintName;
      }
      type = type?.Replace("'", "''");
      // With filterForRemote the clause " and AllowInRemote={true}" is placed before the {!dad}
      // token; otherwise an empty string goes there.
      return GetList(Sql.Format($"select ID, {GetSelectColumnsExcludingData()} from {DatabaseTableName} where Type = '{type}'  {(filterForRemote ? Sql.Format($" and AllowInRemote={{true}}") : "")} {{!dad}}"),false);
    }
    /// <summary>
    /// Same type resolution and remote filter as the NODATA overload, but selects every column and
    /// loads the compressed script.
    /// </summary>
    public static List<TPrintTemplate> GetList(Interfaces.IIsPrintable pType, bool filterForRemote=false) {
      if (pType == null) {
        return GetList();
      }
      string type;
      if (pType.GetType().BaseType == typeof(TBase)) {
        type = pType.PrintDatabaseTableName;
      } else {
        type = pType.PrintName;
      }
      type = type?.Replace("'", "''");
      return GetList(Sql.Format($"select * from {DatabaseTableName} where Type = '{type}'  {(filterForRemote ? Sql.Format($" and AllowInRemote={{true}}") : "")} {{!dad}}"));
    }
    /// <summary>
    /// count is inserted directly into the TOP clause; only rows with a null TemplateEditorVersion
    /// are returned, newest first, so templates saved by AddTempToDB with version 3 are excluded.
    /// </summary>
    public static List<TPrintTemplate> GetListMRU(int count) {
      return GetList(Sql.Format($"select top {count} * from  {DatabaseTableName} where TemplateEditorVersion is null and 1=1 {{!dad}} order by DateModified desc"));
    }


    /// <summary>
    /// Loads all templates with the event container's lock-error and state-change handlers attached
    /// to each one.
    /// </summary>
    public static List<TPrintTemplate> GetList(Components.TDataEventContainer dec) {
      return GetList(Sql.Format($"select * from {DatabaseTableName} where 1=1 {{!dad}}"), dec);
    }
    /// <summary>
    /// Shared loader: runs the SQL, creates one template per row and fills it from the reader.
    /// GetListEnd runs in finally, so it is called both on the early return for a null reader and
    /// when LoadData throws.
    /// </summary>
    private static List<TPrintTemplate> GetList(string sqlText,bool loadData=true) {
      var bTemp = new TPrintTemplate();
      var result = new List<TPrintTemplate>();
      var dbc = new TSuperBase.DbContainer();

      int max = -1;
      try {
        dbc = TSuperBase.GetListStart(sqlText);
        if (dbc.dataReader == null) { return result; }
        int count = 0;
        while (dbc.dataReader.Read()) {
          count++;
          bTemp = new TPrintTemplate();
          // Has to be set before LoadData, because LoadDataSpecific reads this flag to decide
          // whether to read the CompressedScript column.
          bTemp.loadData = loadData;
          bTemp.LoadData(dbc.dataReader);
          result.Add(bTemp);
          if (max >= 0 && count >= max)
            break;
        }
      } finally {
        TSuperBase.GetListEnd(dbc);
      }
      return result;
    }

    /// <summary>
    /// Differs from the other loader in that it wires the container's handlers before loading, so
    /// events raised during LoadData reach the caller, and it passes OnEndGetList to GetListEnd.
    /// Data loading stays on here.
    /// </summary>
    private static List<TPrintTemplate> GetList(string sqlText, TDataEventContainer dec) {
      var bTemp = new TPrintTemplate();
      var result = new List<TPrintTemplate>();
      TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();

      int max = -1;
      try {
        dbc = TSuperBase.GetListStart(sqlText);
        if (dbc.dataReader == null) { return result; }
        int count = 0;
        while (dbc.dataReader.Read()) {
          count++;
          bTemp = new TPrintTemplate();
          if (dec != null) {
            bTemp.OnLockError += dec.OnLockError;
            bTemp.OnStateChange += dec.OnStateChange;
          }
          bTemp.LoadData(dbc.dataReader);
          result.Add(bTemp);
          if (max >= 0 && count >= max)
            break;
        }
      } finally {
        TSuperBase.GetListEnd(dbc, dec != null ? dec.OnEndGetList : (TSuperBase.EndGetListHandler)null);

      }
      return result;

    }
    /// <summary>
    /// Tells the base class to use the Archive delete method for templates.
    /// </summary>
    protected override eDeleteMethod DeleteMethod() {
      return eDeleteMethod.Archive;
    }
    /// <summary>
    /// Writes every persisted column at once when anything changed or the save is a draft;
    /// otherwise nothing is sent. DoUpdate returns the row ID and updates the version number
    /// through vn, and both are copied back.
    /// </summary>
    protected override void UpdateSpecific(bool isDraft,int previousID) {

      ArrayList cols = new ArrayList();
      int vn = VersionNumber;

      if (SomethingChanged | isDraft) {
          // PrintCategory is stored in a column named "Category", which LoadDataSpecific reads
          // back under the same name.
          cols.Add(new columnInfo("Category", PrintCategory));
          cols.Add(new columnInfo("Description", Description));
          cols.Add(new columnInfo("CompressedScript", CompressedScript));
          cols.Add(new columnInfo("Title", Title));
          cols.Add(new columnInfo("IsSystemTemplate", IsSystemTemplate));
          cols.Add(new columnInfo("Type", Type));
          cols.Add(new columnInfo("IsDefault", IsDefault));
          cols.Add(new columnInfo("AllowInRemote", AllowInRemote));
          cols.Add(new columnInfo("TemplateVersion", TemplateVersion));
          cols.Add(new columnInfo("IsCertificateTemplate", IsCertificateTemplate));
          cols.Add(new columnInfo("TemplateEditorVersion", TemplateEditorVersion));
          cols.Add(new columnInfo("RelativePreviewFilePath", RelativePreviewFilePath));
          cols.Add(new columnInfo("DRC", DRC));
          cols.Add(new columnInfo("HasImageProcessRun", HasImageProcessRun));
          cols.Add(new columnInfo("ServerSyncGUID", ServerSyncGUID));

          ID = base.DoUpdate(cols, ref vn, isDraft);
          VersionNumber = vn;
      }
    }

    /// <summary>
    /// Copies each column into its backing field without change notifications. A missing column
    /// throws IndexOutOfRangeException, which is reported through MissingColumnError, and every
    /// field after the failing one keeps its previous value.
    /// </summary>
    protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr) {
      try {
        _PrintCatgegory = AssignValue(_PrintCatgegory, dr["Category"]);
        _Description = AssignValue(_Description, dr["Description"]);
        _Title = AssignValue(_Title, dr["Title"]);
        _IsSystemTemplate = AssignValue(_IsSystemTemplate, dr["IsSystemTemplate"]);
        _Type = AssignValue(_Type, dr["Type"]);
        _Default = AssignValue(_Default, dr["IsDefault"]);
        _AllowInRemote = AssignValue(_AllowInRemote, dr["AllowInRemote"]);
        _TemplateVersion = AssignValue(_TemplateVersion, dr["TemplateVersion"]);
        _IsCertificateTemplate = AssignValue(_IsCertificateTemplate, dr["IsCertificateTemplate"]);
        _HasImageProcessRun = AssignValue(_HasImageProcessRun, dr["HasImageProcessRun"]);
        _TemplateEditorVersion = AssignValue(_TemplateEditorVersion, dr["TemplateEditorVersion"]);
        _RelativePreviewFilePath = AssignValue(_RelativePreviewFilePath, dr["RelativePreviewFilePath"]);
        // Skipped for NODATA queries, whose select list leaves this column out.
        if (loadData) {
          _CompressedData = AssignValue(_CompressedData, dr["CompressedScript"]);
        }
        _DRC = AssignValue(_DRC, dr["DRC"]);
        _ServerSyncGUID = AssignValue(_ServerSyncGUID, dr["ServerSyncGUID"]);

      } catch (IndexOutOfRangeException outofRangeEx) {
        MissingColumnError(DatabaseTableName, outofRangeEx.Message);
      }
    }
    /// <summary>
    /// Compresses raw resource bytes and saves them as a new editor-version-3 template. A non-null
    /// bObject overrides type with its table name, and the saved template is appended to templates
    /// so that later duplicate checks in the same run can see it.
    /// </summary>
    public static void AddTempToDB(byte[] buff, string title, TBase bObject, List<TPrintTemplate> templates = null, string type = "") {
      using (var ms = new MemoryStream(buff)) {
        byte[] bytes = new byte[ms.Length];
        ms.Read(bytes, 0, bytes.Length);
        var tempTemplate = new TPrintTemplate();

        // Add is called before any property is set, and Update afterwards persists the values
        // gathered in between.
        tempTemplate.Add();
        tempTemplate.CompressedScript = GetV3TemplateData(bytes);
        tempTemplate.Description = title;
        tempTemplate.Type = type;
        if (bObject != null) {
          tempTemplate.Type = bObject._databaseTableName;
        }
        // Invoice and credit templates whose title contains "DRC" are flagged DRC; the check uses
        // the Type after any override by bObject.
        if (tempTemplate.Type == "[Invoice]" && tempTemplate.Description.Contains("DRC")) {
          tempTemplate.DRC = true;
        } else if (tempTemplate.Type == "[Credit]" && tempTemplate.Description.Contains("DRC")) {
          tempTemplate.DRC = true;
        }
        tempTemplate.TemplateEditorVersion = 3;

        tempTemplate.Update();
        if (templates != null) {
          templates.Add(tempTemplate);
        }
      }
    }
    /// <summary>
    /// Stores the bytes as given without Deflate compression, leaves TemplateEditorVersion unset,
    /// and does not append to any list; otherwise it follows AddTempToDB.
    /// </summary>
    public static void AddTempToDBv2(byte[] buff, string title, TBase bObject, string type = "") {
      using (var ms = new MemoryStream(buff)) {
        byte[] bytes = new byte[ms.Length];
        ms.Read(bytes, 0, bytes.Length);
        var tempTemplate = new TPrintTemplate();

        tempTemplate.Add();
        tempTemplate.CompressedScript = bytes;
        tempTemplate.Description = title;
        tempTemplate.Type = type;
        if (bObject != null) {
          tempTemplate.Type = bObject._databaseTableName;
        }
        if (tempTemplate.Type == "[Invoice]" && tempTemplate.Description.Contains("DRC")) {
          tempTemplate.DRC = true;
        } else if (tempTemplate.Type == "[Credit]" && tempTemplate.Description.Contains("DRC")) {
          tempTemplate.DRC = true;
        }

        tempTemplate.Update();
      }
    }

    /// <summary>
    /// Searches the embedded resource sets, either the v3 sets or the retained v2 sets, for an
    /// entry keyed exactly templateName, and stores the first match as a template of the given
    /// category. It returns false if no entry matches or a GarroraKeyViolation occurs.
    /// </summary>
    public static bool InsertSpecificTemplate(string templateName,string Category,bool version3resources=true) {
      try {
        var thisExe = System.Reflection.Assembly.GetExecutingAssembly();
        var myResources = thisExe.GetManifestResourceNames();
        foreach (string s in myResources) {
          bool check = false;
          if (version3resources) {
            check = (s.EndsWith(".resources") && s.Contains("v3Templates"));
          } else {
            check = (s.EndsWith(".resources") && s.Contains("retainedv2templates"));
          }
          if (check) {
            var rm = new System.Resources.ResourceManager(s.Replace(".resources", ""), thisExe);
            foreach (DictionaryEntry entry in rm.GetResourceSet(System.Globalization.CultureInfo.CurrentCulture, true, true)) {
              object myKey = entry.Key;
              object myValue = entry.Value;
              if (myKey.ToString() == templateName) {
                if (version3resources) {
                  // The stored title replaces underscores with spaces and removes every "20", so a
                  // key such as Sales_Order_Copy becomes "Sales Order Copy".
                  TPrintTemplate.AddTempToDB(myValue as byte[], templateName.Replace("_", " ").Replace("20", ""), null, null, Category);
                } else {
                  TPrintTemplate.AddTempToDBv2(myValue as byte[], templateName.Replace("_", " ").Replace("20", ""), null, Category);
                }
                return true;
              }
            }
          }
        }
      } catch (Core.Exceptions.GarroraKeyViolation) {

      }
      return false;
    }
    /// <summary>
    /// Seeds templates from every v3 resource set. It first loads all existing templates with data
    /// for the duplicate check, then builds the full map of resource entries, then inserts each
    /// entry whose compressed bytes are not already stored.
    /// </summary>
    public static void InsertDefaults() {

      var templates = TPrintTemplate.GetList();



      var thisExe = System.Reflection.Assembly.GetExecutingAssembly();
      var myResources = thisExe.GetManifestResourceNames();
      var templateMap = new List<TPrintTemplateDictionary>();
      foreach (string s in myResources) {
        if (s.EndsWith(".resources") && s.Contains("v3Templates")) {
          var rm = new System.Resources.ResourceManager(s.Replace(".resources", ""), thisExe);
          foreach (DictionaryEntry entry in rm.GetResourceSet(System.Globalization.CultureInfo.CurrentCulture, true, true)) {
            object myKey = entry.Key;
            object myValue = entry.Value;
            // Only byte array entries are treated as templates; entries of any other type are
            // ignored.
            if (myValue != null && myValue is byte[]) {
              string filename = "";
              if (myKey != null) {
                // Same title transform as InsertSpecificTemplate; a null key, or one that becomes
                // empty, is titled "Unnamed Template".
                filename = ((string)myKey).Replace("_", " ").Replace("20", "");
              }
              if (string.IsNullOrEmpty(filename)) {
                filename = "Unnamed Template";
              }
              // A title that maps to a printable object is saved under that object's table name;
              // otherwise the title is mapped to a string category, which can be empty.
              TBase bObjecy = GetBaseobjectFromString(filename);
              if (bObjecy == null) {
                templateMap.Add(new TPrintTemplateDictionary((myValue as byte[]), GetStringCategoryFromFilename(filename), filename));
              } else {
                templateMap.Add(new TPrintTemplateDictionary((myValue as byte[]), bObjecy, filename));
              }
            }
          }
        }
      }


      foreach (TPrintTemplateDictionary tDictionary in templateMap) {
        // The resource is compressed before comparison because stored rows hold compressed bytes.
        // Each insert is added to templates, so a later identical resource in the same run is
        // skipped.
        if (!IsTemplateAlreadyInTheDatabase(GetV3TemplateData(tDictionary.ResouseData), templates)) {
          if (tDictionary.PrintBaseobject == null) {
            TPrintTemplate.AddTempToDB(tDictionary.ResouseData, tDictionary.Title, null, templates, tDictionary.StringCategory);
          } else {
            TPrintTemplate.AddTempToDB(tDictionary.ResouseData, tDictionary.Title, tDictionary.PrintBaseobject, templates);
          }
        }
      }
    }
    /// <summary>
    /// Returns true when any template's CompressedScript has the same length and identical bytes as
    /// importingData, stopping at the first mismatch or the first match. Every template in the list
    /// must have its compressed data loaded for the comparison.
    /// </summary>
    private static bool IsTemplateAlreadyInTheDatabase(byte[] importingData, List<TPrintTemplate> allTemplates) {
      bool result = false;
      foreach (TPrintTemplate printTemplate in allTemplates) {
        bool itsTheSame = (importingData.Length == printTemplate.CompressedScript.Length);
        if (itsTheSame) {
          for (int i = 0; i < importingData.Length; i++) {
            itsTheSame = (importingData[i] == printTemplate.CompressedScript[i]);
            if (!itsTheSame) {
              break;
            }
          }
          if (itsTheSame) {
            result = true;
            break;
          }
        }
      }
      return result;
    }
    /// <summary>
    /// Exact-match table from resource title to category string. The three site history titles
    /// share "Site History", "Stock Take Results" maps to "Stock Take Result", and any other title
    /// gives an empty string.
    /// </summary>
    private static string GetStringCategoryFromFilename(string filename) {
      if (filename == "Stock Take By Location") {
        return "Stock Take By Location";
      } else if (filename == "Stock Take By Batch") {
        return "Stock Take By Batch";
      } else if (filename == "Site Job and Contract Visit History") {
        return "Site History";
      } else if (filename == "Site Job History") {
        return "Site History";
      } else if (filename == "Site Overall History") {
        return "Site History";
      } else if (filename == "Batch Post Results Report") {
        return "Batch Posting Report";
      } else if (filename == "Tech Support Stats") {
        return "Tech Support Stats";
      } else if (filename == "Timesheet Analysis") {
        return "Timesheet Analysis";
      } else if (filename == "Timesheet Editor") {
        return "Timesheet Editor";
      } else if (filename == "Stock Take Results") {
        return "Stock Take Result";
      }
      return string.Empty;
    }
    /// <summary>
    /// Picks a printable object from the title; the first matching test wins, so order matters. For
    /// example, "Jobsheet Invoice" yields TJob because the Jobsheet test runs first, and "Proforma
    /// Invoice" reaches the Invoice branch and yields TSalesOrder.
    /// </summary>
    private static TBase GetBaseobjectFromString(string filename) {
      if (filename.Contains("Jobsheet")) {
        return new TJob();
      } else if (filename.Contains("SalesOrder") || filename.Contains("Sales Order")) {
        return new TSalesOrder();
      } else if (filename.Contains("Project")) {
        return new TProject();
      } else if (filename.Contains("Purchase Order")) {
        return new TPurchaseOrder();
      } else if (filename.Contains("Invoice")) {
        if (filename == "Proforma Invoice") {
          return new TSalesOrder();
        } else if (filename == "Purchase Invoice") {
          return new TPurchaseInvoice();
        } else {
          return new TInvoice();
        }
      } else if (filename.Contains("Delivery")) {
        return new TSalesOrder();
      } else if (filename.Contains("Tool")) {
        return new TTool();
      } else if (filename.Contains("Vehicle")) {
        return new TVehicle();
      } else if (filename.Contains("Credit")) {
        // Only the exact title "Purchase Credit" gives TPurchaseCredit; any other title containing
        // "Credit" gives TCredit.
        if (filename == "Purchase Credit") {
          return new TPurchaseCredit();
        } else {
          return new TCredit();
        }
      } else if (filename.Contains("FGas")) {
        return new TFGas();
      } else if (filename.Contains("Address Book Record")) {
        return new TCompany();
      } else if (filename.Contains("PO")) {
        return new TPurchaseOrder();
      } else if (filename.Contains("Quote")) {
        return new TQuote();
      } else if (filename.Contains("ProformaInvoice")) {
        return new TSalesOrder();
      } else if (filename.Contains("Equipment")) {
        return new TEquipment();
      } else if (filename.Contains("Refrigeration")) {
        return new TRefrigerentSystem();
      } else if (filename.StartsWith("Contract")) {
        return new TContract();
      } else if (filename == "Company Address Details" || filename == "Address Book Record" || filename == "Statement") {
        return new TCompany();
      } else if (filename == "Service Incident") {
        return new TServiceIncident();
      } else if (filename == "Product Record") {
        return new TProduct();
      } else if (filename == "Site Details") {
        return new TAddress();
      } else if (filename == "Tech Incident") {
        return new TIncidentItem();
      } else if (filename == "Sales Enquiry") {
        return new TIncidentItem();
      } else if (filename == "Staff Record") {
        return new TContact();
      } else if (filename == "Commission Individual") {
        return new TCompany();
      }
      return null;
    }
  }
  /// <summary>
  /// Holds one resource template entry for InsertDefaults. Each instance carries either a printable
  /// object or a string category, and InsertDefaults uses whether PrintBaseobject is null to choose
  /// which AddTempToDB call to make.
  /// </summary>
  public class TPrintTemplateDictionary {
    private byte[] _resouseData;
    private TBase _printBaseobject;
    private string _Title;
    public byte[] ResouseData {
      get => _resouseData;
    }
    public TBase PrintBaseobject {
      get => _printBaseobject;
    }
    public string Title {
      get => _Title;
    }
    /// <summary>
    /// Set only by the category constructor; entries built with a printable object leave it null.
    /// </summary>
    public string StringCategory {
      get; set;
    }
    public TPrintTemplateDictionary(byte[] res, TBase bObject, string title) {
      _resouseData = res;
      _printBaseobject = bObject;
      _Title = title;
    }
    /// <summary>
    /// Leaves PrintBaseobject null, which sends the entry down the string-category path in
    /// InsertDefaults.
    /// </summary>
    public TPrintTemplateDictionary(byte[] res, string category, string title) {
      _resouseData = res;
      StringCategory = category;
      _Title = title;
    }
  }
}
