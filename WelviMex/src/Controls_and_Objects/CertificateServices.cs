/*
 * Pulls certificate and print templates from the server into the local template table, and
 * creates, numbers, opens and edits certificates built from those templates. Each of the two sync
 * paths fills one SyncReportObject, sends it through the optional progress handler at each step,
 * and in a finally block reports the finish and calls the completion handler whether or not the
 * steps succeeded. AllCertificates and CertificateMaps are cached in fields guarded by public
 * flags, and the sync paths set those flags to false so the next read reloads from the database.
 * Opening a certificate loads the stored template JSON, restores or builds its property map,
 * applies defaults, and passes GetCertificateWindow to the window manager as the window factory.
 * Order numbering reads AllCertificates and may run a full template sync itself before it creates
 * any numbers.
 */
namespace WelviMex.Controls_and_Objects
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using Garrora;
    using Garrora.CertificateBuilder.Core;
    using static Garrora.CertificateBuilder.Core.Application.ApplicationCommon;
    using Garrora.CertificateBuilder.Core.Calculation.Calculators;
    using Garrora.CertificateBuilder.Core.CertificateCore;
    using Garrora.CertificateBuilder.Core.Controls;
    using Garrora.CertificateBuilder.Core.Network;
    using Garrora.CertificateBuilder.Core.Network.CertificateTemplateMappingTransports;
    using Garrora.CertificateBuilder.Core.Print;
    using NorvaRo.Helpers;
    using NorvaRo.BuildCertificate;
    using static NorvaRo.CertificateWindowBootstrap;
    using NorvaRo.Controls;
    using NorvaRo.Controls.ApplicationWindows;
    using NorvaRo.Controls.SystemWindows;
    using NorvaRo.Controls.SystemWindows.Certificates;
    using NorvaRo.Controls.SystemWindows.Signatures;
    using NorvaRo.HelperWindow.ResultContainers;
    using WelviMex.Controls_and_Objects.Models;
    using WelviMex.Models;
    using WelviMex.Controls_and_Objects.Services.Sync;
    using WelviMex.Views.Certificates;
    using WelviMex.Views.Certificates.History;
    using WelviMex.Views.Certificates.MaxZs;
    using WelviMex.Views.Equipment;
    using WelviMex.Views.Sync;
    using CertMaps = Garrora.CertificateBuilder.Core.CertificateCore;
    using GarroraData = Garrora.Data;
    using CertificateCore = Garrora.CertificateBuilder.Core.CertificateCore;
    using CertificateBuilder = Garrora.CertificateBuilder;
    using Garrora.CertificateBuilder.Core.Processors;
    using Data_Classes = Garrora.Data_Classes;
    using Core.Exceptions;

    /// <summary>
    /// Instance state is the two caches and one shared RestHelper. Several members reach this
    /// service through App.ApplicationContainer.CertificateServices rather than through this, so
    /// they act on that instance and its caches.
    /// </summary>
    public class CertificateServices
    {
        /// <summary>
        /// While false, every read of CertificateMaps clears _CertificateMaps and rebuilds it from
        /// the stored map rows. The incremental sync sets it to false after it writes downloaded
        /// maps, so the new maps show up on the next read.
        /// </summary>
        public bool CERTIFICATE_MAPS_CACHED = false;
        /// <summary>
        /// Backing list for AllCertificates. It is null until the first read, then holds the
        /// templates from enabled packs sorted by ShortCode.
        /// </summary>
        private List<GarroraData.TVerifiedTemplate> _AllCertificates = null;
        /// <summary>
        /// AllCertificates sets this to true once it has built its list, and both sync paths set it
        /// to false after changing template rows. Without that reset, callers would go on seeing
        /// the template list as it stood before the sync.
        /// </summary>
        public bool ALLTEMAPLTES__CACHED = false;

        /// <summary>
        /// A single RestHelper that every server call in this class goes through.
        /// </summary>
        private readonly RestHelper helper = RestHelper.GetInstance(false);

        /// <summary>
        /// Cleared and refilled in place rather than replaced, so a list a caller already holds
        /// changes on the next uncached read.
        /// </summary>
        private List<CertMaps.CertificateMap> _CertificateMaps = new List<CertMaps.CertificateMap>();

        /// <summary>
        /// The null-conditional call lets a sync run with no progress handler, which is how
        /// CreateCertificateNumbersFromOrder calls it.
        /// </summary>
        private void UpdateProgress(GenericSync.OnReportProgressHandler progressHandler, SyncReportObject report)
        {
            progressHandler?.Invoke(report);
        }

        /// <summary>
        /// Runs synchronously on the caller's thread, and either handler may be null.
        /// CreateCertificateNumbersFromOrder depends on this: it calls here with both handlers null
        /// and then reads AllCertificates as soon as the call returns.
        /// </summary>
        public void SyncroniseVerifiedTemplateList(GenericSync.OnReportProgressHandler progressHandler,
                                                   GenericSync.OnCompleteHandler completeHandler,
                                                   bool forceAll = false)
        {

            // The ELLATRA flavour uses the incremental server call and also refreshes breakers,
            // cert tool data, template maps and CSV mappings. The generic path only handles packs,
            // templates and categories.
            if (App.ApplicationContainer.ApplicationMinorFlavour == Core.eMinorFlavour.Ellatra)
            {
                SyncroniseVerifiedTemplateList_ELLATRA(progressHandler, completeHandler, forceAll);
            }
            else
            {
                SyncroniseVerifiedTemplateList_Generic(progressHandler, completeHandler, forceAll);
            }
        }

        /// <summary>
        /// Sets the current and overall counters to the values given and sets both messages,
        /// leaving CurrentMax and OverallMax as they were, then raises the handler. For example,
        /// report(2, 2, "", "Getting categories from server", ...) moves both bars to step 2 of 6.
        /// Callers must write this.report because a local variable of the same name shadows this
        /// method.
        /// </summary>
        private void report(int current, int overall, string message, string overallMessage, GenericSync.OnReportProgressHandler handler, SyncReportObject report)
        {
            report.CurrentItem = current;
            report.OverallItem = overall;
            report.CurrentMessage = message;
            report.OverallMessage = overallMessage;

            handler?.Invoke(report);
        }

        /// <summary>
        /// Pack-based sync. It refreshes local pack rows from the server's pack list for the
        /// activation code, asks the server for the installed schemas of each local pack, and
        /// merges them into one list with a single entry per SchemaGUID. It then inserts new
        /// templates and rewrites changed ones with their full schema data. Categories are written
        /// after the template loop. An exception skips the remaining steps, but the finally block
        /// still finishes the report.
        /// </summary>
        private void SyncroniseVerifiedTemplateList_Generic(GenericSync.OnReportProgressHandler progressHandler,
                                                            GenericSync.OnCompleteHandler completeHandler,
                                                            bool forceAll = false)
        {
            // One report object serves every step. Both bars start at step 1 of 6, and CurrentMax
            // is later switched to the template count while templates are processed.
            SyncReportObject report = new SyncReportObject();

            report.CurrentMax = 6;
            report.OverallMax = 6;

            report.CurrentItem = 1;
            report.OverallItem = 1;

            report.OverallMessage = "Getting certificates from server...";
            UpdateProgress(progressHandler, report);

            bool forceUpdateAll = false;

            try
            {

                // The running assembly's version as a string, or null when it has none. It is
                // passed to each schema request below.
                string cliCertVer = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString();

                string activationCode = TContext.Current.ActivationInfo.ActivationCode;
                // In RemoteWeb mode the registered licence from the syncable settings replaces the
                // local activation code as the key sent to the server.
                if (App.ApplicationContainer.ApplicationMode == eApplicationMode.RemoteWeb)
                {
                    activationCode = Settings.Syncable.RegisteredLicence;
                }

                List<VerifiedSchema> allCerts = new List<VerifiedSchema>();
                List<GarroraData.TVerifiedTemplate> currentEntities = GarroraData.TVerifiedTemplate.GetList(-1, false, false);

                List<SchemaVersionData> schemaVersionList = new List<SchemaVersionData>();

                foreach (GarroraData.TVerifiedTemplate vTemp in currentEntities)
                {
                    schemaVersionList.Add(new SchemaVersionData()
                    {
                        SchemaGUID = vTemp.SchemaGUID,
                        SchemaVersion = vTemp.SchemaVersion
                    });
                }

                // A pack that is not yet stored is added enabled, with the server's group ID. For
                // a pack that is already stored only the title and colour are refreshed, so
                // IsEnabled and the group ID keep their local values across syncs.
                foreach (Garrora.CertificateBuilder.Core.Network.CertificatePack p in helper.GetCertificatePacks(activationCode))
                {
                    var packData = Garrora.Data.TVerifiedTemplatePack.Get(p.PackGuid);

                    if (packData == null)
                    {
                        GarroraData.TVerifiedTemplatePack n = new GarroraData.TVerifiedTemplatePack();
                        n.PackGuid = p.PackGuid;
                        n.Client_Title = p.PackTitle;
                        n.BaseColourHex = p.BaseColourHex;
                        n.CertificateGroupID = p.GroupID;
                        n.IsEnabled = true;
                        n.Add(false);
                        n.Update();
                    }
                    else
                    {
                        packData.Client_Title = p.PackTitle;
                        packData.BaseColourHex = p.BaseColourHex;
                        packData.Update();
                    }
                }

                var filteredCertificateList = new List<VerifiedSchema>();
                // Schemas are collected pack by pack. A schema with GroupID above zero is tagged
                // with the pack's guid and any other gets an empty PackGuid. When the same
                // SchemaGUID comes back for several packs, only the first is kept, so the order of
                // the local pack list decides which PackGuid a shared schema ends up with.
                foreach (GarroraData.TVerifiedTemplatePack pack in GarroraData.TVerifiedTemplatePack.GetList(false))
                {
                    foreach (VerifiedSchema vs2 in helper.GetInstalledCertificateSchemas(GarroraData.TVerifiedTemplate.eTemplateType.All, false, true, pack, cliCertVer))
                    {
                        if (vs2.GroupID > 0)
                        {
                            vs2.PackGuid = pack.PackGuid;
                        }
                        else
                        {
                            vs2.PackGuid = "";
                        }

                        if (filteredCertificateList.Find(o => o.SchemaGUID == vs2.SchemaGUID) == null)
                        {
                            filteredCertificateList.Add(vs2);
                        }
                    }
                }
                allCerts.AddRange(filteredCertificateList);

                this.report(2, 2, "", "Getting categories from server", progressHandler, report);
                CategorySchema cats = helper.GetCategories();

                this.report(3, 3, "", "Getting local certificates for comparision", progressHandler, report);
                // Reloaded just before the comparison, so the SchemaGUID lookups below use the
                // table as it stands after the pack step.
                currentEntities = GarroraData.TVerifiedTemplate.GetList(-1, false, false);

                // CurrentMax now counts templates. CurrentItem is the zero-based index of the
                // template being processed, so the last of ten templates shows as 9 of 10 until
                // the categories step resets the counters.
                report.CurrentItem = 0;
                report.CurrentMax = allCerts.Count;
                report.OverallItem = 4;
                report.OverallMessage = "Processing";
                UpdateProgress(progressHandler, report);

                int l = 0;

                foreach (VerifiedSchema template in allCerts)
                {
                    report.CurrentItem = l;
                    report.CurrentMax = allCerts.Count;
                    report.OverallItem = 4;
                    report.CurrentMessage = template.Description;
                    report.OverallMessage = "Processing";
                    UpdateProgress(progressHandler, report);

                    l++;
                    // A linear search for each server template. With n server templates and m
                    // local rows the loop makes up to n×m comparisons.
                    GarroraData.TVerifiedTemplate currentTemplate = currentEntities.Find(t => t.SchemaGUID == template.SchemaGUID);

                    VerifiedSchema templateschema = null;

                    if (currentTemplate != null)
                    {
                        // The full schema is fetched for every existing template, even one that is
                        // not rewritten, because templateschema is also needed for the
                        // user-settings merge after this branch.
                        templateschema = helper.GetSingleCert(currentTemplate.SchemaGUID, cliCertVer, false);
                        // Unlike the ELLATRA path, a change of pack alone is enough to rewrite
                        // the template, so moving a template between packs updates its PackGuid.
                        if (currentTemplate.SchemaVersion != template.SchemaVersion || forceUpdateAll || currentTemplate.PackGuid != template.PackGuid)
                        {
                            currentTemplate.Description = template.Description;
                            currentTemplate.ShortCode = template.ShortCode;
                            currentTemplate.SchemaVersion = template.SchemaVersion;
                            currentTemplate.TemplateType = template.TemplateType;
                            currentTemplate.CategoryID = template.CategoryID;
                            currentTemplate.Published = template.Published;
                            currentTemplate.BaseColourHex = template.BaseColourHex;
                            currentTemplate.PackGuid = template.PackGuid;

                            if (template.TemplateType == GarroraData.TVerifiedTemplate.eTemplateType.Print)
                            {
                                currentTemplate.SchemaData = System.Text.UTF8Encoding.UTF8.GetBytes(templateschema.SchemaDataString);
                            }
                            else
                            {
                                currentTemplate.SchemaData = System.Text.UTF8Encoding.UTF8.GetBytes(templateschema.SchemaDataString);
                            }
                            currentTemplate.Update();
                        }
                    }
                    else
                    {
                        // A template missing locally gets its full schema fetched and a new row
                        // built from the list entry's fields plus the schema data.
                        templateschema = helper.GetSingleCert(template.SchemaGUID, cliCertVer, false);
                        GarroraData.TVerifiedTemplate temp = new GarroraData.TVerifiedTemplate
                        {
                            Description = template.Description,
                            ShortCode = template.ShortCode,
                            SchemaGUID = template.SchemaGUID,
                            TemplateType = template.TemplateType,
                            SchemaVersion = template.SchemaVersion,
                            CategoryID = template.CategoryID,
                            Published = template.Published,
                            BaseColourHex = template.BaseColourHex,
                            PackGuid = template.PackGuid
                        };

                        try
                        {
                            if (template.TemplateType == GarroraData.TVerifiedTemplate.eTemplateType.Print)
                            {
                                temp.SchemaData = System.Text.UTF8Encoding.UTF8.GetBytes(templateschema.SchemaDataString);
                            }
                            else
                            {
                                temp.SchemaData = System.Text.UTF8Encoding.UTF8.GetBytes(templateschema.SchemaDataString);
                            }
                            // Add(false) is followed by Update to store the row. If the insert
                            // raises a key violation, the pending row is cancelled, an error is
                            // written to the audit log, and the loop moves on to the next
                            // template.
                            temp.Add(false);
                            temp.Update();
                        }
                        catch (GarroraKeyViolation)
                        {
                            temp.Cancel();
                            GarroraData.TAudit.Write(Garrora.TConst.AuditType.Error, "Key Vialoation, Temaplte Guid already exisits");
                        }
                    }
                    // This runs for every listed template whose fetched schema is a certificate
                    // rather than a print template. It merges that template's user settings into
                    // the stored per-schema settings even when the template row itself was left
                    // unchanged.
                    if (templateschema != null)
                    {
                        if (templateschema.TemplateType == GarroraData.TVerifiedTemplate.eTemplateType.Certificate)
                        {
                            ProcessCertificateUserProperties(templateschema);
                        }
                    }
                }

                report.CurrentMax = 5;
                report.CurrentItem = 4;
                report.OverallItem = 4;
                report.OverallMessage = "Updating categories";
                UpdateProgress(progressHandler, report);
                // The categories fetched at step 2 are written only after all templates have been
                // processed. A failure during the template loop therefore leaves the categories as
                // they were.
                CategorySchema.UpdateDatabase(cats);

                // Clears the AllCertificates cache so the next read picks up the rows inserted or
                // rewritten above.
                ALLTEMAPLTES__CACHED = false;
            }
            catch (Exception ex)
            {
                // Any server or database exception ends the remaining steps and is written only to
                // the console. The caller still gets the finish report and the completion call,
                // with no error passed to either.
                Console.Write(ex.ToString());
            }
            finally
            {
                // Runs on success and on failure: it marks the report finished, sends it one last
                // time, and then calls the completion handler if one was given.
                report.Finish();
                UpdateProgress(progressHandler, report);

                if (completeHandler != null)
                {
                    completeHandler();
                }

            }

        }

        /// <summary>
        /// Incremental sync. It sends the local guid and version pairs to the server and processes
        /// only the templates the server returns. It has no pack handling, and an existing template
        /// is rewritten only when its version differs. After the categories it refreshes the
        /// breaker tables, the cert tool data, the template maps and the CSV import mappings, all
        /// reported as step 5 of 6.
        /// </summary>
        private void SyncroniseVerifiedTemplateList_ELLATRA(GenericSync.OnReportProgressHandler progressHandler,
                                                            GenericSync.OnCompleteHandler completeHandler,
                                                            bool forceAll = false)
        {
            SyncReportObject report = new SyncReportObject();

            report.CurrentMax = 6;
            report.OverallMax = 6;

            report.CurrentItem = 1;
            report.OverallItem = 1;

            report.OverallMessage = "Getting certificates from server...";
            UpdateProgress(progressHandler, report);

            bool forceUpdateAll = false;

            try
            {

                string cliCertVer = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString();

                string activationCode = TContext.Current.ActivationInfo.ActivationCode;
                if (App.ApplicationContainer.ApplicationMode == eApplicationMode.RemoteWeb)
                {
                    activationCode = Settings.Syncable.RegisteredLicence;
                }

                List<VerifiedSchema> allCerts = new List<VerifiedSchema>();
                List<GarroraData.TVerifiedTemplate> currentEntities = GarroraData.TVerifiedTemplate.GetList(-1, false, false);

                // The SchemaGUID and SchemaVersion of every local template become the request
                // payload. The server uses them to decide which templates to return.
                List<SchemaVersionData> schemaVersionList = new List<SchemaVersionData>();

                foreach (GarroraData.TVerifiedTemplate vTemp in currentEntities)
                {
                    schemaVersionList.Add(new SchemaVersionData()
                    {
                        SchemaGUID = vTemp.SchemaGUID,
                        SchemaVersion = vTemp.SchemaVersion
                    });
                }

                allCerts.AddRange(helper.GetAllUpdatedCerts(GarroraData.TVerifiedTemplate.eTemplateType.All, false, false, activationCode, schemaVersionList, cliCertVer));

                report.CurrentItem = 2;
                report.OverallItem = 2;
                report.OverallMessage = "Getting categories from server";
                UpdateProgress(progressHandler, report);
                CategorySchema cats = helper.GetCategories();

                report.CurrentItem = 3;
                report.OverallItem = 3;
                report.OverallMessage = "Getting local certificates for comparision";
                UpdateProgress(progressHandler, report);
                currentEntities = GarroraData.TVerifiedTemplate.GetList(-1, false, false);

                report.CurrentItem = 0;
                report.CurrentMax = allCerts.Count;
                report.OverallItem = 4;
                report.OverallMessage = "Processing";
                UpdateProgress(progressHandler, report);

                int l = 0;

                foreach (VerifiedSchema template in allCerts)
                {
                    report.CurrentItem = l;
                    report.CurrentMax = allCerts.Count;
                    report.OverallItem = 4;
                    report.CurrentMessage = template.Description;
                    report.OverallMessage = "Processing";
                    UpdateProgress(progressHandler, report);

                    l++;
                    GarroraData.TVerifiedTemplate currentTemplate = currentEntities.Find(t => t.SchemaGUID == template.SchemaGUID);

                    VerifiedSchema templateschema = null;

                    if (currentTemplate != null)
                    {
                        templateschema = helper.GetSingleCert(currentTemplate.SchemaGUID, cliCertVer, false);
                        // PackGuid is neither compared nor written on this path, and new rows
                        // below are created without it. AllCertificates' pack filter therefore
                        // sees only the PackGuid that a row already had.
                        if (currentTemplate.SchemaVersion != template.SchemaVersion || forceUpdateAll)
                        {
                            currentTemplate.Description = template.Description;
                            currentTemplate.ShortCode = template.ShortCode;
                            currentTemplate.SchemaVersion = template.SchemaVersion;
                            currentTemplate.TemplateType = template.TemplateType;
                            currentTemplate.CategoryID = template.CategoryID;
                            currentTemplate.Published = template.Published;
                            currentTemplate.BaseColourHex = template.BaseColourHex;

                            if (template.TemplateType == GarroraData.TVerifiedTemplate.eTemplateType.Print)
                            {
                                currentTemplate.SchemaData = System.Text.UTF8Encoding.UTF8.GetBytes(templateschema.SchemaDataString);
                            }
                            else
                            {
                                currentTemplate.SchemaData = System.Text.UTF8Encoding.UTF8.GetBytes(templateschema.SchemaDataString);
                            }
                            currentTemplate.Update();
                        }
                    }
                    else
                    {
                        templateschema = helper.GetSingleCert(template.SchemaGUID, cliCertVer, false);
                        GarroraData.TVerifiedTemplate temp = new GarroraData.TVerifiedTemplate
                        {
                            Description = template.Description,
                            ShortCode = template.ShortCode,
                            SchemaGUID = template.SchemaGUID,
                            TemplateType = template.TemplateType,
                            SchemaVersion = template.SchemaVersion,
                            CategoryID = template.CategoryID,
                            Published = template.Published,
                            BaseColourHex = template.BaseColourHex
                        };
                        try
                        {
                            if (template.TemplateType == GarroraData.TVerifiedTemplate.eTemplateType.Print)
                            {
                                temp.SchemaData = System.Text.UTF8Encoding.UTF8.GetBytes(templateschema.SchemaDataString);
                            }
                            else
                            {
                                temp.SchemaData = System.Text.UTF8Encoding.UTF8.GetBytes(templateschema.SchemaDataString);
                            }
                            temp.Add(false);
                            temp.Update();
                        }
                        catch (GarroraKeyViolation)
                        {
                            temp.Cancel();
                            GarroraData.TAudit.Write(Garrora.TConst.AuditType.Error, "Key Vialoation, Temaplte Guid already exisits");
                        }
                    }
                    if (templateschema != null)
                    {
                        if (templateschema.TemplateType == GarroraData.TVerifiedTemplate.eTemplateType.Certificate)
                        {
                            ProcessCertificateUserProperties(templateschema);
                        }
                    }
                }

                report.CurrentMax = 5;
                report.CurrentItem = 4;
                report.OverallItem = 4;
                report.OverallMessage = "Updating categories";
                UpdateProgress(progressHandler, report);
                CategorySchema.UpdateDatabase(cats);

                ALLTEMAPLTES__CACHED = false;

                report.CurrentMax = 6;
                report.CurrentItem = 5;
                report.OverallItem = 5;
                report.OverallMessage = "Updating breakers";
                UpdateProgress(progressHandler, report);

                // Breaker data is saved to the breaker collection's file, and then MaxZSCalculator
                // reloads so the calculator reads the new tables. A FuseAndBreakerException
                // becomes a closable error notification and the sync goes on. Any other exception
                // falls through to the outer catch and ends the sync.
                var breakerdata = helper.GetBreakerData();
                if (breakerdata != null)
                {
                    string saveLocaction = System.IO.Path.Combine(FuseAndBreakerCollection.FileLocation, FuseAndBreakerCollection.Filename);
                    try
                    {
                        breakerdata.Save(saveLocaction);
                        MaxZSCalculator.Reload();
                    }
                    catch (FuseAndBreakerCollection.FuseAndBreakerException ex)
                    {
                        App.ApplicationContainer.Notifications.AddNotification(new NotificationItemModel
                        {
                            AllowClose = true,
                            Message = ex.Message,
                            Type = GarroraData.eNotificationType.Error,
                            Title = "Error downloading MaxZs tables"
                        }, false);
                    }
                }

                //download and install the max cert tool data
                report.CurrentMax = 6;
                report.CurrentItem = 5;
                report.OverallItem = 5;
                report.OverallMessage = "Updating cert tool data";
                UpdateProgress(progressHandler, report);

                // Cert tool data is handed to SystemCertLookupItem.process. Any exception there
                // becomes a closable notification, so the map and CSV steps still run.
                var certToolData = helper.GetCertToolData();
                if (certToolData != null)
                {
                    try
                    {
                        SystemCertLookupItem.process(certToolData);
                    }
                    catch (Exception ex)
                    {
                        App.ApplicationContainer.Notifications.AddNotification(new NotificationItemModel
                        {
                            AllowClose = true,
                            Message = ex.Message,
                            Type = GarroraData.eNotificationType.Error,
                            Title = "Error downloading cert tools"
                        }, false);
                    }
                }

                //download new cert maps
                report.CurrentMax = 6;
                report.CurrentItem = 5;
                report.OverallItem = 5;
                report.OverallMessage = "Updating template maps";
                UpdateProgress(progressHandler, report);

                // The request lists the MapGUID and Version of each stored map. A row whose Data
                // deserialises to null is left out of the request but can still be matched when
                // the response is written back.
                TemplateMappingUpdateRequest updateRequest = new TemplateMappingUpdateRequest();
                var mapsInLocalDatabase = GarroraData.TAuxiliaryData.GetList(GarroraData.TAuxiliaryData.eAuxiliaryDataType.CertificateMap);

                foreach (var item in mapsInLocalDatabase)
                {
                    var deserObj = Newtonsoft.Json.JsonConvert.DeserializeObject<CertMaps.CertificateMap>(item.Data);
                    if (deserObj != null)
                    {
                        updateRequest.Maps.Add(new TemplateMap()
                        {
                            MapGUID = deserObj.MapGUID,
                            MapVersion = deserObj.Version
                        });
                    }
                }

                // Each returned map is matched to a stored row by Data2, which holds the MapGUID
                // written on insert. A new map gets a row with its serialised JSON in Data, and an
                // existing row has only Data replaced.
                var maps = helper.GetCertificateTemplateMaps(updateRequest);

                foreach (var map in maps)
                {
                    var currentMap = mapsInLocalDatabase.Find(o => o.Data2 == map.MapGUID);
                    if (currentMap == null)
                    {
                        GarroraData.TAuxiliaryData tmapdata = new GarroraData.TAuxiliaryData();
                        tmapdata.Data = Newtonsoft.Json.JsonConvert.SerializeObject(map);
                        tmapdata.Data2 = map.MapGUID;
                        tmapdata.DataType = GarroraData.TAuxiliaryData.eAuxiliaryDataType.CertificateMap;

                        tmapdata.Add();
                        tmapdata.Update();
                    }
                    else
                    {
                        currentMap.Data = Newtonsoft.Json.JsonConvert.SerializeObject(map);
                        currentMap.Update();
                    }
                }

                // Clears the CertificateMaps cache so the next read deserialises the rows written
                // above.
                CERTIFICATE_MAPS_CACHED = false;

                //update the existing csv import mappings
                report.CurrentMax = 6;
                report.CurrentItem = 5;
                report.OverallItem = 5;
                report.OverallMessage = "Updating Csv Import Mapping";
                UpdateProgress(progressHandler, report);

                //get the list of current import mapping on the system
                var currentImportMappings = GarroraData.TAuxiliaryData.GetList(GarroraData.TAuxiliaryData.eAuxiliaryDataType.CsvOfflineProcessMappings);
                // CSV mappings are only refreshed when at least one is stored locally. The index
                // response acts as a gate: when it is null, no mapping is fetched.
                if (currentImportMappings.Count > 0)
                {
                    //there are some local mappeings, get the index
                    var index = new CsvImportMappingIndexRequest(App.ApplicationContainer.ApplicationMinorFlavour);
                    var reponse = helper.GetCsvImportMappingsIndex(index);

                    if (reponse != null)
                    {
                        //a response contains an index of all mappings on the server for this product flavour, go through all local mappings
                        foreach (var localMapping in currentImportMappings)
                        {
                            //lest work out the true map file anem on the server (as the client name may havve changed, this info is in the file name aswell)
                            var localMappingObj = Newtonsoft.Json.JsonConvert.DeserializeObject<CsvImportMapping>(localMapping.Data);

                            //request the file from the server from the local mapping file name
                            var serverMapping = helper.GetCsvImportMapping(new CsvImportMappingRequest(localMappingObj.FileName));

                            //compare to see if it is newer
                            if (serverMapping != null && serverMapping.DateModified > localMappingObj.DateModified)
                            {
                                localMapping.Data = Newtonsoft.Json.JsonConvert.SerializeObject(serverMapping);
                                localMapping.Update();
                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // Any exception ends the remaining stages, so for example a failed map download
                // means the CSV mappings are not checked. The finally block still reports the
                // finish and calls the completion handler.
                Console.Write(ex.ToString());
            }
            finally
            {
                report.Finish();
                UpdateProgress(progressHandler, report);

                if (completeHandler != null)
                {
                    completeHandler();
                }

            }


        }

        /// <summary>
        /// Merges a certificate template's UserSettings section into the stored per-schema settings
        /// row, keyed by the setting type and SchemaGUID. The template decides which settings exist
        /// and what their metadata is, while stored values survive for settings whose GUID matches.
        /// A template with no user settings leaves any stored row untouched, and no row is created
        /// for it.
        /// </summary>
        internal static void ProcessCertificateUserProperties(VerifiedSchema schema)
        {
            var userProperties = Garrora.CertificateBuilder.Core.Certificate.GetSchemaSection<List<CertificateUserSetting>>(schema.SchemaDataString, "UserSettings");

            if (userProperties != null && userProperties.Count > 0)
            {
                var current = GarroraData.TAuxiliaryData.Get(GarroraData.TAuxiliaryData.eAuxiliaryDataType.CertificateUserSetting, schema.SchemaGUID);
                if (current == null)
                {
                    current = new GarroraData.TAuxiliaryData();
                    current.DataType = GarroraData.TAuxiliaryData.eAuxiliaryDataType.CertificateUserSetting;
                    current.SchemaGuid = schema.SchemaGUID;
                    current.Description = $"{schema.ShortCode} - {schema.Description}";
                    // The new row is added with empty Data. The merged JSON is written by the
                    // Update at the end of the try block.
                    current.Add();
                }

                //process the settings as a deserialise user set
                try
                {
                    ClientUserSettings setting = null;
                    // Serialising a null settings object produces the text "null", so both that
                    // text and blank Data are treated as no stored settings.
                    if (string.IsNullOrWhiteSpace(current.Data) || current.Data == "null")
                    {
                        setting = new ClientUserSettings();
                    }
                    else
                    {
                        setting = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientUserSettings>(current.Data);
                    }

                    //first we will update the offline set with the new properties and setting.
                    foreach (var s in userProperties)
                    {
                        // Settings are matched by GUID, so a renamed or re-described setting keeps
                        // its stored value as long as its GUID stays the same.
                        var currentItemInOfflineSet = setting.Settings.Find(o => o.GUID == s.GUID);
                        if (currentItemInOfflineSet == null)
                        {
                            //new setting, just add it
                            setting.Settings.Add(s);
                        }
                        else
                        {
                            //not new, update it as will but not the value, the template defines the settings
                            currentItemInOfflineSet.IsType = s.IsType;
                            currentItemInOfflineSet.Property = s.Property;
                            currentItemInOfflineSet.Type = s.Type;
                            currentItemInOfflineSet.Description = s.Description;
                            currentItemInOfflineSet.ValueType = s.ValueType;
                            // The order follows the template's list. For example, template
                            // settings [A, B, C] give A, B and C order indexes 0, 1 and 2. Newly
                            // added settings are the template's own objects, so they keep whatever
                            // OrderIndex the template gave them.
                            currentItemInOfflineSet.OrderIndex = userProperties.IndexOf(s);
                        }
                    }

                    //now look for any extra properties that are in the offline set but not in the cert template setting given
                    //these need to be removed
                    for (int i = setting.Settings.Count - 1; i >= 0; i--)
                    {
                        var clientSetting = setting.Settings[i];
                        if (userProperties.Find(o => o.GUID == clientSetting.GUID) == null)
                        {
                            setting.Settings.Remove(clientSetting);
                        }
                    }

                    //write the usr setting back with all the deletions and the updates
                    current.Data = Newtonsoft.Json.JsonConvert.SerializeObject(setting);
                    current.Update();
                }
                catch (Exception ex)
                {
                    // A failure inside the merge, such as Data that cannot be deserialised, is
                    // only written to the audit log and the stored Data is left as it was.
                    // Failures in the lookup or Add before the try block propagate to the sync's
                    // outer catch.
                    GarroraData.TAudit.Write(Garrora.TConst.AuditType.GarroraClientError, ex.Message);
                }
            }
        }

        internal static GarroraData.TAuxiliaryData ProcessCertificateReminderProperties(VerifiedSchema schema)
        {

            return null;
        }

        /// <summary>
        /// Reads the product from the XML config file and returns null when the file could not be
        /// read. Otherwise it requests the certificate orders for the company, account number and
        /// product code, using request version 2.
        /// </summary>
        public CertificateNumbersResponse GetOrders()
        {
            var productData = Garrora.Utilities.ConfigFile.ReadProductFromXMLConfigFile(false);
            if (productData != null && !productData.ExceptionOccuredReadingFile)
            {
                var request = new CertificateNumbersRequest()
                {
                    CompanyName = productData.CompanyName,
                    NICECICAccountNumber = Settings.Certification.ELLATRA.AccountNumber,
                    ProductCode = productData.ProductCode,
                    RequestVersion = 2
                };

                return helper.GetCertificateOrders(request);
            }

            return null;
        }

        /// <summary>
        /// Builds the same fields as GetOrders plus OrderID, and reads the config file again on
        /// every call.
        /// </summary>
        public DownloadOrderResponse GetOrder(int OrderID)
        {
            var productData = Garrora.Utilities.ConfigFile.ReadProductFromXMLConfigFile(false);
            var request = new DownloadOrderRequest()
            {
                OrderID = OrderID,
                CompanyName = productData.CompanyName,
                NICECICAccountNumber = Settings.Certification.ELLATRA.AccountNumber,
                ProductCode = productData.ProductCode,
                RequestVersion = 2
            };

            return helper.DownloadOrder(request);
        }

        public void SendDownloadRecieipt(DownloadRecieptRequest r)
        {
            helper.SendOrderRecipt(r);
        }

        /// <summary>
        /// Creates one certificate number row for each number in the order's inclusive range, all
        /// tied to the template whose ShortCode equals the order's Prefix. The receipt starts as
        /// Pending with the machine, user and database guid, and ends as Success,
        /// FailAlreadyPresent or Failed. When createCerts is true, each number also gets an empty
        /// certificate data row and is marked used.
        /// </summary>
        public DownloadRecieptRequest CreateCertificateNumbersFromOrder(Data_Classes.MSoapOrder order, bool createCerts = false, Action<string> progressMessage = null)
        {
            DownloadRecieptRequest receipt = new DownloadRecieptRequest();


            receipt.OrderID = order.ID;
            receipt.MachineName = TContext.Current.UserInfo.MachineName;
            receipt.UserName = TContext.Current.UserInfo.User?.UserName;
            receipt.DatabaseGUID = Settings.System.Database_GUID;
            receipt.Status = DownloadRecieptRequest.eReciptStatus.Pending;

            progressMessage?.Invoke("Downloading Order");

            // The range is inclusive: StartNumber 100 and EndNumber 104 give 5 numbers. An
            // EndNumber below StartNumber gives zero or fewer, the loop is skipped, and the
            // receipt comes back as Success with nothing created.
            int numbersCount = (order.EndNumber - order.StartNumber) + 1;
            int currNumber = order.StartNumber;

            if (numbersCount > 0)
            {

                //find the certificate schame
                progressMessage?.Invoke("Checking for certificate template");
                // AllCertificates leaves out templates from disabled packs. A prefix whose
                // template sits in a disabled pack is therefore not found and triggers a full
                // sync.
                var schema = AllCertificates.Find(o => o.ShortCode == order.Prefix);
                if (schema == null)
                {
                    progressMessage?.Invoke("Downloading missing certificate templates");
                    // This sync runs synchronously and clears the template cache, so the second
                    // Find sees any template it downloaded.
                    App.ApplicationContainer.CertificateServices.SyncroniseVerifiedTemplateList(null, null);
                    schema = AllCertificates.Find(o => o.ShortCode == order.Prefix);
                }

                if (schema == null)
                {
                    //schema still couldnt be found, fail
                    receipt.Status = DownloadRecieptRequest.eReciptStatus.Failed;
                    // Returns Failed before any number is created.
                    return receipt;
                }

                progressMessage?.Invoke("Creating certificate numbers");
                //if we have the correct schema then create numbers
                for (int i = 0; i < numbersCount; i++)
                {
                    try
                    {
                        //appropriaet schema was found, create the data
                        var newCert = new GarroraData.TCertificateNumber();
                        newCert.Number = currNumber;
                        newCert.TypeCode = order.ItemCode;
                        newCert.Flavour = TContext.Current.ApplicationFlavour.Minor;
                        newCert.SchemaGUID = schema.SchemaGUID;
                        newCert.CreatedFromOrderNumber = order.OrderRef;
                        newCert.SOID = order.ID;

                        // The number row is added first. With createCerts, the certificate data
                        // row is created and linked before a single Update stores the number as
                        // used.
                        newCert.Add();

                        if (createCerts)
                        {
                            var certData = new GarroraData.TCertificateData();
                            certData.SchemaGUID = schema.SchemaGUID;
                            certData.SchemaCreationVersion = schema.VersionNumber;
                            certData.BaseColourHex = schema.BaseColourHex;
                            certData.ShortCode = schema.ShortCode;
                            certData.Description = schema.Description;
                            certData.Add();
                            certData.Update();

                            newCert.Used = true;
                            newCert.CertDataID = certData.ID;
                        }

                        newCert.Update();
                        // currNumber moves on after the number row has been saved, or found
                        // already present below, so the numbers follow the order range.
                        currNumber++;
                    }
                    catch (System.Data.ConstraintException)
                    {
                        // A constraint failure is taken as a number that is already stored. The
                        // receipt records FailAlreadyPresent and the loop carries on with the next
                        // number.
                        receipt.Status = DownloadRecieptRequest.eReciptStatus.FailAlreadyPresent;
                        currNumber++;
                    }
                    catch (Exception ex)
                    {
                        // A key violation is a number already stored here, passed over as above.
                        // Any other failure stops the loop at once and the receipt is returned as
                        // it stands. Numbers already saved stay in place.
                        if (ex.Message == "Key violation")
                        {
                            receipt.Status = DownloadRecieptRequest.eReciptStatus.FailAlreadyPresent;
                            currNumber++;
                            continue;
                        }
                        return receipt;
                    }
                }


            }

            // A number found already present leaves the receipt at FailAlreadyPresent.
            if (receipt.Status == DownloadRecieptRequest.eReciptStatus.Pending)
            {
                receipt.Status = DownloadRecieptRequest.eReciptStatus.Success;
            }
            return receipt;
        }

        /// <summary>
        /// Fetches one schema from the server. If a local row with that guid exists, its
        /// description, short code, data and version are overwritten and the method returns true.
        /// Otherwise the schema is inserted, but only when its ServerID is above zero, and the
        /// method returns false on a key violation or when nothing was inserted.
        /// </summary>
        public bool PullVerifiedTemplate(string guid)
        {
            string cliCertVer = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString();
            var singleVer = helper.GetSingleCert(guid, cliCertVer, false);

            GarroraData.TVerifiedTemplate tmp = GarroraData.TVerifiedTemplate.GetList(-1, false, true).Find(t => t.SchemaGUID == guid);
            if (tmp != null)
            {
                tmp.Description = singleVer.Description;
                tmp.ShortCode = singleVer.ShortCode;
                tmp.SchemaData = System.Text.UTF8Encoding.UTF8.GetBytes(singleVer.SchemaDataString);
                tmp.SchemaVersion = singleVer.SchemaVersion;

                tmp.Update();
                return true;
            }
            else
            {
                if (singleVer.ServerID > 0)
                {
                    // The new row is stored at version 1 whatever the server's version is. For
                    // example, a server version of 3 means the next sync sees 1 against 3 and
                    // rewrites the row with its full set of fields.
                    GarroraData.TVerifiedTemplate temp = new GarroraData.TVerifiedTemplate
                    {
                        Description = singleVer.Description,
                        ShortCode = singleVer.ShortCode,
                        SchemaData = System.Text.UTF8Encoding.UTF8.GetBytes(singleVer.SchemaDataString),
                        SchemaGUID = singleVer.SchemaGUID,
                        SchemaVersion = 1
                    };

                    try
                    {
                        temp.Add();
                        temp.Update();
                        return true;
                    }
                    catch (GarroraKeyViolation) { }
                }
            }
            return false;
        }

        /// <summary>
        /// Compares the schemas the server registers for this activation code with the local
        /// certificates from enabled packs plus all print templates. A notification is built only
        /// when the setting allows it. It is added through the application dispatcher, which runs
        /// the add on the UI thread whichever thread called this method.
        /// </summary>
        public void CheckServerSchemaVersions()
        {
            string activationCode = TContext.Current.ActivationInfo.ActivationCode;
            if (App.ApplicationContainer.ApplicationMode == eApplicationMode.RemoteWeb)
            {
                activationCode = Settings.Syncable.RegisteredLicence;
            }

            List<VerifiedSchema> updatedSchemas = helper.GetCertificateSchemasForRegistration(GarroraData.TVerifiedTemplate.eTemplateType.All, false, false, activationCode);

            List<GarroraData.TVerifiedTemplate> currentVerifiedTemplates = new List<GarroraData.TVerifiedTemplate>();
            currentVerifiedTemplates.AddRange(AllCertificates);
            currentVerifiedTemplates.AddRange(AllPrintTemplates);

            if (Settings.Certification.ELLATRA.CanViewCertificateTemplatesNotification)
            {
                var model = App.ApplicationContainer.NotificationService.CreateCertificateNotification(updatedSchemas, currentVerifiedTemplates);

                if (model != null)
                {
                    Application.Current.Dispatcher.Invoke(() => 
                    {
                        App.ApplicationContainer.Notifications.AddNotification(model, false);
                    });
                }
            }
        }

        /// <summary>
        /// An uncached read clears the list and refills it from every stored map row. A row whose
        /// Data deserialises to null adds a null entry.
        /// </summary>
        public List<CertMaps.CertificateMap> CertificateMaps
        {
            get
            {
                if (!CERTIFICATE_MAPS_CACHED)
                {
                    _CertificateMaps.Clear();

                    var currentMaps = GarroraData.TAuxiliaryData.GetList(GarroraData.TAuxiliaryData.eAuxiliaryDataType.CertificateMap);
                    foreach (var item in currentMaps)
                    {
                        var deserObj = Newtonsoft.Json.JsonConvert.DeserializeObject<CertMaps.CertificateMap>(item.Data);
                        _CertificateMaps.Add(deserObj);
                    }
                }
                return _CertificateMaps;
            }
        }

        /// <summary>
        /// Built on the first read after a reset. Templates whose PackGuid matches a disabled pack
        /// are dropped, and the rest are sorted by ShortCode using string.CompareTo, which compares
        /// by the current culture.
        /// </summary>
        public List<GarroraData.TVerifiedTemplate> AllCertificates
        {
            get
            {
                if (!ALLTEMAPLTES__CACHED)
                {
                    _AllCertificates = GarroraData.TVerifiedTemplate.GetList(0, true, false);

                    //remove any templates from the disabled packs
                    foreach (GarroraData.TVerifiedTemplatePack pack in GarroraData.TVerifiedTemplatePack.GetList(false))
                    {
                        if (!pack.IsEnabled)
                        {
                            _AllCertificates.RemoveAll(o => o.PackGuid == pack.PackGuid);
                        }
                    }

                    _AllCertificates.Sort((a, b) =>
                    {
                        return a.ShortCode.CompareTo(b.ShortCode);
                    });

                    ALLTEMAPLTES__CACHED = true;
                }

                return _AllCertificates;
            }
        }

        /// <summary>
        /// Not cached: each read queries the database again and applies no pack filter.
        /// </summary>
        public List<GarroraData.TVerifiedTemplate> AllCertificates_WithData
        {
            get
            {
                return GarroraData.TVerifiedTemplate.GetList(0, true, true);
            }
        }

        /// <summary>
        /// Not cached: each read queries the print template type, passed as its int value.
        /// </summary>
        public List<GarroraData.TVerifiedTemplate> AllPrintTemplates
        {
            get
            {
                return GarroraData.TVerifiedTemplate.GetList((int)GarroraData.TVerifiedTemplate.eTemplateType.Print, false, false);
            }
        }

        /// <summary>
        /// Creates a certificate data row from a template and can open it straight away. The
        /// template JSON is deserialised only to read its configuration. The row takes the
        /// template's guid, description, short code and version plus the configuration's base
        /// colour, and any company and address IDs from the wizard are applied before it is added.
        /// Number handling happens only outside RemoteWeb mode. The new row is returned, or null
        /// when the template cannot be used.
        /// </summary>
        public GarroraData.TCertificateData CreateCertificate(GarroraData.TVerifiedTemplate vTemplate, NorvaRo.WindowManager.CertificateWindowCloseEventHandler cloaseHandler = null, WizardModel model = null, int? certificateNumberID = null, bool openCertificate = true)
        {
            if (vTemplate.SchemaData != null)
            {
                var certy = Newtonsoft.Json.JsonConvert.DeserializeObject<Garrora.CertificateBuilder.Core.Certificate>(vTemplate.SchemaDataString);

                if (certy != null)
                {
                    //first, create the actual data container
                    var config = certy.Configuration;
                    GarroraData.TCertificateData cdata = new GarroraData.TCertificateData();
                    cdata.SchemaGUID = vTemplate.SchemaGUID;
                    cdata.Description = vTemplate.Description;
                    cdata.ShortCode = vTemplate.ShortCode;
                    cdata.BaseColourHex = config.BaseColour;
                    cdata.SchemaCreationVersion = vTemplate.SchemaVersion;

                    ApplyCertificateInformation(cdata, model);

                    // Stays New unless a pre-allocated number is linked below, which makes it
                    // NewWithNumber. OpenCertificate then saves such a certificate as soon as it
                    // opens.
                    var certStatus = eCertStatus.New;

                    if (App.ApplicationContainer.ApplicationMode == eApplicationMode.RemoteWeb)
                    {
                        cdata.Add(true);
                    }
                    else
                    {
                        cdata.Add(true);
                        // With custom numbers and in-app numbering, the highest stored number for
                        // this template decides the next one. If number 41 is used, 42 is created
                        // already used. If 41 is stored but unused, 41 is taken. With no numbers
                        // stored, the certificate gets 1. The status stays New on this path.
                        if (certy.Configuration.SupportsCustomNumbers)
                        {
                            if (App.ApplicationContainer.GetAppliationNumberMode == CertificateBuilder.Core.Application.ApplicationCommon.eNumberMode.InApp)
                            {
                                var max = GarroraData.TCertificateNumber.GetMaxCertNumberForType(vTemplate.SchemaGUID);
                                if (max != null)
                                {
                                    if (max.Used)
                                    {
                                        //get the next one
                                        var next = new GarroraData.TCertificateNumber();
                                        next.Number = max.Number + 1;
                                        next.Used = true;
                                        next.SchemaGUID = vTemplate.SchemaGUID;
                                        next.Flavour = TContext.Current.ApplicationFlavour.Minor;
                                        next.CertDataID = cdata.ID;
                                        next.Add();
                                        next.SetSomethingChanged();
                                        next.Update();
                                    }
                                    else
                                    {
                                        max.CertDataID = cdata.ID;
                                        max.Used = true;
                                        max.Update();
                                    }
                                }
                                else
                                {
                                    //there isnt a number for this cert, create and set it as used
                                    var number = new GarroraData.TCertificateNumber();
                                    number.Number = 1;
                                    number.Used = true;
                                    number.SchemaGUID = vTemplate.SchemaGUID;
                                    number.Flavour = TContext.Current.ApplicationFlavour.Minor;
                                    number.CertDataID = cdata.ID;
                                    number.Add();
                                    number.SetSomethingChanged();
                                    number.Update();
                                }
                            }
                        }
                        else
                        {
                            // Without custom numbers, a supplied number ID above zero is loaded,
                            // linked to the new row and marked used. A null or zero ID is ignored.
                            if (certificateNumberID.HasValue && certificateNumberID.Value > 0)
                            {
                                var numberObj = new GarroraData.TCertificateNumber(certificateNumberID.Value, GarroraData.TBase.DefaultReadOption);
                                if (numberObj != null)
                                {
                                    numberObj.CertDataID = cdata.ID;
                                    numberObj.Used = true;
                                    numberObj.Update();

                                    certStatus = eCertStatus.NewWithNumber;
                                }

                            }
                        }
                    }


                    if (openCertificate)
                    {
                        OpenCertificate(cdata.ID, cloaseHandler, certStatus, model);
                    }

                    return cdata;
                }
                else
                {
                    MessageBox.Show("Could not create certificate. Try downloading certificates from the server again.");
                    return null;
                }
            }
            else
            {
                //the cert appears to be invalid, it doesnt have a schema, lower its version so that it is dowloaded again on the next sync
                try
                {
                    // For example, a local version of 5 with a server version of 5 becomes 4, so
                    // the next sync sees a mismatch and rewrites the template with its schema
                    // data. Errors here are swallowed and the method still returns null.
                    vTemplate.SchemaVersion--;
                    vTemplate.Update();
                    MessageBox.Show("There seems to be a problem with this template. Please try downloading certificates from the server again.");
                }
                catch { }

                return null;
            }
        }

        public GarroraData.TCertificateData CreateCertificate(int VerifiedTemplateID, NorvaRo.WindowManager.CertificateWindowCloseEventHandler cloaseHandler = null, WizardModel model = null, int? certificateNumberID = null, bool openCertificate = true)
        {
            // Loads the template row by ID with the default read option and passes every other
            // argument on unchanged.
            GarroraData.TVerifiedTemplate vTemplate = new GarroraData.TVerifiedTemplate(VerifiedTemplateID, GarroraData.TBase.DefaultReadOption);
            return CreateCertificate(vTemplate, cloaseHandler, model, certificateNumberID, openCertificate);
        }

        /// <summary>
        /// Builds a company lookup result from the wizard's company and address, each reloaded from
        /// the database by ID. For each certificate-to-database mapping whose map property is a
        /// database property and whose control is a DBLookupControl, it runs that control's lookup
        /// process on the result and writes the values into the map.
        /// </summary>
        private void ApplyCompanyData(CertificateBuilder.Core.Certificate c, WizardModel wiz)
        {
            var result = new AddCompanyResult();

            //get company
            if (wiz.SelectedCompany != null)
            {
                result.Company = new GarroraData.TCompany(wiz.SelectedCompany.ID, GarroraData.TBase.DefaultReadOption);
            }

            //get adderess
            if (wiz.SelectedAddress != null)
            {
                result.Address = new GarroraData.TAddress(wiz.SelectedAddress.ID, GarroraData.TBase.DefaultReadOption);
            }

            foreach (var item in c.CertificateToDatabaseProperties)
            {
                var prop = c.Map.FindProperty(item.CertProperty);
                if (prop != null && prop is GarroraDBProperty)
                {
                    var control = c.FindControl(item.CertProperty);
                    if (control != null && control is DBLookupControl)
                    {
                        var lookup = control as DBLookupControl;
                        NorvaRo.Controls.CertDBLookup.ProcessResults(result.ProcessLookup(lookup.LookupProcess, c.Map, true), prop as GarroraDBProperty, c.Map, lookup);
                    }
                }
            }
        }

        /// <summary>
        /// Fills properties with the owner company and its main address. Only defaults of type
        /// CompanyProperty are used, each through its DBLookupControl in the same way
        /// ApplyCompanyData does.
        /// </summary>
        public void ApplyOwnerCompanyData(CertificateBuilder.Core.Certificate c)
        {
            var result = new AddCompanyResult();
            result.Company = new GarroraData.TOwnerCompany();
            result.Address = result.Company.MainAddress;

            foreach (var item in c.Configuration.DefaultPropertyValues.FindAll(o => o.DefaulType == CertificatePropertyDefault.eType.CompanyProperty))
            {
                var prop = c.Map.FindProperty(item.PropertyName);
                if (prop != null && prop is GarroraDBProperty)
                {
                    var control = c.FindControl(item.PropertyName);
                    if (control != null && control is DBLookupControl)
                    {
                        var lookup = control as DBLookupControl;
                        NorvaRo.Controls.CertDBLookup.ProcessResults(result.ProcessLookup(lookup.LookupProcess, c.Map, true), prop as GarroraDBProperty, c.Map, lookup);
                    }
                }
            }
        }

        /// <summary>
        /// Fills User-type defaults from the current user's contact, but only for database
        /// properties whose class type name is TContact and whose control is a lookup. Any
        /// exception, such as having no current user, is swallowed and leaves those fields
        /// unfilled.
        /// </summary>
        public void ApplyEngineerDetails(CertificateBuilder.Core.Certificate c)
        {
            try
            {
                var contact = TContext.Current.UserInfo.User.Contact;

                if (contact != null)
                {
                    foreach (var item in c.Configuration.DefaultPropertyValues.FindAll(o => o.DefaulType == CertificatePropertyDefault.eType.User))
                    {
                        var prop = c.Map.FindProperty(item.PropertyName);
                        if (prop != null)
                        {
                            var clikdb = prop as GarroraDBProperty;
                            if (clikdb != null && (clikdb).GarroraClassType == typeof(Garrora.Data.TContact).Name)
                            {

                                var control = c.FindControl(item.PropertyName);
                                if (control != null && control is DBLookupControl)
                                {
                                    var result = new BasicResult<GarroraData.TContact>(contact);

                                    var lookup = control as DBLookupControl;
                                    NorvaRo.Controls.CertDBLookup.ProcessResults(result.ProcessLookup(lookup.LookupProcess, c.Map, false), prop as GarroraDBProperty, c.Map, lookup);
                                }
                            }

                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Copies the wizard's company and address IDs onto the data row. CreateCertificate calls
        /// this before Add so the stored row carries them; a null model changes nothing.
        /// </summary>
        private void ApplyCertificateInformation(GarroraData.TCertificateData data, WizardModel model)
        {
            if (model != null)
            {
                if (model.SelectedCompany != null)
                    data.CompanyID = model.SelectedCompany.ID;
                if (model.SelectedAddress != null)
                    data.AddressID = model.SelectedAddress.ID;
            }
        }

        /// <summary>
        /// For each mapping entry targeting CompanyID or AddressID, sets the matching map
        /// property's stored ID and its display text (the company display name or the address text)
        /// from the wizard selection. A missing selection leaves that property as it is.
        /// </summary>
        private void ApplyPropertyMapData(CertificateBuilder.Core.Certificate c, WizardModel model)
        {
            if (model != null)
            {
                //set any values that are derived from wizard screens
                foreach (var item in c.CertificateToDatabaseProperties)
                {
                    if (item.DBProperty == nameof(GarroraData.TCertificateData.CompanyID))
                    {
                        var dbProp = c.Map.FindDBProperty(item.CertProperty);
                        if (dbProp != null && model.SelectedCompany != null)
                        {
                            dbProp.GarroraID = model.SelectedCompany.ID;
                            dbProp.setValue(model.SelectedCompany.DisplayName, false);
                        }
                    }

                    if (item.DBProperty == nameof(GarroraData.TCertificateData.AddressID))
                    {
                        var dbProp = c.Map.FindDBProperty(item.CertProperty);
                        if (dbProp != null && model.SelectedAddress != null)
                        {
                            dbProp.GarroraID = model.SelectedAddress.ID;
                            dbProp.setValue(model.SelectedAddress.AddressText, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the certificate window for the window manager. The window's actions are routed
        /// through delegates on ExternalCertificateFunctions into application services. The
        /// delegates capture certwindow, so the dialogs and managers they open are tied to this
        /// window. Init runs only after every delegate and helper window has been set.
        /// </summary>
        public Window GetCertificateWindow(CertificateBuilder.Core.Certificate certificate, GarroraData.TCertificateData data, GarroraData.TVerifiedTemplate template)
        {
            var ldata = new CertificateLoadData(certificate, data, template);
            var external = new ExternalCertificateFunctions();

            var certwindow = new CertificateBaseWindow(ldata, external);

            // A missing privilege shows the privilege box and makes this delegate return false. A
            // held privilege returns true.
            external.CheckPriv = (priv) =>
            {
                if (!App.ApplicationContainer.HasPriv(priv))
                {
                    App.ApplicationContainer.PrivilegeBox(priv, "https://redirect.example/37/");
                    return false;
                }
                else
                {
                    return true;
                }
            };

            external.CertificateUpdateProcess = (certData) =>
            {
                var service = new CertificateProcessService();
                service.RunCertificateProcess(certData);
            };

            external.RequestSpellcheckStart = (cert, builder) =>
            {
                new SpellcheckManager(cert, builder, certwindow).Start();
            };

            external.ApplyTemplate = (cert, cdata, recover, schemaversion) =>
            {
                new TemplateManager(cert, cdata, recover, schemaversion, certwindow);
            };

            external.CreateTemplate = (certID) =>
            {
                var createTpl = new CreateTemplateWindow();

                // A template copy of the certificate is made only when the name dialog returns
                // true. Cancelling creates nothing.
                if (createTpl.ShowDialog() == true)
                {
                    Garrora.CertificateBuilder.Core.Certificate.CreateCertificateCopy(certID, true, createTpl.TemplateName, createTpl.CategoryName);
                    MessageBox.Show($"Template {createTpl.TemplateName} has been created", "Created", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            };

            external.OutputCertificate = (cert, cdata, outmode, s, printmode) =>
            {
                App.ApplicationContainer.OutputService.Output(cert, cdata, outmode, s, printmode, null);
            };

            external.ApplyNumber = (cert, certData, schema) =>
            {
                new NumberManager().ApplyNumber(cert, certData, schema, certwindow);
            };

            external.RemoveNumber = (certdata, cert) =>
            {
                new NumberManager().RemoveNumber(cert, certdata, certwindow);
            };

            external.GetNumberingMode = () =>
            {
                return App.ApplicationContainer.GetAppliationNumberMode;
            };

            external.CreateReminder = (certData) =>
            {
                new ReminderManager(certData);
            };

            external.OpenReminder = (id) =>
            {
                App.ApplicationContainer.ReminderService.OpenReminder(id);
            };

            external.UnlockField = (cert, certData, lock_package, binding) =>
            {
                // A table lock package builds the unlock window from the package itself, while any
                // other field builds it from the binding's control descriptor. After confirmation,
                // the field and every supporting property's control are refreshed, the change log
                // count is updated, and the certificate is saved before lock mode is toggled.
                var window = new CertificateUnlockField();
                if (lock_package != null && lock_package.IsTable)
                {
                    window.BuildWindow(lock_package, binding.GetBinding(), cert, certwindow, certData.ID);
                }
                else
                {
                    window.BuildWindow(binding.ControlDescriptor, binding.GetBinding(), cert, certwindow, certData.ID);
                }

                if (window.ShowDialog() == true)
                {
                    binding.RefreshBinding();

                    foreach (var item in window.SupportingProperies)
                    {
                        var current = cert.FindControl(item.Original.PropertyName) as IHasBinding;
                        current?.RefreshBinding();
                    }

                    certData.LogCount = Garrora.Data.TCertificateChangeLog.GetList(certData.ID).Count;
                    certwindow.SaveCertificate();
                    certwindow.ToggleLockMode();
                }
            };

            external.GetApplicationMode = () =>
            {
                return App.ApplicationContainer.ApplicationMode;
            };

            external.GetRegistrationStatus = () =>
            {
                return ActivationModel.GetRegistrationStatus();
            };

            external.ViewCertHistory = (certID) =>
            {
                var enqWin = MainWindow.CreateWindow<CertificateHistoryWindow>(true, certID);
                enqWin.ShowDialog();
            };

            // Helper windows are registered by string key. AddToLibrary and AddMultiToLibrary open
            // the same window type.
            certwindow.RegisterHelperWindow("CircuitWizard", typeof(CircuitCreatorWindow));
            certwindow.RegisterHelperWindow("AddFromLibrary", typeof(AuxillaryItemSelector));
            certwindow.RegisterHelperWindow("Sort", typeof(GarroraListRowOrganiser));
            certwindow.RegisterHelperWindow("AddToLibrary", typeof(AuxillaryItemAdder));
            certwindow.RegisterHelperWindow("AddMultiToLibrary", typeof(AuxillaryItemAdder));
            certwindow.RegisterHelperWindow("Designer", typeof(AppShell));
            certwindow.RegisterHelperWindow("SignatureSelection_Select", typeof(SignatureSelectionWindow));
            certwindow.RegisterHelperWindow("SignatureSelection_Capture", typeof(CaptureSignatureWindow));
            certwindow.RegisterHelperWindow("AddTCompany", typeof(CertificateAddCompany));
            certwindow.RegisterHelperWindow("AddTAddress", typeof(CertificateAddSite));
            certwindow.RegisterHelperWindow("MaxZsTables", typeof(MaxZsTables));
            certwindow.RegisterHelperWindow("GroupMaker", typeof(GroupGarroraListRow));
            certwindow.RegisterHelperWindow("AddTEquipment", typeof(EquipmentEditWindow));
            certwindow.RegisterLookupWindow(nameof(GarroraData.TEquipment), typeof(CertificateEquipmentSelection));
            certwindow.Init();

            return certwindow;
        }

        /// <summary>
        /// Sets one property on a stored certificate without opening a window. It loads the record,
        /// restores the map onto the template, sets the value and saves the whole serialised map.
        /// Empty certificate JSON or a map that cannot be deserialised does nothing and shows no
        /// message. A missing property shows the override text when one is given, and exceptions
        /// become message boxes.
        /// </summary>
        public void SetCertPropertyValue(object value, int certID, string propertyName, string overrideMessageBoxContent)
        {
            try
            {
                GarroraData.TCertificateData certData = new GarroraData.TCertificateData(certID, GarroraData.TBase.DefaultReadOption);

                if (certData.CertificateJson != null && certData.CertificateJson.Length > 0)
                {
                    PropertyMap map = CertificateCore.PropertyMap.DeserializePropertyMap(certData.CertificateJson);
                    if (map != null)
                    {
                        var cert = CertificateBuilder.Core.Certificate.LoadFromGuid(certData.SchemaGUID);
                        CertificateBuilder.Core.Certificate.PopulateMap(cert, map);

                        var property = map.FindProperty(propertyName);
                        if (property != null)
                        {
                            property.setValue(value, false);
                            cert.Save(map, certData, CertificateCore.PropertyMap.SerializeMap(map), certData.SchemaGUID);
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(overrideMessageBoxContent))
                            {
                                MessageBox.Show(overrideMessageBoxContent);
                            }
                            else
                            {
                                MessageBox.Show("We couldnt find a property on the certificate");
                            }
                        }
                    }
                }
            }
            catch (RecordNotFoundException)
            {
                MessageBox.Show("There was an error opening the certificate, we could not find the record in the database");
            }
            catch (Exception)
            {
                MessageBox.Show("There was an error opening the certificate, we are unable to set the value");
            }

        }

        /// <summary>
        /// Opens a certificate in the window manager. A stored map is restored and upgraded to the
        /// template's version. Without a map, an exported existing certificate is refused, and any
        /// other gets a fresh map with defaults applied. A missing template offers to pull it and
        /// reopens the certificate on success. The method returns false only for an exported
        /// certificate and true on every other path, including load errors.
        /// </summary>
        public bool OpenCertificate(int CertID, NorvaRo.WindowManager.CertificateWindowCloseEventHandler cloaseHandler, eCertStatus certStatus, WizardModel model = null)
        {
            App.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;

            GarroraData.TBase.eReadOptions readOption = GarroraData.TBase.DefaultReadOption;

            switch (certStatus)
            {
                case eCertStatus.New:
                case eCertStatus.Queued:
                case eCertStatus.NewWithNumber:
                    // New, queued and newly numbered certificates are read with the broader read
                    // option. Existing ones use the default.
                    readOption = GarroraData.TBase.eReadOptions.Any_USE_WITH_CARE;
                    break;
                case eCertStatus.Existing:
                default:
                    readOption = GarroraData.TBase.DefaultReadOption;
                    break;
            }

            // RemoteWeb mode always reads drafts too (Any_USE_WITH_CARE), whatever the certificate status.
            if (App.ApplicationContainer.ApplicationMode == eApplicationMode.RemoteWeb)
            {
                readOption = GarroraData.TBase.eReadOptions.Any_USE_WITH_CARE;
            }

            var cert = new GarroraData.TCertificateData(CertID, readOption);

            if (certStatus == eCertStatus.New || certStatus == eCertStatus.NewWithNumber)
            {
                //set the certificate date to time now. this only serves purpose
                //of creation date is needed before the cert is even saved.
                //because of the way the json data workds in the database
                cert.CertificateDate = DateTime.Now;
            }

            // Also loaded here: the stored user settings for this template, which are applied only
            // when a fresh map has to be built.
            GarroraData.TVerifiedTemplate schema = GarroraData.TVerifiedTemplate.GetTemplate(cert.SchemaGUID, true);

            //load any auxillary data
            var aux = GarroraData.TAuxiliaryData.Get(GarroraData.TAuxiliaryData.eAuxiliaryDataType.CertificateUserSetting, cert.SchemaGUID);

            if (schema != null)
            {
                //certificate was found, great.
                Garrora.CertificateBuilder.Core.Certificate certy = Garrora.CertificateBuilder.Core.Certificate.LoadFromJSON(schema.SchemaDataString);

                if (certy != null)
                {
                    //now we have a certificate object and the dta object, we need to merge and assign the certificate map or create a new one
                    CertificateCore.PropertyMap map = CertificateCore.PropertyMap.DeserializePropertyMap(cert.CertificateJson);

                    if (map != null)
                    {
                        //the mapped exited, all the data was inside the map, throw the map back on the certificate and the data to recreate the view
                        //there was an existing map, great, apply the schema to the map
                        CertificateBuilder.Core.Certificate.PopulateMap(certy, map);
                        // The map is populated first and then upgraded, so a certificate saved
                        // under an older template version picks up the current schema's changes
                        // before it is shown.
                        new CertificateUpgrade(certy.Map, certy, schema.SchemaVersion).UpgradeCertificateMap();

                        App.WindowManager.Show(certy, cert, schema, cloaseHandler, GetCertificateWindow);
                    }
                    else
                    {
                        if (certStatus == eCertStatus.Existing &&
                            cert.Exported)
                        {
                            MessageBox.Show("This certificate has been exported and cannot be read anymore.", "Exported Certificate", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            App.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
                            return false;
                        }

                        //the map was NOT found, therefore we will need to read all the values from the cert object and cert data object
                        //as this will be a new object, always populate the map and apply the defaults
                        CertificateBuilder.Core.Certificate.PopulateMap(certy);
                        if (aux != null)
                        {
                            //any auxillary data?
                            CertificateBuilder.Core.Certificate.ApplyUserDefaults(aux, certy);
                        }

                        if (model != null)
                        {
                            //apply any custom mapdata?
                            ApplyCompanyData(certy, model);
                        }

                        if (certStatus == eCertStatus.NewWithNumber)
                        {
                            //apply the number to the certificate, we can still use this certificate openeing as the cert has not value for the target property
                            certy.Save(certy.Map, cert, CertificateCore.PropertyMap.SerializeMap(certy.Map), schema.SchemaGUID);
                        }
                        else if (certStatus == eCertStatus.New || certStatus == eCertStatus.NewWithNumber)
                        {
                            ApplyOwnerCompanyData(certy);
                            ApplyEngineerDetails(certy);
                        }

                        App.WindowManager.Show(certy, cert, schema, cloaseHandler, GetCertificateWindow);
                    }
                }
                else
                {
                    MessageBox.Show("Error loading certificate");
                }
            }
            else
            {
                //we didnt have this template on this machine
                var result = DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show("Could not find the certificate type on this machine, Would you like run the sync to get the latest certificates?", "Certificate Type", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    App.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;
                    try
                    {
                        // The reopen call passes no wizard model, so wizard company data is not
                        // applied on the second attempt, and its return value is ignored. The
                        // finally block resets the cursor either way.
                        if (App.ApplicationContainer.CertificateServices.PullVerifiedTemplate(cert.SchemaGUID))
                        {
                            OpenCertificate(CertID, cloaseHandler, certStatus);
                        }
                        else
                        {
                            App.Current.MainWindow.Cursor = null;
                            MessageBox.Show("Could not find the selected template on the server. Cannot open this certificate",
                                "No Template", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    finally
                    {
                        App.Current.MainWindow.Cursor = null;
                    }
                }
            }

            App.Current.MainWindow.Cursor = null;
            return true;
        }

        /// <summary>
        /// Loads the full certificate data record by the X record's ID with the default read option
        /// and delegates to the other overload.
        /// </summary>
        public static Garrora.CertificateBuilder.Core.Certificate PopulateCertificate(GarroraData.X.XCertificateData xCert, bool showTemplateError = true)
        {
            return PopulateCertificate(new GarroraData.TCertificateData(xCert.ID, GarroraData.TBase.DefaultReadOption), showTemplateError);
        }

        /// <summary>
        /// Builds a certificate object with its stored map applied, for use without a window. With
        /// no stored map, the template's certificate is returned without a map applied. A template
        /// JSON that fails to load shows a message and returns null. A missing template may prompt
        /// for a pull but still returns null, even when the pull succeeds.
        /// </summary>
        public static Garrora.CertificateBuilder.Core.Certificate PopulateCertificate(GarroraData.TCertificateData Cert, bool showTemplateError = true)
        {
            App.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;

            GarroraData.TVerifiedTemplate schema = GarroraData.TVerifiedTemplate.GetTemplate(Cert.SchemaGUID, true);

            Garrora.CertificateBuilder.Core.Certificate certy = null;


            if (schema != null)
            {
                //certificate was found, great.
                certy = Garrora.CertificateBuilder.Core.Certificate.LoadFromJSON(schema.SchemaDataString);

                if (certy != null)
                {
                    //now we have a certificate object and the dta object, we need to merge and assign the certificate map
                    CertificateCore.PropertyMap map = CertificateCore.PropertyMap.DeserializePropertyMap(Cert.CertificateJson);

                    if (map != null)
                    {
                        //the mapped exited, all the data was inside the map, throw the map back on the certificate and the data to recreate the view
                        //there was an existing map, great, apply the schema to the map
                        Garrora.CertificateBuilder.Core.Certificate.PopulateMap(certy, map);
                    }
                }
                else
                {
                    MessageBox.Show("Error loading certificate");
                }
            }
            else
            {
                if (showTemplateError)
                {
                    //we didnt have this template on this machine
                    var result = DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show("Could not find the certificate type on this machine, Would you like run the sync to get the latest certificates?", "Certificate Type", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.Yes)
                    {
                        App.ApplicationContainer.CertificateServices.PullVerifiedTemplate(Cert.SchemaGUID);
                    }
                }
                return null;
            }
            return certy;
        }

        /// <summary>
        /// Opens the template sync window only when the product is registered and the cover check
        /// reports cover. Because of the short-circuit, the cover check is made only for a
        /// registered product. With autoStartSync the sync is started before the window is shown.
        /// useDialog chooses a modal window over a modeless one. Otherwise a cover-expired message
        /// is shown.
        /// </summary>
        public void SyncrosizeVerifiedTemplates(bool useDialog = false, bool autoStartSync = false)
        {
            //first check if we can do it?
            if (ActivationModel.GetRegistrationStatus() == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eRegistrationStatus.Registered &&
                    ActivationModel.CheckCoverStatus_Online().HasCover)
            {
                var window = new ClientDeviceSync();
                window.SetWindowText("Certificate Update", "Begin Update");
                window.SetVerifiedTemplateSyncAction();

                if (autoStartSync)
                {
                    window.StartSync();
                }

                if (useDialog)
                {
                    window.ShowDialog();
                }
                else
                {
                    window.Show();
                }
            }
            else
            {
                DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show("Your cover has expired so you no longer have access to the updates. If you wish to renew you can speak with your account manager on 01632 960000", "Garrora Cover", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }
}
