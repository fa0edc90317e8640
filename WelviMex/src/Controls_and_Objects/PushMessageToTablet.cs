/*
 * Prepares and sends certificate data between this desktop application and tablet devices through
 * the Garrora Skynet sync classes, and manages the pairing PIN a tablet uses to connect.
 * SyncronisationService expands certificates into the linked records they reference, uploads them,
 * queues per-engineer sync records, counts tablet licences, and starts background or UI-thread
 * syncs whose results are reported through caller-supplied callbacks. The contact list and the
 * property-scan list are kept in instance fields, so results depend on earlier calls on the same
 * instance. PinHelper first asks the server for the current pair code and only generates a new one
 * when none could be loaded and parsed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace WelviMex.Controls_and_Objects
{
    /// <summary>
    /// Holds cached state between calls, so one instance should be reused for the cached contact
    /// list and the single background worker to take effect.
    /// </summary>
    public class SyncronisationService
    {
        BackgroundWorker sendUserWorker;
        SimpleBackgroundWorkerCallbackWrapper sendUserCallback;
        List<Garrora.Data.TContact> _SyncContacts;
        /// <summary>
        /// Set back to false to make the next GetSyncableContacts call rebuild the list instead of
        /// returning the cached one.
        /// </summary>
        public bool SYNC_CONTACTS_CACHED = false;

        /// <summary>
        /// Each record type that a device sync requests, mapped to a string that equals that type's
        /// namespace-qualified name; DeviceSyncroziseCertificatesWithSkynet registers every entry
        /// with the sync.
        /// </summary>
        public static Dictionary<Type, string> ObjectsToSync = new Dictionary<Type, string>() {
            
              {typeof(Garrora.Data.TCertificateData),"Garrora.Data.TCertificateData"}
            ,{typeof(Garrora.Data.TAuxiliaryData),"Garrora.Data.TAuxiliaryData"}
            , {typeof(Garrora.Data.TCompany),"Garrora.Data.TCompany"}
            , {typeof(Garrora.Data.TAddress),"Garrora.Data.TAddress"}
            , {typeof(Garrora.Data.TGlobalSetting),"Garrora.Data.TGlobalSetting"}
            , {typeof(Garrora.Data.TClassification),"Garrora.Data.TClassification"}
            , {typeof(Garrora.Data.TClassificationLink),"Garrora.Data.TClassificationLink"}
            , {typeof(Garrora.Data.TContactItem),"Garrora.Data.TContactItem"}
            , {typeof(Garrora.Data.TContact),"Garrora.Data.TContact"}
            , {typeof(Garrora.Data.TContactLink),"Garrora.Data.TContactLink"}
            , {typeof(Garrora.Data.TTool),"Garrora.Data.TTool"}
            , {typeof(Garrora.Data.TCertificateLookUp),"Garrora.Data.TCertificateLookUp"}
            , {typeof(Garrora.Data.TUserPriv),"Garrora.Data.TUserPriv"}
            , {typeof(Garrora.Data.TUserSetting),"Garrora.Data.TUserSetting"}
            , {typeof(Garrora.Data.TGroupPriv),"Garrora.Data.TGroupPriv"}
        };

        /// <summary>
        /// Stamps each selected certificate with the current time and user, saves it, expands the
        /// set with linked records through PrepareUpload, and uploads everything in one multi-item
        /// call whose outcome is written into the returned report.
        /// </summary>
        internal NorvaRo.SyncReport<Garrora.Data.TBase> UploadCertificates(List<Garrora.Data.X.XCertificateData> selectedCerts, Func<bool> ReauthenticationAction) {

            var report = new NorvaRo.SyncReport<Garrora.Data.TBase>();

            // Sets a global setting before DeviceSync is built, so every later Skynet call in the
            // process also uses SSL.
            Garrora.Settings.Skynet.UseSSL = true;
            var syncHandler = new Garrora.Skynet.DeviceSync();
            var stuffForUpload = new List<Garrora.Data.TBase>();
            foreach (var certification in selectedCerts) {

                // A certificate that fails to load or save is dropped from the upload and the loop
                // moves on; no error reaches the caller for it.
                try {

                    var certDataObject = new Garrora.Data.TCertificateData(certification.ID);
                    certDataObject.DateLastUploaded = DateTime.Now;
                    certDataObject.ModifiedUserIDNonSystem = Garrora.TContext.Current.UserInfo.UserID;
                    certDataObject.Update();
                    stuffForUpload.Add(certDataObject);
                }
                catch (Exception e) { }
            }


            var stuffUpload = PrepareUpload(stuffForUpload);

            var results = new List<string>();

            syncHandler.UploadStuffMulti(stuffUpload, Garrora.TContext.Current.UserInfo.User.ForeignID, WelviMex.Controls_and_Objects.Services.Sync.GenericSync.buildHelloData(), ReauthenticationAction, report);

            return report;
        }




        /// <summary>
        /// Loads the record a certificate property points to, or returns null. Only negative
        /// GarroraID values are looked up; zero or positive IDs, deleted or archived records, and
        /// any exception all give null. For example, ID -12 on a live row returns a new T built
        /// from -12.
        /// </summary>
        T GetObjectFromProperty<T>(Garrora.CertificateBuilder.Core.CertificateCore.GarroraDBProperty property) where T : Garrora.Data.TBase, new() {
            if (property.GarroraID < 0) {
                try {
                    // A throwaway T is created only to learn which database table the archive
                    // check should read.
                    if (!Garrora.Data.TBase.RecordIsDeletedAchived(new T().DatabaseTable, property.GarroraID)) {

                        return (T)Activator.CreateInstance(typeof(T), property.GarroraID);
                    }
                }
                catch (Exception e) {
                }
            }
            return null;
        }

        /// <summary>
        /// Filled by FindAllDBProperties during traversal and read by PrepareUpload.
        /// </summary>
        List<Garrora.CertificateBuilder.Core.CertificateCore.GarroraDBProperty> CertificateDBProperites = new List<Garrora.CertificateBuilder.Core.CertificateCore.GarroraDBProperty>();

        /// <summary>
        /// Callback for PropertyMap.TraverseProperties: keeps only properties that are
        /// database-backed and ignores the certificate argument.
        /// </summary>
        void FindAllDBProperties(Garrora.CertificateBuilder.Core.CertificateCore.GarroraProperty cp, Garrora.CertificateBuilder.Core.Certificate cert) {
            var cdbp = cp as Garrora.CertificateBuilder.Core.CertificateCore.GarroraDBProperty;
            if (cdbp != null) CertificateDBProperites.Add(cdbp);
        }

        /// <summary>
        /// Returns the input records in their original order, with the records that each
        /// certificate's properties reference inserted right after that certificate.
        /// </summary>
        List<Garrora.Data.TBase> PrepareUpload(List<Garrora.Data.TBase> things) {
            List<Garrora.Data.TBase> all = new List<Garrora.Data.TBase>();
            foreach (Garrora.Data.TBase thing in things) {
                all.Add(thing);

                if (thing is Garrora.Data.TCertificateData) {
                    var certData = thing as Garrora.Data.TCertificateData;
                    // The verified template is found from the certificate's schema GUID; its JSON
                    // gives the certificate structure used to read the stored values.
                    var templateVer = Garrora.Data.TVerifiedTemplate.GetTemplate(certData.SchemaGUID);

                    if (templateVer == null) {
                        // A certificate with no matching template is uploaded without its linked
                        // records; preparation carries on with the next certificate.
                        continue;
                    }

                    var cert = Garrora.CertificateBuilder.Core.Certificate.LoadFromJSON(templateVer.SchemaDataString);

                    var propMap = Garrora.CertificateBuilder.Core.CertificateCore.PropertyMap.DeserializePropertyMap(certData.CertificateJson);

                    // Cleared here so that each certificate's scan begins with an empty list.
                    CertificateDBProperites.Clear();
                    foreach (var prop in propMap.PropertiesValues) {
                        propMap.TraverseProperties(FindAllDBProperties, prop, cert);
                    }

                    if (propMap != null) {
                        foreach (var dbProp in CertificateDBProperites) {

                            if (dbProp is Garrora.CertificateBuilder.Core.CertificateCore.GarroraDBProperty) {
                                var theDBProperty = dbProp as Garrora.CertificateBuilder.Core.CertificateCore.GarroraDBProperty;




                                // Only signature instances, companies and addresses are pulled in;
                                // any other class type is left out of the upload.
                                if (theDBProperty.GarroraClassType == "TSignatureInstance") {
                                    var instance = GetObjectFromProperty<Garrora.Data.TSignatureInstance>(theDBProperty);
                                    if (instance != null)
                                    {
                                        all.Add(instance);
                                        if (instance.Signature != null)
                                        {
                                            // The signature is added after its instance, so both
                                            // travel in the same upload.
                                            all.Add(instance.Signature);
                                        }
                                    }
                                }
                                else if (theDBProperty.GarroraClassType == "TCompany") {
                                    var instance = GetObjectFromProperty<Garrora.Data.TCompany>(theDBProperty);
                                    if (instance != null) all.Add(instance);
                                }
                                else if (theDBProperty.GarroraClassType == "TAddress") {
                                    var instance = GetObjectFromProperty<Garrora.Data.TAddress>(theDBProperty);
                                    if (instance != null) {
                                        all.Add(instance);

                                        //Addresses may have telephone contact attached to them, special case for those

                                        if (!string.IsNullOrWhiteSpace(instance.Telephone)) {

                                            // Only the first telephone-type contact item is added,
                                            // and only when the address has a non-blank telephone
                                            // value.
                                            var cont = instance.ContactItems.Find(o => o.ContactType == Garrora.eContactMethod.Telephone);
                                            if (cont != null) {
                                                all.Add(cont);
                                            }
                                        }
                                    }
                                }
                            }



                        }
                    }
                }
            }

            return all;
        }


        /// <summary>
        /// Returns true when one more tablet user fits in the decoded licence count. Each user
        /// whose privilege containers grant the tablet privilege directly or through a group adds
        /// one, whether or not their contact is still employed. For example, 3 such users and a
        /// licence of 4 give 3 + 1 &lt;= 4, so true; a licence of 3 gives false. The userid
        /// argument is not read.
        /// </summary>
        public bool RequestFieldModeLicence(int userid, List<Garrora.Data.TUser> users) {

            //Make sure they can actually decode it first...
            if (!Garrora.Data.TLicence.HasELLATRATablet) return false;
            // Without both a stored tablet licence string and an activation code the method
            // returns false without decoding.
            if (!string.IsNullOrEmpty(Garrora.Settings.Certification.ELLATRA.TabletLicense) && !string.IsNullOrEmpty(Garrora.TContext.Current.ActivationInfo.ActivationCode)) {

                var txtEncoded = Garrora.Settings.Certification.ELLATRA.TabletLicense;

                var code = new Core.Licensing.Activation().DecodeProductCode(txtEncoded);

                var licences = 0;


                foreach (var user in users) {
                    if (user.PrivContainers.Exists(o => (o.Grant || o.Group) && o.Privilege.Enum == Garrora.TConst.ePriv.CertCanUseTablet)) {
                        if (user.Contact != null && !user.Contact.NoLongerEmployed) {
                            licences++;
                        }
                        else {
                            licences++;
                        }
                    }

                }
                return licences+1 <= code.Licences;
            }
            return false;
        }

        /// <summary>
        /// Queues one record for one engineer's device by passing its runtime type, ID and table to
        /// CreateContactSync.
        /// </summary>
        public bool CreateSyncronisationItem<T>(T objectToSync, Garrora.Data.TContact receiver) where T:Garrora.Data.TBase
        {
            return CreateContactSync(objectToSync.GetType(), objectToSync.ID, objectToSync.DatabaseTable, receiver.ID);
        }
        /// <summary>
        /// Makes sure a sync row links the record to the engineer and always returns true. A new
        /// row is added then updated; an existing row is reopened and undeleted if it was archived
        /// or deleted, so calling twice never creates a second row.
        /// </summary>
        public bool CreateContactSync(Type type, int ID, string databaseTable, int engineerID)
        {
            var contactSync = Garrora.Data.TContactSync.GetID(ID, databaseTable, engineerID);
            Garrora.Data.TContactSync sync = null;
            if (contactSync == null)
            {
                // Locking is turned off for this row, and the type's full name is stored so the
                // device can tell which class the foreign ID belongs to.
                sync = new Garrora.Data.TContactSync
                {
                    UseLockingForThisObject = false,
                    ContactID = engineerID,
                    ForeignTable = databaseTable,
                    ForeignID = ID,
                    ForeignObject = type.FullName
                };
                sync.Add();
                sync.Update();
                return true;
            }

            else
            {
                // Reading with the Any option lets a deleted or archived row be opened so it can
                // be restored.
                sync = new Garrora.Data.TContactSync(contactSync.Value, Garrora.Data.TBase.eReadOptions.Any_USE_WITH_CARE);
                if (sync.ArchivedOrDeleted)
                {
                    sync.Undelete();
                }

                return true;


            }
        }

        public class SimpleBackgroundWorkerCallbackWrapper
        {
            public Action<bool> CompleteAction { get; private set; }

            public SimpleBackgroundWorkerCallbackWrapper(Action<bool> action)
            {
                CompleteAction = action;
            }
        }

        /// <summary>
        /// Runs SendUsers on a background thread. The worker is created once and reused; a call
        /// made while it is still busy is ignored and its callback is never invoked.
        /// </summary>
        internal void SendUsersToCloud(SimpleBackgroundWorkerCallbackWrapper callback)
        {
            if (sendUserWorker == null)
            {
                sendUserWorker = new BackgroundWorker();
                sendUserWorker.DoWork += SendUserWorker_DoWork;
                sendUserWorker.RunWorkerCompleted += SendUserWorker_RunWorkerCompleted;
            }

            if (!sendUserWorker.IsBusy)
            {
                // Stored before starting, because the completion handler reads the callback from
                // this field.
                sendUserCallback = callback;
                sendUserWorker.RunWorkerAsync();
            }
        }

        private void SendUserWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The wrapper is kept in a field, as e.Result cannot be read after an error.
            var wrapper = sendUserCallback;

            if(wrapper != null)
            {
                // The callback gets true when SendUsers finished without an exception and false
                // when it threw.
                wrapper.CompleteAction(e.Error == null);
            }
        }

        private void SendUserWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            new Garrora.Skynet.Sync(Garrora.Skynet.Sync.eSync.ELLATRACertificates).SendUsers(true, true);
        }

        /// <summary>
        /// Returns engineers who have a user holding the tablet privilege. The first call builds
        /// the list and later calls return the same list object, so changes a caller makes to it
        /// persist.
        /// </summary>
        public List<Garrora.Data.TContact> GetSyncableContacts()
        {

            if (!SYNC_CONTACTS_CACHED)
            {
                _SyncContacts = Garrora.Data.TContact.GetList().FindAll(o => o.Engineer && o.HasUser);
                // Contacts whose user is null or lacks the privilege are removed.
                _SyncContacts.RemoveAll(c => c.User == null || (c.User != null && !c.User.HasPrivilege(Garrora.TConst.ePriv.CertCanUseTablet)));
                SYNC_CONTACTS_CACHED = true;
            }

            return _SyncContacts;
        }



     

        /// <summary>
        /// Returns at once; a pool thread hands the sync to the task dispatcher, which runs
        /// SyncroziseCertificatesWithSkynetwhenReady with these handlers once the application is
        /// idle.
        /// </summary>
        public void SyncroziseCertificatesWithSkynet(Garrora.Skynet.Sync.QuickSyncCompleteHandler CompleteHandler, Garrora.Skynet.Sync._Feedback feddBackHandler, Garrora.Skynet.Sync._AfterSync afterSyncHandler, Action<Exception> OnError)
        {
            System.Threading.Tasks.Task.Run(() =>
            {

                var callbackItem = new Garrora.SkynetSyncIdleCallback(CompleteHandler, feddBackHandler, afterSyncHandler, OnError);

                callbackItem.RunnalbeSyncAction = SyncroziseCertificatesWithSkynetwhenReady;
                App.ApplicationContainer.TaskDispatcher.WaitForIdle(callbackItem);
            });

        }
        /// <summary>
        /// Runs the certificate sync on the WPF UI thread through Dispatcher.Invoke. If remote
        /// licences fail validation, the feedback handler gets a message and the completion handler
        /// gets false with the sync object.
        /// </summary>
        void SyncroziseCertificatesWithSkynetwhenReady(Garrora.Skynet.Sync.QuickSyncCompleteHandler CompleteHandler, Garrora.Skynet.Sync._Feedback feddBackHandler, Garrora.Skynet.Sync._AfterSync afterSyncHandler, Action<Exception> OnError)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => {
                try
                {
                    Garrora.Skynet.Sync skyNet = new Garrora.Skynet.Sync(Garrora.Skynet.Sync.eSync.ELLATRACertificates);

                    if (App.ApplicationContainer.LicenceService.ValidateRemoteLicences())
                    {
                        // Threaded mode, user sync, handlers and the report types are all set
                        // before QuickSync starts, so they apply to this run.
                        skyNet.ThreadedMode = true;
                        skyNet.SyncUsers = true;
                        skyNet.QuickSyncComplete += CompleteHandler;
                        skyNet.FeedbackMethod = feddBackHandler;
                        skyNet.AfterSyncMethod = afterSyncHandler;
                        var report = new Garrora.Skynet.SkynetReport();

                        // Only certificate data is reported on for this run.
                        report.AddReportTypes(typeof(Garrora.Data.TCertificateData));

                        skyNet.QuickSync(Garrora.Skynet.Sync.eSyncType.UserInitiated, Garrora.Utilities.TVersionInfo.Detail(), report);
                    }
                    else
                    {
                        if (feddBackHandler != null) feddBackHandler("Cannot sync, to many licences in use");
                        if (CompleteHandler != null) CompleteHandler(skyNet, false, null);
                    }
                }
                catch (Exception ex)
                {
                    // Without an OnError handler the exception message is shown in a message box,
                    // which is why this block runs on the UI thread.
                    if (OnError != null) OnError(ex);
                    else
                        System.Windows.MessageBox.Show(ex.Message);
                }
            }));

        }



        /// <summary>
        /// Builds a GenericSync for every type in ObjectsToSync, attaches progress, completion and
        /// reauthentication handlers, then starts it; the method does not wait for the sync to
        /// finish.
        /// </summary>
        public void DeviceSyncroziseCertificatesWithSkynet(WelviMex.Controls_and_Objects.Services.Sync.GenericSync.OnReportProgressHandler handler, WelviMex.Controls_and_Objects.Services.Sync.GenericSync.OnCompleteHandler complatehandler, Func<bool> reauthenticateAction, Action<Exception> OnError)
        {

            //Pull down the latest date for the lib
            var sync = new Services.Sync.GenericSync(true, !Garrora.Settings.Certification.Device.LastSyncCompleteServerTime.HasValue, 2000, OnError);

            foreach (var item in ObjectsToSync) {
                sync.AddSyncItem(item.Value, item.Key);
            }

            sync.OnProgressReport += handler;
            sync.OnComplete += complatehandler;
            sync.ReauthenticateAction = reauthenticateAction;

            sync.Start();
        }

        /// <summary>
        /// Forces SSL, then sends the pin to the server and returns its string response unchanged.
        /// </summary>
        public string SubmitPinReuqest(string pin) {
            Garrora.Settings.Skynet.UseSSL = true;
            var syncHandler = new Garrora.Skynet.DeviceSync();
            return syncHandler.SubmitPin(pin);
        }
        /// <summary>
        /// Forces SSL, then passes the credentials to the server login and returns its response
        /// string.
        /// </summary>
        public string SubmitUser(string username, string password) {
            Garrora.Settings.Skynet.UseSSL = true;
            var syncHandler = new Garrora.Skynet.DeviceSync();
            return syncHandler.LoginUser(username, password);
        }

        /// <summary>
        /// Saves the credentials on an existing user record and stores its contact, client and user
        /// IDs in the device settings. The client and user IDs are read after Update so they
        /// reflect the saved record. A new database GUID is made only when isNew is true, and the
        /// user then becomes the current and default login.
        /// </summary>
        public Garrora.Data.TUser CreateDeviceUser(string username, string password, int userID, bool isNew) {
            var theUser = new Garrora.Data.TUser(userID, Garrora.Data.TBase.DefaultReadOption);
            Garrora.Settings.Certification.Device.SKYNET_CONTACT_ID = theUser.ContactID;
            theUser.UseLockingForThisObject = false;
            theUser.Queued = false;
            theUser.UserType = Garrora.Data.TUser.eUserTypes.Contact;
            theUser.UserName = username;
            theUser.Password = password;
            theUser.Update();
            Garrora.Settings.Certification.Device.SKYNET_CLIENT_ID = theUser.SkyNet_ClientID;
            Garrora.Settings.Certification.Device.SKYNET_USER_ID = theUser.ID;
            if (isNew) {
                Garrora.Settings.Certification.Device.ClientDBGUID = Guid.NewGuid().ToString();
            }

            Garrora.Data.TBase.SetUserInfo(new Garrora.TUserInfo() { UserID = theUser.ID }, true, true);
            theUser.SetAsDefaultLogin(Garrora.TContext.Current.DbConfig.CurrentConnectionSpec);

            return theUser;
        }




    }


    /// <summary>
    /// Keeps the current pair code and its expiry and reports each outcome through
    /// OnPinCodeComplete.
    /// </summary>
    public class PinHelper {




        public delegate void OnPinGenerationCompleteHandler(string PairCode, DateTime Expiry, ePinGenerationType genType);
        public enum ePinGenerationType {
            Existing
            , New
            , Error
        }
        public event OnPinGenerationCompleteHandler OnPinCodeComplete;

        internal DateTime Expiry { get; set; }
        internal string Pin { get; set; }

        /// <summary>
        /// Set to true when a code is loaded or generated; nothing here sets it back to false.
        /// </summary>
        internal bool IsValid { get; set; }

        /// <summary>
        /// Counts failed attempts. It is reset after a success or by Reset, so once three attempts
        /// fail every later GeneratePin call raises Error at once until Reset is called.
        /// </summary>
        int GenerationAttempts = 0;
        const int MAX_ATTEMPTS = 3;
        internal void Reset() {
            GenerationAttempts = 0;
        }

        /// <summary>
        /// Asks the server for an existing code first and generates one only if that did not
        /// produce a valid code.
        /// </summary>
        public void Load() {
            LoadExisting();

            if (!IsValid) {
                GeneratePin();
            }

        }

        internal void GeneratePin() {
            Garrora.Skynet.Sync skyNet = new Garrora.Skynet.Sync(Garrora.Skynet.Sync.eSync.ELLATRACertificates);
            // The test server is used only when the flag is set, as in LoadExisting.
            if (!Garrora.Settings.Skynet.UseTestURL)
            {
                skyNet.InitialiseSkynet(false, "C");
            }
            else
            {
                skyNet.InitialiseSkynet(false, Garrora.TConst.eSkyNetUser.TEST.ToString());
            }




            // Tries up to three times in a row; a null or blank reply counts as one failure.
            while (GenerationAttempts < MAX_ATTEMPTS) {
                var test = skyNet.GeneratePair();
                if (!string.IsNullOrWhiteSpace(test)) {
                    Pin = test;
                    // The validity period in minutes is divided by 60 and added as hours to the
                    // current local time.
                    Expiry = DateTime.Now.AddHours((Garrora.TConst.REST.Key_Pairs_Valid_For_Minutes / 60));
                    IsValid = true;
                    if (OnPinCodeComplete != null) OnPinCodeComplete(Pin, Expiry, ePinGenerationType.New);
                    GenerationAttempts = 0;
                    return;
                }
                GenerationAttempts++;
            }

            // On failure the event receives an empty code, the current time and the Error type.
            if (OnPinCodeComplete != null) OnPinCodeComplete("", DateTime.Now, ePinGenerationType.Error);
        }

        /// <summary>
        /// Fetches the server's current pair code and expiry. Connection errors whose message
        /// starts with the Skynet prefix are swallowed and leave both strings empty, so nothing is
        /// set; any other exception is rethrown.
        /// </summary>
        void LoadExisting() {
            var current = new Tuple<string, string>("", "");
            Garrora.Skynet.Sync skyNet = new Garrora.Skynet.Sync(Garrora.Skynet.Sync.eSync.ELLATRACertificates);

            if (!Garrora.Settings.Skynet.UseTestURL)
            {
                skyNet.InitialiseSkynet(false, "C");
            }
            else
            {
                skyNet.InitialiseSkynet(false, Garrora.TConst.eSkyNetUser.TEST.ToString());
            }

            var code = "";
            var expiry = "";
            try
            {
                code = skyNet.GetCurrentPairCode();
                expiry = skyNet.GetCurrentPairCodeExpiry();
            }
            catch(Exception ex)
            {
                //this usually happpens if it cannot connect, masses of errors so we no longer throw here.
                if(!ex.Message.StartsWith("Skynet error talking to"))
                {
                    throw ex;
                }
            }

            if (!string.IsNullOrEmpty(code)) {
                Pin = code;


                DateTime dt;
                // Backslashes are removed before parsing. If parsing fails, Pin is still replaced
                // but IsValid and the event are left untouched, so Load goes on to generate a new
                // code.
                if (DateTime.TryParse(expiry.Replace("\\", ""), out dt))
                {
                    Expiry = dt;

                    if (OnPinCodeComplete != null) OnPinCodeComplete(Pin, Expiry, ePinGenerationType.Existing);
                    IsValid = true;
                }
            }
        }
    }
}
