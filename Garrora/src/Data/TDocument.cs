/*
 * Represents a document attached to another record by table name and ID, or by grouping for
 * addresses. Its content lives in one of three places: a blob in the database, a linked file path,
 * or a SharePoint item reached through Microsoft Graph. Records are read through the constructors
 * or the static GetList overloads, which fill fields in LoadDataSpecific, and saved through
 * UpdateSpecific; both follow LoadDataColumn, so a document loaded without its blob leaves that
 * column alone. Values computed on demand (status classification, jobs, owner, icon, creator) sit
 * in backing fields guarded by public *_CACHED flags, which must be reset to force a reload. For
 * cloud documents, LoadCloudStorageDataCache must run before Data_Lazy can return content, and
 * every Graph call first resolves a SharePoint account for the creating user.
 */
#region Imports

using Core;
using Core.Exceptions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using Garrora.Remote;
using Garrora.Documents;
using System.Threading.Tasks;
using Garrora.MSGraph;
using ComponentModel = System.ComponentModel;
using System.Data.Common;
using System.Linq;
using Garrora.Interfaces;
#endregion

namespace Garrora.Data
{
   [DataContract]
   public class TDocument : TBase, Garrora.Interfaces.IRemoteCustomerIsolation, IIsSyncable
   {
      #region Constants___________________________________________________

      /// <summary>
      /// Both names come from the shared metadata table keyed by type, so they are looked up once
      /// when the class is first used.
      /// </summary>
      public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TDocument)].DatabaseTable;
      public static string FriendlyName = TConst.ObjectMetadata[typeof(TDocument)].FriendlyName;

      #endregion
      #region "Constants"
      public const string REMOTE_ENG = "___CLIKREMOTE_ENG";
      public const string REMOTE_SALES = "___CLIKREMOTE_SALES";
      /// <summary>
      /// LoadDataSpecific casts the stored integer back to these enums, so reordering or inserting
      /// members changes the meaning of rows already saved. The Description attributes hold the
      /// display text.
      /// </summary>
      public enum eCloudStorageOrigin
      {
         [ComponentModel.Description("Uploaded Via Garrora")] UploadedViaGarrora,
         [ComponentModel.Description("Existing SharePoint Item")] ExistingItem,
         [ComponentModel.Description("Uploaded Via Garrora Jobs")] UploadedViaGarroraJobs,
         [ComponentModel.Description("Migrated from Database")] MigratedFromDatabase,
         [ComponentModel.Description("Migrated from Linked File")] MigratedFromLinkedFile,
      }
      public enum eCloudStorageStatus
      {
         [ComponentModel.Description("N/A")] NotApplicable,
         [ComponentModel.Description("Uploading")] PendingUpload,
         [ComponentModel.Description("Uploaded")] Uploaded,
         [ComponentModel.Description("Shared")] UploadedSharingLink,
         [ComponentModel.Description("Failed")] Failed,
         [ComponentModel.Description("Broken")] Broken,
      }
      public enum eDocumentType
      {
         [ComponentModel.Description("DB")] Database,
         [ComponentModel.Description("Linked")] Local,
         [ComponentModel.Description("Cloud")] CloudStorage,
      }
      #endregion
      #region Attributes___________________________________________________
      /// <summary>
      /// _ForeignID and _ForeignGrouping identify the parent together with _ForeignTable. The list
      /// queries match address parents by grouping and all other parents by ID.
      /// </summary>
      int _ForeignID = 0;
      int _ForeignGrouping = 0;
      string _ForeignTable;
      string _Filename;
      string _FileLocation;
      string _Description;
      /// <summary>
      /// _Description_Formatted holds the markdown-style text and _Description its plain form; the
      /// two Description setters keep them in step.
      /// </summary>
      string _Description_Formatted;
      bool _IncludeInPrint = true;
      /// <summary>
      /// Null either when no blob exists or when it was not read; LoadDataColumn tells the two
      /// cases apart.
      /// </summary>
      byte[] _Data = null;
      /// <summary>
      /// Mirrors the database column, and is the only size signal when the blob was not read.
      /// </summary>
      int _EmbeddedFileSize = 0;
      bool _IsDefault = false;
      bool _IsFolder = false;
      bool _DeletedFromFTP = false;
      string _DocumentRef;
      bool _AvailableInRemote;
      public string CloudStorageProgressText { get; set; } = "";
      eDocumentType _DocumentType = eDocumentType.Database;
      eCloudStorageStatus _CloudStorageStatus = eCloudStorageStatus.NotApplicable;
      eCloudStorageOrigin _CloudStorageOrigin;
      int _StatusClassificationID;
      /// <summary>
      /// Each *_CACHED flag pairs with the backing field below it. False means the next getter call
      /// reloads; true means the field is returned as is, even when it holds null.
      /// </summary>
      [Garrora.GarroraCacheFlag]
      public bool StatusClassification_CACHED = false;
      TClassification _StatusClassification;
      [Garrora.GarroraCacheFlag]
      public bool Jobs_CACHED = false;
      List<TJob> _Jobs;
      [Garrora.GarroraCacheFlag]
      public bool Owner_CACHED = false;
      TUser _Owner;
      [Garrora.GarroraCacheFlag]
      public bool IconBitmap_CACHED = false;
      protected static Hashtable iconHashTable;
      Bitmap _IconBitmap;
      [Garrora.GarroraCacheFlag]
      public bool IsImage_CACHED;
      bool _IsImage;
      [Garrora.GarroraCacheFlag]
      public bool CreatedByUser_CACHED;
      TUser _CreatedByUser;
      /// <summary>
      /// IsImage tests the lowercased file name against these.
      /// </summary>
      static List<string> ImageFileExtensions = new List<string> { ".jpg", ".png", ".bmp", ".gif", ".jpeg" };
      /// <summary>
      /// Built once per process by AllColumnsExceptData and shared by every instance.
      /// </summary>
      static string _AllColumnsExceptData = null;
      #endregion

      #region Base_Overrides___________________________________________________
      protected override string GetObjectFriendlyName
      {
         get { return FriendlyName; }
      }

      protected override string GetDatabaseTableName
      {
         get { return DatabaseTableName; }
      }
      #endregion

      //******************* BEGIN Base Object Code ****************************

      #region ReportFields___________________________________________________
      [GarroraReportOptions(true, true, "Include In Print")]
      public bool IncludeInPrint
      {
         get { return _IncludeInPrint; }
         set
         {
            // Setters in this class follow one pattern: the field changes and afterPropertyChanged
            // runs only when propertyChangeChecks accepts the new value. The name passed is the
            // setter method's name, for example set_IncludeInPrint.
            if (propertyChangeChecks(this, _IncludeInPrint, value))
            {
               _IncludeInPrint = value;
               afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
         }
      }

      #endregion
      #region PublicProperties___________________________________________________
      public bool IsSendToAll { get; set; }
      public bool DeletedFromFTP
      {
         get { return _DeletedFromFTP; }
         set
         {
            if (propertyChangeChecks(this, _DeletedFromFTP, value))
            {
               _DeletedFromFTP = value;
               afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
         }
      }
      public string DocumentRef
      {
         get { return _DocumentRef; }
         set
         {
            if (propertyChangeChecks(this, _DocumentRef, value))
            {
               _DocumentRef = value;
               afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
         }
      }
      [DataMember]
      public bool IsDefault
      {
         get { return _IsDefault; }
         set
         {
            if (propertyChangeChecks(this, _IsDefault, value))
            {
               _IsDefault = value;
               afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
         }
      }
      [DataMember]
      public bool IsFolder
      {
         get { return _IsFolder; }
         set
         {
            if (propertyChangeChecks(this, _IsFolder, value))
            {
               _IsFolder = value;
               afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
         }
      }
      [DataMember]
      public int ForeignID
      {
         get { return _ForeignID; }
         set
         {
            if (propertyChangeChecks(this, _ForeignID, value))
            {
               _ForeignID = value;
               afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
         }
      }
      [DataMember]
      public int ForeignGrouping
      {
         get { return _ForeignGrouping; }
         set
         {
            if (propertyChangeChecks(this, _ForeignGrouping, value))
            {
               _ForeignGrouping = value;
               afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
         }
      }
      [DataMember]
      public bool AvailableInRemote
      {
         get { return _AvailableInRemote; }
         set
         {
            if (propertyChangeChecks(this, _AvailableInRemote, value))
            {
               _AvailableInRemote = value;
               afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
         }
      }
      [DataMember]
      [DatabaseFieldName("ForeignTable")]
      public string ForeignTable
      {
         get { return _ForeignTable; }
         set
         {
            if (propertyChangeChecks(this, _ForeignTable, value))
            {
               _ForeignTable = value;
               afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
         }
      }
      [Garrora.Remote.RemoteFieldListDefinition("Filename", "", Garrora.Remote.RemoteFieldListSpecialDataType.NONE)]
      [DataMember]
      [DatabaseFieldName("Filename")]
      public string Filename
      {
         get { return _Filename; }
         set
         {
            if (propertyChangeChecks(this, _Filename, value))
            {
               _Filename = value;
               afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
         }
      }
      [DataMember]
      [DatabaseFieldName("FileLocation")]
      public string FileLocation
      {
         get { return _FileLocation; }
         set
         {
            if (propertyChangeChecks(this, _FileLocation, value))
            {
               _FileLocation = value;
               afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
         }
      }
      [Garrora.Remote.RemoteFieldListDefinition("Description", "", Garrora.Remote.RemoteFieldListSpecialDataType.NONE)]
      [DataMember(Name = "DocumentDescription")]
      [DatabaseFieldName("DocumentDescription")]
      public string Description
      {
         get { return _Description; }
         set
         {
            if (propertyChangeChecks(this, _Description, value))
            {
               // Setting the plain description also overwrites the formatted text with the same
               // value, so Description_Formatted then returns this plain text.
               _Description = value;
               _Description_Formatted = value;
               afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
         }
      }

      [DatabaseFieldName("DocumentDescription_Formatted")]
      [GarroraReportOptions(true, false, "Description Formatted")]
      public string Description_Formatted
      {
         get
         {
            // Falls back to the plain description when no formatted text is held, for example on a
            // row where only Description was filled.
            if (string.IsNullOrEmpty(_Description_Formatted))
               return _Description;
            else
               return _Description_Formatted;
         }
         set
         {
            if (propertyChangeChecks(this, _Description_Formatted, value))
            {
               // Order matters here: the Description setter overwrites _Description_Formatted, so
               // the markdown value has to be written back on the next line. Swapping the two
               // lines would leave plain text in both fields.
               Description = Garrora.Printing.Parse.MarkdownParser.GetPlainText(value);
               _Description_Formatted = value;
               afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
         }
      }

      [DataMember]
      [DatabaseFieldName("DocumentType")]
      public eDocumentType DocumentType
      {
         get { return _DocumentType; }
         set
         {
            if (propertyChangeChecks(this, _DocumentType, value))
            {
               _DocumentType = value;
               afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
         }
      }

      [DataMember]
      [DatabaseFieldName("CloudStorageStatus")]
      public eCloudStorageStatus CloudStorageStatus
      {
         get { return _CloudStorageStatus; }
         set
         {
            if (propertyChangeChecks(this, _CloudStorageStatus, value))
            {
               _CloudStorageStatus = value;
               afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
         }
      }

      [DataMember]
      [DatabaseFieldName("CloudStorageOrigin")]
      public eCloudStorageOrigin CloudStorageOrigin
      {
         get { return _CloudStorageOrigin; }
         set
         {
            if (propertyChangeChecks(this, _CloudStorageOrigin, value))
            {
               _CloudStorageOrigin = value;
               afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
         }
      }

      /// <summary>
      /// Filled by LoadCloudStorageDataCache and returned by Data_Lazy for cloud documents;
      /// UpdateSpecific never saves it.
      /// </summary>
      public byte[] CloudStorageDataCache { get; set; }

      public int StatusClassificationID
      {
         // Negative stored IDs read as 0, while the StatusClassification getter still looks up the
         // raw field value.
         get { if (_StatusClassificationID >= 0) return _StatusClassificationID; else return 0; }
         set
         {
            if (propertyChangeChecks(this, _StatusClassificationID, value, System.Reflection.MethodBase.GetCurrentMethod().Name))
            {
               _StatusClassificationID = value;
               // Clearing the flag makes the next StatusClassification read fetch the record for
               // the new ID.
               StatusClassification_CACHED = false;
               afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
         }
      }
      /// <summary>
      /// A missing classification record is cached as null and is not looked up again until the ID
      /// changes or the flag is reset.
      /// </summary>
      public TClassification StatusClassification
      {
         get
         {
            if (!StatusClassification_CACHED)
            {
               _StatusClassification = null;
               try
               {
                  _StatusClassification = new TClassification(_StatusClassificationID, eReadOptions.Archived);
               }
               catch (RecordNotFoundException)
               {
               }
               StatusClassification_CACHED = true;
            }
            return _StatusClassification;
         }
         set
         {
            // Assigning here marks the value as cached without touching StatusClassificationID, so
            // the object and the ID can differ until the ID is set again.
            _StatusClassification = value;
            StatusClassification_CACHED = true;
         }
      }
      [DataMember]
      public string Base64Representation
      {
         get
         {
            if (Data == null) return null;
            return Convert.ToBase64String(Data);
         }
         set
         {
            // Decoding goes through the Data setter, so LoadDataColumn becomes true and the bytes
            // will be saved. A null or invalid Base64 string throws inside the try, and Data keeps
            // its old value.
            try
            {
               List<byte> newBytes = new List<byte>();
               foreach (byte x in Convert.FromBase64String(value))
               {
                  newBytes.Add(x);
               }
               Data = newBytes.ToArray();
            }
            catch (Exception)
            { }
         }
      }

      [DataMember]
      public byte[] Data
      {
         get { return _Data; }
         set
         {
            if (propertyChangeChecks(this, _Data, value))
            {
               _Data = value;
               // Marks the blob as loaded, so FileStoredInDatabase checks Data from now on and
               // UpdateSpecific writes Data and EmbeddedFileSize.
               LoadDataColumn = true;
               afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
         }
      }
      [DataMember]
      public int EmbeddedFileSize
      {
         get { return _EmbeddedFileSize; }
         // Assignments are ignored. The value comes only from the row read in LoadDataSpecific,
         // and UpdateSpecific stores Data.Length in that column.
         set
         {
         }
      }
      #endregion
      #region CalculatedPropertyIDataErrorInfo___________________________________________________

#pragma warning disable 1591

      public byte[] Data_Lazy
      {
         // Fetches content on demand from where it lives: the Data column of this row by ID, the
         // cloud cache, or the linked file on disk. It writes _Data directly, so no change is
         // tracked and LoadDataColumn keeps its value.
         get
         {
            if (FileStoredInDatabase)
            {
               // In lazy mode FileStoredInDatabase was decided from EmbeddedFileSize, because the
               // blob column was not read with the row.
               string sql = Sql.Format("select Data from {0} where ID = {1}", DatabaseTableName, ID);
               _Data = (byte[])Sql.ExecuteSQL(sql);
            }
            else
            {
               if (DocumentType == eDocumentType.CloudStorage)
               {
                  // Returns null unless LoadCloudStorageDataCache has already filled the cache.
                  return CloudStorageDataCache;
               }
               else
               {
                  string path = System.IO.Path.Combine(FileLocation, Filename);
                  // When the file is missing, the current _Data is returned, which is null for a
                  // document loaded without its blob.
                  if (System.IO.File.Exists(path))
                  {
                     using (var dataStream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                     {
                        int bytesRead;
                        var dataLength = (int)dataStream.Length;
                        _Data = new byte[dataLength];
                        var offset = 0;
                        // Stream.Read may return fewer bytes than asked for, so the loop moves the
                        // offset until the whole length is read or the stream ends. For a
                        // 10,000-byte file read in chunks of 4,096, 4,096 and 1,808, the offsets
                        // go 0, 4096, 8192.
                        while (dataLength > 0 && (bytesRead = dataStream.Read(_Data, offset, dataLength)) > 0)
                        {
                           offset += bytesRead;
                           dataLength -= bytesRead;
                        }
                     }
                  }
               }
            }
            return _Data;
         }
      }

      public string FileLocationForDisplay
      {
         get
         {
            if (FileStoredInDatabase)
               return "(stored in database)";
            else
               return FileLocation;
         }
      }
      // This just indicates if the object has any jobs in GarroraJobs
      public bool HasJobs
      {
         get { return Jobs.Count > 0; }
      }
      public List<TJob> Jobs
      {
         get
         {
            // Loaded once through TJob.GetListForDocument; reset Jobs_CACHED to see jobs linked
            // later. HasJobs, JobLocation and JobCustomerRef all read this list.
            if (!Jobs_CACHED)
            {
               _Jobs = TJob.GetListForDocument(ID);
               Jobs_CACHED = true;
            }
            return _Jobs;
         }
      }
      // owner of the document (who added it)

      public TUser Owner
      {
         get
         {
            // A missing user record is cached as null, and OwnerName then returns an empty string.
            if (!Owner_CACHED)
            {
               try
               {
                  _Owner = new TUser(AddedUserID, eReadOptions.Any_USE_WITH_CARE);
               }
               catch (RecordNotFoundException)
               {
                  _Owner = null;
               }
               Owner_CACHED = true;
            }
            return _Owner;
         }
      }
      [Garrora.Remote.RemoteFieldListDefinition("Owner", "", Garrora.Remote.RemoteFieldListSpecialDataType.NONE)]
      public string OwnerName
      {
         get
         {
            if (Owner != null) return Owner.DisplayName;
            return "";
         }
      }
      // This return the job address(es) where x jobs link to

      public string JobLocation
      {
         get
         {
            string result = "";
            // One job gives its single-line address, three jobs give (x3 jobs), and none gives an
            // empty string.
            if (Jobs.Count == 1)
               result = Jobs[0].LocationAddressSingleLine;
            else if (Jobs.Count > 1)
               result = "(x" + Jobs.Count.ToString() + " jobs)";
            return result;
         }
      }

      public string JobCustomerRef
      {
         get
         {
            string result = "";
            // Same rule as JobLocation, but with the order reference of the only job.
            if (Jobs.Count == 1)
               result = Jobs[0].OrderRef;
            else if (Jobs.Count > 1)
               result = "(x" + Jobs.Count.ToString() + " jobs)";
            return result;
         }
      }

      #endregion

      // Usful little indicator for when the blob was embedded
      #region OtherSpecialProperties___________________________________________________
		public TBase ForeignObject
      {
         get
         {
            // Resolves the parent through Utils.GetForeignObject from the stored table name and
            // ID.
            return Utils.GetForeignObject(_ForeignTable, _ForeignID);
         }
         set
         {
            // Both values are assigned through the properties so change tracking runs; a null
            // value throws.
            ForeignID = value.ID;
            ForeignTable = value._databaseTableName;
         }
      }
      public bool FileStoredInDatabase
      {
         get
         {
            // When the blob was read or assigned, its presence decides. In lazy mode the stored
            // EmbeddedFileSize decides, so a size of 0 makes the document count as a link.
            if (LoadDataColumn)
               return this.Data != null;
            else
               return EmbeddedFileSize > 0;
         }
      }
      public bool FileIsLink
      {
         get
         {
            return !FileStoredInDatabase;
         }
      }
      public Bitmap IconBitmap
      {
         get
         {
            if (!IconBitmap_CACHED)
            {
               _IconBitmap = null;
               try
               {
							// Any exception, such as one for an unrecognised file type, leaves the
							// icon null and still marks it as cached.
							_IconBitmap = FileTypeAndIcon.RegisteredFileType.GetIconBitmap(this.Filename, this.FileLocation);
               }
               catch
               {
                  // unknown filetype
               }
               IconBitmap_CACHED = true;
            }
            return _IconBitmap;
         }
      }
      /// <summary>
      /// True when the Data column is read and written together with the row. False in lazy mode,
      /// where LoadDataSpecific skips the blob and UpdateSpecific leaves it untouched.
      /// </summary>
      public bool LoadDataColumn { get; private set; }
      /// <summary>This gets set to true if the InMemoryCloudStorageDelete method gets triggered
      /// then when Archive is triggered, the document will be removed (sharelink or file) from SharePoint</summary>
      public bool InMemoryCloudStorageDeleted { get; set; }
      #endregion
      #region Constructors______________________________________________________________
      /// <summary>
      /// Create a doc record as quickly as this: new TDocument (pathNameFile, false) 
      /// for docs being imported in bulk or from la.
      /// </summary>
      /// <param name="filenameWithPath">Full name of disk file with path to import</param>
      /// <param name="storeDataInDatabase"></param>
      public TDocument(string filenameWithPath, bool storeDataInDatabase) :
         this(System.IO.Path.GetDirectoryName(filenameWithPath), System.IO.Path.GetFileName(filenameWithPath), storeDataInDatabase)
      {
      }

      // this is symmetrical with the FAB documents - used to scan a directory of docs and import them into a garrora job
      public TDocument(string path, string filename, bool storeDataInDatabase)
         : this(-1, eReadOptions.none)
      {
         // Builds and saves a new record at once. When storing in the database, the blob is read
         // from the path plus the file name; otherwise only the folder is kept in FileLocation.
         bool canContinue = true;
         // After this, the path gains a trailing backslash unless it is a URL or already ends with
         // one. For example, C:\Docs becomes C:\Docs\, so the file read is C:\Docs\a.pdf.
         Filename = filename;

         //Tidy and strip directory info from full pathname if necessary
         if (!path.StartsWith("http") && !path.EndsWith("\\"))
            path += "\\";

         if (storeDataInDatabase)
         {
            try
            {
               Data = Core.cUtils.FileToBlob(path + filename);
            }
            catch (OutOfMemoryException)
            {
               // Running out of memory on a large file skips Add: the object exists, no record is
               // saved, and the caller gets no exception.
               canContinue = false;
            }
            catch (Exception e)
            {
               // Any other read failure is rethrown, so Add is never reached.
               canContinue = false;
               throw e;
            }
         }
         else
            FileLocation = path;

         if (canContinue)
            Add();
      }
      // the root of a document could be a job, company, quote, staff etc.
      public override TBase Root
      {
         get
         {
            // The candidate root types handed to FindRoot.
            return FindRoot(
               typeof(TCompany),
               typeof(TJob),
               typeof(TSalesOrder),
               typeof(TInvoice),
               typeof(TPurchaseOrder),
               typeof(TPurchaseInvoice),
               typeof(TProject),
               typeof(TQuote),
               typeof(TProduct),
               typeof(TContact),
               typeof(TStaff),
               typeof(TContract),
               typeof(TQualification),
               typeof(TQualificationItem),
               typeof(TAddress)
            );
         }
      }

      /// <summary>
      /// Creates an unsaved empty document; an ID of -1 skips the database read.
      /// </summary>
      public TDocument()
         : this(-1, eReadOptions.none)
      { }

      public TDocument(int ItemID, eReadOptions opt, bool loadData) : base(ItemID, opt)
      {
         // Must be set before ReadDatabase, because LoadDataSpecific reads it. With false, _Data
         // stays null and FileStoredInDatabase falls back to EmbeddedFileSize, while Data_Lazy,
         // Open or OpenAsync fetch the blob later.
         LoadDataColumn = loadData;
         _keepHistory = false;
         if (ItemID > 0)
         {
            ReadDatabase();
         }
      }

      public TDocument(int ItemID, eReadOptions opt) : base(ItemID, opt)
      {
         // ReadDatabase runs only for a positive ID, so the -1 used by the other constructors
         // gives an empty object.
         LoadDataColumn = true; // always load the data when loaded from database - unless in lazy mode which sets it to false;
         _keepHistory = false;
         if (ItemID > 0)
         {
            ReadDatabase();
         }
      }

      public override void Delete()
      {
         // The SharePoint copy is removed only when the in-memory delete flag is set and the item
         // was uploaded or shared; any other status goes straight to base.Delete.
         if (InMemoryCloudStorageDeleted)
         {
            if (CloudStorageStatus == eCloudStorageStatus.Uploaded ||
   CloudStorageStatus == eCloudStorageStatus.UploadedSharingLink)
            {
               // The Graph calls run on a pool thread, and GetResult blocks until they finish, so
               // Delete stays synchronous. Any failure is written to the console and the Graph
               // audit and then swallowed, so base.Delete still runs.
               Task T = Task.Run(async () =>
               {
                  try
                  {
                     // The creating user's ID selects the Graph client. The account lookup tells
                     // "no account configured" apart from "accounts that cannot reach the item".
                     MSGraphClient client = MSGraphManager.GetClient(CreatedByUser.ID, TContext.Current);
                     var (account, ErrorNoAccount) = await MSGraphHelper.FindSharepointAccountToAccessDriveItem(client, FileLocation);
                     if (ErrorNoAccount)
                        throw new InvalidOperationException($"Could not delete externally stored file as no account is set for the use of Sharepoint.");
                     if (account == null)
                        throw new InvalidOperationException($"Could not delete externally stored file as none of the account(s) set up for Sharepoint could access the file.");
                     await client.DeleteDriveItem(account, FileLocation);
                  }
                  catch (Exception e)
                  {
                     Console.WriteLine($"Unable to delete cloud storage file at {FileLocation}:\r\n{e.Message}");
                     MSGraphAudit.WriteText(TConst.eAuditLevel.Error, $"Unable to delete cloud storage file at {FileLocation}:\r\n{e.Message}");
                  }
               });
               T.GetAwaiter().GetResult();
            }
         }
         base.Delete();
      }

      public string WriteFile()
      {
         return WriteFile(System.IO.Path.GetTempPath());
      }
      public string WriteFile(string path)
      {
         // The destination is the system temp folder plus the bare file name; a Filename of
         // C:\X\plan.pdf gives the temp folder followed by plan.pdf.
         string fullYourDestinationFilename =
         System.IO.Path.GetTempPath() + System.IO.Path.GetFileName(Filename);

         // Data must already be loaded; Open and OpenAsync call Data_Lazy first when it is null.
         cUtils.BlobToFile(fullYourDestinationFilename, Data);
         return fullYourDestinationFilename;
      }

      #endregion
      #region OtherMethods
      public bool IsImage
      {
         get
         {
            if (!IsImage_CACHED)
            {
               foreach (string ext in ImageFileExtensions)
               {
                  // A substring test on the lowercased name, so the extension may appear anywhere
                  // in it. _IsImage stays false when nothing matches.
                  if (Filename.ToLower().Contains(ext))
                  {
                     _IsImage = true;
                     break;
                  }
               }
               IsImage_CACHED = true;
            }
            return _IsImage;
         }
      }

      public string CreatedByUserName
      {
         get
         {
            if (CreatedByUser == null)
               return "";
            else
               return CreatedByUser.DisplayName;
         }
      }

      public TUser CreatedByUser
      {
         get
         {
            if (!CreatedByUser_CACHED)
            {
               // Unlike Owner, a RecordNotFoundException from the user lookup is not caught here
               // and reaches the caller. The cloud methods use this user's ID to pick their Graph
               // client.
               _CreatedByUser = new TUser(AddedUserID, TBase.eReadOptions.Any_USE_WITH_CARE);
               CreatedByUser_CACHED = true;
            }
            return _CreatedByUser;
         }
      }

      public void Open()
      {
         string path;
         // What goes to Process.Start is chosen in this order: a temp copy of a database blob, the
         // folder itself, a URL as is, or the linked path joined with a backslash. For example,
         // C:\Docs plus a.pdf gives C:\Docs\a.pdf.
         if (FileStoredInDatabase)
         {
            // In lazy mode Data is null, so Data_Lazy fills _Data before the temp copy is written.
            if (Data == null)
               _ = Data_Lazy;
            path = WriteFile();
         }
         else if (IsFolder)
            path = FileLocation;
         else if (FileLocation.ToLower().StartsWith("http"))
         {
            path = FileLocation;
         }
         else
         {
            if (FileLocation.EndsWith("\\"))
               path = FileLocation + Filename;
            else
               path = FileLocation + "\\" + Filename;
         }
         System.Diagnostics.Process.Start(path);
      }

      /// <summary>
      /// Must call Task.Run() or Task.Wait() after calling.
      /// Returns the status of the task's completion as a boolean.
      /// </summary>
      public async Task<bool> LoadCloudStorageDataCache(TContext.TContextInfo context = null)
      {
         // Each branch sets the cache and returns whether it holds content. Not-applicable and
         // Failed give no data. PendingUpload reads FileLocation as a local file path. Uploaded,
         // Shared and Broken are downloaded through Graph.
         switch (CloudStorageStatus)
         {
            case eCloudStorageStatus.NotApplicable:
            case eCloudStorageStatus.Failed:
               CloudStorageDataCache = null;
               return false;
            case eCloudStorageStatus.PendingUpload:
               try
               {
                  CloudStorageDataCache = System.IO.File.ReadAllBytes(FileLocation);
                  return true;
               }
               catch
               {
                  CloudStorageDataCache = null;
                  return false;
               }
            default:
               try
               {
                  // A given context replaces TContext.Current for the client lookup. Having no
                  // configured account, having no account that can reach the item, and any
                  // exception all give a null cache and false.
                  MSGraphClient client = MSGraphManager.GetClient(CreatedByUser.ID, context ?? TContext.Current);
                  var (account, ErrorNoAccount) = await MSGraphHelper.FindSharepointAccountToAccessDriveItem(client, FileLocation);
                  if (ErrorNoAccount || account is null)
                  {
                     CloudStorageDataCache = null;
                     return false;
                  }
                  using (var stream = await client.DownloadDriveItem(account, FileLocation))
                  {
                     using (var ms = new System.IO.MemoryStream())
                     {
                        // The download is copied into memory so the whole item ends up as one byte
                        // array.
                        stream.CopyTo(ms);
                        CloudStorageDataCache = ms.ToArray();
                        return true;
                     }
                  }
               }
               catch
               {
                  CloudStorageDataCache = null;
                  return false;
               }
         }
      }

      /// <summary>
      /// Must call Task.Run() or Task.Wait() after calling.
      /// Returns the status of the task's completion as a boolean.
      /// </summary>
      public async Task<bool> IsCloudStorageFileStillAccessible(TContext.TContextInfo context = null)
      {
         // Returns true when no SharePoint account is configured at all, and false only when
         // accounts exist but none of them can reach the item. Exceptions from the lookup reach
         // the caller.
         MSGraphClient client = MSGraphManager.GetClient(CreatedByUser.ID, context ?? TContext.Current);
         var (account, ErrorNoAccount) = await MSGraphHelper.FindSharepointAccountToAccessDriveItem(client, FileLocation);

         if (ErrorNoAccount)
            return true;
         if (account == null)
            return false;
         return true;
      }

      /// <param name="linkedUploadDownload">Use this parameter when calling from one of the 3rd party application integration endpoints to download
      /// a sharepoint-based document.</param>
      /// <param name="linkedDocumentFromDesktop">Use this parameter when opening a document directly from the local desktop (e.g Openclik) so Office may come and</param>
      public async Task OpenAsync(bool linkedUploadDownload = false, bool linkedDocumentFromDesktop = false, TContext.TContextInfo context = null)
      {
         // processArguments stays empty except when an Office program is started with a WebDAV
         // URL.
         string path, processArguments = "";
         if (FileStoredInDatabase)
         {
            if (Data == null)
               _ = Data_Lazy;
            path = WriteFile();
         }
         else if (IsFolder)
            path = FileLocation;
         else if (FileLocation.ToLower().StartsWith("http"))
         {
            // Downloads the item to a temp file named with a new GUID followed by the file name,
            // so repeated downloads of the same name do not collide, and opens that copy.
            if (linkedUploadDownload)
            {
               MSGraphClient client = MSGraphManager.GetClient(CreatedByUser.ID, context ?? TContext.Current);
               var (account, ErrorNoAccount) = await MSGraphHelper.FindSharepointAccountToAccessDriveItem(client, FileLocation);
               if (ErrorNoAccount)
                  throw new InvalidOperationException($"no account is set up for Sharepoint.");
               if (account == null)
                  throw new InvalidOperationException($"none of the account(s) set up for Sharepoint could access the file.");

               using (var stream = await client.DownloadDriveItem(account, FileLocation))
               {
                  path = System.IO.Path.GetTempPath() + Guid.NewGuid().ToString() + Filename;
                  using (var fs = new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                  {
                     stream.CopyTo(fs);
                  }
               }
            }
            else if (linkedDocumentFromDesktop)
            {
               MSGraphClient client = MSGraphManager.GetClient(CreatedByUser.ID, context ?? TContext.Current);
               var (account, ErrorNoAccount) = await MSGraphHelper.FindSharepointAccountToAccessDriveItem(client, FileLocation);
               if (ErrorNoAccount)
                  throw new InvalidOperationException($"no account is set up for Sharepoint.");
               if (account == null)
                  throw new InvalidOperationException($"none of the account(s) set up for Sharepoint could access the file.");
               // The lowercased extension picks the Office program that receives the WebDAV URL as
               // its argument. Any other type falls back to opening the SharePoint URL itself.
               var extension = System.IO.Path.GetExtension(Filename).ToLower();

               var url = await client.GetDriveItemWebDavURL(account, FileLocation);

               switch (extension)
               {
                  case ".doc":
                  case ".dot":
                  case ".docx":
                  case ".docm":
                  case ".dotx":
                  case ".dotm":
                     path = "word.exe";
                     processArguments = url;
                     break;

                  case ".xls":
                  case ".xlt":
                  case ".xlsx":
                  case ".xlsm":
                  case ".xlsb":
                  case ".xltx":
                  case ".xltm":
                     path = "excel.exe";
                     processArguments = url;
                     break;

                  case ".ppt":
                  case ".pot":
                  case ".pptx":
                  case ".pptm":
                  case ".potx":
                  case ".potm":
                  case ".pps":
                  case ".ppsm":
                  case ".ppsx":
                     path = "powerpnt.exe";
                     processArguments = url;
                     break;

                  case ".pub":
                     path = "mspub.exe";
                     processArguments = url;
                     break;

                  default:
                     path = FileLocation;
                     break;
               }
            }
            else
            {
               // Without either flag, the URL is opened as is.
               path = FileLocation;
            }
         }
         else
         {
            if (FileLocation.EndsWith("\\"))
               path = FileLocation + Filename;
            else
               path = FileLocation + "\\" + Filename;
         }
         System.Diagnostics.Process.Start(path, processArguments);
      }

      public static string AllColumnsExceptData
      {
         get
         {
            // Built once and kept in a static field. Every column except Data (compared
            // case-insensitively) is bracketed and joined with commas, and the trailing comma and
            // space are trimmed. For example, columns ID, Data, Filename give [ID], [Filename].
            if (_AllColumnsExceptData == null)
            {
               string[] AllDBColumns = Sql.GetListOfColumns(DatabaseTableName);
               foreach (string columnName in AllDBColumns)
               {
                  if (columnName.ToLower() != "data")
                  {
                     _AllColumnsExceptData += String.Format("[{0}], ", columnName);
                  }
               }
               if (_AllColumnsExceptData.EndsWith(", "))
                  _AllColumnsExceptData = _AllColumnsExceptData.Substring(0, _AllColumnsExceptData.Length - 2);
            }
            return _AllColumnsExceptData;
         }
      }
      #endregion
      #region OtherStaticMethods___________________________________________________

      public static float EmbeddedDocumentsGB()
      {
         // Sizes are widened to long before summing, so totals past the int range do not overflow,
         // then divided by 1024 three times; 3,221,225,472 bytes gives 3.0.
         return GetListOfBiggest().Sum(x => Convert.ToInt64(x.EmbeddedFileSize))/1024.0f/1024.0f/1024.0f;
      }

      public static List<TDocument> GetListOfBiggest()
      {
         // Selects every column but Data, so sizes come from EmbeddedFileSize without loading any
         // blob. The sort is ascending, so the largest document comes last.
         var x = GetList(Sql.Format("select {0} from {1} where [EmbeddedFileSize] > 0 ", AllColumnsExceptData, DatabaseTableName), null, false);
         x.Sort((TDocument a, TDocument b) => { return (a.EmbeddedFileSize.CompareTo(b.EmbeddedFileSize)); });
         return x;
      }

      public static List<TDocument> GetList(int foreignID, string foreignTable)
      {
         return GetList(foreignID, foreignTable, null);
      }
      public static List<TDocument> GetList(int foreignID, string foreignTable, TBase parentObject)
      {
         string sql;
         // Address-linked documents are matched on foreignGrouping rather than foreignID, so they
         // follow the address grouping instead of one version's ID.
         if (foreignTable == TAddress.DatabaseTableName)
         {
            sql = Sql.Format("select * from {0} where foreignGrouping={1} and foreignTable='{2}'  {!dad}", DatabaseTableName, foreignID, foreignTable);
         }
         else
         {
            sql = Sql.Format("select * from {0} where foreignID={1} and foreignTable='{2}'  {!dad}", DatabaseTableName, foreignID, foreignTable);
         }
         // Loads full rows, including the Data blob.
         return GetList(sql, parentObject, true);
      }

      public static List<TDocument> GetList(int foreignID, string foreignTable, TBase parentObject, bool loadDataColumn)
      {
         string sql;
         string columnNames = "*";
         // Without the blob, the query uses the explicit column list; this is why LoadDataSpecific
         // must not read the Data column in that mode.
         if (!loadDataColumn) columnNames = AllColumnsExceptData;
         if (foreignTable == TAddress.DatabaseTableName)
         {
            sql = Sql.Format("select {3} from {0} where foreignGrouping={1} and foreignTable='{2}' ", DatabaseTableName, foreignID, foreignTable, columnNames);
         }
         else
         {
            sql = Sql.Format("select {3} from {0} where foreignID={1} and foreignTable='{2}' ", DatabaseTableName, foreignID, foreignTable, columnNames);
         }
         return GetList(sql, parentObject, loadDataColumn);
      }

      public static List<TDocument> GetArchivedList()
      {
         // Returns archived, deleted or draft rows, loaded in lazy mode even though the query
         // selects Data.
         string sql = Sql.Format("select * from {0} where (archived=1 or deleted = 1 or __draft =1) ", DatabaseTableName);
         return GetList(sql, null, false);
      }
      public static List<TDocument> GetList(string sqlText, TBase parentObject, bool loadDataColumn)
      {
         TDocument listItem = new TDocument();
         List<TDocument> resultList = new List<TDocument>();
         DbContainer db = new DbContainer();
         // -1 means no row limit, so every row the query returns is read.
         int numRecsToRead = -1;
         try
         {
            db = GetListStart(sqlText);
            if (db.dataReader == null)
               return resultList;
            int recsRead = 0;
            while (db.dataReader.Read())
            {
               recsRead++;
               listItem = new TDocument();
               // Set before LoadData so that LoadDataSpecific knows whether to read Data.
               // parentObject is attached to each item loaded.
               listItem.LoadDataColumn = loadDataColumn;
               listItem.LoadData(db.dataReader, false);
               listItem.ParentObject = parentObject;
               resultList.Add(listItem);
               if (numRecsToRead >= 0 && recsRead >= numRecsToRead)
               {
                  break;
               }
            }
         }
         finally
         {
            // Runs even on the early return or an exception, so the container from GetListStart
            // always reaches GetListEnd.
            GetListEnd(db);
         }
         return resultList;
      }

      public static List<TDocument> GetListQueued(int queuedJobID, int originalJobID, string originatorGUID)
      {
         string sql;
         // Matches documents queued against either the queued job or the original job. When an
         // originator GUID is given, it also filters on OriginatorDBGUID.
         if (string.IsNullOrEmpty(originatorGUID))
            sql = Sql.Format("select * from {0} where (ForeignID = {1} OR ForeignID = {2}) and ForeignTable = '[Job]' and Queued = {true} {!deleted} {!draft} {!archived}", DatabaseTableName, queuedJobID, originalJobID);
         else
            sql = Sql.Format("select * from {0} where (ForeignID = {1} OR ForeignID = {2}) and ForeignTable = '[Job]' and Queued = {true} AND OriginatorDBGUID = '{3}' {!deleted} {!draft} {!archived}", DatabaseTableName, queuedJobID, originalJobID, originatorGUID);
         return GetList<TDocument>(sql);
      }
      #endregion
      #region FileSpecificCode___________________________________________________

      protected override eDeleteMethod DeleteMethod()
      {
         return eDeleteMethod.Archive;
      }
      protected override void UpdateSpecific(bool isDraft, int previousID)
      {
         ArrayList updateValues = new ArrayList();
         int localVersionNumber = VersionNumber;
         // Writes only when something changed or a draft is being saved; otherwise ID and
         // VersionNumber stay as they were.
         if (SomethingChanged || isDraft)
         {
            updateValues.Add(new columnInfo("ForeignID", ForeignID));
            updateValues.Add(new columnInfo("ForeignTable", ForeignTable));
            updateValues.Add(new columnInfo("ForeignGrouping", ForeignGrouping));
            updateValues.Add(new columnInfo("Filename", Filename));
            updateValues.Add(new columnInfo("FileLocation", FileLocation));
            updateValues.Add(new columnInfo("Description", Description));
            updateValues.Add(new columnInfo("Description_Formatted", Description_Formatted));
            // In lazy mode the Data and EmbeddedFileSize columns are left out, so saving a
            // document read without its blob keeps the stored blob and size. When Data is loaded
            // but null, the size is written as 0.
            if (LoadDataColumn)
            {
               updateValues.Add(new columnInfo("Data", Data));
               updateValues.Add(new columnInfo("EmbeddedFileSize", (Data != null) ? Data.Length : 0));
            }
            updateValues.Add(new columnInfo("IsDefault", IsDefault));
            updateValues.Add(new columnInfo("IsFolder", IsFolder));
            updateValues.Add(new columnInfo("DeletedFromFTP", DeletedFromFTP));
            updateValues.Add(new columnInfo("DocumentRef", DocumentRef));
            updateValues.Add(new columnInfo("AvailableInRemote", AvailableInRemote));
            updateValues.Add(new columnInfo("DocumentType", DocumentType));
            updateValues.Add(new columnInfo("CloudStorageStatus", CloudStorageStatus));
            updateValues.Add(new columnInfo("CloudStorageOrigin", CloudStorageOrigin));
            updateValues.Add(new columnInfo("StatusClassificationID", StatusClassificationID));
            updateValues.Add(new columnInfo("IncludeInPrint", IncludeInPrint));
            // DoUpdate returns the record's ID and updates the version number through the ref
            // argument, which is then copied back.
            ID = DoUpdate(updateValues, ref localVersionNumber, isDraft);
            VersionNumber = localVersionNumber;
         }
      }

      protected override void LoadDataSpecific(DbDataReader dr)
      {
         try
         {
            _ForeignID = AssignValue(_ForeignID, dr["ForeignID"]);
            _ForeignGrouping = AssignValue(_ForeignGrouping, dr["ForeignGrouping"]);
            _ForeignTable = AssignValue(_ForeignTable, dr["ForeignTable"]);
            _Filename = AssignValue(_Filename, dr["Filename"]);
            _FileLocation = AssignValue(_FileLocation, dr["FileLocation"]);
            _Description = AssignValue(_Description, dr["Description"]);
            _Description_Formatted = AssignValue(_Description_Formatted, dr["Description_Formatted"]);
            // The Data column is read only when LoadDataColumn is true; queries built from
            // AllColumnsExceptData do not contain it, and reading it would throw.
            if (LoadDataColumn)
               _Data = AssignValue(_Data, dr["Data"]);
            else _Data = null;
            _EmbeddedFileSize = AssignValue(_EmbeddedFileSize, dr["EmbeddedFileSize"]);
            _IsDefault = AssignValue(_IsDefault, dr["IsDefault"]);
            _IsFolder = AssignValue(_IsFolder, dr["IsFolder"]);
            _DeletedFromFTP = AssignValue(_DeletedFromFTP, dr["DeletedFromFTP"]);
            _DocumentRef = AssignValue(_DocumentRef, dr["DocumentRef"]);
            _AvailableInRemote = AssignValue(_AvailableInRemote, dr["AvailableInRemote"]);
            // Enums are read as integers and cast back, which relies on the member order of the
            // enum declarations.
            _DocumentType = (eDocumentType)AssignValue((int)_DocumentType, dr["DocumentType"]);
            _CloudStorageStatus = (eCloudStorageStatus)AssignValue((int)_CloudStorageStatus, dr["CloudStorageStatus"]);
            _CloudStorageOrigin = (eCloudStorageOrigin)AssignValue((int)_CloudStorageOrigin, dr["CloudStorageOrigin"]);
            _StatusClassificationID = AssignValue(_StatusClassificationID, dr["StatusClassificationID"]);
            _IncludeInPrint = AssignValue(_IncludeInPrint, dr["IncludeInPrint"]);
         }
         catch (IndexOutOfRangeException e)
         {
            // A missing column ends the load at that column and is reported through
            // MissingColumnError; fields after it keep their earlier values.
            MissingColumnError(DatabaseTableName, e.Message);
         }
      }
      #endregion
      #region IRemoteCustomerIsolation___________________________________________________

      public bool RemoteCustomerIsolationAllow(int companyID)
      {
         // A remote customer may see the document only when its parent belongs to that company. A
         // company parent must be the company itself; jobs, invoices, service incidents, quotes,
         // contracts and equipment are loaded, archived ones included, and their CompanyID is
         // compared. For example, a document on job 42 whose CompanyID is 7 is allowed for company
         // 7 only. A parent that cannot be found, a ForeignID of 0 or less, and any other table
         // all give false.
         if (ForeignID > 0)
         {
            if (ForeignTable == TCompany.DatabaseTableName)
               return companyID == this.ForeignID;
            if (ForeignTable == TJob.DatabaseTableName)
            {
               try
               {
                  TJob job = new TJob(this.ForeignID, eReadOptions.Archived);
                  return job.CompanyID == companyID;
               }
               catch (RecordNotFoundException) { }
            }
            if (ForeignTable == TInvoice.DatabaseTableName)
            {
               try
               {
                  TInvoice invoice = new TInvoice(this.ForeignID, eReadOptions.Archived);
                  return invoice.CompanyID == companyID;
               }
               catch (RecordNotFoundException) { }
            }
            if (ForeignTable == TServiceIncident.DatabaseTableName)
            {
               try
               {
                  TServiceIncident tsi = new TServiceIncident(this.ForeignID, eReadOptions.Archived);
                  return tsi.CompanyID == companyID;
               }
               catch (RecordNotFoundException) { }
            }
            if (ForeignTable == TQuote.DatabaseTableName)
            {
               try
               {
                  TQuote quote = new TQuote(this.ForeignID, eReadOptions.Archived);
                  return quote.CompanyID == companyID;
               }
               catch (RecordNotFoundException) { }
            }
            if (ForeignTable == TContract.DatabaseTableName)
            {
               try
               {
                  TContract contract = new TContract(this.ForeignID, eReadOptions.Archived);
                  return contract.CompanyID == companyID;
               }
               catch (RecordNotFoundException) { }
            }
            if (ForeignTable == TAddress.DatabaseTableName)
            {
               try
               {
                  // The address is resolved from its grouping to the current version and is
                  // allowed only when it belongs directly to the company; an address owned by any
                  // other kind of record gives false.
                  TAddress address = new TAddress(TBase.GetCurrentVersionIDFromGrouping(ForeignTable, ForeignGrouping), eReadOptions.Archived);
                  if (address.ForeignTable == TCompany.DatabaseTableName)
                     return address.ForeignID == companyID;
               }
               catch (RecordNotFoundException) { }
            }
            if (ForeignTable == TEquipment.DatabaseTableName)
            {
               try
               {
                  TEquipment equipment = new TEquipment(this.ForeignID, eReadOptions.Archived);
                  return equipment.CompanyID == companyID;
               }
               catch (RecordNotFoundException) { }
            }
         }
         return false;
      }


      public bool RemoteSiteIsolationAllow(IEnumerable<int> siteGroupings)
      {
         // Hands the site check to the parent. A company address decides for itself, and any other
         // parent type is found in ObjectMetadata by table name and then loaded.
         if (ForeignID > 0)
         {
            if (ForeignTable == TAddress.DatabaseTableName)
            {
               try
               {
                  TAddress address = new TAddress(TBase.GetCurrentVersionIDFromGrouping(ForeignTable, ForeignGrouping),
                     eReadOptions.Archived);
                  if (address.ForeignTable == TCompany.DatabaseTableName)
                     return address.RemoteSiteIsolationAllow(siteGroupings);
               }
               catch (RecordNotFoundException) { }
            }
            else
            {
               // Find the appropriate pair in ObjectMetadata.
               var objectMetadata = TConst.ObjectMetadata.Where(md => md.Value.DatabaseTable == ForeignTable)
                  .Select(p => (KeyValuePair<Type, TConst.ObjectDescription>?)p).FirstOrDefault();

               // The cast to a nullable pair makes FirstOrDefault return null when no metadata
               // entry uses this table, instead of a default pair with a null key.
               if (objectMetadata != null)
               {
                  var type = objectMetadata.Value.Key;

                  // A null result, or a parent that does not implement IRemoteSiteIsolation, fails
                  // the pattern test and falls through to false.
                  if (Garrora.Utilities.TBaseHelpers.GetTBaseItem(type, ForeignID, eReadOptions.Archived) is Garrora.Interfaces.IRemoteSiteIsolation
                     foreignItem)
                  {
                     return foreignItem.RemoteSiteIsolationAllow(siteGroupings);
                  }
               }
            }
         }
         return false;
      }

      #endregion
      //------------------
   }
}
