/*
 * Stores a print template script in a database record as Deflate-compressed UTF-8 bytes, with a
 * title, a type and a template version. CompressScript turns text into CompressedScript and sets
 * ModuleVersion through the setters, and DecompressScript turns the bytes back into
 * TemplateScript. UpdateSpecific writes the four columns only when a setter flagged a change or a
 * draft is saved, while LoadDataSpecific fills the fields straight from a data reader. The GetList
 * overloads select records whose ModuleVersion is null or equals a given value, and return them
 * sorted by title.
 */
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Garrora.Data
{
  public class TPrintCustomModule : TBase
  {
    /// <summary>
    /// Looked up once, when the type is first used, from metadata keyed by this type.
    /// </summary>
    public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TPrintCustomModule)].DatabaseTable;
    public static string FriendlyName = TConst.ObjectMetadata[typeof(TPrintCustomModule)].FriendlyName;

    private string _ModuleTitle;
    /// <summary>
    /// Has no column of its own: UpdateSpecific saves only the compressed bytes, so script text
    /// reaches the record only after CompressScript.
    /// </summary>
    private string _TemplateScript;
    /// <summary>
    /// Null until loaded or compressed. Every DecompressScript overload treats null as nothing to
    /// decode.
    /// </summary>
    private byte[] _CompressedData = null;
    private int _ModuleVersion;
    /// <summary>
    /// The version CompressScript writes by default, and the filter GetList(int) uses when given no
    /// value.
    /// </summary>
    public const int PRINT_TEMPLATE_VERSION = 2;
    private string _ModuleType;

    #region Implementation of TBase

    protected override string GetObjectFriendlyName
    {
      get { return FriendlyName; }
    }

    protected override string GetDatabaseTableName
    {
      get { return DatabaseTableName; }
    }

    #endregion

    #region Bespoke Interfaces

    [DatabaseFieldName("ModuleTitle")]
    public string ModuleTitle
    {
      get { return _ModuleTitle; }
      set
      {
        if (propertyChangeChecks(this, _ModuleTitle, value, "ModuleTitle"))
        {
          _ModuleTitle = value;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }
    public byte[] CompressedScript
    {
      get { return _CompressedData; }
      set
      {
        if (propertyChangeChecks(this, _CompressedData, value, "CompressedScript"))
        {
          _CompressedData = value;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    /// <summary>
    /// Setting this does not update CompressedScript, so call CompressScript before saving or the
    /// stored script stays as it was.
    /// </summary>
    public string TemplateScript
    {
      get { return _TemplateScript; }
      set
      {
        if (propertyChangeChecks(this, _TemplateScript, value, "TemplateScript"))
        {
          _TemplateScript = value;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }
    public int ModuleVersion
    {
      get { return _ModuleVersion; }
      set
      {
        if (propertyChangeChecks(this, _ModuleVersion, value, "ModuleVersion"))
        {
          _ModuleVersion = value;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }
    [DatabaseFieldName("ModuleType")]
    public string ModuleType
    {
      get { return _ModuleType; }
      set
      {
        if (propertyChangeChecks(this, _ModuleType, value, "ModuleType"))
        {
          _ModuleType = value;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }
    #endregion

    #region Constructor

    /// <summary>
    /// An ID of -1 marks a new record, so no database read happens.
    /// </summary>
    public TPrintCustomModule() : this(-1, eReadOptions.none) { }

    public TPrintCustomModule(int ItemID, eReadOptions opt)
        : base(ItemID, opt)
    {
      _keepHistory = false;
      // Only positive IDs load an existing row. Zero and negative IDs leave every field at its
      // default.
      if (ItemID > 0) ReadDatabase();
    }

    /// <summary>
    /// Inflates the compressed bytes one byte at a time into a list and decodes the result as
    /// UTF-8. It assigns the field directly, so no change check runs. When the bytes are null,
    /// TemplateScript keeps its previous value.
    /// </summary>
    public void DecompressScript()
    {
      if (_CompressedData != null)
      {
        using (MemoryStream ms = new MemoryStream(_CompressedData))
        {
          using (DeflateStream ds = new DeflateStream(ms, CompressionMode.Decompress))
          {
            int i = 0;

            List<byte> bytes = new List<byte>();
            while ((i = ds.ReadByte()) != -1)
            {
              bytes.Add((byte)i);
            }

            _TemplateScript = Encoding.UTF8.GetString(bytes.ToArray());
          }
        }
      }
    }

    /// <summary>
    /// Performs the same decoding on any byte array without touching an instance. Null input
    /// returns an empty string.
    /// </summary>
    public static string DecompressScript(byte[] data)
    {
      string KeptText = "";
      if (data != null)
      {        
        using (MemoryStream ms = new MemoryStream(data))
        {
          using (DeflateStream ds = new DeflateStream(ms, CompressionMode.Decompress))
          {
            int i = 0;

            List<byte> bytes = new List<byte>();
            while ((i = ds.ReadByte()) != -1)
            {
              bytes.Add((byte)i);
            }

            KeptText = Encoding.UTF8.GetString(bytes.ToArray());
          }
        }
      }
      return KeptText;
    }

    /// <summary>
    /// A call with no arguments binds to the void overload above, because C# prefers the candidate
    /// that needs no default values, so pass a version to reach this one. With null bytes it
    /// returns whatever TemplateScript already held, which may be null.
    /// </summary>
    public string DecompressScript(int version = PRINT_TEMPLATE_VERSION)
    {
      if (_CompressedData != null)
      {
        using (MemoryStream ms = new MemoryStream(_CompressedData))
        {
          using (DeflateStream ds = new DeflateStream(ms, CompressionMode.Decompress))
          {
            int i = 0;

            List<byte> bytes = new List<byte>();
            while ((i = ds.ReadByte()) != -1)
            {
              bytes.Add((byte)i);
            }

            _TemplateScript = Encoding.UTF8.GetString(bytes.ToArray());
          }
        }
      }
      return _TemplateScript;
    }

    /// <summary>
    /// A null script changes nothing. TemplateScript is not set here and keeps its previous value.
    /// </summary>
    public void CompressScript(string script, int version = PRINT_TEMPLATE_VERSION)
    {
      if (script != null)
      {
        byte[] bytes = UTF8Encoding.UTF8.GetBytes(script);

        using (MemoryStream stream = new MemoryStream())
        {
          // With leaveOpen true, disposing the Deflate stream flushes the compressed data while
          // the memory stream stays usable for ToArray.
          using (DeflateStream ds = new DeflateStream(stream, CompressionMode.Compress, true))
          {
            ds.Write(bytes, 0, bytes.Length);
          }

          stream.Seek(0, SeekOrigin.Begin);

          // Properties are set so that property-change checks and SomethingChanged run
          // for these values.
          ModuleVersion = version;

          CompressedScript =  stream.ToArray();
        }
      }
    }
    #endregion
    /// <summary>
    /// A call with no arguments binds here, not to the versioned overload's default, and selects
    /// only records whose ModuleVersion is null.
    /// </summary>
    public static List<TPrintCustomModule> GetList()
    {
      string sqlText = Sql.Format("select * from {0} where (ModuleVersion is null) {!dad}", DatabaseTableName);

      return GetList(sqlText);
    }

    /// <summary>
    /// Matches one exact version. Its default value takes effect only when an int argument is
    /// omitted in a way that cannot reach the parameterless overload.
    /// </summary>
    public static List<TPrintCustomModule> GetList(int version = PRINT_TEMPLATE_VERSION)
    {
      string sqlText = Sql.Format("select * from {0} where ModuleVersion={1} {!dad}", DatabaseTableName, version);
      return GetList(sqlText);
    }

    /// <summary>
    /// Builds a fresh object from each row through LoadData, then sorts the list. Returns an empty
    /// list when the reader is null.
    /// </summary>
    private static List<TPrintCustomModule> GetList(string sqlText)
    {
      List<TPrintCustomModule> returnValue = new List<TPrintCustomModule>();

      TPrintCustomModule item = new TPrintCustomModule();
      DbContainer cont = new DbContainer();
      int limit = -1;

      try
      {
        cont = TSuperBase.GetListStart(sqlText);
        // This early return still passes through the finally block, so GetListEnd runs for the
        // container.
        if (cont.dataReader == null) { return returnValue; }

        int i = 0;

        while (cont.dataReader.Read())
        {
          i++;
          item = new TPrintCustomModule();
          item.LoadData(cont.dataReader);
          returnValue.Add(item);
          if ((limit > -1) && (i >= limit)) break;
        }

        // Sorts by title; a null title sorts before any other title.
        returnValue.Sort(delegate (TPrintCustomModule a, TPrintCustomModule b) { return string.Compare(a.ModuleTitle, b.ModuleTitle); });
      }
      finally
      {
        // Runs even when loading or sorting throws, so the reader container is always handed back.
        TSuperBase.GetListEnd(cont);
      }
      return returnValue;
    }

    #region Implementation of TBase

    protected override eDeleteMethod DeleteMethod()
    {
      return eDeleteMethod.Archive;
    }

    /// <summary>
    /// When nothing changed and the save is not a draft, no columns are written and ID and
    /// VersionNumber stay as they are. DoUpdate takes the version number by ref, and its new value
    /// is copied back into VersionNumber.
    /// </summary>
    protected override void UpdateSpecific(bool isDraft, int previousID)
    {
      ArrayList cols = new ArrayList();
      int vn = VersionNumber;
      if (SomethingChanged || isDraft)
      {
        cols.Add(new columnInfo("ModuleTitle", ModuleTitle));
        cols.Add(new columnInfo("CompressedScript", CompressedScript));
        cols.Add(new columnInfo("ModuleVersion", ModuleVersion));
        cols.Add(new columnInfo("ModuleType", ModuleType));

        ID = DoUpdate(cols, ref vn, isDraft);
        VersionNumber = vn;
      }
    }

    /// <summary>
    /// Assigns fields directly, so no change checks run while loading. A column missing from the
    /// reader raises IndexOutOfRangeException, which is passed to MissingColumnError. Fields
    /// assigned before the missing column keep their new values.
    /// </summary>
    protected override void LoadDataSpecific(DbDataReader dr)
    {
      try
      {
        _ModuleTitle = TBase.AssignValue(_ModuleTitle, dr["ModuleTitle"]);
        _CompressedData = TBase.AssignValue(_CompressedData, dr["CompressedScript"]);
        _ModuleVersion = TBase.AssignValue(_ModuleVersion, dr["ModuleVersion"]);
        _ModuleType = TBase.AssignValue(_ModuleType, dr["ModuleType"]);
      }
      catch (IndexOutOfRangeException x) { MissingColumnError(DatabaseTableName, x.Message); }
    }

    #endregion
  }
}
