/*
 * Receives objects from the cloud sync and starts quick syncs. addObject turns a base64 JSON
 * payload into a typed record through ObjectForData, which marks the record as a synced, queued
 * copy, and then adds and updates it in the local database. GetObjectListFromBase64 does the same
 * decoding for a comma-separated list. QuickSync runs a fixed chain of guards before auditing the
 * given jobs and calling _quickSync, either inline or on a background thread: shared-database
 * version, Access locality, database identity, licence and expiry, date culture, support status
 * and the in-progress flag. Several guards read and write the shared Settings store, so their
 * results carry across calls.
 */
using Garrora.Data;
using Garrora.Data_Classes.Skynet;
using Garrora.Data.ClientDummy;
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Linq;
using System.Text;
using System.Threading;

namespace Garrora.Skynet
{
    public partial class Sync
    {
        /// <summary>
        /// Decodes one incoming object of type t and stores it locally. The type picks a branch.
        /// Most branches deserialize with ObjectForData, read SyncGUID for error messages, then
        /// call Add(false) followed by Update(), so the record is inserted first and then saved
        /// again with the flags ObjectForData set. Key violations are silently ignored, null
        /// references are audited, SQL arithmetic overflow becomes a SkynetException and other SQL
        /// errors propagate. The report only hears about the type when the branch finishes without
        /// an exception.
        /// </summary>
        private void addObject(Type t, string base64Object)
        {
            // A '+' in base64 can arrive as a space after form or URL decoding, so spaces are
            // turned back into '+' before decoding.
            base64Object = base64Object.Replace(" ", "+");
            // Backslashes are not in the base64 alphabet; dropping them turns escaped text such as
            // ab\/c into ab/c.
            base64Object = base64Object.Replace("\\", "");

            byte[] data = null;

            try
            {
                // Decoding must succeed before any branch runs; on failure the FormatException is
                // logged and rethrown, so the caller sees the failure rather than a skipped
                // object.
                data = Convert.FromBase64String(base64Object);
            }
            catch (FormatException f)
            {
                TAudit.Write(TConst.AuditType.Skynet, "FormatException: addObject::FromBase64String");
                TAudit.Write(TConst.AuditType.Skynet, "(See Debug table for full base64)");
                // The full payload goes to the debug table through WriteForce, while the two audit
                // lines above only point to it.
                TDebug.WriteForce(base64Object);

                string s = string.Format("FromSkynet: addObject caused a FormatException for {0}. FromSkynet({0}) aborted", t);
                s += " (Error probably caused by object exported previous exportSingleObject method)";

                LogToDebug(s);

                throw (f);
            }

            // This placeholder is kept if deserialization throws before SyncGUID is read, so the
            // NullReferenceException audit below still has a value to print.
            string guid = "[unknown]";

            try
            {
                // Jobs are read as TJob_Skynet rather than TJob, and DoCompleteProcessing is
                // switched off before the add; Add(false, false) passes a second false that no
                // other branch passes.
                if (t == typeof(TJob))
                {
                    TJob_Skynet j = ObjectForData<TJob_Skynet>(data);
                    j.DoCompleteProcessing = false;
                    guid = j.SyncGUID;
                    j.Add(false, false); //let's not audit skynet sync'd changes!
                    //NB: need to set currency directly. If this is null then gets set to default with  normal object process
                    j.Currency = TCurrency.DefaultCurrency;

                    // Update runs after the currency is forced, so the stored job carries the
                    // default currency whatever the payload held.
                    j.Update();
                }
                else if (t == typeof(TProductAllocation))
                {
                    TProductAllocation a = ObjectForData<TProductAllocation>(data);
                    guid = a.SyncGUID;
                    a.Add(false);
                    a.Update();
                }
                else if (t == typeof(TEquipment))
                {
                    TEquipment a = ObjectForData<TEquipment>(data);
                    guid = a.SyncGUID;
                    a.Add(false);
                    a.Update();
                }
                else if (t == typeof(TEngineerPlanning))
                {
                    TEngineerPlanning a = ObjectForData<TEngineerPlanning>(data);
                    guid = a.SyncGUID;
                    a.Add(false);
                    a.Update();

                }
                else if (t == typeof(TJobItem))
                {
                    // Job items get two corrections between Add and Update: a tax code chosen from
                    // the item type, and the hours duration taken from a second deserialization of
                    // the same bytes.
                    TJobItem ji = ObjectForData<TJobItem>(data);
                    guid = ji.SyncGUID;
                    ji.Add(false);

                    //Chaos and destruction occur in Settings.Tax.PerformTaxCalcsForJobItem if we don't
                    //do a quick pre-set of the TaxCodeID into the object at this point

                    int taxCodeID = 0;
                    // Only Material, Misc and Time map to a tax setting; any other item type
                    // leaves taxCodeID at 0.
                    switch (ji.ItemType)
                    {
                        case eItemType.Material:
                            taxCodeID = TTaxCode.GetIDFromCode(Settings.Tax.MaterialsTaxCode);
                            break;
                        case eItemType.Misc:
                            taxCodeID = TTaxCode.GetIDFromCode(Settings.Tax.MiscTaxCode);
                            break;
                        case eItemType.Time:
                            taxCodeID = TTaxCode.GetIDFromCode(Settings.Tax.LabourTaxCode);
                            break;
                    }
                    // A lookup result of 0 or less leaves the deserialized TaxCodeID as it came
                    // in; e.g. a Material item whose MaterialsTaxCode resolves to 7 gets TaxCodeID
                    // 7.
                    if (taxCodeID > 0) { ji.TaxCodeID = taxCodeID; }

                    //Unfortunately we're being passed old jobitem objects without the GUID on which does the calcs needed later...
                    DJobItem dji = DummyObjectForData<DJobItem>(data);
                    // DummyObjectForData reads the same JSON into the client-side DJobItem shape,
                    // and its HoursDurationDecimal is copied over before the final Update.
                    ji.HoursDurationDecimal = dji.HoursDurationDecimal;

                    ji.Update();

                }
                else if (t == typeof(TCompany))
                {
                    TCompany c = ObjectForData<TCompany>(data);
                    // The flag is set before SyncGUID is read and before Add, so it is already in
                    // place for both Add and Update.
                    c.DontCreateAddresses = true;
                    guid = c.SyncGUID;
                    c.Add(false);
                    c.Update();
                }
                else if (t == typeof(TContact))
                {
                    TContact c = ObjectForData<TContact>(data);
                    guid = c.SyncGUID;
                    c.Add(false);
                    c.Update();
                }
                else if (t == typeof(TContactItem))
                {
                    TContactItem c = ObjectForData<TContactItem>(data);
                    guid = c.SyncGUID;
                    c.Add(false);
                    c.Update();
                }
                else if (t == typeof(TCurrency))
                {
                    TCurrency c = ObjectForData<TCurrency>(data);
                    guid = c.SyncGUID;
                    c.Add(false);
                    c.Update();
                }
                else if (t == typeof(TProduct))
                {
                    TProduct p = ObjectForData<TProduct>(data);
                    guid = p.SyncGUID;
                    p.Add(false);
                    p.Update();
                }
                else if (t == typeof(TProductCategory))
                {
                    TProductCategory pc = ObjectForData<TProductCategory>(data);
                    guid = pc.SyncGUID;
                    pc.Add(false);
                    pc.Update();
                }
                else if (t == typeof(TClassification))
                {
                    TClassification c = ObjectForData<TClassification>(data);
                    guid = c.SyncGUID;
                    c.Add(false);
                    c.Update();
                }
                else if (t == typeof(TClassificationLink))
                {
                    TClassificationLink cl = ObjectForData<TClassificationLink>(data);
                    guid = cl.SyncGUID;
                    cl.Add(false);
                    cl.Update();
                }
                else if (t == typeof(TClassificationTable))
                {
                    TClassificationTable classificationTable = ObjectForData<TClassificationTable>(data);
                    guid = classificationTable.SyncGUID;
                    classificationTable.Add(false);
                    classificationTable.Update();
                }
                else if (t == typeof(TEquipmentLink))
                {
                    TEquipmentLink classificationTable = ObjectForData<TEquipmentLink>(data);
                    guid = classificationTable.SyncGUID;
                    classificationTable.Add(false);
                    classificationTable.Update();
                }
                else if (t == typeof(TContactLink))
                {
                    TContactLink d = ObjectForData<TContactLink>(data);
                    guid = d.SyncGUID;
                    d.Add(false);
                    d.Update();
                }
                else if (t == typeof(TAddress))
                {
                    TAddress a = ObjectForData<TAddress>(data);
                    // SetHistoryState(false) is called before Add, so the setting applies to both
                    // the insert and the following update.
                    a.SetHistoryState(false);
                    guid = a.SyncGUID;
                    a.Add(false);
                    a.Update();
                }
                else if (t == typeof(TNote))
                {
                    TNote n = ObjectForData<TNote>(data);
                    guid = n.SyncGUID;
                    // KeepUserInfo is set before Add here and in the TDocument branch, so it is in
                    // place for both the insert and the update.
                    n.KeepUserInfo = true;
                    n.Add(false);
                    n.Update();
                }
                else if (t == typeof(TSignature))
                {
                    TSignature s = ObjectForData<TSignature>(data);
                    guid = s.SyncGUID;
                    s.Add(false);
                    s.Update();
                }
                else if (t == typeof(TSignatureInstance))
                {
                    TSignatureInstance si = ObjectForData<TSignatureInstance>(data);
                    guid = si.SyncGUID;
                    si.Add(false);
                    si.Update();
                }
                else if (t == typeof(TDocument))
                {
                    TDocument d = ObjectForData<TDocument>(data);
                    guid = d.SyncGUID;
                    d.KeepUserInfo = true;
                    d.Add(false);
                    d.Update();
                }
                else if (t == typeof(TGPSCaptureSession))
                {
                    TGPSCaptureSession gps = ObjectForData<TGPSCaptureSession>(data);
                    guid = gps.SyncGUID;
                    gps.Add(false);
                    gps.Update();
                }
                else if (t == typeof(TGPSCaptureItem))
                {
                    TGPSCaptureItem gps = ObjectForData<TGPSCaptureItem>(data);
                    guid = gps.SyncGUID;
                    gps.Add(false);
                    gps.Update();
                }
                else if (t == typeof(TActionList) && Settings.Skynet.ActionLists)
                {
                    TActionList al = ObjectForData<TActionList>(data);
                    guid = al.SyncGUID;
                    al.Add(false);
                    al.Update();
                }
                else if (t == typeof(TActionListItem) && Settings.Skynet.ActionLists)
                {
                    TActionListItem ali = ObjectForData<TActionListItem>(data);
                    guid = ali.SyncGUID;
                    ali.Add(false);
                    ali.Update();
                }
                else if (t == typeof(TActionListItemLink) && Settings.Skynet.ActionLists)
                {
                    TActionListItemLink alil = ObjectForData<TActionListItemLink>(data);
                    guid = alil.SyncGUID;
                    alil.Add(false);
                    alil.Update();
                }
                else if (t == typeof(TObjectPackage))
                {
                    TObjectPackage op = ObjectForData<TObjectPackage>(data);
                    guid = op.SyncGUID;
                    op.Add(false);
                    op.Update();
                }
                else if (t == typeof(TGlobalSetting))
                {
                    TGlobalSetting gs = ObjectForData<TGlobalSetting>(data);
                    guid = gs.SyncGUID;
                    gs.Add(false);
                    gs.Update();
                }
                else if (t == typeof(TUserPriv) && Settings.Skynet.Privileges)
                {
                    TUserPriv up = ObjectForData<TUserPriv>(data);
                    guid = up.SyncGUID;
                    up.Add(false);
                    up.Update();
                }
                else if (t == typeof(TGroupPriv) && Settings.Skynet.Privileges)
                {
                    TGroupPriv gp = ObjectForData<TGroupPriv>(data);
                    guid = gp.SyncGUID;
                    gp.Add(false);
                    gp.Update();
                }
                else if (t == typeof(TGroup) && Settings.Skynet.Privileges)
                {
                }
                else if (t == typeof(TUser) && Settings.Skynet.Privileges)
                {
                    TUser u = ObjectForData<TUser>(data);
                    guid = u.SyncGUID;
                    u.Add(false);
                    u.Update();
                }
                else if (t == typeof(TUserSetting) && Settings.Skynet.Privileges)
                {
                    TUserSetting u = ObjectForData<TUserSetting>(data);
                    guid = u.SyncGUID;
                    u.Add(false);
                    u.Update();
                }
                else if (t == typeof(TRefrigerentAllocationIncomming) && Settings.Skynet.FGas)
                {
                    TRefrigerentAllocationIncomming u = ObjectForData<TRefrigerentAllocationIncomming>(data);
                    guid = u.SyncGUID;
                    u.Add(false);
                    u.Update();
                }
                else if (t == typeof(TCylinder) && Settings.Skynet.FGas)
                {
                    TCylinder c = ObjectForData<TCylinder>(data);
                    guid = c.SyncGUID;
                    c.Add(false);
                    c.Update();
                }
                else if (t == typeof(TRefrigerentSystem) && Settings.Skynet.FGas)
                {
                    TRefrigerentSystem f = ObjectForData<TRefrigerentSystem>(data);
                    guid = f.SyncGUID;
                    f.Add(false);
                    f.Update();
                }
                else if (t == typeof(TCertificateData))
                {
                    TCertificateData x = ObjectForData<TCertificateData>(data);
                    guid = x.SyncGUID;
                    x.Add(false);
                    x.Update();
                }
                else if (t == typeof(TLinker))
                {
                    TLinker l = ObjectForData<TLinker>(data);
                    guid = l.SyncGUID;
                    l.Add(false);
                    l.Update();
                }
                else if (t == typeof(TCertificateLookUp))
                {
                    TCertificateLookUp clu = ObjectForData<TCertificateLookUp>(data);
                    guid = clu.SyncGUID;
                    clu.Add(false);
                    clu.Update();
                }
                else if (t == typeof(TEquipmentActionListLink))
                {
                    TEquipmentActionListLink clu = ObjectForData<TEquipmentActionListLink>(data);
                    guid = clu.SyncGUID;
                    clu.Add(false);
                    clu.Update();
                }
                else
                {
                    // This is reached by any type without a branch, or by a gated type whose
                    // setting is off; the exception is thrown inside the try, so the report line
                    // below is not reached.
                    throw new Core.Exceptions.NotImplementedYet(string.Format("FromSkynet for {0} not written yet (in addObject)", t.ToString()));
                }

                // reportObject is the report passed to QuickSync and may be null; RecordType is
                // reached only after the branch's Add and Update have both returned.
                if (reportObject != null)
                {
                    reportObject.RecordType(SkynetReport.eDirection.Incoming, t);
                }
            }
            catch (Core.Exceptions.GarroraKeyViolation)
            {
            }
            catch (NullReferenceException)
            {
                // guid shows [unknown] when the exception happened before SyncGUID was read, for
                // example inside ObjectForData.
                TAudit.Write(TConst.AuditType.Skynet, string.Format("Got a NullReferenceException in addObject when trying to create {0}. SyncGUID: {1}", t, guid));
            }
            catch (System.Data.SqlClient.SqlException sx)
            {
                // Arithmetic overflow is reported to the user. Any other SQL error is rethrown as
                // it is.
                if (sx.Message.Contains("Arithmetic overflow error"))
                {
                    //Tell user and wait to fix
                    throw new Core.Exceptions.SkynetException(Core.eSkynetError.ArithmeticOverflow, string.Format("Arithmetic overflow error in {0}", t));
                }
                // A bare throw keeps the original stack trace of the SQL error.
                throw;
            }
        }

        /// <summary>
        /// Decides whether a table needs syncing by counting rows modified since the last sync
        /// started, and stores the answer in anythingChanged under the table name as well as
        /// returning it. Three checks run in order and stop at the first hit: the three SKYNET
        /// global settings, any ContactSync row, then the table itself when checkTable is true.
        /// With checkTable false and no setting or ContactSync change, the result is false without
        /// looking at the table.
        /// </summary>
        private Boolean AnythingChanged(string table, Boolean checkTable = true)
        {
            bool r = false;

            // The last start time is formatted through the current database's FormatDateAndTime so
            // it can be placed straight into the query text.
            String dateTime = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(Settings.Skynet.Garrora4.LastSkynetSyncStarted);

            // GetValueOrDefault turns a missing count into 0; e.g. one matching setting modified
            // after the last sync start gives 1, and so true.
            bool settingChanged = (Sql.ExecuteGetFirstValue(Sql.Format(
                @"select count(ID) from GlobalSetting " +
                @"where [Section] = 'SKYNET' " +
                @"and [Key] in ('SyncOnlyCompaniesWithJobs', 'SyncOnlyProductsInVehicles', 'Default EnginnerPlanning Setting') " +
                @"and DateModified > {0} "


                , new object[] { dateTime })).GetValueOrDefault() > 0);

            //If the settings have changed, just go ahead and sync the full amount of data.
            if (settingChanged)
            {
                r = true;
            }
            else
            {
                //We need to check on the except contacts table to see whether any of the companies or contacts have changed.
                bool exceptArchandDel = (Sql.ExecuteGetFirstValue(Sql.Format("select count(ID) from ContactSync where DateModified > {0} ",
                    new object[] { dateTime })).GetValueOrDefault() > 0);

                if (exceptArchandDel) {
                    r = true;
                }
                else {
                     // The table name goes into the query through Sql.Format; e.g. for table
                     // Product with one row modified since the last start, the count is 1, which
                     // is not 0, so r is true.
                     if (checkTable)
                        r = (Sql.ExecuteGetFirstValue(Sql.Format("select count(ID) from {0} where DateModified > {1} ",
                            new object[] { table, dateTime })).GetValueOrDefault() != 0);
                }
            }


            // The result is recorded even when false, so a later lookup in anythingChanged sees an
            // explicit no-change for this table.
            anythingChanged[table] = r;
            return r;
        }

        //As used in new sync code
        public static List<T> GetObjectListFromBase64<T>(string s) where T : TBase
        {
            // Parses a JSON-style array of base64 strings into objects. Quotes and brackets are
            // stripped, the rest is split on commas, and each non-empty piece is decoded and
            // passed to ObjectForData. For ["x","y"] the text becomes x,y and yields two objects;
            // [] yields an empty list. A bad piece throws FormatException from
            // Convert.FromBase64String, and no list is returned.
            List<T> r = new List<T>();

            //Clear out delimiters
            s = s.Replace("\"", "");
            s = s.Replace("[", "").Replace("]", "");

            foreach (string ss in s.Split(new char[] { ',' }))
            {
                // Empty pieces come from input such as an empty array or a trailing comma, and are
                // skipped.
                if (string.IsNullOrEmpty(ss))
                    continue;

                byte[] data = Convert.FromBase64String(ss);
                r.Add(ObjectForData<T>(data));
            }

            return r;
        }
        /// <summary>
        /// Plain DataContract JSON deserialization into a client-side dummy type. Unlike
        /// ObjectForData it sets no sync flags; addObject uses it only to read a value from the
        /// payload.
        /// </summary>
        public static T DummyObjectForData<T>(byte[] data) where T : Garrora.Data.ClientDummy.ClientSideDummyBase
        {
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));

            using (MemoryStream ms = new MemoryStream(data))
            {
                return (T)ser.ReadObject(ms);                
            }
        }
        /// <summary>
        /// Deserializes JSON into a TBase record and prepares it to be saved as an incoming sync
        /// copy. Initialise runs first, then the flags mark the record as synced and queued, keep
        /// GUIDs from the payload on add and update, skip extra processing in UpdateSpecific and
        /// allow writing archived or deleted rows. Every object from addObject and
        /// GetObjectListFromBase64 passes through here, so a flag changed here affects all incoming
        /// types.
        /// </summary>
        public static T ObjectForData<T>(byte[] data) where T : TBase
        {
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
            using (MemoryStream ms = new MemoryStream(data))
            {
                T t = (T)ser.ReadObject(ms);

                t.Initialise();

                t.IsSkynet = true;

                //Keep the server allocate id
                if (t.ServerID < 0) {
                    // Only a negative ServerID is copied; e.g. ServerID -12 gives
                    // PreviouslyAllocatedID -12, while 0 or a positive value leaves
                    // PreviouslyAllocatedID unchanged.
                    t.PreviouslyAllocatedID = t.ServerID;
                }

                t.AddKeyGUIDOnUpdate = true;
                t.UseSpecifiedGUIDsEvenOnAdd = true;

                t.Queued = true;

                if (t is TCertificateData)
                {
                    // Certificates get a SyncedIn history entry as soon as they are deserialized,
                    // before addObject adds them, using the ID as read from the payload;
                    // GetObjectListFromBase64 also triggers this.
                    TCertificateHistory.Write(((TCertificateData)((object)t)).ID, "Received from cloud", TCertificateHistory.eCertificateHistoryType.SyncedIn);
                }
                t.AvoidDoingAdditionalProcessingInUpdateSpecific = true;
                t.CanUpdateArchivedOrDeleted = true;

                // Copying SyncVersionGUID into SyncPreviousVersionGUID goes together with the
                // duplicate-check flag set next; both are set on every incoming object.
                t.SyncPreviousVersionGUID = t.SyncVersionGUID; //ensure this is correct
                t.ChkForDuplicateSyncVersionGUIDAndDontSaveIfYouFindItInSyncPreviousVersionGUID = true;

                return t;
            }
        }

        #region Database Changes

        /// <summary>
        /// Has the SQL server been updated (either to a new server or a new database)
        /// </summary>
        /// <returns></returns>
        private Boolean DatabaseSeverChanged()
        {
            // Dispatches on the configured database type. Only SQL Server and Access are handled,
            // and any other type throws NotImplementedYet. QuickSync refuses to sync when this
            // returns true.
            if (TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.SQLServer)
            {
                return SQL_DatabaseSeverChanged();
            }
            else if (TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.Access)
            {
                return Access_DatabaseSeverChanged();
            }
            throw new Core.Exceptions.NotImplementedYet("Huh? What Database type?");
        }

        /// <summary>
        /// The database restore is problematic as both service brokers need to be paused (and put back) - impossible for us for a restore from SQL
        /// </summary>
        /// <returns></returns>
        private Boolean DatabaseHasBeenRestored()
        {
            bool r = false;

            Sql.SqlServer.RestoreInfo ri = Sql.SqlServer.GetRestoreInfo();

            return r;

        }

        /// <summary>
        /// Compares three stored identity values with the current ones: the Access file name, the
        /// system GUID from the local-machine certification registry, and the database creation
        /// date. Empty or unset stored values are first filled from the current values, so the
        /// first call after they are cleared finds no difference.
        /// </summary>
        private Boolean Access_DatabaseSeverChanged()
        {
            bool r;

            String garroraSystemGuid = "";
            

                Core.Certification.Registry.CertificationRegistryLocalMachine crlm = new Core.Certification.Registry.CertificationRegistryLocalMachine();
                garroraSystemGuid = crlm.SystemGUID;
            

            
            if (String.IsNullOrEmpty(Settings.System.GarroraSystemGUID))
            {
                Settings.System.GarroraSystemGUID = garroraSystemGuid;
            }

            if (String.IsNullOrEmpty(Settings.System.AccessFilename))
            {
                Settings.System.AccessFilename = TContext.Current.DbConfig.DbName;
            }
            if (Settings.System.AccessCreationDate == DateTime.MinValue)
            {
                Settings.System.AccessCreationDate = Utils.DatabaseCreationDate();
            }


            // Dates are compared by their ToString text, so differences finer than the default
            // format shows are ignored.
            if ((Settings.System.AccessFilename != TContext.Current.DbConfig.DbName) || 
                (Settings.System.GarroraSystemGUID != garroraSystemGuid) || 
                (Settings.System.AccessCreationDate.ToString() != Utils.DatabaseCreationDate().ToString()))

            {
                // The warning lists each stored value beside the current one, including pairs that
                // match, so the log shows which of the three differed.
                StringBuilder sb = new StringBuilder();
                sb.Append("---- Access_DatabaseSeverChanged thinks Access server has changed---- - " + Environment.NewLine);
                sb.Append(Settings.System.AccessFilename + " != " + TContext.Current.DbConfig.DbName + Environment.NewLine);
                sb.Append(Settings.System.GarroraSystemGUID + " != " + garroraSystemGuid + Environment.NewLine);
                sb.Append(Settings.System.AccessCreationDate.ToString() + " != " + Utils.DatabaseCreationDate().ToString());

                TAudit.RemoteWrite(TConst.eRemoteAuditType.Warning, sb.ToString(), "");
                r = true;
            }
            else
            {
                r = false;
            }

            return r;
        }

        /// <summary>
        /// Follows the same pattern for SQL Server with four values: server name, tempdb service
        /// broker GUID, database creation date and database name. Unset values are seeded from the
        /// current ones first, so the first check after seeding passes.
        /// </summary>
        private Boolean SQL_DatabaseSeverChanged()
        {
            if (String.IsNullOrEmpty(Settings.System.SQLServerName))
            {
                Settings.System.SQLServerName = Utils.DatabaseServerName();
            }

            if (String.IsNullOrEmpty(Settings.System.SQLDatabaseName))
            {
                Settings.System.SQLDatabaseName = TContext.Current.DbConfig.DbName;
            }

            if (String.IsNullOrEmpty(Settings.System.SQLServerTempdbServiceBrokerGUID))
            {
                Settings.System.SQLServerTempdbServiceBrokerGUID = Utils.DatabaseTempDBGUID();
            }

            if (Settings.System.SQLServerDBCreation == DateTime.MinValue)
            {
                Settings.System.SQLServerDBCreation = Utils.DatabaseCreationDate();
            }

            bool r;

            // The database name is compared case-insensitively after removing brackets; e.g. a
            // stored [Jobs] and a current simple name jobs count as the same.
            if (Settings.System.SQLServerName != Utils.DatabaseServerName() ||
                Settings.System.SQLServerTempdbServiceBrokerGUID != Utils.DatabaseTempDBGUID() ||
                Settings.System.SQLServerDBCreation.ToString() != Utils.DatabaseCreationDate().ToString() ||
                removeBrackets(Settings.System.SQLDatabaseName.ToString().ToLower()) != TContext.Current.DbConfig.DbNameSimple.ToLower())
            {
                r = true;
            }
            else
            {
                r = false;
            }

            // Unlike the Access check, only a one-line audit is written, without the differing
            // values.
            if (r)
                TAudit.Write(TConst.AuditType.Skynet, "The database server has changed");

            return r;
        }

        /// <summary>
        /// Removes every square bracket; e.g. [Main] becomes Main.
        /// </summary>
        private string removeBrackets(string s)
        {
            return s.Replace("[", "").Replace("]", "");
        }


        #endregion


        /// <summary>
        /// Backed by Settings.Skynet.CancelCurrentSync rather than a field, so anything that reads
        /// or writes that setting shares this value.
        /// </summary>
        private bool CancelRequested
        {
            get { return Settings.Skynet.CancelCurrentSync; }
            set { Settings.Skynet.CancelCurrentSync = value; }
        }

        /// <summary>
        /// Raised through FireQuickSyncCompleteHandler with the success flag and the current
        /// report.
        /// </summary>
        public event QuickSyncCompleteHandler QuickSyncComplete;

        ///<summary>This event handler will call local methods you passed to the events.</summary>
        private void FireQuickSyncCompleteHandler(bool completeWithNoErrors)
        {
            // The SkynetSyncComplete notification is posted only on success, with an empty
            // dictionary; subscribers to QuickSyncComplete are called in both cases.
            if (completeWithNoErrors)
            {
                NotificationController.Instance.PostNotification(this, "SkynetSyncComplete", new Dictionary<object, object>());
            }
            //Check if the delegate is null so we dont throw an exception if there are no 
            //subscribers.
            if (QuickSyncComplete != null)
            {
                // Passes reportObject, which QuickSync set from its report argument and which may
                // be null.
                QuickSyncComplete(this, completeWithNoErrors, this.reportObject);
            }
        }

        /// <summary>
        /// Maps the jobs sync to the main flavour and the certificate sync to Certification; any
        /// other value gives Undefined.
        /// </summary>
        private Core.eMajorFlavour FlavourFromSync(Sync.eSync sync)
        {
            if (sync == eSync.GarroraJobs)
                return Core.eMajorFlavour.Garrora;
            else if (sync == eSync.ELLATRACertificates)
                return Core.eMajorFlavour.Certification;
            else
                return Core.eMajorFlavour.Undefined;
        }


        /// <summary>
        /// Here we're checking to see if a software shared database install may conflict with itself in future if we're not careful
        /// </summary>
        /// <returns></returns>
        public bool SharedDatabasePreSyncChecks()
        {
            // Returns false only when SyncVersion is below 5 and more than one product has used
            // the database, and either _Sync is neither kind or it is the certificate sync without
            // a certificate version of at least 3 alongside a jobs version of exactly 4. E.g.
            // certificate 2 with jobs 4 gives false, which makes QuickSync throw. Certificate 3
            // with jobs 4 gives true, but also sets SyncV5 on the jobs settings.
            if (this.SyncVersion < 5)
            {
                // We only worry about this if Garrora Jobs is already on V5 syncing (and only certificates is on the V4 COLOSSUS loop)
                if (Garrora.RunInfo.HowManyProductsHaveTouchedMe() > 1)
                {
                    if (_Sync == eSync.GarroraJobs)
                    {
                        // There is a lingering chance (and only a chance) that the tables are already sync'd at V5
                        return true;
                    }
                    else if (_Sync == eSync.ELLATRACertificates)
                    {
                        // If Certificates are only V1, then we still support clikjobs-V4-colossus-NOT COLOSSUS5
                        // Once Certificates are bumped to V3, then we have to force and automatic upgrading of Garrora Jobs (but not automatic sync version increment)
                        double version_cert = Settings.Skynet.Certificates.syncVersion;
                        double version_cj = Settings.Skynet.Garrora4.syncVersion;
                        // version_cj is compared with == 4 on a double, so a value such as 4.5
                        // does not match.
                        if (version_cert >= 3 && version_cj == 4)
                        {
                            // BUT first get Garrora jobs to set your V5 preset ready for upgrading later
                            Settings.Skynet.Garrora4.SyncV5 = true;

                            return true;
                        }
                        else
                        {
                            return false;
                        }

                    }
                    else
                    {
                        // Actually I doubt thi can happen.
                        return false;
                    }
                }
                else
                {
                    // Fine, Only one product is using garrora4 syncing !!! or ONLY V4 SYNCING !!!
                    return true;
                }
            }
            else
            {
                // V5 Syncing from Certificates is fine on its own !
                return true;
            }
        }

        /// <summary>
        /// Convenience overload with no report; null is passed on.
        /// </summary>
        public bool QuickSync(eSyncType syncType, string softwareVersion)
        {
            return QuickSync(syncType, softwareVersion, null);
        }

        /// <summary>
        /// Overload with no job list; null jobs means no per-job audit entries are written before
        /// the sync.
        /// </summary>
        public bool QuickSync(eSyncType syncType, string softwareVersion, SkynetReport report)
        {
            return QuickSync(null, syncType, softwareVersion, report);
        }

        /// <summary>
        /// Runs the checks that must pass before a quick sync and then starts it. Early failures
        /// throw SkynetException, or return false when a new registration code was found, without
        /// calling syncFinished. The support check, the in-progress flag and the AllowSyncsToRun
        /// guard each call syncFinished(false, false) and return false. When all checks pass, the
        /// jobs are audited as in progress and _quickSync runs on this thread or on a background
        /// one.
        /// </summary>
        public bool QuickSync(List<TJob> jobs, eSyncType syncType, string softwareVersion, SkynetReport report = null)
        {
            if (_Sync == eSync.GarroraJobs)
                MemoryLogger.MemoryLog(string.Format("Start QuickSync, sync:{0}, syncType:{1}, softwareVersion:{2}, job count:{3}",
                    _Sync, syncType, softwareVersion, jobs == null ? "null" : jobs.Count.ToString()));

            // If Garrora Jobs is already on V5 syncing, and were about to sync Certificates on (the old) V4, lets not be stupid about it !
            if (SharedDatabasePreSyncChecks() == false)
                throw new Core.Exceptions.SkynetException(
                    Core.eSkynetError.General,
                    "Please be aware your Garrora Jobs sync version will need to be updated before you can sync certs." + Environment.NewLine +
                    "Contact Garrora Support to book the upgrade on +44 (0)1632 960000 or email support@vendor.example" + Environment.NewLine + Environment.NewLine +
                    "Before we can upgrade your Garrora Jobs sync please do the following:" + Environment.NewLine + Environment.NewLine +
                    "1. Make sure you have the latest version of Garrora (Help > Check for Updates)." + Environment.NewLine + Environment.NewLine +
                    "2. Make sure all engineers are running the latest version of Garrora Jobs by checking for updates in the app store.");

            Boolean result = true;
            // reportObject is a shared field that addObject and FireQuickSyncCompleteHandler read,
            // so it is replaced here for the whole run, including a background thread started
            // below.
            reportObject = report;
            this.ErrorNumber = 0;
            this.ErrorMessage = "";

            // True for any non-Access database; for Access it depends on IsAccessLocal.
            var isAccessLocal = TContext.Current.DbConfig.DatabaseType != Core.eDatabaseType.Access || Sql.Access.IsAccessLocal();
            if (!isAccessLocal)
                throw new Core.Exceptions.SkynetException(Core.eSkynetError.AccessNotLocal, "Please note, you can only run a sync from the server machine when using an Access database. If you want to be able to sync from multiple machines please contact the team on 01632 960000");

            //We don't want anything to be cached for too long
            if (Settings.Skynet.AllowRandomizedURL)
            {
                Settings.Skynet.RandomizeURL();
            }

            //first check for changed database information - no cloud unless server info matches SOS
            if (DatabaseSeverChanged())
            {
                // Stored identity values are seeded on the first check, so this normally stops a
                // sync only once the server, database name, GUID or creation date differs from
                // what was stored.
                throw new Core.Exceptions.SkynetException(Core.eSkynetError.ServerChanged, "You can't currently sync with Garrora Cloud because it appears your database server has changed.\n\r\n\rPlease contact your administrator.");
            }

            //As above, where we work out if the database has been restored
            if (DatabaseHasBeenRestored())
            {
                throw new Core.Exceptions.SkynetException(Core.eSkynetError.DatabaseRestored, "You can't currently sync with Garrora Cloud because it appears your database has been restored.\n\r\n\rPlease contact your administrator.");
            }

            // These per-product values feed the licence decode, logging, the support check and the
            // thread name; an unknown _Sync throws before any licence work.
            string product_desc;
            string product_key;
            string product_cover;
            string skynet_quicksync_thread_name;
            if (_Sync == eSync.GarroraJobs)
            {
                product_key = TLicence.GarroraJobsProductKey;
                product_desc = "Garrora Jobs";
                product_cover = "Garrora Cover";
                skynet_quicksync_thread_name = "Skynet Quick Sync Thread";
            }
            else if (_Sync == eSync.ELLATRACertificates)
            {
                product_key = Settings.Certification.ELLATRA.TabletLicense;
                product_desc = "Garrora Elec Cert";
                if (TContext.Current.ApplicationFlavour.Minor == Core.eMinorFlavour.GasOmega)
                    product_cover = "ELLATRA Cover";
                else
                    product_cover = "Garrora Cert Cover";
                skynet_quicksync_thread_name = "Skynet Quick Sync Thread [Certification]";
            }
            else
            {
                throw new Core.Exceptions.SkynetException(Core.eSkynetError.General, "Huh? Product type?");
            }

            Core.Licensing.Activation.ActivationInfo ai = new Core.Licensing.Activation.ActivationInfo();
            Core.Licensing.Activation activation = new Core.Licensing.Activation();
            try
            {
                // A failed decode is not fatal here: an ActivationException is mapped to
                // CheckSumOkay = false and handled with the other invalid codes below.
                ai = activation.DecodeProductCode(product_key);
            }
            catch (Core.Licensing.Exceptions.ActivationException)
            {
                ai.CheckSumOkay = false;
            }

            DevelopmentIgnoreLicense = false;

            // With an invalid code, the certificate sync throws only when a key was entered; an
            // empty key, or the jobs sync, goes on to CheckandSaveNewRegistrationCode. Finding a
            // new code returns false so a later attempt can use it; otherwise the sync is refused.
            if (ai.CheckSumOkay == false && DevelopmentIgnoreLicense == false)
            {
                if (string.IsNullOrEmpty(product_key) == false)
                {
                    log("Invalid " + product_desc + " product code");
                    if (_Sync == eSync.ELLATRACertificates) throw new Core.Exceptions.SkynetException(Core.eSkynetError.ProductCodeInvalid, "Invalid product code");
                }

                Registration.GarroraJobs cj = new Registration.GarroraJobs();

                bool b = cj.CheckandSaveNewRegistrationCode();

                if (b == true)
                {
                    log("Found new code.  Will try again later");
                    return false;
                }
                else
                {
                    throw new Core.Exceptions.SkynetException(Core.eSkynetError.ProductCodeInvalid, "Please contact Garrora to purchase additional Licenses");
                }
            }

            // DateTime.MinValue means the decoded code carries no expiry date, so the expiry block
            // is skipped.
            if (ai.Date != DateTime.MinValue)
            {
                if (ai.Date < DateTime.Now)
                {

                    string info = product_desc + " expired on " + ai.Date.ToShortDateString();
                    // Timer is raised only when it is above 0 and below 60; e.g. 15 becomes 60,
                    // while 0 or 120 is left alone.
                    if (Settings.Skynet.Garrora4.Timer > 0 && Settings.Skynet.Garrora4.Timer < 60)
                    {
                        info += (string.Format(" - Reducing timer from {0} to 60 minutes", Settings.Skynet.Garrora4.Timer));
                        Settings.Skynet.Garrora4.Timer = 60;
                    }
                    // More than 90 days past expiry also turns the schedule off; e.g. an expiry
                    // 100 days ago sets Timer to 0 right after it may have been raised to 60.
                    if (ai.Date < DateTime.Now.AddDays(-90))
                    {
                        info += " - Cancelling scheduled sync";
                        Settings.Skynet.Garrora4.Timer = 0;
                        Settings.Skynet.Garrora4.EnableSyncSchedule = false;
                    }

                    log(info);
                    LogToDebug(info);
                    // Every expired path throws after logging; for the certificate sync, a demo
                    // activation changes only the message and the error code.
                    if (_Sync == eSync.ELLATRACertificates)
                    {
                        if (TContext.Current.ActivationInfo.Demo == true)
                        {

                            throw new Core.Exceptions.SkynetException(Core.eSkynetError.ProductExpired, string.Format("Your demo version of {1} expired on {0}", ai.Date.ToShortDateString(), product_desc));
                        }
                        else
                        {
                            throw new Core.Exceptions.SkynetException(Core.eSkynetError.ProductCodeInvalid, string.Format("Your version of {1} expired on {0}", ai.Date.ToShortDateString(), product_desc));
                        }
                    }
                    else
                    {
                        throw new Core.Exceptions.SkynetException(Core.eSkynetError.ProductCodeInvalid, string.Format("Your version of {1} expired on {0}", ai.Date.ToShortDateString(), product_desc));
                    }

                }
            }

            //dates in USA format are bad for skynet, so lets block until this is changed
            System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-GB");

            // Only the short date pattern is compared with en-GB's; a culture such as en-US, with
            // M/d/yyyy, differs from dd/MM/yyyy and stops the sync.
            if (!System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern.Equals(ci.DateTimeFormat.ShortDatePattern))
            {
                string reason = "Garrora Cloud will only sync when in UK date format";
                log(reason);
                LogToDebug(reason);
                throw new Core.Exceptions.SkynetException(Core.eSkynetError.NotUKDateFormat, reason);                
            }            

            bool allowEnglish = true;

            Sync.SkynetProduct currentProduct = new SkynetProduct()
            {
                Covername = product_cover,
                ProductName = product_desc
            };
            if (DevelopmentIgnoreLicense == false)
            {
                if (this.CheckSupportStatus(allowEnglish, currentProduct) == false)
                {
                    syncFinished(false, false);
                    return false;
                }
            }

            String url_host = "";
            // Only the certificate sync picks a host value, depending on UseTestURL; the jobs sync
            // passes an empty string to InitialiseSkynet.
            if (_Sync == eSync.ELLATRACertificates)
            {
                if (Settings.Skynet.UseTestURL == false)
                {   // usual certificate server 
                    url_host = "C";
                }
                else
                {
                    url_host = "";
                }
            }

            this.InitialiseSkynet(false, url_host);

            // The in-progress and AllowSyncsToRun flags are read after InitialiseSkynet, so that
            // call still happens even when the sync stops here.
            if (Settings.Skynet.SkynetSyncInProgress == true)
            {
                log("Sync already running");
                syncFinished(false, false);
                return false;
            }

            if (Settings.Skynet.AllowSyncsToRun == false)
            {
                log("Syncs cannot run because of Settings.Skynet.AllowSyncsToRun = false");
                syncFinished(false, false);
                return false;
            }

            // Holds the IDs of the in-progress audit entries, one per job, for _quickSync; it
            // stays empty for the certificate sync or when no jobs are passed.
            ArrayList saIDs = new ArrayList();

            if (_Sync == eSync.GarroraJobs)
            {
                if (jobs != null && jobs.Count > 0)
                {
                    foreach (TJob t in jobs)
                    {
                        //Do we have contact?
                        int id = 0;
                        // The contact ID falls back to 0 when the current user has no contact.
                        if (TContext.Current.UserInfo.User.Contact != null) { id = TContext.Current.UserInfo.User.Contact.ID; }

                        saIDs.Add
                        (
                            TSkynetAudit.Log(TSkynetAudit.eActions.InProgress,
                              Settings.Skynet.getSkynetGUID(_Sync, this.SyncVersion), id, "Garrora4Local", typeof(TJob).ToString(), t.ID, t.SyncGUID, t.SyncVersionGUID, 0)
                        );
                    }
                }
            }

            // An empty server code is logged as A (default).
            log(string.Format("Starting. URL {0}. DB Server {1}, {2}", new Url().SkynetURL, (Settings.Skynet.SkyNet_ServerCode(_Sync, this.SyncVersion) == "" ? "A (default)" : Settings.Skynet.SkyNet_ServerCode(_Sync, this.SyncVersion)), (Settings.Skynet.UseSSL ? "(SSL)" : "(no SSL)")));

            // In threaded mode QuickSync returns true as soon as the background thread starts, so
            // result says nothing about the sync's outcome; IsBackground lets the process exit
            // without waiting for the thread.
            if (this.ThreadedMode)
            {
                Thread t = new Thread(() => _quickSync(jobs, saIDs, syncType, softwareVersion, 0))
                {                    
                    Name = skynet_quicksync_thread_name,
                    IsBackground = true
                };
                t.Start();
            }
            else
            {
                result = _quickSync(jobs, saIDs, syncType, softwareVersion, 0);
            }

            // In threaded mode this end entry is written while _quickSync may still be running.
            if (_Sync == eSync.GarroraJobs)
                MemoryLogger.MemoryLog(string.Format("End QuickSync, sync:{0}, syncType:{1}, softwareVersion:{2}, job count:{3}",
                    _Sync, syncType, softwareVersion, jobs == null ? "null" : jobs.Count.ToString()));

            return result;
        }
    }
}
