/*
 * Creates document records for an object that holds documents and, when the options ask for it,
 * uploads their content to Microsoft 365 storage through Microsoft Graph. A caller builds the
 * model with options, the owning object and a data flag, chains the Set...Action methods to plug
 * in UI hooks, then calls AddDocument for a new path or stream, or ConvertDocumentToCloudStorage
 * for an existing database or linked document. Both paths pick a destination account, drive,
 * folder and permissions. They then build an upload closure with GetUploadFunction and either
 * queue it under a "Document.<id>" key or run it at once. The closure reads the model's fields
 * when it runs, so those fields must not change between building it and its run.
 */
using Garrora.Data;
using Garrora.MSGraph;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Graph;
using static Garrora.MSGraph.MSGraphManager;
using static Garrora.TConst;

namespace Garrora.Documents
{
    public class DocumentUploadModel
    {
        /// <summary>
        /// Destination account, drive and folder: filled from settings, by the browse or picker
        /// hooks (which receive this model), or by the caller, and read by the upload closure when
        /// it runs.
        /// </summary>
        public Microsoft.Identity.Client.IAccount Account365 { get; set; }
        public Microsoft.Graph.Drive Drive365 { get; set; }
        public DriveItem Folder365 { get; set; }
        /// <summary>
        /// Picks database storage (true) over linking or uploading; set again on each AddDocument
        /// call.
        /// </summary>
        private bool AddToDb { get; set; } // or via 365
        /// <summary>
        /// Replaced with the shared NOT_USED preset when null at AddDocument;
        /// ConvertDocumentToCloudStorage dereferences it without that check, so it must be non-null
        /// there.
        /// </summary>
        public AddVia365Options V365Options { get; private set; }
        public CloudStoragePermissions Permissions365 { get; set; }
        /// <summary>
        /// Owner the new record is attached to; when it is a TBase it is also locked, marked
        /// changed and used for the record's foreign key.
        /// </summary>
        public IHasDocuments ObjectWithDocuments { get; private set; }
        /// <summary>
        /// Chooses which of the owner's lists a new record joins: the one with data or the one
        /// without.
        /// </summary>
        public bool LoadData { get; private set; }

        /// <summary>
        /// Path as the caller gave it; a non-empty value makes the upload closure read from
        /// FileNameFinal instead of Buffer.
        /// </summary>
        private string FileName { get; set; }
        /// <summary>
        /// Path actually used: the UNC form when the mapped drive setting is on, the raw path when
        /// that directory cannot be seen, or the trimmed URL for an existing item.
        /// </summary>
        public string FileNameFinal { get; private set; }
        /// <summary>
        /// Caller's stream; its content is copied into Buffer, and the stream itself is not
        /// disposed in this code.
        /// </summary>
        private MemoryStream Stream { get; set; }
        /// <summary>
        /// Name given to stream or database content when uploaded; unused when FileName is set.
        /// </summary>
        private string StreamFileName { get; set; }

        /// <summary>
        /// Bytes uploaded when there is no file path; disposed by the closure after upload and by
        /// the error handlers, and AddDocument creates a fresh one on each call.
        /// </summary>
        private MemoryStream Buffer { get; set; }
        /// <summary>
        /// Ties the closure's progress reports to the queued or notified upload with the same key.
        /// </summary>
        private string ManagerKey { get; set; }


        /// <summary>
        /// Optional UI hooks, each invoked with ?. so an unset hook is skipped. For the two Func
        /// hooks an unset hook yields null, which does not equal false, so the flow goes on as if
        /// the user confirmed.
        /// </summary>
        private Action<string, string> FileNotFoundAction { get; set; }
        private Func<DocumentUploadModel, List<MSGraphFolderDetails>, bool> BrowseFolderAction { get; set; }
        private Func<DocumentUploadModel, bool> CloudStoragePickerAction { get; set; }
        private Action<DocumentUploadModel, string> UploadExceptionAction { get; set; }
        private Action<string, bool> UiAlertAction { get; set; }
        private Action<DocumentUploadModel> UpdateDatasourceAction { get; set; }

        public DocumentUploadModel(AddVia365Options v365options, IHasDocuments objectWithDocuments, bool loadData)
        {
            V365Options = v365options;
            ObjectWithDocuments = objectWithDocuments;
            LoadData = loadData;
        }
        /// <summary>
        /// Each setter returns this so the hooks can be chained after the constructor.
        /// </summary>
        public DocumentUploadModel SetFileNotFoundAction(Action<string, string> fileNotFoundAction)
        {
            FileNotFoundAction = fileNotFoundAction;
            return this;
        }
        public DocumentUploadModel SetBrowseFolderAction(Func<DocumentUploadModel, List<MSGraphFolderDetails>, bool> browseFolderAction)
        {
            BrowseFolderAction = browseFolderAction;
            return this;
        }
        public DocumentUploadModel SetCloudStoragePickerAction(Func<DocumentUploadModel, bool> cloudStoragePickerAction)
        {
            CloudStoragePickerAction = cloudStoragePickerAction;
            return this;
        }
        public DocumentUploadModel SetUploadExceptionAction(Action<DocumentUploadModel, string> uploadExceptionAction)
        {
            UploadExceptionAction = uploadExceptionAction;
            return this;
        }
        public DocumentUploadModel SetUiAlertAction(Action<string, bool> uiAlertAction)
        {
            UiAlertAction = uiAlertAction;
            return this;
        }
        public DocumentUploadModel SetUpdateDatasourceAction(Action<DocumentUploadModel> updateDatasourceAction)
        {
            UpdateDatasourceAction = updateDatasourceAction;
            return this;
        }

        /// <summary>
        /// Moves an existing database or linked document into cloud storage. Argument checks throw
        /// for a null, already cloud, location-less linked, data-less database or folder document
        /// before any state changes. Returns false when the user cancels the destination or setting
        /// up the upload throws; classicMode queues the upload, otherwise it runs before returning.
        /// </summary>
        public async Task<bool> ConvertDocumentToCloudStorage(TDocument doc, bool classicMode = true, int? uploadId = null)
        {
            if (doc == null)
            {
                throw new ArgumentNullException("Document is null");
            }
            if (doc.DocumentType == TDocument.eDocumentType.CloudStorage)
            {
                throw new ArgumentException("Document is already a cloud storage document.");
            }
            if (doc.DocumentType == TDocument.eDocumentType.Local && string.IsNullOrEmpty(doc.FileLocation))
            {
                throw new ArgumentException("Linked document has an empty or null file location.");
            }
            if (doc.DocumentType == TDocument.eDocumentType.Database && !doc.FileStoredInDatabase)
            {
                throw new ArgumentException("Database document does not contain data.");
            }
            if (doc.IsFolder)
            {
                throw new NotImplementedException("Folder conversion not implemented yet.");
            }

            // Stays true unless the outer catch runs; a failed immediate upload is reported to
            // listeners but leaves it true.
            bool success = true;
            TDocument.eCloudStorageOrigin newOrigin;
            // Origin written on success: an item first uploaded by this code keeps its origin,
            // others record whether they came from the database or a linked file.
            if (doc.CloudStorageOrigin == TDocument.eCloudStorageOrigin.UploadedViaGarroraJobs)
            {
                newOrigin = doc.CloudStorageOrigin;
            }
            else if (doc.DocumentType == TDocument.eDocumentType.Database)
            {
                newOrigin = TDocument.eCloudStorageOrigin.MigratedFromDatabase;
            }
            else
            {
                newOrigin = TDocument.eCloudStorageOrigin.MigratedFromLinkedFile;
            }

            // get data
            if (doc.DocumentType == TDocument.eDocumentType.Database)
            {
                // read just this docs data
                if (doc.LoadDataColumn)
                {
                    // already loaded
                    Buffer = new MemoryStream(doc.Data);
                }
                else
                {
                    // lazy load
                    Buffer = new MemoryStream(doc.Data_Lazy);
                }

                // Database content is uploaded from Buffer under the record's own file name; the
                // closure takes the Buffer branch only when FileName is empty.
                StreamFileName = doc.Filename;
            }
            else
            {
                // linked file
                Buffer = new MemoryStream();
                // Linked document: the closure reads the file from its path, so Buffer stays
                // empty.
                FileName = Path.Combine(doc.FileLocation, doc.Filename);
                // With SaveDocumentsUsingMappedDrive on, the combined path is turned into its UNC
                // form; with it off the combined path is used unchanged.
                FileNameFinal = Settings.General.SaveDocumentsUsingMappedDrive ? UNC.GetUNCPathFromNetworkPath(FileName) : FileName;
                // If the directory of the chosen form cannot be seen, the hook gets both forms and
                // the raw path is tried instead.
                if (!System.IO.Directory.Exists(Path.GetDirectoryName(FileNameFinal)))
                {
                    FileNotFoundAction?.Invoke(FileNameFinal, FileName);
                    FileNameFinal = FileName; // may be a lost cause, but no harm trying
                }
            }

            // Stays null unless a destination branch creates it; the try block below creates one
            // when needed.
            MSGraphClient client = null;

            // pick destination
            if (V365Options.use365defaultUploadAccountAndLocation)
            {
                // Default destination: drive, folder, account and permissions all come from the
                // MSGraph settings, and no hook is consulted.
                client = MSGraphManager.GetClient(TContext.Current.UserInfo.UserID, TContext.Current);
                Drive365 = new Microsoft.Graph.Drive() { Id = Settings.MSGraph.DefaultCloudStorageDriveID };
                Account365 = await client.GetAccountFromUsername(Settings.MSGraph.DefaultCloudStorageAccount);
                Folder365 = new DriveItem() { Id = Settings.MSGraph.DefaultCloudStorageFolderID };
                Permissions365 = Settings.MSGraph.DefaultCloudStoragePermissions;
            }
            else if (V365Options.altFoldersToBrowseFrom != null)
            {
                // Each alternative folder's account name is resolved in turn, so Account365 ends
                // up holding the last one; the browse hook receives this model and the list and
                // may set the destination fields.
                client = MSGraphManager.GetClient(TContext.Current.UserInfo.UserID, TContext.Current);

                List<MSGraphFolderDetails> altFolderDetails = new List<MSGraphFolderDetails>();
                foreach (var altFolder in V365Options.altFoldersToBrowseFrom)
                {
                    this.Account365 = await client.GetAccountFromUsername(altFolder.Account);
                    altFolderDetails.Add(new MSGraphFolderDetails { Account = this.Account365, DriveID = altFolder.DriveID, FolderID = altFolder.FolderID });
                }

                // Only an explicit false cancels; an unset hook yields null and the conversion
                // goes on with the fields as they are.
                if (BrowseFolderAction?.Invoke(this, altFolderDetails) == false)
                {
                    // user cancelled
                    return false;
                }
            }
            else if (CloudStoragePickerAction?.Invoke(this) == false)
            {
                // user cancelled
                return false;
            }

            // Example: document ID 42 gives "Document.42", used for queue registration, progress
            // reports and listener notifications.
            var managerKey = "Document." + doc.ID.ToString();
            this.ManagerKey = managerKey;

            try
            {

                TContext.TContextInfo context = TContext.Current;
                // Reuses the client from destination picking, or creates one when the picker path
                // did not.
                client = client ?? MSGraphManager.GetClient(TContext.Current.UserInfo.UserID, TContext.Current);
                string actionDescription = "Sharepoint upload (tbc)";
                // The audit model is created before the upload and written or deleted in the
                // closure's finally block.
                var auditModel = MSGraphAudit.CreatePlaceholderModel(context, actionDescription, TContext.Current.UserInfo.User.DisplayName, Account365?.Username, client.SessionID, doc);
                // Passing true with newOrigin makes the closure re-read the record after upload
                // and switch it to cloud storage with that origin.
                var uploadFunction = GetUploadFunction(client, doc.ID, this.ObjectWithDocuments.CloudStorageFolderPath, auditModel, context, true, newOrigin);

                Tuple<string, string> result = null;

                // Details handed to listeners in immediate mode; these carry UploadId, while the
                // queued details below carry none.
                var taskDetails = new CloudStorageTaskDetails
                {
                    UploadId = uploadId,
                    Account = this.Account365,
                    Client = client,
                    Drive = this.Drive365,
                    Folder = this.Folder365,
                    Permissions = this.Permissions365,
                    Filename = doc.Filename,
                    ParentDatabaseTable = ObjectWithDocuments is TBase ? (ObjectWithDocuments as TBase).DatabaseTable : null,
                    ParentDatabaseID = ObjectWithDocuments is TBase ? (ObjectWithDocuments as TBase).ID : (int?)null,
                    IsConversion = true,
                    ConversionNewOrigin = newOrigin
                };

                // Queued mode: the closure runs later under managerKey, using the model's fields
                // as they are at that time.
                if (classicMode)
                {
                    //  cloud task queue
                    MSGraphManager.RegisterCloudStorageUpload(managerKey, uploadFunction,
                        new CloudStorageTaskDetails
                        {
                            Account = this.Account365,
                            Client = client,
                            Drive = this.Drive365,
                            Folder = this.Folder365,
                            Permissions = this.Permissions365,
                            Filename = doc.Filename,
                            ParentDatabaseTable = ObjectWithDocuments is TBase ? (ObjectWithDocuments as TBase).DatabaseTable : null,
                            ParentDatabaseID = ObjectWithDocuments is TBase ? (ObjectWithDocuments as TBase).ID : (int?)null,
                            IsConversion = true,
                            ConversionNewOrigin = newOrigin
                        });
                }
                else
                {
                    // upload now
                    try
                    {
                        // The record is saved before the upload, because the closure reloads it by
                        // ID to write the URL.
                        doc.Update();
                        result = await uploadFunction();
                    }
                    catch (Exception ex)
                    {
                        // An upload failure is traced and passed to listeners with the task
                        // details but not rethrown, so result stays null and no completion is
                        // sent.
                        Trace.WriteLine("DocumentUploadModel.AddDocument general catch", "MSG-upload-thread");
                        NotifyListenersMSGraphUploadFailed(managerKey, ex, taskDetails);
                    }

                    if (result != null)
                    {
                        NotifyListenersMSGraphUploadCompleted(managerKey, result, taskDetails);
                    }
                }
            }
            catch (Exception ex)
            {
                // Setup failures (client, audit, closure or queue registration) free the buffer,
                // report the message through the hook and make the method return false.
                Trace.WriteLine("DocumentUploadModel Buffer.Dispose() A", "MSG-upload-thread");
                Buffer.Dispose();
                UploadExceptionAction?.Invoke(this, ex.Message);
                success = false;
            }
            return success;
        }





        /// <summary>
        /// Adds a document from a file path; the stream and its name are passed as null.
        /// </summary>
        public async Task AddDocument(bool addToDb, string fileName, bool classicMode)
        {
            await AddDocument(addToDb, fileName, null, null, classicMode);
        }

        /// <summary>
        /// Adds a document from an in-memory stream and the name it should carry; uploadId and
        /// fileDescription pass straight through.
        /// </summary>
        public async Task AddDocument(bool addToDb, MemoryStream stream, string streamFilename, bool classicMode, int? uploadId = null, string fileDescription = null)
        {
            await AddDocument(addToDb, null, stream, streamFilename, classicMode, uploadId, fileDescription);
        }

        /// <summary>
        /// Builds the record, attaches it to the owner and, for cloud documents, picks a
        /// destination and uploads. A non-empty path wins; otherwise both stream and name must be
        /// given. Errors do not reach the caller: they end in the UI alert hook or the upload
        /// exception hook.
        /// </summary>
        private async Task AddDocument(bool addToDb, string fileName, MemoryStream stream, string streamFilename, bool classicMode, int? uploadId = null, string fileDescription = null)
        {
            this.FileName = fileName;
            this.Stream = stream;
            this.StreamFileName = streamFilename;
            this.AddToDb = addToDb;

            // A null option set falls back to the NOT_USED preset: database or plain linked
            // storage, with no upload.
            if (this.V365Options == null)
            {
                V365Options = AddVia365Options.NOT_USED;
            }

            // Fresh buffer for each call, since an earlier upload or error handler may have
            // disposed the previous one.
            Buffer = new MemoryStream();
            
            try
            {
                // A TBase owner must be locked first; if Lock(false) fails, nothing is added and
                // no alert is raised.
                if (!(ObjectWithDocuments is TBase) || ((TBase)ObjectWithDocuments).Lock(false))
                {
                    if (ObjectWithDocuments is TBase)
                    {
                        ((TBase)ObjectWithDocuments).SomethingChanged = true;
                    }

                    TDocument doc;

                    // get data
                    if (!string.IsNullOrEmpty(FileName))
                    {
                        // linked

                        if (AddToDb)
                        {
                            FileNameFinal = FileName;
                            // Database storage from a path keeps the path as given, without the
                            // mapped drive lookup.
                            doc = new TDocument(Path.GetDirectoryName(FileNameFinal), Path.GetFileName(FileNameFinal), AddToDb);
                        }
                        else if (V365Options.treatFilenameAsExistingSharepointUrl)
                        {
                            // Existing SharePoint item: the path is a URL, null characters are
                            // trimmed from both ends, and building a Uri makes a malformed URL
                            // throw into the general alert below.
                            FileNameFinal = FileName.Trim('\0');
                            var uri = new Uri(FileNameFinal);
                            // The record stores the URL with the configured item name; no upload
                            // follows in this case.
                            doc = new TDocument(FileNameFinal, V365Options.existingSharepointDriveItemName, AddToDb);
                        }
                        else
                        {
                            // Same mapped drive and fallback handling as in
                            // ConvertDocumentToCloudStorage.
                            FileNameFinal = Settings.General.SaveDocumentsUsingMappedDrive ? UNC.GetUNCPathFromNetworkPath(FileName) : FileName;
                            if (!System.IO.Directory.Exists(Path.GetDirectoryName(FileNameFinal)))
                            {
                                FileNotFoundAction?.Invoke(FileNameFinal, FileName);
                                FileNameFinal = FileName; // may be a lost cause, but no harm trying
                            }
                            doc = new TDocument(Path.GetDirectoryName(FileNameFinal), Path.GetFileName(FileNameFinal), AddToDb);
                        }
                    }
                    else if(Stream!=null && !string.IsNullOrEmpty(StreamFileName))
                    {
                        // stream

                        if (!AddToDb && !V365Options.via365FilesIfNotAddingToDB)
                        {
                            // A stream has no path to link to, so it must be stored in the
                            // database or uploaded.
                            throw new ArgumentException("Memory stream must be adding to DB or via 365.");
                        }

                        // MemoryStream.WriteTo copies the whole content whatever the stream's
                        // position, so callers need not rewind it.
                        Stream.WriteTo(Buffer);

                        doc = new TDocument();
                        if (AddToDb)
                        {
                            // Database storage keeps the bytes on the record, so the buffer is
                            // released straight away.
                            doc.Data = Buffer.ToArray();
                            Trace.WriteLine("DocumentUploadModel Buffer.Dispose() F", "MSG-upload-thread");
                            Buffer.Dispose();
                        }
                        doc.Filename = StreamFileName;
                        // The stream record is added here, before the owner and type fields below
                        // are filled in.
                        doc.Add();
                    }
                    else
                    {
                        // Reached when the path is empty and either the stream or its name is
                        // missing.
                        throw new ArgumentException("Either file path or memory stream & name must be provided.");
                    }


                    MSGraphClient client = null;

                    // A destination is only chosen for a real upload: not database storage, cloud
                    // storage wanted, and not an existing URL.
                    if (!AddToDb && V365Options.via365FilesIfNotAddingToDB && !V365Options.treatFilenameAsExistingSharepointUrl)
                    {
                        // pick destination if needed
                        if (V365Options.use365defaultUploadAccountAndLocation)
                        {
                            // Default destination comes entirely from settings, as in the
                            // conversion.
                            client = MSGraphManager.GetClient(TContext.Current.UserInfo.UserID, TContext.Current);
                            Drive365 = new Microsoft.Graph.Drive() { Id = Settings.MSGraph.DefaultCloudStorageDriveID };
                            Account365 = await client.GetAccountFromUsername(Settings.MSGraph.DefaultCloudStorageAccount);
                            Folder365 = new DriveItem() { Id = Settings.MSGraph.DefaultCloudStorageFolderID };
                            Permissions365 = Settings.MSGraph.DefaultCloudStoragePermissions;
                        }
                        else if (V365Options.altFoldersToBrowseFrom != null)
                        {
                            client = MSGraphManager.GetClient(TContext.Current.UserInfo.UserID, TContext.Current);

                            List<MSGraphFolderDetails> altFolderDetails = new List<MSGraphFolderDetails>();
                            foreach (var altFolder in V365Options.altFoldersToBrowseFrom)
                            {
                                this.Account365 = await client.GetAccountFromUsername(altFolder.Account);

                                altFolderDetails.Add(new MSGraphFolderDetails { Account = this.Account365, DriveID = altFolder.DriveID, FolderID = altFolder.FolderID });
                            }

                            // Cancelling returns before the record is linked to the owner, joins
                            // its lists or is uploaded.
                            if (BrowseFolderAction?.Invoke(this, altFolderDetails) == false)
                            {
                                // user cancelled
                                return;
                            }
                        }
                        else if (CloudStoragePickerAction?.Invoke(this) == false)
                        {
                            // user cancelled
                            return;
                        }
                    }

                    // Links the record to the owner's table and ID; TAddress owners also pass
                    // their grouping.
                    if (ObjectWithDocuments is TBase)
                    {
                        doc.ForeignID = ((TBase)ObjectWithDocuments).ID;
                        doc.ForeignTable = ((TBase)ObjectWithDocuments)._databaseTableName;
                        doc.ParentObject = ObjectWithDocuments as TBase;
                    }
                    if (ObjectWithDocuments is TAddress)
                    {
                        doc.ForeignGrouping = ((TAddress)ObjectWithDocuments).Grouping;
                    }
                    // Description, type and status follow three cases: database, plain link, or
                    // cloud.
                    if (AddToDb)
                    {
                        doc.Description = "Embedded document";
                        doc.DocumentType = TDocument.eDocumentType.Database;
                        doc.CloudStorageStatus = TDocument.eCloudStorageStatus.NotApplicable;
                    }
                    else if (!V365Options.via365FilesIfNotAddingToDB)
                    {
                        doc.Description = "Linked document";
                        doc.DocumentType = TDocument.eDocumentType.Local;
                        doc.CloudStorageStatus = TDocument.eCloudStorageStatus.NotApplicable;
                    }
                    else
                    {
                        // A caller-supplied description wins; otherwise the text names a cloud
                        // folder or a cloud document.
                        doc.Description = fileDescription ?? (V365Options.isFolder ? "Cloud folder" : "Cloud document");
                        doc.IsFolder = V365Options.isFolder; // must be set here before on create event
                        doc.DocumentType = TDocument.eDocumentType.CloudStorage;
                        // An existing URL gets the sharing link status and ExistingItem origin at
                        // once; a new upload is marked Uploaded now, and the closure writes the
                        // final status after uploading.
                        doc.CloudStorageStatus = V365Options.treatFilenameAsExistingSharepointUrl ? TDocument.eCloudStorageStatus.UploadedSharingLink : TDocument.eCloudStorageStatus.Uploaded;
                        doc.CloudStorageOrigin = V365Options.treatFilenameAsExistingSharepointUrl ? TDocument.eCloudStorageOrigin.ExistingItem : TDocument.eCloudStorageOrigin.UploadedViaGarroraJobs;
                    }

                    if (ObjectWithDocuments != null)
                    {
                        // True puts the record in the owner's list with data, false in the list
                        // without.
                        if (LoadData)
                        {
                            ObjectWithDocuments.DocumentsIncludingDeleted.Add(doc);
                        }
                        else
                        {
                            ObjectWithDocuments.DocumentsNoDataIncludingDeleted.Add(doc);
                        }
                    }

                    // The refresh hook runs after the record is attached and before any upload
                    // starts.
                    UpdateDatasourceAction?.Invoke(this);

                    // upload if needed
                    if (!AddToDb && V365Options.via365FilesIfNotAddingToDB && !V365Options.treatFilenameAsExistingSharepointUrl)
                    {
                        // Same key scheme as the conversion, e.g. "Document.42".
                        var managerKey = "Document." + doc.ID.ToString();
                        this.ManagerKey = managerKey;
                        try
                        {
                            TContext.TContextInfo context = TContext.Current;
                            client = client ?? MSGraphManager.GetClient(TContext.Current.UserInfo.UserID, TContext.Current);
                            string actionDescription = "Sharepoint upload (tbc)";
                            var auditModel = MSGraphAudit.CreatePlaceholderModel(context, actionDescription, TContext.Current.UserInfo.User.DisplayName, Account365?.Username, client.SessionID, doc);
                            // Not a conversion, so no origin is passed. The origin was already set
                            // to UploadedViaGarroraJobs above.
                            var uploadFunction = GetUploadFunction(client, doc.ID, this.ObjectWithDocuments.CloudStorageFolderPath, auditModel, context, false);
                            Tuple<string, string> result = null;

                            // UploadId is carried only in these details, which are used for
                            // listener notifications in immediate mode.
                            var taskDetails = new CloudStorageTaskDetails
                            {
                                UploadId = uploadId,
                                Account = this.Account365,
                                Client = client,
                                Drive = this.Drive365,
                                Folder = this.Folder365,
                                Permissions = this.Permissions365,
                                Filename = doc.Filename
                            };

                            // Queued mode registers the closure; immediate mode saves the record
                            // and awaits the closure here.
                            if (classicMode)
                            {
                                //  cloud task queue
                                MSGraphManager.RegisterCloudStorageUpload(managerKey, uploadFunction,
                                    new CloudStorageTaskDetails
                                    {
                                        Account = this.Account365,
                                        Client = client,
                                        Drive = this.Drive365,
                                        Folder = this.Folder365,
                                        Permissions = this.Permissions365,
                                        Filename = doc.Filename
                                    });
                            }
                            else
                            {
                                // upload now
                                try
                                {
                                    // Saved first so the closure, which reloads the record by ID,
                                    // finds it.
                                    doc.Update();
                                    result = await uploadFunction();
                                }
                                catch (Exception ex)
                                {
                                    Trace.WriteLine("DocumentUploadModel.AddDocument general catch", "MSG-upload-thread");
                                    // Failure goes to listeners and is not rethrown, so no
                                    // completion notice follows.
                                    NotifyListenersMSGraphUploadFailed(managerKey, ex, taskDetails);
                                }

                                if (result != null)
                                {
                                    NotifyListenersMSGraphUploadCompleted(managerKey, result, taskDetails);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Setup failures free the buffer and report through the upload hook;
                            // the record stays attached to the owner.
                            Trace.WriteLine("DocumentUploadModel Buffer.Dispose() A", "MSG-upload-thread");
                            Buffer.Dispose();
                            UploadExceptionAction?.Invoke(this,ex.Message);
                        }
                    }
                }
            }
            catch (PathTooLongException)
            {
                // This catch has to come before the IOException one, because PathTooLongException
                // derives from IOException and C# does not allow a specific catch after a more
                // general one.
                Trace.WriteLine("DocumentUploadModel Buffer.Dispose() B", "MSG-upload-thread");
                UiAlertAction?.Invoke("The filename and or path is too long.  Please use a shorter file or directory name", false);
                Buffer.Dispose();
            }
            catch (IOException ex)
            {
                // Other I/O errors, such as a file locked by another process, get their own
                // message.
                Trace.WriteLine("DocumentUploadModel Buffer.Dispose() C", "MSG-upload-thread");
                UiAlertAction?.Invoke("An Error occurred, It's possible the file you are adding is in use elsewhere and we are unable to read it.\n\n" + ex.Message, true);
                Buffer.Dispose();
            }
            catch (Exception ex)
            {
                // Anything else, including the ArgumentExceptions thrown above, ends here as a
                // generic alert.
                Trace.WriteLine("DocumentUploadModel Buffer.Dispose() D", "MSG-upload-thread");
                UiAlertAction?.Invoke("Error adding file: \r\n\r\n" + ex.Message, false);
                Buffer.Dispose();
            }
        }


        /// <summary>
        /// Builds, without running, the closure that uploads the content, writes the resulting URL
        /// onto the record and stores the audit. The closure returns the item's URL and name, and
        /// rethrows any upload failure after logging it to the audit. It reads FileName,
        /// FileNameFinal, Buffer, StreamFileName and the destination fields when invoked, not when
        /// built.
        /// </summary>
        public Func<Task<Tuple<string, string>>> GetUploadFunction(MSGraphClient client
            , int docID
            ,string cloudStorageFolderPath
            ,Garrora.MSGraph.DBHelper.AuditModel auditModel
            ,TContext.TContextInfo context
            ,bool isConversion
            , TDocument.eCloudStorageOrigin? conversionOriginOnSuccess = null)
        {
            // A conversion needs an origin to write, so the check runs here, before anything is
            // queued.
            if (isConversion && conversionOriginOnSuccess == null)
            {
                throw new ArgumentException("GetUploadFunction requires conversionOriginOnSuccess if the upload is a conversion");
            }

            return async () =>
                    {
                        try
                        {
                            string driveItemUrl;
                            DriveItem parentFolder;

                            // With automatic structure, the owner's folder path is found or
                            // created under the chosen folder; otherwise the file goes straight
                            // into that folder.
                            if (V365Options.uploadViaAutomaticFolderStructure)
                            {
                                //classic
                                parentFolder = await client.GetOrCreateFolder( // throws Exception if fails
                                                    Account365,
                                                    Drive365,
                                                    Folder365,
                                                    cloudStorageFolderPath);
                            }
                            else
                            {
                                //cloud task queue
                                parentFolder = Folder365;
                            }


                            DriveItem driveItem;

                            // A non-empty FileName means upload from disk at FileNameFinal;
                            // otherwise from Buffer under StreamFileName.
                            if (!string.IsNullOrEmpty(FileName))
                            {
                                // linked

                                driveItem = await client.UploadDriveItem(FileNameFinal,
                                    Account365,
                                    Drive365,
                                    parentFolder,
                                    GetCloudStorageProgressAction(ManagerKey),
                                    auditModel);
                            }
                            else
                            {
                                driveItem = await client.UploadDriveItem(Buffer,
                                    StreamFileName,
                                    Account365,
                                    Drive365,
                                    parentFolder,
                                    GetCloudStorageProgressAction(ManagerKey),
                                    auditModel);

                            }

                            Trace.WriteLine("DocumentUploadModel Buffer.Dispose() E", "MSG-upload-thread");
                            // Reached only after a successful upload call; the catch and finally
                            // below do not dispose the buffer.
                            Buffer.Dispose();

                            TDocument.eCloudStorageStatus newCloudStorageStatus;

                            // Company read-and-edit permission creates an organisation sharing
                            // link and stores its URL; any other permission stores the item's own
                            // web URL.
                            if (Permissions365 == CloudStoragePermissions.CompanyReadAndEdit)
                            {
                                driveItemUrl = (await client.CreateFileSharingLink(Account365, Drive365, driveItem, true)).Link.WebUrl;
                                newCloudStorageStatus = TDocument.eCloudStorageStatus.UploadedSharingLink;
                            }
                            else
                            {
                                driveItemUrl = driveItem.WebUrl;
                                newCloudStorageStatus = TDocument.eCloudStorageStatus.Uploaded;
                            }


                            try
                            {
                                // The record is re-read by ID rather than taken from the caller,
                                // and locking is turned off for this write.
                                TDocument doc = new TDocument(docID, TBase.eReadOptions.Active);
                                doc.UseLockingForThisObject = false;
                                if (isConversion)
                                {
                                    // Only the default descriptions are replaced, so a
                                    // user-written description survives conversion.
                                    if (doc.Description == "Embedded document" || doc.Description == "Linked document")
                                    {
                                        doc.Description = doc.IsFolder ? "Cloud folder" : "Cloud document";
                                    }
                                    doc.DocumentType = TDocument.eDocumentType.CloudStorage;
                                    doc.CloudStorageOrigin = conversionOriginOnSuccess.Value;
                                    // clear data column, allowing it to be lazy loaded if it is needed:
                                    doc.Data = null;
                                }
                                doc.FileLocation = driveItemUrl;
                                doc.CloudStorageStatus = newCloudStorageStatus;
                                // A failure to save the record is swallowed, so the upload still
                                // counts as done and returns its URL.
                                doc.Update();
                            }
                            catch
                            {
                                //swallow
                            }

                            return new Tuple<string, string>(driveItemUrl, driveItem.Name);
                        }
                        catch (Exception ex)
                        {
                            // The message is added at Error level before rethrowing, for the audit
                            // handled in the finally block.
                            auditModel.AddMessage("Error uploading document: " + ex.Message, eAuditLevel.Error);
                            throw;
                        }
                        finally
                        {
                            // write audits if needed
                            bool deleteModel;
                            // Example: in ErrorAndWarning mode, an audit whose level comes back as
                            // Information is deleted and one at Warning is written; ErrorOnly and
                            // the default mode keep only audits at Error.
                            var auditLevel = auditModel.LevelToWrite();

                            switch (MSGraphAudit.WriteMode)
                            {
                                case MSGraphAudit.MSGraphAuditWriteMode.All:
                                    deleteModel = false; // never delete 
                                    break;
                                case MSGraphAudit.MSGraphAuditWriteMode.ErrorAndWarning:
                                    // delete if only information messages
                                    deleteModel = auditLevel == eAuditLevel.Information;
                                    break;
                                case MSGraphAudit.MSGraphAuditWriteMode.ErrorOnly:
                                    // delete if NOT error
                                    deleteModel = auditLevel != eAuditLevel.Error;
                                    break;
                                case MSGraphAudit.MSGraphAuditWriteMode.ErrorsAndRelated: // default
                                default:
                                    // delete if NOT error
                                    deleteModel = auditLevel != eAuditLevel.Error;
                                    break;
                            }

                            // Audit failures are swallowed so they never replace the upload's
                            // result or exception.
                            try
                            {
                                if (deleteModel)
                                {
                                    auditModel.Delete(context);
                                }
                                else
                                { // fire and forget
                                    auditModel.WriteMessages(context);
                                }
                            }
                            catch (Exception ex)
                            {
                                // swallow
                                System.Console.WriteLine(ex.Message);
                            }
                        }
                    };
        }

    }
}
