/*
 * Moves records between the local database and the cloud service, which the code calls Skynet. The
 * send methods build SQL for action lists, classifications and products and pass each query to
 * ToSkynet with the entity type and an additional-data tag. ReceiveObjects pulls each entity type
 * back through FromSkynet in a fixed order. The helpers serialize objects into batches, post them
 * with doTransfer, stamp SentToCloud on rows that were accepted and backfill missing sync GUIDs.
 * Every loop checks CancelRequested after each transfer and returns false at once when it is set;
 * otherwise failures are ANDed into the result so the remaining types are still processed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Garrora.Data;
using TBase = Garrora.Data.TBase;
using Core;

namespace Garrora.Skynet
{

    public partial class Sync
    {      
        #region "Sends"

        //objects in the actionlist tree
        private bool sendActionlists(bool sendTemplatesOnly, bool useLastSyncDate, System.Collections.Generic.List<int> actionListIDs, System.Collections.Generic.List<int> actionListItemIDs, System.Collections.Generic.List<int> actionListItemLinkIDs)
        {
            // Sends the three parts of the action-list tree in order: lists, items, then item
            // links. Each list is skipped when empty, so empty arguments return true without
            // querying.
            string strIDs = "";
            string sql = "";
            bool toReturn = true;

            // The ID lists must be non-null, because Count is read on each of them without a
            // check.
            if (actionListIDs.Count > 0)
            {
                // ToSkynet receives this flag. It stays true only on the version 1 path, where the
                // query selects rows by ID alone with no template, queued or draft filters.
                Boolean bSynchingAllIDs = true;

                // Produces the "in {0}" argument that Sql.Format substitutes, together with the
                // {true}/{false} tokens in the templates.
                strIDs = buildInStringList(actionListIDs, true);

                if (this.SyncVersion > 1)
                {
                    // The first half of the union sends non-template lists. The second half sends
                    // each template that a selected list points at through TemplateID. The
                    // template row carries the referring list's foreignID as iSpare1, so a
                    // template used by two lists can come back as two rows.
                    if (this.SyncVersion == 2 || this.SyncVersion == 2.5) // SyncVersions 2 & 2.5 are basically the same (v2 uses chunking, but not v2.5 as the template is included in another one's chunk)
                    {
                        // Excludes rows whose syncGUID also belongs to a live queued row, and
                        // excludes drafts.
                        sql = @"
                                select foreignID as iSpare1, * from [ActionList] where id in {0} 
                                and isTemplate = {false}
                                and [ActionList].syncGUID
                                    not in (select syncGuid from[ActionList] where queued = {true} and deleted = {false} and archived = {false} ) 
                                and[ActionList].__Draft = {false}

                                union
                                select a2.foreignID as iSpare1, a1.* from [ActionList] a1, actionlist a2
                                where a1.id in {0} 
                                and a1.id = a2.TemplateID
                                and a1.isTemplate = {true}
                                and [a1].syncGUID
                                    not in (select syncGuid from[ActionList] where queued = {true} and deleted = {false} and archived = {false} ) 
                                and [a1].__Draft = {false}
                                ";
                    }

                    // Same union as versions 2 and 2.5, but it also requires sentToCloud to be
                    // null, so rows already stamped by transferInBatches are not sent again.
                    if (this.SyncVersion >= 3)
                    {
                        sql = @"
                                select foreignID as iSpare1, * from [ActionList] where id in {0} 
                                and isTemplate = {false}
                                and [ActionList].syncGUID
                                    not in (select syncGuid from[ActionList] where queued = {true} and deleted = {false} and archived = {false} ) 
                                and [ActionList].__Draft = {false}
                                and [ActionList].sentToCloud is null                                 

                                union
                                select a2.foreignID as iSpare1, a1.* from [ActionList] a1, actionlist a2
                                where a1.id in {0} 
                                and a1.id = a2.TemplateID
                                and a1.isTemplate = {true}
                                and [a1].syncGUID
                                    not in (select syncGuid from[ActionList] where queued = {true} and deleted = {false} and archived = {false} ) 
                                and [a1].__Draft = {false}
                                and [a1].sentToCloud is null                                 
                                ";
                    }

                    // Only versions 2, 2.5 and 3 or above assign a template in this branch. The
                    // formatting here covers both templates.
                    sql = Garrora.Data.Sql.Format(sql, strIDs);
        
                    bSynchingAllIDs = false;
                }
                else
                {
        
                    // Version 1 sends every requested list by ID, still tagging each row with its
                    // foreignID as iSpare1.
                    sql = Garrora.Data.Sql.Format("select foreignID as iSpare1, * from [ActionList] where id in {0} ", strIDs);
                }
    
                // Action lists are sent with JobID as the additional data, tied to the foreignID
                // carried in iSpare1.
                toReturn &= ToSkynet(typeof(TActionList), sql, useLastSyncDate, bSynchingAllIDs, eAdditionalData.JobID);

                 if (this.CancelRequested)
                      return false;
            }

            if (actionListItemIDs.Count > 0)
            {
                Boolean bSynchingAllIDs = true;
            
                strIDs = buildInStringList(actionListItemIDs, true);
            
                if (this.SyncVersion > 1)
                {

                    // Items are sent in two passes. This pass covers items linked to non-template
                    // lists and tags each row with the owning list's ForeignID.
                    sql = @"
                            select ActionList.ForeignID as iSpare1, ActionListItem.* from[ActionListItem], ActionListItemLink, ActionList
                            where ActionListItem.id in {0}
                            and ActionListItemLink.ActionListItemID = ActionListItem.ID
                            and ActionListItemLink.ActionListID = ActionList.ID
                            and ActionList.IsTemplate = {false}
                            and [ActionListItem].syncGUID
                                not in (select syncGuid from[ActionListItem] where queued = {true} and deleted = {false} and archived = {false} ) 
                                and[ActionListItem].__Draft = {false}";

                    sql = Garrora.Data.Sql.Format(sql, strIDs);
                    // The marker is appended after Sql.Format has run, outside the template, and
                    // ToSkynet receives it as part of the query text.
                    sql += "[%%SENT_TO_CLOUD%%]";

                    bSynchingAllIDs = false;

                    // Non-template items go out with JobID.
                    toReturn &= ToSkynet(typeof(TActionListItem), sql, useLastSyncDate, bSynchingAllIDs, eAdditionalData.JobID);

                     if (this.CancelRequested)
                          return false;
            
                    // This second pass covers items that belong to template lists. It has no
                    // iSpare1 column and is sent with SendToAll rather than JobID.
                    sql = @"
                            select ActionListItem.* from[ActionListItem], ActionListItemLink, ActionList a1
                            where ActionListItem.id in {0}
                            and ActionListItemLink.ActionListItemID = ActionListItem.ID
                            and ActionListItemLink.ActionListID = a1.ID
                            and a1.IsTemplate = {true}
                            and [ActionListItem].syncGUID 
	                            not in (select syncGuid from[ActionListItem] where queued = {true} and deleted = {false} and archived = {false} ) 
	                            and [ActionListItem].__Draft = {false}
                            ";

                    sql = Garrora.Data.Sql.Format(sql, strIDs);
                    sql += "[%%SENT_TO_CLOUD%%]";
                    bSynchingAllIDs = false;

                    // Template items use SendToAll because no single job foreign ID is selected
                    // for them.
                    toReturn &= ToSkynet(typeof(TActionListItem), sql, useLastSyncDate, bSynchingAllIDs, eAdditionalData.SendToAll);

                     if (this.CancelRequested)
                          return false;
                }
                else
                {            
                    // Version 1 sends the items by ID alone, with bSynchingAllIDs still true and
                    // no marker appended.
                    sql = Garrora.Data.Sql.Format("select * from [ActionListItem] where id in {0} ", strIDs);
                    toReturn &= ToSkynet(typeof(TActionListItem), sql, useLastSyncDate, bSynchingAllIDs, eAdditionalData.JobID);
                      if (this.CancelRequested)
                          return false;
            }
            }
            if (actionListItemLinkIDs.Count > 0)
            {

                Boolean bSynchingAllIDs = true;
            
                strIDs = buildInStringList(actionListItemLinkIDs, true);
            
                // Links follow the same two-pass pattern as items. Here the check is ">= 2", while
                // the item block uses "> 1".
                if (this.SyncVersion >= 2)
                {
                    // Links on non-template lists, tagged with the list's ForeignID as iSpare1 and
                    // sent with JobID.
                    sql = @"
                            select ActionList.ForeignID as iSpare1, ActionListItemLink.* from ActionListItemLink, ActionList
                            where ActionListItemLink.id in {0}
                            and ActionListItemLink.ActionListID = ActionList.ID
                            and ActionList.IsTemplate = {false}
                            and [ActionListItemLink].syncGUID
                                not in (select syncGuid from[ActionListItemLink] where queued = {true} and deleted = {false} and archived = {false} ) 
                                and[ActionListItemLink].__Draft = {false}";

                    sql = Garrora.Data.Sql.Format(sql, strIDs);
                    sql += "[%%SENT_TO_CLOUD%%]";
                    bSynchingAllIDs = false;
                    toReturn &= ToSkynet(typeof(TActionListItemLink), sql, useLastSyncDate, bSynchingAllIDs, eAdditionalData.JobID);
                      if (this.CancelRequested)
                          return false;

                    // Links on template lists, sent with SendToAll and without iSpare1.
                    sql = @"select ActionListItemLink.*from ActionListItemLink, ActionList a1
                            where ActionListItemLink.id in {0}
                            and ActionListItemLink.ActionListID = a1.ID
                            and a1.IsTemplate = {true}
                            and[ActionListItemLink].syncGUID
                                not in (select syncGuid from[ActionListItemLink] where queued = {true} and deleted = {false} and archived = {false} ) 
                                and[ActionListItemLink].__Draft = {false}
                            ";

                    sql = Garrora.Data.Sql.Format(sql, strIDs);
                    sql += "[%%SENT_TO_CLOUD%%]";
                    bSynchingAllIDs = false;
                    toReturn &= ToSkynet(typeof(TActionListItemLink), sql, useLastSyncDate, bSynchingAllIDs, eAdditionalData.SendToAll);
                    if (this.CancelRequested)
                         return false;
                }
                else
                {             
                // Version 1 sends links by ID with no further filters.
                sql = Garrora.Data.Sql.Format("select * from [ActionListItemLink] where id in {0} ", strIDs);
                    toReturn &= ToSkynet(typeof(TActionListItemLink), sql, useLastSyncDate, bSynchingAllIDs, eAdditionalData.JobID);
                      if (this.CancelRequested)
                          return false;
            }
            }

            // True only if every ToSkynet call above returned true.
            return toReturn;
        }

        [System.Obsolete("Use lists")]
        private bool SendClassificationsByID(int[] classificationIDs, bool useLastSyncDate)
        {
            // Converts the array and delegates to the list overload.
            return SendClassificationsByID(classificationIDs.ToList<int>(), useLastSyncDate);
        }

        private bool SendClassificationsByID(List<int> classificationIDs, bool useLastSyncDate)
        {
            // An empty list returns true without building a query or making any request.
            if (classificationIDs.Count == 0)
                return true;

            string whereIDIn = buildInStringList(classificationIDs, true);
            string sql;
            bool returnValue = true;

            // Unlike the action-list queries, this does not filter out queued, draft or deleted
            // classifications.
            sql = "select * from Classification where ID in {0} ";
            sql = Garrora.Data.Sql.Format(sql, whereIDIn);
            sql += "[%%SENT_TO_CLOUD%%]";
            // Classifications are sent with bSynchingAllIDs true and SendToAll as the additional
            // data.
            returnValue &= ToSkynet(typeof(TClassification), sql, useLastSyncDate, true, eAdditionalData.SendToAll);

            if (this.CancelRequested)
                return false;

            return returnValue;
        }

        //to re-send all products
        private bool SendProducts(bool useLastSyncDate)
        {
            //line items per job are sent through job items
            bool bRet = true;

            // Selects each product that has a non-archived ContactSync link and is itself live:
            // not deleted, not archived, not a draft, and not queued, with a null queued value
            // treated as not queued. Distinct keeps a product linked to several contacts from
            // appearing more than once in the ID list.
            string sql = "select distinct Product.id from ContactSync, Product "
                + "where ContactSync.ForeignID = Product.ID "
                + "and ContactSync.ForeignTable = '[Product]' "
                + "and ContactSync.Archived = {false} "
                + "and [Product].[deleted] = {false} and [Product].[archived] = {false} and [Product].[__draft] = {false} and ([Product].[queued] = {false} or [Product].[queued] is null)  ";

            // Passing an empty argument array lets Sql.Format resolve the {false} tokens with
            // nothing to substitute.
            List<int> productIDs = Garrora.Data.Sql.ExecuteSQLGetIntList(Garrora.Data.Sql.Format(sql, new object[0]), false);

            // All the sending happens in SendProductsByID. An empty ID list makes it return true
            // straight away.
            var returnValue = SendProductsByID(productIDs, useLastSyncDate);
            bRet = returnValue && bRet;
            if (this.CancelRequested) return false;

            return bRet;
        }

        //products used in a job
        [System.Obsolete("use lists")]
        private bool SendProductsByID(int[] productIDs, bool useLastSyncDate)
        {
            // Converts the array and delegates to the list overload.
            return SendProductsByID(productIDs.ToList<int>(), useLastSyncDate);
        }

        private bool SendProductsByID(List<int> productIDs, bool useLastSyncDate)
        {
            // Empty input returns true, so no product or category query runs.
            if (productIDs.Count == 0)
                return true;

            string whereIDIn = buildInStringList(productIDs, true);
            string sql;
            bool returnValue = true;
            // From version 2 onward, products are joined to ContactSync and each row carries its
            // ContactID as iSpare1. A product linked to two contacts therefore yields two rows,
            // one per contact.
            if (this.SyncVersion > 1)
            {
               sql ="select ContactSync.ContactID as iSpare1, [Product].* from [Product], ContactSync where 1=1 ";
               sql += "and contactSync.ForeignID = Product.ID ";
               sql += "and contactSync.ForeignTable = '[Product]' ";
            }
            else
            {
               // Version 1 selects products alone, with no contact column.
               sql = "select [Product].* from [Product] where 1=1 ";
            }
            // string.Format inserts the ID list first. The later Sql.Format call then only has the
            // {false} tokens left to resolve.
            sql += string.Format("and [Product].ID in {0} ", whereIDIn); 
            sql += "and ([Product].[Queued] = {false} or [Product].Queued is null)  ";


            sql = Garrora.Data.Sql.Format(sql);
            sql += "[%%SENT_TO_CLOUD%%]";
            // Products are sent with ContactID as the additional data, which pairs with the
            // iSpare1 column selected above.
            returnValue &= ToSkynet(typeof(TProduct), sql, useLastSyncDate, true, eAdditionalData.ContactID);

            if (this.CancelRequested)
                return false;

            // Categories are sent after the products. Only categories referenced by the selected,
            // non-queued products are included, one distinct row per contact from version 2
            // onward.
            if (this.SyncVersion > 1)
            {
                sql = "select distinct ContactSync.ContactID as iSpare1, [ProductCategory].* from [Product], [ProductCategory], ContactSync  where 1=1 ";
                sql += "and contactSync.ForeignID = Product.ID ";
                sql += "and contactSync.ForeignTable = '[Product]' ";
            }
            else
            {
                sql = "select distinct [ProductCategory].* from [Product], [ProductCategory] where 1=1 ";
            }
            sql += string.Format("and [Product].ID in {0} ", whereIDIn);
            sql += "and [Product].[ProductCategoryID] = [ProductCategory].[ID] ";
            sql += "and ([Product].[Queued] = {false} or [Product].Queued is null)  ";


            sql = Garrora.Data.Sql.Format(sql);
            sql += "[%%SENT_TO_CLOUD%%]";
            // The categories use the same ContactID tagging and the same marker as the products.
            returnValue &= ToSkynet(typeof(TProductCategory), sql, useLastSyncDate, true, eAdditionalData.ContactID);

            if (this.CancelRequested)
                return false;

            return returnValue;
        }

        #endregion "Sends"

        #region "Receives"
        /// <summary>
        /// Pulls every entity type from the cloud in a fixed order, starting with companies and
        /// addresses, and ending with jobs, certificates and link tables.
        /// </summary>
        private bool ReceiveObjects()
        {
            bool returnValue = true;
            Sync.eSkynetResult anythingResult;
            anythingResult = AnythingToGet();
            // An ERROR result does not stop the pull. It is logged and forces a false return, but
            // every type is still fetched, exactly as when the result is True. Any other result
            // skips all fetching and returns true.
            if (anythingResult == Sync.eSkynetResult.True || anythingResult == Sync.eSkynetResult.ERROR)
            {
                if (anythingResult == Sync.eSkynetResult.ERROR)
                {
                    log("ERROR: anythingToGet returned eSkynetResult.ERROR", new object[0]);
                    returnValue = false;
                }

                //companies first
                returnValue &= FromSkynet(typeof(TCompany));
                if (this.CancelRequested)
                    return false;

                returnValue &= FromSkynet(typeof(TAddress));
                if (this.CancelRequested)
                    return false;

                returnValue &= FromSkynet(typeof(TSignature));
                if (this.CancelRequested)
                    return false;

                returnValue &= FromSkynet(typeof(TSignatureInstance));
                if (this.CancelRequested)
                    return false;

                returnValue &= FromSkynet(typeof(TEquipment));
                if (this.CancelRequested)
                    return false;

                returnValue &= FromSkynet(typeof(TClassificationLink));
                if (this.CancelRequested)
                    return false;

                returnValue &= FromSkynet(typeof(TJobItem));
                if (this.CancelRequested)
                    return false;

                returnValue &= FromSkynet(typeof(TProductAllocation));
                if (this.CancelRequested)
                    return false;

                returnValue &= FromSkynet(typeof(TEngineerPlanning));
                if (this.CancelRequested)
                    return false;

                returnValue &= FromSkynet(typeof(TProduct));
                if (this.CancelRequested)
                    return false;

                returnValue &= FromSkynet(typeof(TEquipmentLink));
                if (this.CancelRequested)
                    return false;

                returnValue &= FromSkynet(typeof(Garrora.Data.TNote));
                if (this.CancelRequested)
                    return false;

                returnValue &= FromSkynet(typeof(Garrora.Data.TDocument));
                if (this.CancelRequested)
                    return false;

                returnValue &= FromSkynet(typeof(TGPSCaptureSession));
                if (this.CancelRequested)
                    return false;

                returnValue &= FromSkynet(typeof(TGPSCaptureItem));
                if (this.CancelRequested)
                    return false;

                // Currencies, classifications, classification tables and product categories are
                // pulled only below version 4.
                if (SyncVersion < 4)
                {
                    returnValue &= FromSkynet(typeof(Garrora.Data.TCurrency));
                    if (this.CancelRequested)
                        return false;

                    returnValue &= FromSkynet(typeof(Garrora.Data.TClassification));
                    if (this.CancelRequested)
                        return false;

                    returnValue &= FromSkynet(typeof(Garrora.Data.TClassificationTable));
                    if (this.CancelRequested)
                        return false;

                    returnValue &= FromSkynet(typeof(TProductCategory));
                    if (this.CancelRequested)
                        return false;
                }

                // Action lists, their items and their links are pulled only when this setting is
                // on. The order follows the tree: lists first, then items, then links.
                if (Garrora.Settings.Skynet.ActionLists) {
                
                    returnValue &= FromSkynet(typeof(TActionList));
                    if (this.CancelRequested)
                        return false;

                    returnValue &= FromSkynet(typeof(Garrora.Data.TActionListItem));
                    if (this.CancelRequested)
                        return false;

                    returnValue &= FromSkynet(typeof(Garrora.Data.TActionListItemLink));
                    if (this.CancelRequested)
                        return false;
                }

                // The refrigerant types are pulled only when the FGas setting is on.
                if (Garrora.Settings.Skynet.FGas)
                {
                    returnValue &= FromSkynet(typeof(Garrora.Data.TRefrigerentAllocationIncomming));
                    if (this.CancelRequested)
                        return false;

                    returnValue &= FromSkynet(typeof(Garrora.Data.TCylinder));
                    if (this.CancelRequested)
                        return false;

                    returnValue &= FromSkynet(typeof(TRefrigerentSystem));
                    if (this.CancelRequested)
                        return false;
                }

                returnValue &= FromSkynet(typeof(Garrora.Data.TTool));
                if (this.CancelRequested)
                    return false;

                returnValue &= FromSkynet(typeof(Garrora.Data.TContactItem));
                if (this.CancelRequested)
                    return false;

                returnValue &= FromSkynet(typeof(Garrora.Data.TJob));
                if (this.CancelRequested)
                    return false;

                returnValue &= FromSkynet(typeof(TCertificateData));
                if (this.CancelRequested)
                    return false;

                returnValue &= FromSkynet(typeof(Garrora.Data.TLinker));
                if (this.CancelRequested)
                    return false;

                returnValue &= FromSkynet(typeof(Garrora.Data.TEquipmentActionListLink));
                if (this.CancelRequested)
                    return false;
            }
            return returnValue;
        }
        #endregion "Receives"

        #region "Helper functions"
        /// <summary>
        /// Returns the contact's full name without salutation when the user has a contact,
        /// otherwise the user name. Returns an empty string when there is no current user.
        /// </summary>
        private string NotificationSenderName()
        {
            string toReturn = "";
            if (TContext.Current.UserInfo.User != null)
            {
                toReturn = TContext.Current.UserInfo.User.UserName;
                if (TContext.Current.UserInfo.User.Contact != null)
                    toReturn = TContext.Current.UserInfo.User.Contact.FullNameWithoutSalutation;
            }
            return toReturn;
        }

        private bool doTransfer(System.Type t, string base64, bool useLastSyncDate)
        {
            if (this.SyncVersion >= 5)
            {
                _ = Garrora.Settings.Skynet.Garrora4.SyncV2;
                _ = Garrora.Settings.Skynet.Garrora4.SyncV3;
            }
            else if (this._Sync == Sync.eSync.GarroraJobs)
            {
                _ = Garrora.Settings.Skynet.Garrora4.SyncV2;
                _ = Garrora.Settings.Skynet.Garrora4.SyncV3;
            }
            else if (this._Sync == Sync.eSync.ELLATRACertificates)
            {
                _ = Garrora.Settings.Skynet.Certificates.SyncV2;
                _ = Garrora.Settings.Skynet.Certificates.SyncV3;
            }

            Boolean returnValue = true;

            // Read from settings on every call and sent to the server as the EPUpdate field.
            bool epUpdateBehaviour = Garrora.Settings.JobSheets.UpdateEPWhenJobUpdated;


            System.Text.StringBuilder postString = new System.Text.StringBuilder();
            // With useLastSyncDate, the post also carries the completed and started server times
            // of the last sync. Version 5 and above always read them from the Garrora4 settings.
            // Below version 5 the source depends on _Sync, and any other _Sync value leaves both
            // times empty.
            if (useLastSyncDate)
            {
                string lastsync = "";
                string laststart = "";
                if (this.SyncVersion >= 5)
                {
                    lastsync = Garrora.Settings.Skynet.Garrora4.LastSkynetSyncServerTimeCompleted.ToString();
                    laststart = Garrora.Settings.Skynet.Garrora4.LastSkynetSyncServerTimeStarted.ToString();
                }
                else
                {
                    if (this._Sync == Sync.eSync.GarroraJobs)
                    {
                        lastsync = Garrora.Settings.Skynet.Garrora4.LastSkynetSyncServerTimeCompleted.ToString();
                        laststart = Garrora.Settings.Skynet.Garrora4.LastSkynetSyncServerTimeStarted.ToString();
                    }
                    else if (this._Sync == Sync.eSync.ELLATRACertificates)
                    {
                        lastsync = Garrora.Settings.Skynet.Certificates.LastSkynetSyncServerTimeCompleted.ToString(); 
                        laststart = Garrora.Settings.Skynet.Certificates.LastSkynetSyncServerTimeStarted.ToString();
                    }
                }
                    // Builds a form-style body in which the serialized batch goes in as-is after
                    // "Base64=" and the type's full name is the Object field.
                    postString.Append(string.Format("Base64={0}&Object={1}&LastSync={2}&overwrite={3}&LastSyncStart={4}&EPUpdate={5}",
                    base64,
                    t.ToString(),
                    lastsync,
                    this._forceOverwrite.ToString(),
                    laststart,
                    epUpdateBehaviour.ToString()
                    ));
            }
            else
            {
                postString.Append(string.Format("Base64={0}&Object={1}&overwrite={2}&EPUpdate={3}",
                    base64,
                    t.ToString(),
                    this._forceOverwrite.ToString(),
                    epUpdateBehaviour.ToString()
                    ));
            }


            // The version flags accumulate, so every threshold at or below SyncVersion is sent.
            // For example, a SyncVersion of 3 appends "&v2=true&v2.5=true&v3=true".
            if (this.SyncVersion >= 2)
            {
                postString.Append("&v2=true");
            }

            if (this.SyncVersion >= 2.5)
            {
                postString.Append("&v2.5=true");
            }

            if (this.SyncVersion >= 3)
            {
                postString.Append("&v3=true");
            }

            if (this.SyncVersion >= 4)
            {
                postString.Append("&v4=true");
            }

            if (this.SyncVersion >= 5)
            {
                postString.Append("&v5=true");
            }

            if (this.SyncVersion >= 6)
            {
                postString.Append("&v6=true");
            }

            // Counts characters in the body, not encoded bytes.
            si.BytesSent += postString.Length;

            // Quotes are removed from the response before it is checked, so a JSON string reply
            // such as "OK" still matches.
            string doRequestResult = Request.doRequest("/importMultiObject", postString.ToString(), Garrora.Settings.Skynet.getSkynetGUID(this._Sync, this.SyncVersion)).Replace("\"", "");

            // Any reply not starting with OK is a failure. A CANCEL reply also sets
            // CancelRequested, which makes the batch and receive loops stop. The reply text,
            // including CANCEL, is added to ErrorMessage.
            if (!doRequestResult.StartsWith("OK"))
            {
                if (doRequestResult == "CANCEL")
                {
                    log("{0} has requested a cancel", new object[] { cloudName });
                    this.CancelRequested = true;
                    returnValue = false;
                }

                this.ErrorMessage += doRequestResult;

                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Adds local records to transferList when the cloud lists them under a GUID that is not in
        /// objectsInGarrora and the cloud does not yet hold the local version. The same list is
        /// returned after it has been changed in place.
        /// </summary>
        private System.Collections.Generic.List<Garrora.Data.TBase> checkForItemsInSkynetWhichNeedUpdating(List< Garrora.Data.TBase> transferList, Type t, string databaseTable, System.Collections.Generic.List<string> objectsInGarrora, System.Collections.Generic.List<string> objectsInSkynet)
        {
            foreach (string boths in objectsInSkynet)
            {
                // Each cloud entry must have the form "syncGuid|versionGuid", because items[1] is
                // read without a check.
                var items = boths.Split('|');
                string guid = items[0];
                string vguid = items[1];

                if (!objectsInGarrora.Contains(guid))
                {
                    // Missing lookups become 0 and are skipped. Only records that exist locally
                    // under that SyncGUID can be sent.
                    int targetID = Garrora.Data.TBase.GetIDForSyncGUID(databaseTable, guid, false).GetValueOrDefault();
                    if (targetID > 0)
                    {
                        // The type must have a constructor that takes an ID and a read option.
                        Garrora.Data.TBase target = (Garrora.Data.TBase)Activator.CreateInstance(t, new object[] { targetID, Garrora.Data.TBase.eReadOptions.Any_USE_WITH_CARE });
                        // For example, if the cloud entry is "A|v1", the local record A has
                        // version v2, and no cloud entry ends in "|v2", then A is added to the
                        // list.
                        if (vguid != target.SyncVersionGUID)
                        {
                            // only send it if it's not the instance previously received from the cloud (if the received guid is different there's no point sending it to the cloud as the cloud already has that guid)
                            if (objectsInSkynet.Cast<string>().Where(bothguids => bothguids.Split('|')[1] == target.SyncVersionGUID).Count() == 0)
                            {
                                transferList.Add(target);
                            }
                        }
                    }
                }
            }
            return transferList;
        }
        /// <summary>
        /// Excutes DoTransfer in batches of batchSize - based on an object
        /// </summary>
        /// <param name="t">Type</param>
        /// <param name="o">The class to transfer</param>
        /// <param name="useLastSyncDate">eg this batch from last sync</param>
        /// <param name="total">total num</param>
        /// <param name="base64">POST string</param>
        /// <param name="batchcurrent">The batch count</param>
        /// <param name="current">The overall count</param>
        /// <param name="IDs">The IDs so that sendDate can be set later</param>
        private bool transferInBatches(Int32 batchSize, System.Type t, Garrora.Data.TBase o, bool useLastSyncDate, int total, ref string base64, ref int batchcurrent, ref int current, List<int> IDs)
        {
            // The flush threshold always comes from the BatchSize member, which replaces whatever
            // batchSize the caller passed.
            batchSize = BatchSize;

            // Reads o.ID before the null check below, so o must be non-null here.
            int currentID = o.ID;
            bool toReturn = true;

            try
            {
                if (o != null)
                {
                    // Each object is serialized and followed by a "|" separator. The ID goes into
                    // both IDs, which the caller keeps, and IDsInThisBatch, which is used for the
                    // SentToCloud stamp.
                    base64 += TBaseToBase64(t, o) + "|";
                    IDs.Add(currentID);
                    IDsInThisBatch.Add(currentID);
                }
            }
            catch (System.Exception ex)
            {
                TAudit.Write(TConst.AuditType.Skynet, "(v2) location 1:");
                TAudit.Write(TConst.AuditType.Skynet, string.Format("Object: {0}", t.ToString()));
                TAudit.Write(TConst.AuditType.Skynet, ex.Message);
                TAudit.Write(TConst.AuditType.Skynet, string.Format("len:{0}", base64.Length));
                if (o != null)
                    TAudit.Write(TConst.AuditType.Skynet, string.Format("o.ID:{0}", o.ID));
                // Serialization errors are logged with the type, the length of the accumulated
                // batch and the object ID, and then rethrown to the caller.
                throw ex;
            }

            // The batch is posted when the counter reaches the threshold or this is the last
            // object. If the caller starts both counters at 1 with a BatchSize of 3 and a total of
            // 7, posts happen on calls 3, 6 and 7, carrying 3, 3 and 1 objects.
            if (batchcurrent >= batchSize || current == total)
            {
                bool transfer = false;
                int attempt = 1;

                // The batch is tried up to three times. Each rejected reply, SkynetException or
                // WebException adds one to attempt, and the loop ends once attempt passes 3. Any
                // other exception is logged and rethrown.
                do
                {
                    if (this.CancelRequested)
                        return false;

                    try
                    {
                        transfer = doTransfer(t, base64, useLastSyncDate);
                        if (!transfer)
                            attempt += 1;
                                                
                        // Progress is reported after every attempt that returns, whether or not
                        // the server accepted it.
                        progress(t, current, total, Sync.eSkyNetDirection.ToSkynet);

                        if (this.CancelRequested)
                            return false;
                    }
                    catch (Core.Exceptions.SkynetException ex)
                    {
                        TAudit.Write(TConst.AuditType.Skynet, string.Format("(v2) {0}, Attempt: {1}", t.ToString(), attempt.ToString()));
                        TAudit.Write(TConst.AuditType.Skynet, ex.Message);
                        if (ex.InnerException != null)
                            TAudit.Write(TConst.AuditType.Skynet, ex.InnerException.Message);
                        attempt += 1;
                    }
                    catch (System.Net.WebException wex)
                    {
                        TAudit.Write(TConst.AuditType.Skynet, string.Format("(v2.1) Weird. This should be a SkynetException", new object[0]));
                        TAudit.Write(TConst.AuditType.Skynet, string.Format("(v2.1) {0}, Attempt: {1}", t.ToString(), attempt.ToString()));
                        TAudit.Write(TConst.AuditType.Skynet, wex.Message);
                        if (wex.InnerException != null)
                            TAudit.Write(TConst.AuditType.Skynet, wex.InnerException.Message);
                        attempt += 1;
                    }
                    catch (System.Exception ex)
                    {
                        TAudit.Write(TConst.AuditType.Skynet, "(v2) location 2:");
                        TAudit.Write(TConst.AuditType.Skynet, string.Format("Object: {0}", t.ToString()));
                        TAudit.Write(TConst.AuditType.Skynet, ex.Message);
                        TAudit.Write(TConst.AuditType.Skynet, string.Format("len:{0}", base64.Length));
                        if (o != null)
                            TAudit.Write(TConst.AuditType.Skynet, string.Format("o.ID:{0}", o.ID));
                        throw ex;
                    }
                }
                while (transfer == false && attempt <= 3);

                // A failed batch makes the method return false, but the counters are still
                // advanced, so the caller continues with the next objects.
                if (transfer == false)
                {
                    toReturn = false;
                    TAudit.Write(TConst.AuditType.Skynet, string.Format("(v2) {0} Error syncing to Skynet.  Tried 3 times", t.ToString()));
                }
                else
                {
                    // Only a batch the server accepted gets SentToCloud stamped. The version 3
                    // queries and the marker queries rely on this column. The table name comes
                    // from the last object in the batch.
                    Garrora.Data.Sql.Execute("update " + o.DatabaseTable + " set SentToCloud = GetDate() where ID in " + this.buildInStringList(IDsInThisBatch, false) + " ");
                }
                // The batch state is reset whether or not the post succeeded. This means a failed
                // batch's objects are not carried into the next post, although their IDs stay in
                // the caller's IDs list.
                IDsInThisBatch.Clear();
                batchcurrent = 0;
                base64 = "";
            }
            // Advanced after any flush, so after a flush batchcurrent is 1 when the next object
            // arrives.
            batchcurrent += 1;
            current += 1;

            return toReturn;
        }
        
        /// <summary>
        /// in order to tie objects to companies we need Syncguids which are populated when you create a new object via garrora_create
        /// this will rectify any objects where the GUID is not populated
        /// only run once to reduce unnecessary load (triangulation)
        /// </summary>
        private bool PopulateUnpopulatedGUIDs(Type t)
        {
            // Returns true only when this type was already checked on an earlier run. The run that
            // performs the check returns false, even when nothing needed fixing.
            bool bRet = false;
            //if already run once don't need to check again
            if (!TGlobalSetting.Read("SyncGUID", t.ToString(), false))
            {
                // Needs a parameterless constructor to read the table name.
                string table = ((TBase)Activator.CreateInstance(t))._databaseTableName;

                // Reads .Value directly, so the count query must return a value.
                System.Nullable<int> thereAreAny_syncguid = Garrora.Data.Sql.ExecuteGetFirstValue(Garrora.Data.Sql.Format(@"select count(id) from {0} where [SyncGUID] is null ", table));

                if (thereAreAny_syncguid.Value > 0)
                {
                    TAudit.Write(TConst.AuditType.Skynet, string.Format("Found {0} {1} with null SyncGUID. Updating", thereAreAny_syncguid.Value, t.ToString()));
                    // On Access, a separate GUID is generated in code and written with one update
                    // per row. Other databases fill all null rows with newid() in a single
                    // statement.
                    if (TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.Access)
                    {
                        //goes through one by one to add unique syncGUIDs
                        System.Collections.Generic.List<int> ids = Garrora.Data.Sql.ExecuteSQLGetIntList("Select ID From " + table + " where [SyncGUID] is null", false);
                        foreach (int id in ids)
                        {
                            Garrora.Data.Sql.Execute(Garrora.Data.Sql.Format(@"update {0} set [SyncGUID] = '{1}' where id = {2}", table, System.Guid.NewGuid().ToString(), id));
                        }
                    }
                    else
                    {
                        Garrora.Data.Sql.Execute(Garrora.Data.Sql.Format(@"update {0} set [SyncGUID] = newid() where [SyncGUID] is null ", table));
                    }
                }

                // SyncVersionGUID is backfilled the same way, so both columns are non-null before
                // the flag is written.
                thereAreAny_syncguid = Garrora.Data.Sql.ExecuteGetFirstValue(Garrora.Data.Sql.Format(@"select count(id) from {0} where [SyncVersionGUID] is null ", table));
                if (thereAreAny_syncguid.Value > 0)
                {
                    TAudit.Write(TConst.AuditType.Skynet, string.Format("Found {0} {1} with null SyncVersionGUID. Updating", thereAreAny_syncguid.Value, t.ToString()));
                    if (TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.Access)
                    {
                        //goes through one by one to add unique syncGUIDs
                        System.Collections.Generic.List<int> ids = Garrora.Data.Sql.ExecuteSQLGetIntList("Select ID From " + table + " where [SyncVersionGUID] is null", false);
                        foreach (int id in ids)
                        {
                            Garrora.Data.Sql.Execute(Garrora.Data.Sql.Format(@"update {0} set [SyncVersionGUID] = '{1}' where id = {2}", table, System.Guid.NewGuid().ToString(), id));
                        }
                    }
                    else
                    {
                        Garrora.Data.Sql.Execute(Garrora.Data.Sql.Format(@"update {0} set [SyncVersionGUID] = newid() where [SyncVersionGUID] is null ", table));
                    }
                }
                // Written after both backfills. If either update throws, the flag stays false and
                // the check runs again next time.
                TGlobalSetting.Write("SyncGUID", t.ToString(), true, "If true, it means we've checked the SyncGUID and VersionGUID to make sure no nulls");

            } 
            else
            {
                bRet = true;
            }
            return bRet;
        }
        #endregion

        /// <summary>
        /// Creates the list on first use and ignores job IDs that are already present, so each job
        /// appears at most once.
        /// </summary>
        private void AddJobIdToSendNotification(int jobID)
        {
            if (_jobIdsToSendNotifications == null)
                _jobIdsToSendNotifications = new List<int>();
            if (_jobIdsToSendNotifications.Contains(jobID))
                return;
            _jobIdsToSendNotifications.Add(jobID);
        }

        private void ClearJobIdToSendNotification()
        {
            // Creates the list if needed, so callers always find a non-null, empty list
            // afterwards.
            if (_jobIdsToSendNotifications == null)
                _jobIdsToSendNotifications = new List<int>();
            _jobIdsToSendNotifications.Clear();
        }
    }
}
