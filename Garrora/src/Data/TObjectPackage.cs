/*
 * Stores a group of TBase objects as one database row of JSON, keyed by the parent object's type
 * name and ID. Pack serialises each object with DataContractJsonSerializer, wraps it as
 * ["type"RS"json"], joins the pieces with GS, and builds a hash from the sorted version GUIDs. It
 * compares that hash with the newest stored package for the same parent and writes only when the
 * hash differs. Unpack reverses the format for three action-list types. Setters pass through the
 * base change checks, UpdateSpecific writes every column and LoadDataSpecific reads them back.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using System.Text;
using System.IO;
using System.Collections.Generic;
using Core.Exceptions;
using Garrora.Interfaces;

//==========================================================================================
namespace Garrora.Data
{
/// <summary>
/// ObjectPackage Class
/// </summary>
public class TObjectPackage : TBase, IIsSyncable
{
	#region Declarations
	/// <summary>
	/// Both statics are read from TConst.ObjectMetadata once, when the type initialises; the base
	/// class reaches them through the two overrides below.
	/// </summary>
	public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TObjectPackage)].DatabaseTable;
	public static string FriendlyName = TConst.ObjectMetadata[typeof(TObjectPackage)].FriendlyName; 		

	/// <summary>
	/// Holds the parent's full type name exactly as Type.ToString() gives it, for example
	/// "Garrora.Data.TActionList", and lookups match on this text.
	/// </summary>
	private string _ParentObject;
	private int _ParentID;
	private string _ParentSyncGuid;
	private string _ParentVersionGuid;
	private string _JSon;
	private int _JSonSize;
	/// <summary>
	/// Decimal text of the hash code of the concatenated, sorted version GUIDs; Pack compares it to
	/// decide whether a write is needed.
	/// </summary>
	private string _VersionGuidsHash;
	private int _PackageVersion;

	/// <summary>
	/// General-purpose slots. For an action-list parent, Pack fills iData1 and sData1 to sData3,
	/// and GetObjectPackagesForActionList filters on sData2.
	/// </summary>
	private int _iData1;
	private int _iData2;
	private int _iData3;
	private string _sData1;
	private string _sData2;
	private string _sData3;

    /// <summary>
    /// ASCII group separator (29) and record separator (30). JSON must escape control characters
    /// inside strings, so neither can appear raw in the serialised text, and both are safe to use
    /// as delimiters.
    /// </summary>
    static char GS = (char)29;
    static char RS = (char)30;

	private TActionList _ActionList;
    /// <summary>
    /// Set by the ActionList getter after a successful load so the record is read only once per
    /// instance.
    /// </summary>
    [GarroraCacheFlag]
    public Boolean ActionList_CACHED;
	#endregion

  #region Object Properties

    protected override string GetObjectFriendlyName { get { return FriendlyName; } }
    protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

	[System.Runtime.Serialization.DataMember]
	public string ParentObject
	{
		get { return _ParentObject; }
		set 
		{
			// The field changes only when propertyChangeChecks allows it. Inside a setter,
			// GetCurrentMethod().Name is the accessor name, such as "set_ParentObject", and that
			// is what afterPropertyChanged receives.
			if (propertyChangeChecks(this, _ParentObject, value, nameof(ParentObject)))
			{
				_ParentObject = value;
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
		}
	}

	[System.Runtime.Serialization.DataMember]
	public int ParentID
	{
		get { return _ParentID; }
		set 
		{
			if (propertyChangeChecks(this, _ParentID, value, nameof(ParentID)))
			{
				_ParentID = value;
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
		}
	}

	[System.Runtime.Serialization.DataMember]
	public string ParentSyncGuid
	{
		get { return _ParentSyncGuid; }
		set 
		{
			if (propertyChangeChecks(this, _ParentSyncGuid, value, nameof(ParentSyncGuid)))
			{
				_ParentSyncGuid = value;
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
		}
	}

	[System.Runtime.Serialization.DataMember]
	public string ParentVersionGuid
	{
		get { return _ParentVersionGuid; }
		set 
		{
			if (propertyChangeChecks(this, _ParentVersionGuid, value, nameof(ParentVersionGuid)))
			{
				_ParentVersionGuid = value;
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
		}
	}

	[System.Runtime.Serialization.DataMember]
	public string JSon
	{
		get { return _JSon; }
		set 
		{
			if (propertyChangeChecks(this, _JSon, value, nameof(JSon)))
			{
				_JSon = value;
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
		}
	}

	[System.Runtime.Serialization.DataMember]
	public int JSonSize
	{
		get { return _JSonSize; }
		set 
		{
			if (propertyChangeChecks(this, _JSonSize, value, nameof(JSonSize)))
			{
				_JSonSize = value;
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
		}
	}

	[System.Runtime.Serialization.DataMember]
	public string VersionGuidsHash
	{
		get { return _VersionGuidsHash; }
		set 
		{
			if (propertyChangeChecks(this, _VersionGuidsHash, value, nameof(VersionGuidsHash)))
			{
				_VersionGuidsHash = value;
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
		}
	}

	[System.Runtime.Serialization.DataMember]
	public int PackageVersion
	{
		get { return _PackageVersion; }
		set 
		{
			if (propertyChangeChecks(this, _PackageVersion, value, nameof(PackageVersion)))
			{
				_PackageVersion = value;
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
		}
	}
	public int iData1
	{
		get { return _iData1; }
		set 
		{
			if (propertyChangeChecks(this, _iData1, value, nameof(iData1)))
			{
				_iData1 = value; 
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
		}
	}

	public int iData2
	{
		get { return _iData2; }
		set 
		{
			if (propertyChangeChecks(this, _iData2, value, nameof(iData2)))
			{
				_iData2 = value; 
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
		}
	}

	public int iData3
	{
		get { return _iData3; }
		set 
		{
			if (propertyChangeChecks(this, _iData3, value, nameof(iData3)))
			{
				_iData3 = value; 
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
		}
	}

	public string sData1
	{
		get { return _sData1; }
		set 
		{
			if (propertyChangeChecks(this, _sData1, value, nameof(sData1)))
			{
				_sData1 = value; 
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
		}
	}

	public string sData2
	{
		get { return _sData2; }
		set 
		{
			if (propertyChangeChecks(this, _sData2, value, nameof(sData2)))
			{
				_sData2 = value; 
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
		}
	}

	public string sData3
	{
		get { return _sData3; }
		set 
		{
			if (propertyChangeChecks(this, _sData3, value, nameof(sData3)))
			{
				_sData3 = value; 
				afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
			}
		}
	}

	public TActionList ActionList
	{
		get
		{
			// Lazily loads the parent action list. If the package's parent is not a TActionList,
			// or ParentID is zero or less, the getter returns null and caches nothing. If the
			// record is missing, the flag stays false, so the next read tries again.
			if (this.ActionList_CACHED != true)
			{
                if (ParentID <= 0 || !ParentObject.Equals(typeof(TActionList).ToString()))
					return null;
				else
				{
					try
					{
						_ActionList = new TActionList(this.ParentID, eReadOptions.Active);
						this.ActionList_CACHED = true;
					}
					catch (RecordNotFoundException)
					{
						this.ActionList_CACHED = false;
					}
				}
			}
			return _ActionList;
		}
	}

    public string ActionListDescription
    {
        // Both properties go through ActionList, so reading them can trigger its database load.
        get { return ActionList.Description; }
    }
    public string ActionListShortCode
    {
        get { return ActionList.ShortCode; }
    }
    
    #endregion Object Properties

    #region Constructors
    /// <summary>
    /// An ID of -1 skips the database read in the main constructor, so this creates a blank
    /// instance ready for Add.
    /// </summary>
    public TObjectPackage() : this(-1, eReadOptions.none) { }

    /// <summary>
    /// Used by the packer process - all packages should be sent to all sites 
    /// This may not normally be necessary if there is a filter used in the query to find the record(s).
    /// </summary>
    public bool IsSendToAll { get; set; } = true;

    /// <summary>
    /// The single-argument form reads with eReadOptions.Archived, while the other paths in this
    /// class use Active or Any_USE_WITH_CARE.
    /// </summary>
    public TObjectPackage(int ItemID) : this(ItemID, eReadOptions.Archived) { }

    public TObjectPackage(int ItemID, eReadOptions opt)
		: base(ItemID, opt)
	{
        //no history on object package
        this._keepHistory = false;

		// Only a positive ID loads a row, so -1 or 0 leaves every field at its default.
		if (ItemID > 0)
			this.ReadDatabase();
	}
    #endregion Constructors

    //==========================================================================================
    //Methods not attached to an instance
    //==========================================================================================
    #region Create Methods


    #endregion Create Methods

    #region Class Methods

    public static TObjectPackage GetParentObject<T>(int id) where T : TBase
    {
        TObjectPackage op = null;
        // typeof(T) formats to the same full type name that Pack stores in ParentObject. A null
        // result fails the lifted comparison below, so the method returns null when no package
        // exists.
        int? packageID = Sql.ExecuteGetFirstValue(string.Format("select id from {0} where parentObject = '{1}' and parentID = {2}", DatabaseTableName, typeof(T), id));
        if (packageID > 0)
            op = new TObjectPackage(packageID.Value, eReadOptions.Any_USE_WITH_CARE);
        return op;
    }


    /// <summary>
    /// This is a packer.  It creates an object from a bunch of other objects.
    /// It puts those objects in JSon.
    /// Is a version hash that is checked when the object is saved to see if the packaged hasn't already been
    /// written.  If each of the version GUIDs match, then an update is not applied (nothing is saved).
    /// Notes:
    /// -Sends all versioned objects in the package.
    /// 
    /// </summary>
    /// <param name="objects"></param>
    /// <param name="packageVersion"></param>
    /// <param name="result"></param>
    /// <returns></returns>
    public static int Pack(List<TBase> objects, int packageVersion, ref ePackerResult result )
    {
        // The first object in the list acts as the parent. An empty list makes the indexer throw
        // ArgumentOutOfRangeException.
        return Pack(objects[0], objects, packageVersion, ref result);
    }
    public enum ePackerResult { Unknown, Added, Updated, AlreadyUpToDate };

    /// <summary>
    /// This is a packer.  It creates an object from a bunch of other objects.
    /// It puts those objects in JSon.
    /// Is a version hash that is checked when the object is saved to see if the packaged hasn't already been
    /// written.  If each of the version GUIDs match, then an update is not applied (nothing is saved).
    /// Notes:
    /// -Sends all versioned objects in the package.
    /// 
    /// </summary>
    /// <param name="objects"></param>
    /// <param name="packageVersion"></param>
    /// <param name="result"></param>
    /// <returns></returns>
    /// ----------------------------------------------------------------------------------
    public static int Pack(TBase parent, List<TBase> objects, int packageVersion )
    {
        // Callers of this overload only receive the package ID; the result value is thrown away.
        ePackerResult result = ePackerResult.Unknown;
        return Pack(parent, objects, packageVersion, ref result);
	}

	public static int Pack(TBase parent, List<TBase> objects, int packageVersion, ref ePackerResult result)
	{
		StringBuilder sbHash = new StringBuilder();
		string versionHash = "";
		string json = "";
		List<Tuple<string, string>> serialisedObjects = new List<Tuple<string, string>>();
        List<int> linkedActionListIDs = new List<int>();
        result = ePackerResult.Unknown;
        //Sort by versionguid
         List<string> versionGuids = new List<string>();
		// One pass over the objects collects version GUIDs, JSON paired with the full type name,
		// and the target IDs of links that point to another action list.
		foreach (TBase o in objects)
		{
			//Create a long sorted string of version guids.  Hash it to make it readily-comparable
			versionGuids.Add(o.SyncVersionGUID);

			//JSon serialise the object
            Tuple<string, string> so = new Tuple<string, string>(o.GetType().ToString(), jsonize( o));
			serialisedObjects.Add(so);

            // Only links with a positive LinkedActionListID are recorded; they end up in sData3.
            if (o is TActionListItemLink && (o as TActionListItemLink).LinkedActionListID > 0)
                linkedActionListIDs.Add((o as TActionListItemLink).LinkedActionListID);
        }
        // Sorting makes the hash independent of the order of the objects. GUIDs "b","a" and
        // "a","b" both concatenate to "ab".
        versionGuids.Sort();
        foreach (string guid in versionGuids)
            sbHash.Append(guid);

		versionHash = sbHash.ToString().GetHashCode().ToString();

        // For two objects the result is
        // ["Garrora.Data.TActionList"RS"{...}"]GS["Garrora.Data.TActionListItem"RS"{...}"]. Unpack
        // strips exactly these brackets and quotes by position.
        json = string.Join(GS.ToString(),
            //rs is a control character that's not used anywhere else.
            serialisedObjects.Select(t => "[\"" + t.Item1 + "\"" + RS + "\"" + t.Item2 + "\"]"));


        //Wrap in a serialised object

        int pKey;
		// Ordering by id descending means the first value returned is the newest package for this
		// parent type and ID.
		int? existingPackageID = Sql.ExecuteGetFirstValue(Sql.Format($"select id from ObjectPackage where ParentObject = '{parent.GetType().ToString()}' and ParentID = {parent.ID} " + @"{!dad} order by id desc")); //id desc ensures we get the most recent package

        TObjectPackage oldPackage;
        if (existingPackageID != null && existingPackageID > 0)
        {
            oldPackage = new TObjectPackage(existingPackageID.Value, eReadOptions.Active);//this pulls the packageversion
            // Equal hashes mean the set of object versions is unchanged, so nothing is written and
            // the existing ID is returned.
            if (oldPackage.VersionGuidsHash == versionHash)
            {
                result = ePackerResult.AlreadyUpToDate;
            }
            else
            {
                result = ePackerResult.Updated;
            }
        }
        else
        {
            // A new package gets its identity fields only here: parent type name, ID and sync
            // GUID. An update keeps the identity fields of the stored row.
            result = ePackerResult.Added;
            oldPackage = new TObjectPackage();
            oldPackage.Add();
            oldPackage.ParentID = parent.ID;
            oldPackage.ParentObject = parent.GetType().ToString();
            oldPackage.ParentSyncGuid = parent.SyncGUID;
        }

        // Added and Updated both overwrite the content fields below and then save.
        if (result != ePackerResult.AlreadyUpToDate)
        {

            oldPackage.PackageVersion = packageVersion;

            oldPackage.ParentVersionGuid = parent.SyncVersionGUID;

            // This is an exact type test, so a subclass of TActionList skips the iData and sData
            // tagging.
            if (parent.GetType() == typeof(TActionList))
            {
                // A template list is keyed by its own ID. Other lists are keyed by their foreign
                // ID, with sData1 naming the foreign table. A ForeignTable other than jobs or
                // equipment links leaves sData1 as it was.
                if (((TActionList)parent).IsTemplate)
                {
                    oldPackage.iData1 = ((TActionList)parent).ID;
                    oldPackage.sData1 = "ActionListID";
                    oldPackage.sData2 = "template";
                }
                else
                {
                    oldPackage.iData1 = ((TActionList)parent).ForeignID;
                    if (((TActionList)parent).ForeignTable == TJob.DatabaseTableName)
                        oldPackage.sData1 = "JobID";
                    else if (((TActionList)parent).ForeignTable == TEquipmentActionListLink.DatabaseTableName)
                        oldPackage.sData1 = "EquipmentActionListLinkID";

                    oldPackage.sData2 = "not template";
                }
            }


            oldPackage.JSon = json; //the objects
            // JSonSize counts UTF-16 characters, not bytes.
            oldPackage.JSonSize = json.Length;
            oldPackage.VersionGuidsHash = versionHash;
            // Link targets are stored pipe-joined, for example "12|40". When there are none,
            // sData3 keeps its previous value.
            if (linkedActionListIDs.Count > 0)
                oldPackage.sData3 = string.Join("|", linkedActionListIDs);

            // Update persists the row through UpdateSpecific.
            oldPackage.Update();


        }

        // The method returns the package ID in all three cases: added, updated or already up to
        // date.
        return oldPackage.ID;
	}

	/// <summary>
	/// Decode a serialised package of objects and return them
	/// </summary>
	/// <param name="id"></param>
	/// <returns></returns>
	public static List<TBase> Unpack(int id)
	{
		List<TBase> list = new List<TBase>();

		//get the package
		TObjectPackage package = new TObjectPackage(id, eReadOptions.Active);

		// Splitting on GS yields one ["type"RS"json"] piece per packed object.
		string[] objectsAsStrings = package.JSon.Split(new char[] { GS });
		foreach (string s in objectsAsStrings)
		{
			string[] splitTypeAndSerialisedObjectAsStrings = s.Split(new char[] { RS });
			// Substring(2, length-3) removes the leading [" and the trailing quote. The piece ["T"
			// has length 4, so the call is Substring(2,1), which gives T.
			string objectType = splitTypeAndSerialisedObjectAsStrings[0].Substring(2, splitTypeAndSerialisedObjectAsStrings[0].Length - 3);
			// Substring(1, length-3) removes the leading quote and the trailing "]. The piece
			// "{}"] has length 5, so the call is Substring(1,2), which gives {}.
			string serialisedObjectAsString = splitTypeAndSerialisedObjectAsStrings[1].Substring(1, splitTypeAndSerialisedObjectAsStrings[1].Length - 3);

			// Only these three type names can be rebuilt. Any other type throws, so Pack can store
			// objects that Unpack will reject.
			switch (objectType)
			{
				case "Garrora.Data.TActionList":
					list.Add(deserilize<TActionList>(serialisedObjectAsString));
					break;

				case "Garrora.Data.TActionListItem":
					list.Add(deserilize<TActionListItem>(serialisedObjectAsString));
					break;

                case "Garrora.Data.TActionListItemLink":
                    list.Add(deserilize<TActionListItemLink>(serialisedObjectAsString));
                    break;

				default:
					throw new Core.Exceptions.GarroraDeveloperException("Can't package " + objectType + "s yet.  See TObjectPackage.Unpack");
			}

		}

		return list;
	}

    /// <summary>
    /// The type argument chooses the data contract used to read the JSON, and it must match the
    /// type name stored in the package.
    /// </summary>
    private static T deserilize<T>(string s) where T : TBase
    {
        byte[] data = Encoding.UTF8.GetBytes(s);
        DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(T));
        
        using(MemoryStream ms = new MemoryStream(data))
        {
            // The data contract serializer does not run constructors, so Initialise is called on
            // the new object before the four TBase flags are set for the caller's later save.
            T obj = (T)deserializer.ReadObject(ms);
            obj.Initialise();
            obj.AddKeyGUIDOnUpdate = true;
            obj.UseSpecifiedGUIDsEvenOnAdd = true;
            obj.AvoidDoingAdditionalProcessingInUpdateSpecific = true;
            obj.CanUpdateArchivedOrDeleted = true;
            return obj;

        }


    }


    // Serialize a data contract to a JSON string
    private static string jsonize(object o)
    {
        // Serialising with the runtime type, not the declared object type, includes the members
        // declared on derived classes.
        DataContractJsonSerializer ser = new DataContractJsonSerializer(o.GetType());
        using (MemoryStream msj = new MemoryStream())
        {
            ser.WriteObject(msj, o);
            return Encoding.UTF8.GetString(msj.ToArray());
        }
    }

    //===================================================
    //GetList methods
    //===================================================

    public static List<TObjectPackage> GetList()
    {
        // Returns every package row with no filter.
        return GetList(Sql.Format("select * from {0} ", DatabaseTableName));
    }


    public static List<TObjectPackage> GetObjectPackagesForActionList(bool templatesOnly)
    {
        string sql = Sql.Format("select * from {0} ", DatabaseTableName);
        // 'template' is the sData2 marker that Pack writes for template action lists.
        if (templatesOnly)
            sql += Sql.Format("where sData2 = 'template' " + "{!dad}");

        return GetList(sql);
    }
    /// <summary>
    /// Builds the list one row at a time through LoadData. GetListEnd runs in the finally block, so
    /// the reader is released even when loading throws.
    /// </summary>
    private static List<TObjectPackage> GetList(string sqlText)
    //==========================================
    {
        TObjectPackage o = new TObjectPackage();
        List<TObjectPackage> list = new List<TObjectPackage>();

        //Gets the actual list, not just the first ID - apply filters here (e.g. where dad = false) to limit database reads
        TSuperBase.DbContainer dc = new TSuperBase.DbContainer();

        //Only used for reports and debugging - use -1 for actual processes
        int maxRecordsToRead = -1;

        try
        {
            dc = GetListStart(sqlText);
            if (dc.dataReader != null)
            {
                int iRows = 0;
                while (dc.dataReader.Read())
                {
                    iRows++;

                    o = new TObjectPackage();
                    o.LoadData(dc.dataReader, false);
                    list.Add(o);

                    if (maxRecordsToRead >= 0 && iRows >= maxRecordsToRead)
                        break;

                } //end while read

            } //end if dataReader is not null
        } //end try
        finally
        {
            GetListEnd(dc);
        } //end finally


        return list;
    }



    #endregion Class Methods

    //=============================================================================
    // Virtual methods
    //=============================================================================
    #region Virtual Methods (object specific)

    protected override eDeleteMethod DeleteMethod()
    {
        // Deleting a package archives it instead of removing it.
        return eDeleteMethod.Archive;
    }
    protected override void UpdateSpecific(bool isDraft, int previousID)
    //---------------------------------
    {
        ArrayList columns = new ArrayList();
        int iThisVersionNumber = this.VersionNumber;
        // Columns are written only when a property changed or when a draft is saved. Otherwise
        // DoUpdate is not called at all.
        if (this.SomethingChanged || isDraft)
        {

            columns.Add(new columnInfo("ParentObject", this.ParentObject));
			columns.Add(new columnInfo("ParentID", this.ParentID));
			columns.Add(new columnInfo("ParentSyncGuid", this.ParentSyncGuid));
			columns.Add(new columnInfo("ParentVersionGuid", this.ParentVersionGuid));
			columns.Add(new columnInfo("JSon", this.JSon));
			columns.Add(new columnInfo("JSonSize", this.JSonSize));
			columns.Add(new columnInfo("VersionGuidsHash", this.VersionGuidsHash));
			columns.Add(new columnInfo("PackageVersion", this.PackageVersion));

			columns.Add(new columnInfo("iData1", this.iData1));
			columns.Add(new columnInfo("iData2", this.iData2));
			columns.Add(new columnInfo("iData3", this.iData3));
			columns.Add(new columnInfo("sData1", this.sData1));
			columns.Add(new columnInfo("sData2", this.sData2));
			columns.Add(new columnInfo("sData3", this.sData3));
			// DoUpdate returns the row ID and advances the version number through the ref
			// argument, which is then copied back to the instance.
			this.ID = DoUpdate(columns, ref iThisVersionNumber, isDraft);
			this.VersionNumber = iThisVersionNumber;
        }
    }

	protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
	{
		try
		{
			// Fields are assigned directly, not through the setters, so loading does not trigger
			// change tracking.
			_ParentObject = AssignValue(_ParentObject, dr["ParentObject"]);
			_ParentID = AssignValue(_ParentID, dr["ParentID"]);
			_ParentVersionGuid = AssignValue(_ParentVersionGuid, dr["ParentVersionGuid"]);
			_ParentSyncGuid = AssignValue(_ParentSyncGuid, dr["ParentSyncGuid"]);
			_JSon = AssignValue(_JSon, dr["JSon"]);
			_JSonSize = AssignValue(_JSonSize, dr["JSonSize"]);
			_VersionGuidsHash = AssignValue(_VersionGuidsHash, dr["VersionGuidsHash"]);
			_PackageVersion = AssignValue(_PackageVersion, dr["PackageVersion"]);
			_iData1 = AssignValue(_iData1, dr["iData1"]);
			_iData2 = AssignValue(_iData2, dr["iData2"]);
			_iData3 = AssignValue(_iData3, dr["iData3"]);
			_sData1 = AssignValue(_sData1, dr["sData1"]);
			_sData2 = AssignValue(_sData2, dr["sData2"]);
			_sData3 = AssignValue(_sData3, dr["sData3"]);

		}
		catch (IndexOutOfRangeException e)
		{
			MissingColumnError(TObjectPackage.DatabaseTableName, e.Message);
		}

	}

    #endregion Virtual methods

}//end of class TObjectPackage
//---------------------------------------------------------------------


}//end of namespace
