/*
 * Loads incident lists and fills in their display data from lookups cached on the helper instance.
 * On its first call, GetList runs Init, which reads owner-company contacts, all users and four
 * sets of sales call classifications into memory. Every ticket returned is then patched from those
 * in-memory lists. Because Init runs once, a helper keeps the data it saw at its first GetList.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;

namespace Garrora.Incidents
{
    public class TIncidentHelper
    {
        private List<TClassification> Classifications;
        private List<TClassification> StatusClassifications;
        private List<TClassification> groupItems;

        private Dictionary<int,TClassification> STATUS_CLASSIFICATION_CACHE = new Dictionary<int,TClassification>();
        /// <summary>
        /// Maps classification ID to classification and is built in Init. When an ID repeats across
        /// the four sets, the one added last wins.
        /// </summary>
        private Dictionary<int,TClassification> CLASSIFICATION_CACHE = new Dictionary<int,TClassification>();

        private int TECH_CONTRACT_CLASSIFICATION_TYPE_ID = -1;

        /// <summary>
        /// Guards Init so the lookups are read only once per instance.
        /// </summary>
        private bool initRun = false;

       
        private List<TUser> Users;

        private List<TContact> staffMembers;

        public TIncidentHelper()
        {
        }

        private void Init()
        {
            if (!initRun)
            {
                if (staffMembers == null)
                {
                    staffMembers=new TOwnerCompany().Contacts;
                }

                groupItems = new List<TClassification>();
                Users = TUser.GetList();
                Classifications = new List<TClassification>();
                // Only children of these four parents reach the cache, so any classification ID
                // outside them resolves to null in PatchDataIntoTicket.
                Classifications.AddRange(TClassification.GetChildList("Sales Call Campaign"));
                Classifications.AddRange(TClassification.GetChildList("Sales Call Source"));
                Classifications.AddRange(TClassification.GetChildList("Sales Call Status"));
                Classifications.AddRange(TClassification.GetChildList("Sales Call Type"));
                
                Classifications.AddRange(groupItems);

                foreach (TClassification item in Classifications)
                {
                    CLASSIFICATION_CACHE[item.ID] = item;
                }

                initRun = true;
            }
        }

        /// <summary>
        /// Start and End default to null and are passed unchanged to TIncidentItem.GetList.
        /// </summary>
        public List<TIncidentItem> GetList(TIncidentItem.eSalesType salesType,int contactID,DateTime? Start=null,DateTime? End=null)
        {
            Init();
            List<TIncidentItem> tickets = TIncidentItem.GetList(salesType, contactID, Start,End);
            foreach (TIncidentItem item in tickets)
            {
                PatchDataIntoTicket(item);
            }
            return tickets;
        }

        private void PatchDataIntoTicket(TIncidentItem item)
        {
            
            // The account manager and the responsible contact are looked up among the owner
            // company's contacts; a missing match sets an empty name, not null.
            TContact staffMember = staffMembers.Find(o => o.ID == item.PreloadedAccountManagerID);
            if (staffMember == null)
                item.SetFastAccountManagerName("");
            else
                item.SetFastAccountManagerName(staffMember.DisplayName);

            // The result is passed on even when null, which happens when the adding user is not in
            // the cached user list.
            TUser user = Users.Find(o => o.ID == item.AddedUserID);

            item.FastSetCreatedByUser(user);

            staffMember = staffMembers.Find(o => o.ID == item.ResponsibleContactID);
            if (staffMember == null)
                item.SetFastResponsibleContactName("");
            else
                item.SetFastResponsibleContactName(staffMember.DisplayName);


            // Each classification ID absent from the cache clears the ticket's reference to null
            // rather than leaving an earlier value.
            if (CLASSIFICATION_CACHE.ContainsKey(item.CampaignClassificationID))
            {
                item.CampaignClassification = CLASSIFICATION_CACHE[item.CampaignClassificationID];
            }
            else
            {
                item.CampaignClassification=null;
            }

            if (CLASSIFICATION_CACHE.ContainsKey(item.OppertunityCLassificationID))
            {
                item.OppertunityClassification = CLASSIFICATION_CACHE[item.OppertunityCLassificationID];
            }
            else
            {
                item.OppertunityClassification = null;
            }

            if (CLASSIFICATION_CACHE.ContainsKey(item.SourceClassificationID))
            {
                item.SourceClassification = CLASSIFICATION_CACHE[item.SourceClassificationID];
            }
            else
            {
                item.SourceClassification = null;
            }


            if (CLASSIFICATION_CACHE.ContainsKey(item.TypeClassificationID))
            {
                item.TypeClassification = CLASSIFICATION_CACHE[item.TypeClassificationID];
            }
            else
            {
                item.TypeClassification =null;
            }


            // The fault code is resolved from the same cache, so it only gets a value when its ID
            // belongs to one of the four sales call sets loaded in Init.
            if (CLASSIFICATION_CACHE.ContainsKey(item.TechFaultCodeID))
            {
                item.SetFastFaultCodeClassification(CLASSIFICATION_CACHE[item.TechFaultCodeID]);
            }
            else
            {
                item.SetFastFaultCodeClassification(null);
            }
        }
    }
}
